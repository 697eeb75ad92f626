using System;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑：常用设置保存在 UserDB，客户端设置保存在 SettingUtils。
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            AutoBusyBox.SelectedValue = XTGlobals.AUTO_BUSY.ToString();
            SoundTipsBox.IsChecked = XTGlobals.SoundTips == 1;
            ForceTcpBox.IsChecked = SettingUtils.ForceTcp;
            ForceRemoteInputBox.IsChecked = SettingUtils.ForceRemoteInput;
            AuthCodeModeBox.IsChecked = SettingUtils.IsAuthCodeMode;
        }

        /// <summary>
        /// 选中标签页并显示窗口。
        /// </summary>
        public void ShowTab(int index)
        {
            SettingsTab.SelectedIndex = index;
            this.Show();
            this.Activate();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AutoBusyBox.SelectedValue != null)
            {
                XTGlobals.AUTO_BUSY = Int32.Parse((string)AutoBusyBox.SelectedValue);
            }
            XTGlobals.SoundTips = SoundTipsBox.IsChecked == true ? 1 : 0;
            SettingUtils.ForceTcp = ForceTcpBox.IsChecked == true;
            SettingUtils.ForceRemoteInput = ForceRemoteInputBox.IsChecked == true;
            SettingUtils.IsAuthCodeMode = AuthCodeModeBox.IsChecked == true;
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
