/*
 * Holds flash storage figures: total size, used and free. It derives a usage percentage and a
 * formatted size string from them.
 */
using IXSALIA.util;

namespace IXSALIA.mobile.DeviceData
{
    public class DeviceMemory
    {
         /// <summary>
         /// 闪存容量
         /// </summary>
        private long size;

        public long Size
        {
            get { return size; }
            set { size = value; }
        }


        /// <summary>
        /// 已使用
        /// </summary>
        private long used;

        public long Used
        {
            get { return used; }
            set { used = value; }
        }

        /// <summary>
        /// 可用空间
        /// </summary>
        private long free;

        public long Free
        {
            get { return free; }
            set { free = value; }
        }

        /// <summary>
        /// Computes usage from Size and Free and ignores Used. For example, Size 1000 and Free 250
        /// give 75. With Size 0, the double division yields NaN or an infinity instead of throwing.
        /// </summary>
        public double Percentage
        {
            get { return ((double)(size - free) / size) * 100; }
        }
        /// <summary>
        /// Formatting of the size is left entirely to StringUtils.formatSize.
        /// </summary>
        public string StringSize { get { return StringUtils.formatSize(size); } }
    }
}
