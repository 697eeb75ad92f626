// Stand-in for the Intel AMT High Level API (Intel.Manageability), which is not on NuGet: one simulated AMT device,
// with only the members src/amt uses. AMTInstanceFactory.Create is the one way to make an instance.
using Intel.Manageability.BootControl;
using Intel.Manageability.Events;
using Intel.Manageability.HardwareAssets;
using Intel.Manageability.NetworkAdmin;
using Intel.Manageability.Power;
using Intel.Manageability.Redirection;

namespace Intel.Manageability
{
    public interface IAMTInstance
    {
        HardwareAsset HardwareAsset { get; }
        EventManager Events { get; }
        PowerManager Power { get; }
        BootManager BootControl { get; }
        IDERSession RedirectionIDER { get; }
        SOLSession RedirectionSOL { get; }
        ConfigManager Config { get; }
    }

    public class ConfigManager
    {
        public NetworkAdminManager NetworkAdmin { get; internal set; }
    }

    public static class AMTInstanceFactory
    {
        /// <summary>
        /// Connects to the simulated device at host with the given account; it takes any account but an
        /// empty user name or password.
        /// </summary>
        public static IAMTInstance Create(string host, string user, string password)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                throw new Exceptions.ManageabilityException("The AMT user name and password must not be empty");
            }
            return new AMTInstance(host ?? "", user, password);
        }
    }

    internal class AMTInstance : IAMTInstance
    {
        public HardwareAsset HardwareAsset { get; private set; }
        public EventManager Events { get; private set; }
        public PowerManager Power { get; private set; }
        public BootManager BootControl { get; private set; }
        public IDERSession RedirectionIDER { get; private set; }
        public SOLSession RedirectionSOL { get; private set; }
        public ConfigManager Config { get; private set; }

        public AMTInstance(string host, string user, string password)
        {
            HardwareAsset = new HardwareAsset(host);
            Events = new EventManager();
            BootControl = new BootManager();
            RedirectionIDER = new IDERSession();
            RedirectionSOL = new SOLSession();
            Power = new PowerManager(Events.Log, BootControl, RedirectionIDER, RedirectionSOL);
            Config = new ConfigManager { NetworkAdmin = new NetworkAdminManager(host) };
        }
    }
}

namespace Intel.Manageability.Exceptions
{
    public class ManageabilityException : System.Exception
    {
        public ManageabilityException(string message) : base(message)
        {
        }
    }
}
