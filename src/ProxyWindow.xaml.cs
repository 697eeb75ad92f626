using System;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// ProxyWindow.xaml 的交互逻辑：编辑登录时使用的代理（SettingUtils.ProxyConfig）。
    /// </summary>
    public partial class ProxyWindow : Window
    {
        public ProxyWindow()
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            ProxyConfig config = SettingUtils.ProxyConfig;
            EnableBox.IsChecked = config.Enable;
            TypeBox.SelectedValue = config.Type;
            if (TypeBox.SelectedIndex < 0)
            {
                TypeBox.SelectedIndex = 0;
            }
            HostBox.Text = config.Host;
            PortBox.Text = config.Port == 0 ? "" : config.Port.ToString();
            UserBox.Text = config.Username;
            PasswordBox.Password = config.Password;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            int port = 0;
            if (EnableBox.IsChecked == true && (String.IsNullOrWhiteSpace(HostBox.Text) || !Int32.TryParse(PortBox.Text, out port)))
            {
                MessageBox.Show("请正确输入代理服务器地址和端口。", "系统提示");
                return;
            }
            Int32.TryParse(PortBox.Text, out port);
            SettingUtils.ProxyConfig = new ProxyConfig
            {
                Enable = EnableBox.IsChecked == true,
                Type = (string)TypeBox.SelectedValue,
                Host = HostBox.Text.Trim(),
                Port = port,
                Username = UserBox.Text,
                Password = PasswordBox.Password
            };
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
