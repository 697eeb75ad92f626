using System.Text;

namespace IXSALIA.xmpp
{
    public class IQ : Packet
    {
        private Type type = Type.GET;

        public IQ()
        {
            this.setPacketID(nextID());
        }

        public Type getType()
        {
            return type;
        }

        public void setType(Type type)
        {
            this.type = type;
        }

        public bool isError()
        {
            return type == Type.ERROR;
        }

        /// <summary>
        /// JSON text of the reply, for the IQs whose answer is JSON.
        /// </summary>
        public string JsonData
        {
            get;
            set;
        }

        /// <summary>
        /// The child element of the iq; null for none.
        /// </summary>
        public virtual string getChildElementXML()
        {
            return null;
        }

        public override string toXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<iq");
            appendAttributes(buf);
            buf.Append(" type=\"").Append(type.ToString().ToLower()).Append("\">");
            string child = getChildElementXML();
            if (child != null)
            {
                buf.Append(child);
            }
            XMPPError error = getError();
            if (error != null)
            {
                buf.Append(error.toXML());
            }
            buf.Append("</iq>");
            return buf.ToString();
        }

        public enum Type
        {
            GET,
            SET,
            RESULT,
            ERROR
        }
    }
}
