using System;
using System.Windows;
using System.Windows.Input;
using IXSALIA.util;

namespace IXSALIA.linux
{
    /// <summary>
    /// SSHAuthWindow.xaml 的交互逻辑：SSH 用户名和密码
    /// </summary>
    public partial class SSHAuthWindow : Window
    {
        private Device device;
        private string tipText;
        public SSHAuthCallBack Callback { get; set; }
        public CancelCallBack CancelCallback { get; set; }

        public SSHAuthWindow(Device device)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.device = device;
            this.Title = "身份认证 - " + device.Name;
            UserBox.Text = device.Username;
            // Closing only hides the window, so it can be shown again.
            this.Closing += new System.ComponentModel.CancelEventHandler(delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            });
            this.Activated += new EventHandler(delegate(object sender, EventArgs e)
            {
                if (String.IsNullOrEmpty(UserBox.Text))
                {
                    UserBox.Focus();
                }
                else
                {
                    PasswordBox.Focus();
                }
            });
        }

        private void doRequest()
        {
            string username = UserBox.Text.Trim();
            string password = PasswordBox.Password;
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                MessageBox.Show("请正确输入用户名和密码！");
                return;
            }
            setTips("正在连接，请稍候...");
            device.Username = username;
            if (Callback != null)
            {
                Callback(username, password);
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
        /// Any thread; shows the window when it is hidden.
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

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                doRequest();
            }
        }
    }
}
