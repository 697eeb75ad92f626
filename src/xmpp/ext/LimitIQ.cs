using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// The server's limit on a remote session: &lt;xt xmlns="xt:limit" act=".."/&gt;; the reply
    /// carries the attributes left, interval (seconds) and msg.
    /// </summary>
    public class LimitIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:limit";

        public const string ACT_START = "start";
        public const string ACT_STOP = "stop";
        public const string ACT_PING = "ping";

        private string act;

        public LimitIQ(string to, string act)
        {
            this.setTo(to);
            this.act = act;
        }

        public int Left
        {
            get;
            set;
        }

        public int Interval
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\"");
            if (act != null)
            {
                buf.Append(" act=\"").Append(StringUtils.escapeForXML(act)).Append("\"");
            }
            buf.Append("/>");
            return buf.ToString();
        }
    }

    class LimitIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            LimitIQ iq = new LimitIQ(null, parser["act"]);
            int value;
            if (int.TryParse(parser["left"], out value))
            {
                iq.Left = value;
            }
            if (int.TryParse(parser["interval"], out value))
            {
                iq.Interval = value;
            }
            iq.Message = parser["msg"];
            return iq;
        }
    }

    /// <summary>
    /// An audit event for the server: &lt;xt xmlns="xt:event" type=".." jid=".."&gt;text&lt;/xt&gt;.
    /// </summary>
    public class EventIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:event";

        private string jid;
        private string text;
        private EventType eventType;

        public EventIQ(string jid, string text, EventType eventType)
        {
            this.setType(Type.SET);
            this.jid = jid;
            this.text = text;
            this.eventType = eventType;
        }

        public static void Send(string jid, string text, EventType eventType)
        {
            AgentService.sendPacket(new EventIQ(jid, text, eventType));
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\"");
            buf.Append(" type=\"").Append(eventType).Append("\"");
            buf.Append(" jid=\"").Append(StringUtils.escapeForXML(jid)).Append("\">");
            buf.Append(StringUtils.escapeForXML(text));
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }

        public enum EventType
        {
            controller,
            eventlog
        }
    }
}
