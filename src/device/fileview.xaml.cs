/*
 * A WPF user control with two file panes, one for this computer and one for a remote device, plus
 * transfers between them. The local pane starts at a virtual root of ready drives and the desktop,
 * marked by the path "\", and walks real folders through LoadLocalList. The remote pane works only
 * after a connection. A permission check and an auth code or request start an agent task whose ID
 * is stored. Responses arrive through onRemoteFileResponse, and INNER_INIT marks the view
 * connected and builds a RemoteFileManager on the UI thread. Every later remote action, upload,
 * download and drag-and-drop goes through that manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using IXSALIA.raldezo;
using static IXSALIA.raldezo.XTService;
using IXSALIA.util;
using IXSALIA.model;

namespace IXSALIA.device
{
    /// <summary>
    /// FileView.xaml 的交互逻辑
    /// </summary>
    public partial class FileView : System.Windows.Controls.UserControl, RemoteFileResponseListener
    {
        /// <summary>
        /// "\" is a sentinel for the virtual root, not a real folder. Every local action that
        /// writes, deletes, creates or uploads checks for it and returns. Otherwise LoadLocalList
        /// stores the DirectoryInfo.FullName of the folder being shown.
        /// </summary>
        private string localCurrentPath = @"\";

        /// <summary>
        /// Bound to LocalDataGrid. ComboLocalFiles is filled only by listRoot, so the drive combo
        /// keeps its drives while this list changes with each folder.
        /// </summary>
        public System.Collections.Generic.ICollection<SystemFile> LocalFileList = new ObservableCollection<SystemFile>();
        public System.Collections.Generic.ICollection<SystemFile> RemoteFileList = new ObservableCollection<SystemFile>();
        public System.Collections.Generic.ICollection<SystemFile> ComboLocalFiles = new ObservableCollection<SystemFile>();

        private Device device;
        /// <summary>
        /// Holds the most recently constructed FileView; Dispose_Memory sets it back to null.
        /// </summary>
        private static FileView fileViewInstance = null;

        private AuthWindow authWnd;
        /// <summary>
        /// Set by each InitRemoteFileManager call. onRemoteFileResponse drops responses carrying
        /// any other ID, so starting a new task silences the old one. It is also handed to
        /// RemoteFileManager and used when the task is uninitialised.
        /// </summary>
        private uint uFileManagerTaskID;
        /// <summary>
        /// Position of the last left press, relative to the window root because GetPosition(null)
        /// is used. PreviewMouseMove compares it with the current position to decide whether a drag
        /// has begun.
        /// </summary>
        private Point startPoint;
        private RemoteFileManager remoteFileManager = null;
        private LoadingWindow loadingWnd;

        /// <summary>
        /// Read as a 32-bit integer from the INNER_INIT response data.
        /// </summary>
        public int InnerSrvPort = 0;
        private bool isConnected = false;

        /// <summary>
        /// Holds the ANSI string passed with AUTHORIZED or REQUEST_ACCEPT; it is copied into
        /// device.Token.
        /// </summary>
        String InnerKey = "";

        public FileView(Device device)
        {
            // The grid and combo sources are bound before listRoot fills the collections, so the
            // drives appear as they are added. On mobile devices the request menu is disabled,
            // leaving only the auth-code path. Registering as a listener lets responses reach
            // onRemoteFileResponse until Dispose_Memory or the finalizer removes it.
            InitializeComponent();
            fileViewInstance = this;

            LocalDataGrid.ItemsSource = LocalFileList;
            ComboLocalDisk.ItemsSource = ComboLocalFiles;
            listRoot();
            this.device = device;

            if (device.IsMobile)
            {
                Menu_Request.IsEnabled = false;
            }
            RemoteFileResponseDispatcher.addListener(this);
        }

        ~FileView() {
            // Removes the listener when the object is finalized, in the same way that
            // Dispose_Memory removes it explicitly.
            RemoteFileResponseDispatcher.removeListener(this); 
        }
        #region 内存回收
        /// <summary>
        /// Call this when the view is discarded. It only stops responses reaching this view. It
        /// does not end the remote task or close the loading window; Disconnect does the former.
        /// </summary>
        public void Dispose_Memory()
        {
            RemoteFileResponseDispatcher.removeListener(this);
            fileViewInstance = null;
            authWnd = null;
        }
        #endregion
        #region 本地口文件管理
        /// <summary>
        /// Rebuilds the virtual root. localCurrentPath is reset to "\" and both lists are cleared.
        /// Each ready drive is added to both lists as the same object, named as label plus drive
        /// name, for example a label followed by " (C:\)". The desktop folder is then appended as a
        /// separate instance in each list.
        /// </summary>
        private void listRoot()
        {
            localCurrentPath = @"\";
            LocalFileList.Clear();
            ComboLocalFiles.Clear();

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                // Drives that are not ready, such as an empty optical drive, are skipped, because
                // reading VolumeLabel on them throws an IOException.
                if (d.IsReady == true)
                {
                    SystemFile file = new SystemFile()
                    {
                        FileInfo = d.RootDirectory,
                        Icon = FileSystemManager.GetImageSource(d.RootDirectory.FullName, FileSystemManager.ItemState.Opened),
                        Name = d.VolumeLabel + " (" + d.Name + ")",
                        Size = "",
                        Type = typeName(d.RootDirectory.FullName),
                        IsDirectory = true,
                        dType = d.DriveType
                    };

                    LocalFileList.Add(file);
                    ComboLocalFiles.Add(file);
                }
            }

            // The desktop entry has an empty type and no dType. A separate but equal object is
            // added to the combo list below.
            DirectoryInfo directoryInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            LocalFileList.Add(new SystemFile()
            {
                FileInfo = directoryInfo,
                Icon = FileSystemManager.GetImageSource(directoryInfo.FullName, FileSystemManager.ItemState.Opened),
                Name = "桌面",
                Size = "",
                Type = "",
                IsDirectory = true
            });

            ComboLocalFiles.Add(new SystemFile()
            {
                FileInfo = directoryInfo,
                Icon = FileSystemManager.GetImageSource(directoryInfo.FullName, FileSystemManager.ItemState.Opened),
                Name = "桌面",
                Size = "",
                Type = "",
                IsDirectory = true
            });
        }
        private void LocalDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only directories navigate; files and the empty area are ignored. After loading, the
            // combo shows a fixed label at the virtual root and the full folder path elsewhere.
            SystemFile selectedItem = LocalDataGrid.SelectedItem as SystemFile;
            if (selectedItem == null || selectedItem.FileInfo == null)
                return;
            if (!selectedItem.IsDirectory)
                return;
            DirectoryInfo directoryInfo = selectedItem.FileInfo as DirectoryInfo;
            LoadLocalList(directoryInfo.FullName);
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
        /// 触发列表区域的右键菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalDataGrid_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // At the virtual root there is no real folder to act on, so the menu is suppressed by
            // marking the event handled.
            if ((@"\").Equals(localCurrentPath))
            {
                e.Handled = true;
            }
        }

        private string typeName(string path)
        {
            // The shell fills the struct with the display type name. The struct size tells the
            // shell how large the buffer is. The call's return value is not checked, and the type
            // text is read directly.
            SHFileInfo shFileInfo = new SHFileInfo();
            Win32.SHGetFileInfo(path, 0, out shFileInfo, (uint)Marshal.SizeOf(shFileInfo), Win32.SHGFI_TYPENAME);
            return shFileInfo.szTypeName.Trim();
        }

        private void LocalDataGrid_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Records the drag origin in the same coordinate space that PreviewMouseMove uses.
            startPoint = e.GetPosition(null);
        }

        private void LocalDataGrid_PreviewMouseMove_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Get the current mouse position 
            Point mousePos = e.GetPosition(null);
            // diff is origin minus current position. Only its absolute size matters, so the drag
            // direction does not.
            Vector diff = startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Get the dragged ListViewItem 
                ListView listView = sender as ListView;
                ListViewItem listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                // Pressed on the scrollbar or header rather than a row: there is nothing to drag.
                if (listViewItem == null)
                    return;
                // A drag starts once the pointer has moved beyond the system minimum in either
                // axis. For example, with a minimum of 4 pixels, moving 5 pixels right and 0
                // pixels down is enough.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    SystemFile file = listView.ItemContainerGenerator.ItemFromContainer(listViewItem) as SystemFile;

                    // The entry is wrapped in the custom "myFormat" format, which is the only
                    // format RemoteDataGrid_DragEnter_1 and RemoteDataGrid_Drop_1 accept.
                    // DoDragDrop blocks until the drop ends. Nothing here removes the local item
                    // afterwards, despite the Move effect.
                    DataObject dragData = new DataObject("myFormat", file);
                    DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree, starting with the element itself, and returns the first
        /// element of type T. It returns null after passing the top of the tree.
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

        private void RemoteDataGrid_DragEnter_1(object sender, DragEventArgs e)
        {
            // Refuses drops that do not carry "myFormat" or that come from the same element. In
            // every other case the effect offered by the source is left unchanged.
            if (!e.Data.GetDataPresent("myFormat") || sender == e.Source)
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
                // Setting SelectedItem replaces the grid's selection, so only the dropped entry is
                // uploaded. The upload still returns early at the local virtual root or when no
                // connection exists.
                UploadBtn_Click(sender, e);
            }
        }
        private void RemoteDataGrid_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // IsConnected is tested first so that IsWindowsRoot is only read when a connection
            // exists. The menu is suppressed when nothing is connected or when the remote side is
            // at its Windows root.
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
            {
                e.Handled = true;
            }
        }
        private void RemoteFile_Refresh(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception, including one raised when no manager exists yet, is only written to
            // the console.
            try
            {
                remoteFileManager.RemoteRefresh();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        private void RemoteFile_Up(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
                return;
            // The list is cleared before LoadList so entries from the old folder do not stay on
            // screen while the parent loads. The remote root "/" is shown with a fixed label
            // instead of the path.
            RemoteFileManager.FileItemList.Clear();
            RemoteFileManager.LoadList(RemoteFileManager.ParentPath);
            if (remoteFileManager.CurrentPath == "/")
            {
                ComboRemoteDisk.Text = "远程计算机";
            }
            else
            {
                ComboRemoteDisk.Text = remoteFileManager.CurrentPath;
            }
        }
        private void RemoteFile_Delete(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
                return;
            // An empty selection exits before the confirmation dialog is shown.
            if (RemoteDataGrid.SelectedItems.Count == 0)
                return;
            if (MessageBox.Show("您是否确定要删除此文件吗？", "删除提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    // Each selected item is deleted in turn, followed by a single refresh. An
                    // exception stops the loop, so the remaining items are not deleted and the
                    // refresh is skipped.
                    foreach (SystemFile remoteFile in RemoteDataGrid.SelectedItems)
                    {
                        RemoteFileManager.DeleteFile(remoteFile);
                    }
                    remoteFileManager.RemoteRefresh();
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }
            }
        }
        private void RemoteFile_Download(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
                return;
            // Downloads need a real local folder to write into, so the virtual root only shows a
            // message.
            if ((@"\").Equals(localCurrentPath))
            {
                MessageBox.Show("本地目录不可写，请先进入目标文件夹。", "系统提示");
                return;
            }
            foreach (SystemFile remoteFile in RemoteDataGrid.SelectedItems)
            {
                // Local paths use "\" and remote paths use "/". For example, folder C:\Temp,
                // remote /home and item a.txt give C:\Temp\a.txt and /home/a.txt.
                remoteFile.LocalPath = localCurrentPath + "\\" + remoteFile.Name;
                remoteFile.RemotePath = remoteFileManager.CurrentPath + "/" + remoteFile.Name;
                if (!remoteFile.IsDirectory)
                {
                    // An existing local file or folder asks for confirmation for each item
                    // separately. Cancel skips only that item.
                    if (File.Exists(remoteFile.LocalPath))
                    {
                        if (MessageBox.Show("文件已存在，是否覆盖", "下载信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            remoteFileManager.DownloadFile(remoteFile);
                        }
                    }
                    else
                    {
                        remoteFileManager.DownloadFile(remoteFile);
                    }
                }
                else
                {
                    if (Directory.Exists(remoteFile.LocalPath))
                    {
                        if (MessageBox.Show("文件已存在，是否覆盖", "下载信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            // Folders are downloaded by their two paths rather than as a
                            // SystemFile.
                            remoteFileManager.DownloadDirectories(remoteFile.RemotePath, remoteFile.LocalPath);
                        }
                    }
                    else
                    {
                        remoteFileManager.DownloadDirectories(remoteFile.RemotePath, remoteFile.LocalPath);
                    }

                }
            }
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // Going up is disabled at the virtual root.
            if ((@"\").Equals(localCurrentPath))
                return;
            string fullName;
            DirectoryInfo directoryInfo = new DirectoryInfo(localCurrentPath);
            // A drive root has no parent, so going up from C:\ returns to the virtual root. Going
            // up from C:\Temp leads to C:\.
            if (directoryInfo.Parent == null)
            {
                fullName = @"\";
            }
            else
            {
                fullName = directoryInfo.Parent.FullName;
            }
            LoadLocalList(fullName);
            if (localCurrentPath == "\\")
            {
                ComboLocalDisk.Text = "本地计算机";
            }
            else
            {
                ComboLocalDisk.Text = localCurrentPath;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((@"\").Equals(localCurrentPath))
                return;
            if (LocalDataGrid.SelectedItems.Count == 0)
                return;
            if (MessageBox.Show("您是否确定要删除？", "删除", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                try
                {
                    // Directories are emptied by DeleteDirectories first, because
                    // DirectoryInfo.Delete() without the recursive flag fails on a non-empty
                    // folder. Any exception ends the loop, but the finally block still refreshes,
                    // so whatever was already deleted disappears from the grid.
                    foreach (SystemFile localFileInfo in LocalDataGrid.SelectedItems)
                    {
                        if (localFileInfo.IsDirectory)
                        {
                            DeleteDirectories(localFileInfo.FileInfo.FullName);
                            DirectoryInfo info = new DirectoryInfo(localFileInfo.FileInfo.FullName);
                            info.Delete();
                            continue;
                        }
                        localFileInfo.FileInfo.Delete();
                    }
                }
                catch (Exception err)
                {
                    Console.WriteLine(err);
                }
                finally
                {
                    LocalRefresh();
                }
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path"></param>
        private void DeleteDirectories(string path)
        {
            string[] strFiles = Directory.GetFiles(path);
            string[] directories = Directory.GetDirectories(path);
            foreach (var file in strFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                fileInfo.Delete();
            }

            foreach (var dic in directories)
            {
                DeleteDirectories(dic);
                DirectoryInfo info = new DirectoryInfo(dic);
                info.Delete();
            }
        }

        private void btnCreateDir_Click(object sender, RoutedEventArgs e)
        {
            if ((@"\").Equals(localCurrentPath))
                return;
            // The name dialog is shown modelessly and gets this view and the current path to work
            // in.
            FileNameWindow fileNameWindow = new FileNameWindow(this, localCurrentPath);
            fileNameWindow.Show();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if ((@"\").Equals(localCurrentPath))
                return;
            // Only the primary selected item is renamed; nothing happens if the selection is
            // empty.
            SystemFile localFileInfo = (SystemFile)LocalDataGrid.SelectedItem;
            if (localFileInfo == null)
                return;
            FileNameWindow fileNameWindow = new FileNameWindow(this, localCurrentPath, localFileInfo);
            fileNameWindow.Show();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LocalRefresh();
        }
        public void LocalRefresh()
        {
            // Re-reads the folder in localCurrentPath. At the virtual root this rebuilds the drive
            // list.
            LoadLocalList(localCurrentPath);
        }
        /// <summary>
        /// Any IO error, such as access being denied, is shown. If it happens after Clear, the
        /// grid is left partly filled, and localCurrentPath already points at the new folder.
        /// </summary>
        public void LoadLocalList(string path = @"\")
        {
            try
            {
                // The sentinel path delegates to listRoot, which also clears and refills the drive
                // combo list.
                if (@"\".Equals(path))
                {
                    listRoot();
                    return;
                }
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                LocalFileList.Clear();
                // The current path is recorded before listing, so after a failure it already
                // points at the new folder.
                localCurrentPath = directoryInfo.FullName;

                // Folders come first, then files, each sorted by Name with the default string
                // comparer.
                foreach (var dic in directoryInfo.GetDirectories().OrderBy(d => d.Name))
                {
                    // The enum values are compared boxed: masking keeps only one flag. For
                    // example, Directory|Hidden masked with Hidden equals Hidden, so that folder
                    // is skipped. Hidden and system files are not filtered.
                    if (object.Equals(dic.Attributes & FileAttributes.System, FileAttributes.System) ||
                        object.Equals(dic.Attributes & FileAttributes.Hidden, FileAttributes.Hidden))
                    {
                        continue;
                    }
                    LocalFileList.Add(new SystemFile()
                    {
                        FileInfo = dic,
                        Icon = FileSystemManager.GetImageSource(dic.FullName, FileSystemManager.ItemState.Opened),
                        FullName = dic.FullName,
                        Name = dic.Name,
                        Size = "",
                        IsDirectory = true,
                        Type = typeName(dic.FullName)
                    });
                }
                foreach (var file in directoryInfo.GetFiles().OrderBy(d => d.Name))
                {
                    LocalFileList.Add(new SystemFile()
                    {
                        FileInfo = file,
                        Icon = FileSystemManager.GetImageSource(file.FullName),
                        FullName = file.FullName,
                        Name = file.Name,
                        IsDirectory = false,
                        Size = StringUtils.formatSize(file.Length),
                        Type = typeName(file.FullName)
                    });
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "系统提示"); }
        }
        private void UploadBtn_Click(object sender, RoutedEventArgs e)
        {
            if ((@"\").Equals(localCurrentPath))
                return;

            // Uploads need both a real local folder and a connection.
            if (!IsConnected)
            {
                MessageBox.Show("请先连接并加载远端计算机文件列表。");
                return;
            }
            foreach (SystemFile localFileInfo in LocalDataGrid.SelectedItems)
            {
                // The top-level remote path is the current remote folder plus "/" and the name.
                // LocalPath comes from FullName, which only entries built by LoadLocalList set.
                localFileInfo.RemotePath = RemoteFileManager.CurrentPath + "/" + localFileInfo.Name;
                localFileInfo.LocalPath = localFileInfo.FullName;
                if (localFileInfo.IsDirectory)
                {
                    // Folders are walked locally and become one upload per file. Single files go
                    // straight to the manager.
                    UploadDirectories(localFileInfo.LocalPath, localFileInfo.RemotePath);
                }
                else
                {
                    RemoteFileManager.UploadFile(localFileInfo);
                }
            }
        }

        //上传文件夹
        private void UploadDirectories(string localPath, string remotePath)
        {
            string[] filePaths = Directory.GetFiles(localPath);
            string[] directoryPaths = Directory.GetDirectories(localPath);
            foreach (var path in filePaths)
            {
                FileInfo fileInfo = new FileInfo(path);
                SystemFile serverFileInfo = new SystemFile()
                {
                    FileInfo = fileInfo,
                    Icon = FileSystemManager.GetImageSource(fileInfo.FullName),
                    Type = typeName(fileInfo.FullName),
                    FullName = fileInfo.FullName,
                    Name = fileInfo.Name,
                    Size = StringUtils.formatSize(fileInfo.Length),
                    RemotePath = remotePath + "\\" + fileInfo.Name,
                    LocalPath = fileInfo.FullName,
                    IsDirectory = false
                };
                RemoteFileManager.UploadFile(serverFileInfo);
            }

            foreach (var path in directoryPaths)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                UploadDirectories(directoryInfo.FullName, remotePath + "\\" + directoryInfo.Name);

            }
        }
        #endregion

        #region 传输逻辑

        /// <summary>
        /// Returns null until the action queued by InnerConnect has run.
        /// </summary>
        private RemoteFileManager RemoteFileManager
        {
            get
            {
                return remoteFileManager;
            }
        }

        private void RemoteDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SystemFile selectedItem = RemoteDataGrid.SelectedItem as SystemFile;
            if (selectedItem == null)
                return;
            // Only folders load a new listing; files leave the list as it is. The combo text is
            // updated in both cases from CurrentPath.
            if (selectedItem.IsDirectory)
            {
                RemoteFileManager.FileItemList.Clear();
                RemoteFileManager.LoadList(selectedItem.FullName);
            }
            if (remoteFileManager.CurrentPath == "/")
            {
                ComboRemoteDisk.Text = "远程计算机";
            }
            else
            {
                ComboRemoteDisk.Text = remoteFileManager.CurrentPath;
            }
        }

        private void RemoteFile_CreateDir(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
                return;
            // The name dialog gets the manager so it can act on the remote folder.
            FileNameWindow fileNameWindow = new FileNameWindow(RemoteFileManager);
            fileNameWindow.Show();
        }

        private void PropertyMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void RemoteFile_Rename(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsConnected || RemoteFileManager.IsWindowsRoot)
                return;
            SystemFile selectedItem = (SystemFile)RemoteDataGrid.SelectedItem;
            FileNameWindow fileNameWindow = new FileNameWindow(RemoteFileManager, selectedItem);
            fileNameWindow.Show();
        }

        private void RemoteFile_Disconnect(object sender, System.Windows.RoutedEventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Created on first use and then reused. Its title is the device name and its owner is the
        /// main window. The cancel callback reads uFileManagerTaskID when cancel is pressed, so it
        /// ends the latest task.
        /// </summary>
        private LoadingWindow LoadingWindow
        {
            get
            {
                if (loadingWnd == null)
                {
                    loadingWnd = new LoadingWindow(device.Name);
                    loadingWnd.CancelCallback = () =>
                    {
                        AgentService.Instance.UninitRemoteFileManager(uFileManagerTaskID);
                    };
                    loadingWnd.Owner = App.Instance.xMainWindow;
                }
                return loadingWnd;
            }
        }

        private void RemoteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Without the file-transfer permission only a message is shown. With a stored
            // authorization code the connection starts at once. Otherwise the split button's menu
            // opens so the user can choose between request and auth-code loading.
            if (!XTGlobals.Permission.has(model.Permission.FILE_TRANSFER))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            if (!String.IsNullOrEmpty(device.Authorize))
            {
                loadByAuthcode();
                return;
            }
            SplitButton button = sender as SplitButton;
            button.ContextMenu.IsOpen = true;
        }

        private void RemoteFile_Request(object sender, RoutedEventArgs e)
        {
            if (!XTGlobals.Permission.has(model.Permission.FILE_TRANSFER))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            //第三方控制界面
            uFileManagerTaskID = AgentService.Instance.InitRemoteFileManager(device.JID, "");
            LoadingWindow.setTips("请稍候，正在连接...");
            LoadingWindow.xShow();
        }

        private void RemoteFile_Load(object sender, RoutedEventArgs e)
        {
            if (!XTGlobals.Permission.has(model.Permission.FILE_TRANSFER))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            RemoteFileByAuthcode();
        }


        //请求获取远端计算机的文件信息
        public void RemoteFileByAuthcode()
        {
            // A stored code skips the dialog. Otherwise the AuthWindow calls loadByAuthcode when
            // confirmed, and cancelling does nothing.
            if (!String.IsNullOrEmpty(device.Authorize))
            {
                loadByAuthcode();
                return;
            }
            authWnd = new AuthWindow(device);
            authWnd.Callback = loadByAuthcode;
            authWnd.CancelCallback = () =>
            {
            };
            authWnd.Owner = App.Instance.xMainWindow;
            authWnd.xShow();
        }

        //讲用户输入的Authorize认证码给到底层解析
        private void loadByAuthcode()
        {
            // The auth dialog is closed first so that updateTips sends later messages to the
            // loading window.
            if (authWnd != null && authWnd.IsVisible)
                authWnd.xClose();
            // The task is started only when a code is present; setTips also shows the loading
            // window when it is hidden, so progress, errors and cancel go through it.
            if (!String.IsNullOrEmpty(device.Authorize))
            {
                uFileManagerTaskID = AgentService.Instance.InitRemoteFileManager(device.JID, device.Authorize);
                LoadingWindow.setTips("请稍候，正在连接...");
            }
        }

        private void updateTips(String text)
        {
            // The auth window takes priority while it is visible, then the loading window. When
            // neither is visible the text is dropped.
            if (authWnd != null && authWnd.IsVisible)
            {
                authWnd.setTips(text);
                return;
            }
            if (LoadingWindow != null && LoadingWindow.IsVisible)
            {
                LoadingWindow.setTips(text);
            }
        }
        public void onRemoteFileResponse(string fulljid, uint taskid, int response, IntPtr data)
        {
            // Responses for any task other than the current one are ignored. The meaning of data
            // depends on the response: an ANSI string for AUTHORIZED and REQUEST_ACCEPT, and a
            // 32-bit integer for INNER_INIT.
            if (uFileManagerTaskID != taskid)
                return;
            switch ((RemoteFileResponse)response)
            {
                case RemoteFileResponse.DATA:
                case RemoteFileResponse.ESTABISHED:
                case RemoteFileResponse.DATA_CHANNEL_ESTABISH:
                    {
                        break;
                    }
                case RemoteFileResponse.UNAUTHORIZE:
                    {
                        // A mobile device is handed to the roster's mobile authentication after
                        // the loading window closes.
                        if (device.IsMobile)//异常情况
                        {
                            LoadingWindow.xClose();
                            App.Roster.MobileAuth(device);
                            return;
                        }
                        // device.Key is cleared and the user is asked to enter the code again.
                        device.Key = "";
                        updateTips("授权码错误，重新输入");
                        break;
                    }
                case RemoteFileResponse.UNAVAILABLE:
                    {
                        updateTips("用户处于离线状态，请稍后重试。");
                        break;
                    }
                case RemoteFileResponse.AUTHORIZED://当前认证通过，可登陆远程Device
                    {
                        InnerKey = Marshal.PtrToStringAnsi(data);
                        // AUTHORIZED replaces the token only when a non-empty key arrives.
                        // REQUEST_ACCEPT stores it unconditionally.
                        if (!String.IsNullOrEmpty(InnerKey))
                        {
                            device.Token = InnerKey;
                        }
                        updateTips("认证成功，正在连接...");
                        break;
                    }
                case RemoteFileResponse.INNER_INIT:
                    {
                        InnerSrvPort = Marshal.ReadInt32(data);
                        //远程访问的业务初始化
                        onConnect();
                        InnerConnect(InnerSrvPort);
                        break;
                    }
                case RemoteFileResponse.REQUEST_ACCEPT:
                    {
                        InnerKey = Marshal.PtrToStringAnsi(data);
                        device.Token = InnerKey;
                        updateTips("对方接受请求，正在连接...");
                        break;
                    }
                case RemoteFileResponse.REQUEST_REFUSED:
                    {
                        updateTips("对方拒绝了你的请求");
                        break;
                    }
                case RemoteFileResponse.REQUEST_TIMEOUT:
                    {
                        updateTips("连接超时，请稍后重试");
                        break;
                    }
                // Both a stream disconnect and a session termination end the same way.
                case RemoteFileResponse.STREAM_DISCONNECT:
                    {
                        onDisconnect();
                        break;
                    }
                case RemoteFileResponse.SESSION_TERMINATE:
                    {
                        onDisconnect();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void InnerConnect(int port)
        {
            // Runs on the UI thread because it binds controls. Each connection creates a new
            // manager for the current task, registers it with FileTransferView, binds the grid and
            // combo to its collections, and loads the initial listing with a null path.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                remoteFileManager = new RemoteFileManager(this, device, uFileManagerTaskID);
                FileTransferView.Init(device, remoteFileManager);
                RemoteDataGrid.ItemsSource = remoteFileManager.FileItemList;
                ComboRemoteDisk.ItemsSource = remoteFileManager.ComboRemoteFiles;
                remoteFileManager.LoadList(null);
            }
            ));
        }
        #endregion

        #region 断开管理

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        private void onConnect()
        {
            // The flag is set immediately, while the panel swap is queued on the UI thread.
            isConnected = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                RemoteFileOptPanel.Visibility = System.Windows.Visibility.Visible;
                RemoteFileLoadPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            ));
            if (authWnd != null && LoadingWindow.IsVisible)
            {
                authWnd.xClose();
            }
            if (LoadingWindow != null && LoadingWindow.IsVisible)
            {
                LoadingWindow.xClose();
            }
        }

        private void onDisconnect()
        {
            // The flag is cleared at once. The panel swap, list clearing and manager disconnect
            // are queued on the UI thread, and the manager object itself is kept.
            isConnected = false;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                RemoteFileOptPanel.Visibility = System.Windows.Visibility.Collapsed;
                RemoteFileLoadPanel.Visibility = System.Windows.Visibility.Visible;

                if (remoteFileManager != null)
                {
                    remoteFileManager.FileItemList.Clear();
                    remoteFileManager.Disconnect();
                }
            }
            ));
        }

        public void Disconnect()
        {
            // Does nothing when not connected. Otherwise it only asks the agent to end the task.
            // The state change arrives later as STREAM_DISCONNECT or SESSION_TERMINATE, which
            // leads to onDisconnect.
            if (!IsConnected)
                return;

            AgentService.Instance.UninitRemoteFileManager(uFileManagerTaskID);
        }

        #endregion

        private void ComboLocalDisk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // listRoot clears ComboLocalFiles, which resets the selection to null; the null check
            // makes that change a no-op. Choosing the already selected drive raises no event.
            SystemFile selectedItem = ComboLocalDisk.SelectedItem as SystemFile;
            if (selectedItem == null || selectedItem.FileInfo == null)
                return;
            if (!selectedItem.IsDirectory)
                return;
            DirectoryInfo directoryInfo = selectedItem.FileInfo as DirectoryInfo;
            LoadLocalList(directoryInfo.FullName);
        }

        private void ComboRemoteDisk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the chosen remote folder by its FullName. The combo text is not changed here.
            SystemFile selectedItem = this.ComboRemoteDisk.SelectedItem as SystemFile;
            if (selectedItem == null)
                return;
            if (selectedItem.IsDirectory)
            {
                RemoteFileManager.FileItemList.Clear();
                RemoteFileManager.LoadList(selectedItem.FullName);
            }
        }
    }
}
