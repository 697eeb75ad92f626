using System;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.xmpp;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetSound.xaml 的交互逻辑
    /// </summary>
    public partial class SetSound : UserControl
    {
        private Device device;
        private string param;

        public SetSound(Device device)
        {
            // Sends sound settings to a device, one key per click. Each checkbox handler writes a
            // "Key":value fragment into param and calls doQuery, which sends it as a sound-type
            // MbSettingIQ. An error reply with the not_acceptable condition passes the device to
            // App.Roster.MobileAuth. When the device has no Deviceinfo, the grid is disabled so no
            // handler can run.
            InitializeComponent();
            this.device = device;
            this.DataContext = this.device;

            // A disabled grdSound disables every control inside it, which blocks all four
            // checkboxes' handlers.
            if (device.Deviceinfo == null)
            {
                grdSound.IsEnabled = false;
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
                    // Only not_acceptable leads to MobileAuth, and every other error condition is
                    // ignored.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    return;
                }
                else
                {
                    // Dispatcher.Invoke runs this body on the control's UI thread and blocks until
                    // it has run.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        string json = iqResult.JsonData;
                    }));
                }
            });
            Listener.Timeout = new IQTimeout(() =>
            {
            });
            // The request carries just the param fragment from the click that called this method.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.sound, param);
            Listener.send(iq, 15, false);
        }

        private void cbDialtone_Click_1(object sender, RoutedEventArgs e)
        {
            // A checked box gives "DialTone":True and an unchecked one gives "DialTone":False. A
            // null IsChecked gives an empty value.
            param = "\"DialTone\":" + cbDialtone.IsChecked.ToString();
            doQuery();
        }

        private void cbTouchSound_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"TouchSound\":" + cbTouchSound.IsChecked.ToString();
            doQuery();
        }

        private void cbLockSound_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"LockSound\":" + cbLockSound.IsChecked.ToString();
            doQuery();
        }

        private void cbVibrateTouch_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"VibrateTouch\":" + cbVibrateTouch.IsChecked.ToString();
            doQuery();
        }
    }
}
