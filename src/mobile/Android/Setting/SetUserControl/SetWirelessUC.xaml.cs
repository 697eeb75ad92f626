/*
 * Sends wireless and network toggles to the phone, the same way the Wi-Fi control does. Each of
 * the eight checkbox handlers writes its own key and the box's state into param and then calls
 * doQuery. doQuery sends a network-type MbSettingIQ to the device. A not_acceptable error reply
 * starts mobile authorization again. Construction binds the device as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.xmpp;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetWirelessUC.xaml 的交互逻辑
    /// </summary>
    public partial class SetWirelessUC : UserControl
    {
        /// <summary>
        /// 手机设备
        /// </summary>
        private Device device;

        /// <summary>
        /// 配置参数
        /// </summary>
        private string param;
        public SetWirelessUC(Device device)
        {
            this.InitializeComponent();
            this.device = device;
            this.DataContext = this.device;
            // A device without Deviceinfo gets the grid disabled, so none of the toggles below can
            // be used.
            if (device.Deviceinfo == null)
            {
                grdWireless.IsEnabled = false;
                return;
            }
        }
        /// <summary>
        /// 查询设置
        /// </summary>
        private void doQuery()
        {
            IQTaskListener listener = new IQTaskListener();
            //回调用线程
            listener.Callback = delegate(IQ iqResult)
            {
                // The error branch reacts only to not_acceptable. Any other error condition is
                // dropped without action.
                if (iqResult.isError())
                {
                    XMPPError error = iqResult.getError();
                    // The not_acceptable condition triggers a fresh mobile authorization for this
                    // device.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                }
                else
                {
                    // Marshals to the UI thread because the listener invokes this callback from
                    // another thread.
                    this.Dispatcher.Invoke(new Action(() => {
                        string jsonData = iqResult.JsonData;
                    }));
                }
            };
            //超时设置
            listener.Timeout = () =>
            {
            };
            // Only the request type differs from the Wi-Fi control. Both send param as the single
            // field built by the last click.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.network, param);
            listener.send(iq, 15, false);
        }

        private void CbAirplane_Click_1(object sender, RoutedEventArgs e)
        {
            // The key text is sent exactly as written here. An unchecked box produces
            // "AirplaneModel":False.
            param = "\"AirplaneModel\":" + CbAirplane.IsChecked.ToString();
            doQuery();
        }

        private void CbUSBtethering_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"USBTether\":" + CbUSBtethering.IsChecked.ToString();
            doQuery();
        }

        private void CbPortable_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"WifiHotspot\":" + CbPortable.IsChecked.ToString();
            doQuery();
        }

        private void CbBluetooth_Click_1(object sender, RoutedEventArgs e)
        {
            // Each handler overwrites param, so one request always carries exactly one toggle.
            param = "\"BluetootheTether\":" + CbBluetooth.IsChecked.ToString();
            doQuery();
        }

        private void cbNFC_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"NFC\":" + cbNFC.IsChecked.ToString();
            doQuery();
        }

        private void CbBeam_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"AndroidBeam\":" + CbBeam.IsChecked.ToString();
            doQuery();
        }

        private void CbDataUsage_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"DataUsage\":" + CbDataUsage.IsChecked.ToString();
            doQuery();
        }

        private void cbDataRoam_Click_1(object sender, RoutedEventArgs e)
        {
            // A null IsChecked turns into an empty string, which gives "DataRoam": with no value.
            param = "\"DataRoam\":" + cbDataRoam.IsChecked.ToString();
            doQuery();
        }
    }
}
