using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace IXSALIA
{
    /// <summary>
    /// HomeControl.xaml 的交互逻辑：当前用户、最近访问的设备（UserDB）及系统广告（Roster.ADNotify）。
    /// </summary>
    public partial class HomeControl : UserControl
    {
        public HomeControl()
        {
            InitializeComponent();
            this.DataContext = App.User;
        }

        /// <summary>
        /// 每次显示时重新读取，设备列表可能在之后才收到。
        /// </summary>
        private void HomeControl_Loaded(object sender, RoutedEventArgs e)
        {
            List<Device> recent = new List<Device>();
            foreach (string id in App.UserDB.GetListProperty(UserDB.PROP_KEY_RECENT_DEVICES))
            {
                Device device = App.Roster.findDevice(id);
                recent.Add(device ?? new Device { JID = App.Roster.toJID(id) });
            }
            RecentListBox.ItemsSource = recent;
        }

        private void RecentListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Device device = RecentListBox.SelectedItem as Device;
            if (device != null)
            {
                App.Instance.xMainWindow.openSession(App.Roster.Devices.Contains(device) ? device : App.Roster.findOrCreateDevice(device.JID, device.Name));
            }
        }

        private void ADLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
