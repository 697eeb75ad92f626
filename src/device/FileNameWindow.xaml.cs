using System;
using System.IO;
using System.Windows;
using IXSALIA.linux;
using IXSALIA.util;

namespace IXSALIA.device
{
    /// <summary>
    /// FileNameWindow.xaml 的交互逻辑：新建文件夹或重命名（本地或远程）
    /// </summary>
    public partial class FileNameWindow : Window
    {
        private StringCallBack apply;

        /// <summary>
        /// 本地新建文件夹
        /// </summary>
        public FileNameWindow(FileView view, string folder)
            : this(null, name => { Directory.CreateDirectory(Path.Combine(folder, name)); view.LocalRefresh(); })
        {
        }

        /// <summary>
        /// 本地重命名
        /// </summary>
        public FileNameWindow(FileView view, string folder, SystemFile file)
            : this(file, name => { renameLocal(folder, file, name); view.LocalRefresh(); })
        {
        }

        public FileNameWindow(SSHFileView view, string folder)
            : this(null, name => { Directory.CreateDirectory(Path.Combine(folder, name)); view.LocalRefresh(); })
        {
        }

        public FileNameWindow(SSHFileView view, string folder, SystemFile file)
            : this(file, name => { renameLocal(folder, file, name); view.LocalRefresh(); })
        {
        }

        /// <summary>
        /// 远程新建文件夹
        /// </summary>
        public FileNameWindow(IRemoteFileManager manager)
            : this(null, name => manager.CreateDirectory(name))
        {
        }

        /// <summary>
        /// 远程重命名
        /// </summary>
        public FileNameWindow(IRemoteFileManager manager, SystemFile file)
            : this(file, name => manager.Rename(name, file))
        {
        }

        private FileNameWindow(SystemFile file, StringCallBack apply)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.apply = apply;
            if (file != null)
            {
                this.Title = "重命名";
                NameBox.Text = file.Name;
            }
            this.Loaded += (sender, e) =>
            {
                NameBox.Focus();
                NameBox.SelectAll();
            };
        }

        private static void renameLocal(string folder, SystemFile file, string name)
        {
            string target = Path.Combine(folder, name);
            if (file.FileInfo is DirectoryInfo)
            {
                ((DirectoryInfo)file.FileInfo).MoveTo(target);
            }
            else
            {
                ((FileInfo)file.FileInfo).MoveTo(target);
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = NameBox.Text.Trim();
            if (String.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("请输入正确的名称！", "系统提示");
                return;
            }
            try
            {
                apply(name);
                this.Close();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "系统提示");
            }
        }
    }
}
