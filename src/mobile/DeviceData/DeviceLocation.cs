/*
 * Holds two location switches, one for GPS and one for the network-based location service. Both
 * are plain get/set properties.
 */
namespace IXSALIA.mobile.DeviceData
{
    public class DeviceLocation
    {
        private bool gpsState;

        public bool GPSState
        {
            get { return gpsState; }
            set { gpsState = value; }
        }

        /// <summary>
        /// 无线局域网和移动网络的位置。
        /// </summary>
        private bool locationService;

        public bool LocationService
        {
            get { return locationService; }
            set { locationService = value; }
        }
    }
}
