namespace IXSALIA.mobile.DeviceData
{
    /// <summary>
    /// The phone's configuration, one part per setting request type, as the MobileConfigIQ reply
    /// sends it.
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
