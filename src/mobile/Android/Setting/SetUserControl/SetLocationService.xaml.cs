/*
 * Sends location settings to a device, one key per click. Each handler writes a "Key":value
 * fragment into param and calls doQuery, which sends it as a location-type MbSettingIQ. An error
 * reply with the not_acceptable condition passes the device to App.Roster.MobileAuth, and other
 * errors are ignored.
 */
using System;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.xmpp;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetLocationService.xaml 的交互逻辑
    /// </summary>
    public partial class SetLocationService : UserControl
    {
        private Device device;
        private string param;
        public SetLocationService(Device device)
        {
            InitializeComponent();
            this.device = device;
            this.DataContext = this.device;

            // A device without Deviceinfo gets a disabled grdLocation, which in WPF also disables
            // the controls inside it.
            if (device.Deviceinfo == null)
            {
                grdLocation.IsEnabled = false;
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
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    return;
                }
                else
                {
                    // Dispatcher.Invoke runs this body on the UI thread and blocks the caller
                    // until it completes.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        string json = iqResult.JsonData;
                    }));
                }
            });
            Listener.Timeout = new IQTimeout(() =>
            {
            });
            // param must already hold the fragment from the click that called this method.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.location, param);
            Listener.send(iq, 15, false);
        }

        private void cbLocationServ_Click_1(object sender, RoutedEventArgs e)
        {
            // Checking the box sends "LocationService":True and unchecking sends
            // "LocationService":False, because bool.ToString capitalizes the value.
            param = "\"LocationService\":" + cbLocationServ.IsChecked.ToString();
            doQuery();
        }

        private void cbGPS_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"GPSState\":" + cbGPS.IsChecked.ToString();
            doQuery();
        }
    }
}
