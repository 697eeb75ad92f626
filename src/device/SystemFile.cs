using System;
using System.ComponentModel;
using System.IO;

namespace IXSALIA.device
{
    /// <summary>
    /// 文件列表和传输列表的一项（本地或远程）
    /// </summary>
    public class SystemFile : INotifyPropertyChanged
    {
        /// <summary>
        /// 图标，绑定到 Image.Source
        /// </summary>
        public object Icon { get; set; }

        public string FullName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 已格式化的大小
        /// </summary>
        public string Size { get; set; }

        public string Type { get; set; }

        public bool IsDirectory { get; set; }

        public long TotalSize { get; set; }

        public FileSystemInfo FileInfo { get; set; }

        public DriveType dType { get; set; }

        public string RemotePath { get; set; }

        public string LocalPath { get; set; }

        private string status;
        public string Status
        {
            set
            {
                status = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            }
            get
            {
                return status;
            }
        }

        private string title;
        /// <summary>
        /// 传输状态文本，如"下载(25%)"
        /// </summary>
        public string Title
        {
            set
            {
                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Title"));
            }
            get
            {
                return title;
            }
        }

        private string speed;
        public string Speed
        {
            set
            {
                speed = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Speed"));
            }
            get
            {
                return speed;
            }
        }

        private string spendTime;
        public string SpendTime
        {
            set
            {
                spendTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SpendTime"));
            }
            get
            {
                return spendTime;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
