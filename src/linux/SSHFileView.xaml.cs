using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using IXSALIA.device;
using IXSALIA.util;
using IXSALIA.raldezo;

namespace IXSALIA.linux
{
    /// <summary>
    /// SSHFileView.xaml 的交互逻辑
    /// </summary>
    public partial class SSHFileView : UserControl, StreamProxyEventListener
    {
        /// <summary>
        /// Supplies the relay target (JID) for InitStreamProxyClient, the loading window's title
        /// (Name) and the Key that an UNAUTHORIZE event resets.
        /// </summary>
        private Device device;
        /// <summary>
        /// Each constructor call overwrites this with the newest instance.
        /// </summary>
        private static SSHFileView fileViewInstance;
        private SSHAuthWindow authWnd;
        /// <summary>
        /// Bound to LocalDataGrid in the constructor, and rebuilt in place by listRoot and
        /// LoadLocalList so the binding stays valid.
        /// </summary>
        public ICollection<SystemFile> LocalFileList = new ObservableCollection<SystemFile>();
        public ICollection<SystemFile> RemoteFileList = new ObservableCollection<SystemFile>();
        /// <summary>
        /// Items for the local combo box: the ready drives plus the desktop, filled only by
        /// listRoot.
        /// </summary>
        public List<SystemFile> ComboLocalFiles = new List<SystemFile>();
        LinuxControl linuxControl;
        /// <summary>
        /// ID returned by InitStreamProxyClient; onStreamProxyEvent drops events carrying any other
        /// ID, and the cancel and disconnect paths release the tunnel by this ID.
        /// </summary>
        private uint uFileManagerTaskID;
        /// <summary>
        /// Saved from the authorization callback and used later, once the relay port is known, to
        /// build the SftpClient in InnerConnect.
        /// </summary>
        private string username;
        private string password;
        /// <summary>
        /// Position of the last left-button press, compared against the pointer during mouse move
        /// to decide when a drag begins.
        /// </summary>
        private Point startPoint;
        SSHFileManager fileManager;
        private LoadingWindow loadingWnd;
        public int InnerSrvPort;
         SftpClient sftp;
        /// <summary>
        /// Set true once the SFTP client has connected through the relay, and cleared only by
        /// onDisconnect.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Taken from the sibling SSH view and passed with RemotePort to InitStreamProxyClient as
        /// the endpoint the relay forwards to.
        /// </summary>
        public String RemoteIP
        {
            get { return linuxControl.SSHView.RemoteIP; } 
        }
        public int RemotePort
        {
            get { return linuxControl.SSHView.RemotePort; }
        }
        /// <summary>
        /// listRoot runs before device and linuxControl are assigned, which works because it reads
        /// neither; registration with the dispatcher is what later routes tunnel events to
        /// onStreamProxyEvent.
        /// </summary>
        public SSHFileView(LinuxControl linuxControl , Device device)
        {
            InitializeComponent();
            fileViewInstance = this;
            LocalDataGrid.ItemsSource = LocalFileList;

            ComboLocalDisk.ItemsSource = ComboLocalFiles;
            listRoot();

            this.device = device;
            this.linuxControl = linuxControl;
            StreamProxyEventDispatcher.addListener(this);
        }


        ~SSHFileView()
        {
            StreamProxyEventDispatcher.removeListener(this);
        }


        /// <summary>
        /// "\\" is the root state that shows drives and the desktop instead of a folder; any other
        /// value is a full path written by LoadLocalList.
        /// </summary>
        private String localCurrentPath = "\\";

        /// <summary>
        /// Resets to the root state and fills both the grid and the combo. Drives that are not
        /// ready, such as an empty card reader, are skipped because reading their VolumeLabel would
        /// throw. A ready drive appears as, for example, "System (C:\)".
        /// </summary>
        private void listRoot()
        {
            localCurrentPath = "\\";
            LocalFileList.Clear();
            ComboLocalFiles.Clear();
            foreach (System.IO.DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady)
                {
                    SystemFile item = new SystemFile()
                    {
                        FileInfo = d.RootDirectory,
                        Icon = FileSystemManager.GetImageSource(d.RootDirectory.FullName, FileSystemManager.ItemState.LargeIcon),
                        Name = d.VolumeLabel + " (" + d.Name + ")",
                        Size = "",
                        Type = typeName(d.RootDirectory.FullName),
                        IsDirectory = true,
                        dType = d.DriveType,
                    };
                    LocalFileList.Add(item);
                    ComboLocalFiles.Add(item);

                }
            }

            // The desktop goes after the drives as two separate SystemFile objects, one per list.
            // Root entries carry FileInfo but no FullName; upload, which reads FullName, refuses
            // to run while the root is shown.
            DirectoryInfo desktop = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            LocalFileList.Add(new SystemFile()
            {
                FileInfo = desktop,
                Icon = FileSystemManager.GetImageSource(desktop.FullName, FileSystemManager.ItemState.LargeIcon),
                Name = "桌面",
                Size = "",
                Type = "",
                IsDirectory = true
            });

            ComboLocalFiles.Add(new SystemFile()
            {
                FileInfo = desktop,
                Icon = FileSystemManager.GetImageSource(desktop.FullName, FileSystemManager.ItemState.LargeIcon),
                Name = "桌面",
                Size = "",
                Type = "",
                IsDirectory = true
            });
        }




        /// <summary>
        /// Only directory rows navigate; file rows are ignored. The cast to DirectoryInfo holds
        /// because every directory entry is built with a DirectoryInfo.
        /// </summary>
        private void LocalDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SystemFile model = (SystemFile)LocalDataGrid.SelectedItem;

            if (model == null || model.FileInfo == null)
            {
                return;
            }

            if (!model.IsDirectory)
            {
                return;
            }

            DirectoryInfo info = (DirectoryInfo)model.FileInfo;
            LoadLocalList(info.FullName);
            // Read after LoadLocalList because that call rewrites localCurrentPath to the
            // normalized full path, which is what the combo then shows.
            if (localCurrentPath == "\\")
            {
                ComboLocalDisk.Text = "本地计算机";
            }
            else
            {
                ComboLocalDisk.Text = localCurrentPath;
            }

        }

        /// <summary>
        /// No local context menu on the drive list, since the menu's actions need a real folder.
        /// </summary>
        private void LocalDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                e.Handled = true;
            }
        }


        private string typeName(string path)
        {
            SHFileInfo shinfo = new SHFileInfo();
            // Only the type name is requested and only szTypeName is read afterwards, so the
            // result is the shell's type description for the path.
            Win32.SHGetFileInfo(path, 0,
                       out shinfo,
                       (uint)System.Runtime.InteropServices.Marshal.SizeOf(shinfo),
                    Win32.SHGFI_TYPENAME);


            return shinfo.szTypeName.Trim();

        }

        private void LocalDataGrid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// A drag starts only while the left button is held and the pointer has left the system
        /// drag threshold on either axis; with a 4-pixel threshold, a 5-pixel horizontal move
        /// starts it and a 3-pixel move does not.
        /// </summary>
        private void LocalDataGrid_PreviewMouseMove_1(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    ListView listView = sender as ListView;
                    ListViewItem listViewItem =
                        FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    // Pressed on the scrollbar or header rather than a row: there is nothing to drag.
                    if (listViewItem == null)
                    {
                        return;
                    }

                    // Maps the row container back to the bound SystemFile; the "myFormat" key
                    // below is the same key the remote grid's DragEnter and Drop handlers look
                    // for.
                    SystemFile file = (SystemFile)listView.ItemContainerGenerator.
                            ItemFromContainer(listViewItem);
                    //数据
                    DataObject dragData = new DataObject("myFormat", file);

                    // DoDragDrop blocks until the drop ends, so the remote Drop handler, and the
                    // upload it starts, run inside this call.
                    DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);

                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the element that was hit, such as a TextBlock inside a
        /// row, and returns the first T found, or null after passing the root.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }


        /// <summary>
        /// Refuses drops that do not carry a SystemFile under "myFormat", such as files dragged in
        /// from the shell.
        /// </summary>
        private void RemoteDataGrid_DragEnter_1(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("myFormat") ||
                sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void RemoteDataGrid_Drop_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("myFormat"))
            {
                SystemFile file = e.Data.GetData("myFormat") as SystemFile;
                // The remote grid shows the remote listing (ItemsSource), so the dropped local entry
                // is selected and uploaded into the current remote folder as the upload button does.
                LocalDataGrid.SelectedItem = file;
                UploadBtn_Click(sender, e);
            }

        }

        /// <summary>
        /// The remote menu is suppressed until a session exists and while the remote root is shown.
        /// </summary>
        private void RemoteDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                e.Handled = true;
            }
        }

        
        /// <summary>
        /// Failures, including calls made before any session has built fileManager, are only
        /// written to the console.
        /// </summary>
        private void RemoteFile_Refresh(object sender, RoutedEventArgs e)
        {

            try
            {
                fileManager.RemoteRefresh();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message); ;
            }

        }

        /// <summary>
        /// The list is cleared before loading the parent so that stale rows are not shown; the
        /// combo text is refreshed from CurrentPath after the load.
        /// </summary>
        private void RemoteFile_Up(object sender, RoutedEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                return;
            }
            this.SSHFileManager.FileItemList.Clear();
            this.SSHFileManager.LoadList(this.SSHFileManager.ParentPath);

            if (fileManager.CurrentPath == "/")
            {
                this.ComboRemoteDisk.Text = "远程计算机";
            }
            else
            {
                this.ComboRemoteDisk.Text = fileManager.CurrentPath;
            }

        }

        private void RemoteFile_Delete(object sender, RoutedEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                return;
            }
            if (RemoteDataGrid.SelectedItems.Count == 0)
            {
                return;
            }
            // A single confirmation covers the whole selection; afterwards each item is deleted in
            // turn (DeleteFile logs its own failures, so the rest and the refresh still run).
            if (MessageBox.Show("您是否确定要删除此文件吗？", "删除提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    foreach (SystemFile file in RemoteDataGrid.SelectedItems)
                    {
                        this.SSHFileManager.DeleteFile(file);
                    }
                    fileManager.RemoteRefresh();

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);  ;
                }
            }
        }

        /// <summary>
        /// Targets are built by joining paths: with localCurrentPath "D:\work" and remote
        /// CurrentPath "/home/u", the item "a.txt" maps to "D:\work\a.txt" and "/home/u/a.txt".
        /// Existing targets are confirmed item by item, and declining skips only that item.
        /// </summary>
        private void RemoteFile_Download(object sender, RoutedEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                return;
            }
            // The drive list is not a folder, so there is no local path to build targets from.
            if ("\\".Equals(localCurrentPath))
            {
                MessageBox.Show("本地目录不可写，请先进入目标文件夹。", "系统提示");
                return;
            }
            foreach (SystemFile file in RemoteDataGrid.SelectedItems)
            {

                file.LocalPath = localCurrentPath + "\\" + file.Name;
                file.RemotePath = fileManager.CurrentPath  + "/"  + file.Name;
                if (!file.IsDirectory)
                {
                    if (File.Exists(file.LocalPath))
                    {
                        if (MessageBox.Show("文件已存在，是否覆盖", "下载信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            fileManager.DownloadFile(file);
                        }
                    }
                    else
                    {
                        fileManager.DownloadFile(file);
                    }
                }
                else//下载文件夹
                {
                    if (Directory.Exists(file.LocalPath))
                    {
                        if (MessageBox.Show("文件已存在，是否覆盖", "下载信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            fileManager.DownloadDirectories(file.RemotePath, file.LocalPath);
                        }
                    }
                    else
                    {
                        fileManager.DownloadDirectories(file.RemotePath, file.LocalPath);
                    }
                }
            }
            
        }



        /// <summary>
        /// A drive root has no parent, so going up from "C:\" returns to the drive list, while
        /// "C:\Users" goes to "C:\".
        /// </summary>
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                return;
            }

            string path;
            DirectoryInfo dir =new DirectoryInfo(localCurrentPath);
            if (dir.Parent == null)
            {
                path = "\\";
            }
            else
            {
                path = dir.Parent.FullName;
            }


            LoadLocalList(path);
            if (localCurrentPath == "\\")
            {
                ComboLocalDisk.Text = "本地计算机";
            }
            else
            {
                ComboLocalDisk.Text = localCurrentPath;
            }

        }

        /// <summary>
        /// Folders are emptied first because DirectoryInfo.Delete() without the recursive flag
        /// fails on a non-empty folder. One exception ends the loop, so the rest of the selection
        /// is not deleted; the finally block still reloads the listing.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                return;
            }
            if (LocalDataGrid.SelectedItems.Count == 0)
            {
                return;
            }
            if (MessageBox.Show("您是否确定要删除？", "删除", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    foreach (SystemFile file in LocalDataGrid.SelectedItems)
                    {
                        if (file.IsDirectory)
                        {
                            DeleteDirectories(file.FileInfo.FullName);
                            DirectoryInfo dir = new DirectoryInfo(file.FileInfo.FullName);
                            dir.Delete();
                        }
                        else
                        {

                            file.FileInfo.Delete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    LocalRefresh();
                }
            }

        }
        //递归删除文件夹目录及文件
        private void DeleteDirectories(string path)
        {
            string[] files = Directory.GetFiles(path);
            string[] dirs = Directory.GetDirectories(path);

            foreach (string file in files)
            {
                FileInfo info = new FileInfo(file);
                info.Delete();
            }
            foreach (string dir in dirs)
            {
                DeleteDirectories(dir);
                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                dirInfo.Delete();
            }
        }


        private void btnCreateDir_Click(object sender, RoutedEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                return;
            }
            // The window gets this view and the current folder, so the new folder is created in
            // the folder being shown.
            FileNameWindow window = new FileNameWindow(this, localCurrentPath);
            window.Show();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                return;
            }
            SystemFile file = (SystemFile)LocalDataGrid.SelectedItem;
            if (file == null)
            {
                return;
            }
            FileNameWindow window = new FileNameWindow(this, localCurrentPath, file);

            window.Show();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LocalRefresh();
        }

        /// <summary>
        /// Reloads whatever localCurrentPath names; in the root state this rebuilds the drive list.
        /// </summary>
        public void LocalRefresh()
        {
            LoadLocalList(localCurrentPath);
        }

        /// <summary>
        /// The default "\\" hands off to listRoot. Any other path lists its folders sorted by name,
        /// then its files sorted by name, and any exception ends in a message box with whatever was
        /// added so far.
        /// </summary>
        public void LoadLocalList(string path = "\\")
        {
            try
            {
                if ("\\".Equals(path))
                {
                    listRoot();
                    return;
                }

                var info = new DirectoryInfo(path);
                // Cleared before enumeration, so an unreadable folder leaves an empty grid while
                // localCurrentPath already points at it; the catch shows the error.
                LocalFileList.Clear();



                // FullName is the normalized absolute path, so "C:\Users\..\Windows" is stored as
                // "C:\Windows"; the combo and the upload and download paths all use this form.
                localCurrentPath = info.FullName;

                foreach (DirectoryInfo dir in info.GetDirectories().OrderBy(d=> d.Name))
                {
               
                    //过滤受保护的文件夹
                    if (Equals(dir.Attributes & FileAttributes.System, FileAttributes.System) || Equals(dir.Attributes & FileAttributes.Hidden, FileAttributes.Hidden))
                    {
                        continue;
                    }
                    LocalFileList.Add(new SystemFile()
                    {
                        FileInfo = dir,
                        Icon = FileSystemManager.GetImageSource(dir.FullName, FileSystemManager.ItemState.LargeIcon),
                        FullName = dir.FullName,
                        Name = dir.Name,
                        Size = "",
                        IsDirectory = true,
                        Type = typeName(dir.FullName)
                    });
                    
                }
                foreach (FileInfo file in info.GetFiles().OrderBy(d => d.Name))
                {

                    LocalFileList.Add(new SystemFile()
                    {
                        FileInfo = file,
                        Icon = FileSystemManager.GetImageSource(file.FullName),
                        FullName = file.FullName,
                        Name = file.Name,
                        IsDirectory = false,
                        Size = StringUtils.formatSize(file.Length),
                        TotalSize = file.Length,
                        Type = typeName(file.FullName)
                    });
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统提示");
            }

        }

        /// <summary>
        /// Both guards come first: root entries have no FullName and no folder to upload from, and
        /// without a session there is no remote CurrentPath to target.
        /// </summary>
        private void UploadBtn_Click(object sender, RoutedEventArgs e)
        {
            if ("\\".Equals(localCurrentPath))
            {
                return;
            }

            if (IsConnected == false)
            {
                MessageBox.Show("请先连接并加载远端计算机文件列表。");
                return;
            }

            foreach (SystemFile file in LocalDataGrid.SelectedItems)
            {
                  // With CurrentPath "/home/u", a selected "a.txt" is sent to "/home/u/a.txt".
                  file.RemotePath = this.SSHFileManager.CurrentPath + "/" + file.Name;

                file.LocalPath = file.FullName;
                if (file.IsDirectory)
                {
                    this.UploadDirectories(file.LocalPath, file.RemotePath);
                   
                }
                else
                {
                    this.SSHFileManager.UploadFile(file);
                }
            }
        }

        /// <summary>
        /// Walks the local tree and uploads each file as its own SystemFile, mirroring the layout
        /// by appending "/" and the name at each level. A folder with no files produces no
        /// UploadFile call.
        /// </summary>
        private void UploadDirectories(string localPath, string remotePath)
        {
            String[] files =  Directory.GetFiles(localPath);
            string[] dirs = Directory.GetDirectories(localPath);

            foreach (string file in files)
            {
                FileInfo info = new FileInfo(file);
                SystemFile systemFile = new SystemFile()
                {
                    FileInfo = info,
                    Icon = FileSystemManager.GetImageSource(info.FullName),
                    Type = typeName(info.FullName),
                    FullName = info.FullName,
                    Name = info.Name,
                    Size = StringUtils.formatSize(info.Length),
                    TotalSize = info.Length,
                    RemotePath = remotePath + "/" + info.Name,
                    LocalPath = info.FullName,
                    IsDirectory = false,
                };
                this.SSHFileManager.UploadFile(systemFile);
            }
            foreach (string dir in dirs)
            {
                DirectoryInfo info = new DirectoryInfo(dir);
                UploadDirectories(info.FullName, remotePath + "/" + info.Name);
            }
        }



        /// <summary>
        /// Alias for fileManager, which stays null until InnerConnect succeeds.
        /// </summary>
        private SSHFileManager SSHFileManager
        {
            get { return this.fileManager; }
        }

        /// <summary>
        /// Directories open by their FullName; the combo text is refreshed from CurrentPath even
        /// when a file row was double-clicked.
        /// </summary>
        private void RemoteDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SystemFile file = (SystemFile)RemoteDataGrid.SelectedItem;
            if (file == null)
            {
                return;
            }
            if (file.IsDirectory)
            {
                this.SSHFileManager.FileItemList.Clear();
                this.SSHFileManager.LoadList(file.FullName);
            }
            if (fileManager.CurrentPath == "/")
            {
                this.ComboRemoteDisk.Text = "远程计算机";
            }
            else
            {
                this.ComboRemoteDisk.Text = fileManager.CurrentPath;
            }
        }

        private void RemoteFile_CreateDir(object sender, RoutedEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                return;
            }
            // The window gets the manager, so the new directory goes into the manager's current
            // remote folder.
            FileNameWindow window = new FileNameWindow(this.SSHFileManager);
            window.Show();
        }

        private void RemoteFile_Disconnect(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        private void PropertyMenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void RemoteFile_Rename(object sender, RoutedEventArgs e)
        {
            if (IsConnected == false || "/".Equals(SSHFileManager.CurrentPath))
            {
                return;
            }
            SystemFile file = (SystemFile)RemoteDataGrid.SelectedItem;
            FileNameWindow window = new FileNameWindow(this.SSHFileManager, file);
            window.Show();
        }

        /// <summary>
        /// Created on first use, so reading this property always returns a window. Its cancel
        /// button releases the tunnel for the current task ID, and it is owned by the main window.
        /// </summary>
        private LoadingWindow LoadingWindow
        {
            get
            {
                
                if (this.loadingWnd == null)
                {
                    this.loadingWnd = new LoadingWindow(this.device.Name);
                    this.loadingWnd.CancelCallback = delegate ()
                    {
                        AgentService.Instance.UninitStreamProxyClient(uFileManagerTaskID);
                    };
                    this.loadingWnd.Owner = App.Instance.xMainWindow;
                }
                return loadingWnd;
            }
        }

        /// <summary>
        /// A left click opens the split button's context menu, so the menu also works without a
        /// right click.
        /// </summary>
        private void RemoteBtn_Click(object sender, RoutedEventArgs e)
        {
            ((SplitButton)sender).ContextMenu.IsOpen = true;
        }

        private void RemoteFile_Load(object sender, RoutedEventArgs e)
        {
            RemoteFileByAuthcode();
        }

        /// <summary>
        /// The authorization window is created once and reused, but both callbacks are reassigned
        /// on every call. Cancel releases the tunnel for the last task ID.
        /// </summary>
        public void RemoteFileByAuthcode()
        {
            if (this.authWnd == null)
            {
                this.authWnd = new SSHAuthWindow(this.device);
                this.authWnd.Owner = App.Instance.xMainWindow;
            }
            this.authWnd.Callback = loadByAuthcode;
            this.authWnd.CancelCallback = delegate ()
            {
                AgentService.Instance.UninitStreamProxyClient(uFileManagerTaskID);
            };
            this.authWnd.xShow();
        }

        /// <summary>
        /// Stores the credentials and starts the relay. The returned task ID is saved before any
        /// event for it is matched, and the rest of the connection continues in onStreamProxyEvent.
        /// </summary>
        private void loadByAuthcode(String username , String password)
        {
            this.username = username;
            this.password = password;

            if(this.authWnd != null && this.authWnd.IsVisible)
            {
                this.authWnd.xClose();
            }
            this.uFileManagerTaskID = AgentService.Instance.InitStreamProxyClient(this.device.JID, "789456", RemoteIP, RemotePort , true);
            this.LoadingWindow.setTips("请稍候，正在连接...");
        }

        /// <summary>
        /// Text goes to the authorization window while it is visible, otherwise to the loading
        /// window if that one is visible.
        /// </summary>
        private void updateTips(String text)
        {
           if(this.authWnd != null &&  this.authWnd.IsVisible)
            {
                this.authWnd.setTips(text);
            }else if(this.LoadingWindow != null && this.LoadingWindow.IsVisible)
            {
                this.LoadingWindow.setTips(text);
            }
        }

        /// <summary>
        /// Handles relay events for this view's task only. The data pointer is read just for
        /// INNER_SRV_INIT, as a 32-bit port number.
        /// </summary>
        public void onStreamProxyEvent(string fulljid, uint taskid, XTService.eStreamProxyEvent streamProxyEvent, IntPtr data)
        {
            if (uFileManagerTaskID != taskid)
            {
                return;
            }

            switch (streamProxyEvent)
            {
                case XTService.eStreamProxyEvent.UNAUTHORIZE:
                    device.Key = "";
                    updateTips("授权码错误，重新输入");
                    break;
           
                case XTService.eStreamProxyEvent.UNAVAILABLE:
                    updateTips("用户处于离线状态，请稍后重试。");
                    break;
                    
                case XTService.eStreamProxyEvent.INNER_SRV_INIT:
                    // Saved first because InnerConnect reads the port from the field inside its
                    // queued action.
                    InnerSrvPort = Marshal.ReadInt32(data);
                    InnerConnect();
                    break;
                // The relay's local service has closed, so the tunnel task is released.
                case XTService.eStreamProxyEvent.INNER_SRV_DISCONNECT:
                    AgentService.Instance.UninitStreamProxyClient(taskid);
                    break;
                case XTService.eStreamProxyEvent.REQUEST_TIMEOUT:
                    updateTips("连接超时，请稍后重试");
                    break;
                // Both a stream drop and a session end reset the remote pane the same way.
                case XTService.eStreamProxyEvent.STREAM_DISCONNECT:
                    onDisconnect();
                    break;
                case XTService.eStreamProxyEvent.SESSION_TERMINATE:
                    {
                        onDisconnect();
                    }
                    break;
            }
        }


        /// <summary>
        /// Runs on the control's dispatcher. A client that is still connected is closed before
        /// being replaced. The new client connects through the loopback relay port with the stored
        /// credentials, and each failure type only sets a tip and returns, so no manager is created
        /// and the panels stay as they are. On success the manager is rebuilt, the transfer view
        /// and remote grid are bound to it, and the first listing is loaded.
        /// </summary>
        private void InnerConnect()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sftp != null && sftp.IsConnected)
                {
                    sftp.Disconnect();
                }
                sftp = new SftpClient("127.0.0.1", this.InnerSrvPort, this.username, this.password);
                try
                {
                    sftp.Connect();

                    if (sftp.IsConnected)
                    {
                        // Set before onConnect, so the panel switch and later IsConnected guards
                        // see an open session.
                        isConnected = true;
                        updateTips("认证成功，正在连接...");
                        onConnect();
                    }
                    else
                    {
                        updateTips("连接远端主机失败，请尝试重新连接");
                        return;
                    }
                }
                catch (SshAuthenticationException ex)
                {
                    Console.WriteLine(ex);
                    updateTips("身份认证失败，用户名或密码错误");
                    return;
                }catch (SshOperationTimeoutException ex)
                {
                    Console.WriteLine(ex);
                    updateTips("连接超时，请尝试重新请求");
                    return;
                }catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    updateTips("连接时发生未知错误: " + ex.Message);
                    return;
                }

                // The manager gets the same task ID and client, and replaces any manager left from
                // an earlier session.
                this.fileManager = new SSHFileManager(this, this.device ,this.uFileManagerTaskID, sftp);
                this.FileTransferView.Init(this.device, fileManager);
                RemoteDataGrid.ItemsSource = this.fileManager.FileItemList;

                ComboRemoteDisk.ItemsSource = this.fileManager.ComboRemoteFiles;

                this.fileManager.LoadList(null);
            }));
        }
        public bool IsConnected
        {
            get { return this.isConnected; }
        }
        /// <summary>
        /// The panel switch is queued on the dispatcher; since onConnect is called from within a
        /// dispatcher action, the swap runs after that action ends. The authorization and loading
        /// windows are then closed if shown.
        /// </summary>
        private void onConnect()
        {
            this.Dispatcher.BeginInvoke(new Action(()=> {
                this.RemoteFileOptPanel.Visibility = System.Windows.Visibility.Visible;
                this.RemoteFileLoadPanel.Visibility = System.Windows.Visibility.Collapsed;
            }));
            

           if(authWnd != null && this.LoadingWindow.IsVisible)
            {
                authWnd.xClose();
            }
            if (this.LoadingWindow != null && this.LoadingWindow.IsVisible)
            {
                LoadingWindow.xClose();
            }

        }

        /// <summary>
        /// The flag is cleared at once so that guards fail immediately; the panel reset and the
        /// manager's cleanup are queued on the dispatcher. The manager object is kept, so
        /// IsConnected is the flag to check.
        /// </summary>
        private void onDisconnect()
        {
            isConnected = false;
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.RemoteFileOptPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.RemoteFileLoadPanel.Visibility = System.Windows.Visibility.Visible;
                if(fileManager != null)
                {
                    fileManager.FileItemList.Clear();
                    fileManager.Disconnect();
                }
                
            }));

        }

        public void Disconnect()
        {
            // Does nothing unless the SFTP client has connected; otherwise the SFTP
            // session is closed and the tunnel is released, and panel state is then reset by the
            // later disconnect event.
            if (IsConnected == false)
            {
                return;
            }

            if (sftp != null && sftp.IsConnected)
            {
                sftp.Disconnect();
            }
            AgentService.Instance.UninitStreamProxyClient(this.uFileManagerTaskID);

        }

        /// <summary>
        /// Loads the chosen drive or the desktop; entries without a DirectoryInfo are ignored.
        /// </summary>
        private void ComboLocalDisk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SystemFile model = (SystemFile)ComboLocalDisk.SelectedItem;

            if (model == null || model.FileInfo == null)
            {
                return;
            }

            if (!model.IsDirectory)
            {
                return;
            }

            DirectoryInfo info = (DirectoryInfo)model.FileInfo;
            LoadLocalList(info.FullName);

        }

        /// <summary>
        /// Only directory entries navigate; the list is cleared before loading, as in the other
        /// remote navigation paths.
        /// </summary>
        private void ComboRemoteDisk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SystemFile model = (SystemFile)ComboRemoteDisk.SelectedItem;

            if (model == null )
            {
                return;
            }

            if (model.IsDirectory)
            {
                this.SSHFileManager.FileItemList.Clear();
                this.SSHFileManager.LoadList(model.FullName);
            }

        }



    }
}
