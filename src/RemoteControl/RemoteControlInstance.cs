/*
 * Manages one remote-control session with a single device. RemoteControlObject registers itself
 * with VNCEventDispatcher when constructed, then starts a session through one of several entry
 * points: a direct local connect, a password query, a request that waits for the peer to confirm,
 * or accepting an incoming client id. The resulting client id is stored in vncClientID. Dispatcher
 * callbacks are filtered by that id; they update the status tips on the auth or loading window and
 * open, feed or drop the RemoteControlWindow. A nonzero vncClientID marks an active session, so
 * the public entry points return early while it is set, and the disconnect, reject and terminate
 * states reset it to 0.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using IXSALIA.raldezo;

namespace IXSALIA.RemoteControl
{
    /// <summary>
    /// Holds no state; its only member is an empty constructor.
    /// </summary>
    public class RemoteControlInstance
    {

        public RemoteControlInstance()
        {

        }

    }

    /// <summary>
    /// Receives dispatcher callbacks for one device; the requestRemoteControl flag decides which
    /// prompt window (auth or loading) shows tips and is closed.
    /// </summary>
    public class RemoteControlObject : VNCEventListener
    {
        /// <summary>
        /// Filled from device.Key inside doQuery, not from the constructor.
        /// </summary>
        private string requestUID;
        private string requestPWD;
        /// <summary>
        /// 0 means no session; it is compared against the clientid of every callback.
        /// </summary>
        private uint vncClientID = 0;
        private AuthWindow authWnd = null;
        private LoadingWindow loadingWnd = null;
        private RemoteControlWindow remoteControlWindow = null;
        private Device device = null;
        /// <summary>
        /// False selects the query path with AuthWindow, true selects the request or accept path
        /// with LoadingWindow.
        /// </summary>
        private bool requestRemoteControl = false;
        /// <summary>
        /// Frame size reported by the FRAME_INIT event; the canvas is initialized only when both
        /// values are positive.
        /// </summary>
        private int frameWidth = 0;
        private int frameHeight = 0;

        /* constructors & destructor */

        public RemoteControlObject( string uid, Device device )
        {
            requestUID = uid;
            this.device = device;
            // Registering here means callbacks can arrive as soon as the constructor returns,
            // before any session id is set.
            VNCEventDispatcher.addListener(this);
        }

        ~RemoteControlObject()
        {
            VNCEventDispatcher.removeListener( this );
        }

        /* local connect */

        public bool LocalConnect( string ip, int port, string password )
        {
            // For example, host "pc" and port 5900 give "pc:5900".
            string connectionStr = ip + ":" + port.ToString();
            // The returned id is cast to uint and the window is created with it; the method
            // returns true without checking the id.
            vncClientID = (uint)AgentService.Instance.xtvConnect(connectionStr, password, XTService.E_ENC_TIGHT, XTService.E_QUALITY_MIDDLE );
            CreateRemoteControlWindow();
            return true;
        }

        /* query remote control */

        public bool QueryRemoteControl()
        {
            if( vncClientID > 0 )
                return true;

            // Marks the query path before any tip is shown, so updateTips writes to the auth
            // window.
            requestRemoteControl = false;
            // The auth window is created once and reused on later calls; confirming runs doQuery
            // and cancelling runs doCancel.
            if( authWnd == null  )
            {
                authWnd = new AuthWindow( this.device );
                authWnd.Callback = new AuthCallBack( doQuery );
                authWnd.CancelCallback = new CancelCallBack( doCancel );
            }
            if( authWnd != null )
            {
                updateTips("请输入授权码：");
                authWnd.xShow();
            }
            return true;
        }

        /* request remote control */

        public bool RequestRemoteControl()
        {
            if( vncClientID > 0 )
                return true;

            // Set before the loading window is shown so that tips and the later close go to the
            // loading window.
            requestRemoteControl = true;
            if( loadingWnd == null )
            {
                loadingWnd = new LoadingWindow( device.Name );
                loadingWnd.CancelCallback = new CallBack( doCancel );
            }
            updateTips("请稍候，等待对方确认...");
            loadingWnd.xShow();

            // Unlike the query path, the request is sent at once; doQuery takes its request branch
            // because the flag was set above.
            doQuery();
            return true;
        }

        /* accept a request remote control */

        public void AcceptRemoteControl( uint clientid )
        {
            if( vncClientID > 0 )
                return;

            requestRemoteControl = true;
            if( loadingWnd == null )
            {
                loadingWnd = new LoadingWindow( device.Name );
                loadingWnd.CancelCallback = new CallBack( doCancel );
            }
            updateTips("请稍候，正在连接...");
            loadingWnd.xShow();
            // The id is stored before the window is built, so the window is bound to this client
            // before AgentService accepts it.
            vncClientID = clientid;
            CreateRemoteControlWindow();
            AgentService.Instance.AcceptRemoteControl( clientid );
        }

        /* reject remote control */

        public void RejectRemoteControl( uint clientid )
        {
            // The id is cleared first, so later callbacks for this client are ignored.
            vncClientID = 0;
            if( remoteControlWindow != null )
            {
                remoteControlWindow.xClose();
                remoteControlWindow = null;
            }
            AgentService.Instance.TerminateRemoteControl( clientid, XTService.TerminateType.Refused );
        }

        /* create remote control window if the window doesn't existed */

        private void CreateRemoteControlWindow()
        {
            if( remoteControlWindow == null )
            {
                remoteControlWindow = new RemoteControlWindow( vncClientID );
            }
        }

        /* event callback when remote control state changed. */

        public void onRemoteControlEvent(uint clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
        {
            // Events for any other session are ignored; while the id is 0, only a clientid of 0
            // gets through.
            if( clientid != vncClientID )
                return;

            if( vncEvent == XTService.EVENT_XTV_STATE_CHANGED )
            {
                // msg carries the new state; param1 carries the error code that the REJECT case
                // maps to a tip.
                XTService.XTVState state = (XTService.XTVState)msg;
                doVNCStateChange( state, param0.ToInt32(), param1.ToInt32() );
            }
            else if( vncEvent == XTService.EVENT_XTV_FRAME_INIT )
            {
                // Explicit IntPtr-to-int conversions; a zero or negative dimension skips canvas
                // initialization but is still stored.
                frameWidth = (int)param0;
                frameHeight = (int)param1;
                if( remoteControlWindow != null && frameWidth > 0 && frameHeight > 0 )
                {
                    remoteControlWindow.RemoteCanvas.InitFrame( frameWidth, frameHeight );
                }
            }

        }

        /* frame update. */

        public void onRemoteControlFrameUpdate(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
        {
            if( vncClientID != clientid )
                return;

            // An exception from the canvas is printed and swallowed, so it does not propagate back
            // into the dispatcher.
            try
            {
                remoteControlWindow.RemoteCanvas.UpdateFrame(buf, size, x, y, width, height, type);
            }
            catch( Exception e )
            {
                Console.WriteLine(e.ToString());
            }

        }

        /* Request a remote control. */

        public void onRemoteControlRequest(uint clientid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {

        }

        /* query and request */

        private void doQuery()
        {
            // Reached from the auth window's confirm callback and from RequestRemoteControl; it
            // does nothing once a session id exists.
            if( vncClientID > 0 )
                return;

            if( requestRemoteControl == false )
            {
                // The password comes from device.Key; if that is null or empty, no query is sent
                // and the id stays 0.
                requestPWD = device.Key;
                if( string.IsNullOrEmpty( requestPWD ) == false )
                {
                    // A returned id of 0 means the query failed, so no window is created and the
                    // tip is left as it was.
                    vncClientID = AgentService.Instance.QueryRemoteControl(requestUID, requestPWD, 0, XTService.E_ENC_TIGHT, XTService.E_QUALITY_MIDDLE);
                    if (vncClientID > 0)
                    {
                        updateTips("请稍候，正在连接...");
                        CreateRemoteControlWindow();
                    }
                }
            }
            else
            {
                // Unlike the query, the request carries no password; the peer must confirm before
                // the state advances.
                vncClientID = AgentService.Instance.RequestRemoteControl(requestUID, 0, XTService.E_ENC_TIGHT, XTService.E_QUALITY_MIDDLE);
                if (vncClientID > 0)
                {
                    updateTips("请稍候，等待对方确认...");
                    CreateRemoteControlWindow();
                }
            }

        }

        /* cancel query remote control and then close window */

        private void doCancel()
        {
            // Acts only while a session id exists: it ends the session with a Normal terminate,
            // notifies the window, and resets both fields.
            if( vncClientID > 0 )
            {
                AgentService.Instance.TerminateRemoteControl( vncClientID, XTService.TerminateType.Normal );
                remoteControlWindow.RemoteDisconnected();
                remoteControlWindow = null;
                vncClientID = 0;
            }
        }

        /* handle remote control state changed */

        private void doVNCStateChange( XTService.XTVState state, int param0, int param1 )
        {
            // Maps each XTVState reported by the dispatcher to tip text or to a change of session
            // state; unlisted states are ignored.
            switch( state )
            {
                case XTService.XTVState.INNER_INIT:
                    {
                        updateTips("已通过认证，正在尝试连接...");
                    }
                    break;
                case XTService.XTVState.STREAM_ESTABISH:
                    {
                        updateTips("数据通道已连接，尝试远程控制...");
                    }
                    break;
                case XTService.XTVState.ESTABISH:
                    {
                        // Once the session is established, the prompt window is closed and the
                        // remote window is shown.
                        closeWindow();
                        if( remoteControlWindow != null )
                        {
                            remoteControlWindow.xShow(true);
                        }
                    }
                    break;
                case XTService.XTVState.DISCONNECT:
                    {
                        // Clears the id and drops the window reference without calling any method
                        // on the window.
                        vncClientID = 0;
                        remoteControlWindow = null;
                    }
                    break;
                case XTService.XTVState.REJECT:
                    {
                        // Clears the session, then turns the error code in param1 into a tip; an
                        // unknown code such as 7 shows the generic text followed by "7".
                        vncClientID = 0;
                        if( remoteControlWindow != null )
                        {
                            remoteControlWindow.RemoteDisconnected();
                            remoteControlWindow = null;
                        }
                        if( param1 == XTService.E_XTV_ERROR_UNAUTHORIZE )
                            updateTips("密码错误，无法访问！");
                        else if( param1 == XTService.E_XTV_ERROR_UNSPECIFYUSER )
                            updateTips("未被授权，无法访问！");
                        else if( param1 == XTService.E_XTV_ERROR_FORBID_VISIT )
                            updateTips("对方计算机禁止访问！");
                        else if( param1 == XTService.E_XTV_ERROR_SESSION_ERROR )
                            updateTips("连接过于频繁，请稍后再试！");
                        else if( param1 == XTService.E_XTV_ERROR_REFUSE )
                            updateTips("请求被拒绝！");
                        else
                            updateTips("访问错误：" + param1.ToString());
                    }
                    break;
                case XTService.XTVState.TERMINATE:
                    {
                        // Like REJECT but calls RemoteTerminated instead of RemoteDisconnected,
                        // and sets no tip.
                        vncClientID = 0;
                        if( remoteControlWindow != null )
                        {
                            remoteControlWindow.RemoteTerminated();
                            remoteControlWindow = null;
                        }                        
                    }
                    break;
                default:
                    break;
            }
        }

        private void updateTips( string text )
        {
            // When the selected window has not been created, as after LocalConnect, the text is
            // dropped.
            if( requestRemoteControl == false && authWnd != null )
            {
                authWnd.setTips(text);
            }
            else if( requestRemoteControl && loadingWnd != null )
            {
                loadingWnd.setTips( text );
            }
        }

        private void closeWindow()
        {
            // Uses the same selection rule as updateTips, so the window that showed the tips is
            // the one closed.
            if( requestRemoteControl == false && authWnd != null )
            {
                authWnd.xClose();
            }
            else if( requestRemoteControl && loadingWnd != null )
            {
                loadingWnd.xClose();
            }
        }
    }
}
