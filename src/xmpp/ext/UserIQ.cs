using System.Collections.Generic;
using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// Adds or removes a contact: &lt;xt xmlns="xt:user"&gt; around ExtensionsXML.
    /// </summary>
    public class UserIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:user";

        public string ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string AppType
        {
            get;
            set;
        }

        public string ExtensionsXML
        {
            get;
            set;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\">");
            buf.Append(ExtensionsXML);
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }
    }

    /// <summary>
    /// A contact's properties: &lt;xt xmlns="xt:userprop" uid=".."&gt;&lt;prop name=".."&gt;value&lt;/prop&gt;&lt;/xt&gt;.
    /// </summary>
    public class UserPropIQ : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:userprop";

        private Dictionary<string, string> properties = new Dictionary<string, string>();

        public string UID
        {
            get;
            set;
        }

        public Dictionary<string, string> Properties
        {
            get { return properties; }
        }

        public string Remark
        {
            set { properties["remark"] = value; }
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(ELEMENT).Append(" xmlns=\"").Append(NAMESPACE).Append("\"");
            if (UID != null)
            {
                buf.Append(" uid=\"").Append(StringUtils.escapeForXML(UID)).Append("\"");
            }
            buf.Append(">");
            foreach (KeyValuePair<string, string> prop in properties)
            {
                buf.Append("<prop name=\"").Append(StringUtils.escapeForXML(prop.Key)).Append("\">");
                buf.Append(StringUtils.escapeForXML(prop.Value)).Append("</prop>");
            }
            buf.Append("</").Append(ELEMENT).Append(">");
            return buf.ToString();
        }
    }

    class UserPropIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            UserPropIQ iq = new UserPropIQ();
            iq.UID = parser["uid"];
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
}
