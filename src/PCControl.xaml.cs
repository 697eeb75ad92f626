using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using IXSALIA.device;
using IXSALIA.raldezo;

namespace IXSALIA
{
    /// <summary>
    /// The page of a Windows or Android device: its remote desktop and its files. The remote tab
    /// stays at index 1, where RemoteView puts it back after a pop-out.
    /// </summary>
    public partial class PCControl : UserControl
    {
        private Device device;
        private SessionControl sessionControl;
        private RemoteView remoteView;

        public PopRControlWindow popWind { get; set; }

        public RemoteView RemoteView
        {
            get { return this.remoteView; }
        }

        public PCControl(SessionControl sessionControl, Device device)
        {
            InitializeComponent();
            this.device = device;
            this.sessionControl = sessionControl;

            // The tab is already in DeviceTab, as RemoteView needs.
            this.remoteView = new RemoteView(this, this.RemoteTab, device);
            this.RemoteTab.Content = this.remoteView;
            sessionControl.RemoteReceiveCallBack = new RemoteReceiveCallBack(delegate(uint clientid)
            {
                this.RemoteTab.IsSelected = true;
                this.remoteView.AcceptRemoteControl(clientid);
            });
            sessionControl.FileReceiveCallBack = new FileReceiveCallBack(OnFileReceive);
            sessionControl.OnSessionCloseCallBack = new SessionCloseCallBack(OnSessionCloseCallBack);
            sessionControl.OnActivatePathCallBack = new ActivatePageCallBack(ActivatePage);
        }

        /// <summary>
        /// The file view is only built when its tab is first selected.
        /// </summary>
        private void DeviceTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == DeviceTab && this.FileTab.IsSelected && this.FileTab.Content == null)
            {
                this.FileTab.Content = new FileView(this.device);
            }
        }

        /// <summary>
        /// A file the device sends: the user accepts it into a file of his choice, or refuses it.
        /// </summary>
        private void OnFileReceive(uint transid, string filename, long filesize)
        {
            this.FileTab.IsSelected = true;
            string name = Path.GetFileName(filename);
            if (MessageBox.Show(this.device.Name + " 发送文件 " + name + "（" + filesize + " 字节），是否接收？", "系统提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                SaveFileDialog dialog = new SaveFileDialog { FileName = name };
                if (dialog.ShowDialog() == true)
                {
                    AgentService.Instance.ResponseFileRequest(transid, FileRequestResponse.ACCEPT, dialog.FileName);
                    return;
                }
            }
            AgentService.Instance.ResponseFileRequest(transid, FileRequestResponse.REFULSE, "");
        }

        /// <summary>
        /// A live remote session is only ended when the user confirms; the views are then
        /// disconnected and unregistered.
        /// </summary>
        private bool OnSessionCloseCallBack()
        {
            if (this.remoteView.IsRemoting)
            {
                if (MessageBox.Show("如果关闭窗口，将会中止远程连接。是否关闭窗口？", "系统提示", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return false;
                }
                this.remoteView.doDisconnect();
            }
            // A tab popped out without a session goes back before the view is disposed.
            if (this.popWind != null)
            {
                this.popWind.Close();
            }
            this.remoteView.Dispose_Memory();
            FileView fileView = this.FileTab.Content as FileView;
            if (fileView != null)
            {
                fileView.Disconnect();
                fileView.Dispose_Memory();
            }
            return true;
        }

        /// <summary>
        /// The path has the form "TabName" or "TabName:id" (RemoteTab, FileTab).
        /// </summary>
        public void ActivatePage(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            string page = path.Split(':')[0];
            foreach (object item in this.DeviceTab.Items)
            {
                TabItem tabItem = item as TabItem;
                if (tabItem != null && tabItem.Name == page)
                {
                    tabItem.IsSelected = true;
                }
            }
            this.sessionControl.ActivateSession();
        }
    }
}
