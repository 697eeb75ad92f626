/*
 * Lets the user change a paired phone's Bluetooth settings. Each click handler writes one JSON
 * key-value fragment into the shared param field and updates the device's local bluetooth model
 * when one is present. It then calls doQuery, which wraps that fragment in a bluetooth-type
 * MbSettingIQ and sends it through an IQTaskListener. Replies arrive in the listener callback.
 * There, an error either restarts mobile authorization or is shown to the user on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.xmpp;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetBluetoothUc.xaml 的交互逻辑
    /// </summary>
    public partial class SetBluetoothUc : UserControl
    {
        /// <summary>
        /// Device being configured; it is also the XAML binding source and supplies the JID and
        /// authorization used in every request.
        /// </summary>
        private Device device;
        /// <summary>
        /// Last fragment built by a click handler. doQuery reads it when building the request, so
        /// it must be set first, and each click replaces it, so a request carries one key.
        /// </summary>
        private String param;
        public SetBluetoothUc(Device device)
        {
            InitializeComponent();
            this.device = device;
            this.DataContext = device;
            // Without device info the whole grid is disabled; the click handlers read
            // device.Deviceinfo with no null check of their own.
            if (device.Deviceinfo == null)
            {
                grdBluetooth.IsEnabled = false;
                return;
            }
        }
        private void doQuery()
        {
            // A new listener per request, so each send gets its own callback and timeout delegate.
            IQTaskListener iqTaskLis = new IQTaskListener();
            iqTaskLis.Callback = delegate(IQ iqResult)
            {
                if (iqResult.isError())
                {
                    XMPPError error = iqResult.getError();
                    // A not_acceptable error starts a new mobile authorization for this device;
                    // other errors are shown, as the phone did not apply the change.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("手机未能应用该设置：" + error.getCondition(), "系统提示")));
                    }
                    return;
                }
                else
                {
                    // Invoke runs synchronously on the UI thread, unlike the BeginInvoke used for
                    // the error box.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        String json = iqResult.JsonData;
                    }));
                }
            };
            iqTaskLis.Timeout = delegate()
            {
            };
            // Built from the current param, so a handler's assignment must come before this call.
            MbSettingIQ mbs = new MbSettingIQ(this.device.JID, this.device.Authorize, MbSettingIQ.RequestType.bluetooth, param);
            iqTaskLis.send(mbs, 15,false);
        }

        private void btnSearchDevice_Click_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void rb5Min_Click_1(object sender, RoutedEventArgs e)
        {
            // The fragment comes from the Uid in XAML, e.g. "\"VisibilityTime\":5"; the local
            // model's bluetooth part, when the phone sent one, is updated before sending, whatever
            // the reply.
            param = "\"VisibilityTime\":" + rb5Min.Uid;
            if (device.Deviceinfo.bluetooth != null)
            {
                device.Deviceinfo.bluetooth.VisibilityTime = int.Parse(rb5Min.Uid);
            }
            doQuery();
        }

        private void rb1Hour_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"VisibilityTime\":" + rb1Hour.Uid;
            if (device.Deviceinfo.bluetooth != null)
            {
                device.Deviceinfo.bluetooth.VisibilityTime = int.Parse(rb1Hour.Uid);
            }
            doQuery();
        }

        private void rbNeverout_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"VisibilityTime\":" + rbNeverout.Uid;
            if (device.Deviceinfo.bluetooth != null)
            {
                device.Deviceinfo.bluetooth.VisibilityTime = int.Parse(rbNeverout.Uid);
            }
            doQuery();
        }

        private void cbBluetooth_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool whose ToString gives True or False, so a checked box
            // sends "State":True.
            param = "\"State\":" + cbBluetooth.IsChecked.ToString();
            if (device.Deviceinfo.bluetooth != null)
            {
                device.Deviceinfo.bluetooth.State = (bool)cbBluetooth.IsChecked;
            }
            doQuery();
        }

        private void rb2Min_Click_1(object sender, RoutedEventArgs e)
        {
            // Same pattern as the other visibility buttons; the Uid must parse as an int, or
            // int.Parse throws before the request is sent.
            param = "\"VisibilityTime\":" + rb2Min.Uid;
            if (device.Deviceinfo.bluetooth != null)
            {
                device.Deviceinfo.bluetooth.VisibilityTime = int.Parse(rb2Min.Uid);
            }
            doQuery();
        }
    }
}
