using System.Collections.Generic;
using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// The company's properties: &lt;xt xmlns="xt:corpprop"&gt;&lt;prop name=".."&gt;value&lt;/prop&gt;&lt;/xt&gt;.
    /// A get asks for all of them; a set sends the problem category list.
    /// </summary>
    public class CorpPropIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:corpprop";

        private Dictionary<string, string> properties = new Dictionary<string, string>();

        public Dictionary<string, string> Properties
        {
            get { return properties; }
        }

        public string EventLogTypeList
        {
            set { properties["eventlog.typeList"] = value; }
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\">");
            foreach (KeyValuePair<string, string> prop in properties)
            {
                buf.Append("<prop name=\"").Append(StringUtils.escapeForXML(prop.Key)).Append("\">");
                buf.Append(StringUtils.escapeForXML(prop.Value)).Append("</prop>");
            }
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }
    }

    class CorpPropIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            CorpPropIQ iq = new CorpPropIQ();
            while (parser.Read())
            {
                if (parser.NodeType == XmlNodeType.Element && parser.LocalName.Equals("prop"))
                {
                    string name = parser["name"];
                    iq.Properties[name] = PacketParserUtils.parseContent(parser);
                }
            }
            return iq;
        }
    }

    /// <summary>
    /// The knowledge-base link: &lt;xt xmlns="xt:kbs"&gt;&lt;link/&gt;&lt;msg/&gt;&lt;/xt&gt; (KBSIQProvider in AclIQ.cs).
    /// </summary>
    public class KBSIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:kbs";

        public string Link
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
}
