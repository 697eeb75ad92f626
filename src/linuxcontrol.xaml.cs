using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IXSALIA.linux;

namespace IXSALIA
{
    /// <summary>
    /// LinuxControl.xaml 的交互逻辑
    /// </summary>
    public partial class LinuxControl : UserControl
    {
        /// <summary>
        /// Set by init, so it is already in place when the first SSHView is built and when a tab is
        /// loaded later.
        /// </summary>
        private Device device;
        private SessionControl sessionControl;

        public LinuxControl(SessionControl sessionControl, Device device)
        {
            InitializeComponent();
            init(device);

            this.sessionControl = sessionControl;

            // The SSH tab is filled at construction, so the SSHView property never returns null
            // unless the tab itself is missing.
            this.SSHTab.Content = new SSHView(this, device);
            // Closing the session is vetoed when this callback returns false.
            sessionControl.OnSessionCloseCallBack = new SessionCloseCallBack(OnSessionCloseCallBack);
            sessionControl.OnActivatePathCallBack = new ActivatePageCallBack(ActivatePage);
        }

        private void init(Device device)
        {
           this.device = device;
        }

        /// <summary>
        /// The file view is only built when its tab is first selected.
        /// </summary>
        private void DeviceTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem tabItem = (TabItem)DeviceTab.SelectedItem;
            if (tabItem == null)
            {
                return;
            }
            loadTabItem(tabItem.Name);
        }

        /// <summary>
        /// Looks the tab up by its x:Name and builds its view on first use. It returns null for a
        /// null name or an unknown name. Later calls reuse the content already there.
        /// </summary>
        private TabItem loadTabItem(string name)
        {
             if (name == null)
            {
                return null;
            }

            TabItem page = null;
            foreach (var item in DeviceTab.Items)
            {
                if ((item as TabItem).Name == name)
                {
                    page = (TabItem)item;
                    break;
                }
            }
            if (page == null)
            {
                return null;
            }

            if (page.Name == "SSHTab")
            {
                 if (page.Content == null)
                    {
                        page.Content = new SSHView(this, this.device);
                    }
            }
            else if (page.Name == "FileTab")
            {
                if (page.Content == null)
                {
                    page.Content = new SSHFileView(this, this.device);
                }
            }

            return page;
        }

        /// <summary>
        /// Reading this property can create the view as a side effect.
        /// </summary>
        public SSHView SSHView
        {
            get {
                TabItem page = loadTabItem("SSHTab");
                if (page == null)
                {
                    return null;
                }
                 return (SSHView)page.Content;
            }
        }

        /// <summary>
        /// Reading this property builds the file view if it was never opened. So the close check
        /// may create a view just to find that it is not connected.
        /// </summary>
        public SSHFileView SSHFileView
        {
            get {
                 TabItem page = loadTabItem("FileTab");
                if (page == null)
                {
                    return null;
                }
                 return (SSHFileView)page.Content;
            }
        }

        /// <summary>
        /// The prompt appears only while the terminal is remoting. Cancelling leaves both
        /// connections open, while confirming disconnects the terminal and then the file view.
        /// </summary>
        private bool OnSessionCloseCallBack()
        {
            if (SSHView != null && SSHView.IsRemoting)
            {
                if (MessageBox.Show("如果关闭窗口，将会中止远程连接。是否关闭窗口？", "系统提示", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return false;
                }
                SSHView.doDisconnect();
            }

            if (SSHFileView != null && SSHFileView.IsConnected)
            {
                SSHFileView.Disconnect();
            }
            return true;
        }

        /// <summary>
        /// The path has the form "TabName" or "TabName:id". Only the part before the first ':'
        /// picks the tab, so "FileTab:3" selects FileTab. The session is activated even when no tab
        /// matches.
        /// </summary>
        public void ActivatePage(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            string[] arr = path.Split(new char[]{':'});
            string page = arr[0];
            if (arr.Length > 1)
            {
                string pageIdentifier = arr[1];
            }
            TabItem tabitem = loadTabItem(page);
            if (tabitem != null)
            {
                tabitem.IsSelected = true;
            }

            sessionControl.ActivateSession();

          }
    }
}
