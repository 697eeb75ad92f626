using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Changes a setting on an Android phone: &lt;xt xmlns="xt:mbsetting" token=".." type=".."&gt;{param}&lt;/xt&gt;,
    /// where param is a JSON fragment such as "USBDebug":true. The reply carries the phone's JSON
    /// for that setting in the same element, read into JsonData.
    /// </summary>
    public class MbSettingIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:mbsetting";

        private string authorize;
        private RequestType requestType;
        private string param;

        public MbSettingIQ()
        {
        }

        public MbSettingIQ(string to, string authorize, RequestType type, string param)
        {
            this.setTo(to);
            this.setType(Type.SET);
            this.authorize = authorize;
            this.requestType = type;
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
            buf.Append(" type=\"").Append(requestType).Append("\">");
            buf.Append(StringUtils.escapeForXML("{" + param + "}"));
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }

        public enum RequestType
        {
            bluetooth,
            date,
            developer,
            display,
            location,
            security,
            sound,
            wifi,
            network
        }
    }

    class MbSettingIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            MbSettingIQ iq = new MbSettingIQ();
            iq.JsonData = PacketParserUtils.parseContent(parser);
            return iq;
        }
    }
}
