/*
 * Holds process-wide settings as static members, drawn from three sources. Values from the ini
 * file are read lazily and cached, using a sentinel that means not yet read. Corporate properties
 * come from the CorpProperties dictionary and are parsed again on every access. Per-user values
 * live in App.UserDB and are cached until ClearUserCaches resets them. The single Instance carries
 * only the PropertyChanged event; the path helpers build folders under the user's Documents and
 * create them on demand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using IXSALIA.model;


namespace IXSALIA.util{
	class XTGlobals : INotifyPropertyChanged
	{
		// 单机版
		private static int standalone = -1;
		/// <summary>
		/// The value -1 means the setting has not been read yet. After the first read, only an ini
		/// value of 1 gives true; any other number gives false.
		/// </summary>
		public static bool Standalone
		{
			get
			{
				if(standalone==-1){
					standalone = SettingUtils.GetIniSetting("Standalone", 0);
				}
				return standalone==1;
			}
		}
		
		// OEM版本
		private static int oem=-1;
		/// <summary>
		/// Uses the same read-once caching as Standalone, with the oem key.
		/// </summary>
		public static bool IsOEM
		{
			get
			{
				if(oem==-1){
					oem = SettingUtils.GetIniSetting("oem", 0);
				}
				return oem==1;
			}
		}
		
		private static string standaloneKey;
		/// <summary>
		/// The null check is the only unread marker. A blank ini value is stored as it is and
		/// skipped by xtDecode, and because it is then non-null it is never read again.
		/// </summary>
		public static string StandaloneKey
		{
			get{
				if(standaloneKey==null){
					standaloneKey = SettingUtils.GetIniSetting("Key", "");
					if( !string.IsNullOrWhiteSpace(standaloneKey) ){
						standaloneKey = AgentService.Instance.xtDecode(standaloneKey,"");
					}
				}
				return standaloneKey;
			}
		}
		
		private static string host = null;
		/// <summary>
		/// The cache treats null or empty as unread, so an empty result is looked up again on the
		/// next access.
		/// </summary>
		public static string Host{
			get{
				if( string.IsNullOrEmpty(host) ){
					host = SettingUtils.GetIniSetting("Host", "im.remotedesk.example");
				}
				return host;
			}
		}
		private static string hostVIP = null;
		public static string HostVIP{
			get{
				if( string.IsNullOrEmpty(hostVIP) ){
					hostVIP = SettingUtils.GetIniSetting("Host.vip", "im.vip.remotedesk.example");
				}
				return hostVIP;
			}
		}
		private static int port = 0;
		/// <summary>
		/// Zero doubles as the unread marker, so an ini value of 0 causes a new read on every
		/// access.
		/// </summary>
		public static int Port
		{
			get{
				if(port==0){
					port = SettingUtils.GetIniSetting("Port", 443);
				}
				return port;
			}
		}
		private static int portVIP = 0;
		public static int PortVIP
		{
			get{
				if(portVIP==0){
					portVIP = SettingUtils.GetIniSetting("Port.vip", 443);
				}
				return portVIP;
			}
		}

        private static string apiURL = null;
        public static string ApiURL
        {
            get
            {
                if (string.IsNullOrEmpty(apiURL))
                {
                    apiURL = SettingUtils.GetIniSetting("ApiURL", "app.remotedesk.example");
                    
                    if (apiURL.StartsWith("http://")) 
                    {
                        apiURL = apiURL.Replace("http://", "");
                    }
                    if (apiURL.EndsWith("/"))
                    {
                        apiURL = apiURL.TrimEnd('/');
                    }
                }
                return apiURL; 
            }
        }
        private static int apiPort = 0;
        public static int ApiPort
        {
            get
            {
                if (apiPort == 0)
                {
                    apiPort = SettingUtils.GetIniSetting("ApiPort", 80);
                }
                return apiPort;
            }
        }

        private static string apptitle = null;
        public static string AppTitle
        {
            get
            {
                if (string.IsNullOrEmpty(apptitle))
                {
                    apptitle = SettingUtils.GetIniSetting("AppTitle", "XT800服务端");
                }
                return apptitle;
            }
        }

        private static string appname = null;
        public static string AppName
        {
            get
            {
                if (string.IsNullOrEmpty(appname))
                {
                    appname = SettingUtils.GetIniSetting("AppName", "IXSALIA");
                }
                return appname;
            }
        }

        private static String copyright = null;
        public static String Copyright
        {
            get
            {
                if (string.IsNullOrEmpty(copyright))
                {
                    copyright = SettingUtils.GetIniSetting("Copyright", "示例信息技术有限公司");
                }
                return copyright;
            }
        }

        private static String website = null;
        public static String WebSite
        {
            get
            {
                if (string.IsNullOrEmpty(website))
                {
                    website = SettingUtils.GetIniSetting("Website", "www.remotedesk.example");
                }
                return website;
            }
        }
		
		/// <summary>
		/// These are public static fields, not constants, so they can be reassigned at run time.
		/// </summary>
		public static String XMPP_DOMAIN = "xmpp.example";
		public static String XMPP_RESOURCE = "xt_e";
		public static String APP_TYPE = "e";
		public static String DEMO_ID = "10000";
		
		private static BitmapFrame icon;
        /// <summary>
        /// The icon is loaded once from logo.ico in the application's site of origin and reused
        /// after that.
        /// </summary>
        public static BitmapFrame Icon
        {
            get
            {
                if (icon == null)
                {
                    icon = BitmapFrame.Create(new Uri("pack://siteoforigin:,,,/logo.ico", UriKind.RelativeOrAbsolute));
                }
                return icon;
            }
        }
		
		private static String appVersion;
		public static String APP_VERSION
		{
			get{
				if(string.IsNullOrEmpty(appVersion)){
					appVersion = SettingUtils.AppVersion.ToString();
				}
				return appVersion;
			}
		}
		
		private static XTGlobals INSTANCE;
		/// <summary>
		/// The instance is created on first access. The static settings do not depend on it.
		/// </summary>
		public static XTGlobals Instance
		{
			get{
				if(INSTANCE==null){
					INSTANCE = new XTGlobals();
				}
				return INSTANCE;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        
        public static String KBSLink{
        	get;set;
        }
        public static String KBSMessage{
        	get;set;
        }
        
        /// <summary>
        /// The getters below read this dictionary on each access, so assigning a new dictionary
        /// takes effect immediately. Some of them return a default when it is null.
        /// </summary>
        public static Dictionary<string, string> CorpProperties{
        	get;set;
        }
        /// <summary>
        /// TryGetValue sets val to null on a miss, so def is assigned again afterwards.
        /// </summary>
        public static String GetCorpProperty(string key, string def = null)
        {
        	String val = def;
        	if (!CorpProperties.TryGetValue(key, out val))
        		val = def;
        	return val;
        }
        /// <summary>
        /// The groups value is split on | into entries, and each entry is split on comma. Only
        /// entries with exactly two parts become a Group with ID and Name, so 1,Sales|2,Support|bad
        /// produces two groups.
        /// </summary>
        public static List<Group> Groups
        {
        	get{
        		List<Group> list = new List<Group>();
        		String val = null;
        		if(CorpProperties!=null)
        			CorpProperties.TryGetValue("groups", out val);
        		
        		foreach(String g in StringUtils.String2List(val, '|')){
        			List<String> gi = StringUtils.String2List(g, ',');
        			if(gi.Count==2)
        			{
        				list.Add(new Group{ ID=gi[0], Name=gi[1]});
        			}
        		}
        		return list;
        	}
        }


        /// <summary>
        /// 工单问题类别
        /// </summary>
        public static device.EventLogTypeTree EventLogTypeList
        {
            // The fallback is a root node with one unclassified child. When the stored JSON
            // parses, the whole tree is replaced by the parsed one. When parsing throws, the
            // fallback is returned.
            get
            {
                String val = null;
                if (CorpProperties != null)
                    CorpProperties.TryGetValue("eventlog.typeList", out val);

                device.EventLogTypeTree tree = new device.EventLogTypeTree();
                tree.IsRoot = true;
                tree.Title = "问题类别";
                tree.Items.Add( new device.EventLogTypeTree() { Title = "未分类"} );
                if (!String.IsNullOrEmpty(val))
                {
                    try
                    {
                        tree = StringUtils.jsonToObject<device.EventLogTypeTree>(val);
                    }
                    catch (Exception) { }
                }
                
                return tree;
            }
            // The tree is serialized into CorpProperties first, then the same string is sent in a
            // SET CorpPropIQ. Because of this order, the local copy and the sent value always
            // match.
            set{
            	StringBuilder buf = new StringBuilder();
            	eventType2Json(value, buf);
            	CorpProperties["eventlog.typeList"] = buf.ToString();
            	
            	xmpp.ext.CorpPropIQ setCorpProp = new xmpp.ext.CorpPropIQ();
                setCorpProp.setType(xmpp.IQ.Type.SET);
                setCorpProp.EventLogTypeList = CorpProperties["eventlog.typeList"];
                AgentService.sendPacket(setCorpProp); 
            }
        }
        
        /// <summary>
        /// Recursive writer. A root with Title A and one leaf B becomes
        /// {"IsRoot":true,"Title":"A","Items":[{"Title":"B","Items":null}]}. Titles are escaped
        /// with JavaScriptStringEncode, and IsRoot is written only when it is true.
        /// </summary>
        private static void eventType2Json(device.EventLogTypeTree node, StringBuilder buf)
        {
        	string separator="";
        	buf.Append("{");
        	if(node.IsRoot)
        		buf.Append("\"IsRoot\":true,");
        	buf.Append("\"Title\":\"").Append(HttpUtility.JavaScriptStringEncode(node.Title))
        	.Append("\",");
        	if(node.Items.Count>0){
        		buf.Append("\"Items\":[");
        		foreach(device.EventLogTypeTree sub in node.Items){
        			buf.Append(separator);
        			eventType2Json(sub, buf);
        			separator = ",";
        		}
        		buf.Append("]");
        	}else{
        		buf.Append("\"Items\":null");
        	}
        	buf.Append("}");
        }

        /// <summary>
        /// 工单自动弹窗
        /// </summary>
        public static Boolean EventLogAutoPop
        {
            // A missing or empty value gives false. Otherwise Boolean.Parse accepts true or false
            // in any letter case and throws on anything else. The other boolean flags below follow
            // the same pattern.
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("eventlog.autopop", out val);
                return !String.IsNullOrEmpty(val) && Boolean.Parse(val);
            }
        }
        /// <summary>
        /// 客户自定义用户属性
        /// </summary>
        public static Boolean IsCustomField
        {
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("user.custom.field", out val);
                return !String.IsNullOrEmpty(val) && Boolean.Parse(val);
            }
        }
        /// <summary>
        /// 远程协助服务到期
        /// </summary>
        public static Boolean IsServiceExpire
        {
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("service.expire", out val);
                return !String.IsNullOrEmpty(val) && Boolean.Parse(val);
            }
        }
        /// <summary>
        /// 屏幕记录
        /// </summary>
        public static Boolean IsRecordScreen
        {
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("record.screen", out val);
                return !String.IsNullOrEmpty(val) && Boolean.Parse(val);
            }
        }
        /// <summary>
        /// 自动同步文件
        /// </summary>
        public static Boolean IsRecordFile
        {
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("record.file", out val);
                return !String.IsNullOrEmpty(val) && Boolean.Parse(val);
            }
        }
        /// <summary>
        /// OEM客户定制
        /// </summary>
        public static Boolean IsCustomerVersion
        {
            // Only the exact lowercase value c counts as a customer version.
            get
            {
                if (CorpProperties == null)
                    return false;

                String val = null;
                CorpProperties.TryGetValue("version", out val);
                return !String.IsNullOrEmpty(val) && "c".Equals(val);
            }
        }
        /// <summary>
        /// FTP服务信息
        /// </summary>
        public static String FtpInfo
        {
            // Returns {} when neither recording flag is set. Otherwise it builds a flat JSON
            // object: host and port are inserted as stored, and username and password are escaped.
            // The local sync folder is also included, with its backslashes doubled, and building
            // that path creates the Sync folder if it is missing.
            get
            {
                String val = null;
                StringBuilder buf = new StringBuilder();
                buf.Append("{");
                if (IsRecordScreen || IsRecordFile)
                {
                    CorpProperties.TryGetValue("ftp.host", out val);
                    buf.Append("\"ftp.host\":").Append("\"").Append(val).Append("\"");
                    CorpProperties.TryGetValue("ftp.port", out val);
                    buf.Append(",\"ftp.port\":").Append("\"").Append(val).Append("\"");
                    CorpProperties.TryGetValue("ftp.username", out val);
                    buf.Append(",\"ftp.username\":").Append("\"").Append(HttpUtility.JavaScriptStringEncode(val)).Append("\"");
                    CorpProperties.TryGetValue("ftp.password", out val);
                    buf.Append(",\"ftp.password\":").Append("\"").Append(HttpUtility.JavaScriptStringEncode(val)).Append("\"");
                    buf.Append(",\"ftp.local\":\"")
                        .Append(XTGlobals.getAppDataPath("Sync").Replace("\\","\\\\")).Append("\"");
                }
                buf.Append("}");
                return buf.ToString();
            }
        }

        public static Boolean HasExtLink
        {
            get
            {
                // True only when the user.ext.url property is present and non-empty.
                return !string.IsNullOrEmpty(ExtLink);
            }
        }
        private static String ExtLink
        {
            get
            {
                String val = null;
                CorpProperties.TryGetValue("user.ext.url", out val);
                return val;
            }
        }


        public static String GetExtLink(Device device)
        {
            String url = "";
            if (!string.IsNullOrEmpty(ExtLink))
            {
                url = new string(ExtLink.ToCharArray());
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "http://"+url;
                }
                url = url.Replace("{uid}", device.ID);

                if (XTGlobals.IsCustomField)
                {
                    url = url.Replace("{1}", device.F1);
                    url = url.Replace("{2}", device.F2);
                    url = url.Replace("{3}", device.F3);
                }
            }
            return url;
        }

        /// <summary>
        /// OSS存储
        /// </summary>
        public static string OSSUri
        {
            // Each OSS getter returns null when its key is absent from CorpProperties.
            get
            {
                String val = null;
                CorpProperties.TryGetValue("oss.uri", out val);
                return val;
            }
        }
        public static string OSSID
        {
            get
            {
                String val = null;
                CorpProperties.TryGetValue("oss.id", out val);
                return val;
            }
        }
        public static string OSSKey
        {
            get
            {
                String val = null;
                CorpProperties.TryGetValue("oss.key", out val);
                return val;
            }
        }
        public static string OSSBucket
        {
            get
            {
                String val = null;
                CorpProperties.TryGetValue("oss.bucket", out val);
                return val;
            }
        }

        #region  路径
        /// <summary>
        /// Returns Documents\&lt;AppName&gt; Files\[sub\], always ending in a backslash, and
        /// creates the folder when it is missing. For example, sub "Sync" gives ...\IXSALIA
        /// Files\Sync\.
        /// </summary>
        public static string getAppDataPath(String sub = null)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            buf.Append("\\" + XTGlobals.AppName.Trim() + " Files\\");
            if (!string.IsNullOrEmpty(sub))
            {
                buf.Append(sub);
                buf.Append("\\");
            }

            string path = buf.ToString();
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
            return path;
        }
        
        /// <summary>
        /// Puts the current user's ID, and the sub folder if given, in front of the path passed to
        /// getAppDataPath. Per-user data therefore nests as AppName Files\ID\sub\, and
        /// CreateDirectory builds every missing level.
        /// </summary>
        public static string getUserDataPath(String sub = null)
        {
        	StringBuilder buf = new StringBuilder();
        	buf.Append(App.User.ID);
        	if(!string.IsNullOrEmpty(sub)){
        		buf.Append("\\");
        		buf.Append(sub);
        	}
            return getAppDataPath(buf.ToString());
        }
        #endregion
		
        /// <summary>
        /// A new Permission is built on each access: the parameterless constructor when the
        /// property is missing or empty, and the string constructor otherwise.
        /// </summary>
        public static Permission Permission
        {
            get
            {
                String val = null;                
                CorpProperties.TryGetValue("permission", out val);
                
                Permission permission;
                if (string.IsNullOrEmpty(val))
                {
                    permission = new Permission();
                }
                else
                {
                    permission = new Permission(val);
                }

                return permission;
            }
        }

        public static Int32 ContactSize{
        	get;set;
        }
        
        public static String CData{
        	get;set;
        }
        
        private static String PROP_KEY_SETTINGS_SOUND_TIPS = "settings.sound.tips";
        private static int autoBusy = -1;
        /// <summary>
        /// The value -1 marks it as not loaded. The first read parses the stored value, defaulting
        /// to 0, and Int32.Parse throws if the stored text is not an integer. The setter updates
        /// the cache and the database together, so later reads need no database access.
        /// </summary>
        public static int AUTO_BUSY{
            get
            {
                if(autoBusy==-1){
                    autoBusy = Int32.Parse(App.UserDB.GetProperty(UserDB.PROP_KEY_AUTO_BUSY, "0"));
                }
                return autoBusy;
            }
            set{
                autoBusy = value;
                App.UserDB.SetProperty(UserDB.PROP_KEY_AUTO_BUSY, value.ToString());
            }
        }
    	private static int soundTips = -1;
        /// <summary>
        /// Same scheme as AUTO_BUSY, but the default is 1, so sound tips count as on until a value
        /// is stored.
        /// </summary>
        public static int SoundTips{
            get
            {
            	if(soundTips==-1){
                	soundTips = Int32.Parse(App.UserDB.GetProperty(PROP_KEY_SETTINGS_SOUND_TIPS, "1"));
            	}
                return soundTips;
            }
            set{
            	soundTips = value;
            	App.UserDB.SetProperty(PROP_KEY_SETTINGS_SOUND_TIPS, value+"");
            }
        }
        /// <summary>
        /// Forgets the cached AUTO_BUSY and SoundTips, so they are read again from a new user database.
        /// </summary>
        public static void ClearUserCaches()
        {
            autoBusy = -1;
            soundTips = -1;
        }
        
        private static string monitorVersion;
        /// <summary>
        /// The raw ini string is cached, and only the exact value 1 makes this a monitor version.
        /// </summary>
        public static Boolean IsMonitorVersion
        {
        	get{
        		if(monitorVersion==null){
        			monitorVersion = SettingUtils.GetIniSetting("IsMonitorVersion", "0");
        		}
        		return "1".Equals(monitorVersion);
        	}
        }
	}
}
