using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using IXSALIA.util;

namespace IXSALIA.xmpp
{
    class RosterPacket : IQ
    {
        private string version;
        private ArrayList rosterItems = new ArrayList();

        public void addRosterItem(Item item)
        {
            lock (rosterItems)
            {
                rosterItems.Add(item);
            }
        }

        public string getVersion()
        {
            return version;
        }

        public void setVersion(string version)
        {
            this.version = version;
        }

        public int getRosterItemCount()
        {
            lock (rosterItems)
            {
                return rosterItems.Count;
            }
        }

        public ArrayList getRosterItems()
        {
            return rosterItems;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<query xmlns=\"jabber:iq:roster\" ");
            if (version != null)
            {
                buf.Append(" ver=\"" + StringUtils.escapeForXML(version) + "\" ");
            }
            buf.Append(">");
            lock (rosterItems)
            {
                foreach (Item item in rosterItems)
                {
                    buf.Append(item.toXML());
                }
            }
            buf.Append("</query>");
            return buf.ToString();
        }

        public class Item
        {
            private string jid;
            private string name;
            private ItemType? itemType;
            private ItemStatus itemStatus;
            private HashSet<String> groupNames;

            public Item(String jid, String name)
            {
                this.jid = jid.ToLower();
                this.name = name;
                this.itemStatus = null;
                this.groupNames = new HashSet<String>();
            }

            public string getUser()
            {
                return jid;
            }

            public string getName()
            {
                return name;
            }

            public void setName(string name)
            {
                this.name = name;
            }

            public ItemType getItemType()
            {
                return itemType.Value;
            }

            public void setItemType(ItemType itemType)
            {
                this.itemType = itemType;
            }
            public ItemStatus getItemStatus()
            {
                return itemStatus;
            }

            public void setItemStatus(ItemStatus itemStatus)
            {
                this.itemStatus = itemStatus;
            }

            public HashSet<String> getGroupNames()
            {
                return groupNames;
            }

            public void addGroupName(String groupName)
            {
                groupNames.Add(groupName);
            }

            public void removeGroupName(String groupName)
            {
                this.groupNames.Remove(groupName);
            }

            public String Remark
            {
                get;
                set;
            }

            public String IP
            {
                get;
                set;
            }

            public String Logintime
            {
                get;
                set;
            }

            public String ExpireDate
            {
                get;
                set;
            }

            public String F1
            {
                get;
                set;
            }

            public String F2
            {
                get;
                set;
            }

            public String F3
            {
                get;
                set;
            }

            public String AppType
            {
                get;
                set;
            }

            public String toXML()
            {
                StringBuilder buf = new StringBuilder();
                buf.Append("<item jid=\"").Append(StringUtils.escapeForXML(this.jid)).Append("\"");
                if (name != null)
                {
                    buf.Append(" name=\"").Append(StringUtils.escapeForXML(name)).Append("\"");
                }
                if (itemType != null)
                {
                    buf.Append(" subscription=\"").Append(itemType).Append("\"");
                }
                if (itemStatus != null)
                {
                    buf.Append(" ask=\"").Append(itemStatus.toString()).Append("\"");
                }
                buf.Append(">");
                foreach (String groupName in groupNames)
                {
                    buf.Append("<group>").Append(StringUtils.escapeForXML(groupName)).Append("</group>");
                }
                buf.Append("</item>");

                return buf.ToString();
            }
        }

        public class ItemStatus
        {
            private string value;

            public static ItemStatus SUBSCRIPTION_PENDING = new ItemStatus("subscribe");
            public static ItemStatus UNSUBSCRIPTION_PENDING = new ItemStatus("unsubscribe");

            public static ItemStatus fromString(String value)
            {
                if (value == null)
                {
                    return null;
                }
                value = value.ToLower();
                if ("unsubscribe".Equals(value))
                {
                    return ItemStatus.UNSUBSCRIPTION_PENDING;
                }
                else if ("subscribe".Equals(value))
                {
                    return ItemStatus.SUBSCRIPTION_PENDING;
                }
                else
                {
                    return null;
                }
            }

            private ItemStatus(string value)
            {
                this.value = value;
            }

            public string toString()
            {
                return this.value;
            }
        }
        public enum ItemType
        {
            none,
            to,
            from,
            both,
            remove
        }
    }
}
