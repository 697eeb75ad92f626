/*
 * Holds the client-side model of one remote device in the roster, and most setters raise
 * PropertyChanged so bound views refresh. Setting JID parses it into AppType and ID. The ID, Name
 * and Unread setters all feed resetTitle, which rebuilds Title. Expiry is computed once, when
 * ExpireDate is assigned, and is then re-gated by global and role checks on every IsExpired read;
 * those role checks depend on App.Roster. Key, Token and Authorize share one authorize field, and
 * whichever setter runs last decides its value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using IXSALIA.device;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// 用户设备
    /// </summary>
    public class Device : INotifyPropertyChanged
    {
        /// <summary>
        /// Operating-system codes are kept as strings; os starts at OS_UNKNOW, and the OS setter
        /// raises no change notification.
        /// </summary>
        public static string OS_UNKNOW = "0";
        public static string OS_WINDOWS = "1";
        public static string OS_WINDOWS_PHONE = "2";
        public static string OS_LINUX = "3";
        public static string OS_ANDROID = "4";
        public static string OS_OSX = "5";
        public static string OS_IOS = "6";
        public static string ASSET_DEVICE = "7";

        private string jid;
        private string id;
        private string name;
        /// <summary>
        /// 组id
        /// </summary>
        private string group;
        /// <summary>
        /// Only the exact string "online" makes IsOnline true, so this default and any other status
        /// text count as offline.
        /// </summary>
        private string status = "offline";
        private string ip;
        private string localIP;
        private string localMac;
        private string os = OS_UNKNOW;
        private string version;
        private string apptype;
        private bool justRecent;
        /// <summary>
        /// 备注
        /// </summary>
        private string remark;
        private string logintime;
        /// <summary>
        /// 设备蓝牙状态
        /// </summary>
        private bool bluetoothState;
        /// <summary>
        /// 服务到期时间,当时间大于数据库时间时不会立刻关闭设备的服务，只能等到客户点击重新连接按钮或者客户端软件重新登录时才会触发到期
        /// </summary>
        private string expireDate;
        private bool isExpired;
        private string f1;
        private string f2;
        private string f3;
        private int screenSize = 2;

        /// <summary>
        /// 设备JID (id@服务器/应用)
        /// </summary>
        public string JID
        {
            get { return jid; }
            // Example: "abc@host/xt_android" gives AppType "android" (the text after the first
            // '/', with every "xt_" removed) and ID "abc" (the text before the first '@'). A value
            // without '/' or '@' leaves AppType or ID untouched, and a null value throws on
            // Contains.
            set
            {
                jid = value;
                if (jid.Contains("/"))
                {
                    int pos = jid.IndexOf("/");
                    AppType = jid.Substring(pos + 1, jid.Length - pos - 1).Replace("xt_","");
                }
                if(jid.Contains("@"))
                {
                    ID = jid.Substring(0, jid.IndexOf("@"));
                }
            }
        }

        /// <summary>
        /// 设备企家号
        /// </summary>
        public string ID
        {
            get { return id; }
            set
            {
                // Assigning the same ID again returns before the title rebuild. A new ID rebuilds
                // Title with an unread count of 0, so no "(n)" suffix appears until Name or Unread
                // is set again.
                if (id != null && id.Equals(value)) return;
                id = value;
                resetTitle(0);
            }
        }

        public string Name
        {
            // Returns "" for null so resetTitle can test for emptiness and fall back to ID.
            get { return name ?? ""; }
            set
            {
                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                // The title is rebuilt with the current unread count.
                resetTitle(unread);
            }
        }

        public int ScreenSize
        {
            get { return screenSize; }
            set
            {
                screenSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ScreenSize"));
            }
        }

        public string Username { get; set; }

        /// <summary>
        /// 设备组
        /// </summary>
        public string Group
        {
            get { return group ?? ""; }
            set
            {
                group = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Group"));
            }
        }
        
        /// <summary>
        /// 设备状态
        /// </summary>
	    public string Status {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            }
        }

        public bool IsOnline
        {
            get { return "online".Equals(Status); }
        }

        /// <summary>
        /// 外网IP地址
        /// </summary>
        public string IP
        {
            get { return ip ?? ""; }
            set
            {
                // Null or empty values are ignored, so once set the address can be replaced but
                // never cleared; LocalIP and LocalMac behave the same way.
                if (String.IsNullOrEmpty((value))) return;
                ip = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IP"));
            }
        }
        public string LocalIP
        {
            get { return localIP ?? ""; }
            set
            {
                if (String.IsNullOrEmpty((value))) return;
                localIP = value;
                // Raises IPInfo rather than LocalIP because IPInfo is the combined string that
                // reflects this value; LocalMac does the same.
                OnPropertyChanged(new PropertyChangedEventArgs("IPInfo"));
            }
        }
        public string LocalMac
        {
            get { return localMac ?? ""; }
            set
            {
                if (String.IsNullOrEmpty((value))) return;
                localMac = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IPInfo"));
            }
        }
        public string IPInfo
        {
            get {
                string str = IP;
                string localIP = LocalIP;
                string localMac = LocalMac;
                if (!String.IsNullOrEmpty(localIP)) str += "," + localIP;
                if (!String.IsNullOrEmpty(localMac)) str += "," + localMac;
                return str;
            }

            set { 
              
            }
        }

        /// <summary>
        /// 用户侦听的端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 用户端服务侦听的端口
        /// </summary>
        public int ListenPort { get; set; }

        /// <summary>
        /// 设备操作系统类型
        /// </summary>
        public string OS
        {
            get { return os; }
            set
            {
                os = value;
            }
        }

        /// <summary>
        /// 终端为安卓系统
        /// </summary>
        public bool IsAndroid
        {
            // All the app-type checks compare the exact, case-sensitive text that JID parsing left
            // after removing "xt_".
            get { return !String.IsNullOrWhiteSpace(AppType) && "android".Equals(AppType); }
        }

        /// <summary>
        /// 终端为iOS系统
        /// </summary>
        public bool IsiOS
        {
            get { return !String.IsNullOrWhiteSpace(AppType) && "ios".Equals(AppType); }
        }

        /// <summary>
        /// 终端为移动端
        /// </summary>
        public bool IsMobile
        {
            get { return IsAndroid || IsiOS; }
        }

        /// <summary>
        /// 终端是否为AMT组件
        /// </summary>
        public bool IsAMT
        {
            get { return !String.IsNullOrWhiteSpace(AppType) && "amt".Equals(AppType); }
        }

        /// <summary>
        /// 终端是否为Linux组件
        /// </summary>
        public bool IsLinux
        {
            get { return !String.IsNullOrWhiteSpace(AppType) && "linux".Equals(AppType); }
        }
        public bool IsLinuxQS
        {
            get { return !String.IsNullOrWhiteSpace(AppType) && "linuxqs".Equals(AppType); }
        }

        /// <summary>
        /// 终端为PC系统
        /// </summary>
        public bool IsWindows
        {
            // Four short app-type codes count as Windows; any other value, including null, does
            // not.
            get { return !String.IsNullOrWhiteSpace(AppType) && ("e".Equals(AppType) || "p".Equals(AppType) || "m".Equals(AppType) || "mm".Equals(AppType)); }
        }

        /// <summary>
        /// 应用类型，
        ///   如果为android、ios则是移动版。
        ///   如果为linux则是linux组件
        ///   如果为amt则是amt组件
        /// </summary>
        public string AppType
        {
            get { return apptype; }
            set
            {
                apptype = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AppType"));
            }
        }

        /// <summary>
        /// 终端版本
        /// </summary>
        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Version"));
            }
        }

        /// <summary>
        /// 状态变更标记，添加后自动删除
        /// </summary>
        public bool JustRecent
        {
            get { return justRecent; }
            set
            {
                // Notifies only on an actual change, so assigning the same flag repeatedly raises
                // nothing.
                if (justRecent != value)
                {
                    justRecent = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("JustRecent"));
                }
            }
        }

        /// <summary>
        /// Extra key/value data maintained through updateProperty; this is a plain field, and
        /// changes to it raise no notification.
        /// </summary>
        public Dictionary<string, string> Properties = new Dictionary<string,string>();

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get {
                // When not standalone, the device whose ID equals XTGlobals.DEMO_ID always shows a
                // fixed text instead of any stored remark.
                if (!XTGlobals.Standalone && XTGlobals.DEMO_ID.Equals(ID)) return "欢迎您预约演示!\r\n上班时间：\r\n周一至周五的09:00 - 18:00\r\n服务热线：\r\n400-555-0100\r\n可来电咨询或留言，我们会尽快与您联系。";
                // Loaded lazily once: the field becomes "" and, for non-VIP users only, is filled
                // from the user database key "remark." + ID. After that the cached value is
                // returned even if ID changes, and the setter only updates this field and
                // notifies.
                if (remark == null)
                {
                    remark = "";
                    if (!App.User.VIP) remark = App.UserDB.GetProperty("remark." + ID, "");
                }
                return remark;
            }
            set
            {
                remark = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Remark"));
            }
        }

        /// <summary>
        /// 登录时间
        /// </summary>
        public string Logintime
        {
            get { return logintime; }
            set
            {
                logintime = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Logintime"));
            }
        }

        /// <summary>
        /// 设备蓝牙状态，基于协议级的设备状态
        ///    true为关闭、false为启用。
        /// </summary>
        public bool BluetoothState
        {
            get { return bluetoothState; }
            set
            {
                bluetoothState = value;
                OnPropertyChanged(new PropertyChangedEventArgs("BluetoothState"));
            }
        }

        /// <summary>
        /// 到期时间
        /// </summary>
        public string ExpireDate
        {
            get {return expireDate;}
            set { 
                expireDate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ExpireDate"));
                // Expiry is evaluated only here, at assignment time. With the global expiry
                // feature off, or for an agent, it is false; otherwise a parsed date earlier than
                // now marks the device expired. Convert.ToDateTime parses with the current culture
                // and throws on text it cannot read.
                bool isOver = false;
                if (!XTGlobals.IsServiceExpire || IsAgent) isOver = false;
                else if (ExpireDate == null) isOver = false;
                else
                {
                    DateTime date = Convert.ToDateTime(ExpireDate);
                    isOver = DateTime.Now.CompareTo(date) > 0;
                }
                IsExpired = isOver;
            }
        }
        /// <summary>
        /// 到期判断
        /// </summary>
        public bool IsExpired
        {
            get {
                // The stored flag is reported only while the expiry feature is on, the device is a
                // client, and a date is set. These checks run on every read, so a roster or group
                // change can hide or reveal the flag without reassigning ExpireDate.
                if (!XTGlobals.IsServiceExpire || IsAgent || !IsClient) return false;
                if (ExpireDate == null) return false;
                return isExpired; 
            }
            set
            {
                isExpired = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsExpired"));
            }
        }
        /// <summary>
        /// 自定义501
        /// </summary>
        public string F1
        {
            get { return f1 ?? ""; }
            set
            {
                f1 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("F1"));
            }
        }

        /// <summary>
        /// 自定义502
        /// </summary>
        public string F2
        {
            get { return f2 ?? ""; }
            set
            {
                f2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("F2"));
            }
        }

        /// <summary>
        /// 自定义503
        /// </summary>
        public string F3
        {
            get { return f3 ?? ""; }
            set
            {
                f3 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("F3"));
            }
        }

        /// <summary>
        /// 未读条数
        /// </summary>
        public int Unread
        {
            get { return unread; }
            set
            {
                unread = value;
                // Notifies Unread, then rebuilds Title with the new count, which raises Title as
                // well.
                OnPropertyChanged(new PropertyChangedEventArgs("Unread"));
                resetTitle(unread);
            }
        }
        /// <summary>
        /// Builds the display title from Name, or from ID when Name is empty, plus "(n)" for a
        /// positive count. Name "Office" with 3 gives "Office(3)", and with 0 gives "Office"; an
        /// unnamed device with ID "abc" and 2 gives "abc(2)". The count to show is passed in rather
        /// than read from the field.
        /// </summary>
        private void resetTitle(int unread)
        {
            StringBuilder builder = new StringBuilder();
            if (!String.IsNullOrEmpty(Name))
            {
                builder.Append(Name);
            }
            else
            {
                builder.Append(ID);
            }
            if (unread > 0)
            {
                builder.Append("(").Append(unread).Append(")");
            }
            Title = builder.ToString();
        }
        private int unread;
        private string title;
        public string Title
        {
            // Returns "" until resetTitle has run at least once.
            get { return title ?? ""; }
            set
            {
                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Title"));
            }
        }

        /// <summary>
        /// 系统信息
        /// </summary>
        private SystemInfo sysinfo;
        public SystemInfo Sysinfo
        {
            get { return sysinfo; }
            set
            {
                sysinfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Sysinfo"));
            }
        }

        private IXSALIA.mobile.DeviceData.DeviceInfo deviceinfo;
        public IXSALIA.mobile.DeviceData.DeviceInfo Deviceinfo
        {
            get { return deviceinfo; }
            set
            {
                deviceinfo = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Deviceinfo"));
            }
        }

        /// <summary>
        /// 进程列表
        /// </summary>
        public ICollection<IXSALIA.device.Process> ProcessList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.device.Process>();

        /// <summary>
        /// 已安装软件列表
        /// </summary>
        public ICollection<IXSALIA.device.Software> SoftwareList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.device.Software>();

        /// <summary>
        /// 服务
        /// </summary>
        public ICollection<IXSALIA.device.Service> ServiceList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.device.Service>();

        /// <summary>
        /// 事件列表
        /// </summary>
        public ICollection<IXSALIA.device.EventItem> EventList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.device.EventItem>();

        /// <summary>
        /// 进程列表
        /// </summary>
        public ICollection<IXSALIA.mobile.DeviceData.mbProcess> mbProcessList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.mobile.DeviceData.mbProcess>();

        /// <summary>
        /// 已安装软件列表
        /// </summary>
        public ICollection<IXSALIA.mobile.DeviceData.InstallSoft> mbSoftwareList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.mobile.DeviceData.InstallSoft>();

         ///<summary>
         ///日志记录列表
         ///</summary>
        public ICollection<IXSALIA.mobile.DeviceData.MbLogInfo> mbLogList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.mobile.DeviceData.MbLogInfo>();

         ///<summary>
         ///服务
         ///</summary>
        public ICollection<IXSALIA.mobile.DeviceData.MbServiceInfo> mbServiceList = new System.Collections.ObjectModel.ObservableCollection<IXSALIA.mobile.DeviceData.MbServiceInfo>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Skips raising when nothing is subscribed; the method is public, so code outside the
            // class can raise a notification by name.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// 相等判断只有通过id
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Two devices are equal only if they have the same runtime type and the same ID; all
            // other fields are ignored. Because Equals and GetHashCode both read ID, a device
            // whose ID changes while it is in a hash-based collection can no longer be found
            // there.
            if (obj == null) return false;
            if (!obj.GetType().Equals(this.GetType())) return false;
            Device device = (Device)obj;
            return this.ID.Equals(device.ID);
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public override string ToString()
        {
            // Gives the bare ID, which is null until ID or JID is assigned.
            return ID;
        }

        public bool IsAgent
        {
            get
            {
                // Checks the roster's agent collection on every read; the result is not cached.
                return App.Roster.Agents.Contains(this);
            }
        }

        public bool IsClient
        {
            get
            {
                // Uses the raw group field: null and "" both mean no group, so the device is not a
                // client.
                return !IsAgent && !string.IsNullOrEmpty(group);
            }
        }

        public string Password { get; set; }

        /// <summary>
        /// 认证KEY
        /// </summary>
        public string Key {
            get { return key; }
            set
            {
                // A null or empty key is stored as "". Anything else is stored only as its
                // StringUtils.hash result, and authorize takes that same hashed value, so the
                // plain key is not kept.
                if (String.IsNullOrEmpty(value)) key = "";
                else key = StringUtils.hash(value);
                authorize = key;
            }
        }
        public string Token
        {
            get { return token; }
            set { 
                // The token is stored as given and becomes the current authorize value, replacing
                // whatever a previous Key assignment set.
                token = value;
                authorize = token;
            }
        }
        private string key;
        private string token;
        private string authorize;
        public string Authorize
        {
            get { return authorize; }
            set
            {
                // Only null or empty values act here. They clear Token and then Key, so authorize
                // ends as "": Token sets it to the given value, then Key sets it to "". Non-empty
                // values are ignored.
                if (String.IsNullOrEmpty(value))
                {
                    Token = value;
                    Key = value;
                }
            }
        }

        public void updateProperty(string key, string value){
            // An existing key is overwritten only when its value differs, even with null or empty.
            // A missing key is added only for a non-empty value. Example: adding ("a", "") does
            // nothing, while updating an existing "a" to "" stores "".
            if (this.Properties.ContainsKey(key)){
                if (String.Equals(this.Properties[key], value)) return;
                this.Properties[key] = value; 
            }
            else {
                if (String.IsNullOrEmpty(value)) return;
                this.Properties.Add(key, value);
            }

        }

    }
}
