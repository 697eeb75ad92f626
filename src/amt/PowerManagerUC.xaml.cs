/*
 * Shows a managed machine's power state and sends it power-up, power-down and reset commands
 * through the AMT instance. A command can first be preceded by a request to boot into BIOS setup.
 * A BackgroundWorker reads the state at construction and after a failed command. It then sets the
 * label and the enabled buttons through the Dispatcher. Each button handler calls SetEnterBoot
 * first when the BIOS option is checked, and then PerformPowerOperation. That method checks the
 * command against the device's allowed transitions for the current state and then issues it
 * synchronously on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Intel.Manageability;
using System.Windows.Controls.Primitives;

namespace IXSALIA.amt
{
    /// <summary>
    /// PowerManagerUC.xaml 的交互逻辑
    /// </summary>
    public partial class PowerManagerUC : UserControl
    {
        /// <summary>
        /// Reads the power state and sets which buttons are enabled: at construction, and after a failed operation.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();
        IAMTInstance amt = null;
        /// <summary>
        /// The state read starts at once, so the buttons reflect the device as soon as it answers.
        /// </summary>
        public PowerManagerUC(IAMTInstance amt)
        {
            this.amt = amt;
            InitializeComponent();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs off the UI thread, so every change to controls goes through Dispatcher.Invoke; the
        /// power state is queried from the device again for each comparison below.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only S0 and S5 change the text and the buttons, and any other state leaves them as
            // they were.
            string Amtstate = amt.Power.CurrentPowerState.ToString();
            // S0 is the running state: power-on is disabled, power-off and reset are enabled.
            if (amt.Power.CurrentPowerState == Intel.Manageability.Power.PowerState.S0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (Amtstate == "S0")
                    {
                        txtCurrentState.Text = "开机状态";
                    }
                    else if (Amtstate == "Off")
                    {
                        txtCurrentState.Text = "关机机状态";
                    }
                    btnPowerOn.IsEnabled = false;
                    btnPowerOff.IsEnabled = true;
                    btnReset.IsEnabled = true;
                }));

            }
            else if (amt.Power.CurrentPowerState == Intel.Manageability.Power.PowerState.S5)
            {
                // S5 is soft-off: only power-on is enabled.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (Amtstate == "On")
                    {
                        txtCurrentState.Text = "开机状态";
                    }
                    else if (Amtstate == "S5")
                    {
                        txtCurrentState.Text = "关机状态";
                    }
                    btnPowerOn.IsEnabled = true;
                    btnPowerOff.IsEnabled = false;
                    btnReset.IsEnabled = false;
                }));
            }
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends. A state that could not be read is shown here.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set when reading the power state throws inside DoWork; the buttons then
            // keep whatever enabled state they had.
            if (e.Error != null)
            {
                Console.WriteLine(e.Error.Message);
                txtCurrentState.Text = "读取电源状态失败";
            }
        }

        private void btnPowerOn_Click(object sender, RoutedEventArgs e)
        {
            // When BIOS is chosen, the next-boot settings are sent before the power command so
            // they take effect on the boot it causes; if they are refused, no power command is sent.
            if (optBIOS.IsChecked == true)
            {
                // If SetEnterBoot returns false, the failure is already in the label and the
                // machine's power is left alone.
                if (SetEnterBoot())
                {
                    PerformPowerOperation(PowerOption.PowerUp);
                }
            }
            else
            {
                PerformPowerOperation(PowerOption.PowerUp);
            }
        }

        private void btnPowerOff_Click(object sender, RoutedEventArgs e)
        {
            if (optBIOS.IsChecked == true)
            {
                if (SetEnterBoot())
                {
                    PerformPowerOperation(PowerOption.PowerDown);
                }
            }
            else
            {
                PerformPowerOperation(PowerOption.PowerDown);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (optBIOS.IsChecked == true)
            {
                if (SetEnterBoot())
                {
                    PerformPowerOperation(PowerOption.Reset);
                }
            }
            else
            {
                PerformPowerOperation(PowerOption.Reset);
            }
        }
        /// <summary>
        /// // Power AMT on, off, reset
        /// </summary>
        /// <param name="powerOption"></param>
        public void PerformPowerOperation(PowerOption powerOption)
        {
            // Runs entirely on the UI thread, so the window does not respond while the device
            // handles each call.
            try
            {
                // The state read here is used only for the permission check; each case below
                // queries the device again.
                Intel.Manageability.Power.PowerState currentState = amt.Power.CurrentPowerState;
                //is this command allowed?
                if (IsCommandAllowed(amt, currentState, powerOption))
                {
                    //do the requested power operation
                    switch (powerOption)
                    {
                        // Power-up is sent only from S5. From any other allowed state nothing is
                        // sent, yet the completion line below is still written.
                        case PowerOption.PowerUp:
                            if (amt.Power.CurrentPowerState == Intel.Manageability.Power.PowerState.S5)
                            {
                                txtCurrentState.Text = "正在开机...";
                                try
                                {
                                    // A failure of the command itself is caught just below and
                                    // shown in the label; it does not reach the outer catch, so no
                                    // state reload follows.
                                    amt.Power.Powerup();
                                    txtCurrentState.Text = "开机成功";
                                    btnPowerOn.IsEnabled = false;
                                    btnPowerOff.IsEnabled = true;
                                    btnReset.IsEnabled = true;
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                    txtCurrentState.Text = "开机失败，请重新开机";
                                }
                            }
                            break;
                        case PowerOption.PowerDown:
                            // Power-down and reset are sent from any state other than S5, as long
                            // as the transition check allowed them.
                            if (amt.Power.CurrentPowerState != Intel.Manageability.Power.PowerState.S5)
                            {
                                txtCurrentState.Text = "正在关机...";
                                try
                                {
                                    amt.Power.PowerDown();
                                    txtCurrentState.Text = "关机机成功";
                                    btnPowerOn.IsEnabled = true;
                                    btnPowerOff.IsEnabled = false;
                                    btnReset.IsEnabled = false;
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                    txtCurrentState.Text = "关机失败,请重新关机";
                                }
                            }
                            break;
                        // Has no state guard and no label change; an exception here goes to the
                        // outer catch, which starts a state reload.
                        case PowerOption.PowerCycle:
                            amt.Power.PowerCycle();
                            break;
                        case PowerOption.Reset:
                            if (amt.Power.CurrentPowerState != Intel.Manageability.Power.PowerState.S5)
                            {
                                txtCurrentState.Text = "正在重启...";
                                try
                                {
                                    amt.Power.Reset();
                                    txtCurrentState.Text = "重启成功";
                                    btnPowerOn.IsEnabled = false;
                                    btnPowerOff.IsEnabled = true;
                                    btnReset.IsEnabled = true;
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                    txtCurrentState.Text = "重启失败，请重新重启";
                                }
                            }
                            break;
                    }
                    Console.WriteLine("\n" + powerOption.ToString() + " operation completed successfully.");
                }
                else
                {
                    // Thrown so the outer catch handles a refused command the same way as other
                    // failures: log it and reload the state.
                    throw new Exception(powerOption.ToString() + ": Requested operation is not allowed" +
                        " in AMT system's current state.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Perform power operation failed");
                Console.WriteLine("\n" + e.Message);
                // The machine may have changed state elsewhere (SOL, another console): show it again.
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
        }
        /// <summary>
        /// Checks whether the command and the state are plausibly valid for testing
        /// </summary>
        /// <param name="amt"></param>
        /// <param name="currentState"></param>
        /// <param name="action"></param>
        private bool IsCommandAllowed(IAMTInstance amt, Intel.Manageability.Power.PowerState currentState
            , PowerOption action)
        {
            // AllowedTransitions fills this array for the given state; when it stays null, every
            // command is refused.
            Intel.Manageability.Power.PowerTransition[] transitions;

            amt.Power.AllowedTransitions(currentState, out transitions);

            if (transitions == null)
            {
                return false;
            }

            // Maps each button's option to a device transition; power-down is checked against
            // SoftOff.
            switch (action)
            {
                case PowerOption.PowerCycle:
                    return CommandInList(Intel.Manageability.Power.PowerTransition.PowerCycle, transitions);
                case PowerOption.PowerDown:
                    return CommandInList(Intel.Manageability.Power.PowerTransition.SoftOff, transitions);
                case PowerOption.PowerUp:
                    return CommandInList(Intel.Manageability.Power.PowerTransition.PowerUp, transitions);
                case PowerOption.Reset:
                    return CommandInList(Intel.Manageability.Power.PowerTransition.Reset, transitions);
            }
            // Any option value without a case is refused.
            return false;
        }
        /// <summary>
        /// Linear scan; an empty array returns false.
        /// </summary>
        private bool CommandInList(Intel.Manageability.Power.PowerTransition wanted
            , Intel.Manageability.Power.PowerTransition[] list)
        {
            foreach (Intel.Manageability.Power.PowerTransition transition in list)
            {
                if (transition == wanted)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a one-time boot request from the device's capabilities. Each option is set only
        /// when the capability reports support for it. Returns false, with the failure shown, when
        /// the device refuses the request.
        /// </summary>
        public bool SetEnterBoot()
        {
            // Example: a device that reports IDER and BiosSetup but not SOL or verbose output gets
            // source Boot_Default, options ReflEnterSetup alone, and verbosity Default.
            Intel.Manageability.BootControl.BootCapabilities boot = amt.BootControl.BootCapabilities;
            Intel.Manageability.BootControl.BootSource source;

            if (boot.IDER)
            {
                source = new Intel.Manageability.BootControl.BootSource(Intel.Manageability.BootControl.BootSourceEnum.Boot_Default);
            }
            else
            {
                source = new Intel.Manageability.BootControl.BootSource(Intel.Manageability.BootControl.BootSourceEnum.None);
            }

            // Zero means no flags; each supported capability below ORs in one flag.
            Intel.Manageability.BootControl.BootOptionsFlags options = 0;
            if (boot.SOL)
            {
                options |= Intel.Manageability.BootControl.BootOptionsFlags.ReflDisplaySOL;
            }
            if (boot.BiosSetup)
            {
                options |= Intel.Manageability.BootControl.BootOptionsFlags.ReflEnterSetup;
            }
            Intel.Manageability.BootControl.FirmwareVerbosityEnum verbosity = Intel.Manageability.BootControl.FirmwareVerbosityEnum.Default;
            if (boot.FirmwareVerbosityVerbose)
            {
                verbosity = Intel.Manageability.BootControl.FirmwareVerbosityEnum.Verbosity_Verbose;
            }
            // Only ManageabilityException is caught here; any other exception from SetNextBoot
            // leaves this method.
            try
            {
                amt.BootControl.SetNextBoot(source, options, verbosity);
                Console.WriteLine("Set next boot succeed");
                return true;
            }
            catch (Intel.Manageability.Exceptions.ManageabilityException e)
            {
                Console.WriteLine("Set next boot failed");
                Console.WriteLine(e.Message);
                txtCurrentState.Text = "设置BIOS启动失败";
                return false;
            }
            
        }
    }
}
