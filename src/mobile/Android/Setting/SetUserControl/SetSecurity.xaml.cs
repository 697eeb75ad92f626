/*
 * Sends security settings to a device, one key per click. Each handler stores a "Key":value
 * fragment in param and calls doQuery, which sends it as a security-type MbSettingIQ. An error
 * reply with the not_acceptable condition hands the device to App.Roster.MobileAuth. The grid is
 * disabled for a device with no Deviceinfo.
 */
using System;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.xmpp;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetSecurity.xaml 的交互逻辑
    /// </summary>
    public partial class SetSecurity : UserControl
    {
        private Device device;
        private string param;
        public SetSecurity(Device device)
        {
            InitializeComponent();
            this.device = device;
            this.DataContext = this.device;

            // Disabling grdSecurity also disables its child controls, so neither handler below can
            // fire without Deviceinfo.
            if (device.Deviceinfo == null)
            {
                grdSecurity.IsEnabled = false;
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
                    // Only a not_acceptable condition leads to MobileAuth for this device, and any
                    // other error is dropped.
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
            // The fragment sent is whatever param holds at this moment, so the handlers set it
            // first.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.security, param);
            Listener.send(iq, 15, false);
        }

        private void cbPasswdVisible_Click_1(object sender, RoutedEventArgs e)
        {
            // Produces, for example, "PasswdVisible":True. Only this one key is included in the
            // request.
            param = "\"PasswdVisible\":" + cbPasswdVisible.IsChecked.ToString();
            doQuery();
        }

        private void cbUnknownSource_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"UnknownSource\":" + cbUnknownSource.IsChecked.ToString();
            doQuery();
        }
    }
}
