/*
 * Hosts one device's remote-desktop session inside a tab. A session starts in one of three ways:
 * by auth code through AuthWindow, by invite through RequestRemoteControl followed by waiting for
 * the peer, or by accepting an incoming request. Each path stores the client id and sets
 * IsRemoting before any connection event arrives. VNC events come in through the listener
 * callbacks and are filtered by vncClientID; state changes are posted to the UI dispatcher, where
 * doVNCStateChange updates the waiting window's tips or calls onConnected or onDisconnect.
 * onConnected counts the session against the non-VIP limit, may start recording, sends a start
 * LimitIQ and swaps the panels; onDisconnect undoes this and moves any recording into the sync
 * folder. The tab can also move into a PopRControlWindow and back, and the isClose and
 * popWindowIsClosing flags decide whether closing that window also ends the session.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Serialization;
using IXSALIA.model;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;
using IXSALIA.raldezo;

namespace IXSALIA.device
{
    public partial class RemoteView : UserControl, VNCEventListener, ClipboardMonitorListener
    {
        /// <summary>
        /// Device being controlled; its JID, Key, Name, ID and Authorize feed every request, window
        /// title and file path built here.
        /// </summary>
        private Device device;

        /// <summary>
        /// Id of the current session, 0 when there is none. Events and frames carrying another id
        /// are dropped, and every menu command sends this id as it stands. Disconnect, reject and a
        /// normal terminate reset it to 0.
        /// </summary>
        private UInt32 vncClientID = 0;

        /// <summary>
        /// Frame size from EVENT_XTV_FRAME_INIT; the canvas is set up only when both values are
        /// positive.
        /// </summary>
        private int frameWidth;

        private int frameHeight;

        /// <summary>
        /// Tab hosting this view. It moves between controlPanel and the popup window's tab control,
        /// and Dispose_Memory sets it to null.
        /// </summary>
        private TabItem remoteTabItem;

        /// <summary>
        /// Tab control that held the tab at construction; the tab is reinserted here when the popup
        /// closes.
        /// </summary>
        private TabControl controlPanel;

        /// <summary>
        /// True while the tab lives in PopRControlWindow; set by BtnMoveRemote_Click_1 and cleared
        /// in moveTab_Closing.
        /// </summary>
        private bool IsPopupWindow = false;

        /// <summary>
        /// Owner whose popWind field holds the popup window this view creates, closes and clears.
        /// </summary>
        private PCControl pcControl;

        /// <summary>
        /// Backing field for LoadingWind. It is read directly where the getter's
        /// create-and-activate side effect is not wanted.
        /// </summary>
        private LoadingWindow loadingWind;

        /// <summary>
        /// Created on the first auth-code attempt and reused, so its callbacks are bound only once.
        /// </summary>
        private AuthWindow authWind;

        /// <summary>
        /// Recording path set in onConnected; onDisconnect moves the file only if it exists.
        /// </summary>
        private string recordFile;

        /// <summary>
        /// Remote cursor toggle state; it starts false and is flipped before being sent.
        /// </summary>
        private bool displayRemoteCursor;

        /// <summary>
        /// Whether remote input is blocked. It changes only when the agent call returns 0, and
        /// onDisconnect resets it to false.
        /// </summary>
        private bool disableRemoteInput;

        /// <summary>
        /// Zoom mode names, compared with the Tag of the zoom menu items and passed on to the
        /// canvas.
        /// </summary>
        private static string ZOOM_MODE_AUTO = "auto";

        private static string ZOOM_MODE_ORIGINAL = "original";

        /// <summary>
        /// Quality used for invite requests and the last quality chosen from the menu; the
        /// auth-code path passes E_QUALITY_MIDDLE directly.
        /// </summary>
        private int DEFAULT_QUALITY = XTService.E_QUALITY_MIDDLE;

        /// <summary>
        /// When true, closing the popup also ends the session. Code that closes the popup only to
        /// return the tab sets it to false first, and moveTab_Closing sets it back to true.
        /// </summary>
        private bool isClose = true;

        /// <summary>
        /// True only while moveTab_Closing runs, so that the onDisconnect it triggers does not call
        /// Close on a window that is already closing.
        /// </summary>
        private bool popWindowIsClosing;

        public RemoteView(PCControl pcControl, TabItem tabItem, Device device)
        {
            this.InitializeComponent();
            this.pcControl = pcControl;
            this.remoteTabItem = tabItem;
            // The tab must already sit in a TabControl: a different parent makes the cast throw,
            // and no parent leaves null, which breaks the subscription below.
            this.controlPanel = (TabControl)this.remoteTabItem.Parent;
            this.device = device;
            this.RemoteCanvas.Focusable = true;
            this.controlPanel.DataContextChanged += new DependencyPropertyChangedEventHandler(this.controlPanel_DataContextChanged);
            // Receives events for every session; each callback compares the client id before
            // acting.
            VNCEventDispatcher.addListener(this);
            this.GotFocus += new RoutedEventHandler(this.RemoteView_GotFocus);
            // Removed in Dispose_Memory; delegate equality compares target and method, so the new
            // delegate there matches this one.
            App.AppActivatedHandler += new EventHandler(this.App_AppActivatedHandler);
            this.initInput();
        }

        /// <summary>
        /// Key and wheel handlers are attached only when SettingUtils.ForceRemoteInput is set; the
        /// key handlers forward input only while IsRemoting.
        /// </summary>
        private void initInput()
        {
            if (SettingUtils.ForceRemoteInput && this.RemoteCanvas != null)
            {
                this.RemoteCanvas.KeyDown += new KeyEventHandler(this.RemoteCanvas_KeyDown);
                this.RemoteCanvas.KeyUp += new KeyEventHandler(this.RemoteCanvas_KeyUp);
                this.RemoteCanvas.MouseWheel += new MouseWheelEventHandler(this.RemoteCanvas_MouseWheel);
            }
        }

        private void My_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine(e.Delta.ToString());
        }

        /// <summary>
        /// When the application is activated during a session, asks the canvas to restore its key
        /// state.
        /// </summary>
        private void App_AppActivatedHandler(object sender, EventArgs e)
        {
            if (this.IsRemoting && this.RemoteCanvas != null)
            {
                this.RemoteCanvas.RestoreKeyState();
            }
        }

        /// <summary>
        /// Passes focus on to the canvas and restores key state, but only while a session is
        /// active.
        /// </summary>
        private void RemoteView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsRemoting && this.RemoteCanvas != null)
            {
                this.RemoteCanvas.SetFocus();
                this.RemoteCanvas.RestoreKeyState();
            }
        }

        /// <summary>
        /// Finalizer unregisters this listener from VNCEventDispatcher.
        /// </summary>
        ~RemoteView()
        {
            VNCEventDispatcher.removeListener(this);
        }

        /// <summary>
        /// Removes the VNC listener and the app-activation handler, disposes the frame host and
        /// clears the canvas. The view cannot
        /// show a session afterwards. moveTab_Closing calls this when no tab is left to return to.
        /// </summary>
        public void Dispose_Memory()
        {
            VNCEventDispatcher.removeListener(this);
            App.AppActivatedHandler -= new EventHandler(this.App_AppActivatedHandler);
            this.remoteTabItem = null;
            this.authWind = null;
            this.loadingWind = null;
            // Disposing the host and clearing the canvas children is why no session can be shown
            // afterwards.
            this.PaintFormHost.Dispose();
            this.RemoteCanvas.Children.Clear();
        }

        /// <summary>
        /// Closes the popup window when the control panel has no tabs left and a data context
        /// change occurs.
        /// </summary>
        private void controlPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.controlPanel.Items.Count == 0 && this.pcControl.popWind != null)
            {
                this.pcControl.popWind.Close();
            }
        }

        /// <summary>
        /// Set as soon as a request is made, not only once connected. It doubles as a busy flag,
        /// making later connect attempts only activate the tab, and is cleared by onDisconnect and
        /// REJECT.
        /// </summary>
        public bool IsRemoting
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing when the tab is gone (after Dispose_Memory) or already selected.
        /// </summary>
        public void ActivateTab()
        {
            if (this.remoteTabItem != null && !this.remoteTabItem.IsSelected)
            {
                this.remoteTabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// RemoteCount rises in onConnected only for non-VIP users, so a non-VIP user with one live
        /// session is refused here with a message saying they are not VIP.
        /// </summary>
        private void RequestRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            if (!App.User.VIP && App.RemoteCount > 0)
            {
                MessageBox.Show("您是不是vip账户，没有权限控制多个设备");
                return;
            }
            this.RemoteControlByInvite();
        }

        /// <summary>
        /// Creates the window on first access, titled with the device name, and activates it on
        /// every read, so even checks like IsVisible in updateTips bring it forward.
        /// </summary>
        private LoadingWindow LoadingWind
        {
            get
            {
                if (this.loadingWind == null)
                {
                    this.loadingWind = new LoadingWindow("远程连接 - " + this.device.Name);
                }
                if (!this.loadingWind.IsActive)
                {
                    this.loadingWind.Activate();
                }
                return this.loadingWind;
            }
        }

        private void RemoteControl_Click(object sender, RoutedEventArgs e)
        {
            if (!App.User.VIP && App.RemoteCount > 0)
            {
                MessageBox.Show("您是不是vip账户，没有权限控制多个设备");
                return;
            }
            this.RemoteControlByAuthCode();
        }

        /// <summary>
        /// Entering the code runs Callback, which marks the view busy and calls QueryRemoteControl
        /// with the device key; the tip changes to "connecting" only when a nonzero id comes back.
        /// </summary>
        public void RemoteControlByAuthCode()
        {
            if (this.IsRemoting)
            {
                this.ActivateTab();
                return;
            }
            if (!App.User.VIP && App.RemoteCount > 0)
            {
                MessageBox.Show("您是不是vip账户，没有权限控制多个设备");
                return;
            }
            // Callbacks read fields when they run, not when they are bound, so a reused window
            // always acts on the current vncClientID.
            if (this.authWind == null)
            {
                this.authWind = new AuthWindow(this.device);
                this.authWind.Callback = (delegate
                {
                    this.IsRemoting = true;
                    this.vncClientID = AgentService.Instance.QueryRemoteControl(this.device.JID, this.device.Key, 0, XTService.E_ENC_TIGHT, XTService.E_QUALITY_MIDDLE);
                    if (this.vncClientID > 0u)
                    {
                        this.authWind.setTips(@"请稍候，正在连接...");
                    }
                });
                // Cancel terminates only if the code was already accepted and a session begun;
                // otherwise it leaves the agent alone.
                this.authWind.CancelCallback = (delegate
                {
                    if (this.IsRemoting)
                    {
                        AgentService.Instance.TerminateRemoteControl(this.vncClientID, XTService.TerminateType.Normal);
                        this.onDisconnect();
                    }
                });
            }
            // Resets the prompt on every show, since a reused window may still show the previous
            // error.
            this.authWind.setTips("请输入远端计算机的授权码：");
            // Makes the window hosting this view the Win32 owner of the auth window; this is
            // skipped when the view is not inside an HwndSource yet.
            HwndSource source = PresentationSource.FromDependencyObject(this) as HwndSource;
            if (source != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(this.authWind);
                helper.Owner = source.Handle;
            }
            this.authWind.Show();
            this.authWind.Topmost = true;
        }

        /// <summary>
        /// IsRemoting is set before the request, so repeat clicks while waiting only activate the
        /// tab. The peer's answer arrives later as EVENT_XTV_PEER_ACCEPT and then as state changes.
        /// </summary>
        public void RemoteControlByInvite()
        {
            if (this.IsRemoting)
            {
                this.ActivateTab();
                return;
            }
            if (!App.User.VIP && App.RemoteCount > 0)
            {
                MessageBox.Show("您是不是vip账户，没有权限控制多个设备");
                return;
            }
            this.IsRemoting = true;
            this.vncClientID = AgentService.Instance.RequestRemoteControl(this.device.JID, 0, XTService.E_ENC_TIGHT, this.DEFAULT_QUALITY);
            this.LoadingWind.setTips("请稍候，等待对方确认...");
            // Reassigned on each call, replacing any handler left from an earlier attempt on the
            // shared window.
            this.LoadingWind.CancelCallback = (delegate
            {
                if (this.IsRemoting)
                {
                    AgentService.Instance.TerminateRemoteControl(this.vncClientID, XTService.TerminateType.Normal);
                    this.onDisconnect();
                }
            });
            this.LoadingWind.Show();
            this.LoadingWind.Topmost = true;
        }

        private void onPeerAccept()
        {
            this.updateTips("对方已经接受请求，正在尝试连接...");
        }

        /// <summary>
        /// Handles a request the peer started with the given id. Over the non-VIP limit it answers
        /// TerminateType.Refused, so the peer learns of the refusal; otherwise it adopts the id
        /// before accepting.
        /// </summary>
        public void AcceptRemoteControl(UInt32 clientid)
        {
            if (this.IsRemoting)
            {
                this.ActivateTab();
                return;
            }
            if (!App.User.VIP && App.RemoteCount > 0)
            {
                MessageBox.Show("您是不是vip账户，没有权限控制多个设备");
                AgentService.Instance.TerminateRemoteControl(clientid, XTService.TerminateType.Refused);
                return;
            }
            this.IsRemoting = true;
            this.vncClientID = clientid;
            AgentService.Instance.AcceptRemoteControl(this.vncClientID);
            this.LoadingWind.setTips("请稍候，正在连接...");
            this.LoadingWind.CancelCallback = (delegate
            {
                if (this.IsRemoting)
                {
                    AgentService.Instance.TerminateRemoteControl(this.vncClientID, XTService.TerminateType.Normal);
                    this.onDisconnect();
                }
            });
            this.LoadingWind.xShow();
            this.LoadingWind.Topmost = true;
        }

        public UInt32 VNCClientID
        {
            get
            {
                return this.vncClientID;
            }
            set
            {
                this.vncClientID = value;
            }
        }

        /// <summary>
        /// Runs for every session's events. State changes and peer acceptance are posted to the UI
        /// dispatcher. Frame init calls InitFrame on the calling thread and posts only the canvas
        /// setup and zoom. Static info goes straight to the canvas.
        /// </summary>
        public void onRemoteControlEvent(UInt32 clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
        {
            if (clientid != this.vncClientID)
            {
                return;
            }
            if (vncEvent == XTService.EVENT_XTV_STATE_CHANGED)
            {
                // msg carries the state, while param0 and param1 carry state-specific values read
                // as int in doVNCStateChange.
                XTService.XTVState state = (XTService.XTVState)msg;
                base.Dispatcher.BeginInvoke(new System.Action(delegate
                {
                    this.doVNCStateChange(state, param0.ToInt32(), param1.ToInt32());
                }), new object[0]);
                return;
            }
            if (vncEvent == XTService.EVENT_XTV_FRAME_INIT)
            {
                this.frameWidth = param0.ToInt32();
                this.frameHeight = param1.ToInt32();
                // A zero or negative size skips canvas setup entirely, and the event is then
                // ignored.
                if (this.frameWidth > 0 && this.frameHeight > 0)
                {
                    this.RemoteCanvas.paintFormHost = this.PaintFormHost;
                    this.RemoteCanvas.InitFrame(this.frameWidth, this.frameHeight);
                    base.Dispatcher.BeginInvoke(new System.Action(delegate
                    {
                        this.RemoteCanvas.InitRemoteCanvas(App.Instance.xMainWindow, this.vncClientID);
                        // New sessions start at original size; onDisconnect switches back to auto.
                        this.SwitchZoomMode(RemoteView.ZOOM_MODE_ORIGINAL);
                    }), new object[0]);
                    return;
                }
            }
            else
            {
                if (vncEvent == XTService.EVENT_XTV_PEER_ACCEPT)
                {
                    base.Dispatcher.BeginInvoke(new System.Action(delegate
                    {
                        this.onPeerAccept();
                    }), new object[0]);
                    return;
                }
                if (vncEvent == XTService.EVENT_XTV_STATIC_INFO)
                {
                    int staticType = param0.ToInt32();
                    int staticValue = param1.ToInt32();
                    this.RemoteCanvas.UpdateStaticInfo(staticType, staticValue);
                }
            }
        }

        /// <summary>
        /// Frames for other sessions are dropped. A failing UpdateFrame is caught and written to
        /// the console, so it does not propagate to the caller.
        /// </summary>
        public void onRemoteControlFrameUpdate(UInt32 clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
        {
            if (this.vncClientID != clientid)
            {
                return;
            }
            try
            {
                this.RemoteCanvas.UpdateFrame(buf, size, x, y, width, height, type);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Incoming requests are not handled by this view.
        /// </summary>
        public void onRemoteControlRequest(UInt32 clientid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {
        }

        /// <summary>
        /// Runs on the UI thread and maps each state to a tip, to onConnected or to onDisconnect.
        /// For CONNECTING and STREAM_ESTABISH a nonzero param0 enables the tip, and param1 == 1
        /// selects the fast-channel wording over the data-channel one.
        /// </summary>
        private void doVNCStateChange(XTService.XTVState state, int param0, int param1)
        {
            switch (state)
            {
                case XTService.XTVState.INIT:
                case XTService.XTVState.NONE:
                    break;
                case XTService.XTVState.INNER_INIT:
                    this.updateTips("已通过认证，正在初始化屏幕...");
                    break;
                case XTService.XTVState.CONNECTING:
                    if (param0 != 0)
                    {
                        if (param1 == 1)
                        {
                            this.updateTips("尝试连接快速通道...");
                        }
                        else
                        {
                            this.updateTips("正在建立数据通道...");
                        }
                    }
                    break;
                case XTService.XTVState.STREAM_ESTABISH:
                    if (param0 != 0)
                    {
                        if (param1 == 1)
                        {
                            this.updateTips("快速通道连接成功...");
                        }
                        else
                        {
                            this.updateTips("数据通道建立成功...");
                        }
                    }
                    break;
                case XTService.XTVState.AUTHORIZE:
                    if (param0 != 0)
                    {
                        this.updateTips("正在等待认证...");
                    }
                    break;
                case XTService.XTVState.ESTABISH:
                    this.onConnected();
                    break;
                case XTService.XTVState.DISCONNECT:
                    this.onDisconnect();
                    break;
                // Clears the id and busy flag without calling onDisconnect, so panels and
                // RemoteCount stay as they were; the reason code in param1 picks the tip, and
                // unknown codes show the number itself, e.g. "访问错误：42".
                case XTService.XTVState.REJECT:
                    this.vncClientID = 0u;
                    this.IsRemoting = false;
                    if (param1 == XTService.E_XTV_ERROR_UNAUTHORIZE)
                    {
                        this.updateTips("密码错误，无法访问！");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_UNAVAILABLE)
                    {
                        this.updateTips("用户不在线，无法访问！");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_CLIENT_NOT_SUPPORT)
                    {
                        this.updateTips("用户客户端版本不兼容，功能受限，请让对方升级到最新版本。");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_UNSPECIFYUSER)
                    {
                        this.updateTips("未被授权，无法访问！");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_FORBID_VISIT)
                    {
                        this.updateTips("对方计算机禁止访问！");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_SESSION_ERROR)
                    {
                        this.updateTips("对方处于离线状态，请稍后重试");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_REFUSE)
                    {
                        this.updateTips("对方拒绝了您的远程控制请求");
                    } 
                    else if (param1 == XTService.E_XTV_ERROR_WINDOWS_LOCKED)
                    {
                        this.updateTips("Windows被锁定，请解锁后再连接。");
                    }
                    else if (param1 == XTService.E_XTV_ERROR_SESSION_ZERO_DISCONNECT)
                    {
                        this.updateTips("Windows无可用会话，可能正在切换用户，请稍后重新连接。");
                    }
                    else
                    {
                        this.updateTips("访问错误：" + param1);
                    }
                    break;
                // A normal end (ERROR_NONE) while not busy but with an id set, such as one
                // assigned through the VNCClientID setter, only closes notification windows keyed
                // by the id's string and clears the id. Any other terminate tears the session down
                // first.
                case XTService.XTVState.TERMINATE:
                    if (param1 == XTService.ERROR_NONE && !this.IsRemoting && this.vncClientID > 0u)
                    {
                        NotifyWindow.CloseWindows(this.vncClientID.ToString());
                        this.vncClientID = 0u;
                    }
                    else
                    {
                        this.onDisconnect();
                        if (this.IsPopupWindow)
                        {
                            if (this.pcControl != null && this.pcControl.popWind != null)
                            {
                                this.pcControl.popWind.Close();
                            }
                        }
                        // onDisconnect leaves the auth and loading windows open, so failures
                        // before connecting still reach their tips; failures of a running session
                        // appear as message boxes.
                        if (param1 == XTService.E_XTV_ERROR_UNAVAILABLE)
                        {
                            this.updateTips("用户不在线，无法访问！");
                        }
                        else if (param1 == XTService.E_XTV_ERROR_CLIENT_NOT_SUPPORT)
                        {
                            this.updateTips("用户客户端版本不兼容，功能受限，请让对方升级到最新版本。");
                        }
                        else if (param1 == XTService.E_XTV_ERROR_UNKNOW)
                        {
                            // An unknown error goes to a tip if a waiting window is visible, and
                            // to a message box otherwise.
                            if (this.authWind != null && this.authWind.IsVisible)
                            {
                                this.updateTips("远程连接失败！通常是由于无法获取对方在线状态。");
                            }
                            else if (this.loadingWind != null && this.loadingWind.IsVisible)
                            {
                                this.updateTips("远程连接失败！通常是由于无法获取对方在线状态。");
                            }
                            else
                            {
                                // Message boxes are posted to the application dispatcher rather
                                // than shown inline, so this handler returns before the user
                                // dismisses them.
                                App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                                {
                                    MessageBox.Show("连接异常，远程控制中断！", "远程控制", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }));
                            }
                        }
                        else if (param1 == XTService.E_XTV_ERROR_SESSION_TIMEOUT)
                        {
                            this.updateTips("超时，远程连接失败！");
                        }
                        else if (param1 == XTService.E_XTV_ERROR_SRV_SELF_DISCONNECT)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("对方已关闭远程控制连接。");
                            }));
                        }
                        else if (param1 == XTService.E_XTV_ERROR_SESSION_END)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("Windows会话中断，请稍后重新连接。");
                            }));
                        }
                        else if (param1 == XTService.E_XTV_ERROR_WINDOWS_LOCKED)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("Windows被锁定，请解锁后再连接。");
                            }));
                        }
                        else if (param1 == XTService.E_XTV_ERROR_SESSION_ZERO_DISCONNECT)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("Windows无可用会话，可能正在切换用户，请稍后重新连接。");
                            }));
                        }
                        else if (param1 == XTService.E_XTV_ERROR_SESSION_ERROR)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("通讯异常，远程连接中断。请稍后再连接。");
                            }));
                        }
                        else
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                MessageBox.Show("[" + param1 + "]远程控制中断！", "远程控制", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The first steps run even when no session is active: resetting the input menu, leaving
        /// fullscreen and closing the popup. The rest runs only while IsRemoting.
        /// </summary>
        private void onDisconnect()
        {
            this.disableRemoteInput = false;
            this.mmenuDisableRemoteInput.Header = (this.disableRemoteInput ? App.Locale("EnableRemoteInput") : App.Locale("DisableRemoteInput"));
            if (App.Fullscreen)
            {
                App.Fullscreen = false;
            }
            // Sets isClose to false so the resulting moveTab_Closing does not call doDisconnect
            // again; popWindowIsClosing skips this when the close started from the window itself.
            if (this.pcControl != null && this.pcControl.popWind != null && !this.popWindowIsClosing)
            {
                this.isClose = false;
                this.pcControl.popWind.Close();
            }
            if (!this.IsRemoting)
            {
                return;
            }
            // Decremented for any user but never below 0, while onConnected increments it only for
            // non-VIP users.
            if (App.RemoteCount >= 1)
            {
                App.RemoteCount--;
            }
            this.vncClientID = 0u;
            this.IsRemoting = false;
            this.RemoteConnectPanel.Visibility = Visibility.Visible;
            this.RemoteControlPanel.Visibility = Visibility.Collapsed;
            // Canvas teardown, zoom reset, stop LimitIQ and tab activation follow only after the
            // state flags are cleared, so handlers fired from them see no session.
            this.RemoteCanvas.UninitRemoteCanvas();
            this.SwitchZoomMode(RemoteView.ZOOM_MODE_AUTO);
            this.sendLimitIQ(LimitIQ.ACT_STOP);
            this.ActivateTab();
            // The recording moves to sync root + "name(id)\yyyy-MM-dd\device(id)\screen". For user
            // ann with id 7 and device pc1 with id 42 this gives
            // <root>ann(7)\<date>\pc1(42)\screen; the root is joined with no separator added.
            if (XTGlobals.IsRecordScreen && File.Exists(this.recordFile))
            {
                string dest = string.Format("{0}{1}({2})\\{3:yyyy-MM-dd}\\{4}({5})\\screen", new object[]
                {
                    XTGlobals.getAppDataPath("Sync"),
                    App.User.Name,
                    App.User.ID,
                    DateTime.Now,
                    this.device.Name,
                    this.device.ID
                });
                FileSync.MoveToSync(this.recordFile, dest);
            }
        }

        /// <summary>
        /// Called when the state becomes ESTABISH; updates counters, recording, notifications and
        /// panels for the new session.
        /// </summary>
        private void onConnected()
        {
            if (!App.User.VIP)
            {
                App.RemoteCount++;
            }
            if (XTGlobals.IsRecordScreen)
            {
                // File name is the record path + userId_deviceId_yyyyMMdd_HHmmss.mp4, e.g.
                // 7_42_<timestamp>.mp4 for user 7 and device 42.
                this.recordFile = string.Format("{0}{1}_{2}_{3:yyyyMMdd_HHmmss}.mp4", new object[]
                {
                    XTGlobals.getAppDataPath("Record"),
                    App.User.ID,
                    this.device.ID,
                    DateTime.Now
                });
                AgentService.Instance.RemoteControlStartRecord(this.vncClientID, this.recordFile);
            }
            EventIQ.Send(this.device.JID, "远程控制对方的计算机", EventIQ.EventType.controller);
            this.sendLimitIQ(LimitIQ.ACT_START);
            // Without REMOTE_CONTROLLER_MODE permission the canvas starts in view-only mode, and
            // the menu text below follows that.
            if (!XTGlobals.Permission.has(Permission.REMOTE_CONTROLLER_MODE))
            {
                this.RemoteCanvas.IsControl = false;
            }
            this.changeMenuGetCtrlAuthText();
            this.ActivateTab();
            if (this.authWind != null)
            {
                this.authWind.xClose();
            }
            // The LoadingWind getter creates the window if none exists, so this xClose runs on
            // every connect.
            if (this.LoadingWind != null)
            {
                this.LoadingWind.xClose();
            }
            this.RemoteConnectPanel.Visibility = Visibility.Collapsed;
            this.RemoteControlPanel.Visibility = Visibility.Visible;
        }

        private void changeMenuGetCtrlAuthText()
        {
            // The header offers "take control" while the canvas is view-only and "release control"
            // otherwise.
            this.mmenuGetCtrlAuth.Header = (!this.RemoteCanvas.IsControl ? "获取控制权" : "释放控制");
        }

        /// <summary>
        /// Always sends a GET LimitIQ. Only ACT_START waits for a reply through IQTaskListener;
        /// stop and ping are sent without waiting. A missing reply hits the empty timeout and
        /// changes nothing.
        /// </summary>
        private void sendLimitIQ(string act)
        {
            LimitIQ iq = new LimitIQ(this.device.JID, act);
            iq.setType(IXSALIA.xmpp.IQ.Type.GET);
            if (act.Equals(LimitIQ.ACT_START))
            {
                // Captured so timers started for this session can tell when the view has moved on
                // to another session or to none.
                uint clientid = this.vncClientID;
                new IQTaskListener
                {
                    Callback = delegate (IQ iqResult)
                    {
                        if (iqResult.isError())
                        {
                            return;
                        }
                        LimitIQ ret = (LimitIQ)iqResult;
                        // Left == 0 starts a one-second countdown from Interval. For Interval 3,
                        // ts goes 2, 1, 0, -1, so the session is cut on the fourth tick, about 4 s
                        // in, and ret.Message is shown.
                        if (ret.Left == 0)
                        {

                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                TimeSpan ts = new TimeSpan(0, 0, ret.Interval);
                                DispatcherTimer myTimer = new DispatcherTimer();
                                myTimer.Interval = TimeSpan.FromMilliseconds(1000.0);
                                myTimer.Tick += delegate(object a, EventArgs b)
                                {
                                    // A countdown left from an earlier session stops here.
                                    if (this.vncClientID != clientid)
                                    {
                                        myTimer.Stop();
                                        return;
                                    }
                                    ts = ts.Subtract(new TimeSpan(0, 0, 1));
                                    if (ts.TotalSeconds < 0.0)
                                    {
                                        myTimer.Stop();
                                        this.doDisconnect();
                                        MessageBox.Show(ret.Message, "系统提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    }
                                };
                                myTimer.Start();
                            }));
                            return;
                        }
                        // Left == -1 for a VIP user starts a ping every 18 s that stops on the
                        // first tick after IsRemoting turns false.
                        if (ret.Left == -1 && App.User.VIP)
                        {
                            App.Instance.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(delegate
                            {
                                DispatcherTimer pingTimer = new DispatcherTimer();
                                pingTimer.Interval = TimeSpan.FromMilliseconds(18000.0);
                                pingTimer.Tick += delegate(object a, EventArgs b)
                                {
                                    if (!this.IsRemoting)
                                    {
                                        pingTimer.Stop();
                                        return;
                                    }
                                    this.sendLimitIQ(LimitIQ.ACT_PING);
                                };
                                pingTimer.Start();
                            }));
                        }
                    },
                    Timeout = new IQTimeout(delegate
                    {
                    })
                }.send(iq, 15, false);
                return;
            }
            AgentService.sendPacket(iq);
        }

        /// <summary>
        /// A visible auth window takes precedence; otherwise the tip goes to the loading window if
        /// visible, and it is dropped when neither is.
        /// </summary>
        private void updateTips(string msg)
        {
            if (this.authWind != null && this.authWind.IsVisible)
            {
                this.authWind.setTips(msg);
                return;
            }
            if (this.LoadingWind.IsVisible)
            {
                this.LoadingWind.setTips(msg);
            }
        }

        /// <summary>
        /// Forwards the local clipboard text to the canvas for the current session.
        /// </summary>
        public void onClipboardTextChanged(string text)
        {
            this.RemoteCanvas.onClipboardTextChanged(text);
        }

        private void FullscreenBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// In popup mode, closing the window with isClose still true already ends the session
        /// through moveTab_Closing; the doDisconnect after it then finds IsRemoting false and
        /// returns.
        /// </summary>
        private void DisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsPopupWindow)
            {
                this.pcControl.popWind.Close();
                this.FullscreenBtn.Content = "全屏";
                this.FullscreenBtn.Tag = "fullscreen";
                this.BtnMoveRemote.Visibility = Visibility.Visible;
                this.remoteTabItem.Focus();
            }
            this.doDisconnect();
        }

        /// <summary>
        /// Does nothing when there is no session; otherwise tells the agent to disconnect and then
        /// resets the UI state.
        /// </summary>
        public void doDisconnect()
        {
            if (!this.IsRemoting)
            {
                return;
            }
            AgentService.Instance.xtvDisconnect(this.vncClientID);
            this.onDisconnect();
        }

        /// <summary>
        /// Keeps the two zoom menu checks in line with the mode; an unknown mode still reaches the
        /// canvas but leaves both checks unchanged.
        /// </summary>
        private void SwitchZoomMode(string mode)
        {
            this.RemoteCanvas.SwitchZoomMode(mode);
            if (RemoteView.ZOOM_MODE_AUTO.Equals(mode))
            {
                this.MenuItem_ZoomAuto.IsChecked = true;
                this.MenuItem_ZoomOriginal.IsChecked = false;
                return;
            }
            if (RemoteView.ZOOM_MODE_ORIGINAL.Equals(mode))
            {
                this.MenuItem_ZoomAuto.IsChecked = false;
                this.MenuItem_ZoomOriginal.IsChecked = true;
            }
        }

        private void MenuItem_Zoom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            this.SwitchZoomMode((string)item.Tag);
        }

        private void MenuItem_Quality_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the quality number as a string. Choosing the current
            // quality sends nothing; otherwise exactly one item is checked and the value is kept
            // for the next invite.
            int quality = int.Parse((string)(sender as MenuItem).Tag);
            if (this.DEFAULT_QUALITY == quality)
            {
                return;
            }
            AgentService.Instance.xtvSetQuality(this.vncClientID, quality);
            this.MenuItem_Quality_0.IsChecked = (quality == XTService.E_QUALITY_ULTRA);
            this.MenuItem_Quality_1.IsChecked = (quality == XTService.E_QUALITY_HIGH);
            this.MenuItem_Quality_2.IsChecked = (quality == XTService.E_QUALITY_MIDDLE);
            this.MenuItem_Quality_3.IsChecked = (quality == XTService.E_QUALITY_LOW);
            this.DEFAULT_QUALITY = quality;
        }

        private void MenuItem_ControlOrNot_Click(object sender, RoutedEventArgs e)
        {
            if (!XTGlobals.Permission.has(Permission.REMOTE_CONTROLLER_MODE))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            // The header is set from the state before the flip: with IsControl true it becomes
            // "take control", because control is then released.
            MenuItem item = (MenuItem)sender;
            item.Header = (this.RemoteCanvas.IsControl ? "获取控制权" : "释放控制");
            this.RemoteCanvas.IsControl = !this.RemoteCanvas.IsControl;
        }

        private void MenuItem_DisplayRemoteCursorNot_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // Same pattern as above: the header shows the opposite of the new state, and the new
            // state is sent to the agent.
            item.Header = (this.displayRemoteCursor ? App.Locale("ShowRemoteCursorY") : App.Locale("ShowRemoteCursorN"));
            this.displayRemoteCursor = !this.displayRemoteCursor;
            AgentService.Instance.xtvShowRemoteCursor(this.vncClientID, this.displayRemoteCursor);
        }

        private void MenuItem_SwitchDesktop_Click(object sender, RoutedEventArgs e)
        {
            AgentService.Instance.xtvSwitchDesktop(this.vncClientID);
        }

        private void MenuItem_DisableRemoteInput_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // The flag changes only when xtvDisableRemoteInput returns 0; a failure shows a
            // message, but the header is refreshed either way.
            if (this.disableRemoteInput)
            {
                if (AgentService.Instance.xtvDisableRemoteInput(this.vncClientID, false) == 0)
                {
                    this.disableRemoteInput = false;
                }
                else
                {
                    MessageBox.Show("操作失败", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else if (AgentService.Instance.xtvDisableRemoteInput(this.vncClientID, true) == 0)
            {
                this.disableRemoteInput = true;
            }
            else
            {
                MessageBox.Show("操作失败", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            item.Header = (this.disableRemoteInput ? App.Locale("EnableRemoteInput") : App.Locale("DisableRemoteInput"));
        }

        /// <summary>
        /// Sends Ctrl+Alt+Del to the remote side of the current session.
        /// </summary>
        private void MenuItem_SendCAD_Click(object sender, RoutedEventArgs e)
        {
            AgentService.Instance.xtvSendCAD(this.vncClientID);
        }

        private void MenuItem_Reboot(object sender, RoutedEventArgs e)
        {
            this.RebootOrShutdown(SysinfoIQ.TYPE_REBOOT);
        }

        private void MenuItem_Shutdown(object sender, RoutedEventArgs e)
        {
            this.RebootOrShutdown(SysinfoIQ.TYPE_SHUTDOWN);
        }

        private void MenuItem_EnableTouch(object sender, RoutedEventArgs e)
        {
            this.TouchModify(true);
        }

        private void MenuItem_DisableTouch(object sender, RoutedEventArgs e)
        {
            this.TouchModify(false);
        }

        /// <summary>
        /// Uses a fresh AuthWindow on each call and sends the touch IQ with device.Authorize once
        /// the code is entered.
        /// </summary>
        private void TouchModify(bool enable)
        {
            AuthWindow authWind = new AuthWindow(this.device);
            authWind.Callback = (delegate
            {
                new IQTaskListener
                {
                    Callback = delegate (IQ iqResult)
                    {
                        if (iqResult.isError())
                        {
                            // An error reply clears the stored authorization. Offline and
                            // wrong-code conditions get their own tips; an error without details
                            // ends quietly.
                            this.device.Authorize = "";
                            XMPPError error = iqResult.getError();
                            if (error == null)
                            {
                                return;
                            }
                            if (XMPPError.Condition.service_unavailable.Equals(error.getCondition()))
                            {
                                authWind.setTips("对方不在线，请稍后重试");
                                return;
                            }
                            if (XMPPError.Condition.not_authorized.Equals(error.getCondition()))
                            {
                                authWind.setTips("授权码错误，请重新输入");
                            }
                        }
                        else
                        {
                            // On success the window closes and a confirmation shows on this view's
                            // dispatcher; enable picks the message.
                            base.Dispatcher.BeginInvoke(new System.Action(delegate
                            {
                                authWind.xClose();
                                if (enable)
                                {
                                    MessageBox.Show("已发送启用触屏指令");
                                    return;
                                }
                                MessageBox.Show("已发送禁用触屏指令");
                            }), new object[0]);
                        }
                    },
                    Timeout = new IQTimeout(delegate
                    {
                        authWind.setTips("连接超时，请稍后重试");
                    })
                }.send(new SysinfoIQ(this.device.JID, this.device.Authorize, enable ? SysinfoIQ.TYPE_ENABLE_TOUCH : SysinfoIQ.TYPE_DISABLE_TOUCH, ""), 15, false);
            });
            authWind.xShow();
        }

        /// <summary>
        /// Checks the REMOTE_REBOOT permission before asking for the auth code, then follows the
        /// same IQ flow as TouchModify, with type choosing between reboot and shutdown.
        /// </summary>
        private void RebootOrShutdown(string type)
        {
            if (!XTGlobals.Permission.has(Permission.REMOTE_REBOOT))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            AuthWindow authWind = new AuthWindow(this.device);
            authWind.Callback = (delegate
            {
                new IQTaskListener
                {
                    Callback = delegate (IQ iqResult)
                    {
                        if (iqResult.isError())
                        {
                            // Same error handling as in TouchModify: clear the authorization, then
                            // set a tip for offline or for a wrong code.
                            this.device.Authorize = "";
                            XMPPError error = iqResult.getError();
                            if (error == null)
                            {
                                return;
                            }
                            if (XMPPError.Condition.service_unavailable.Equals(error.getCondition()))
                            {
                                authWind.setTips("对方不在线，请稍后重试");
                                return;
                            }
                            if (XMPPError.Condition.not_authorized.Equals(error.getCondition()))
                            {
                                authWind.setTips("授权码错误，请重新输入");
                            }
                        }
                        else
                        {
                            base.Dispatcher.BeginInvoke(new System.Action(delegate
                            {
                                authWind.xClose();
                                // type selects the confirmation text once the command was
                                // accepted.
                                if (SysinfoIQ.TYPE_REBOOT.Equals(type))
                                {
                                    MessageBox.Show("已发送远程重启指令");
                                    return;
                                }
                                MessageBox.Show("已发送远程关机指令");
                            }), new object[0]);
                        }
                    },
                    Timeout = new IQTimeout(delegate
                    {
                        authWind.setTips("连接超时，请稍后重试");
                    })
                }.send(new SysinfoIQ(this.device.JID, this.device.Authorize, type, ""), 15, false);
            });
            authWind.xShow();
        }

        private void RemoteCanvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void RemoteCanvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Forwards the key to the canvas only during a session, and marks it handled so later
        /// handlers along the route skip it.
        /// </summary>
        private void RemoteCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsRemoting)
            {
                return;
            }
            this.RemoteCanvas.WindowKeyDown(e);
            e.Handled = true;
        }

        private void RemoteCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            if (!this.IsRemoting)
            {
                return;
            }
            this.RemoteCanvas.WindowKeyUp(e);
            e.Handled = true;
        }

        private void RemoteCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Console.WriteLine(e.ToString());
        }

        /// <summary>
        /// Logs text from compositions whose type derives from TextComposition; nothing is sent.
        /// </summary>
        private void RemoteView_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.TextComposition.GetType() != typeof(TextComposition))
            {
                Console.WriteLine("Send text..." + e.Text);
            }
        }

        /// <summary>
        /// During a session this only activates the tab; otherwise it opens the split button's menu
        /// listing the ways to connect.
        /// </summary>
        private void RemoteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsRemoting)
            {
                this.ActivateTab();
                return;
            }
            SplitButton sbtn = (SplitButton)sender;
            sbtn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The button's Tag drives the action: "popup", "recover", "fullscreen" or
        /// "exitfullscreen". The tags written here onto BtnMoveRemote and FullscreenBtn decide what
        /// the next click does.
        /// </summary>
        private void BtnMoveRemote_Click_1(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if ("popup" == btn.Tag.ToString())
            {
                if (this.controlPanel != null)
                {
                    this.controlPanel.Items.Remove(this.remoteTabItem);
                }
                this.FullscreenBtn.Visibility = Visibility.Collapsed;
                this.BtnFullPop.Visibility = Visibility.Visible;
                // Closing the new window runs moveTab_Closing, which puts the tab and grid back.
                this.pcControl.popWind = new PopRControlWindow(this.remoteTabItem, this.device.Name);
                this.pcControl.popWind.Closing += new CancelEventHandler(this.moveTab_Closing);
                this.pcControl.popWind.WindowState = WindowState.Normal;
                this.pcControl.popWind.WindowState = WindowState.Maximized;
                // A WPF element can have only one parent, so the grid must leave RemoteHeader
                // before WinHostBorder can take it.
                this.RemoteHeader.Child = null;
                this.WinHostBorder.Child = this.borderGrid;
                this.WinHostPanel.Visibility = Visibility.Visible;
                this.pcControl.popWind.Show();
                btn.Content = "还原";
                btn.Tag = "recover";
                this.BtnFullPop.Content = "全屏";
                this.BtnFullPop.Tag = "fullscreen";
                this.BtnMoveRemote.Visibility = Visibility.Visible;
                this.IsPopupWindow = true;
                this.pcControl.popWind.Focus();
                return;
            }
            if (btn.Tag.ToString() == "recover")
            {
                // Closing with isClose set to false returns the tab through moveTab_Closing but
                // keeps the session.
                this.isClose = false;
                this.pcControl.popWind.Close();
                this.remoteTabItem.Focus();
                return;
            }
            // Builds the same popup as "popup" but borderless and maximized. isClose is set to
            // false here, so closing this window later keeps the session.
            if (btn.Tag.ToString() == "fullscreen")
            {
                if (this.controlPanel != null)
                {
                    this.controlPanel.Items.Remove(this.remoteTabItem);
                }
                this.RemoteHeader.Visibility = Visibility.Collapsed;
                this.pcControl.popWind = new PopRControlWindow(this.remoteTabItem, this.device.Name);
                this.RemoteHeader.Child = null;
                this.WinHostBorder.Child = this.borderGrid;
                this.WinHostPanel.Visibility = Visibility.Visible;
                this.pcControl.popWind.Closing += new CancelEventHandler(this.moveTab_Closing);
                this.pcControl.popWind.WindowState = WindowState.Maximized;
                this.pcControl.popWind.WindowStyle = WindowStyle.None;
                this.pcControl.popWind.Show();
                this.BtnMoveRemote.Content = "还原";
                this.BtnMoveRemote.Tag = "recover";
                this.FullscreenBtn.Content = "退出全屏";
                this.FullscreenBtn.Tag = "exitfullscreen";
                this.BtnMoveRemote.Visibility = Visibility.Collapsed;
                this.IsPopupWindow = true;
                this.isClose = false;
                this.pcControl.popWind.Focus();
                return;
            }
            // Closes the fullscreen popup; isClose was left false when it opened, so the session
            // survives.
            if (btn.Tag.ToString().Equals("exitfullscreen"))
            {
                this.BtnMoveRemote.Visibility = Visibility.Visible;
                this.FullscreenBtn.Content = "全屏";
                this.FullscreenBtn.Tag = "fullscreen";
                this.pcControl.popWind.Close();
                this.remoteTabItem.Focus();
            }
        }

        /// <summary>
        /// Runs on every popup close. It resets both buttons, ends the session only if isClose is
        /// still true (the window was closed directly), and then moves the grid and tab back.
        /// </summary>
        private void moveTab_Closing(object sender, CancelEventArgs e)
        {
            this.popWindowIsClosing = true;
            this.IsPopupWindow = false;
            this.BtnMoveRemote.Content = "弹出";
            this.BtnMoveRemote.Tag = "popup";
            this.BtnMoveRemote.Visibility = Visibility.Visible;
            this.FullscreenBtn.Content = "全屏";
            this.FullscreenBtn.Tag = "fullscreen";
            if (this.isClose && this.IsRemoting)
            {
                this.doDisconnect();
            }
            // Set back to true so the next close starts from the default of ending the session.
            this.isClose = true;
            this.FullscreenBtn.Visibility = Visibility.Visible;
            this.BtnFullPop.Visibility = Visibility.Collapsed;
            this.WinHostBorder.Child = null;
            this.RemoteHeader.Child = this.borderGrid;
            this.WinHostPanel.Visibility = Visibility.Collapsed;
            this.RemoteHeader.Visibility = Visibility.Visible;
            this.pcControl.popWind.RemoteTab.Items.Remove(this.remoteTabItem);
            // Index 1 is always valid here because the list has at least one item; with a single
            // item the tab is appended. The tab takes the style of the first non-null tab.
            if (this.controlPanel.Items.Count > 0)
            {
                foreach (TabItem item in this.controlPanel.Items)
                {
                    if (item != null)
                    {
                        this.remoteTabItem.Style = item.Style;
                        break;
                    }
                }
                this.controlPanel.Items.Insert(1, this.remoteTabItem);
                this.ActivateTab();
            }
            else
            {
                // With no tab left to return to, the view is torn down instead of reinserted.
                this.Dispose_Memory();
            }
            this.pcControl.popWind = null;
            // Cleared last, so onDisconnect runs reached through doDisconnect above skip closing
            // the window again.
            this.popWindowIsClosing = false;
        }

        /// <summary>
        /// Toggles the popup between borderless maximized and a normal bordered window; Tag holds
        /// the strings compared here.
        /// </summary>
        private void BtnWHostFScreen_Click_1(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Tag.Equals("fullscreen"))
            {
                this.pcControl.popWind.WindowState = WindowState.Maximized;
                this.pcControl.popWind.WindowStyle = WindowStyle.None;
                this.pcControl.popWind.Focus();
                btn.Content = "退出全屏";
                btn.Tag = "exitfullscreen";
                return;
            }
            if ("exitfullscreen".Equals(btn.Tag))
            {
                this.pcControl.popWind.WindowState = WindowState.Normal;
                this.pcControl.popWind.WindowStyle = WindowStyle.SingleBorderWindow;
                btn.Content = "全屏";
                btn.Tag = "fullscreen";
            }
        }

        /// <summary>
        /// The command sends a screenshot from the current user's JID to the device's JID.
        /// </summary>
        private void CommandBinding_Executed_1(object sender, ExecutedRoutedEventArgs e)
        {
            ScreenShot.SendScreenshot(App.User.JID, this.device.JID);
        }

        private void WinHostPanel_KeyDown_1(object sender, KeyEventArgs e)
        {
        }
    }
}
