using Intel.Manageability;
using Intel.Manageability.Exceptions;
using Intel.Manageability.BootControl;
using Intel.Manageability.Redirection;
using Intel.Manageability.Power;
using Intel.Manageability.Cira;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace IXSALIA.amt
{
    /// <summary>
    /// SOLControlUC.xaml 的交互逻辑
    /// </summary>
    public partial class SOLControlUC : System.Windows.Controls.UserControl
    {
        private IAMTInstance amt;
        /// <summary>
        /// The screen buffer lives as long as the control, so output is kept between sessions until
        /// DisconnectSOL resets it. It also serves as the lock object in
        /// RedirectionSOL_OnStatusChange.
        /// </summary>
        private TerminalScreen _ts = new TerminalScreen();

        /// <summary>
        /// The AMT instance is only stored here; nothing is read from the device until the control
        /// loads.
        /// </summary>
        public SOLControlUC(IAMTInstance amt)
        {
            InitializeComponent();
            this.amt = amt;
        }

        /// <summary>
        /// Enables the SOL interface, subscribes, then starts the session. Subscribing before
        /// StartSOL means state changes raised during start-up are received. Every call adds a
        /// subscription and DisconnectSOL removes one; an extra connect without a disconnect makes
        /// each status event run twice.
        /// </summary>
        private void ConnectionSOL()
        {
            try
            {
                ((IRedirectionAdmin)amt.RedirectionSOL).SetInterfaceState(true);
                amt.RedirectionSOL.OnStatusChange += new EventHandler<SOLEventArgs>(RedirectionSOL_OnStatusChange);
                amt.RedirectionSOL.StartSOL();
                // Reflects only that StartSOL returned without throwing; the buttons change when
                // Established is reported.
                txtConnAmt.Text = "连接成功";
                
            }
            catch (System.Exception ex)
            {
                txtConnAmt.Text = "连接失败，请重新尝试";
                System.Console.WriteLine(ex.Message);
            }
        }


    
  
        /// <summary>
        /// Sets up the next boot to enter firmware setup redirected to SOL. Every option depends on
        /// the matching BootCapabilities flag, so options the device does not report are never
        /// requested.
        /// </summary>
        public void SetEnterBoot()
        {
      
            BootCapabilities BootCaps = amt.BootControl.BootCapabilities;
            
            BootSource bootSrc;
            // UsbKvm is chosen when IDER is reported, BootTypeBios otherwise.
            if (BootCaps.IDER)
            {
                bootSrc = new BootSource(BootSourceEnum.UsbKvm);//设置重启后启动盘
            }
            else
            {
                bootSrc = new BootSource(BootSourceEnum.BootTypeBios);
            }

            BootOptionsFlags bootOpts = (BootOptionsFlags)0;
            if (BootCaps.SOL)
            {
                bootOpts = bootOpts | BootOptionsFlags.RedirectToSol;//重定向到SOL
            }
            if (BootCaps.BiosSetup)
            {
                bootOpts = bootOpts | BootOptionsFlags.AttemptToEnterBiosSetup;//进入bios设置界面
            }

            // Remains -1 unless verbose firmware output is reported as supported; SetNextBoot
            // receives it unchanged.
            FirmwareVerbosityEnum firmwareVerbosity = (FirmwareVerbosityEnum)(-1);
            if (BootCaps.FirmwareVerbosityVerbose)
            {
                firmwareVerbosity = FirmwareVerbosityEnum.FirmwareVerbosityTypeVerbose;
            }

            // A ManageabilityException is logged and swallowed, and the caller still performs the
            // power action without the next-boot settings. Other exception types propagate to the
            // caller.
            try
            {
                amt.BootControl.SetNextBoot(bootSrc, bootOpts, firmwareVerbosity);
                
                System.Console.WriteLine("Set next boot succeed");
            }
            catch (ManageabilityException ex)
            {
                System.Console.WriteLine("Set next boot failed");
                System.Console.WriteLine(ex.Message);
            }
        }




        // 字母键
        private void btnFocus_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Characters outside 0-127 become '?' under Encoding.ASCII, so the console receives
            // question marks for them.
            SendKeyboardData(System.Text.Encoding.ASCII.GetBytes(e.Text));
          
        }



        // 功能键
        private void imgSOLTerminal_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
      
            // Remains empty for keys not listed below; SendKeyboardData skips empty arrays.
            byte[] data = new byte[0];

            // Handled by default so the hidden button and focus navigation ignore mapped keys; an
            // arrow key would otherwise move focus away from btnFocus and cut off input.
            e.Handled = true;

            // Each mapped key sends one fixed byte sequence; editing a sequence changes which key
            // the remote console receives.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Space:
                    data = new byte[] { 0x20 };
                    break;

                case System.Windows.Input.Key.Return:        
                    data=new byte[]{ (byte)0x0D, (byte)0x0A };
                    break;

                case System.Windows.Input.Key.Up:            
                    data = new byte[]{ 0x1B, 0x5B, 0x41 };
                    break;

                case System.Windows.Input.Key.Down:
                    data = new byte[] { 0x1B, 0x5B, 0x42};
                    break;

                case System.Windows.Input.Key.Right:
                    data = new byte[] { 0x1B, 0x5B, 0x43};
                    break;

                case System.Windows.Input.Key.Left:
                    data = new byte[] { 0x1B, 0x5B, 0x44};
                    break;

                case System.Windows.Input.Key.Home:
                    data = new byte[] { 0x1B, 0x5B, 0x48};
                    break;

                case System.Windows.Input.Key.End:
                    data = new byte[] { 0x1B, 0x5b, 0x4b};
                    break;

                case System.Windows.Input.Key.Insert:
                    data=new byte[]{ 0x1B, 0x5b, 0x40};
                    break;

                case System.Windows.Input.Key.Delete:
                    data=new byte[]{ 0x1B, 0x5b, 0x50};
                    break;

                case System.Windows.Input.Key.PageUp:
                    data= new byte[]{ 0x1B, 0x5b, 0x3F} ;
                    break;

                case System.Windows.Input.Key.PageDown:
                    data=new byte[]{ 0x1B, 0x5b, 0x2F};
                    break;

                case System.Windows.Input.Key.F1:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x50};
                    break;

                case System.Windows.Input.Key.F2:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x51};
                    break;

                case System.Windows.Input.Key.F3:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x77};
                    break;

                case System.Windows.Input.Key.F4:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x78};
                    break;

                case System.Windows.Input.Key.F5:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x74};
                    break;

                case System.Windows.Input.Key.F6:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x75};
                    break;

                case System.Windows.Input.Key.F7:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x71};
                    break;

                case System.Windows.Input.Key.F8:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x72};
                    break;

                case System.Windows.Input.Key.F9:
                    data=new byte[]{ 0x1b, 0x5b, 0x4f, 0x70};
                    break;

                case System.Windows.Input.Key.F10:
                    data = new byte[] { 0x1b, 0x5b, 0x4f, 0x4d};
                    break;

                // Left unhandled so printable characters continue to btnFocus_TextInput.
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
            // Keystrokes are written only in the Established or Running state and are silently
            // dropped otherwise.
            try
            {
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
            catch(System.Exception ex)
            {
                // The text "Unable to connect" is checked in the exception and two levels of inner
                // exceptions. Whatever the result, the exception goes no further, so a dropped
                // connection never surfaces from typing.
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
            // Every change to controls is queued with Dispatcher.BeginInvoke, so this handler can
            // be raised from any thread. The lock guards only the queuing; the queued work runs
            // afterwards on the UI thread, outside the lock, in the order queued.
            lock (_ts)
            {
                switch (e.State)
                {
                    case SOLState.Established:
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
                    // For Running, EventData has to be a byte[] holding received output; it is
                    // processed and the terminal image redrawn. When RenderSOL returns null the
                    // old image stays.
                    case SOLState.Running:
                        this.Dispatcher.BeginInvoke((System.Action)(() =>
                        {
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
            // Shows the current buffer at once, before any Running data has come in.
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
        /// <summary>
        /// The order is required: stop the session, update the buttons through a synthetic
        /// Disconnected event, unsubscribe, then reset the screen. Should StopSOL throw, the later
        /// steps are skipped and buttons and subscription remain unchanged.
        /// </summary>
        private void  DisconnectSOL()
        {

            try
            {

                amt.RedirectionSOL.StopSOL();
                RedirectionSOL_OnStatusChange(null, new SOLEventArgs(SOLState.Disconnected, null));
                // Removal works with a fresh delegate instance because delegates are equal when
                // target and method match.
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
                // Only Established is shown as connected; Running and all other states display the
                // Connect button. If the state cannot be read, both buttons keep their XAML
                // defaults and remain visible.
                if ((amt.RedirectionSOL.CurrentSessionState == SOLState.Established))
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
            catch(System.Exception ex)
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
            // Hibernation leads to a power-up, any other state to a reset. SetEnterBoot is called
            // first either way so the next-boot settings take effect on that start.
            if (amt.Power.CurrentPowerState == PowerState.Hibernation)
            {
                try
                {
                    SetEnterBoot();

                    amt.Power.Powerup();
                    // Shown once the power call returns; the machine is still booting and SOL is
                    // not reconnected here.
                    txtConnAmt.Text = "重启成功,正在连接...";
                }
                catch (System.Exception ex)
                {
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
