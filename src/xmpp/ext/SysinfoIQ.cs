using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// A command for the device: &lt;query xmlns="xt:sysinfo" token=".."&gt;&lt;request type=".."&gt;param&lt;/request&gt;&lt;/query&gt;.
    /// The device's reply, and the system information it sends, come as
    /// &lt;query xmlns="xt:sysinfo"&gt;&lt;response type=".."&gt;&lt;data type=".."&gt;JSON&lt;/data&gt;&lt;/response&gt;&lt;/query&gt;.
    /// </summary>
    public class SysinfoIQ : IQ
    {
        public const string ELEMENT = "query";
        public const string NAMESPACE = "xt:sysinfo";

        public const string TYPE_REBOOT = "reboot";
        public const string TYPE_SHUTDOWN = "shutdown";
        public const string TYPE_ENABLE_TOUCH = "enabletouch";
        public const string TYPE_DISABLE_TOUCH = "disabletouch";

        private string authorize;
        private string request;
        private string param;

        public SysinfoIQ()
        {
        }

        public SysinfoIQ(string to, string authorize, string type, string param)
        {
            this.setTo(to);
            this.setType(Type.SET);
            this.authorize = authorize;
            this.request = type;
            this.param = param;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\"");
            if (!string.IsNullOrEmpty(authorize))
            {
                buf.Append(" token=\"").Append(StringUtils.escapeForXML(authorize)).Append("\"");
            }
            buf.Append(">");
            if (request != null)
            {
                buf.Append("<request type=\"").Append(StringUtils.escapeForXML(request)).Append("\">");
                buf.Append(StringUtils.escapeForXML(param)).Append("</request>");
            }
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }
    }

    class SysinfoIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            SysinfoIQ iq = new SysinfoIQ();
            if (parser.ReadToDescendant("data"))
            {
                iq.JsonData = PacketParserUtils.parseContent(parser);
            }
            return iq;
        }
    }
}
