/*
 * Holds basic device properties, each marked DataMember. The screen size arrives as one text value
 * and is split into numeric width and height. The CPU frequency integer is turned into a display
 * string in GHz.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
namespace IXSALIA.mobile.DeviceData
{
    public class BaseInfo
    {
        /// <summary>
        /// 手机号码
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// 时区
        /// </summary>
        [DataMember]
        public string TimeZone { get; set; }

        /// <summary>
        /// 网络信息
        /// </summary>
        [DataMember]
        public string Network { get; set; }

        /// <summary>
        /// 耳机连接状态
        /// </summary>
        [DataMember]
        public bool HeadphonesStatus { get; set; }

        /// <summary>
        /// 用户区域
        /// </summary>
        [DataMember]
        public string UserLocale { get; set; }
       
        /// <summary>
        /// Root状态
        /// </summary>
         [DataMember]
        public bool IsRoot { get; set; }

         /// <summary>
         /// 设备型号
         /// </summary>
         [DataMember]
         public string ModelNumber { get; set; }

         /// <summary>
         /// 系统版本
         /// </summary>
         [DataMember]
         public string OSVersion { get; set; }

        /// <summary>
        /// IMEI
        /// </summary>
         [DataMember]
         public string IMEI { get; set; }

         /// <summary>
         /// 内部版本
         /// </summary>
         [DataMember]
         public string BuildNumber { get; set; }

         /// <summary>
         /// 序列号
         /// </summary>
         [DataMember]
         public string SerialNumber { get; set; }
         /// <summary>
         /// Keeps the raw text last assigned through ScreenSize. Only the setter writes it, and the
         /// getter never reads it.
         /// </summary>
         [DataMember]
         private string screenSize;

         /// <summary>
         /// Filled in by the ScreenSize setter. Both stay 0 until a value containing x or X is
         /// assigned.
         /// </summary>
         public double ScreenWidth = 0;
         public double ScreenHeight = 0;

         public string ScreenSize
         {
             get
             {
                 return ScreenWidth.ToString() + "x" + ScreenHeight.ToString();
             }
             set
             {
                 this.screenSize = value;
                 if (!string.IsNullOrEmpty(screenSize))
                 {
                     string[] size = new string[2];
                     if (screenSize.Contains("x"))
                     {
                         size = screenSize.Split('x');
                         ScreenWidth = Convert.ToDouble(size[0]);
                         ScreenHeight = Convert.ToDouble(size[1]);
                     }
                     else if (screenSize.Contains("X"))
                     {
                         size = screenSize.Split('X');
                         ScreenWidth = Convert.ToDouble(size[0]);
                         ScreenHeight = Convert.ToDouble(size[1]);
                     }
                 }
             }
         }

         /// <summary>
         /// 语言
         /// </summary>
         [DataMember]
         public String Language { get; set; }

         /// <summary>
         /// 账户
         /// </summary>
         [DataMember]
         public string Account { get; set; }

         /// <summary>
         /// 铃声音量
         /// </summary>
         [DataMember]
         public int RingVolume { get; set; }

         /// <summary>
         /// CPU使用率
         /// </summary>
         [DataMember]
         public double CpuUsed { get; set; }

         /// <summary>
         /// CPU频率
         /// </summary>
         [DataMember]
         public int Cpufrequency { get; set; }
         /// <summary>
         /// Divides the integer by 1000 twice and formats it with one decimal. For example, 1500000
         /// becomes 1.5, shown as "1.5GHz". N1 also adds group separators according to the culture.
         /// </summary>
         public string StringCpufrequency { get { return string.Format("{0:N1}GHz", Cpufrequency * 1.00f / 1000f / 1000f); } }
    }
}
