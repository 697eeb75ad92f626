// Stand-in for Intel.Manageability.NetworkAdmin (Intel AMT High Level API): the simulated device's IPv4 settings,
// taken from the address it was reached at.
using System.Net;

namespace Intel.Manageability.NetworkAdmin
{
    public class IPv4Settings
    {
        public string IPAddress { get; internal set; }
        public string DefaultGateway { get; internal set; }
        public string SubnetMask { get; internal set; }
        public string PrimaryDNS { get; internal set; }
        public string SecondaryDNS { get; internal set; }
    }

    public class NetworkAdminManager
    {
        private string host;

        internal NetworkAdminManager(string host)
        {
            this.host = host;
        }

        public IPv4Settings GetIPv4Settings()
        {
            IPv4Settings settings = new IPv4Settings { IPAddress = host, DefaultGateway = "", SubnetMask = "", PrimaryDNS = "", SecondaryDNS = "" };
            IPAddress ip;
            if (System.Net.IPAddress.TryParse(host, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                byte[] b = ip.GetAddressBytes();
                settings.DefaultGateway = b[0] + "." + b[1] + "." + b[2] + ".1";
                settings.SubnetMask = "255.255.255.0";
                settings.PrimaryDNS = settings.DefaultGateway;
            }
            return settings;
        }
    }
}
