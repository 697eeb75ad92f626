/*
 * Starts the WPF desktop client and holds its process-wide state. Startup handles a "kill"
 * command, applies the UI culture, creates the tray icon, loads and configures the native agent if
 * it can, and then starts the update check. Static properties expose shared objects and flags to
 * the rest of the program: the databases, roster, queue, current user, remote counter, device
 * scanner, log window and fullscreen flag. OnExit tears these down in a fixed order, ending by
 * freeing the agent library.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using AutoUpdaterDotNET;
using IXSALIA.extend;
using IXSALIA.util;
using IXSALIA.raldezo;

namespace IXSALIA
{
    /// <summary>
    /// Application.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        // Globals
        #region
        public static App Instance
        {
            // Casts Application.Current, so every static helper here that reaches it relies on App
            // being the running application.
            get { return (App)Application.Current; }
        }

        public MainWindow xMainWindow
        {
            get { return (MainWindow)MainWindow; }
        }

        public IntPtr MainWindowHandle
        {
            // WindowInteropHelper.Handle is zero until the main window's native window exists, so
            // read this only after the window has been created.
            get { return new WindowInteropHelper(xMainWindow).Handle; }
        }

        public string Domain
        {
            get { return XTGlobals.XMPP_DOMAIN; }
            set { }
        }

        private NotifyIconWrapper notifyIcon;
        public static string culture;
        public static bool MOBILE_DEBUG = true;
        private static AppDB appDB = new AppDB();
        private static UserDB userDB;
        private static Roster roster = new Roster();
        private static IXSALIA.queue.Queue queue = new IXSALIA.queue.Queue();
        private static User user = new User
        {
            ID = "",
            Name = ""
        };

        private static int remoteCount = 0;
        private static DeviceScanner deviceScanner = new DeviceScanner();
        private static bool appExitWhenLogout = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            // A first argument of "kill" ends the other instances and helpers, then exits with
            // code 0 before any other startup step runs.
            if (e.Args.Length > 0 && e.Args[0].Equals("kill"))
            {
                killSelf();
                Environment.Exit(0);
            }

            base.OnStartup(e);
            // Event handling
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            Activated += App_Activated;

            // Get arguments passed by command line
            AppParam = "";
            // Each argument is followed by a space, so the arguments a and b give "a b " with a
            // trailing space.
            foreach (string arg in e.Args)
            {
                AppParam += arg;
                AppParam += " ";
            }

            // Runs before the tray icon and agent are set up, so the chosen string dictionary is
            // already in place when they are created.
            UpdateCulture();

            // Init UI stuff
            notifyIcon = new NotifyIconWrapper();

            AgentService agent = AgentService.Instance;
            // The agent is configured only when LoadRaldeZo returns true. Its log lines go to
            // App.Log with color 0, which drops them until the log window has been opened.
            if (agent.LoadRaldeZo())
            {
                agent.SetLogOutputDelegate(log => App.Log(log, 0));
                agent.InitCallback();
                agent.Init(IXSALIA.raldezo.XTService.XMPP_LOG_INFO);
                // Port
                IniUtils iniPort = new IniUtils(System.Windows.Forms.Application.StartupPath + "\\Port.config");
                // Reads key Port in section Config of Port.config beside the executable; an empty
                // or missing value leaves the agent's port unchanged.
                string port = iniPort.IniReadValue("Config", "Port", "");
                if (!String.IsNullOrEmpty(port))
                {
                    agent.SetPortInfo(port);
                }
            }
            // The update check runs whether or not the agent loaded.
            UpdateDetect();
        }

        public static event EventHandler AppActivatedHandler;

        private void App_Activated(object sender, EventArgs e)
        {
            // Passes WPF's Activated event on to static subscribers with the original sender.
            if (AppActivatedHandler != null)
            {
                AppActivatedHandler.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Kill other instances and the sync and SSH helpers
        /// </summary>
        private void killSelf()
        {
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in processes)
            {
                // Matches other processes named IXSALIA, excluding this one by Id, plus the two
                // helper names. Failures to kill are swallowed, so one failure does not stop the
                // loop.
                if (("IXSALIA".Equals(process.ProcessName) && currentProcess.Id != process.Id) ||
                    "XTFileSync".Equals(process.ProcessName) ||
                    "XTSSHClient".Equals(process.ProcessName))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception) { }
                }
            }
            Shutdown();
        }

        public static string Culture
        {
            get
            {
                // The resolved value is cached. If it comes out empty, for example after an
                // exception, the next read tries again.
                if (!String.IsNullOrEmpty(culture))
                {
                    return culture;
                }

                culture = String.Empty;
                try
                {
                    if (String.IsNullOrEmpty(IXSALIA.Properties.Settings.Default.Culture))
                    {
                        culture = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
                    }
                    else
                    {
                        culture = IXSALIA.Properties.Settings.Default.Culture.Trim();
                    }
                }
                catch (Exception) { }
                return culture;
            }
            set
            {
                culture = value;
                // Saves the value through the getter, so assigning null or an empty string stores
                // whatever the getter resolves from settings or the thread UI culture.
                IXSALIA.Properties.Settings.Default.Culture = Culture;
                IXSALIA.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Updates the culture based on user property settings. Call this function upon app start and when the culture is  updated by user to ensure the correct UI language is always loaded
        /// At run time, the Culture property is used to determine the assosciated culture XAML.
        /// </summary>
        public static void UpdateCulture()
        {
            var dictionaryList = new List<ResourceDictionary>();
            // The merged dictionaries are copied into a list first, because the collection is
            // changed below.
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }

            // For a culture of zh-CN this looks for a dictionary whose source is
            // "Resources\StringResource.zh-CN.xaml". If none is merged, it falls back to the plain
            // file.
            string requestedCulture = string.Format(@"Resources\StringResource.{0}.xaml", Culture);
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary == null)
            {
                requestedCulture = @"Resources\StringResource.xaml"; // Default culture is EN-US
                resourceDictionary =
                    dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }

            if (resourceDictionary != null)
            {
                // Removing and re-adding moves the dictionary to the end of the merged list. WPF
                // gives later merged dictionaries precedence, so its strings override the same
                // keys elsewhere.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            // CreateSpecificCulture turns a neutral name into a specific culture for formatting.
            // The UI culture uses the name exactly as given.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(Culture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Culture);
        }

        // Methods
        private static void UpdateDetect()
        {
            string url = null;
            // Standalone mode fetches the manifest over plain HTTP from the configured API host
            // and port.
            if (!XTGlobals.Standalone)
            {
                url = "https://update.example/xt_update.xml";
            }
            else
            {
                url = String.Format("http://{0}:{1}/xt_update.xml", XTGlobals.ApiURL, XTGlobals.ApiPort);
            }
            AutoUpdater.Start(url);
        }

        // Global exception
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ExceptionWindow exceptionWindow = new ExceptionWindow();
            exceptionWindow.Show(e.Exception);
            // Marking the exception handled keeps the application running after the exception
            // window is shown.
            e.Handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // File sync and the tray icon are stopped first. Then the agent logs out,
            // uninitialises, and its library is freed last.
            base.OnExit(e);
            FileSync.Stop();
            notifyIcon.Dispose();
            AgentService.Instance.Logout();
            AgentService.Instance.Uninit();
            AgentService.Instance.FreeRaldeZo();
        }

        public static UserDB UserDB
        {
            get { return userDB; }
            // Replacing the user database also clears the per-user caches in XTGlobals.
            set { userDB = value; XTGlobals.ClearUserCaches(); }
        }

        public static AppDB AppDB
        {
            get { return appDB; }
        }

        public static bool UpdateAppAccount(User appUser)
        {
            User saveAppUser;
            // The password is stored only when Remember is set; otherwise an empty password is
            // saved with the other fields.
            if (appUser.Remember)
            {
                saveAppUser = new User
                {
                    ID = appUser.ID,
                    Password = appUser.Password,
                    Remember = appUser.Remember,
                    LoginByVIP = appUser.LoginByVIP
                };
            }
            else
            {
                saveAppUser = new User
                {
                    ID = appUser.ID,
                    Password = "",
                    Remember = appUser.Remember,
                    LoginByVIP = appUser.LoginByVIP
                };
            }

            List<User> appUsers = null;
            string json = AppDB.GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST);
            if (json != null)
            {
                appUsers = StringUtils.jsonToObject<List<User>>(json);
            }
            if (appUsers == null)
            {
                appUsers = new List<User>();
            }

            // Keeps a most-recently-used list. Contains and Remove use User's equality to drop a
            // matching entry, which is then reinserted at the front. With 10 saved accounts and a
            // new one, the list reaches 11 and index 10, the oldest, is removed.
            if (appUsers.Contains(saveAppUser))
            {
                appUsers.Remove(saveAppUser);
            }
            appUsers.Insert(0, saveAppUser);
            if (appUsers.Count > 10)
            {
                appUsers.RemoveAt(10);
            }
            AppDB.SetProperty(AppDB.PROP_KEY_ACCOUNT_LIST, StringUtils.toJson(appUsers));
            return true;
        }

        public static bool IsUserLoginByVIP(string uid)
        {
            // The remembered account's route; an account not in the list starts on the VIP route.
            string json = AppDB.GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST);
            List<User> appUsers = (json != null) ? StringUtils.jsonToObject<List<User>>(json) : null;
            // Find takes the first entry whose ID matches. A missing list or one that fails to
            // parse also leads to true.
            User appUser = (appUsers != null) ? appUsers.Find(u => uid.Equals(u.ID)) : null;
            return appUser == null || appUser.LoginByVIP;
        }

        public static Roster Roster
        {
            get { return roster; }
            set { roster = value; }
        }

        public static IXSALIA.queue.Queue Queue
        {
            get { return queue; }
        }

        public static User User
        {
            get { return user; }
            set { user = value; }
        }

        public static int RemoteCount
        {
            get { return remoteCount; }
            set
            {
                // Negative values clamp to 0, so decrementing from 0 stays at 0.
                remoteCount = value;
                if (remoteCount < 0)
                {
                    remoteCount = 0;
                }
            }
        }

        public static DeviceScanner DeviceScanner
        {
            get { return deviceScanner; }
        }

        public static string Locale(string key)
        {
            // Looks the key up in the application resources, including the culture dictionary. A
            // missing translation shows the key itself.
            object obj = App.Current.TryFindResource(key);
            if (obj != null)
            {
                return obj.ToString();
            }

            return key;
        }

        public static bool AppExitWhenLogout
        {
            get { return appExitWhenLogout; }
            set { appExitWhenLogout = value; }
        }

        public static ImeWinMessageHandler ImeHandler { get; set; }

        public delegate void CharacterInputtedCallBack(System.Windows.Input.TextCompositionEventArgs e);

        public static CharacterInputtedCallBack OnCharacterInputtedCallBack { get; set; }

        public static void ShowLog()
        {
            // The log window is taken lazily from ShowLogWindow.Instance on the first ShowLog. Log
            // discards messages until then.
            if (logWindow == null)
            {
                logWindow = ShowLogWindow.Instance;
            }
            logWindow.Show();
        }

        public static void Log(string msg, int color)
        {
            if (logWindow == null)
            {
                return;
            }
            logWindow.Log(msg, color);
        }

        private static ShowLogWindow logWindow;

        public static bool IsRemoteInput { get; set; }

        private static string appParam;

        public static string AppParam
        {
            get { return appParam; }
            set { appParam = value; }
        }

        #endregion

        // Fullscreen
        private static bool fullscreen = false;

        // Fullscreen notifier
        public static event EventHandler FullscreenHandler;

        public static bool Fullscreen
        {
            get { return fullscreen; }
            set
            {
                // Raises FullscreenHandler on every set, even when the value is unchanged. The new
                // boolean is passed as the sender and the event args are null.
                fullscreen = value;
                if (FullscreenHandler != null)
                {
                    FullscreenHandler(fullscreen, null);
                }
            }
        }
    }
}
