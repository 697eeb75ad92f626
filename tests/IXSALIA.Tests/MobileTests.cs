using System.Collections.Generic;
using IXSALIA.mobile.DeviceData;
using IXSALIA.util;
using IXSALIA.xmpp;
using Xunit;

namespace IXSALIA.Tests
{
    /// <summary>
    /// The Android settings page's MobileConfigIQ read, as the page sends it and the replies come back.
    /// </summary>
    [Collection("engine")]
    public class MobileTests
    {
        private readonly AgentService agent = EngineTests.Start();

        private IQ Ask(string reply)
        {
            IQ result = null;
            List<string> sent = new List<string>();
            MobileConfigIQ request = new MobileConfigIQ("9060977@im.example/xt_android", "/", "tok");
            agent.SetLogOutputDelegate(line => sent.Add(line));
            try
            {
                new IQTaskListener { Callback = iq => result = iq }.send(request, 10, false);
                Assert.Contains(sent, line => line.Contains("<cmd xmlns=\"xt:mobileconfig\" token=\"tok\" path=\"/\" >"));
                AgentService.Test_XmppMessageReceived(string.Format(reply, request.getPacketID()));
            }
            finally
            {
                agent.SetLogOutputDelegate(null);
            }
            return result;
        }

        [Fact]
        public void ConfigReplyGivesJsonDataForDeviceInfo()
        {
            IQ reply = Ask("<iq type='result' id='{0}' from='9060977@im.example/xt_android'><cmd xmlns='xt:mobileconfig' param='/'>\n  <data>{{\"bluetooth\":{{\"State\":true,\"VisibilityTime\":300}},\"display\":{{\"SleepTime\":30000}}}}</data>\n</cmd></iq>");
            Assert.IsType<MobileConfigIQ>(reply);
            Assert.False(reply.isError());
            DeviceInfo info = StringUtils.jsonToObject<DeviceInfo>(reply.JsonData);
            Assert.True(info.bluetooth.State);
            Assert.Equal(300, info.bluetooth.VisibilityTime);
            Assert.Equal(30000, info.display.SleepTime);
        }

        [Fact]
        public void ErrorReplyGivesItsCondition()
        {
            IQ reply = Ask("<iq type='error' id='{0}'><cmd xmlns='xt:mobileconfig'/><error code='406' type='modify'><not-acceptable xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
            Assert.True(reply.isError());
            Assert.True(XMPPError.Condition.not_acceptable.Equals(reply.getError().getCondition()));

            // The phone's own refusal, inside cmd, survives the iq's parsing.
            reply = Ask("<iq type='error' id='{0}'><cmd xmlns='xt:mobileconfig' param='/'><error reason='refused'/></cmd></iq>");
            Assert.True(XMPPError.Condition.request_refused.Equals(reply.getError().getCondition()));
        }
    }
}
