using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IXSALIA.raldezo;
using IXSALIA.xmpp;
using Xunit;

namespace IXSALIA.Tests
{
    /// <summary>
    /// The engine binding through AgentService, with the stand-in libRaldeZo.so that the test build
    /// puts beside the tests.
    /// </summary>
    [Collection("engine")]
    public class EngineTests
    {
        /// <summary>App.OnStartup's sequence.</summary>
        internal static AgentService Start()
        {
            AgentService agent = AgentService.Instance;
            Assert.True(agent.LoadRaldeZo());
            agent.InitCallback();
            Assert.Equal(0, agent.Init(XTService.XMPP_LOG_INFO));
            return agent;
        }

        class StateListener : XmppStateListener
        {
            public List<int> States = new List<int>();
            public void onXmppStateChange(int state, int code) { States.Add(state); }
        }

        class FileListener : FileTransEventListener
        {
            public List<string> Events = new List<string>();
            public void onFileTransStateEvent(uint transid, int transEvent, IntPtr param0, IntPtr param1) { Events.Add("state " + transid + " " + transEvent); }
            public void onFileTransProgressEvent(uint transid, long speed, long current, long total) { Events.Add("progress " + transid + " " + current + "/" + total); }
        }

        [Fact]
        public void LoginReportsOpenAndLogoutReportsClosed()
        {
            AgentService agent = Start();
            StateListener listener = new StateListener();
            XmppStateDispatcher.addListener(listener);
            try
            {
                Assert.Equal(0, agent.Login("u1", "xmpp.example", "xt_e", "pwd", "localhost", 5222));
                Assert.Equal(new[] { XTService.XMPP_STATE_START, XTService.XMPP_STATE_OPENING, XTService.XMPP_STATE_OPEN }, listener.States);
                Assert.True(AgentService.Logined);

                agent.Logout();
                Assert.Equal(XTService.XMPP_STATE_CLOSED, listener.States[listener.States.Count - 1]);
                Assert.False(AgentService.Logined);
            }
            finally
            {
                XmppStateDispatcher.removeListener(listener);
            }
        }

        [Fact]
        public void UserJidFollowsTheIdOfTheNextLogin()
        {
            User user = new User { ID = "u1" };
            Assert.StartsWith("u1@", user.JID);
            user.ID = "u2";
            Assert.StartsWith("u2@", user.JID);
        }

        [Fact]
        public void FileTransferEventsReachTheDispatcher()
        {
            AgentService agent = Start();
            string offered = null;
            FileTransEventDispatcher.ReceiveDelegate old = FileTransEventDispatcher.OnReceiveRequest;
            FileTransEventDispatcher.OnReceiveRequest = (transid, uid, type, param0, param1) =>
                offered = transid + " " + Marshal.PtrToStringAnsi(uid) + " " + Marshal.PtrToStringAnsi(param0) + " " + (long)param1;
            FileListener listener = new FileListener();
            FileTransEventDispatcher.addListener(listener);
            IntPtr uid = Marshal.StringToHGlobalAnsi("10000@xmpp.example/xt_c");
            IntPtr path = Marshal.StringToHGlobalAnsi("report.txt");
            try
            {
                agent.OnRequest(7, uid, (int)eRequestType.REQUEST_FILE_TRANSFER, path, (IntPtr)2048);
                agent.OnRequest(8, uid, 99, path, IntPtr.Zero);
                agent.OnFileTransferProgress(7, 100, 1024, 2048);
                agent.OnFileTransferState(7, (int)FileTransState.COMPLETE, IntPtr.Zero, IntPtr.Zero);

                Assert.Equal("7 10000@xmpp.example/xt_c report.txt 2048", offered);
                Assert.Equal(new[] { "progress 7 1024/2048", "state 7 " + (int)FileTransState.COMPLETE }, listener.Events);
            }
            finally
            {
                FileTransEventDispatcher.removeListener(listener);
                FileTransEventDispatcher.OnReceiveRequest = old;
                Marshal.FreeHGlobal(uid);
                Marshal.FreeHGlobal(path);
            }
        }

        class TaskListener : StreamProxyEventListener, RemoteFileResponseListener
        {
            public BlockingCollection<string> Events = new BlockingCollection<string>();
            public void onStreamProxyEvent(string fulljid, uint taskid, XTService.eStreamProxyEvent e, IntPtr data) { Events.Add(taskid + " " + e + " " + Marshal.ReadInt32(data)); }
            public void onRemoteFileResponse(string fulljid, uint taskid, int response, IntPtr data)
            {
                XTService.RemoteFileResponse r = (XTService.RemoteFileResponse)response;
                Events.Add(taskid + " " + r + (r == XTService.RemoteFileResponse.INNER_INIT ? " " + Marshal.ReadInt32(data) : ""));
            }
            public string Next() { string e; Assert.True(Events.TryTake(out e, 5000)); return e; }
        }

        // The SSH job's join and the remote file job's.
        [Fact]
        public void ProxyAndFileTasksReportTheirInnerPort()
        {
            AgentService agent = Start();
            TaskListener listener = new TaskListener();
            StreamProxyEventDispatcher.addListener(listener);
            RemoteFileResponseDispatcher.addListener(listener);
            try
            {
                uint proxy = agent.InitStreamProxyClient("10000@xmpp.example/xt_l", "789456", "127.0.0.1", 22, true);
                Assert.Equal(proxy + " INNER_SRV_INIT 22", listener.Next());
                uint files = agent.InitRemoteFileManager("10000@xmpp.example/xt_c", "123456");
                Assert.Equal(files + " AUTHORIZED", listener.Next());
                Assert.Equal(files + " INNER_INIT " + (Environment.GetEnvironmentVariable("RALDEZO_FILE_PORT") ?? "21"), listener.Next());
            }
            finally
            {
                StreamProxyEventDispatcher.removeListener(listener);
                RemoteFileResponseDispatcher.removeListener(listener);
            }
        }
    }
}
