using System;
using System.Text;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    public class Presence : Packet
    {
        Type type;
        string status;
        int priority = int.MinValue;
        Mode mode;
        string language;

        public Presence(Type type)
        {
            this.setType(type);
        }

        public Presence(Type type, String status, int priority, Mode mode)
        {
            this.setType(type);
            this.setStatus(status);
            this.setPriority(priority);
            this.setMode(mode);
        }

        /// <summary>
        /// 客户端是否可用
        /// </summary>
        public bool isAvailable()
        {
            return type == Type.available;
        }

        /// <summary>
        /// 客户端是否离开
        /// </summary>
        public bool isAway()
        {
            return (type == Type.available && (mode == Mode.away || mode == Mode.xa || mode == Mode.dnd));
        }

        public Type getType()
        {
            return type;
        }

        public void setType(Type type)
        {
            this.type = type;
        }

        public string getStatus()
        {
            return status;
        }

        public void setStatus(string status)
        {
            this.status = status;
        }

        public string IP
        {
            get;
            set;
        }

        public string AppType
        {
            get;
            set;
        }

        public string AppVersion
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public int getPriority()
        {
            return priority;
        }

        public void setPriority(int priority)
        {
            if (priority < -128 || priority > 128)
            {
                throw new Exception("Priority value " + priority + " is not valid. Valid range is -128 through 128.");
            }
            this.priority = priority;
        }

        /// <summary>
        /// 客户端状态
        /// </summary>
        public Mode getMode()
        {
            return mode;
        }

        public void setMode(Mode mode)
        {
            this.mode = mode;
        }

        private string getLanguage()
        {
            return language;
        }

        public void setLanguage(string language)
        {
            this.language = language;
        }

        public string LocalIp
        {
            get;
            set;
        }

        public string LocalMac
        {
            get;
            set;
        }

        public override string toXML()
        {
            StringBuilder xstream = new StringBuilder();
            xstream.Append("<presence");
            if (getXmlns() != null)
            {
                xstream.Append(" xmlns=\"").Append(getXmlns()).Append("\"");
            }
            if (language != null)
            {
                xstream.Append(" xml:lang=\"").Append(StringUtils.escapeForXML(getLanguage())).Append("\"");
            }
            if (getPacketID() != null)
            {
                xstream.Append(" id=\"").Append(StringUtils.escapeForXML(getPacketID())).Append("\"");
            }
            if (getTo() != null)
            {
                xstream.Append(" to=\"").Append(StringUtils.escapeForXML(getTo())).Append("\"");
            }
            if (getFrom() != null)
            {
                xstream.Append(" from=\"").Append(StringUtils.escapeForXML(getFrom())).Append("\"");
            }
            if (type != Type.available)
            {
                xstream.Append(" type=\"").Append(type).Append("\"");
            }
            xstream.Append(">");
            if (status != null)
            {
                if (isMarkupSection(status))
                {
                    xstream.Append("<status>").Append(status).Append("</status>");
                }
                else
                {
                    xstream.Append("<status>").Append(StringUtils.escapeForXML(status)).Append("</status>");
                }
            }
            if (priority != int.MinValue)
            {
                xstream.Append("<priority>").Append(priority).Append("</priority>");
            }
            if (mode != Mode.available)
            {
                xstream.Append("<show>").Append(mode).Append("</show>");
            }
            if (this.AppType != null)
            {
                xstream.Append("<app_type>").Append(StringUtils.escapeForXML(this.AppType)).Append("</app_type>");
            }
            if (this.AppVersion != null)
            {
                xstream.Append("<app_ver>").Append(StringUtils.escapeForXML(this.AppVersion)).Append("</app_ver>");
            }
            XMPPError error = getError();
            if (error != null)
            {
                xstream.Append(error.toXML());
            }
            xstream.Append("</presence>");
            return xstream.ToString();
        }

        private static bool isMarkupSection(string text)
        {
            if (text.Length >= 12 && text.StartsWith("<![CDATA[") && text.EndsWith("]]>"))
            {
                return !text.Substring(9, text.Length - 12).Contains("]]>");
            }
            if (text.Length >= 7 && text.StartsWith("<!--") && text.EndsWith("-->"))
            {
                return !text.Substring(4, text.Length - 7).Contains("--");
            }
            return false;
        }

        public enum Type
        {
            available,
            unavailable,
            subscribe,
            subscribed,
            unsubscribe,
            unsubscribed,
            error,
            probe
        }

        public enum Mode
        {
            chat,
            available,
            away,
            xa,
            dnd
        }
    }
}
