// Stand-in for Intel.Manageability.BootControl (Intel AMT High Level API): the simulated device's boot capabilities
// and its one-time next-boot setting, used by its next start (Power.cs).
using System;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.BootControl
{
    public enum BootSourceEnum
    {
        None,
        Boot_Default,
        BootCD,
        UsbKvm,
        BootTypeBios
    }

    [Flags]
    public enum BootOptionsFlags
    {
        ReflDisplaySOL = 1,
        ReflEnterSetup = 2,
        RedirectToSol = 4,
        AttemptToEnterBiosSetup = 8
    }

    public enum FirmwareVerbosityEnum
    {
        Default,
        Verbosity_Verbose,
        FirmwareVerbosityTypeVerbose
    }

    public class BootCapabilities
    {
        public bool IDER { get; internal set; }
        public bool SOL { get; internal set; }
        public bool BiosSetup { get; internal set; }
        public bool FirmwareVerbosityVerbose { get; internal set; }
    }

    public class BootSource
    {
        internal BootSourceEnum Source;

        public BootSource(BootSourceEnum source) : this(source, 0)
        {
        }

        public BootSource(BootSourceEnum source, int index)
        {
            Source = source;
        }
    }

    public class BootManager
    {
        internal BootSource NextSource;
        internal BootOptionsFlags NextOptions;

        public BootCapabilities BootCapabilities { get; private set; }

        internal BootManager()
        {
            BootCapabilities = new BootCapabilities { IDER = true, SOL = true, BiosSetup = true, FirmwareVerbosityVerbose = false };
        }

        public void SetNextBoot(BootSource source)
        {
            SetNextBoot(source, 0, FirmwareVerbosityEnum.Default);
        }

        public void SetNextBoot(BootSource source, BootOptionsFlags options, FirmwareVerbosityEnum verbosity)
        {
            if (source == null)
            {
                throw new ManageabilityException("No boot source");
            }
            NextSource = source;
            NextOptions = options;
        }
    }
}
