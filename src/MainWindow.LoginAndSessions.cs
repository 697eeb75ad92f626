/*
 * Runs the main window's login lifecycle and its per-device session tabs. The constructor
 * registers the window for XMPP state changes, VNC events, file-transfer requests, network changes
 * and IQ packets, and only then calls doLogin, which shows the login dialog when the agent service
 * is not logged in. Login finishes in handleIQ: the first Acl packet completes it for a non-VIP
 * user, and the first CorpPropIQ packet completes it for a VIP user. loginCompleted then builds
 * the menu and UI, and a closed XMPP stream clears the UI and reopens the login dialog. Each
 * device session is a PageTab tab named from the device ID plus an entry in chatListView, and
 * openSession and closeSession keep the two in step. Callbacks from other threads are moved onto
 * the UI thread through Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Net.NetworkInformation;
using IXSALIA.xmpp;
using IXSALIA.util;
using IXSALIA.queue;
using IXSALIA.xmpp.ext;
using IXSALIA.device;
using IXSALIA.raldezo;
using IXSALIA.monitor;
using IXSALIA.deliver;
using System.Windows.Interop;

namespace IXSALIA
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, XmppStateListener, VNCEventListener, IQHandler
    {
        /// <summary>
        /// Default collection view over the List&lt;Device&gt; that Init sets as chatListBox's
        /// ItemsSource. It holds one entry per open device session, and adding or removing through
        /// the view updates the list box.
        /// </summary>
        private ListCollectionView chatListView;

        public ListCollectionView ChatListView
        {
            get { return this.chatListView; }
        }

        /// <summary>
        /// Kept as a field so the clipboard monitor window stays referenced for the window's
        /// lifetime. It is created and shown once, by StartClipboardWatch.
        /// </summary>
        private ClipboardMonitor clipboardMonitor;

        /// <summary>
        /// Last presence mode sent through switchStatus, by either the status menu or
        /// autoSwitchStatus. autoSwitchStatus only moves it between available and dnd and never
        /// touches away.
        /// </summary>
        private Presence.Mode currentStatus = Presence.Mode.available;

        /// <summary>
        /// Order matters here. InitializeComponent must run before Init, which uses the XAML
        /// controls. Every listener is registered before doLogin, because doLogin may open the
        /// login dialog modally, and the handlers that react to the login outcome must already be
        /// in place.
        /// </summary>
        public MainWindow()
        {
            
            this.InitializeComponent();
            Title = XTGlobals.AppTitle;
            Init();
            Icon = XTGlobals.Icon;
            // Closing is turned into a hide (see MainWindow_Closing), so the window's close button
            // never ends the application.
            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            // App raises FullscreenHandler with a boxed bool as the sender. App_FullscreenHandler
            // reads it as "enter fullscreen".
            App.FullscreenHandler += new EventHandler(App_FullscreenHandler);

            //监听XMPP连接状态变化
            XmppStateDispatcher.addListener(this);
            // Only onRemoteControlRequest does any work. The frame and event callbacks are empty.
            VNCEventDispatcher.addListener(this);
            //文件传输。
            FileTransEventDispatcher.OnReceiveRequest = new FileTransEventDispatcher.ReceiveDelegate(OnFileReceiveRequest);
            //网络状态变化
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            // Needed for login: handleIQ is where the Acl or CorpPropIQ packet that finishes a
            // login arrives.
            IQDispatcher.addHandler(this);
            StartClipboardWatch();

            //先登录
            this.doLogin();
        }

        private void Init()
        {
            // A plain List is used so the default view below is a ListCollectionView, which
            // supports AddNewItem, CommitNew and RemoveAt as used by openSession and onLogout.
            this.chatListBox.ItemsSource = new List<Device>();
            // GetDefaultView over an IList yields a ListCollectionView. The cast depends on
            // ItemsSource being a list.
            this.chatListView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.chatListBox.ItemsSource);
            this.chatListView.CurrentChanged += new EventHandler(chatListView_CurrentChanged);

            //显示反馈信息
            if (!XTGlobals.Standalone)
            {
                // The feedback panel is shown only when the build is not standalone.
                LeftBottomPanel.Visibility = Visibility.Visible;
            }

            if (XTGlobals.IsMonitorVersion)
            {
                // This label may be replaced again after login, because initUI relabels the same
                // button for customer or standalone builds.
                DeliverBtnText.Text = App.Locale("BulkDistribution");
            }
        }

        private void StartClipboardWatch()
        {
            // The clipboard monitor is a window, so it must be shown to start working. This runs
            // once, from the constructor.
            clipboardMonitor = new ClipboardMonitor();
            clipboardMonitor.Show();
        }

        /// <summary>
        /// Reached through CommandBinding_Executed as well as by direct calls.
        /// </summary>
        public void ShowRecvSendMsg()
        {
            //指令调用
            App.ShowLog();
        }

        public void doLogin()
        {
            // Without a login window instance there is nothing to show, so the method logs and
            // returns.
            var login = LoginWindow.Instance;
            if (login == null)
            {
                System.Console.WriteLine("Login windows uninit.");
                return;
            }

            // If the dialog is already open, it is only brought to the front instead of being
            // shown a second time.
            if (login.IsVisible)
            {
                login.Activate();
            }
            else
            {
                // The dialog opens only when the agent service is not logged in. When already
                // logged in, this call does nothing.
                int state = AgentService.Instance.GetLoginState();
                if (state != XTService.E_XMPP_LOGINED)
                {
                    // The main window is hidden first so only the login dialog is visible.
                    // loginCompleted shows the main window again.
                    if (this.IsVisible) { this.Hide(); }
                    login.ShowDialog();
                }
            }
        }

        //临时接口：用于从VIP免费版过渡到正式VIP版时联通的方法
        public void doLogout()
        {
            // Unlike doLogin, this shows the dialog whatever the current login state is, hiding
            // the main window first.
            var login = LoginWindow.Instance;
            if (login.IsVisible)
            {
                login.Activate();
            }
            else
            {
                if (this.IsVisible) { this.Hide(); }
                login.ShowDialog();
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window object alive for later Show calls. The application ends
            // only through other paths, such as the shutdown in InvokeXmppStateChange.
            e.Cancel = true; this.Hide();
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // The state is read once, before deciding. Losing the network while logged in forces a
            // logout. Regaining it while logged out only logs a line.
            int state = AgentService.Instance.GetLoginState();
            if (e.IsAvailable)
            {
                if (state != XTService.E_XMPP_LOGINED)
                {
                    System.Console.Out.WriteLine("Network is availabel!");
                }
            }
            else
            {
                if (state == XTService.E_XMPP_LOGINED)
                {
                    AgentService.Instance.Logout();
                }
            }
            // In both cases doLogin runs on the UI thread through a blocking Invoke, because this
            // event is raised off the UI thread. doLogin does nothing when still logged in.
            this.Dispatcher.Invoke((Action)(() => { this.doLogin(); }));
        }

        #region XmppStateListener
        /// <summary>
        /// Delegate type used only to pass the two ints through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void XmppStateChangeDelegate(int state, int code);

        public void onXmppStateChange(int state, int code)
        {
            // The state change may come from a non-UI thread, so it is queued to the UI thread
            // without waiting.
            this.Dispatcher.BeginInvoke(new XmppStateChangeDelegate(InvokeXmppStateChange), state, code);
        }

        private void InvokeXmppStateChange(int state, int code)
        {
            // Nothing happens when the stream opens. Login completion waits for the IQ packets
            // handled in handleIQ.
            if (state == XTService.XMPP_STATE_OPEN)
            {
                 
            }
            else if (state == XTService.XMPP_STATE_CLOSED)
            {
                // With AppExitWhenLogout set, a closed stream ends the whole application and the
                // UI is not reset.
                if (App.AppExitWhenLogout)
                {
                    Application.Current.Shutdown();
                    return;
                }

                // Reset so that the next Acl or CorpPropIQ after a reconnect completes a fresh
                // login.
                loginInit = false;
                // On an unauthorized close, the method returns before onLogout and doLogin, so
                // open tabs stay and the login dialog is not reopened here.
                if (code == XTService.ERROR_UNAUTHORIZED)
                {
                    return;
                }

                onLogout();
                doLogin();
            }
        }
        #endregion

        /// <summary>
        /// True between a completed login and the next closed stream. It makes loginCompleted run
        /// once per login, even if Acl or CorpPropIQ packets repeat.
        /// </summary>
        private bool loginInit;

        #region IQHandler
        public void handleIQ(IXSALIA.xmpp.IQ packet)
        {
            // The packet that completes login depends on the account type. A non-VIP user
            // completes on Acl. A VIP user ignores Acl and completes on CorpPropIQ. For example, a
            // VIP login receiving Acl then CorpPropIQ completes only at the second packet.
            if (packet is Acl)
            {
                if (loginInit == false && App.User.VIP == false)
                {
                    loginCompleted();
                }
            }
            else if (packet is CorpPropIQ)
            {
                if (loginInit == false && App.User.VIP)
                {
                    //VIP登录后必须等企业配置获取后才能登录成功
                    loginCompleted();
                }
            }
            else if (packet is RemoteControlToAgentPacket)
            {
                // Remote control requests are handled whatever loginInit is.
                remoteControlRequestAgentConfirm((RemoteControlToAgentPacket)packet);
            }
        }
        #endregion

        private void loginCompleted()
        {
            // Set first, so any further Acl or CorpPropIQ packets are ignored while the steps
            // below run.
            loginInit = true;
            var login = LoginWindow.Instance;
            // Clears the dialog's tips text before hiding it, so the next time it shows it starts
            // without an old message.
            login.setTips("");
            login.Hide();
            // Builds the menu and applies the build-dependent UI changes before the window is
            // shown.
            onLoginCompleted();
            
            // The title gains the user ID, for example AppTitle + " - " + ID.
            Title = XTGlobals.AppTitle + " - " + App.User.ID;
            if (!this.IsVisible)
            {
                Show();
            }

            // The automatic guide is offered only outside standalone and OEM builds, and
            // ShowUserGuide then shows it at most once.
            if (!XTGlobals.Standalone && !XTGlobals.IsOEM)
            {
                ShowUserGuide(true);
            }

            // The stored LoginByVIP flag records the account type of the previous login. When it
            // differs from the current VIP flag, the new value is saved and a notice is shown. For
            // example, previous false and now VIP gives the VIP window. Previous true and now not
            // VIP gives the expiry window. An unchanged type shows nothing.
            if (!XTGlobals.Standalone && App.User.LoginByVIP != App.User.VIP)
            {
                App.User.LoginByVIP = App.User.VIP;
                App.UpdateAppAccount(App.User);
                if (App.User.LoginByVIP)
                {
                    ShowVIPNotifyWindow();
                }
                else
                {
                    ShowVIPExpireNotifyWindow();
                }
            }

            if (App.User.VIP)
            {
                // Only the VIP case is pushed to the agent service here.
                AgentService.Instance.SetVIP(true);
            }
        }

        /// <summary>
        /// 首次登录显示入门指南
        /// </summary>
        private void ShowUserGuide(bool auto = true)
        {
            // Automatic calls are skipped once the user property "userguide.show" reads "false".
            // Both paths set it to "false", so the automatic guide appears at most once per user
            // store, while the menu entry always opens it.
            if (auto)
            {
                if (App.UserDB.GetProperty("userguide.show", "true").Equals("false"))
                {
                    return;
                }
            }
            App.UserDB.SetProperty("userguide.show", "false");
            WebWindow win = new WebWindow("快速入门", "http://www.vendor.example/guide", 815, 638);
            win.Show();
            if (auto)
            {
                // Position is set after Show and places the automatic guide at the bottom-right
                // corner of the work area, using the 815x638 size given to the constructor.
                win.Top = SystemParameters.WorkArea.Height - win.Height;
                win.Left = SystemParameters.WorkArea.Width - win.Width;
            }
        }

        private void ShowVIPNotifyWindow()
        {
            // Shown without an owner, so it is not tied to the main window.
            VIPNotifyWindow vip = new VIPNotifyWindow();
            vip.Show();
        }

        private void ShowVIPExpireNotifyWindow()
        {
            // Same as the VIP notice: a separate window with no owner.
            VIPExpireNotifyWindow vip = new VIPExpireNotifyWindow();
            vip.Show();
        }

        /// <summary>
        /// 登录完成
        /// </summary>
        private void onLoginCompleted()
        {
            //处理左侧主菜单
            MenuListbox.ItemsSource = IXSALIA.MainMenu.getList();
            // Setting index 0 raises MenuListbox_SelectionChanged, which opens or selects the tab
            // for the first menu entry.
            MenuListbox.SelectedIndex = 0;
            //处理界面上显示。
            initUI();
            // File sync starts only when file or screen recording is enabled.
            if (XTGlobals.IsRecordFile || XTGlobals.IsRecordScreen)
            {
                FileSync.Start();
            }
            
        }

        /// <summary>
        /// 根据权限信息，对界面进行改动
        /// </summary>
        private void initUI()
        {
            // Customer and standalone builds relabel both top buttons. DeliverBtn_Click uses the
            // same flags to open the service record page instead of the deliver tab.
            if (XTGlobals.IsCustomerVersion || XTGlobals.Standalone)
            {
                this.MonitorBtnText.Text = App.Locale("TxtMultiScreen2");
                this.DeliverBtnText.Text = App.Locale("TxtServiceRecord");
            }
            if (XTGlobals.IsCustomerVersion)
            {
                this.MenuWarnManage.Visibility = Visibility.Collapsed;
            }
            if (XTGlobals.IsMonitorVersion)
            {
                // Hidden, unlike Collapsed, keeps the monitor button's layout space while
                // BtnAlertManage takes over.
                MonitorBtn.Visibility = Visibility.Hidden;
                BtnAlertManage.Visibility = Visibility.Visible;
            }
            // OEM builds hide the quick guide, SDK document and website menu entries.
            if (XTGlobals.IsOEM)
            {
                //隐藏快速入门
                this.MenuQuickUsing.Visibility = Visibility.Collapsed;
                //隐藏技术文档
                this.MenuSDK.Visibility = Visibility.Collapsed;
                //隐藏技术支持
                this.MenuWebSite.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        private void onLogout()
        {
            //关闭其他正在打开的窗口内容。
            PageTab.Items.Clear();
            // The count is read once and index 0 is removed that many times, which empties the
            // view. For example, three sessions give three RemoveAt(0) calls. Unlike closeSession,
            // no survey, terminate IQ or status change is sent.
            int count = chatListView.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    chatListView.RemoveAt(0);
                }
            }
            // Clearing the menu selection with -1 makes MenuListbox_SelectionChanged return at
            // once, so no tab reopens.
            MenuListbox.SelectedIndex = -1;
        }

        #region VNC事件处理
        /// <summary>
        /// Required by VNCEventListener. No event handling is done here.
        /// </summary>
        public void onRemoteControlEvent(uint clientid, int vncEvent, int msg, IntPtr param0, IntPtr param1)
        {
        }

        /// <summary>
        /// Required by VNCEventListener. Frame updates are not used by this window.
        /// </summary>
        public void onRemoteControlFrameUpdate(uint clientid, IntPtr buf, int size, int x, int y, int width, int height, int type)
        {
        }

        /// <summary>
        /// A native callback. The strings are copied out of the native pointers on the calling
        /// thread before BeginInvoke queues the work, so the UI-thread handlers receive managed
        /// strings. A server request opens the device's session. A viewer request goes to
        /// BeginInvokeRemoteControlServerRequest.
        /// </summary>
        public void onRemoteControlRequest(uint clientid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {
            if (type == (int)eRequestType.REQUEST_REMOTE_CONTROL_FROM_SERVER)
            {
                string jid = Marshal.PtrToStringAnsi(uid);
                this.Dispatcher.BeginInvoke(new RemoteControlRequestDelegate(BeginInvokeRemoteControlRequest), clientid, jid);

            }
            else if (type == (int)eRequestType.REQEUST_REMOTE_CONTROL_FROM_VIEWER)
            {
                string jid = Marshal.PtrToStringAnsi(uid);
                string pwd = Marshal.PtrToStringAnsi(param0);
                this.Dispatcher.BeginInvoke(new RemoteControlServerRequestDelegate(BeginInvokeRemoteControlServerRequest), clientid, jid, pwd);
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. param0 carries the path and param1 carries the file
        /// size as the pointer's value. The session is opened without selecting it (autoOpen
        /// false), so getSessionWind finds the tab that openSession just created.
        /// </summary>
        private void OnFileReceiveRequest(uint transid, IntPtr uid, int type, IntPtr param0, IntPtr param1)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                string jid = Marshal.PtrToStringAnsi(uid);
                string path = Marshal.PtrToStringAnsi(param0);
                long size = (long)(param1);

                Device device = App.Roster.findOrCreateDevice(jid, "", "");
                openSession(device, false);
                getSessionWind(device).FileReceiveCallBack(transid, path, size);
            }));
        }

        /// <summary>
        /// Delegate type for queuing a server remote control request to the UI thread.
        /// </summary>
        private delegate void RemoteControlRequestDelegate(uint clientid, string jid);

        /// <summary>
        /// The device is created in the roster if unknown, and its session is opened unselected
        /// before the client id is handed to the session control.
        /// </summary>
        private void BeginInvokeRemoteControlRequest(uint clientid, string jid)
        {
            Device device = App.Roster.findOrCreateDevice(jid, "", "");
            openSession(device, false);
            SessionControl session = getSessionWind(device);
            if (session != null)
            {
                session.RemoteReceiveCallBack(clientid);
            }
        }

        /// <summary>
        /// Delegate type for queuing a viewer remote control request to the UI thread.
        /// </summary>
        private delegate void RemoteControlServerRequestDelegate(uint clientid, string jid, string pwd);

        private void BeginInvokeRemoteControlServerRequest(uint clientid, string jid, string pwd)
        {
            // Viewer requests are accepted at once, with no prompt to the user.
            AgentService.Instance.AcceptRemoteControl(clientid);
        }
        #endregion

        #region 列表事件
        /// <summary>
        /// Attached in Init but performs no action.
        /// </summary>
        private void chatListView_CurrentChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Reads the selected device and nothing else.
        /// </summary>
        private void ListBox_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Device selectedDevice = (Device)this.chatListBox.SelectedItem;
        }

        private void chatListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection arrives when other code calls UnselectAll, as
            // MenuListbox_SelectionChanged, MonitorBtn_Click and GoToDeliverPage do. Returning
            // keeps the current tab.
            if (chatListBox.SelectedItem == null)
            {
                return;
            }

            // Clearing the menu selection keeps the menu and the device list from being
            // highlighted together. The menu handler returns early on -1.
            if (this.MenuListbox.SelectedIndex != -1)
            {
                MenuListbox.SelectedIndex = -1;
            }

            Device model = (Device)chatListBox.SelectedItem;
            if (model == null) { return; }
            // The device's tab is looked up by name. Selecting it also resets the unread counter,
            // but only when the tab exists.
            TabItem item = getTabItem(model);
            if (item != null)
            {
                PageTab.SelectedItem = item;
                if (model.Unread > 0)
                {
                    model.Unread = 0; //清零 
                }
            }
        }
        #endregion

        #region TAB 名称处理

        /// <summary>
        /// 会话窗口事件
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public bool IsSessionTabOpen(SessionControl session)
        {
            // Tests whether the given object is itself one of PageTab's items.
            return this.PageTab.Items.Contains(session);
        }

        private TabItem getTabItem(string name)
        {
            // A null name, which toTabName returns for a null device, finds nothing.
            if (name == null) { return null; }
            TabItem tabItem = null;
            // Linear search that returns the first tab with a matching Name. Every item this file
            // adds to PageTab is a TabItem.
            foreach (var item in PageTab.Items)
            {
                var tab = (item as TabItem);
                if (tab.Name == name) { tabItem = tab; break; }
            }
            return tabItem;
        }

        private TabItem getTabItem(Device device)
        {
            // Device tabs are found only through their generated name, so no separate
            // device-to-tab map is kept.
            return getTabItem(toTabName(device));
        }

        public SessionControl getSessionWind(Device device)
        {
            TabItem tabItem = getTabItem(device);
            // Only device tabs hold a SessionControl as content, so this returns null when the
            // device has no open tab.
            if (tabItem != null) { return (SessionControl)tabItem.Content; }
            return null;
        }

        /// <summary>
        /// 获取设备对应的标签名
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private string toTabName(Device device)
        {
            // For example, a device whose ID is 10000 maps to "device_tab_10000". openSession
            // assigns this name and every device lookup rebuilds it.
            if (device == null) { return null; }
            return "device_tab_" + device.ID;
        }
        #endregion

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="device"></param>
        public void closeSession(Device device)
        {
            // Nothing happens, not even a status change, when the device has no open tab.
            TabItem tabItem = getTabItem(device);
            if (tabItem != null)
            {
                // The survey is sent only when the corporate property "survey.pop" exists and
                // parses as true, and only for devices that are neither agents nor AMT. bool.Parse
                // accepts only true or false, in any letter case.
                if (XTGlobals.CorpProperties.ContainsKey("survey.pop") && bool.Parse(XTGlobals.CorpProperties["survey.pop"])
                    && !device.IsAgent && !device.IsAMT)
                {
                    AgentService.Instance.sendSurveyPacket(device);
                }
                // The event log pop-up follows the same device filter and is owned by the main
                // window.
                if (XTGlobals.EventLogAutoPop && !device.IsAgent && !device.IsAMT)
                {
                    var win = new EventLogPopWindow(device) {Owner = this};
                    win.Show();
                }
                // The tab is removed before the list entry, so the selection change below cannot
                // reselect the closed tab.
                PageTab.Items.Remove(tabItem);
                if (chatListView.Contains(device))
                {
                    // The index is taken before removal so a neighbour can be selected. For
                    // example, closing index 2 selects index 1, and closing index 0 selects the
                    // new first entry. Selecting it switches tabs through
                    // chatListBox_SelectionChanged.
                    int index = chatListView.IndexOf(device);
                    chatListView.Remove(device);
                    if (chatListBox.Items.Count == 0)
                    {
                        // With no sessions left, the view falls back to the device list menu
                        // entry.
                        showDeviceListTab();
                    }
                    else
                    {
                        chatListBox.SelectedIndex = index > 0 ? (index - 1) : 0;
                        chatListBox.Focus();
                    }

                    // The terminate ChatIQ goes only to non-AMT devices, and only when the device
                    // was still in the session list.
                    if (!device.IsAMT)
                    {
                        ChatIQ iq = new ChatIQ();
                        iq.setType(IQ.Type.SET);
                        iq.setTo(device.JID);
                        iq.Act = "terminate";
                        iq.Agent = App.User.JID;
                        iq.Name = App.User.Name;
                        AgentService.sendPacket(iq);
                    }

                }
                // Runs after the list shrinks, so the count it checks already excludes the closed
                // session.
                autoSwitchStatus();
            }
        }

        /// <summary>
        /// 打开设备会话
        /// </summary>
        /// <param name="device"></param>
        public void openSession(Device device, bool autoOpen = true, String defaultPath = null)
        {
            // The device is added once, through AddNewItem followed by CommitNew, and the view
            // must commit the new item before other edits. A tab is created only when none exists.
            // Its header is the title at creation time, and autoSwitchStatus runs only for that
            // new tab. Every call records the device as recent, even when its session was already
            // open.
            if (!chatListView.Contains(device))
            {
                chatListView.AddNewItem(device);
                chatListView.CommitNew();
            }
            TabItem tabItem = getTabItem(device);
            if (tabItem == null)
            {
                tabItem = new TabItem();
                tabItem.Header = device.Title;
                tabItem.Name = toTabName(device);
                tabItem.Content = new SessionControl(tabItem, device);
                PageTab.Items.Add(tabItem);
                autoSwitchStatus();
            }
            // Selecting the device in the list switches to its tab through
            // chatListBox_SelectionChanged. autoOpen false leaves the current tab in front. A
            // non-empty defaultPath then activates that page in the session control.
            if (autoOpen)
            {
                chatListBox.SelectedItem = device;
                chatListBox.Focus();
            }
            
            //激活默认选项
            if (!string.IsNullOrEmpty(defaultPath))
            {
                (tabItem.Content as SessionControl).ActivatePage(defaultPath);
            }

            //加入设备列表
            App.UserDB.AddRecentDevice(device.ID);
        }

        /// <summary>
        /// Exposes the session list box to other windows.
        /// </summary>
        public ListBox ChatListBox
        {
            get { return this.chatListBox; }
        }

        /// <summary>
        /// Exposes the left menu list box to other windows.
        /// </summary>
        public ListBox MainMenuBox
        {
            get { return this.MenuListbox; }
        }

        private void MenuListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 is set on purpose by other handlers to clear the menu, so it must not open
            // anything.
            if (this.MenuListbox.SelectedIndex == -1)
            {
                return;
            }

            // Clearing the device selection makes chatListBox_SelectionChanged return on its null
            // check, so it does not switch tabs back.
            if (this.chatListBox.SelectedItems.Count > 0)
            {
                this.chatListBox.UnselectAll();
            }

            MainMenu m = (MainMenu)this.MenuListbox.SelectedItem;
            // The tab name is built from the menu key. For example, key "Device" gives
            // "MenuTab_Device", so each menu page is created once and then reused.
            string name = "MenuTab_" + m.Key;

            TabItem tabItem = null;
            switch (m.Key)
            {
                // Each page gets its own new control instance instead of sharing one.
                case "Home"://首页
                    tabItem = getTabItem(name);
                    if (tabItem == null)
                    {
                        tabItem = new TabItem();
                        tabItem.Name = name;
                        //控件是线程非安全的，不能复用了，各自创建。
                        tabItem.Content = new HomeControl();
                        PageTab.Items.Add(tabItem);
                    }
                    break;
                case "Device"://设备
                    tabItem = getTabItem(name);
                    if (tabItem == null)
                    {
                        tabItem = new TabItem();
                        tabItem.Name = name;
                        //控件是线程非安全的，不能复用了，各自创建。
                        tabItem.Content = new DeviceListView();
                        PageTab.Items.Add(tabItem);
                    }
                    break;
                case "Queue"://队列监控
                    tabItem = this.getTabItem(name);
                    if (tabItem == null)
                    {
                        tabItem = new TabItem();
                        tabItem.Name = name;
                        tabItem.Content = new QueueListControl();
                        PageTab.Items.Add(tabItem);
                    }
                    break;
                // Monitor uses MonitorBtn_Click and its own "monitor_view" tab, so tabItem stays
                // null here. Keys not listed also leave the current tab unchanged.
                case "Monitor": //监控屏
                    this.MonitorBtn_Click(null, null);
                    break;

                case "VideoSetting"://视频监控
                    tabItem = getTabItem(name);
                    if (tabItem == null)
                    {
                        tabItem = new TabItem();
                        tabItem.Name = name;
                        // The page is a web view whose address comes from XTApiUtils with a pid
                        // parameter.
                        string url = XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> { { "pid", "118" } });
                        tabItem.Content = new WebWindowForTabCtrl(url);
                        PageTab.Items.Add(tabItem);
                    }
                    break;
            }
            if (tabItem != null)
            {
                this.PageTab.SelectedItem = tabItem;
            }


        }


        /// <summary>
        /// 左上角昵称更新
        /// </summary>
        /// <param name="name"></param>
        public void updateNickname(string name)
        {
            // The nickname lives in the first menu entry. The guard skips the update before the
            // menu is filled at login.
            if (MenuListbox != null && MenuListbox.Items.Count > 0)
            {
                ((MainMenu)MenuListbox.Items[0]).Name = name;
            }
        }

        public void showDeviceListTab()
        {
            if (XTGlobals.IsMonitorVersion)
            {
                // Selects index 2 in the monitor build and 1 otherwise. The resulting
                // SelectionChanged opens whichever tab that entry maps to.
                this.MenuListbox.SelectedIndex = 2;
            }
            else
            {
                this.MenuListbox.SelectedIndex = 1;
            }
        }


        #region ChatListView 绑定的事件

        /// <summary>
        /// 左侧设备列表，点击菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onChatListMenuClick(object sender, RoutedEventArgs e)
        {
            // Reads the selection and the sender. No action is taken on them.
            Device model = (Device)this.chatListBox.SelectedItem;
            MenuItem menu = (MenuItem)sender;
        }
        #endregion

        private void ScanBtn_Click(object sender, RoutedEventArgs e)
        {
            // Starts a device scan through the application's scanner.
            App.DeviceScanner.find();
        }

        private void autoSwitchStatus()
        {
            // An AUTO_BUSY of 0 turns automatic status switching off.
            if (XTGlobals.AUTO_BUSY == 0)
            {
                return;
            }

            // The threshold is compared with the number of open sessions. For example, with
            // AUTO_BUSY 3, opening a third session while available sends dnd, and closing back to
            // two while dnd sends available. Away is never changed, and a manual dnd below the
            // threshold reverts on the next open or close.
            int deviceCount = chatListBox.Items.Count;
            if (deviceCount < XTGlobals.AUTO_BUSY && currentStatus == Presence.Mode.dnd)
            {
                currentStatus = Presence.Mode.available;
                switchStatus(currentStatus);
            }
            else if (deviceCount >= XTGlobals.AUTO_BUSY && currentStatus == Presence.Mode.available)
            {
                currentStatus = Presence.Mode.dnd;
                switchStatus(currentStatus);
            }
        }

        private void Status_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            // Menu names other than the three listed leave currentStatus as it is and send it
            // again.
            switch (item.Name)
            {
                case "menu_Online":
                    currentStatus = Presence.Mode.available;
                    break;
                case "menu_Away":
                    currentStatus = Presence.Mode.away;
                    break;
                case "menu_Busy":
                    currentStatus = Presence.Mode.dnd;
                    break;
            }
            switchStatus(currentStatus);
        }

        /// <summary>
        /// 切换上线状态
        /// </summary>
        /// <param name="mode"></param>
        private void switchStatus(Presence.Mode mode)
        {
            // Presence is sent before the icon changes. The icon changes only when statusIcon has
            // loaded and the mode is one of the three mapped, for example dnd maps to
            // "/Images/busy.png".
            AgentService.Instance.sendPresence(mode);
            //修改左侧图标。
            string iconType = null;
            switch (mode)
            {
                case Presence.Mode.available:
                    iconType = "online";
                    break;
                case Presence.Mode.away:
                    iconType = "away";
                    break;
                case Presence.Mode.dnd:
                    iconType = "busy";
                    break;
            }
            if (statusIcon != null && iconType != null)
            {
                string path = string.Format("/Images/{0}.png", iconType);
                statusIcon.Source = new BitmapImage(new Uri(path, UriKind.Relative));
            }
        }

        /// <summary>
        /// The currently checked auto-busy menu item. Being non-null also tells AutoBusyMenu_Loaded
        /// that click handlers are already attached.
        /// </summary>
        private MenuItem autoBusySelectedItem;

        private void AutoBusyMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked before the loop because the loop itself assigns autoBusySelectedItem.
            bool inited = autoBusySelectedItem != null; // the Click handlers are attached at the first open

            foreach (MenuItem item in ((MenuItem)sender).Items)
            {
                item.IsChecked = false;
                // On every load, the check mark is moved to the item whose Tag equals the current
                // AUTO_BUSY value, for example Tag "3" when AUTO_BUSY is 3.
                if (item.Tag.Equals(XTGlobals.AUTO_BUSY.ToString()))
                {
                    item.IsChecked = true;
                    autoBusySelectedItem = item;
                }

                if (inited)
                {
                    continue;
                }
                // The click handler moves the check mark and parses the Tag as the new threshold,
                // so every Tag must be an integer string. The new threshold takes effect at the
                // next session open or close.
                item.Click += delegate(Object co, RoutedEventArgs ce)
                {
                    if (autoBusySelectedItem != null)
                    {
                        autoBusySelectedItem.IsChecked = false;
                    }

                    autoBusySelectedItem = co as MenuItem;
                    autoBusySelectedItem.IsChecked = true;
                    XTGlobals.AUTO_BUSY = int.Parse((string)autoBusySelectedItem.Tag);
                };
            }
        }


        /// <summary>
        /// Status icon image from the Home row of the menu. It stays null until StatusIcon_Loaded
        /// finds it.
        /// </summary>
        private System.Windows.Controls.Image statusIcon;

        private void StatusIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires for the image in each menu row, and only the first row's image is kept.
            if (((FrameworkElement)sender).DataContext == MenuListbox.Items[0]) // the first (Home) row's icon
                statusIcon = sender as System.Windows.Controls.Image;
        }

        /// <summary>
        /// Set after the first load so the SoundTips click handler is attached only once.
        /// </summary>
        private bool statusMenuInited = false;
        private void StatusMenu_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in ((ContextMenu)sender).Items)
            {
                if (item is MenuItem)
                {
                    var menu = (MenuItem)item;
                    if ("SoundTips".Equals(menu.Tag))
                    {
                        // The check state is refreshed from XTGlobals.SoundTips on every load,
                        // with 1 meaning checked.
                        menu.IsChecked = XTGlobals.SoundTips == 1;
                        if (statusMenuInited)
                        {
                            continue;
                        }
                        menu.Click += delegate(Object co, RoutedEventArgs ce)
                        {
                            // Both values toggle together. A checked item sets SoundTips to 0 and
                            // becomes unchecked, and the reverse also holds.
                            XTGlobals.SoundTips = menu.IsChecked ? 0 : 1;
                            menu.IsChecked = !menu.IsChecked;
                        };
                    };
                };
            }
            statusMenuInited = true;
        }

        /// <summary>
        /// Window state saved on entering fullscreen and restored on leaving it.
        /// </summary>
        private WindowState oldWindowState;

        private void App_FullscreenHandler(object sender, EventArgs e)
        {
            if ((bool)sender)
            {
                // The state is saved before any change. The left column is hidden by a negative
                // margin equal to its width.
                oldWindowState = WindowState;
                this.MainMenu.Visibility = Visibility.Collapsed;
                MainGrid.Margin = new Thickness(MainLeft.Width.Value * -1, 0, 0, 0);
                this.Topmost = true;
                // Setting Normal first means the Maximized below takes effect with the borderless
                // style even when the window was already maximized.
                this.WindowState = System.Windows.WindowState.Normal;
                this.WindowStyle = System.Windows.WindowStyle.None;
                this.WindowState = System.Windows.WindowState.Maximized;
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
            }
            else
            {
                this.MainMenu.Visibility = Visibility.Visible;
                MainGrid.Margin = new Thickness(0, 0, 0, 0);
                // The window returns to its earlier state, border and resize mode. Topmost is
                // cleared last.
                this.WindowState = oldWindowState;
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.ResizeMode = System.Windows.ResizeMode.CanResize;
                this.Topmost = false;
            }
        }
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Left-click opens the button's context menu below the button, enabled and with a
            // 4-unit vertical offset.
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
            button.ContextMenu.VerticalOffset = 4;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            SettingsWindow win = new SettingsWindow();
            win.Owner = this;
            // The Tag chooses the settings tab: "SettingsTab_0" gives tab 0 and "SettingsTab_1"
            // gives tab 1.
            if ("SettingsTab_0".Equals(item.Tag)) //常用
            {
                win.ShowTab(0);
            }
            else if ("SettingsTab_1".Equals(item.Tag)) //客户端设置
            {
                win.ShowTab(1);
            }
        }

        private void MenuItem_Link_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            string title = (string)item.Header;
            string url = (string)item.Tag;

            if (url.StartsWith("http://"))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                return;
            }
            int width = 800;
            int height = 550;

            // Only pid "108" gets an 850-wide window. All others use 800x550.
            if ("108".Equals(url))
            {
                width = 850;
            }

            url = XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> { { "pid", url } });

            WebWindow win = new WebWindow(title, url, width, height);
            win.Owner = this;
            win.Show();
        }

        #region MENU Click Event

        /// <summary>
        /// Each test handler feeds a fixed XMPP text through AgentService.Test_XmppMessageReceived.
        /// This one sends a roster result to exercise the incoming-packet path without a server.
        /// </summary>
        private void test_rcRosterItem(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<iq type='result' to='agent@im.example' id='2'> <query xmlns='jabber:iq:roster'> <item jid='10000@im.example' name='t100' subscription='both'> <group>A组</group> </item> <item jid='10001@im.example' name='test001' subscription='both'> <group>B组</group></item><item jid='10003@im.example' subscription='both'><group>A组</group></item></query></iq>");
        }
        /// <summary>
        /// Sends a fixed system-information query result through the same test entry point.
        /// </summary>
        private void test_mbSysInfo(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<iq xmlns:cli='jabber:client' id='8N8R6-7' to='20000@im.example/xt_e' type='result' from='9060977@im.example/xt_p'><query xmlns='xt:sysinfo'><response type='mbPhone'><data type='mbPhone'>{\"mbSysInfo\":[\"13900000000\",\"中国电信\",\"no\",\"华为C8820\",\"Android 4.0\"],\"MemoryInfo\":[\"500\",\"200\",\"50\"]}</data></response></query></iq>");
        }
        /// <summary>
        /// Sends a fixed presence stanza.
        /// </summary>
        private void test_rcPresence(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<presence from='10000@im.example' xml:lang='en'> <show>dnd</show> <status>Wooing Juliet</status> </presence>");
        }
        /// <summary>
        /// Sends a fixed chat-type message.
        /// </summary>
        private void test_rcMessage(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<message from='10000@im.example' id='pa73b4n7' to='agent@im.example' type='chat'><subject>subject:ACT II, SCENE II</subject><body>help, I forgot my lines!</body></message>");
        }
        /// <summary>
        /// Sends a fixed normal-type message.
        /// </summary>
        private void test_rcMessageNormal(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<message from='im.example' id='pa73b4n7' to='agent@im.example' type='normal'><subject>subject:ACT II, SCENE II</subject><body>help, I forgot my lines!</body></message>");
        }
        /// <summary>
        /// Sends a fixed headline-type message.
        /// </summary>
        private void test_rcMessageHeadline(object sender, RoutedEventArgs e)
        {

            AgentService.Test_XmppMessageReceived("<message from='im.example' id='pa73b4n7' to='agent@im.example' type='headline'><subject>http://www.vendor.example</subject><body>help, I forgot my lines!</body></message>");
        }

        private void NewSession_Click(object sender, RoutedEventArgs e)
        {
            NewSessionWindow session = new NewSessionWindow();
            session.Owner = this;
            if (sender is MenuItem)
            {
                // When opened from a menu item, its Tag is parsed as the starting tab index, so
                // the Tag must be an integer string. A button opens the dialog's default tab.
                int index = int.Parse((string)((MenuItem)sender).Tag);
                session.SelectedTabIndex(index);
            }
            session.Show();
        }

        /// <summary>
        /// Opens the broadcast window, owned by the main window.
        /// </summary>
        private void Broadcast_Click(object sender, RoutedEventArgs e)
        {
            BroadcastWindow win = new BroadcastWindow();
            win.Owner = this;
            win.Show();
        }

        /// <summary>
        /// Opens the shutdown window, owned by the main window.
        /// </summary>
        private void ShutdownOrReboot_Click(object sender, RoutedEventArgs e)
        {
            ShutdownWindow win = new ShutdownWindow();
            win.Owner = this;
            win.Show();
        }

        private void MonitorBtn_Click(object sender, RoutedEventArgs e)
        {
            // One "monitor_view" tab holds the shared MonitorView.Instance. It is created on first
            // use and reselected afterwards.
            string tabName = "monitor_view";
            var tabItem = getTabItem(tabName);
            if (tabItem == null)
            {
                tabItem = new TabItem();
                tabItem.Name = tabName;
                tabItem.Content = MonitorView.Instance;
                PageTab.Items.Add(tabItem);
            }
            this.PageTab.SelectedItem = tabItem;

            if (chatListBox.SelectedItems.Count > 0)
            {
                chatListBox.UnselectAll();
            }

            //清空左侧菜单选中ID
            if (this.MenuListbox.SelectedIndex != -1 && XTGlobals.IsMonitorVersion == false)
            {
                MenuListbox.SelectedIndex = -1;
            }
        }

        private void Deploy_Click(object sender, RoutedEventArgs e)
        {
            // Opens the quick deployment web page with no owner window.
            string title = "快速部署";
            string url = "115";
            url = XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> { { "pid", url } });

            WebWindow win = new WebWindow(title, url, 800, 550);
            win.Show();
        }
        #endregion

        private void MenuItem_Crash_Click(object sender, RoutedEventArgs e)
        {
            string x = null;
            x.ToLower();
        }

        /// <summary>
        /// Opens the About window with no owner.
        /// </summary>
        private void cmdAbout_Click(object sender, EventArgs e)
        {
            AboutWindow win = new AboutWindow();
            win.Show();
        }

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Routes the command to the send and receive message log.
            ShowRecvSendMsg();
        }

        private void DeliverBtn_Click(object sender, RoutedEventArgs e)
        {
            // Customer and standalone builds show the agent's service record page, passing the
            // user ID as agent. Other builds open the deliver tab.
            if (XTGlobals.IsCustomerVersion || XTGlobals.Standalone)
            {
                String url = XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> 
                { { "pid", "117" }, { "agent", App.User.ID } });
                WebWindow win = new WebWindow(App.Locale("TxtServiceRecord") + " - " + App.User.Name, url, 800, 550);
                win.Show();
            }
            else
                GoToDeliverPage();
        }

        public void GoToDeliverPage()
        {
            // One "deliver_view" tab holds the shared DeliverView instance. Unlike
            // MonitorBtn_Click, the menu selection is always cleared.
            string tabName = "deliver_view";
            var tabItem = getTabItem(tabName);
            if (tabItem == null)
            {
                tabItem = new TabItem();
                tabItem.Name = tabName;
                tabItem.Content = DeliverView.getInstance();
                PageTab.Items.Add(tabItem);
            }
            this.PageTab.SelectedItem = tabItem;

            if (chatListBox.SelectedItems.Count > 0)
            {
                chatListBox.UnselectAll();
            }

            //清空左侧菜单选中ID
            if (this.MenuListbox.SelectedIndex != -1)
            {
                MenuListbox.SelectedIndex = -1;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var source = PresentationSource.FromVisual(this) as HwndSource;
            CompositionTarget target = source.CompositionTarget;
        }

        private void MenuItem_Language_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Culture follows the sender's name, and any name other than "hdChinese" selects
            // English. The change is applied at once through App.UpdateCulture.
            if ((sender as MenuItem).Name.Equals("hdChinese"))
            {
                App.Culture = "zh-CN";
            }
            else
                App.Culture = "en-US";
            App.UpdateCulture();
        }

        private void hdChinese_Click(object sender, RoutedEventArgs e)
        {
            // Only the culture value is stored, and the button states flip. The message asks for a
            // restart instead of applying the change now.
            if (App.Culture != "zh-CN")
            {
                App.Culture = "zh-CN";
                hdChinese.IsEnabled = false;
                hdEnglish.IsEnabled = true;
                System.Windows.MessageBox.Show(App.Locale("TxtSwitchLanguageRestart"));
            }
        }

        private void hdEnglish_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors hdChinese_Click for English.
            if (App.Culture != "en-US")
            {
                App.Culture = "en-US";
                hdEnglish.IsEnabled = false;
                hdChinese.IsEnabled = true;
                System.Windows.MessageBox.Show(App.Locale("TxtSwitchLanguageRestart"));
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // After the first activation, later Show calls also activate the window.
            if (!ShowActivated)
                ShowActivated = true;
        }

        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItem_Quick_Using_Click(object sender, RoutedEventArgs e)
        {
            // A manual call always opens the guide, whatever the stored property says.
            ShowUserGuide(false);
        }

        private void BtnAlertManage_Click(object sender, RoutedEventArgs e)
        {
            // Opens the alert management web page by pid, owned by the main window.
            string title = App.Locale("MiWarnManage");
            string url = "105";
            int width = 800, height = 550;
            url = XTApiUtils.getAuthRedirectURL(new Dictionary<string, string> { { "pid", url } });

            WebWindow win = new WebWindow(title, url, width, height);
            win.Owner = this;
            win.Show();
        }

        private void MainWindow_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            HwndSource hs = HwndSource.FromHwnd(hwnd);
            // The Win32 input context is queried and released at once, and only its open status is
            // kept. Text is forwarded to App.OnCharacterInputtedCallBack only while an input
            // method is open.
            IntPtr himc = NativeMethods.ImmGetContext(hwnd);
            bool open = NativeMethods.ImmGetOpenStatus(himc);
            NativeMethods.ImmReleaseContext(hwnd, himc);
            if(open)
            { 
                Console.WriteLine("Send text..." + e.Text);
                if (App.OnCharacterInputtedCallBack != null)
                {
                    App.OnCharacterInputtedCallBack(e);
                }
            }
        }

        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Logs each key down to the console.
            Console.WriteLine("key down:" + e.Key.ToString());
        }

        private void MainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Logs each key up to the console.
            Console.WriteLine("key up:" + e.Key.ToString());
        }

        public void remoteControlRequestAgentConfirm(RemoteControlToAgentPacket packet)
        {
            string from = packet.getFrom();
            string peer = packet.getPeerId();
            string id = packet.getPacketID();
            var fromDevice = App.Roster.findDevice(from);
            var toDevice = App.Roster.findDevice(peer);
            // The prompt uses roster names when the devices are known and falls back to the raw
            // IDs otherwise.
            string body = (fromDevice != null ? fromDevice.Name : from) + "正在请求远程控制" + (toDevice != null ? toDevice.Name : peer) + "的计算机，请选择同意或拒绝。";

            var notifyWin = new NotifyWindow(new Notify()
            {
                ID = id,
                Body = body,
                OkText = "同意",
                CancelText = "拒绝",
                OkCallback = () =>
                    {
                        ConfirmUserRemoteControlRequest(packet);
                    },
                CancelCallback = () =>
                    {
                        DenyUserRemoteControlRequest(packet);
                    },
                CloseCallback = () =>
                {
                    if (!packet.getProcessed())
                        DenyUserRemoteControlRequest(packet);
                }
            });
            notifyWin.Show();
        }

        public void ConfirmUserRemoteControlRequest(RemoteControlToAgentPacket packet)
        {
            // Marked processed before sending. The reply reuses the request's packet ID and
            // addresses its sender, with the action "confirm".
            packet.setProcessed(true);
            AgentService.sendPacket(new RemoteControlToAgentConfirmPacket(packet.getPacketID(), "confirm", packet.getFrom()));
        }

        public void DenyUserRemoteControlRequest(RemoteControlToAgentPacket packet)
        {
            // Same as the confirm reply, except the action is "deny".
            packet.setProcessed(true);
            AgentService.sendPacket(new RemoteControlToAgentConfirmPacket(packet.getPacketID(), "deny", packet.getFrom()));
        }
    }
}
