using System;
using System.Collections.Generic;
using System.Threading;
using IXSALIA.queue;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;
using Xunit;

namespace IXSALIA.Tests
{
    /// <summary>
    /// Packets, the parser and the inbound routing, through AgentService and the engine stand-in.
    /// </summary>
    [Collection("engine")]
    public class XmppTests : IDisposable
    {
        private readonly AgentService agent = EngineTests.Start();
        private readonly List<string> sent = new List<string>();
        private readonly Handler handler = new Handler();

        class Handler : IQHandler
        {
            public List<IQ> IQs = new List<IQ>();
            public Action<IQ> Sees = iq => { };
            public void handleIQ(IQ packet) { Sees(packet); IQs.Add(packet); }
        }

        /// <summary>A UI-thread stand-in: it only queues what is posted to it.</summary>
        class QueueContext : SynchronizationContext
        {
            public List<Action> Posted = new List<Action>();
            public override void Post(SendOrPostCallback d, object state) { Posted.Add(() => d(state)); }
        }

        public XmppTests()
        {
            agent.SetLogOutputDelegate(line => sent.Add(line));
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            IQDispatcher.addHandler(handler);
            SynchronizationContext.SetSynchronizationContext(old);
        }

        public void Dispose()
        {
            agent.SetLogOutputDelegate(null);
        }

        private static T Parse<T>(string xml) where T : Packet
        {
            return Assert.IsAssignableFrom<T>(PacketParserUtils.parsePacket(xml));
        }

        [Fact]
        public void SampleStanzasParse()
        {
            // The test stanzas of MainWindow.LoginAndSessions.cs.
            RosterPacket roster = Parse<RosterPacket>("<iq type='result' to='agent@im.example' id='2'> <query xmlns='jabber:iq:roster'> <item jid='10000@im.example' name='t100' subscription='both'> <group>A组</group> </item> <item jid='10001@im.example' name='test001' subscription='both'> <group>B组</group></item><item jid='10003@im.example' subscription='both'><group>A组</group></item></query></iq>");
            Assert.Equal(IQ.Type.RESULT, roster.getType());
            Assert.Equal(3, roster.getRosterItemCount());
            RosterPacket.Item item = (RosterPacket.Item)roster.getRosterItems()[1];
            Assert.Equal("10001@im.example", item.getUser());
            Assert.Equal("test001", item.getName());
            Assert.Equal(RosterPacket.ItemType.both, item.getItemType());
            Assert.Equal(new[] { "B组" }, item.getGroupNames());
            Assert.Null(((RosterPacket.Item)roster.getRosterItems()[2]).getName());

            SysinfoIQ sysinfo = Parse<SysinfoIQ>("<iq xmlns:cli='jabber:client' id='8N8R6-7' to='20000@im.example/xt_e' type='result' from='9060977@im.example/xt_p'><query xmlns='xt:sysinfo'><response type='mbPhone'><data type='mbPhone'>{\"mbSysInfo\":[\"13900000000\",\"中国电信\",\"no\",\"华为C8820\",\"Android 4.0\"],\"MemoryInfo\":[\"500\",\"200\",\"50\"]}</data></response></query></iq>");
            Assert.StartsWith("{\"mbSysInfo\":[\"13900000000\",\"中国电信\"", sysinfo.JsonData);

            Presence presence = Parse<Presence>("<presence from='10000@im.example' xml:lang='en'> <show>dnd</show> <status>Wooing Juliet</status> </presence>");
            Assert.Equal("10000@im.example", presence.getFrom());
            Assert.Equal(Presence.Type.available, presence.getType());
            Assert.Equal(Presence.Mode.dnd, presence.getMode());
            Assert.Equal("Wooing Juliet", presence.getStatus());

            Message chat = Parse<Message>("<message from='10000@im.example' id='pa73b4n7' to='agent@im.example' type='chat'><subject>subject:ACT II, SCENE II</subject><body>help, I forgot my lines!</body></message>");
            Assert.Equal(Message.Type.chat, chat.getType());
            Assert.Equal("10000@im.example", chat.getFrom());
            Assert.Equal("subject:ACT II, SCENE II", chat.getSubject());
            Assert.Equal("help, I forgot my lines!", chat.getBody());
            Assert.Equal(Message.Type.headline, Parse<Message>("<message from='im.example' id='pa73b4n7' to='agent@im.example' type='headline'><subject>http://www.vendor.example</subject><body>help, I forgot my lines!</body></message>").getType());
        }

        [Fact]
        public void AclParses()
        {
            Acl acl = Parse<Acl>("<iq type='result' id='a1'><xt xmlns='xt:acl'><uid>u1</uid><vip>1</vip><cid>12</cid><corp>某公司</corp><contact_size>50</contact_size><cdata>c</cdata></xt></iq>");
            Assert.Equal("u1", acl.UID);
            Assert.True(acl.VIP);
            Assert.Equal(12, acl.CorpID);
            Assert.Equal("某公司", acl.CorpName);
            Assert.Equal(50, acl.ContactSize);
            Assert.Equal("c", acl.CData);
        }

        [Fact]
        public void CorpPropertiesAreAppliedThenHandled()
        {
            Dictionary<string, string> old = XTGlobals.CorpProperties;
            XTGlobals.CorpProperties = new Dictionary<string, string>();
            try
            {
                string seen = null;
                handler.Sees = iq => seen = iq is CorpPropIQ ? XTGlobals.CorpProperties["survey.pop"] + " " + XTGlobals.CorpProperties["record.screen"] : seen;
                AgentService.Test_XmppMessageReceived("<iq type='result' id='c1'><xt xmlns='xt:corpprop'><prop name='survey.pop'>true</prop><prop name='record.screen'>1</prop></xt></iq>");
                Assert.Equal("true 1", seen);
            }
            finally
            {
                XTGlobals.CorpProperties = old;
            }
        }

        [Fact]
        public void HandlersRunOnTheContextTheyRegisteredFrom()
        {
            QueueContext ui = new QueueContext();
            Handler onUi = new Handler();
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            IQDispatcher.addHandler(onUi);
            SynchronizationContext.SetSynchronizationContext(old);

            AgentService.Test_XmppMessageReceived("<iq type='set' id='h1'/>");
            Assert.Empty(onUi.IQs);
            ui.Posted.ForEach(run => run());
            Assert.Equal("h1", Assert.Single(onUi.IQs).getPacketID());
        }

        [Fact]
        public void ReplyGoesToTheListenerNotTheHandlers()
        {
            IQ reply = null;
            LimitIQ request = new LimitIQ("10000@im.example", LimitIQ.ACT_START);
            new IQTaskListener { Callback = iq => reply = iq }.send(request, 10, false);
            Assert.Contains(sent, line => line.Contains("id=\"" + request.getPacketID() + "\""));

            AgentService.Test_XmppMessageReceived("<iq type='result' id='" + request.getPacketID() + "' from='10000@im.example/xt_c'><xt xmlns='xt:limit' act='start' left='0' interval='60' msg='试用已到期'/></iq>");
            LimitIQ limit = Assert.IsType<LimitIQ>(reply);
            Assert.Equal(0, limit.Left);
            Assert.Equal(60, limit.Interval);
            Assert.Equal("试用已到期", limit.Message);
            Assert.DoesNotContain(handler.IQs, iq => iq.getPacketID() == request.getPacketID());

            // A second reply with that id is no longer awaited.
            AgentService.Test_XmppMessageReceived("<iq type='result' id='" + request.getPacketID() + "'/>");
            Assert.Contains(handler.IQs, iq => iq.getPacketID() == request.getPacketID());
        }

        [Fact]
        public void UnansweredRequestTimesOut()
        {
            ManualResetEventSlim timedOut = new ManualResetEventSlim();
            bool called = false;
            new IQTaskListener { Callback = iq => called = true, Timeout = () => timedOut.Set() }.send(new VCard(), 1, false);
            Assert.True(timedOut.Wait(5000));
            Assert.False(called);
        }

        [Fact]
        public void PacketsReachTheEngineAsXml()
        {
            IQ first = new CorpPropIQ(), second = new CorpPropIQ();
            AgentService.sendPacket(first);
            AgentService.sendPacket(second);
            Assert.NotEqual(first.getPacketID(), second.getPacketID());
            Assert.Contains(sent, line => line.Contains("<iq id=\"" + second.getPacketID() + "\" type=\"get\"><xt xmlns=\"xt:corpprop\">"));

            Message message = new Message("10000@im.example", Message.Type.headline);
            message.setSubject("http://www.vendor.example");
            message.setBody("a < b");
            AgentService.sendPacket(message);
            Assert.Contains(sent, line => line.Contains("<message to=\"10000@im.example\" type=\"headline\"><subject>http://www.vendor.example</subject><body>a &lt; b</body></message>"));

            agent.sendPresence(Presence.Mode.away);
            Assert.Contains(sent, line => line.Contains("<presence><show>away</show>"));
        }

        [Fact]
        public void TakingAQueuedCustomerSendsItsAck()
        {
            agent.sendQueueAck(new QueueItem { JID = "10000@im.example", Channel = "c7" });
            Assert.Contains(sent, line => line.Contains(" type=\"set\"><xt xmlns=\"xt:queue\" act=\"ack\" client=\"10000@im.example\" channel=\"c7\"></xt></iq>"));
        }

        [Fact]
        public void QueueItemAndDevicePropertiesTakeTheNewerValues()
        {
            QueueItem item = new QueueItem { JID = "10000@im.example", Name = "", Group = "", Time = "1", Description = "", Status = "wait" };
            item.copy(new QueueItem { JID = "10000@im.example", Name = "", Group = "", Time = "2", Description = "", Status = "busy" });
            Assert.Equal("busy", item.Status);

            Device device = new Device { JID = "10000@im.example/xt_c" };
            device.updateProperty("model", "X1");
            device.updateProperty("model", null);
            device.updateProperty("model", "X2");
            Assert.Equal("X2", device.Properties["model"]);
        }

        [Fact]
        public void RandomCodesUseEveryDigitAndLetter()
        {
            Assert.Equal(36, new HashSet<char>(StringUtils.random(3000)).Count);
        }

        [Fact]
        public void RenamingADeviceSendsARosterSetForItsBareJid()
        {
            new Roster().rename(new Device { JID = "10000@im.example/xt_c", Group = "A组" }, "前台");
            Assert.Contains(sent, line => line.Contains(" type=\"set\"><query xmlns=\"jabber:iq:roster\" ><item jid=\"10000@" + XTGlobals.XMPP_DOMAIN + "\" name=\"前台\"><group>A组</group></item>"));
        }

        [Fact]
        public void ShutdownCarriesTheAuthorizationCodeAsToken()
        {
            // As ShutdownWindow.btnSend_Click sends it, with the code "1234".
            Device device = new Device { JID = "10000@im.example/xt_c", Key = "1234" };
            AgentService.sendPacket(new SysinfoIQ(device.JID, device.Authorize, SysinfoIQ.TYPE_REBOOT, ""));
            Assert.Contains(sent, line => line.Contains("<query xmlns=\"xt:sysinfo\" token=\"81dc9bdb52d04dc20036dbd8313ed055\"><request type=\"reboot\"></request></query>"));
        }

        [Fact]
        public void ExtensionPackets()
        {
            UserPropIQ props = Parse<UserPropIQ>("<iq type='result' id='p1'><xt xmlns='xt:userprop' uid='10000'><prop name='remark'>前台电脑</prop></xt></iq>");
            Assert.Equal("10000", props.UID);
            Assert.Equal("前台电脑", props.Properties["remark"]);

            Assert.Equal("10000@im.example", Parse<RemoteControlToAgentPacket>("<iq type='set' id='r1' from='user2@im.example/xt_e'><xt xmlns='xt:rcagent' peer='10000@im.example'/></iq>").getPeerId());

            // A setting change, as SetWifiUC sends it.
            AgentService.sendPacket(new MbSettingIQ("9060977@im.example/xt_android", "tok", MbSettingIQ.RequestType.wifi, "\"State\":" + true));
            Assert.Contains(sent, line => line.Contains("<xt xmlns=\"xt:mbsetting\" token=\"tok\" type=\"wifi\">{&quot;State&quot;:True}</xt>"));
        }
    }
}
