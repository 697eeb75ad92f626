using System.Text;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    public class Message : Packet
    {
        private Type type = Type.normal;
        private string subject;
        private string body;

        public Message()
        {
        }

        public Message(string to, Type type)
        {
            this.setTo(to);
            this.type = type;
        }

        public Type getType()
        {
            return type;
        }

        public void setType(Type type)
        {
            this.type = type;
        }

        public string getSubject()
        {
            return subject;
        }

        public void setSubject(string subject)
        {
            this.subject = subject;
        }

        public string getBody()
        {
            return body;
        }

        public void setBody(string body)
        {
            this.body = body;
        }

        public override string toXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<message");
            appendAttributes(buf);
            if (type != Type.normal)
            {
                buf.Append(" type=\"").Append(type).Append("\"");
            }
            buf.Append(">");
            if (subject != null)
            {
                buf.Append("<subject>").Append(StringUtils.escapeForXML(subject)).Append("</subject>");
            }
            if (body != null)
            {
                buf.Append("<body>").Append(StringUtils.escapeForXML(body)).Append("</body>");
            }
            XMPPError error = getError();
            if (error != null)
            {
                buf.Append(error.toXML());
            }
            buf.Append("</message>");
            return buf.ToString();
        }

        public enum Type
        {
            normal,
            chat,
            groupchat,
            headline,
            error,
            screenshot,
            system
        }
    }
}
