using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{

    class UserIQProvider : IQProvider
    {
        #region IQProvider 成员

        public IQ parseIQ(System.Xml.XmlReader parser)
        {
            UserIQ iq = new UserIQ();
            iq.ID = parser["uid"];
            iq.Name = parser["name"];
            iq.AppType = parser["type"];
            return iq;
        }
        #endregion
    }

    class SupportIQProvider : IQProvider
    {
        CallingCardIQ iq;
        public IQ parseIQ(System.Xml.XmlReader parser)
        {
            iq = new CallingCardIQ();
            string act = parser["act"];
            if (!string.IsNullOrEmpty(act))
            {
                if ("remote".Equals(act) || "chat".Equals(act))
                {
                    iq.Act = act;
                    iq.ID = parser["id"];
                }
                else if ("calling".Equals(act))
                {
                    iq.Act = act;
                    iq.ID = parser["id"];
                    iq.Client = parser["client"];
                    iq.Name = parser["name"];
                }
            }
            return iq;
        }
    }

    public class CallingCardIQ : IQ
    {
        public string ID
        {
            get;
            set;
        }

        public string Act
        {
            get;
            set;
        }

        public string Client
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public CallingCardIQ()
        {

        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<xt xmlns=\"xt:support\"");
            if (Act != null)
            {
                buf.Append(" act=\"").Append(StringUtils.escapeForXML(Act)).Append("\"");
            }
            buf.Append(">");
            buf.Append("</xt>");
            return buf.ToString();
        }
    }

    class ChatIQ : IQ
    {
        public ChatIQ()
        {

        }

        public string Act
        {
            get;
            set;
        }

        public string Agent
        {
            get;
            set;
        }

        public string Client
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<xt xmlns=\"xt:chat\"");
            if (Act != null)
            {
                buf.Append(" act=\"").Append(StringUtils.escapeForXML(Act)).Append("\"");
            }
            if (Agent != null)
            {
                buf.Append(" agent=\"").Append(StringUtils.escapeForXML(Agent)).Append("\"");
            }
            if (Name != null)
            {
                buf.Append(" name=\"").Append(StringUtils.escapeForXML(Name)).Append("\"");
            }
            if (Token != null)
            {
                buf.Append(" token=\"").Append(StringUtils.escapeForXML(Token)).Append("\"");
            }
            buf.Append("/>");
            return buf.ToString();
        }
    }

    class ChatIQProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            ChatIQ iq = new ChatIQ();

            iq.Act = parser["act"];
            iq.Client = parser["client"];
            iq.Agent = parser["agent"];
            iq.Name = parser["name"];
            iq.Token = parser["token"];
            return iq;
        }
    }

    public class QueueIQ : IQ
    {
        public string Act
        {
            get;
            set;
        }

        public string Msg
        {
            get;
            set;
        }

        public string Client
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Group
        {
            get;
            set;
        }

        public string Time
        {
            get;
            set;
        }

        public string Channel
        {
            get;
            set;
        }

        public QueueIQ()
        {

        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<xt xmlns=\"xt:queue\"");
            if (Act != null)
            {
                buf.Append(" act=\"").Append(StringUtils.escapeForXML(Act)).Append("\"");
            }
            if (Client != null)
            {
                buf.Append(" client=\"").Append(StringUtils.escapeForXML(Client)).Append("\"");
            }
            if (Channel != null)
            {
                buf.Append(" channel=\"").Append(StringUtils.escapeForXML(Channel)).Append("\"");
            }
            buf.Append(">");
            buf.Append("</xt>");
            return buf.ToString();
        }
    }

    class QueueIQProvider : IQProvider
    {
        QueueIQ iq;
        public IQ parseIQ(System.Xml.XmlReader parser)
        {
            iq = new QueueIQ();
            string attr = parser["act"];
            if (!string.IsNullOrEmpty(attr))
            {
                iq.Act = attr;
                iq.Client = parser["client"];
                iq.Name = parser["name"];
                iq.Msg = parser["msg"];
                return iq;
            }
            else
            {
                if (parser.ReadToDescendant("item"))
                {
                    iq.Act = parser["act"];
                    iq.Client = parser["client"];
                    if ("request".Equals(iq.Act))
                    {
                        iq.Name = parser["name"];
                        iq.Group = parser["group"];
                        iq.Time = parser["time"];
                        iq.Channel = parser["channel"];
                    }
                }
            }
            return iq;
        }
    }
}
