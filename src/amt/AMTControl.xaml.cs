using System;
using System.Windows.Controls;
using Intel.Manageability;
using Intel.Manageability.Exceptions;
using Intel.Manageability.Redirection;
using IXSALIA.linux;

namespace IXSALIA.amt
{
    /// <summary>
    /// AMTControl.xaml 的交互逻辑
    /// </summary>
    public partial class AMTControl : UserControl
    {
        private IAMTInstance amt;

        public AMTControl(SessionControl sessionControl, Device device)
        {
            InitializeComponent();
            // All six pages share one connection to the device, made with the AMT account asked for
            // here; until then the tabs stay empty.
            SSHAuthWindow authWnd = new SSHAuthWindow(device);
            authWnd.Owner = App.Instance.xMainWindow;
            authWnd.Callback = (username, password) =>
            {
                try
                {
                    this.amt = AMTInstanceFactory.Create(device.IP, username, password);
                }
                catch (ManageabilityException ex)
                {
                    authWnd.setTips(ex.Message);
                    return;
                }
                authWnd.xClose();
                DeviceTab_SelectionChanged(null, null);
            };
            authWnd.xShow();
            sessionControl.OnSessionCloseCallBack = new SessionCloseCallBack(OnSessionCloseCallBack);
        }

        /// <summary>
        /// Each page is only built when its tab is first selected.
        /// </summary>
        private void DeviceTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem tabItem = (TabItem)DeviceTab.SelectedItem;
            if (amt == null || tabItem == null || tabItem.Content != null)
            {
                return;
            }
            switch (tabItem.Name)
            {
                case "SystemTab":
                    tabItem.Content = new SystemAmtUC(amt);
                    break;
                case "AssetTab":
                    tabItem.Content = new AssetUC(amt);
                    break;
                case "EventLogTab":
                    tabItem.Content = new EventLogUC(amt);
                    break;
                case "PowerTab":
                    tabItem.Content = new PowerManagerUC(amt);
                    break;
                case "RedirectionTab":
                    tabItem.Content = new RedirectionUC(amt);
                    break;
                case "SOLTab":
                    tabItem.Content = new SOLControlUC(amt);
                    break;
            }
        }

        /// <summary>
        /// Ends the SOL and IDE-R sessions still open on the device.
        /// </summary>
        private bool OnSessionCloseCallBack()
        {
            try
            {
                if (amt.RedirectionSOL.CurrentSessionState == SOLState.Established
                    || amt.RedirectionSOL.CurrentSessionState == SOLState.Running)
                {
                    amt.RedirectionSOL.StopSOL();
                }
                amt.RedirectionIDER.StopIDER();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return true;
        }
    }
}
