using System.Text;
using System.Xml;

namespace IXSALIA.xmpp.ext
{
    class AclIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            Acl acl = new Acl();
            while (parser.Read())
            {
                if (parser.NodeType == XmlNodeType.Element)
                {
                    string name = parser.LocalName;
                    string value = PacketParserUtils.parseContent(parser);
                    if (name.Equals("uid"))
                    {
                        acl.UID = value;
                    }
                    else if (name.Equals("vip"))
                    {
                        acl.VIP = "1".Equals(value);
                    }
                    else if (name.Equals("cdata"))
                    {
                        acl.CData = value;
                    }
                    else if (name.Equals("bindAddress"))
                    {
                        acl.BindAddress = value;
                    }
                    else if (name.Equals("cid"))
                    {
                        acl.CorpID = int.Parse(value);
                    }
                    else if (name.Equals("corp"))
                    {
                        acl.CorpName = value;
                    }
                    else if (name.Equals("sn"))
                    {
                        acl.SN = value;
                    }
                    else if (name.Equals("contact_size"))
                    {
                        acl.ContactSize = int.Parse(value);
                    }
                    else if (name.Equals("topic"))
                    {
                        acl.SurveyTopic = value;
                    }
                    else if (name.Equals("url"))
                    {
                        acl.SurveyURL = value;
                    }
                    else if (name.Equals("forcePop"))
                    {
                        acl.SurveyForcePop = bool.Parse(value);
                    }

                }
                else if (parser.NodeType == XmlNodeType.EndElement && parser.LocalName.Equals("xt"))
                {
                    break;
                }
            }
            return acl;
        }
    }

    public class Acl : IQ
    {
        public string UID
        {
            get;
            set;
        }

        public string CorpName
        {
            get;
            set;
        }

        public int CorpID
        {
            get;
            set;
        }

        public string SN
        {
            get;
            set;
        }

        public bool VIP
        {
            get;
            set;
        }

        public string CData
        {
            get;
            set;
        }

        public string BindAddress
        {
            get;
            set;
        }

        public int ContactSize
        {
            get;
            set;
        }

        public string SurveyTopic
        {
            get;
            set;
        }

        public string SurveyURL
        {
            get;
            set;
        }

        public bool SurveyForcePop
        {
            get;
            set;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<acl xmlns=\"xt:acl\">");
            buf.Append("</acl>");
            return buf.ToString();
        }
    }

    class KBSIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            KBSIQ iq = new KBSIQ();
            while (parser.Read())
            {
                if (parser.NodeType == XmlNodeType.Element)
                {
                    string name = parser.LocalName;
                    string content = PacketParserUtils.parseContent(parser);
                    if (name.Equals("link"))
                    {
                        iq.Link = content;
                    }
                    else if (name.Equals("msg"))
                    {
                        iq.Message = content;
                    }
                }
                else if (parser.NodeType == XmlNodeType.EndElement && parser.LocalName.Equals("xt"))
                {
                    break;
                }
            }
            return iq;
        }
    }
}
