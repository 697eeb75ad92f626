using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;

namespace IXSALIA
{
    /// <summary>
    /// AuthWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthWindow : Window
    {
        private Device device;
        private string tipText;
        public AuthCallBack Callback { get; set; }
        public CancelCallBack CancelCallback { get; set; }
        /// <summary>
        /// A saved password is filled in so the user can confirm it with one key press.
        /// </summary>
        public AuthWindow(Device device)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.device = device;
            this.Title = "身份认证 - " + device.Name;
            if (!String.IsNullOrEmpty(device.Password))
            {
                AuthCodeBox.Password = device.Password;
            }
            // Closing only hides the window, so Close() keeps the instance for a later xShow.
            this.Closing += new System.ComponentModel.CancelEventHandler(delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            });
            // Focus goes to the code box every time the window is activated, not only the first
            // time.
            this.Activated += new EventHandler(delegate(object sender,EventArgs e) {
                AuthCodeBox.Focus();
            });
        }

        /// <summary>
        /// An empty code is rejected before anything is stored on the device.
        /// </summary>
        private void doRequest()
        {
            String authCode = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(System.Runtime.InteropServices.Marshal.SecureStringToBSTR(AuthCodeBox.SecurePassword));

            if (String.IsNullOrEmpty(authCode))
            {
                MessageBox.Show("请正确输入远端设备的授权码！");
                return;
            }
            setTips("正在连接，请稍候...");
            // The code is stored as both Password and Key. Once a Callback is set, that Callback
            // is responsible for going on and for closing the window; without one the window just
            // hides.
            device.Password = authCode;
            device.Key = authCode;
            if (Callback != null)
            {
                Callback();
            }
            else
            {
                this.Close();
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            doRequest();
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
        /// This can be called from any thread. The reposted call reads tipText when it runs, so the
        /// latest text wins.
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
                    // Toggling Topmost brings the window to the front without keeping it on top.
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

        private void AuthCodeBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                doRequest();
            }
        }
    }
}
