/*
 * Sends display settings to a device one key at a time. Each click handler stores a single
 * "Key":value fragment in param and calls doQuery, which sends it as a display-type MbSettingIQ.
 * An error reply with the not_acceptable condition passes the device to App.Roster.MobileAuth. The
 * grid is disabled when the device has no Deviceinfo.
 */
using System;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.xmpp;
using System.Windows;
using System.Windows.Controls;


namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetDisplay.xaml 的交互逻辑
    /// </summary>
    public partial class SetDisplay 
    {
        private Device device;
        private string param;

        public SetDisplay(Device device)
        {
            InitializeComponent();
            this.device = device;
            this.DataContext = this.device;

            // Disabling grdDisplay also disables its child controls, so no handler below can run
            // for a device without Deviceinfo.
            if (device.Deviceinfo == null)
            {
                grdDisplay.IsEnabled = false;
                return;
            }
        }
        private void doQuery()
        {
            IQTaskListener Listener = new IQTaskListener();
            Listener.Callback = new IQCallBack((IQ iqResult) =>
            {
                if (iqResult.isError())
                {
                    XMPPError error = iqResult.getError();
                    // Only the not_acceptable condition triggers MobileAuth, and any other error
                    // is ignored.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    return;
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        string json = iqResult.JsonData;
                    }));
                }
            });
            Listener.Timeout = new IQTimeout(() =>
            {
            });
            // The request is built from the param value set just before this call, so handlers
            // must assign param first.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.display, param);
            Listener.send(iq, 15, false);
        }

        private void cbAutoRotate_Click_1(object sender, RoutedEventArgs e)
        {
            // A checked box gives "AutoRotate":True, and a null IsChecked leaves the value empty.
            param = "\"AutoRotate\":" + cbAutoRotate.IsChecked.ToString();
            doQuery();
        }

        private void cbAutobright_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"Autobright\":" + cbAutobright.IsChecked.ToString();
            doQuery();
        }

        private void rbSleepTime_Click_1(object sender, RoutedEventArgs e)
        {
            // The value comes from the clicked button's Uid, so every radio button wired here
            // needs a Uid set in XAML.
            RadioButton radioBtn = (RadioButton)sender;
            param = "\"SleepTime\":" + radioBtn.Uid;
            doQuery();
        }

        private void rbFontSize_Click_1(object sender, RoutedEventArgs e)
        {
            RadioButton radioBtn = (RadioButton)sender;
            param = "\"FontSize\":" + radioBtn.Uid;
            doQuery();
        }
    }
}
