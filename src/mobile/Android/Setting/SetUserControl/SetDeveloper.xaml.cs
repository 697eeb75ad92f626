/*
 * Lets the user switch developer options on a connected device, one option per click. Each
 * checkbox or radio-button handler writes a single "Key":value fragment into the shared param
 * field and then calls doQuery. doQuery wraps that fragment in a developer-type MbSettingIQ
 * addressed to the device and sends it. An error reply with the not_acceptable condition hands the
 * device to App.Roster.MobileAuth. When the device has no Deviceinfo, the whole grid is disabled
 * so none of the handlers can be triggered.
 */
using System;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.xmpp;
using System.Windows;
using System.Windows.Controls;


namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetDeveloper.xaml 的交互逻辑
    /// </summary>
    public partial class SetDeveloper : UserControl
    {
        private Device device;
        /// <summary>
        /// Holds only the fragment for the latest click. Each handler overwrites it before calling
        /// doQuery, which reads it to build the request.
        /// </summary>
        private string param;
        public SetDeveloper(Device device)
        {
            this.InitializeComponent();
            this.device = device;
            this.DataContext = this.device;

            // In WPF, disabling the grid also disables every control inside it, so no setting can
            // be sent for a device without Deviceinfo.
            if (device.Deviceinfo == null)
            {
                grdDeveloper.IsEnabled = false;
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
                    // Only the not_acceptable condition leads to MobileAuth. Every other error is
                    // dropped without feedback.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    return;
                }
                else
                {
                    // Dispatcher.Invoke runs this body on the control's UI thread and blocks the
                    // calling thread until it finishes.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        string json = iqResult.JsonData;
                    }));
                }
            });
            Listener.Timeout = new IQTimeout(() =>
            {
            });
            // The request carries only the param value assigned just before this call, so one key
            // is sent per click.
            MbSettingIQ iq = new MbSettingIQ(device.JID, device.Authorize, MbSettingIQ.RequestType.developer, param);
            Listener.send(iq, 15, false);
        }
        private void cbUsbDebug_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so ToString gives "True" or "False", for example
            // "USBDebug":True. A null (indeterminate) state gives an empty string and so
            // "USBDebug":.
            param = "\"USBDebug\":" + cbUsbDebug.IsChecked.ToString();
            doQuery();
        }

        private void cbStayAwake_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"StayAwake\":" + cbStayAwake.IsChecked.ToString();
            doQuery();
        }

        private void cbMockLocation_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"IsMockLocation\":" + cbMockLocation.IsChecked.ToString();
            doQuery();
        }

        private void cbStrictMode_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"IsStrictMode\":" + cbStrictMode.IsChecked.ToString();
            doQuery();
        }

        private void cbPointerLocation_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"PointerLocation\":" + cbPointerLocation.IsChecked.ToString();
            doQuery();
        }

        private void cbShowTouch_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"ShowTouch\":" + cbShowTouch.IsChecked.ToString();
            doQuery();
        }
        private void cbShowCpu_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"ShowCPU\":" + cbShowCpu.IsChecked.ToString();
            doQuery();
        }
        private void cbGpu_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"GPURenderForce\":" + cbGpu.IsChecked.ToString();
            doQuery();
        }
        private void cbNotKeepActivity_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"NotKeepActivity\":" + cbNotKeepActivity.IsChecked.ToString();
            doQuery();
        }

        private void rbAnimationScale_Click_1(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException unless this handler is attached only to
            // RadioButtons. The value sent is the button's Uid, so a Uid of "2" gives
            // "AnimationScale":2.
            RadioButton radioBtn = (RadioButton)sender;
            param = "\"AnimationScale\":" + radioBtn.Uid;
            doQuery();
        }

        private void rbBgProcessLimit_Click_1(object sender, RoutedEventArgs e)
        {
            RadioButton radioBtn = (RadioButton)sender;
            param = "\"BgProcessLimit\":" + radioBtn.Uid;
            doQuery();
        }
    }
}
