using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;

namespace IXSALIA
{
    /// <summary>
    /// AuthMbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthMbWindow : Window
    {
        private LoadingWindow loadingWindow;
        private string tipText;
        private string ID;
        public AuthCallBack Callback { get; set; }
        public CancelCallBack CancelCallback { get; set; }
        public AuthMbWindow(string ID)
        {
            InitializeComponent();
            this.Topmost = true;
            this.ID = ID;
            this.Title = "身份认证 - " + ID;
            // Closing is cancelled and the window is only hidden, so every Close() in this class
            // hides it. The same instance can be shown again through xShow and keeps its state.
            this.Closing += new System.ComponentModel.CancelEventHandler(delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            });
            // This restores the mode used last time. Checking a radio button raises its Checked
            // handler, which enables or disables the code box to match.
            if (SettingUtils.IsAuthCodeMode)
            {
                this.rbAuthCode.IsChecked = true;
            }
            else {
                this.rbAuthDirect.IsChecked = true;
            }
            this.OkBtn.Focus();
        }
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            doAuthRequest();
            // The mode is saved after the request is sent, so it is remembered even when the
            // request later fails.
            SettingUtils.IsAuthCodeMode = rbAuthCode.IsChecked.Value;
        }
        /// <summary>
        /// Step one queries the vCard of ID. Only a successful reply goes on to a session request,
        /// in whichever mode is checked at that moment.
        /// </summary>
        private void doAuthRequest()
        {
            IQTaskListener iql = new IQTaskListener();
            iql.Callback = delegate(IQ iqResult)
            {
                // Listener callbacks may arrive off the UI thread, so every control access is
                // marshalled through the dispatcher.
                App.Instance.Dispatcher.Invoke((Action)(() => {
                    if (iqResult.isError())
                    {
                        Tips.Text = "您输入的账号无效";
                    }
                    else {
                        VCard vcard = (VCard)iqResult;
                        string res = StringUtils.toResource(vcard.AppType);
                        // A bare JID gets the resource derived from the app type, so the session
                        // request goes to a full address. For example, "a@host" with resource "pc"
                        // becomes "a@host/pc". If no resource is derived, the JID is left
                        // unchanged.
                        if (!vcard.getFrom().Contains("/") && !String.IsNullOrEmpty(res))
                        {
                            vcard.setFrom(vcard.getFrom() + "/" + res);
                        }
                        if (rbAuthDirect.IsChecked == true)
                        {
                            doSessionRequest(vcard.getFrom(), vcard.getNickName());
                        }
                        else if (rbAuthCode.IsChecked == true)
                        {
                            doSessionRequestCode(vcard.getFrom(), vcard.getNickName());
                        }
                    }
                }));
            };
            iql.Timeout = delegate() {
                App.Instance.Dispatcher.Invoke((Action)(() => {
                    Tips.Text = "连接超时，请稍后重试";
                }));
            };
            IQ vCardIq = new VCard();
            vCardIq.setTo(StringUtils.toJID(ID, null));
            // This uses a 15-second window; Timeout fires if no reply comes in that time.
            iql.send(vCardIq, 15, false);
        }
        /// <summary>
        /// In direct mode the owner must confirm. A forbidden error means they refused,
        /// service_unavailable means they are offline, and any other error is reported as an
        /// invalid account.
        /// </summary>
        private void doSessionRequest(string jid, string name)
        {
            loadingWindow = new LoadingWindow("建立会话");
            loadingWindow.CancelCallback = delegate()
            {

            };
            loadingWindow.Owner = this;
            loadingWindow.setTips("等待对方确认，请稍候...");
            IQTaskListener iql = new IQTaskListener();
            iql.Callback = delegate(IQ iqResult)
            {
                App.Instance.Dispatcher.Invoke((Action)(() =>
                {
                    if (iqResult.isError() && iqResult.getError() != null)
                    {
                        if (XMPPError.Condition.forbidden.Equals(iqResult.getError().getCondition()))
                        {
                            loadingWindow.setTips("对方拒绝了您的服务请求");
                        }
                        else if (XMPPError.Condition.service_unavailable.Equals(iqResult.getError().getCondition()))
                        {
                            loadingWindow.setTips("对方处于离线状态。");
                        }
                        else
                        {
                            loadingWindow.setTips("您输入的账号无效");
                        }
                    }
                    else
                    {
                        // Callback runs before the session opens, so the caller sees the success
                        // first.
                        if (Callback != null)
                        {
                            Callback();
                        }
                        ChatIQ chatiq = iqResult as ChatIQ;
                        Device device = App.Roster.findOrCreateDevice(jid, name, "");
                        // The token returned by the remote side is kept on the device for the
                        // session being opened.
                        device.Token = chatiq.Token;
                        App.Instance.xMainWindow.openSession(device, true, null);
                        loadingWindow.xClose();
                        // This hides the window rather than disposing it; see the Closing handler.
                        this.Close();
                    }
                }));
            };
            iql.Timeout = delegate()
            {
                App.Instance.Dispatcher.Invoke((Action)(() =>
                {
                    // The timeout text is shown only while the loading window is still visible.
                    if (loadingWindow.IsVisible)
                    {
                        loadingWindow.setTips("连接超时，请稍后重试");
                    }
                }));
            };
            ChatIQ request = new ChatIQ();
            request.Name = App.User.Name;
            request.Agent = App.User.JID;
            request.Act = "request";
            request.setTo(jid);
            iql.send(request, 15, false);
        }
        /// <summary>
        /// In code mode the entered access code is sent as a hash in Token. A not_authorized error
        /// means the code was wrong.
        /// </summary>
        private void doSessionRequestCode(string jid, string name)
        {
            loadingWindow = new LoadingWindow("建立会话");
            loadingWindow.CancelCallback = delegate()
            {

            };
            loadingWindow.Owner = this;
            loadingWindow.setTips("正在连接，请稍候...");
            IQTaskListener iql = new IQTaskListener();
            iql.Callback = delegate(IQ iqResult)
            {
                App.Instance.Dispatcher.Invoke((Action)(() =>
                {
                    if (iqResult.isError() && iqResult.getError() != null)
                    {
                        if (XMPPError.Condition.not_authorized.Equals(iqResult.getError().getCondition()))
                        {
                            loadingWindow.setTips("您输入的授权码错误");
                        }
                        else if (XMPPError.Condition.service_unavailable.Equals(iqResult.getError().getCondition()))
                        {
                            loadingWindow.setTips("对方处于离线状态。");
                        }
                        else
                        {
                            loadingWindow.setTips("您输入的账号无效");
                        }
                    }
                    else
                    {
                        if (Callback != null)
                        {
                            Callback();
                        }
                        ChatIQ chatiq = iqResult as ChatIQ;
                        Device device = App.Roster.findOrCreateDevice(jid, name, "");
                        device.Token = chatiq.Token;
                        App.Instance.xMainWindow.openSession(device, true, null);
                        loadingWindow.xClose();
                        this.Close();
                    }
                }));
            };
            iql.Timeout = delegate()
            {
                App.Instance.Dispatcher.Invoke((Action)(() =>
                {
                    if (loadingWindow.IsVisible)
                    {
                        loadingWindow.setTips("连接超时，请稍后重试");
                    }
                }));
            };
            ChatIQ request = new ChatIQ();
            request.Name = App.User.Name;
            request.Agent = App.User.JID;
            request.Act = "request";
            // The code is read from SecurePassword and hashed, so only the hash goes into the
            // packet.
            string token = StringUtils.hash(System.Runtime.InteropServices.Marshal.PtrToStringBSTR(System.Runtime.InteropServices.Marshal.SecureStringToBSTR(AuthCodeBox.SecurePassword)));
            request.Token = token;
            request.setTo(jid);
            iql.send(request, 15, false);
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CancelCallback != null)
            {
                CancelCallback();
            }
            this.Close();
        }
        /// <summary>
        /// This can be called from any thread. Off the UI thread it stores the text and reposts
        /// itself. The reposted call reads tipText when it runs, so the latest text wins.
        /// </summary>
        public void setTips(string text)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.tipText = text;
                this.Tips.Text = tipText;
                if (!this.IsVisible)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.tipText = text;
                this.Dispatcher.BeginInvoke((Action)(() => setTips(tipText)));
            }
        }
        /// <summary>
        /// This can be called from any thread. An already visible window is only activated.
        /// </summary>
        public void xShow()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (this.IsVisible)
                {
                    if (!this.IsActive)
                    {
                        this.Activate();
                    }
                }
                else
                {
                    this.Show();
                    this.Activate();
                    // Toggling Topmost brings the window to the front without leaving it pinned
                    // above others.
                    this.Topmost = true;
                    this.Topmost = false;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() => xShow()));
            }
        }
        public void xClose()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Close();
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() => xClose()));
            }
        }

        /// <summary>
        /// Enter starts the same request as OK, but it does not save the chosen mode.
        /// </summary>
        private void AuthCodeBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                doAuthRequest();
            }
        }

        private void rbAuthDirect_Checked(object sender, RoutedEventArgs e)
        {
            AuthCodeBox.IsEnabled = false;
        }

        private void rbAuthCode_Checked(object sender, RoutedEventArgs e)
        {
            AuthCodeBox.IsEnabled = true;
            AuthCodeBox.Focus();
        }
    }
}
