using System;
using System.Collections.Generic;
using IXSALIA.model;
using IXSALIA.queue;
using IXSALIA.raldezo;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;

namespace IXSALIA
{
    /// <summary>
    /// The engine as the app uses it: loads RaldeZo, passes the XMPP state on, sends packets and
    /// routes every stanza the engine receives.
    /// </summary>
    public class AgentService : XTService
    {
        private static AgentService instance = new AgentService();

        private Acl acl;

        private AgentService()
        {
        }

        public static AgentService Instance
        {
            get { return instance; }
        }

        public static bool Logined
        {
            get;
            private set;
        }

        public bool LoadRaldeZo()
        {
            try
            {
                return LoadLibrary("RaldeZo");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        public void FreeRaldeZo()
        {
            FreeLibrary();
        }

        public static void sendPacket(Packet packet)
        {
            Instance.SendXmppMessage(packet.toXML());
        }

        public override void OnXmppStateChange(int state, int code, int param1)
        {
            base.OnXmppStateChange(state, code, param1);
            Logined = state == XMPP_STATE_OPEN;
            XmppStateDispatcher.dispatchEvent(state, code);
        }

        public static void Test_XmppMessageReceived(string xml)
        {
            Instance.OnXmppMessageReceived(xml);
        }

        public override void OnXmppMessageReceived(string msg)
        {
            try
            {
                Packet packet = PacketParserUtils.parsePacket(msg);
                if (packet is IQ)
                {
                    processIQ((IQ)packet);
                }
                else if (packet is Presence)
                {
                    updatePresence((Presence)packet);
                }
                else if (packet is Message)
                {
                    processMessage((Message)packet);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// A reply that an IQTaskListener waits for goes to it; any other IQ goes to the handlers
        /// once the app state it carries is applied.
        /// </summary>
        private void processIQ(IQ iq)
        {
            if (IQTaskListener.processReply(iq))
            {
                return;
            }
            try
            {
                apply(iq);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            IQDispatcher.dispatch(iq);
        }

        /// <summary>
        /// Applies the app state an IQ carries, before the handlers see it.
        /// </summary>
        private void apply(IQ iq)
        {
            if (iq.isError())
            {
                return;
            }
            if (iq is Acl)
            {
                acl = (Acl)iq;
                XTGlobals.ContactSize = acl.ContactSize;
                XTGlobals.CData = acl.CData;
                applyAcl(acl);
            }
            else if (iq is CorpPropIQ)
            {
                if (XTGlobals.CorpProperties == null)
                {
                    XTGlobals.CorpProperties = new Dictionary<string, string>();
                }
                foreach (KeyValuePair<string, string> prop in ((CorpPropIQ)iq).Properties)
                {
                    XTGlobals.CorpProperties[prop.Key] = prop.Value;
                }
            }
            else if (iq is KBSIQ)
            {
                XTGlobals.KBSLink = ((KBSIQ)iq).Link;
                XTGlobals.KBSMessage = ((KBSIQ)iq).Message;
            }
            else if (iq is RosterPacket)
            {
                updateRoster((RosterPacket)iq);
            }
            else if (iq is ShortcutsIQ)
            {
                updateShortcuts(((ShortcutsIQ)iq).Shortcuts);
            }
            else if (iq is QueueIQ)
            {
                updateQueue((QueueIQ)iq);
            }
            else if (iq is SysinfoIQ && iq.getType() == IQ.Type.RESULT)
            {
                updateSystemInfo((SysinfoIQ)iq);
            }
            else if (iq is ChatIQ && "terminate".Equals(((ChatIQ)iq).Act))
            {
                terminateChat(iq.getFrom());
            }
        }

        #region App and Roster updates
        private void applyAcl(Acl acl)
        {
            App.User.VIP = acl.VIP;
            App.User.CorpID = acl.CorpID;
            App.User.CorpName = acl.CorpName;
        }

        private void updateRoster(RosterPacket roster)
        {
            foreach (RosterPacket.Item item in roster.getRosterItems())
            {
                Device device = new Device { JID = item.getUser(), Name = item.getName(), Group = "", IP = item.IP, Logintime = item.Logintime, AppType = item.AppType, F1 = item.F1, F2 = item.F2, F3 = item.F3 };
                foreach (string group in item.getGroupNames())
                {
                    device.Group = group;
                    break;
                }
                if (!string.IsNullOrEmpty(item.ExpireDate))
                {
                    device.ExpireDate = item.ExpireDate;
                }
                if (item.getItemType() == RosterPacket.ItemType.remove)
                {
                    App.Roster.remove(device);
                }
                else
                {
                    App.Roster.update(device);
                }
            }
        }

        private void updateShortcuts(List<Shortcut> shortcuts)
        {
            App.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                App.Roster.Shortcuts.Clear();
                foreach (Shortcut shortcut in shortcuts)
                {
                    App.Roster.Shortcuts.Add(shortcut);
                }
            }));
        }

        private void updateQueue(QueueIQ iq)
        {
            QueueItem item = new QueueItem { JID = iq.Client, Name = iq.Name ?? "", Group = iq.Group ?? "", Time = iq.Time ?? "", Channel = iq.Channel, Description = iq.Msg ?? "" };
            App.Instance.Dispatcher.BeginInvoke(new Action(() =>
            {
                int index = App.Queue.IndexOf(item);
                if (!"request".Equals(iq.Act))
                {
                    App.Queue.Remove(item);
                }
                else if (index >= 0)
                {
                    App.Queue[index].copy(item);
                }
                else
                {
                    App.Queue.Add(item);
                }
            }));
        }

        private void updateSystemInfo(SysinfoIQ iq)
        {
            if (App.Roster == null || iq.JsonData == null)
            {
                return;
            }
            App.Roster.updateSystemInfo(iq.getFrom(), StringUtils.jsonToObject<IXSALIA.device.SystemInfo>(iq.JsonData));
        }

        private void terminateChat(string jid)
        {
            App.Roster.terminateChat(jid);
        }

        private void updatePresence(Presence presence)
        {
            if (App.Roster != null)
            {
                App.Roster.updatePresence(presence);
            }
        }

        private void processMessage(Message message)
        {
            if (App.Roster != null)
            {
                App.Roster.processMessage(message);
            }
        }
        #endregion

        /// <summary>
        /// After login: asks for the Acl, the company properties and the roster, and goes online.
        /// </summary>
        public void sendInitIQ()
        {
            sendPacket(new Acl());
            sendPacket(new CorpPropIQ());
            sendPacket(new RosterPacket());
            sendPresence(Presence.Mode.available);
        }

        public void sendPresence(Presence.Mode mode)
        {
            Presence presence = new Presence(Presence.Type.available);
            presence.setMode(mode);
            presence.AppType = XTGlobals.APP_TYPE;
            sendPacket(presence);
        }

        /// <summary>
        /// Offers the company's satisfaction survey (from the Acl) to the device whose session
        /// closed, as a headline message: the link as subject, the topic as body.
        /// </summary>
        public void sendSurveyPacket(Device device)
        {
            if (acl == null || string.IsNullOrEmpty(acl.SurveyURL))
            {
                return;
            }
            Message message = new Message(device.JID, Message.Type.headline);
            message.setSubject(acl.SurveyURL);
            message.setBody(acl.SurveyTopic);
            sendPacket(message);
        }

        /// <summary>
        /// Tells the server that this agent takes the customer waiting in the queue.
        /// </summary>
        public void sendQueueAck(QueueItem item)
        {
            QueueIQ iq = new QueueIQ { Act = "ack", Client = item.JID, Channel = item.Channel };
            iq.setType(IQ.Type.SET);
            sendPacket(iq);
        }
    }
}
