using System;
using System.IO;

namespace IXSALIA.util
{
    /// <summary>
    /// Settings of the installation come from the [Settings] section of Settings.ini beside the
    /// executable; settings the user changes in the app are kept in app.db.
    /// </summary>
    public class SettingUtils
    {
        public static string SETTINGS_FILE = "Settings.ini";
        public static string PROP_KEY_AUTH_CODE_MODE = "auth.code.mode";
        public static string PROP_KEY_FORCE_TCP = "force.tcp";
        public static string PROP_KEY_FORCE_REMOTE_INPUT = "force.remote.input";

        private static IniUtils ini = new IniUtils(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGS_FILE));

        public static string GetIniSetting(string key, string def)
        {
            return ini.IniReadValue("Settings", key, def);
        }

        /// <summary>
        /// A value that is not a number gives the default.
        /// </summary>
        public static int GetIniSetting(string key, int def)
        {
            int val;
            return Int32.TryParse(GetIniSetting(key, ""), out val) ? val : def;
        }

        public static Version AppVersion
        {
            get { return typeof(SettingUtils).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Never null: with nothing stored, a disabled proxy.
        /// </summary>
        public static ProxyConfig ProxyConfig
        {
            get
            {
                string json = App.AppDB.GetProperty(AppDB.PROP_KEY_PROXY_CONFIG);
                ProxyConfig config = null;
                if (!string.IsNullOrEmpty(json))
                {
                    config = StringUtils.jsonToObject<ProxyConfig>(json);
                }
                return config ?? new ProxyConfig();
            }
            set { App.AppDB.SetProperty(AppDB.PROP_KEY_PROXY_CONFIG, StringUtils.toJson(value)); }
        }

        /// <summary>
        /// Whether a mobile device is reached with its access code rather than by asking its owner.
        /// </summary>
        public static bool IsAuthCodeMode
        {
            get { return "1".Equals(App.AppDB.GetProperty(PROP_KEY_AUTH_CODE_MODE)); }
            set { App.AppDB.SetProperty(PROP_KEY_AUTH_CODE_MODE, value ? "1" : "0"); }
        }

        /// <summary>
        /// Remote sessions connect over TCP only.
        /// </summary>
        public static bool ForceTcp
        {
            get { return "1".Equals(App.AppDB.GetProperty(PROP_KEY_FORCE_TCP)); }
            set { App.AppDB.SetProperty(PROP_KEY_FORCE_TCP, value ? "1" : "0"); }
        }

        /// <summary>
        /// Keys and the mouse wheel on the remote screen are sent to the remote side from the start;
        /// on unless the user has turned it off.
        /// </summary>
        public static bool ForceRemoteInput
        {
            get { return !"0".Equals(App.AppDB.GetProperty(PROP_KEY_FORCE_REMOTE_INPUT)); }
            set { App.AppDB.SetProperty(PROP_KEY_FORCE_REMOTE_INPUT, value ? "1" : "0"); }
        }
    }
}
