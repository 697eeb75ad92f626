namespace IXSALIA.mobile.DeviceData
{
    /// <summary>
    /// The phone's configuration as the MobileConfigIQ reply sends it: its bluetooth, date,
    /// developer, display and location settings.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceBluetooth bluetooth { get; set; }

        public DeviceDate date { get; set; }

        public DeviceDeveloper developer { get; set; }

        public DeviceDisplay display { get; set; }

        public DeviceLocation location { get; set; }
    }
}
