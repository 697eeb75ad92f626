using System.Text;
using System.Threading;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Base of every stanza (Presence, IQ, Message).
    /// </summary>
    public abstract class Packet
    {
        private static string prefix = StringUtils.random(5) + "-";
        private static long id = 0;

        private string packetID;
        private string to;
        private string from;
        private XMPPError error;

        /// <summary>
        /// A new id, unique in this run, for matching a reply with its request.
        /// </summary>
        public static string nextID()
        {
            return prefix + Interlocked.Increment(ref id);
        }

        public string getPacketID()
        {
            return packetID;
        }

        public void setPacketID(string packetID)
        {
            this.packetID = packetID;
        }

        public string getTo()
        {
            return to;
        }

        public void setTo(string to)
        {
            this.to = to;
        }

        public string getFrom()
        {
            return from;
        }

        public void setFrom(string from)
        {
            this.from = from;
        }

        public string getXmlns()
        {
            return null;
        }

        public XMPPError getError()
        {
            return error;
        }

        public void setError(XMPPError error)
        {
            this.error = error;
        }

        public abstract string toXML();

        /// <summary>
        /// The id, to and from attributes that are set, as IQ and Message write them.
        /// </summary>
        protected void appendAttributes(StringBuilder buf)
        {
            if (packetID != null)
            {
                buf.Append(" id=\"").Append(StringUtils.escapeForXML(packetID)).Append("\"");
            }
            if (to != null)
            {
                buf.Append(" to=\"").Append(StringUtils.escapeForXML(to)).Append("\"");
            }
            if (from != null)
            {
                buf.Append(" from=\"").Append(StringUtils.escapeForXML(from)).Append("\"");
            }
        }
    }
}
