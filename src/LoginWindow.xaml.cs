/*
 * Runs the sign-in form: it loads remembered accounts from the app property store into the account
 * combo, starts a connection through AgentService with the typed credentials, and reacts to
 * connection state callbacks from XmppStateDispatcher. The uid, pwd, remember and loginByVIP
 * fields hold the values captured in doLogin until the OPEN state arrives. At that point they are
 * copied into App.User and the account list is saved. The isLogining flag makes the same button
 * either start a login or cancel one in progress. The window's system menu is hidden while a
 * connection is being opened or is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using System.Diagnostics;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.raldezo;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace IXSALIA {
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window, XmppStateListener {

        #region Singleton
        /// <summary>
        /// Created on first read of Instance. The public constructor can still create other
        /// windows, and each one registers itself as a state listener.
        /// </summary>
        private static LoginWindow INSTANCE = null;

        public static LoginWindow Instance {
            get {
                if (INSTANCE == null) {
                    INSTANCE = new LoginWindow();
                }
                return INSTANCE;
            }
        }
        #endregion

        /// <summary>
        /// Filled by doLogin and read back in onXmppStateChange when the connection opens, so they
        /// always describe the most recent login attempt.
        /// </summary>
        private string uid;
        private string pwd;
        private bool remember;
        private bool loginByVIP;
        /// <summary>
        /// True from a started login until a CLOSED state arrives; while true, the login button
        /// acts as cancel.
        /// </summary>
        private bool isLogining;

        #region Disable Close Button
        /// <summary>
        /// Win32 style index and system-menu bit. Clearing WS_SYSMENU removes the title-bar close
        /// button together with the system menu.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        #endregion Disable Close Button

        /// <summary>
        /// The listener added here is removed only in Closing. Register and forgot links are hidden
        /// when XTGlobals.Standalone or XTGlobals.IsOEM is set.
        /// </summary>
        public LoginWindow() {
            InitializeComponent();
            Title = XTGlobals.AppTitle;
            Closing += LoginWindow_Closing;
            Loaded += new RoutedEventHandler(LoginWindow_Loaded);
            this.Icon = XTGlobals.Icon;
            RegLinkBlock.Visibility = (XTGlobals.Standalone || XTGlobals.IsOEM) ? Visibility.Hidden : Visibility.Visible;
            ForgotLinkBlock.Visibility = (XTGlobals.Standalone || XTGlobals.IsOEM) ? Visibility.Hidden : Visibility.Visible;
            // Choosing a saved account refills the password and remember box from that entry.
            this.AccountBox.SelectionChanged += (object sender, SelectionChangedEventArgs e) => {
                resetLoginForm((User) AccountBox.SelectedItem);
            };
            XmppStateDispatcher.addListener(this);
        }

        /// <summary>
        /// ID is used as both display and value path, so resetLoginForm can select an entry by
        /// setting SelectedValue to the user's ID. The first entry, the most recently used because
        /// updateAccountList inserts at index 0, is preselected.
        /// </summary>
        private void LoginWindow_Loaded(object sender, RoutedEventArgs e) {
            List<User> users = getAccountList();
            AccountBox.ItemsSource = users;
            AccountBox.DisplayMemberPath = "ID";
            AccountBox.SelectedValuePath = "ID";
            
            if (users != null && users.Count > 0) {
                resetLoginForm(users[0]);
            }
        }

        /// <summary>
        /// Null is ignored, as passed when the combo selection is cleared. An entry without
        /// Remember gets an empty password box.
        /// </summary>
        private void resetLoginForm(User user) {
            if (user == null) {
                return;
            }
            AccountBox.SelectedValue = user.ID;
            PasswordBox.Password = (user.Remember) ? user.Password : "";
            RememberBox.IsChecked = user.Remember;
        }

        /// <summary>
        /// A missing property, or JSON that deserializes to null, yields an empty list, so callers
        /// get a list they can modify.
        /// </summary>
        private List<User> getAccountList() {
            List<User> users = null;
            string str = App.AppDB.GetProperty(AppDB.PROP_KEY_ACCOUNT_LIST, null);
            if (str != null) {
                users = StringUtils.jsonToObject<List<User>>(str);
            }
            if (users != null) {
                return users;
            } else {
                return new List<User>();
            }
        }

        /// <summary>
        /// Stores a copy of the logged-in user with the password blanked unless Remember is set,
        /// moves it to the front of the saved list and caps the list at ten. Contains and Remove
        /// use User's Equals, so whether an earlier entry for the same account is replaced depends
        /// on how User compares.
        /// </summary>
        private void updateAccountList(User loginUser) {

            User newUser;
            if (loginUser.Remember) {
                newUser = new User() {ID = loginUser.ID, Password = loginUser.Password, Remember = loginUser.Remember, 
                    LoginByVIP = loginUser.LoginByVIP};
            } else {
                newUser = new User() {ID = loginUser.ID, Password = "", Remember = loginUser.Remember, 
                    LoginByVIP = loginUser.LoginByVIP};
            }

            List<User> users = getAccountList();
            if (users.Contains(newUser)) {
                users.Remove(newUser);
            }
            users.Insert(0, newUser);
            // The list holds at most ten before the insert, so at most one entry is dropped. With
            // ten saved accounts, the insert makes Count 11 and RemoveAt(10) drops the oldest.
            if (users.Count > 10) {
                users.RemoveAt(10);
            }
            App.AppDB.SetProperty(AppDB.PROP_KEY_ACCOUNT_LIST, StringUtils.toJson(users));
        }

        /// <summary>
        /// Closing before a successful login ends the application; once logged in, closing only
        /// detaches this listener.
        /// </summary>
        private void LoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            XmppStateDispatcher.removeListener (this);
            if (!AgentService.Logined) {
                App.Instance.Shutdown();
            }
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e) {
            doLogin ();
        }

        /// <summary>
        /// Acts as cancel while a login is running: it calls Logout and returns. The button label
        /// is restored only by the CLOSED state callback.
        /// </summary>
        private void doLogin() {
            if (isLogining) { // is processing
                AgentService.Instance.Logout ();
                return;
            }
            uid = AccountBox.Text;
            // The password is copied out of the SecureString through a BSTR that is zeroed and
            // freed immediately; the managed copy stays in pwd.
            IntPtr ptr = Marshal.SecureStringToBSTR(PasswordBox.SecurePassword);
            string password = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            this.pwd = password;

            this.remember = (bool)RememberBox.IsChecked;
            // An empty account or password shows a prompt and leaves isLogining false.
            if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(pwd)) {
                MessageBox.Show("请输入您的登录账号和密码。", "系统提示");
                return;
            }

            // use VIP
            if (!XTGlobals.Standalone) {
                // In standalone mode loginByVIP is not updated and keeps its earlier value. The
                // VIP branch below also requires non-standalone, so that value is not used.
                this.loginByVIP = App.IsUserLoginByVIP (uid);
            }

            AgentService core = AgentService.Instance;
            Tips.Text = App.Locale("TipLogging");
            ProxyConfig settings = SettingUtils.ProxyConfig;
            // The proxy is applied only when enabled and complete. If it is enabled but missing a
            // type, host or port, neither branch runs and the service keeps its previous proxy.
            // Type must match a ProxyType member name or Enum.Parse throws.
            if (settings.Enable && (!string.IsNullOrEmpty(settings.Type) && !string.IsNullOrEmpty(settings.Host) && settings.Port != 0)) {
                AgentService.Instance.SetProxyConfig(settings.Enable, (TProxyConfig.TProxy.ProxyType)Enum.Parse(typeof(TProxyConfig.TProxy.ProxyType), settings.Type), settings.Host, settings.Port, settings.Username, settings.Password);
            } else if (!settings.Enable) {
                AgentService.Instance.SetProxyConfig(false, TProxyConfig.TProxy.ProxyType._PROXY_NONE_, "", 0, "", "");
            }
            // VIP accounts connect to the VIP host and port; every other case uses the default
            // host and port.
            if (!XTGlobals.Standalone && loginByVIP) {
                core.Login(uid, XTGlobals.XMPP_DOMAIN, XTGlobals.XMPP_RESOURCE, pwd, XTGlobals.HostVIP, XTGlobals.PortVIP);
            }else{
                core.Login(uid, XTGlobals.XMPP_DOMAIN, XTGlobals.XMPP_RESOURCE, pwd, XTGlobals.Host, XTGlobals.Port);
            }
            // Marks the attempt as running; from here the button cancels it.
            ResetLoginBtn(true);
        }

        /// <summary>
        /// The body runs through Dispatcher.Invoke, which blocks the caller until the UI thread has
        /// run it. OPEN builds a fresh roster, queue, corp properties and user database for the
        /// signed-in account, sends the init IQ and saves the account. CLOSED and SOCKET_CLOSED
        /// give the close button back.
        /// </summary>
        public void onXmppStateChange(int state, int code) {
            this.Dispatcher.Invoke(new System.Action(() => {

                if (state == XTService.XMPP_STATE_START) {
                    DisableCloseButton ();
                } else if (state == XTService.XMPP_STATE_OPENING) {
                    DisableCloseButton ();
                } else if (state == XTService.XMPP_STATE_OPEN) {
                    App.Roster = new Roster();
                    App.Queue.Clear();
                    XTGlobals.CorpProperties = new Dictionary<string, string>();
                    // App.User is filled from the fields captured in doLogin before
                    // updateAccountList reads it, so the saved entry matches this attempt.
                    App.User.ID = this.uid;
                    App.User.Name = this.uid;
                    App.User.Password = this.pwd;
                    App.User.Remember = this.remember;
                    App.User.LoginByVIP = this.loginByVIP;
                    App.UserDB = new UserDB();

                    AgentService.Instance.sendInitIQ();
                    updateAccountList(App.User);
                    DisableCloseButton ();
                } else if (state == XTService.XMPP_STATE_CLOSED) {
                    // Unauthorized shows the wrong-credentials tip and ERROR_NONE clears the tip.
                    // Any other code shows an offline message and writes state and code to the
                    // console.
                    if (code == XTService.ERROR_UNAUTHORIZED) {
                        Tips.Text = App.Locale("LoginIncorrect");
                    } else if (code == XTService.ERROR_NONE) {
                        Tips.Text = "";
                    } else {
                        Tips.Text = "已离线，请重新登录。";
                        Console.WriteLine(state + "-" + code);
                    }
                    ResetLoginBtn (false);
                    EnableCloseButton ();
                } else if (state == XTService.XMPP_STATE_SOCKET_CLOSED) {
                    EnableCloseButton ();
                }
            }));
        }

        /// <summary>
        /// Callable from any thread. Off the UI thread it re-enters itself through the dispatcher,
        /// where CheckAccess then passes.
        /// </summary>
        public void setTips(string text) {
            if (this.Dispatcher.CheckAccess()) {
                Tips.Text = text;
                return;
            }
            this.Dispatcher.Invoke(new System.Action(() => {
                setTips(text);
            }));
        }

        private void Reg_Hyperlink_Click(object sender, RoutedEventArgs e) {
            // The package id is passed as the pid parameter to the redirect URL builder.
            // UseShellExecute lets the shell open the URL with its default handler.
            string packageID = "116";
            Process.Start(new ProcessStartInfo(XTApiUtils.getRedirectURL(new Dictionary<string, string>() { { "pid", packageID } })) { UseShellExecute = true });
        }

        private void Forgot_Hyperlink_Click(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo("http://www.vendor.example/forgot") { UseShellExecute = true });
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                doLogin();
            }
        }

        /// <summary>
        /// Command handler that opens the log view.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
            App.ShowLog ();
        }

        /// <summary>
        /// The parameter shadows the field; this.isLogining is the field being set.
        /// </summary>
        private void ResetLoginBtn (bool isLogining) {
            this.isLogining = isLogining;
            if (isLogining) {
                LoginBtn.Content = App.Locale("BtnCancel");
            } else {
                LoginBtn.Content = App.Locale("BtnLogin");
            }
        }

        /// <summary>
        /// Reads the current style and clears only the system-menu bit, keeping every other style
        /// flag.
        /// </summary>
        private void DisableCloseButton ()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(
                hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Counterpart of DisableCloseButton that sets the system-menu bit back.
        /// </summary>
        private void EnableCloseButton()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(
                hwnd, GWL_STYLE) | WS_SYSMENU);
        }
    }
}
