using System.Text;
using System.Xml;
using IXSALIA.util;

namespace IXSALIA.xmpp.ext
{
    /// <summary>
    /// The server asks this agent to confirm that a user may control a device:
    /// &lt;xt xmlns="xt:rcagent" peer="device jid"/&gt;. The answer is a RemoteControlToAgentConfirmPacket.
    /// </summary>
    public class RemoteControlToAgentPacket : IQ
    {
        public const string ELEMENT = "xt";
        public const string NAMESPACE = "xt:rcagent";

        private string peerId;
        private bool processed;

        public RemoteControlToAgentPacket(string peerId)
        {
            this.peerId = peerId;
        }

        public string getPeerId()
        {
            return peerId;
        }

        public bool getProcessed()
        {
            return processed;
        }

        public void setProcessed(bool processed)
        {
            this.processed = processed;
        }
    }

    class RemoteControlToAgentPacketProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            return new RemoteControlToAgentPacket(parser["peer"]);
        }
    }

    /// <summary>
    /// The agent's answer ("confirm" or "deny") to the request with the given id, as a result:
    /// &lt;xt xmlns="xt:rcagent" act=".."/&gt;.
    /// </summary>
    public class RemoteControlToAgentConfirmPacket : IQ
    {
        private string act;

        public RemoteControlToAgentConfirmPacket(string packetId, string act, string to)
        {
            this.setPacketID(packetId);
            this.setType(Type.RESULT);
            this.setTo(to);
            this.act = act;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<").Append(RemoteControlToAgentPacket.ELEMENT);
            buf.Append(" xmlns=\"").Append(RemoteControlToAgentPacket.NAMESPACE).Append("\"");
            buf.Append(" act=\"").Append(StringUtils.escapeForXML(act)).Append("\"/>");
            return buf.ToString();
        }
    }
}
