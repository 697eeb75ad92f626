using System;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.mobile.Android.Setting.SetUserControl;
using IXSALIA.mobile.DeviceData;
using IXSALIA.util;
using IXSALIA.xmpp;

namespace IXSALIA.mobile.Android.Setting.windows
{
    /// <summary>
    /// AndroidSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class AndroidSettingControl : UserControl
    {
        private Device device;

        public AndroidSettingControl(SessionControl session, Device device)
        {
            InitializeComponent();
            this.device = device;
            lbSetting.SelectedIndex = 0;
            loadConfig();
        }

        /// <summary>
        /// 读取手机配置. Once device.Deviceinfo is filled the chosen control is built again, so it enables.
        /// </summary>
        private void loadConfig()
        {
            IQTaskListener iql = new IQTaskListener();
            iql.Callback = delegate(IQ iqResult)
            {
                if (iqResult.isError())
                {
                    XMPPError error = iqResult.getError();
                    if (error != null && XMPPError.Condition.no_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    return;
                }
                DeviceInfo info = StringUtils.jsonToObject<DeviceInfo>(iqResult.JsonData);
                if (info == null)
                {
                    return;
                }
                this.Dispatcher.Invoke((Action)(() =>
                {
                    device.Deviceinfo = info;
                    showSetting();
                }));
            };
            iql.send(new MobileConfigIQ(device.JID, "/", device.Authorize), 15, false);
        }

        private void lbSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            showSetting();
        }

        private void showSetting()
        {
            ListBoxItem item = (ListBoxItem)lbSetting.SelectedItem;
            switch (item.Name)
            {
                case "Wifi": ccSetting.Content = new SetWifiUC(device); break;
                case "Bluetooth": ccSetting.Content = new SetBluetoothUc(device); break;
                case "Wireless": ccSetting.Content = new SetWirelessUC(device); break;
                case "Sound": ccSetting.Content = new SetSound(device); break;
                case "Display": ccSetting.Content = new SetDisplay(device); break;
                case "Security": ccSetting.Content = new SetSecurity(device); break;
                case "Location": ccSetting.Content = new SetLocationService(device); break;
                case "Date": ccSetting.Content = new SetDatetime(device); break;
                case "Developer": ccSetting.Content = new SetDeveloper(device); break;
                default: ccSetting.Content = new SetHomeUC((string)item.Content); break;
            }
        }
    }
}
