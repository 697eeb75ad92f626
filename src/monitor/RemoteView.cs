namespace IXSALIA.monitor {
    public partial class RemoteView : System.Windows.Controls.UserControl, IXSALIA.raldezo.VNCEventListener,
    ClipboardMonitorListener, System.Windows.Markup.IComponentConnector {
        public static event RemoteView.UserRequest RemoteScreenHandler;
        private int DEFAULT_QUALITY = IXSALIA.raldezo.XTService.E_QUALITY_MIDDLE;
        public RemoteView() {
            this.InitializeComponent();
            this.device = App.Roster.findDevice(this.Uid);
            // The tile's Uid binding is applied after this constructor; its data context is the device.
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(delegate(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
                        this.device = (this.DataContext as Device);
                    });
            this.RemoteCanvas.Focusable = true;
            IXSALIA.raldezo.VNCEventDispatcher.addListener(this);
            App.FullscreenHandler += new System.EventHandler(App_FullscreenHandler);
        }
        ~RemoteView() {
            IXSALIA.raldezo.VNCEventDispatcher.removeListener(this);
        }
        public bool IsRemoting {
            get {
                return (this.vncClientID != 0u);
            }
        }
        public void ActivateTab() {
        }
        private void RequestRemoteControl_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.RemoteControlByInvite();
        }
        private IXSALIA.LoadingWindow LoadingWind {
            get {
                if ((this.loadingWind == null)) {
                    this.loadingWind = new LoadingWindow(("远程连接 - " 
                                    + this.device.Name));
                }
                if (!this.loadingWind.IsActive) {
                    this.loadingWind.Activate();
                }
                return this.loadingWind;
            }
        }
        private void RemoteControl_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            // left remote view add device panel, remote control is for add device.
            if ((this.borderRemote.Uid == "AddBtn")) {
                SelectDeviceWindow w = new SelectDeviceWindow(MonitorView.Instance.SelectedDevices, MonitorView.Instance.ScreenSize);
                System.Windows.Interop.HwndSource hwndSource = (System.Windows.PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource);
                // Attempt to cast
                // is it a window?
                if ((hwndSource != null)) {
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(w);
                    helper.Owner = hwndSource.Handle;
                }
                w.Show();
                return;
            }
            if ((this.device == null)) {
                this.device = App.Roster.findDevice(this.Uid);
            }
            this.RemoteControlByAuthCode();
        }
        public void RemoteControlByAuthCode() {
            if (this.IsRemoting) {
                this.ActivateTab();
                return;
            }
            if ((this.authWind == null)) {
                this.authWind = new AuthWindow(this.device);
                System.Windows.Interop.HwndSource hwndSource = (System.Windows.PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource);
                // Attempt to cast
                // is it a window?
                if ((hwndSource != null)) {
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this.authWind);
                    helper.Owner = hwndSource.Handle;
                }
                this.authWind.Callback = new AuthCallBack(delegate() {
                            this.vncClientID = AgentService.Instance.QueryRemoteControl(this.device.JID, this.device.Key, 0, IXSALIA.raldezo.XTService.E_ENC_TIGHT, this.DEFAULT_QUALITY);
                            if ((this.vncClientID > 0)) {
                                this.authWind.setTips("请稍候，正在连接...");
                            }
                        });
                this.authWind.CancelCallback = new CancelCallBack(delegate() {
                            if ((this.vncClientID > 0)) {
                                AgentService.Instance.TerminateRemoteControl(this.vncClientID, IXSALIA.raldezo.XTService.TerminateType.Normal);
                                this.onDisconnect();
                            }
                        });
            }
            this.authWind.setTips("请输入远端计算机的授权码：");
            this.authWind.Show();
            this.authWind.Topmost = true;
        }
        public void RemoteControlByInvite() {
            if (this.IsRemoting) {
                this.ActivateTab();
                return;
            }
            this.vncClientID = AgentService.Instance.RequestRemoteControl(this.device.JID, 0, IXSALIA.raldezo.XTService.E_ENC_TIGHT, this.DEFAULT_QUALITY);
            this.LoadingWind.setTips("请稍候，等待对方确认...");
            this.LoadingWind.CancelCallback = new CallBack(delegate() {
                        if (this.IsRemoting) {
                            AgentService.Instance.TerminateRemoteControl(this.vncClientID, IXSALIA.raldezo.XTService.TerminateType.Normal);
                            this.onDisconnect();
                        }
                    });
            this.LoadingWind.Show();
            this.LoadingWind.Topmost = true;
        }
        public void AcceptRemoteControl(uint clientid) {
            if (this.IsRemoting) {
                this.ActivateTab();
                return;
            }
            this.vncClientID = clientid;
            AgentService.Instance.AcceptRemoteControl(this.vncClientID);
            this.LoadingWind.setTips("请稍候，正在连接...");
            this.LoadingWind.CancelCallback = new CallBack(delegate() {
                        if (this.IsRemoting) {
                            AgentService.Instance.TerminateRemoteControl(this.vncClientID, IXSALIA.raldezo.XTService.TerminateType.Normal);
                            this.onDisconnect();
                        }
                    });
            this.LoadingWind.xShow();
        }
        public void onRemoteControlEvent(uint clientid, int vncEvent, int msg, System.IntPtr param0, System.IntPtr param1) {
            if ((clientid != this.vncClientID)) {
                return;
            }
            if ((vncEvent == IXSALIA.raldezo.XTService.EVENT_XTV_STATE_CHANGED)) {
                IXSALIA.raldezo.XTService.XTVState newState = ((IXSALIA.raldezo.XTService.XTVState)(msg));
                this.Dispatcher.BeginInvoke(new System.Action(delegate() {
                            this.doVNCStateChange(newState, ((int)(param0)), ((int)(param1)));
                        }));
                return;
            }
            if ((vncEvent == IXSALIA.raldezo.XTService.EVENT_XTV_FRAME_INIT)) {
                this.frameWidth = ((int)(param0));
                this.frameHeight = ((int)(param1));
                if (((this.frameWidth > 0) 
                            && (this.frameHeight > 0))) {
                    this.RemoteCanvas.paintFormHost = this.PaintFormHost;
                    this.RemoteCanvas.SwitchZoomMode("auto");
                    this.RemoteCanvas.InitFrame(this.frameWidth, this.frameHeight);
                    this.Dispatcher.BeginInvoke(new System.Action(delegate() {
                                this.RemoteCanvas.InitRemoteCanvas(App.Instance.xMainWindow, this.vncClientID);
                                this.SwitchZoomMode(ZOOM_MODE_AUTO);
                            }));
                }
                this.Dispatcher.Invoke(new System.Action(delegate() {
                            this.CaptureAlpha = false;
                            this.mmenuCapture.Header = App.Locale("CaptureAlphaY");
                        }));
            }
        }
        public void onRemoteControlFrameUpdate(uint clientid, System.IntPtr buf, int size, int x, int y, int width, int height, int type) {
            if ((this.vncClientID != clientid)) {
                return;
            }
            try {
                this.RemoteCanvas.UpdateFrame(buf, size, x, y, width, height, type);
            }
            catch (System.Exception e) {
                System.Console.WriteLine(e.ToString());
            }
        }
        public void onRemoteControlRequest(uint clientid, System.IntPtr uid, int type, System.IntPtr param0, System.IntPtr param1) {
        }
        private void doVNCStateChange(IXSALIA.raldezo.XTService.XTVState state, int param0, int param1) {
            if ((state == IXSALIA.raldezo.XTService.XTVState.INNER_INIT)) {
                this.updateTips("已通过认证，正在尝试连接...");
                return;
            }
            if ((state == IXSALIA.raldezo.XTService.XTVState.ESTABISH)) {
                this.onConnected();
                return;
            }
            if ((state == IXSALIA.raldezo.XTService.XTVState.DISCONNECT)) {
                this.onDisconnect();
                return;
            }
            if ((state == IXSALIA.raldezo.XTService.XTVState.TERMINATE)) {
                this.onDisconnect();
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_UNAVAILABLE)) {
                    this.updateTips("用户不在线，无法访问！");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_CLIENT_NOT_SUPPORT)) {
                    this.updateTips("用户客户端版本不兼容，功能受限，请让对方升级到最新版本。");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_UNKNOW)) {
                    this.updateTips("远程连接失败！通常是由于无法获取对方在线状态。");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SRV_SELF_DISCONNECT)) {
                    this.bottomTool.Visibility = System.Windows.Visibility.Hidden;
                    this.changeRemoteControlAuth();
                    System.Windows.MessageBox.Show("对方已关闭远程控制连接。");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SESSION_END)) {
                    App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                System.Windows.MessageBox.Show("Windows会话中断，请稍后重新连接。");
                            }));
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_WINDOWS_LOCKED)) {
                    App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                System.Windows.MessageBox.Show("Windows被锁定，请解锁后再连接。");
                            }));
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SESSION_ZERO_DISCONNECT)) {
                    App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                System.Windows.MessageBox.Show("Windows无可用会话，可能正在切换用户，请稍后再连接！");
                            }));
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SESSION_ERROR)) {
                    App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                System.Windows.MessageBox.Show("通讯异常，远程连接中断。请稍后再连接。");
                            }));
                    return;
                }
                App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                            System.Windows.MessageBox.Show(("[" 
                                            + (param1 + "]远程控制中断！")), "远程控制", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }));
                return;
            }
            if ((state == IXSALIA.raldezo.XTService.XTVState.REJECT)) {
                this.vncClientID = 0;
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_UNAUTHORIZE)) {
                    this.updateTips("密码错误，无法访问！");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_UNAVAILABLE)) {
                    this.updateTips("用户不在线，无法访问！");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_CLIENT_NOT_SUPPORT)) {
                    this.updateTips("用户客户端版本不兼容，功能受限，请让对方升级到最新版本。");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_UNSPECIFYUSER)) {
                    this.updateTips("未被授权，无法访问！");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_FORBID_VISIT)) {
                    this.updateTips("对方计算机禁止访问！");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SESSION_ERROR)) {
                    this.updateTips("对方处于离线状态，请稍后重试");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_REFUSE)) {
                    this.updateTips("对方拒绝了您的远程控制请求");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_WINDOWS_LOCKED)) {
                    this.updateTips("Windows被锁定，请解锁后再连接。");
                    return;
                }
                if ((param1 == IXSALIA.raldezo.XTService.E_XTV_ERROR_SESSION_ZERO_DISCONNECT)) {
                    this.updateTips("Windows无可用会话，可能正在切换用户，请稍后重新连接。");
                    return;
                }
                this.updateTips(("访问错误：" + param1));
                return;
            }
        }
        private void onDisconnect() {
            this.vncClientID = 0;
            this.RemoteCanvas.UninitRemoteCanvas();
            if (App.Fullscreen) {
                App.Fullscreen = false;
            }
            SwitchZoomMode(ZOOM_MODE_AUTO);
            this.sendLimitIQ(IXSALIA.xmpp.ext.LimitIQ.ACT_STOP);
            if ((IXSALIA.util.XTGlobals.IsRecordScreen 
                        && System.IO.File.Exists(this.recordFile))) {
                string dest = string.Format("{0}{1}({2})\\{3:yyyy-MM-dd}\\{4}({5})\\screen", IXSALIA.util.XTGlobals.getAppDataPath("Sync"), App.User.Name, App.User.ID, System.DateTime.Now, this.device.Name, this.device.ID);
                IXSALIA.util.FileSync.MoveToSync(this.recordFile, dest);
            }
        }
        private void onConnected() {
            if (IXSALIA.util.XTGlobals.IsRecordScreen) {
                this.recordFile = string.Format("{0}{1}_{2}_{3:yyyyMMdd_HHmmss}.mp4", IXSALIA.util.XTGlobals.getAppDataPath("Record"), App.User.ID, this.device.ID, System.DateTime.Now);
                AgentService.Instance.RemoteControlStartRecord(this.vncClientID, this.recordFile);
            }
            IXSALIA.xmpp.ext.EventIQ.Send(this.device.JID, "远程控制对方的计算机", IXSALIA.xmpp.ext.EventIQ.EventType.controller);
            this.sendLimitIQ(IXSALIA.xmpp.ext.LimitIQ.ACT_START);
            this.RemoteCanvas.IsControl = true;
            this.changeMenuGetCtrlAuthText();
            this.bottomTool.Visibility = System.Windows.Visibility.Visible;
            if ((this.authWind != null)) {
                this.authWind.xClose();
            }
            if ((this.LoadingWind != null)) {
                this.LoadingWind.xClose();
            }
            this.UpdateScale();
        }
        private void sendLimitIQ(string act) {
            IXSALIA.xmpp.ext.LimitIQ reqLimit = new IXSALIA.xmpp.ext.LimitIQ(this.device.JID, act);
            reqLimit.setType(IXSALIA.xmpp.IQ.Type.GET);
            if (act.Equals(IXSALIA.xmpp.ext.LimitIQ.ACT_START)) {
                uint clientid = this.vncClientID;
                IXSALIA.xmpp.IQTaskListener listener = new IXSALIA.xmpp.IQTaskListener();
                listener.Callback = new IXSALIA.xmpp.IQCallBack(delegate(IXSALIA.xmpp.IQ iqResult) {
                            if (iqResult.isError()) {
                                return;
                            }
                            IXSALIA.xmpp.ext.LimitIQ ret = ((IXSALIA.xmpp.ext.LimitIQ)(iqResult));
                            if ((ret.Left == 0)) {
                                App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                            System.TimeSpan ts = new System.TimeSpan(0, 0, ret.Interval);
                                            System.Windows.Threading.DispatcherTimer myTimer = new System.Windows.Threading.DispatcherTimer();
                                            myTimer.Interval = System.TimeSpan.FromMilliseconds((double)(1000));
                                            myTimer.Tick += new System.EventHandler(delegate(object a, System.EventArgs b) {
                                                        if (this.vncClientID != clientid) {
                                                            myTimer.Stop();
                                                            return;
                                                        }
                                                        ts = ts.Subtract(new System.TimeSpan(0, 0, 1));
                                                        if ((ts.TotalSeconds < 0)) {
                                                            myTimer.Stop();
                                                            this.doDisconnect();
                                                            // show message
                                                            System.Windows.MessageBox.Show(ret.Message, "系统提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                                                        }
                                                    });
                                            myTimer.Start();
                                        }));
                                return;
                            }
                            if (((ret.Left == -1) 
                                        && App.User.VIP)) {
                                App.Instance.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate() {
                                            System.Windows.Threading.DispatcherTimer pingTimer = new System.Windows.Threading.DispatcherTimer();
                                            pingTimer.Interval = System.TimeSpan.FromMilliseconds((double)(18000));
                                            pingTimer.Tick += new System.EventHandler(delegate(object a, System.EventArgs b) {
                                                        if (!this.IsRemoting) {
                                                            pingTimer.Stop();
                                                            return;
                                                        }
                                                        this.sendLimitIQ(IXSALIA.xmpp.ext.LimitIQ.ACT_PING);
                                                    });
                                            pingTimer.Start();
                                        }));
                            }
                        });
                listener.Timeout = new IXSALIA.xmpp.IQTimeout(delegate() {
                            return;
                        });
                listener.send(reqLimit, 15, false);
                return;
            }
            AgentService.sendPacket(reqLimit);
        }
        private void updateTips(string msg) {
            if (((this.authWind != null) 
                        && this.authWind.IsVisible)) {
                this.authWind.setTips(msg);
                return;
            }
            if (this.LoadingWind.IsVisible) {
                this.LoadingWind.setTips(msg);
            }
        }
        // clipboard event
        public void onClipboardTextChanged(string text) {
            this.RemoteCanvas.onClipboardTextChanged(text);
        }
        private void FullscreenBtn_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            App.Fullscreen = !App.Fullscreen;
        }
        private void App_FullscreenHandler(System.Object sender, System.EventArgs e) {
            if (((bool)(sender))) {
                this.FullscreenBtn.Content = "退出全屏";
            }
            else {
                this.FullscreenBtn.Content = "全屏";
            }
        }
        private void DisconnectBtn_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.doDisconnect();
        }
        public void doDisconnect() {
            if (App.Fullscreen) {
                App.Fullscreen = false;
            }
            if (!this.IsRemoting) {
                return;
            }
            this.changeRemoteControlAuth();
            AgentService.Instance.xtvDisconnect(this.vncClientID);
            this.bottomTool.Visibility = System.Windows.Visibility.Hidden;
            this.changeMenuGetCtrlAuthText();
        }
        private void changeMenuGetCtrlAuthText() {
            this.mmenuGetCtrlAuth.Header =(this.RemoteCanvas.IsControl ? "释放控制" : "获取控制权");
        }
        private void changeRemoteControlAuth() {
            this.RemoteCanvas.IsControl = !(this.RemoteCanvas.IsControl);
            this.changeMenuGetCtrlAuthText();
        }
        private void SwitchZoomMode(string mode) {
            this.RemoteCanvas.SwitchZoomMode(mode);
            if (ZOOM_MODE_AUTO.Equals(mode)) {
                this.MenuItem_ZoomAuto.IsChecked = true;
                this.MenuItem_ZoomOriginal.IsChecked = false;
                return;
            }
            if (ZOOM_MODE_ORIGINAL.Equals(mode)) {
                this.MenuItem_ZoomAuto.IsChecked = false;
                this.MenuItem_ZoomOriginal.IsChecked = true;
                return;
            }
        }
        private void MenuItem_Zoom_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.MenuItem item = (sender as System.Windows.Controls.MenuItem);
            this.SwitchZoomMode(((string)(item.Tag)));
        }
        private void MenuItem_Quality_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            int quality = int.Parse(((string)((sender as System.Windows.Controls.MenuItem).Tag)));
            if ((this.DEFAULT_QUALITY == quality)) {
                return;
            }
            AgentService.Instance.xtvSetQuality(this.vncClientID, quality);
            this.MenuItem_Quality_1.IsChecked = (quality ==  IXSALIA.raldezo.XTService.E_QUALITY_HIGH);
            this.MenuItem_Quality_2.IsChecked = (quality ==  IXSALIA.raldezo.XTService.E_QUALITY_MIDDLE);
            this.MenuItem_Quality_3.IsChecked = (quality ==  IXSALIA.raldezo.XTService.E_QUALITY_LOW);
            this.DEFAULT_QUALITY = quality;
        }
        private void MenuItem_ControlOrNot_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.MenuItem item = (sender as System.Windows.Controls.MenuItem);
            item.Header = (this.RemoteCanvas.IsControl ? "获取控制权" : "释放控制");
            this.RemoteCanvas.IsControl = !(this.RemoteCanvas.IsControl);
        }
        private void MenuItem_DisplayRemoteCursorNot_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.MenuItem item = (sender as System.Windows.Controls.MenuItem);
            item.Header = (this.displayRemoteCursor ? App.Locale("ShowRemoteCursorY") : App.Locale("ShowRemoteCursorN"));
            this.displayRemoteCursor = !(this.displayRemoteCursor);
            AgentService.Instance.xtvShowRemoteCursor(this.vncClientID, this.displayRemoteCursor);
        }
        private void MenuItem_CaptureAlphaOrNot_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.MenuItem item = (sender as System.Windows.Controls.MenuItem);
            item.Header = (this.CaptureAlpha ? App.Locale("CaptureAlphaY") : App.Locale("CaptureAlphaN"));
            this.CaptureAlpha = !(this.CaptureAlpha);
        }
        public bool CaptureAlpha {
            get {
                return this.captureAlpha;
            }
            set {
                this.captureAlpha = value;
                AgentService.Instance.RemoteControlCaptureAlpha(this.vncClientID, this.captureAlpha);
            }
        }
        private void MenuItem_SwitchDesktop_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            AgentService.Instance.xtvSwitchDesktop(this.vncClientID);
        }
        private void MenuItem_SendCAD_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            AgentService.Instance.xtvSendCAD(this.vncClientID);
        }
        private void MenuItem_Reboot(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.RebootOrShutdown(IXSALIA.xmpp.ext.SysinfoIQ.TYPE_REBOOT);
        }
        private void MenuItem_Shutdown(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.RebootOrShutdown(IXSALIA.xmpp.ext.SysinfoIQ.TYPE_SHUTDOWN);
        }
        private void RebootOrShutdown(string type) {
            AuthWindow authWind = new AuthWindow(this.device);
            System.Windows.Interop.HwndSource hwndSource = (System.Windows.PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource);
            // Attempt to cast
            // is it a window?
            if ((hwndSource != null)) {
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(authWind);
                helper.Owner = hwndSource.Handle;
            }
            // input authorization code
            authWind.Callback = new AuthCallBack(delegate() {
                        IXSALIA.xmpp.IQTaskListener iqListener = new IXSALIA.xmpp.IQTaskListener();
                        iqListener.Callback = new IXSALIA.xmpp.IQCallBack(delegate(IXSALIA.xmpp.IQ iqResult) {
                                    if (iqResult.isError()) {
                                        this.device.Authorize =  "";
                                        IXSALIA.xmpp.XMPPError error = iqResult.getError();
                                        if ((error == null)) {
                                            return;
                                        }
                                        if (IXSALIA.xmpp.XMPPError.Condition.service_unavailable.Equals(error.getCondition())) {
                                            authWind.setTips("对方不在线，请稍后重试");
                                            return;
                                        }
                                        if (IXSALIA.xmpp.XMPPError.Condition.not_authorized.Equals(error.getCondition())) {
                                            authWind.setTips("授权码错误，请重新输入");
                                        }
                                        return;
                                    }
                                    this.Dispatcher.BeginInvoke(new System.Action(delegate() {
                                                authWind.xClose();
                                                if (IXSALIA.xmpp.ext.SysinfoIQ.TYPE_REBOOT.Equals(type)) {
                                                    System.Windows.MessageBox.Show("已发送远程重启指令");
                                                    return;
                                                }
                                                System.Windows.MessageBox.Show("已发送远程关机指令");
                                            }));
                                });
                        iqListener.Timeout = new IXSALIA.xmpp.IQTimeout(delegate() {
                                    authWind.setTips("连接超时，请稍后重试");
                                });
                        IXSALIA.xmpp.ext.SysinfoIQ req = new IXSALIA.xmpp.ext.SysinfoIQ(this.device.JID, this.device.Authorize, type, "");
                        iqListener.send(req, 15, false);
                    });
            authWind.xShow();
        }
        private void RemoteCanvas_KeyDown(System.Object sender, System.Windows.Input.KeyEventArgs e) {
            if (!this.IsRemoting) {
                return;
            }
            this.RemoteCanvas.WindowKeyDown(e);
        }
        private void RemoteCanvas_KeyUp(System.Object sender, System.Windows.Input.KeyEventArgs e) {
            if (!this.IsRemoting) {
                return;
            }
            this.RemoteCanvas.WindowKeyUp(e);
        }
        private void RemoteBtn_Click(System.Object sender, System.Windows.RoutedEventArgs e) {
            if (this.IsRemoting) {
                this.ActivateTab();
                return;
            }
            ((SplitButton)(sender)).ContextMenu.IsOpen = true;
        }
        private void borderRemote_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            if (this.Dingflag) {
                this.borderRemote.Opacity = 0.8;
            }
        }
        private void borderRemote_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if (this.Dingflag) {
                this.borderRemote.Opacity = 0;
            }
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (this.Dingflag) {
                this.Dingflag = false;
                return;
            }
            else {
                this.Dingflag = true;
                return;
            }
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e) {
        }
        /// <summary>
        /// When click the botton, show ContextMenu.
        /// </summary>
        private void DropDownButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.Button dropDownButton = (sender as System.Windows.Controls.Button);
            dropDownButton.ContextMenu.IsEnabled = true;
            dropDownButton.ContextMenu.PlacementTarget = dropDownButton;
            dropDownButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            dropDownButton.ContextMenu.IsOpen = true;
            dropDownButton.ContextMenu.VerticalOffset = 4;
        }
        private void btnFullScreen_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((this.device.ScreenSize != MonitorView.FULL_SCREEN)) {
                RemoteScreenHandler(this, this.device);
                return;
            }
            App.Fullscreen = !App.Fullscreen;
        }
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            this.UpdateScale();
        }
        private void UpdateScale() {
            if (this.vncClientID != 0 && this.frameWidth > 0 && this.frameHeight > 0) {
                int screenWidth = AgentService.Instance.xtvGetScreenWidth(this.vncClientID);
                int screenHeight = AgentService.Instance.xtvGetScreenHeight(this.vncClientID);
                double scaleX = (screenWidth / (this.RemoteCanvas.ActualWidth));
                scaleX = System.Math.Min(scaleX, (screenHeight / (this.RemoteCanvas.ActualHeight)));
                if (scaleX < 1) {
                    AgentService.Instance.xtvSetScale(this.vncClientID, 1);
                    return;
                }
                int scale = ((int)(scaleX));
                if (scale < 2) {
                    scale = 2;
                }
                if (this.device.ScreenSize == MonitorView.FULL_SCREEN) {
                    scale = 1;
                }
                scale = System.Math.Min(9, scale);
                AgentService.Instance.xtvSetScale(this.vncClientID, scale);
            }
        }
        public delegate void UserRequest(object sender, Device e);
        private Device device;
        private uint vncClientID;
        private int frameWidth;
        private int frameHeight;
        private LoadingWindow loadingWind;
        private AuthWindow authWind;
        private string recordFile;
        private static string ZOOM_MODE_AUTO = "auto";
        private static string ZOOM_MODE_ORIGINAL = "original";
        private bool displayRemoteCursor;
        private bool captureAlpha;
        private bool Dingflag;
    }
}
