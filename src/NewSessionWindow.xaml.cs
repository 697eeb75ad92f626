using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IXSALIA.monitor;
using IXSALIA.RemoteControl;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// NewSessionWindow.xaml 的交互逻辑：0 远程控制，1 文件传输，2 视频监控，3 命令行。
    /// </summary>
    public partial class NewSessionWindow : Window
    {
        public NewSessionWindow()
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            DeviceBox.ItemsSource = App.Roster.Devices;
            SessionTab.SelectionChanged += new SelectionChangedEventHandler(UpdateInputs);
            ByCodeBtn.Checked += new RoutedEventHandler(UpdateInputs);
            ByRequestBtn.Checked += new RoutedEventHandler(UpdateInputs);
            ByAddressBtn.Checked += new RoutedEventHandler(UpdateInputs);
            UpdateInputs(null, null);
        }

        public void SelectedTabIndex(int index)
        {
            SessionTab.SelectedIndex = index;
        }

        private bool IsAddressMode
        {
            get { return SessionTab.SelectedIndex == 0 && ByAddressBtn.IsChecked == true; }
        }

        private void UpdateInputs(object sender, RoutedEventArgs e)
        {
            TargetLabel.Text = IsAddressMode ? "地址：" : "设备ID：";
            PasswordLabel.Visibility = IsAddressMode ? Visibility.Visible : Visibility.Collapsed;
            PasswordBox.Visibility = PasswordLabel.Visibility;
        }

        /// <summary>
        /// 列表中选中的设备，或按输入的ID查找（不在设备列表中的则新建）。
        /// </summary>
        private Device GetDevice()
        {
            Device device = DeviceBox.SelectedItem as Device;
            string id = DeviceBox.Text.Trim();
            if (device == null && !String.IsNullOrEmpty(id))
            {
                device = App.Roster.findOrCreateDevice(App.Roster.toJID(id), id);
            }
            return device;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsAddressMode)
            {
                string[] address = DeviceBox.Text.Trim().Split(':');
                int port;
                if (address.Length != 2 || !Int32.TryParse(address[1], out port))
                {
                    MessageBox.Show("请输入正确的地址，例如 192.168.1.10:5900。", "系统提示");
                    return;
                }
                new RemoteControlObject(address[0], new Device { ID = address[0], Name = DeviceBox.Text.Trim() })
                    .LocalConnect(address[0], port, PasswordBox.Password);
                this.Close();
                return;
            }

            Device device = GetDevice();
            if (device == null)
            {
                MessageBox.Show("请选择设备或输入设备ID。", "系统提示");
                return;
            }
            MainWindow main = App.Instance.xMainWindow;
            switch (SessionTab.SelectedIndex)
            {
                case 0:
                    // The device tab's own start applies its checks (one session for non-VIP users,
                    // LimitIQ, view-only mode, audit, recording). Linux and AMT pages have no remote tab.
                    main.openSession(device, true, "RemoteTab");
                    PCControl page = main.getSessionWind(device).PagePanel.Child as PCControl;
                    if (page != null && ByRequestBtn.IsChecked == true)
                    {
                        page.RemoteView.RemoteControlByInvite();
                    }
                    else if (page != null)
                    {
                        page.RemoteView.RemoteControlByAuthCode();
                    }
                    break;
                case 1:
                    main.openSession(device, true, "FileTab");
                    break;
                case 2:
                    MonitorView monitor = MonitorView.Instance;
                    if (!monitor.SelectedDevices.Contains(device))
                    {
                        if (App.User.VIP == false && monitor.SelectedDevices.Count >= 2)
                        {
                            MessageBox.Show("您已达到免费配额的限制，如您需要更多配额，或需要更多高级功能，请升级为VIP版本。", "系统提示");
                            return;
                        }
                        monitor.SelectedDevices.Add(device);
                    }
                    main.MonitorBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    break;
                case 3:
                    if (!device.IsLinux)
                    {
                        MessageBox.Show("命令行只支持Linux设备。", "系统提示");
                        return;
                    }
                    main.openSession(device, true, "SSHTab");
                    break;
            }
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
