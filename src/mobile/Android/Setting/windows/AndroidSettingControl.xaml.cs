using System;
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

        public AndroidSettingControl(Device device)
        {
            InitializeComponent();
            this.device = device;
            lbSetting.SelectedIndex = 0;
            loadConfig();
        }

        /// <summary>
        /// 读取手机配置，取得后重建所选设置页，使其可用。
        /// </summary>
        private void loadConfig()
        {
            IQTaskListener iql = new IQTaskListener();
            iql.Callback = delegate(IQ iqResult)
            {
                XMPPError error = iqResult.getError();
                // The phone's own refusal comes as an error inside a result.
                if (iqResult.isError() || error != null)
                {
                    if (error != null && (XMPPError.Condition.not_acceptable.Equals(error.getCondition()) || XMPPError.Condition.not_authorized.Equals(error.getCondition())))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    else if (error != null && XMPPError.Condition.request_refused.Equals(error.getCondition()))
                    {
                        this.Dispatcher.Invoke((Action)(() => ccSetting.Content = "对方拒绝了读取配置的请求"));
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
            // The constructor sends the first read; a section chosen later reads it again while it
            // is missing, as after MobileAuth has given the device its token.
            if (device.Deviceinfo == null && IsLoaded)
            {
                loadConfig();
            }
            showSetting();
        }

        private void showSetting()
        {
            ListBoxItem item = (ListBoxItem)lbSetting.SelectedItem;
            if (item == null)
            {
                return;
            }
            switch (item.Name)
            {
                case "Wifi":
                    ccSetting.Content = new SetWifiUC(device);
                    break;
                case "Bluetooth":
                    ccSetting.Content = new SetBluetoothUc(device);
                    break;
                case "Wireless":
                    ccSetting.Content = new SetWirelessUC(device);
                    break;
                case "Sound":
                    ccSetting.Content = new SetSound(device);
                    break;
                case "Display":
                    ccSetting.Content = new SetDisplay(device);
                    break;
                case "Security":
                    ccSetting.Content = new SetSecurity(device);
                    break;
                case "Location":
                    ccSetting.Content = new SetLocationService(device);
                    break;
                case "Date":
                    ccSetting.Content = new SetDatetime(device);
                    break;
                case "Developer":
                    ccSetting.Content = new SetDeveloper(device);
                    break;
                default:
                    ccSetting.Content = new SetHomeUC((string)item.Content);
                    break;
            }
        }
    }
}
