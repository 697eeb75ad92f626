using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Renci.SshNet;
using Renci.SshNet.Common;
using IXSALIA.raldezo;

namespace IXSALIA.linux
{
    /// <summary>
    /// SSHView.xaml 的交互逻辑：经引擎的流代理连到设备的 SSH 终端
    /// </summary>
    public partial class SSHView : UserControl, StreamProxyEventListener
    {
        private static Regex ESCAPE = new Regex(@"\x1B(\[[0-9;?]*[ -/]*[@-~]|\][^\x07\x1B]*(\x07|\x1B\\)|[()][0-9A-Za-z]|[=>78M])");

        private Device device;
        private SSHAuthWindow authWnd;
        private uint uTaskID;
        private string username;
        private string password;
        private SshClient ssh;
        private ShellStream shell;
        private bool isRemoting = false;
        private Decoder decoder = Encoding.UTF8.GetDecoder();
        private StringBuilder screen = new StringBuilder();
        private bool pendingCR = false;

        /// <summary>
        /// 设备上 SSH 服务的地址（由设备端代理连接），文件页的隧道也用它
        /// </summary>
        public string RemoteIP
        {
            get { return "127.0.0.1"; }
        }

        public int RemotePort
        {
            get { return 22; }
        }

        public bool IsRemoting
        {
            get { return isRemoting; }
        }

        public SSHView(LinuxControl linuxControl, Device device)
        {
            InitializeComponent();
            this.device = device;
            StreamProxyEventDispatcher.addListener(this);
        }

        private void ConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.authWnd == null)
            {
                this.authWnd = new SSHAuthWindow(this.device);
                this.authWnd.Owner = App.Instance.xMainWindow;
            }
            this.authWnd.Callback = (username, password) =>
            {
                this.username = username;
                this.password = password;
                this.uTaskID = AgentService.Instance.InitStreamProxyClient(this.device.JID, "789456", RemoteIP, RemotePort, true);
            };
            this.authWnd.CancelCallback = delegate ()
            {
                AgentService.Instance.UninitStreamProxyClient(uTaskID);
            };
            this.authWnd.xShow();
        }

        private void DisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            doDisconnect();
        }

        private void updateTips(string text)
        {
            if (this.authWnd != null)
            {
                this.authWnd.setTips(text);
            }
        }

        public void onStreamProxyEvent(string fulljid, uint taskid, XTService.eStreamProxyEvent streamProxyEvent, IntPtr data)
        {
            if (uTaskID != taskid)
            {
                return;
            }
            switch (streamProxyEvent)
            {
                case XTService.eStreamProxyEvent.UNAUTHORIZE:
                    updateTips("授权码错误，重新输入");
                    break;
                case XTService.eStreamProxyEvent.UNAVAILABLE:
                    updateTips("用户处于离线状态，请稍后重试。");
                    break;
                case XTService.eStreamProxyEvent.INNER_SRV_INIT:
                    int port = Marshal.ReadInt32(data);
                    ThreadPool.QueueUserWorkItem(state => InnerConnect(port));
                    break;
                case XTService.eStreamProxyEvent.INNER_SRV_DISCONNECT:
                    AgentService.Instance.UninitStreamProxyClient(taskid);
                    break;
                case XTService.eStreamProxyEvent.REQUEST_TIMEOUT:
                    updateTips("连接超时，请稍后重试");
                    break;
                case XTService.eStreamProxyEvent.STREAM_DISCONNECT:
                case XTService.eStreamProxyEvent.SESSION_TERMINATE:
                    onDisconnect();
                    break;
            }
        }

        /// <summary>
        /// Logs in on the tunnel's local port and opens the shell; a failed login closes the tunnel.
        /// </summary>
        private void InnerConnect(int port)
        {
            try
            {
                ssh = new SshClient("127.0.0.1", port, this.username, this.password);
                ssh.Connect();
                shell = ssh.CreateShellStream("dumb", 80, 24, 800, 600, 4096);
                shell.DataReceived += Shell_DataReceived;
                Shell_DataReceived(shell, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                ssh = null;
                updateTips(ex is SshAuthenticationException ? "身份认证失败，用户名或密码错误" : ex is SshOperationTimeoutException ? "连接超时，请尝试重新请求" : "连接时发生未知错误: " + ex.Message);
                AgentService.Instance.UninitStreamProxyClient(uTaskID);
                return;
            }
            isRemoting = true;
            authWnd.xClose();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectBtn.Visibility = Visibility.Collapsed;
                DisconnectBtn.Visibility = Visibility.Visible;
                Terminal.Focus();
            }));
        }

        private void Shell_DataReceived(object sender, ShellDataEventArgs e)
        {
            ShellStream stream = (ShellStream)sender;
            byte[] buffer = new byte[4096];
            StringBuilder text = new StringBuilder();
            int count;
            lock (decoder)
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    char[] chars = new char[decoder.GetCharCount(buffer, 0, count)];
                    decoder.GetChars(buffer, 0, count, chars, 0);
                    text.Append(chars);
                }
            }
            string output = ESCAPE.Replace(text.ToString(), "");
            Dispatcher.BeginInvoke(new Action(() => show(output)));
        }

        /// <summary>
        /// Plain-text screen: backspace removes a character, a lone carriage return starts the line again.
        /// </summary>
        private void show(string output)
        {
            foreach (char c in output)
            {
                if (pendingCR && c != '\n')
                {
                    screen.Length = screen.ToString().LastIndexOf('\n') + 1;
                }
                pendingCR = c == '\r';
                if (c == '\b')
                {
                    if (screen.Length > 0 && screen[screen.Length - 1] != '\n')
                    {
                        screen.Length--;
                    }
                }
                else if (c == '\n' || c == '\t' || c >= ' ')
                {
                    screen.Append(c);
                }
            }
            if (screen.Length > 200000)
            {
                screen.Remove(0, screen.Length - 100000);
            }
            Terminal.Text = screen.ToString();
            Terminal.CaretIndex = Terminal.Text.Length;
            Terminal.ScrollToEnd();
        }

        private void send(string text)
        {
            if (!isRemoting)
            {
                return;
            }
            try
            {
                shell.Write(text);
                shell.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                doDisconnect();
            }
        }

        private void Terminal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            send(e.Text);
            e.Handled = true;
        }

        private void Terminal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string keys = null;
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key >= Key.A && e.Key <= Key.Z)
            {
                keys = ((char)(e.Key - Key.A + 1)).ToString();
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Enter: keys = "\r"; break;
                    case Key.Back: keys = "\x7f"; break;
                    case Key.Tab: keys = "\t"; break;
                    case Key.Space: keys = " "; break;
                    case Key.Escape: keys = "\x1b"; break;
                    case Key.Up: keys = "\x1b[A"; break;
                    case Key.Down: keys = "\x1b[B"; break;
                    case Key.Right: keys = "\x1b[C"; break;
                    case Key.Left: keys = "\x1b[D"; break;
                    case Key.Delete: keys = "\x1b[3~"; break;
                }
            }
            if (keys != null)
            {
                send(keys);
                e.Handled = true;
            }
        }

        private void onDisconnect()
        {
            isRemoting = false;
            if (ssh == null)
            {
                return;
            }
            if (ssh.IsConnected)
            {
                ssh.Disconnect();
            }
            ssh = null;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ConnectBtn.Visibility = Visibility.Visible;
                DisconnectBtn.Visibility = Visibility.Collapsed;
                show("\n连接已断开\n");
            }));
        }

        /// <summary>
        /// Closes the shell and the tunnel; the view is reset by the tunnel's disconnect event.
        /// </summary>
        public void doDisconnect()
        {
            isRemoting = false;
            if (ssh != null && ssh.IsConnected)
            {
                ssh.Disconnect();
            }
            AgentService.Instance.UninitStreamProxyClient(uTaskID);
        }
    }
}
