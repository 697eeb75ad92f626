// Stand-in for Intel.Manageability.Power (Intel AMT High Level API): the simulated device's power states S0 and S5.
// Each change is logged, and a start shows on the SOL console what the next-boot settings ask for.
using Intel.Manageability.BootControl;
using Intel.Manageability.Events;
using Intel.Manageability.Exceptions;
using Intel.Manageability.Redirection;

namespace Intel.Manageability.Power
{
    public enum PowerState
    {
        S0,
        Hibernation,
        S5
    }

    public enum PowerTransition
    {
        PowerUp,
        PowerCycle,
        SoftOff,
        Reset
    }

    public class PowerManager
    {
        private EventLog log;
        private BootManager boot;
        private IDERSession ider;
        private SOLSession sol;

        public PowerState CurrentPowerState { get; private set; }

        internal PowerManager(EventLog log, BootManager boot, IDERSession ider, SOLSession sol)
        {
            this.log = log;
            this.boot = boot;
            this.ider = ider;
            this.sol = sol;
            CurrentPowerState = PowerState.S0;
            log.Add("System boot", "Informational", "System Firmware Progress", "BIOS", "System boot initiated");
            sol.Show(BootScreen());
        }

        public void AllowedTransitions(PowerState state, out PowerTransition[] transitions)
        {
            if (state == PowerState.S0)
            {
                transitions = new PowerTransition[] { PowerTransition.PowerCycle, PowerTransition.SoftOff, PowerTransition.Reset };
            }
            else if (state == PowerState.S5)
            {
                transitions = new PowerTransition[] { PowerTransition.PowerUp };
            }
            else
            {
                transitions = null;
            }
        }

        public void Powerup()
        {
            Start(PowerState.S5, PowerTransition.PowerUp, "Power on");
        }

        public void PowerDown()
        {
            Check(PowerState.S0, PowerTransition.SoftOff);
            CurrentPowerState = PowerState.S5;
            log.Add("System powered off", "Informational", "Power Unit", "Power Unit", "Power off / power down");
            sol.Show("\x1b[0m\x1b[2J");
        }

        public void PowerCycle()
        {
            Start(PowerState.S0, PowerTransition.PowerCycle, "Power cycle");
        }

        public void Reset()
        {
            Start(PowerState.S0, PowerTransition.Reset, "System reset");
        }

        private void Check(PowerState from, PowerTransition transition)
        {
            if (CurrentPowerState != from)
            {
                throw new ManageabilityException(transition + " is not allowed in power state " + CurrentPowerState);
            }
        }

        private void Start(PowerState from, PowerTransition transition, string message)
        {
            Check(from, transition);
            CurrentPowerState = PowerState.S0;
            log.Add(message, "Informational", "System Firmware Progress", "BIOS", "System boot initiated");
            sol.Show(BootScreen());
        }

        // The next-boot settings apply to one start only.
        private string BootScreen()
        {
            BootSource source = boot.NextSource;
            BootOptionsFlags options = boot.NextOptions;
            boot.NextSource = null;
            boot.NextOptions = 0;
            string screen = "\x1b[0m\x1b[2J\x1b[1;1HIntel(R) Active Management Technology\r\n\r\n";
            if ((options & (BootOptionsFlags.ReflEnterSetup | BootOptionsFlags.AttemptToEnterBiosSetup)) != 0
                || (source != null && source.Source == BootSourceEnum.BootTypeBios))
            {
                return screen + "\x1b[44;37m\x1b[2J\x1b[1;32HBIOS SETUP UTILITY\x1b[3;3HMain   Advanced   Boot   Security   Exit"
                    + "\x1b[5;3HSystem Time\x1b[6;3HSystem Date\x1b[24;3HF10: Save and Exit   ESC: Exit\x1b[5;3H";
            }
            if (source != null && source.Source == BootSourceEnum.BootCD && ider.Medium != null)
            {
                return screen + "Booting from CD: " + ider.Medium + "\r\n";
            }
            return screen + "Starting operating system...\r\n\r\nlogin: ";
        }
    }
}
