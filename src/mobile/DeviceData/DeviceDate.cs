/*
 * Holds date settings for the phone: whether date and time zone are automatic, whether the 24-hour
 * format is used, and a display format string. Each is a private field exposed through an
 * unchecked get/set pair.
 */
namespace IXSALIA.mobile.DeviceData
{
    public class DeviceDate
    {
        /// <summary>
        /// 自动日期和时区
        /// </summary>
        private bool autoDate;

        public bool AutoDate
        {
            get { return autoDate; }
            set { autoDate = value; }
        }


        /// <summary>
        /// 使用24小时格式
        /// </summary>
        private bool use24hFormat;

        public bool Use24hFormat
        {
            get { return use24hFormat; }
            set { use24hFormat = value; }
        }

        /// <summary>
        /// 时间显示格式
        /// </summary>
        private string format;

        public string Format
        {
            get { return format; }
            set { format = value; }
        }
    }
}
