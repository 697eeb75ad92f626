using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IXSALIA.mobile.Android.Setting.windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// The content of a device's tab in MainWindow: the page for the device's kind, the messages
    /// of the session and a button that closes it. The page fills the callbacks it serves.
    /// </summary>
    public partial class SessionControl : UserControl
    {
        private TabItem tabItem;
        private Device device;

        public FileReceiveCallBack FileReceiveCallBack { get; set; }
        public RemoteReceiveCallBack RemoteReceiveCallBack { get; set; }
        public ShowMessageCallBack ShowMessageCallBack { get; set; }
        public MessageCallBack MessageCallBack { get; set; }
        public SessionCloseCallBack OnSessionCloseCallBack { get; set; }
        public ActivatePageCallBack OnActivatePathCallBack { get; set; }

        public SessionControl(TabItem tabItem, Device device)
        {
            InitializeComponent();
            this.tabItem = tabItem;
            this.device = device;
            this.TitleText.Text = device.Name;
            this.ShowMessageCallBack = new ShowMessageCallBack(ShowMessage);
            this.MessageCallBack = new MessageCallBack(delegate(IXSALIA.xmpp.Message message)
            {
                ShowMessage(device.ID, device.Name, message.getBody(), Msg.Type.chat);
                if (XTGlobals.SoundTips == 1)
                {
                    SystemSounds.Asterisk.Play();
                }
                // MainWindow clears the count when the session is selected.
                if (!tabItem.IsSelected)
                {
                    device.Unread++;
                }
            });
            if (device.IsLinux)
            {
                this.PagePanel.Child = new LinuxControl(this, device);
            }
            else if (device.IsAMT)
            {
                this.PagePanel.Child = new amt.AMTControl(this, device);
            }
            else
            {
                PCControl page = new PCControl(this, device);
                if (device.IsAndroid)
                {
                    page.DeviceTab.Items.Add(new TabItem { Header = "设置", Content = new AndroidSettingControl(device) });
                }
                this.PagePanel.Child = page;
            }
        }

        private void ShowMessage(string id, string name, string message, Msg.Type type)
        {
            Paragraph line = new Paragraph(new Run(DateTime.Now.ToString("HH:mm:ss") + " " + (String.IsNullOrEmpty(name) ? "" : name + "：") + message));
            line.Margin = new Thickness(0, 0, 0, 4);
            this.MessageDocument.Blocks.Add(line);
            this.MessageViewer.Visibility = Visibility.Visible;
            this.MessageViewer.ScrollToEnd();
        }

        /// <summary>
        /// Hands the path ("TabName" or "TabName:id") to the page.
        /// </summary>
        public void ActivatePage(string path)
        {
            if (OnActivatePathCallBack != null)
            {
                OnActivatePathCallBack(path);
            }
        }

        public void ActivateSession()
        {
            App.Instance.xMainWindow.ChatListBox.SelectedItem = this.device;
            this.tabItem.IsSelected = true;
        }

        /// <summary>
        /// The page may refuse (its callback returns false); otherwise MainWindow removes the tab.
        /// </summary>
        public void CloseSession()
        {
            if (OnSessionCloseCallBack != null && !OnSessionCloseCallBack())
            {
                return;
            }
            App.Instance.xMainWindow.closeSession(this.device);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseSession();
        }
    }
}
