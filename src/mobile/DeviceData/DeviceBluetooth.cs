/*
 * Holds the Bluetooth on/off state and the visibility time. Both properties are marked DataMember
 * and wrap private fields with no validation.
 */
using System.Runtime.Serialization;

namespace IXSALIA.mobile.DeviceData
{
    public class DeviceBluetooth
    {
        /// <summary>
        /// 开关蓝牙
        /// </summary>
        private bool state;

        [DataMember]
        public bool State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// 可发现蓝牙时间
        /// </summary>
        private int visibilityTime;

        [DataMember]
        public int VisibilityTime
        {
            get { return visibilityTime; }
            set { visibilityTime = value; }
        }
    }
}
