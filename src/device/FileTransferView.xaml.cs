using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.linux;
using IXSALIA.util;

namespace IXSALIA.device
{
    /// <summary>
    /// FileTransferView.xaml 的交互逻辑：文件传输列表
    /// </summary>
    public partial class FileTransferView : UserControl
    {
        private IRemoteFileManager manager;

        public FileTransferView()
        {
            InitializeComponent();
        }

        public void Init(Device device, IRemoteFileManager manager)
        {
            this.manager = manager;
            TransferDataGrid.ItemsSource = manager.FileTransferList;
        }

        private List<SystemFile> SelectedFiles
        {
            get { return TransferDataGrid.SelectedItems.Cast<SystemFile>().ToList(); }
        }

        /// <summary>
        /// 等待中或传输中的任务标记为取消，由管理器中止或跳过
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (SystemFile file in SelectedFiles)
            {
                if (SSHFileManager.STATUS_DOWNLOAD.Equals(file.Status) || SSHFileManager.STATUS_DOWNLOADING.Equals(file.Status)
                    || SSHFileManager.STATUS_UPLOAD.Equals(file.Status) || SSHFileManager.STATUS_UPLOADING.Equals(file.Status))
                {
                    file.Status = SSHFileManager.STATUS_CANCEL;
                    file.Title = "已取消";
                }
            }
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            foreach (SystemFile file in SelectedFiles)
            {
                if (SSHFileManager.STATUS_DOWNLOAD_FAIL.Equals(file.Status))
                {
                    manager.DownloadFile(file);
                }
                else if (SSHFileManager.STATUS_UPLOAD_FAIL.Equals(file.Status))
                {
                    manager.UploadFile(file);
                }
            }
        }

        /// <summary>
        /// 只移除已结束（完成、取消、失败）的任务
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            foreach (SystemFile file in SelectedFiles)
            {
                if (SSHFileManager.STATUS_COMPLETE.Equals(file.Status) || SSHFileManager.STATUS_CANCEL.Equals(file.Status)
                    || SSHFileManager.STATUS_DOWNLOAD_FAIL.Equals(file.Status) || SSHFileManager.STATUS_UPLOAD_FAIL.Equals(file.Status))
                {
                    manager.FileTransferList.Remove(file);
                }
            }
        }
    }
}
