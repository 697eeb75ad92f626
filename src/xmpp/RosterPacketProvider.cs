using System;
using System.Xml;

namespace IXSALIA.xmpp
{
    /// <summary>
    /// Reads &lt;query xmlns="jabber:iq:roster"&gt;. Besides jid, name, subscription, ask and the groups,
    /// an item may carry the attributes ip, logintime, expire, f1, f2, f3 and app_type.
    /// </summary>
    class RosterPacketProvider : IQProvider
    {
        public IQ parseIQ(XmlReader parser)
        {
            RosterPacket roster = new RosterPacket();
            RosterPacket.Item item = null;
            roster.setVersion(parser["ver"]);
            while (parser.Read())
            {
                if (parser.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (parser.LocalName.Equals("item"))
                {
                    item = new RosterPacket.Item(parser["jid"], parser["name"]);
                    RosterPacket.ItemType type;
                    Enum.TryParse(parser["subscription"] ?? "none", out type);
                    item.setItemType(type);
                    item.setItemStatus(RosterPacket.ItemStatus.fromString(parser["ask"]));
                    item.IP = parser["ip"];
                    item.Logintime = parser["logintime"];
                    item.ExpireDate = parser["expire"];
                    item.F1 = parser["f1"];
                    item.F2 = parser["f2"];
                    item.F3 = parser["f3"];
                    item.AppType = parser["app_type"];
                    roster.addRosterItem(item);
                }
                else if (parser.LocalName.Equals("group") && item != null)
                {
                    item.addGroupName(PacketParserUtils.parseContent(parser));
                }
            }
            return roster;
        }
    }
}
