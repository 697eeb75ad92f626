/*
 * Holds display settings: auto brightness, auto rotation, sleep time and font size. Each is a
 * private field behind a property marked DataMember.
 */
using System.Runtime.Serialization;

namespace IXSALIA.mobile.DeviceData
{
    public class DeviceDisplay
    {
        /// <summary>
        /// 自动亮度
        /// </summary>
        private bool autobright;

        [DataMember]
        public bool Autobright
        {
            get { return autobright; }
            set { autobright = value; }
        }

         /// <summary>
        /// 自动旋转屏幕
         /// </summary>
        private bool autoRotate;

        [DataMember]
        public bool AutoRotate
        {
            get { return autoRotate; }
            set { autoRotate = value; }
        }

        /// <summary>
        /// 睡眠时间
        /// </summary>
        private int sleepTime;

        /// <summary>
        /// A plain int. The setter places no range limit on it.
        /// </summary>
        [DataMember]
        public int SleepTime
        {
            get { return sleepTime; }
            set { sleepTime = value; }
        }

        /// <summary>
        /// 字体大小
        /// </summary>
        private string fontSize;

        /// <summary>
        /// The font size is text, not a number, so no numeric conversion happens here.
        /// </summary>
        [DataMember]
        public string FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
    }
}
