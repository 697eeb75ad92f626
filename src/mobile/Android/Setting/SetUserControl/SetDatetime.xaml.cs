/*
 * Lets the user change a paired phone's date and time settings. Each click handler stores one JSON
 * key-value fragment in the shared param field and calls doQuery. doQuery sends that fragment as a
 * date-type MbSettingIQ through a new IQTaskListener. Unlike the Bluetooth control, these handlers
 * leave the local Device model unchanged, so the bound view shows only what the device data
 * already holds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.xmpp;

namespace IXSALIA.mobile.Android.Setting.SetUserControl
{
    /// <summary>
    /// SetDatetime.xaml 的交互逻辑
    /// </summary>
    public partial class SetDatetime : UserControl
    {
        private Device device;
        /// <summary>
        /// Fragment for the next request; a handler sets it immediately before doQuery reads it.
        /// </summary>
        private String param;
        public SetDatetime(Device device)
        {
            InitializeComponent();
            this.device = device;
            this.DataContext = this.device;
            // Disables grdDate when the phone has sent no device info.
            if (device.Deviceinfo == null)
            {
                grdDate.IsEnabled = false;
                return;
            }
        }
        private void doQuery()
        {
            IQTaskListener iqTaskLis = new IQTaskListener();
            iqTaskLis.Callback = delegate(IQ iqResult)
            {
                if (iqResult.isError())
                {
                    XMPPError error = iqResult.getError();
                    // not_acceptable triggers a new mobile authorization; other errors are
                    // shown, as the phone did not apply the change.
                    if (XMPPError.Condition.not_acceptable.Equals(error.getCondition()))
                    {
                        App.Roster.MobileAuth(device);
                    }
                    else
                    {
                        // BeginInvoke queues the message box on the UI thread without blocking the
                        // callback.
                        this.Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("手机未能应用该设置：" + error.getCondition(), "系统提示")));
                    }
                    return;
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        String json = iqResult.JsonData;
                    }));
                }
            };
            iqTaskLis.Timeout = delegate()
            {
            };
            // The request type date tells the phone which settings group the fragment belongs to.
            MbSettingIQ mbs = new MbSettingIQ(this.device.JID, this.device.Authorize, MbSettingIQ.RequestType.date, param);
            iqTaskLis.send(mbs, 15, false);
        }

        private void cbAutoTime_Click_1(object sender, RoutedEventArgs e)
        {
            // Gives "AutoDate":True or "AutoDate":False, from the nullable bool's ToString.
            param = "\"AutoDate\":" + cbAutoTime.IsChecked.ToString();
            doQuery();
        }

        private void cb24hFormat_Click_1(object sender, RoutedEventArgs e)
        {
            // Same True/False rendering as the auto-time box, under the Use24hFormat key.
            param = "\"Use24hFormat\":" + cb24hFormat.IsChecked.ToString();
            doQuery();
        }

        private void rbMDY_Click_1(object sender, RoutedEventArgs e)
        {
            // The format value is the radio button's displayed Content text, so changing that text
            // in XAML changes what is sent.
            param = "\"Format\":" + rbMDY.Content.ToString();
            doQuery();
        }

        private void rbDMY_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"Format\":" + rbDMY.Content.ToString();
            doQuery();
        }

        private void rbYMD_Click_1(object sender, RoutedEventArgs e)
        {
            param = "\"Format\":" + rbYMD.Content.ToString();
            doQuery();
        }
    }
}
