#pragma warning disable SYSLIB0014
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IXSALIA.linux;
using IXSALIA.util;

namespace IXSALIA.device
{
    /// <summary>
    /// FTP on the engine's inner port, signed in with the device token.
    /// </summary>
    public class RemoteFileManager : IRemoteFileManager
    {
        // "drwxr-xr-x 1 owner group 0 Jan 01 12:00 name" or "01-01-24  12:00PM  <DIR>  name"
        private static Regex UNIX_LINE = new Regex(@"^([dl-])\S*\s+\d+\s+\S+\s+\S+\s+(\d+)\s+\S+\s+\S+\s+\S+\s(.+)$");
        private static Regex DOS_LINE = new Regex(@"^\S+\s+\S+\s+(<DIR>|\d+)\s+(.+)$");

        private FileView fileView;
        private Device device;
        private Queue<SystemFile> taskQueue = new Queue<SystemFile>();
        private bool taskIsRunning, isLocalRefresh, isRemoteRefresh;

        public uint SessionID { get; set; }

        public Collection<SystemFile> FileTransferList { get; set; }

        public ICollection<SystemFile> FileItemList = new ObservableCollection<SystemFile>();
        public ICollection<SystemFile> ComboRemoteFiles = new ObservableCollection<SystemFile>();

        public string RootPath = "/";

        public string CurrentPath { get; set; }

        public string ParentPath
        {
            get
            {
                int index = CurrentPath.LastIndexOf("/");
                return index > 0 ? CurrentPath.Substring(0, index) : RootPath;
            }
        }

        /// <summary>
        /// The root lists the remote drives.
        /// </summary>
        public bool IsWindowsRoot
        {
            get { return RootPath.Equals(CurrentPath); }
        }

        public RemoteFileManager(FileView fileView, Device device, uint sessionId)
        {
            this.fileView = fileView;
            this.device = device;
            this.SessionID = sessionId;
            this.FileTransferList = new ObservableCollection<SystemFile>();
        }

        private string getAuthcode(string path)
        {
            return StringUtils.hash(this.SessionID.ToString() + path);
        }

        private FtpWebRequest createRequest(string path, string method)
        {
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Uri.EscapeDataString(parts[i]);
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://127.0.0.1:" + fileView.InnerSrvPort + String.Join("/", parts));
            request.Method = method;
            request.Credentials = new NetworkCredential(device.Token, getAuthcode(path));
            request.KeepAlive = false;
            request.UseBinary = true;
            return request;
        }

        private void execute(string path, string method, string renameTo = null)
        {
            FtpWebRequest request = createRequest(path, method);
            if (renameTo != null)
            {
                request.RenameTo = renameTo;
            }
            request.GetResponse().Close();
        }

        /// <summary>
        /// The folder's entries without "." and ".."; icons are set by the caller on the UI thread.
        /// </summary>
        private List<SystemFile> list(string path)
        {
            List<SystemFile> files = new List<SystemFile>();
            string folder = path.TrimEnd('/');
            using (WebResponse response = createRequest(folder + "/", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Match unix = UNIX_LINE.Match(line);
                    Match dos = DOS_LINE.Match(line);
                    SystemFile file = new SystemFile();
                    if (unix.Success && unix.Groups[1].Value != "l")
                    {
                        file.IsDirectory = unix.Groups[1].Value == "d";
                        file.TotalSize = long.Parse(unix.Groups[2].Value);
                        file.Name = unix.Groups[3].Value;
                    }
                    else if (!unix.Success && dos.Success)
                    {
                        file.IsDirectory = dos.Groups[1].Value == "<DIR>";
                        file.TotalSize = file.IsDirectory ? 0 : long.Parse(dos.Groups[1].Value);
                        file.Name = dos.Groups[2].Value;
                    }
                    if (file.Name == null || ".".Equals(file.Name) || "..".Equals(file.Name))
                    {
                        continue;
                    }
                    file.FullName = folder + "/" + file.Name;
                    file.Size = file.IsDirectory ? "" : StringUtils.formatSize(file.TotalSize);
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// null lists the root (the drives). CurrentPath names the folder before its entries arrive.
        /// </summary>
        public void LoadList(string path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RootPath;
            }
            this.CurrentPath = path;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    List<SystemFile> files = list(path);
                    fileView.Dispatcher.Invoke(new Action(() =>
                    {
                        if (IsWindowsRoot)
                        {
                            ComboRemoteFiles.Clear();
                        }
                        foreach (SystemFile file in files)
                        {
                            string type = "";
                            file.Icon = file.IsDirectory ? FileSystemManager.GetFolderImageSource(file.Name, ref type) : FileSystemManager.GetFileImageSource(file.Name, ref type);
                            file.Type = type;
                            FileItemList.Add(file);
                            if (IsWindowsRoot)
                            {
                                ComboRemoteFiles.Add(file);
                            }
                        }
                    }));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            });
        }

        public void RemoteRefresh()
        {
            fileView.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.FileItemList.Clear();
                this.LoadList(CurrentPath);
            }));
        }

        /// <summary>
        /// Drops the waiting tasks; the running one ends with the connection.
        /// </summary>
        public void Disconnect()
        {
            lock (taskQueue)
            {
                foreach (SystemFile task in taskQueue)
                {
                    task.Status = SSHFileManager.STATUS_CANCEL;
                    task.Title = "已取消";
                }
                taskQueue.Clear();
            }
        }

        /// <summary>
        /// Folders are deleted with their contents.
        /// </summary>
        public void DeleteFile(SystemFile remoteFile)
        {
            try
            {
                if (remoteFile.IsDirectory)
                {
                    foreach (SystemFile file in list(remoteFile.FullName))
                    {
                        DeleteFile(file);
                    }
                    execute(remoteFile.FullName, WebRequestMethods.Ftp.RemoveDirectory);
                }
                else
                {
                    execute(remoteFile.FullName, WebRequestMethods.Ftp.DeleteFile);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void CreateDirectory(string name)
        {
            try
            {
                execute(CurrentPath.TrimEnd('/') + "/" + name, WebRequestMethods.Ftp.MakeDirectory);
                this.RemoteRefresh();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void Rename(string newname, SystemFile file)
        {
            try
            {
                execute(file.FullName, WebRequestMethods.Ftp.Rename, newname);
                this.RemoteRefresh();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Queues one download per file of the remote folder and its subfolders.
        /// </summary>
        public void DownloadDirectories(string remotePath, string localPath)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Directory.CreateDirectory(localPath);
                    foreach (SystemFile file in list(remotePath))
                    {
                        if (file.IsDirectory)
                        {
                            DownloadDirectories(file.FullName, localPath + "\\" + file.Name);
                            continue;
                        }
                        file.RemotePath = file.FullName;
                        file.LocalPath = localPath + "\\" + file.Name;
                        fileView.Dispatcher.BeginInvoke(new Action(() => DownloadFile(file)));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            });
        }

        public void DownloadFile(SystemFile remoteFile)
        {
            enqueue(remoteFile, SSHFileManager.STATUS_DOWNLOAD, "等待下载");
        }

        public void UploadFile(SystemFile localFile)
        {
            enqueue(localFile, SSHFileManager.STATUS_UPLOAD, "等待上传");
        }

        /// <summary>
        /// A row still waiting is not queued twice; a finished or failed row is queued again.
        /// </summary>
        private void enqueue(SystemFile task, string status, string title)
        {
            if (FileTransferList.Contains(task))
            {
                if (status.Equals(task.Status))
                {
                    return;
                }
                FileTransferList.Remove(task);
            }
            task.Status = status;
            task.Title = title;
            FileTransferList.Add(task);
            lock (taskQueue)
            {
                taskQueue.Enqueue(task);
                if (!taskIsRunning)
                {
                    taskIsRunning = true;
                    Thread thread = new Thread(runTasks);
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// The one worker: runs the queue in order, skipping cancelled rows, then refreshes each side once.
        /// </summary>
        private void runTasks()
        {
            while (true)
            {
                SystemFile task;
                lock (taskQueue)
                {
                    if (taskQueue.Count == 0)
                    {
                        taskIsRunning = false;
                        break;
                    }
                    task = taskQueue.Dequeue();
                }
                if (SSHFileManager.STATUS_UPLOAD.Equals(task.Status))
                {
                    isRemoteRefresh = true;
                    transfer(task, true);
                }
                else if (SSHFileManager.STATUS_DOWNLOAD.Equals(task.Status))
                {
                    isLocalRefresh = true;
                    transfer(task, false);
                }
            }
            if (isRemoteRefresh)
            {
                isRemoteRefresh = false;
                RemoteRefresh();
            }
            if (isLocalRefresh)
            {
                isLocalRefresh = false;
                fileView.Dispatcher.BeginInvoke(new Action(() => fileView.LocalRefresh()));
            }
        }

        private void transfer(SystemFile task, bool upload)
        {
            string remoteName = task.RemotePath.Replace("\\", "/");
            string action = upload ? "上传" : "下载";
            task.Status = upload ? SSHFileManager.STATUS_UPLOADING : SSHFileManager.STATUS_DOWNLOADING;
            task.Title = "开始" + action;
            try
            {
                if (upload)
                {
                    createDirectories(remoteName.Substring(0, remoteName.LastIndexOf("/")));
                }
                FtpWebRequest request = createRequest(remoteName, upload ? WebRequestMethods.Ftp.UploadFile : WebRequestMethods.Ftp.DownloadFile);
                using (FileStream local = new FileStream(task.LocalPath, upload ? FileMode.Open : FileMode.Create))
                {
                    WebResponse response = upload ? null : request.GetResponse();
                    using (Stream remote = upload ? request.GetRequestStream() : response.GetResponseStream())
                    {
                        Stream input = upload ? local : remote;
                        Stream output = upload ? remote : local;
                        long total = upload ? local.Length : task.TotalSize;
                        long done = 0, before = 0;
                        DateTime start = DateTime.Now, tick = start;
                        byte[] buffer = new byte[65536];
                        int count;
                        while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (SSHFileManager.STATUS_CANCEL.Equals(task.Status))
                            {
                                request.Abort();
                                break;
                            }
                            output.Write(buffer, 0, count);
                            done += count;
                            if ((DateTime.Now - tick).TotalSeconds >= 1)
                            {
                                TimeSpan timeSpend = DateTime.Now - start;
                                task.SpendTime = timeSpend.ToString(timeSpend.Hours > 0 ? @"hh\:mm\:ss" : @"mm\:ss");
                                task.Speed = StringUtils.formatSize((long)((done - before) / (DateTime.Now - tick).TotalSeconds)) + "/s";
                                task.Title = action + "(" + (total > 0 ? done * 100 / total : 100) + "%)";
                                before = done;
                                tick = DateTime.Now;
                            }
                        }
                    }
                    if (!SSHFileManager.STATUS_CANCEL.Equals(task.Status))
                    {
                        (response ?? request.GetResponse()).Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                if (!SSHFileManager.STATUS_CANCEL.Equals(task.Status))
                {
                    task.Status = upload ? SSHFileManager.STATUS_UPLOAD_FAIL : SSHFileManager.STATUS_DOWNLOAD_FAIL;
                    task.Title = action + "失败";
                    return;
                }
            }
            if (SSHFileManager.STATUS_CANCEL.Equals(task.Status))
            {
                fileView.Dispatcher.Invoke(new Action(() => FileTransferList.Remove(task)));
            }
            else
            {
                task.Status = SSHFileManager.STATUS_COMPLETE;
                task.Title = action + "完成";
            }
        }

        /// <summary>
        /// Creates each level of a remote folder below its drive; MKD on a level that exists fails and is ignored.
        /// </summary>
        private void createDirectories(string path)
        {
            string[] parts = path.Split('/');
            string current = "";
            for (int i = 1; i < parts.Length; i++)
            {
                current += "/" + parts[i];
                if (i == 1)
                {
                    continue;
                }
                try
                {
                    execute(current, WebRequestMethods.Ftp.MakeDirectory);
                }
                catch (WebException)
                {
                }
            }
        }
    }
}
