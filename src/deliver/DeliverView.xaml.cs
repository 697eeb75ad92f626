using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.raldezo;
using IXSALIA.util;

namespace IXSALIA.deliver
{
    /// <summary>
    /// DeliverView.xaml 的交互逻辑：文件分发，把一个本地文件通过文件传输发送给多台设备。
    /// </summary>
    public partial class DeliverView : UserControl, FileTransEventListener
    {
        private static DeliverView INSTANCE;

        public static DeliverView getInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new DeliverView();
            }
            return INSTANCE;
        }

        public ICollection<Device> SelectedDevices = new DeviceCollection();
        private ObservableCollection<DeliverTask> tasks = new ObservableCollection<DeliverTask>();

        private static string[] STATE_TEXT = { "", "正在检测", "对方无法检测", "对方不支持文件传输", "对方未授权",
            "等待对方接收", "对方已接收", "对方拒绝", "请求异常", "未知应答", "准备传输", "正在连接", "正在传输",
            "发送完成", "完成", "已取消", "传输异常", "连接断开", "文件错误" };

        public DeliverView()
        {
            InitializeComponent();
            TaskGrid.ItemsSource = tasks;
            ((INotifyCollectionChanged)SelectedDevices).CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
            {
                txtDevices.Text = string.Join("，", SelectedDevices.Select(d => d.Title));
            };
            FileTransEventDispatcher.addListener(this);
        }

        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            new SelectDeviceWindow(this.SelectedDevices) { Owner = Window.GetWindow(this) }.Show();
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                txtFile.Text = dialog.FileName;
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show("请选择接收文件的设备。");
                return;
            }
            if (!File.Exists(txtFile.Text))
            {
                MessageBox.Show("请选择要分发的文件。");
                return;
            }
            foreach (Device d in SelectedDevices)
            {
                DeliverTask task = new DeliverTask { Name = d.Title, File = Path.GetFileName(txtFile.Text) };
                task.TransID = AgentService.Instance.InitFileTransfer();
                tasks.Add(task);
                AgentService.Instance.SendLocalFile(task.TransID, d.JID, txtFile.Text);
            }
        }

        private void update(uint transid, Action<DeliverTask> action)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DeliverTask task = tasks.FirstOrDefault(t => t.TransID == transid);
                if (task != null)
                {
                    action(task);
                }
            }));
        }

        public void onFileTransStateEvent(uint transid, int transEvent, IntPtr param0, IntPtr param1)
        {
            update(transid, task =>
            {
                task.Status = transEvent >= 0 && transEvent < STATE_TEXT.Length ? STATE_TEXT[transEvent] : transEvent.ToString();
                if (transEvent == (int)FileTransState.COMPLETE)
                {
                    task.Percent = 100;
                }
            });
        }

        public void onFileTransProgressEvent(uint transid, long speed, long current, long total)
        {
            update(transid, task =>
            {
                task.Percent = total > 0 ? (int)(current * 100 / total) : 0;
                task.Speed = StringUtils.formatSize(speed) + "/s";
            });
        }
    }

    /// <summary>
    /// 一台设备的一次文件发送。
    /// </summary>
    public class DeliverTask : INotifyPropertyChanged
    {
        public uint TransID { get; set; }
        public string Name { get; set; }
        public string File { get; set; }

        private string status = "";
        public string Status
        {
            get { return status; }
            set { status = value; OnPropertyChanged("Status"); }
        }

        private int percent;
        public int Percent
        {
            get { return percent; }
            set { percent = value; OnPropertyChanged("Percent"); }
        }

        private string speed = "";
        public string Speed
        {
            get { return speed; }
            set { speed = value; OnPropertyChanged("Speed"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
