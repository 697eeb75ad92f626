/*
 * Browses and transfers files on a remote host through an SFTP client that is handed in already
 * built. Directory listings run asynchronously, and their results are turned into SystemFile
 * entries on the UI dispatcher, which fill an observable list for the view. Uploads and downloads
 * are queued as SystemFile tasks in a synchronized queue. A single background STA worker drains
 * that queue one task at a time; it starts on the first enqueue and returns once the queue is
 * empty. Each transfer is tracked by a status string and a one-second timer that publishes
 * progress, speed and elapsed time, and after a batch the remote list, the local view, or both are
 * refreshed.
 */
using Microsoft.Win32;
using System;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Threading;
using System.Collections.ObjectModel;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Renci.SshNet.Common;
using System.Collections.Generic;

namespace IXSALIA.linux
{
    using IXSALIA.device;
    using IXSALIA.util;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows.Media;

    /// <summary>
    /// Serves one session, whose SessionID is mixed into getAuthcode, over the SftpClient passed to
    /// the constructor.
    /// </summary>
    public class SSHFileManager : IRemoteFileManager
    {
        /// <summary>
        /// Status strings drive each task's life cycle. DownloadFile and UploadFile set download or
        /// upload while the task waits, and the worker sets downloading or uploading. A transfer
        /// ends in complete, in a fail status, or in removal from the list when cancel was set.
        /// They are compared with Equals, so the exact text matters.
        /// </summary>
        public static string STATUS_DOWNLOAD = "download";
        public static string STATUS_DOWNLOADING = "downloading";
        public static string STATUS_UPLOAD = "upload";
        public static string STATUS_UPLOADING = "uploading";
        public static string STATUS_CANCEL = "cancel";
        public static string STATUS_COMPLETE = "complete";
        public static string STATUS_DOWNLOAD_FAIL = "download_fail";
        public static string STATUS_UPLOAD_FAIL = "upload_fail";

        /// <summary>
        /// May be null; LocalRefresh checks it before calling into the view.
        /// </summary>
        private SSHFileView fileView;
        private Device device;
        private SftpClient sftp;
        /// <summary>
        /// Used when LoadList gets no path and as the fallback result of ParentPath.
        /// </summary>
        public string RootPath = "/";

        public uint SessionID { get; set; }

        /// <summary>
        /// Entries are added from the caller's thread in DownloadFile and UploadFile, but are
        /// removed only through the dispatcher in removeFromFileTransferList.
        /// </summary>
        public Collection<SystemFile> FileTransferList { get; set; }

        public string CurrentPath { get; set; }

        /// <summary>
        /// Derives the parent by cutting CurrentPath at its last slash, so CurrentPath must be
        /// non-null and, past three characters, contain a slash. For "/home/user" the cut gives
        /// "/home". For "/home" or "/" it gives an empty string, so RootPath is returned.
        /// </summary>
        public string ParentPath
        {
            get
            {
                // Paths of two or three characters, such as "/a" or "/ab", go straight to RootPath
                // without cutting.
                if (this.CurrentPath.Length <= 3 && this.CurrentPath.Length > 1)
                {
                    return this.RootPath;
                }
                else
                {
                    string parent = this.CurrentPath.Substring(0, this.CurrentPath.LastIndexOf("/"));
                    if (!string.IsNullOrEmpty(parent))
                    {
                        return parent;
                    }
                    else
                    {
                        return this.RootPath;
                    }
                }

            }
        }

        /// <summary>
        /// Cleared and filled only on the dispatcher thread, in RemoteRefresh and in LoadList's
        /// listing callback.
        /// </summary>
        public ICollection<SystemFile> FileItemList = new ObservableCollection<SystemFile>();
        public List<SystemFile> ComboRemoteFiles = new List<SystemFile>();
        /// <summary>
        /// Synchronized because tasks are enqueued from the caller's thread and dequeued on the
        /// worker thread.
        /// </summary>
        private Queue taskQueue = Queue.Synchronized(new Queue());

        /// <summary>
        /// Only stores the collaborators; no connection is opened here, and every listing and
        /// transfer uses this sftp instance as given.
        /// </summary>
        public SSHFileManager(SSHFileView fileView, Device device, uint sessionId, SftpClient sftp)
        {
            this.fileView = fileView;
            this.device = device;
            this.SessionID = sessionId;
            this.sftp = sftp;
            this.FileTransferList = new ObservableCollection<SystemFile>();
        }

        public void LocalRefresh()
        {
            // BeginInvoke returns at once, so the worker thread that calls this from RunTask does
            // not wait for the view to reload.
            App.Instance.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    if (this.fileView != null)
                    {
                        this.fileView.LocalRefresh();
                    }
                    }), null);
        }
        public void RemoteRefresh()
        {
            // The clear and the start of the new listing both happen on the dispatcher. Entries
            // then arrive later from LoadList's callback for the path stored in CurrentPath.
            App.Instance.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    this.FileItemList.Clear();
                    this.LoadList(CurrentPath);
                }), null);
        }

        public void Disconnect()
        {
            // Drops only the tasks still waiting in the queue; a transfer already running
            // continues, and the sftp client is left as it is.
            if (taskIsRunning)
            {
                taskQueue.Clear();
            }
        }


        /// <summary>
        /// CurrentPath is set before the listing completes, so ParentPath and RemoteRefresh see the
        /// new path even if the listing then fails. Nothing is cleared here; a caller that does not
        /// clear FileItemList first, as RemoteRefresh does, gets the new entries appended.
        /// </summary>
        public void LoadList(String path = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RootPath;
            }
            this.CurrentPath = path;
            try
            {
                // The callback runs when the server answers, off the UI thread; path is passed
                // along as the async state object.
                sftp.BeginListDirectory(path, delegate(IAsyncResult result)
                {
                    IEnumerable<Renci.SshNet.Sftp.SftpFile> files;
                    try
                    {
                        // Server errors such as a missing folder or denied permission surface here
                        // and are only logged, which leaves FileItemList untouched (already empty
                        // when called through RemoteRefresh).
                        files = sftp.EndListDirectory(result);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return;
                    }
                    // Invoke blocks the callback until the entries are added, because FileItemList
                    // is an ObservableCollection that the view watches on the UI thread.
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (Renci.SshNet.Sftp.SftpFile file in files)
                        {
                            // The listing includes the "." and ".." entries, which are never
                            // shown.
                            if (".".Equals(file.Name) || "..".Equals(file.Name))
                            {
                                continue;
                            }
                            else if (file.IsDirectory)
                            {
                                String type = "";
                                // The ref argument receives the type text that goes into the
                                // entry's Type.
                                ImageSource imgicon = FileSystemManager.GetFolderImageSource(file.FullName, ref type);
                                SystemFile systemFile = new SystemFile()
                                {
                                    Icon = imgicon,
                                    FullName = file.FullName,
                                    Name = file.Name,
                                    IsDirectory = true,
                                    Type = type
                                };

                                this.FileItemList.Add(systemFile);

                            }
                            else if (file.IsRegularFile)
                            {
                                String type = "";
                                ImageSource imgicon = null;
                                // A failed icon lookup is swallowed and leaves Icon null, so one
                                // odd file does not stop the rest of the folder from listing.
                                try
                                {
                                    imgicon = FileSystemManager.GetFileImageSource(file.FullName, ref type);
                                }
                                catch (Exception e)
                                {
                                }
                                SystemFile systemFile = new SystemFile()
                                {
                                    Icon = imgicon,
                                    FullName = file.FullName,
                                    Name = file.Name,
                                    Size = StringUtils.formatSize(file.Length),
                                    IsDirectory = false,
                                    TotalSize = file.Length,
                                    Type = type
                                };
                                this.FileItemList.Add(systemFile);
                            }
                        }
                    }));
                }, path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// 批量下载文件夹。 
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        public void DownloadDirectories(String remotePath, String localPath)
        {

            // A null or empty remote path returns without doing anything, creating no local
            // folder.
            if (string.IsNullOrEmpty(remotePath))
            {
                return;
            }
            try
            {
                // Inside the try: this also runs in a subfolder's listing callback, where an
                // uncaught error (a read-only folder, a name Windows refuses) would end the process.
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
                // Each subfolder starts its own asynchronous listing, so files from different
                // folders are queued in whatever order those listings complete, not in tree order.
                sftp.BeginListDirectory(remotePath, delegate(IAsyncResult result)
                {
                    IEnumerable<Renci.SshNet.Sftp.SftpFile> files;
                    try
                    {
                        files = sftp.EndListDirectory(result);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        return;
                    }

                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (Renci.SshNet.Sftp.SftpFile file in files)
                        {

                            // Skips "." and ".." so the recursion does not revisit the same folder
                            // or its parent.
                            if (!".".Equals(file.Name) && !"..".Equals(file.Name))
                            {
                                if (file.IsDirectory)
                                {
                                    // Local paths are joined with a backslash: remote folder
                                    // "/a/b" copied under "C:\d" becomes "C:\d\b", which the
                                    // recursive call creates before listing.
                                    DownloadDirectories(file.FullName, localPath + "\\" + file.Name);

                                }
                                else if (file.IsRegularFile)
                                {
                                    String type = "";
                                    ImageSource imgicon = null;
                                    // As in LoadList, a failed icon lookup leaves Icon null, so the
                                    // rest of the folder is still queued.
                                    try
                                    {
                                        imgicon = FileSystemManager.GetFileImageSource(file.FullName, ref type);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    SystemFile systemFile = new SystemFile()
                                    {
                                        Icon = imgicon,
                                        FullName = file.FullName,
                                        Name = file.Name,
                                        Size = StringUtils.formatSize(file.Length),
                                        TotalSize = file.Length,
                                        IsDirectory = false,
                                        Type = type
                                    };
                                    // download reads RemotePath and LocalPath, not FullName.
                                    // Folders themselves are never queued, only created locally.
                                    systemFile.RemotePath = file.FullName;
                                    systemFile.LocalPath = localPath + "\\" + file.Name;
                                    // Runs on the dispatcher thread here, so each enqueue and the
                                    // possible worker start happen there.
                                    DownloadFile(systemFile);
                                }
                            }
                        }
                    }));

                }, remotePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        #region TASKMANAGER

        /// <summary>
        /// Set before a worker thread is started, so later enqueues add to the running batch
        /// instead of starting a second worker. RunTask clears it once the queue is empty.
        /// </summary>
        private bool taskIsRunning;
        /// <summary>
        /// Set per task type during a batch, so the remote list is reloaded once after uploads and
        /// the local view once after downloads, rather than after every task.
        /// </summary>
        private Boolean isLocalRefresh, isRemoteRefresh;

        /// <summary>
        /// Runs on the one worker thread and takes tasks in a loop, so they run one at a time in
        /// queue order without the stack growing per task. When the queue is empty the flag is
        /// cleared and each needed refresh runs once.
        /// </summary>
        public void RunTask()
        {
            this.taskIsRunning = true;
            while (true)
            {
                if (taskQueue.Count == 0)
                {
                    // Cleared before the refreshes, so a task enqueued from here on starts a fresh
                    // worker.
                    this.taskIsRunning = false;
                    {
                        if (isRemoteRefresh)
                        {
                            isRemoteRefresh = false;
                            this.RemoteRefresh();
                        }
                        if (isLocalRefresh)
                        {
                            isLocalRefresh = false;
                            this.LocalRefresh();
                        }
                    }
                    // The batch ends here; a task queued after the flag was cleared starts its own
                    // worker.
                    return;
                }
                else
                {
                    // Dequeue returns object; anything that is not a SystemFile becomes null and
                    // is skipped.
                    SystemFile task = taskQueue.Dequeue() as SystemFile;
                    if (task != null)
                    {
                        if (STATUS_UPLOAD.Equals(task.Status))
                        {
                            isRemoteRefresh = true;
                            this.upload(task);
                        }
                        else if (STATUS_DOWNLOAD.Equals(task.Status))
                        {
                            isLocalRefresh = true;
                            this.download(task);
                        }
                        // Tasks whose status changed while they waited (for example to cancel) are
                        // skipped and the loop takes the next one.
                    }
                }
            }

        }

        /// <summary>
        /// Removes the entry only when its status is cancel; in any other status the entry stays in
        /// FileTransferList.
        /// </summary>
        public void CancelTaskOnFail(SystemFile task)
        {
            if (STATUS_CANCEL.Equals(task.Status))
            {
                removeFromFileTransferList(task);
            }
        }
        /// <summary>
        /// An entry already listed with status download is still waiting, so a second request for
        /// it is ignored. In any other status it is removed, then added back and queued again.
        /// </summary>
        public void DownloadFile(SystemFile remoteFile)
        {
            if (this.FileTransferList.Contains(remoteFile))
            {
                if (STATUS_DOWNLOAD.Equals(remoteFile.Status))
                {
                    return;
                }
                else
                {
                    this.removeFromFileTransferList(remoteFile);
                }
            }
            remoteFile.Status = STATUS_DOWNLOAD;
            remoteFile.Title = "等待下载";
            this.FileTransferList.Add(remoteFile);
            taskQueue.Enqueue(remoteFile);
            // Starts a worker only when none is running; otherwise the running loop picks the task
            // up.
            if (!taskIsRunning)
            {
                this.taskIsRunning = true;
                Thread thread = new Thread(RunTask);
                // The worker gets a single-threaded apartment before it starts, which
                // SetApartmentState requires.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        /// <summary>
        /// Hashes the session number's text followed by the path: session 7 and "/tmp" give the
        /// hash of "7/tmp".
        /// </summary>
        private string getAuthcode(string path)
        {
            return StringUtils.hash(this.SessionID.ToString() + path);
        }

        /// <summary>
        /// Invoke waits until the entry is gone, so this works the same from the worker thread or
        /// the UI thread.
        /// </summary>
        private void removeFromFileTransferList(SystemFile task)
        {
            App.Current.Dispatcher.Invoke(
                   new Action(() =>
                   {
                       FileTransferList.Remove(task);
                   }));
        }

        private void download(SystemFile task)
        {
            // Backslashes become forward slashes for the server, for example "\home\x.txt" becomes
            // "/home/x.txt".
            string remoteName = StringUtils.toUTF8(task.RemotePath.Replace("\\", "/"));
            task.Status = STATUS_DOWNLOADING;
            task.Title = "开始下载";
            Timer process = null;
            try
            {
                // FileMode.Create makes the local file or truncates an existing one before any
                // byte arrives.
                using (FileStream fstream = new FileStream(task.LocalPath, FileMode.Create))
                {
                    // The returned result is cast with as, so its progress and cancel members are
                    // used directly.
                    SftpDownloadAsyncResult sftpASynch = sftp.BeginDownloadFile(remoteName, fstream) as SftpDownloadAsyncResult;

                    ulong beforePosition = 0;
                    DateTime start = DateTime.Now;
                    // The timer first fires after one second and then every second, on a pool
                    // thread. Its work is marshalled to the dispatcher, so task properties change
                    // on the UI thread.
                    process = new Timer(
                            (state) =>
                            {
                                App.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        if (STATUS_CANCEL.Equals(task.Status))
                                        {
                                            // Setting this flag makes the library stop the
                                            // transfer. EndDownloadFile then returns or throws,
                                            // and both paths remove a cancelled task from the
                                            // list.
                                            sftpASynch.IsDownloadCanceled = true;
                                            return;
                                        }
                                        else if (sftpASynch.IsCompleted)
                                        {
                                            return;
                                        }
                                        ulong afterPosition = sftpASynch.DownloadedBytes;
                                        // Speed is the byte count moved since the previous tick,
                                        // which is one second: 1,048,576 then 3,145,728 bytes
                                        // gives 2,097,152 bytes per second.
                                        int speed = Convert.ToInt32(afterPosition - beforePosition);
                                        beforePosition = afterPosition;

                                        TimeSpan timeSpend = DateTime.Now - start;
                                        // Hours are shown only from one hour on, so 75 seconds
                                        // displays as "01:15" and 3,700 seconds as "01:01:40".
                                        if (timeSpend.Hours > 0)
                                        {
                                            task.SpendTime = timeSpend.ToString(@"hh\:mm\:ss");
                                        }
                                        else
                                        {
                                            task.SpendTime = timeSpend.ToString(@"mm\:ss");
                                        }
                                        task.Speed = StringUtils.formatSize(speed) + "/s";
                                        // Percent is bytes done over TotalSize, truncated: 524,288
                                        // of 2,097,152 bytes shows 25.
                                        task.Title = "下载(" + (int)(sftpASynch.DownloadedBytes / (double)task.TotalSize * 100) + "%)";
                                    }));
                            },
                            null,
                            1000,
                            1000);
                    // Blocks the worker until the transfer finishes, is cancelled or fails. This
                    // is why queued tasks run strictly one after another.
                    sftp.EndDownloadFile(sftpASynch);
                    if (STATUS_CANCEL.Equals(task.Status))
                    {
                        Console.WriteLine("cancel!");
                        this.removeFromFileTransferList(task);
                    }
                    else
                    {
                        task.Status = STATUS_COMPLETE;
                        task.Title = "下载完成";
                    }

                }
            }
            catch (Exception e)
            {
                Console.Write(e);
                // An exception after cancel is treated as the cancel itself, so the entry is
                // removed rather than marked as failed.
                if (STATUS_CANCEL.Equals(task.Status))
                {
                    Console.WriteLine("cancel!");
                    this.removeFromFileTransferList(task);

                }
                else
                {
                    task.Status = STATUS_DOWNLOAD_FAIL;
                    task.Title = "下载失败";
                }
            }
            finally
            {
                if(process!=null)
                {
                    // Change with -1 (Timeout.Infinite) for both times stops further ticks, so no
                    // progress text overwrites the final title.
                    process.Change(-1, -1);
                }
                // RunTask's loop then moves on to the next queued task, even after failure or
                // cancel.
            }
        }


        /// <summary>
        /// Mirrors DownloadFile: a listed entry still waiting with status upload is ignored, and
        /// any other status re-queues it.
        /// </summary>
        public void UploadFile(SystemFile localFile)
        {

            if (this.FileTransferList.Contains(localFile))
            {
                if (STATUS_UPLOAD.Equals(localFile.Status))
                {
                    return;
                }
                else
                {
                    this.removeFromFileTransferList(localFile);
                }
            }
            localFile.Status = STATUS_UPLOAD;
            localFile.Title = "等待上传";
            this.FileTransferList.Add(localFile);
            taskQueue.Enqueue(localFile);
            if (!taskIsRunning)
            {
                this.taskIsRunning = true;
                Thread thread = new Thread(RunTask);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        private void upload(SystemFile task)
        {
            // Same slash conversion as download, applied to the target path on the server.
            string remoteName = StringUtils.toUTF8(task.RemotePath.Replace("\\", "/"));
            task.Status = STATUS_UPLOADING;
            task.Title = "开始上传";
            Timer process=null;
            try
            {
                // FileMode.Open requires the local file to exist. Otherwise the constructor throws
                // and the task is marked failed.
                using (FileStream fstream = new FileStream(task.LocalPath, FileMode.Open))
                {
                
                    // Each missing level of the parent folder is created, from the top down.
                    string dirPath = Path.GetDirectoryName(remoteName).Replace("\\", "/");
                    // For "/srv/data/a.txt" the folder is "/srv/data"; Path.GetDirectoryName
                    // returns it with backslashes on Windows, hence the Replace. Splitting gives
                    // "", "srv", "data", so the prefixes tried are "" (skipped by the length
                    // check), "/srv" and "/srv/data".
                    string[] levels = dirPath.Split('/');
                    for (int i = 1; i <= levels.Length; i++)
                    {
                        string level = string.Join("/", levels, 0, i);
                        if (level.Length > 0 && !sftp.Exists(level))
                        {
                            sftp.CreateDirectory(level);
                        }
                    }

                    // Starts sending the open local stream to remoteName, once the parent folders
                    // exist.
                    SftpUploadAsyncResult sftpASynch = sftp.BeginUploadFile(fstream, remoteName) as SftpUploadAsyncResult;

                    ulong beforePosition = 0;
                    DateTime start = DateTime.Now;
                    process = new Timer(
                            (state) =>
                            {
                                App.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        if (STATUS_CANCEL.Equals(task.Status))
                                        {
                                            // Like the download flag, this stops the upload and
                                            // lets EndUploadFile return or throw, after which the
                                            // cancelled entry is removed.
                                            sftpASynch.IsUploadCanceled = true;
                                            return;
                                        }
                                        else if (sftpASynch.IsCompleted)
                                        {
                                            return;
                                        }
                                        // Same per-second speed calculation as download, using
                                        // bytes sent.
                                        ulong afterPosition = sftpASynch.UploadedBytes;
                                        int speed = Convert.ToInt32(afterPosition - beforePosition);
                                        beforePosition = afterPosition;

                                        TimeSpan timeSpend = DateTime.Now - start;
                                        if (timeSpend.Hours > 0)
                                        {
                                            task.SpendTime = timeSpend.ToString(@"hh\:mm\:ss");
                                        }
                                        else
                                        {
                                            task.SpendTime = timeSpend.ToString(@"mm\:ss");
                                        }
                                        task.Speed = StringUtils.formatSize(speed) + "/s";
                                        // TotalSize must hold the local file's length, as set by
                                        // whoever queued the task, for this percentage to be
                                        // right.
                                        task.Title = "上传(" + (int)(sftpASynch.UploadedBytes / (double)task.TotalSize * 100) + "%)";
                                    }));
                            },
                            null,
                            1000,
                            1000);
                    // Blocks the worker until the upload ends, so the next queued task waits.
                    sftp.EndUploadFile(sftpASynch);
                    if (STATUS_CANCEL.Equals(task.Status))
                    {
                        Console.WriteLine("cancel!");
                        this.removeFromFileTransferList(task);
                    }
                    else
                    {
                        task.Status = STATUS_COMPLETE;
                        task.Title = "上传完成";
                    }
                }
            }
            catch (Exception e)
            {
                Console.Write(e);
                if (STATUS_CANCEL.Equals(task.Status))
                {
                    Console.WriteLine("cancel!");
                    this.removeFromFileTransferList(task);
                }
                else
                {
                    task.Status = STATUS_UPLOAD_FAIL;
                    task.Title = "上传失败";
                }

            }finally
            {
                if (process!=null)
                {
                    // Stops the progress timer once the upload has ended in any way.
                    process.Change(-1, -1);
                }
                // RunTask's loop then continues with the next queued task regardless of outcome.
            }
        }

        #endregion

        #region fileaction
        /// <summary>
        /// Every error is only logged. A failure deep in a folder is caught in that child's own
        /// call, so the parent still tries its DeleteDirectory, which then fails and is logged too.
        /// </summary>
        public void DeleteFile(SystemFile remoteFile)
        {
            String path = remoteFile.FullName;
            try
            {
                if (remoteFile.IsDirectory)
                {
                    // A folder is emptied first, as the server removes only empty folders.
                    foreach (Renci.SshNet.Sftp.SftpFile file in sftp.ListDirectory(path))
                    {
                        if (!".".Equals(file.Name) && !"..".Equals(file.Name))
                        {
                            // Children get a minimal SystemFile, because only FullName and
                            // IsDirectory are read here.
                            DeleteFile(new SystemFile { FullName = file.FullName, IsDirectory = file.IsDirectory });
                        }
                    }
                    sftp.DeleteDirectory(path);
                }
                else
                {
                    sftp.Delete(path);
                }
           }
            catch (Exception e)
            {
                Console.Write(e);

            }
        }

        /// <summary>
        /// The new folder is created inside CurrentPath. The list is refreshed only on success,
        /// since an exception skips straight to the log.
        /// </summary>
        public void CreateDirectory(string name)
        {
            try
            {
                string path = CurrentPath + "/" + name;
                sftp.CreateDirectory(path);
                this.RemoteRefresh();
            }
            catch (Exception e)
            {
                Console.Write(e);
            }

        }

        /// <summary>
        /// The target is CurrentPath plus newname, so the file ends up in the folder currently
        /// shown, whatever folder it was listed from.
        /// </summary>
        public void Rename(string newname, SystemFile file)
        {
            try
            {
                string path = CurrentPath + "/" + newname;
                sftp.RenameFile(file.FullName, path);
                this.RemoteRefresh();
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
        }
        #endregion
    }

    class AsyncArguments
    {
        public String Path { get; set; }

    }


}
