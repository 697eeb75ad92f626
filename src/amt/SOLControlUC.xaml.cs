/*
 * Hosts a serial-over-LAN terminal for one Intel AMT machine. The connect and disconnect buttons
 * start and stop the redirection session. Status events from that session set the button state and
 * feed received bytes into a TerminalScreen, which is drawn as a bitmap, and keystrokes are turned
 * into bytes written back over the same session. A separate button sets the next boot to enter
 * BIOS setup and then powers up or resets the machine. Every method goes through the AMT instance
 * from the constructor, and connect, disconnect and the status handler all share the screen in
 * _ts.
 */
using Intel.Manageability;
using Intel.Manageability.BootControl;
using Intel.Manageability.Exceptions;
using Intel.Manageability.Power;
using Intel.Manageability.Redirection;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace IXSALIA.amt
{
    /// <summary>
    /// SOLControlUC.xaml 的交互逻辑
    /// </summary>
    public partial class SOLControlUC : UserControl
    {
        /// <summary>
        /// Assigned only in the constructor; every redirection, boot and power call in the control
        /// goes through it.
        /// </summary>
        private IAMTInstance amt;
        /// <summary>
        /// Terminal state built from received SOL bytes: ProcessTerminalData adds to it, RenderSOL
        /// draws it, ResetScreen clears it on disconnect, and the status handler also locks on it.
        /// </summary>
        private TerminalScreen _ts = new TerminalScreen();

        public SOLControlUC(IAMTInstance amt)
        {
            InitializeComponent();
            this.amt = amt;
        }

        /// <summary>
        /// Enables the SOL interface, subscribes to status changes, then starts the session. The
        /// handler is attached before StartSOL so state changes raised while the session starts are
        /// received. Any earlier subscription is removed first, so a connect after a failed start or
        /// a failed disconnect still leaves exactly one and each status event is handled once.
        /// </summary>
        private void ConnectionSOL()
        {
            try
            {
                ((IRedirectionAdmin)amt.RedirectionSOL).SetInterfaceState(true);
                amt.RedirectionSOL.OnStatusChange -= new EventHandler<SOLEventArgs>(RedirectionSOL_OnStatusChange);
                amt.RedirectionSOL.OnStatusChange += new EventHandler<SOLEventArgs>(RedirectionSOL_OnStatusChange);
                // The success text is set only if StartSOL returns normally; a throw from it or
                // from either call before it shows the failure text instead.
                amt.RedirectionSOL.StartSOL();
                txtConnAmt.Text = "连接成功";
            }
            catch (System.Exception ex)
            {
                txtConnAmt.Text = "连接失败，请重新尝试";
                System.Console.WriteLine(ex.Message);
            }
        }




        public void SetEnterBoot()
        {

            // Capabilities are read once, and each choice below depends on one flag from them.
            BootCapabilities BootCaps = amt.BootControl.BootCapabilities;

            // With IDER supported the source is UsbKvm; otherwise it is BootTypeBios.
            BootSource bootSrc;
            if (BootCaps.IDER)
            {
                bootSrc = new BootSource(BootSourceEnum.UsbKvm);
            }
            else
            {
                bootSrc = new BootSource(BootSourceEnum.BootTypeBios);
            }

            // The options start empty and gain one flag per supported capability: SOL and
            // BiosSetup both true give RedirectToSol | AttemptToEnterBiosSetup, and neither gives
            // 0.
            BootOptionsFlags bootOpts = 0;
            if (BootCaps.SOL)
            {
                bootOpts = bootOpts | BootOptionsFlags.RedirectToSol;
            }
            if (BootCaps.BiosSetup)
            {
                bootOpts = bootOpts | BootOptionsFlags.AttemptToEnterBiosSetup;
            }

            // This cast value is kept unless the machine supports verbose firmware output.
            FirmwareVerbosityEnum firmwareVerbosity = (FirmwareVerbosityEnum)(-1);
            if (BootCaps.FirmwareVerbosityVerbose)
            {
                firmwareVerbosity = FirmwareVerbosityEnum.FirmwareVerbosityTypeVerbose;
            }

            // A failure is logged and passed on, so the caller reports it and skips the power
            // action that would not open the firmware setup.
            try
            {
                amt.BootControl.SetNextBoot(bootSrc, bootOpts, firmwareVerbosity);
                System.Console.WriteLine("Set next boot succeed");
            }
            catch (ManageabilityException ex)
            {
                System.Console.WriteLine("Set next boot failed");
                System.Console.WriteLine(ex.Message);
                throw;
            }
        }

        // 字母键
        private void btnFocus_TextInput(object sender, TextCompositionEventArgs e)
        {
            // The text is encoded as ASCII, so with .NET's default replacement each non-ASCII
            // character becomes a '?' byte; empty text gives an empty array, which
            // SendKeyboardData skips.
            SendKeyboardData(Encoding.ASCII.GetBytes(e.Text));
        }

        // 功能键
        private void imgSOLTerminal_KeyDown(object sender, KeyEventArgs e)
        {
            // Stays empty for unmapped keys, so the final send writes nothing for them.
            byte[] data = new byte[0];

            // Marked handled up front so that mapped keys stop routing further; the default arm
            // clears the flag again, so every other key keeps its normal WPF handling.
            e.Handled = true;

            // Each arm replaces data with a fixed literal byte sequence that is sent to the remote
            // side unchanged; nothing is derived from the key or modifier state.
            switch (e.Key)
            {
                case Key.Space:
                    data = new byte[] { 0x20 };
                    break;

                case Key.Return:
                    data = new byte[] { 0x0D, 0x0A };
                    break;

                case Key.Up:
                    data = new byte[] { 0x1B, 0x5B, 0x41 };
                    break;

                case Key.Down:
                    data = new byte[] { 0x1B, 0x5B, 0x42 };
                    break;

                case Key.Right:
                    data = new byte[] { 0x1B, 0x5B, 0x43 };
                    break;

                case Key.Left:
                    data = new byte[] { 0x1B, 0x5B, 0x44 };
                    break;

                case Key.Home:
                    data = new byte[] { 0x1B, 0x5B, 0x48 };
                    break;

                case Key.End:
                    data = new byte[] { 0x1B, 0x5b, 0x4b };
                    break;

                case Key.Insert:
                    data = new byte[] { 0x1B, 0x5b, 0x40 };
                    break;

                case Key.Delete:
                    data = new byte[] { 0x1B, 0x5b, 0x50 };
                    break;

                case Key.PageUp:
                    data = new byte[] { 0x1B, 0x5b, 0x3F };
                    break;

                case Key.PageDown:
                    data = new byte[] { 0x1B, 0x5b, 0x2F };
                    break;

                case Key.F1:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x50 };
                    break;

                case Key.F2:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x51 };
                    break;

                case Key.F3:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x77 };
                    break;

                case Key.F4:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x78 };
                    break;

                case Key.F5:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x74 };
                    break;

                case Key.F6:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x75 };
                    break;

                case Key.F7:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x71 };
                    break;

                case Key.F8:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x72 };
                    break;

                case Key.F9:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x70 };
                    break;

                case Key.F10:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x4d };
                    break;

                default:
                    e.Handled = false;
                    break;
            }

            SendKeyboardData(data);
        }

        /// <summary>
        /// 发送键盘数据
        /// 将按键数据传送给AMT服务器。
        /// </summary>
        /// <param name="data">键盘数据</param>
        private void SendKeyboardData(byte[] data)
        {
            try
            {
                // Bytes are written only while the session is Established or Running; in any other
                // state, or for an empty array, the call does nothing.
                if ((amt.RedirectionSOL.CurrentSessionState == SOLState.Established)
                    || (amt.RedirectionSOL.CurrentSessionState == SOLState.Running))
                {
                    if (data.Length > 0)
                    {
                        //SOL全双工通道在AMT服务器和浏览器应用程序之间
                        amt.RedirectionSOL.WriteBytes(data);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Every exception ends in this block: the checks look for the connect message on
                // the exception and up to two inner levels and return, and any other exception
                // also leaves the block without a rethrow, so the key handlers never see a
                // failure.
                if (ex.Message.Contains("Unable to connect"))
                {
                    return;
                }
                else if ((ex.InnerException != null) && (ex.InnerException.Message.Contains("Unable to connect")))
                {
                    return;
                }
                else if ((ex.InnerException != null) && (ex.InnerException.InnerException != null) && (ex.InnerException.InnerException.Message.Contains("Unable to connect")))
                {
                    return;
                }
            }
        }

        private void SOLControlUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the buttons from the session state found at load, so a control opened on a
            // running session shows Disconnect rather than Connect.
            GetCurrentStatus();
            //键盘聚焦在哪（窗口，按钮，文本框，ListBoxItem）。让键盘焦点设在这个按钮上，让非按钮控件（标签）能够引起键盘事件。 
            Keyboard.Focus(btnFocus);
        }

        /// <summary>
        /// 状态改变,改变SOL窗口的状态
        /// 根据目前SOL连接状态切换连接/断开按钮，并刷新终端画面。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RedirectionSOL_OnStatusChange(object sender, SOLEventArgs e)
        {
            lock (_ts)
            {
                // Only Established, Disabled, Disconnected and Running change the UI; every other
                // state falls to the default and is ignored.
                switch (e.State)
                {
                    case SOLState.Established:
                        // BeginInvoke queues the update on the control's dispatcher, so the
                        // handler works no matter which thread raises the event, and the queued
                        // updates run in the order they were queued.
                        this.Dispatcher.BeginInvoke((System.Action)(() =>
                        {
                            //SOL连接状态
                            btnConnect.IsEnabled = false;
                            btnDisconnect.IsEnabled = true;
                            btnConnect.Visibility = Visibility.Collapsed;
                            btnDisconnect.Visibility = Visibility.Visible;
                        }), null);
                        break;
                    case SOLState.Disabled:
                    case SOLState.Disconnected:
                        this.Dispatcher.BeginInvoke((System.Action)(() =>
                        {
                            //SOL断开状态
                            btnConnect.IsEnabled = true;
                            btnDisconnect.IsEnabled = false;
                            btnConnect.Visibility = Visibility.Visible;
                            btnDisconnect.Visibility = Visibility.Collapsed;
                        }), null);
                        break;
                    case SOLState.Running:
                        this.Dispatcher.BeginInvoke((System.Action)(() =>
                        {
                            // For Running, EventData carries the received bytes; each batch is
                            // added to the screen before the screen is drawn again, and a null
                            // bitmap leaves the last image in place.
                            _ts.ProcessTerminalData((byte[])e.EventData);
                            BitmapImage bitmapImage = _ts.RenderSOL();
                            if (bitmapImage != null)
                            {
                                imgSOLTerminal.Source = bitmapImage;
                            }
                        }), null);
                        break;
                    default:
                        break;
                }
            }
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            txtConnAmt.Text = "正在连接...";
            ConnectionSOL();
            // Draws the screen right after ConnectionSOL returns, so whatever _ts already holds
            // appears without waiting for the next Running event.
            BitmapImage bitmapImage = _ts.RenderSOL();
            if (bitmapImage != null)
            {
                imgSOLTerminal.Source = bitmapImage;
            }
            //键盘聚焦在哪（窗口，按钮，文本框，ListBoxItem）。让键盘焦点设在这个按钮上，让非按钮控件（标签）能够引起键盘事件。 
            Keyboard.Focus(btnFocus);
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            DisconnectSOL();
            //键盘聚焦在哪（窗口，按钮，文本框，ListBoxItem）。让键盘焦点设在这个按钮上，让非按钮控件（标签）能够引起键盘事件。 
            Keyboard.Focus(btnFocus);
        }
        private void DisconnectSOL()
        {

            try
            {

                // The order is: stop the session, queue the Disconnected button state through the
                // same handler with a null sender, unsubscribe so no later event flips the buttons
                // back, then clear the screen. If StopSOL throws, none of the later steps run and
                // the handler stays attached.
                amt.RedirectionSOL.StopSOL();
                RedirectionSOL_OnStatusChange(null, new SOLEventArgs(SOLState.Disconnected, null));
                amt.RedirectionSOL.OnStatusChange -= new EventHandler<SOLEventArgs>(RedirectionSOL_OnStatusChange);
                _ts.ResetScreen();
                txtConnAmt.Text = "连接已被断开";

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }
        /// <summary>
        /// 在加载项界面加载后，返回当前SOL连接的状态
        /// </summary>
        private void GetCurrentStatus()
        {
            try
            {
                // Established and Running count as connected here; every other state shows the
                // Connect button. If reading the state throws, both buttons keep their XAML
                // defaults and stay visible.
                if (amt.RedirectionSOL.CurrentSessionState == SOLState.Established
                    || amt.RedirectionSOL.CurrentSessionState == SOLState.Running)
                {
                    //SOL连接状态
                    btnConnect.IsEnabled = false;
                    btnDisconnect.IsEnabled = true;
                    btnConnect.Visibility = Visibility.Collapsed;
                    btnDisconnect.Visibility = Visibility.Visible;
                }
                else
                {
                    //SOL断开状态
                    btnConnect.IsEnabled = true;
                    btnDisconnect.IsEnabled = false;
                    btnConnect.Visibility = Visibility.Visible;
                    btnDisconnect.Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 重启BIOS
        /// </summary>
        private void rebootBIOSBtn_Click(object sender, RoutedEventArgs e)
        {
            txtConnAmt.Text = "正在重启...";
            // A machine that is off (S5) is powered up; in any other state it is reset.
            // SetEnterBoot runs first in both branches so the next-boot settings apply to that
            // start.
            if (amt.Power.CurrentPowerState == PowerState.S5)
            {
                try
                {
                    SetEnterBoot();
                    amt.Power.Powerup();
                    txtConnAmt.Text = "重启成功,正在连接...";
                }
                catch (System.Exception ex)
                {
                    // A throw from SetEnterBoot or from the power call lands here; the power call
                    // is skipped when SetEnterBoot throws, and the message goes only to the
                    // console.
                    txtConnAmt.Text = "重启失败";
                    System.Console.WriteLine(ex.Message);
                }
            }
            else
            {
                txtConnAmt.Text = "正在重启...";
                try
                {
                    SetEnterBoot();
                    amt.Power.Reset();
                    txtConnAmt.Text = "重启成功,正在连接...";
                }
                catch (System.Exception ex)
                {
                    txtConnAmt.Text = "重启失败";
                    System.Console.WriteLine(ex.Message);
                }

            }
        }
    }
}
