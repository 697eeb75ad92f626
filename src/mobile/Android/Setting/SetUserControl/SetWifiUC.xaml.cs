/*
 * Sends Wi-Fi toggles to the phone. Each checkbox click stores a one-field fragment in param and
 * then calls doQuery, which wraps it in a wifi MbSettingIQ for the device's JID and authorization.
 * A reply arrives through the listener's callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using IXSALIA.xmpp;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetWifiUC.xaml 的交互逻辑
    /// </summary>
    public partial class SetWifiUC : UserControl
    {
        /// <summary>
        /// 手机设备
        /// </summary>
        private Device device;

        /// <summary>
        /// 配置参数
        /// </summary>
        private string param;
        public SetWifiUC(Device device)
        {
            this.InitializeComponent();
            this.device = device;
            this.DataContext = this.device;
            // If the device has not reported Deviceinfo, the whole settings grid is disabled and
            // construction stops here.
            if (device.Deviceinfo == null)
            {
                grdWifi.IsEnabled = false;
                return;
            }
        }
        /// <summary>
        /// 查询设置
        /// </summary>
        private void doQuery()
        {
            // A new listener is built on every call, so each click gets its own callback and
            // timeout handler.
            IQTaskListener listener = new IQTaskListener();
            //回调用线程
            listener.Callback = delegate(IQ iqResult)
            {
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
                    // Per the existing note, the callback runs off the UI thread, so anything that
                    // touches the control goes through Dispatcher.Invoke.
                    this.Dispatcher.Invoke(new Action(() => {
                        string jsonData = iqResult.JsonData;
                    }));
                }
            };
            //超时设置
            listener.Timeout = () =>
            {
            };
            // doQuery reads the shared param field, so each click handler must assign it before
            // calling.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.wifi, param);
            listener.send(iq, 15, false);
        } 
        private void ChbWifi_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so ToString yields "True" or "False", or an empty string when
            // null. A checked box gives "State":True.
            param = "\"State\":" + ChbWifi.IsChecked.ToString();
            doQuery();
        }

        private void ChbNetNotify_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"NetworkNotify\":" + ChbNetNotify.IsChecked.ToString();
            doQuery();
        }
    }
}
