using System;
using System.Diagnostics;
using System.IO;

namespace IXSALIA.util
{
    /// <summary>
    /// Finished recordings go into the Sync folder; the sync helper XTFileSync.exe beside the
    /// executable uploads that folder to the corp's FTP server given by XTGlobals.FtpInfo.
    /// </summary>
    public class FileSync
    {
        private static System.Diagnostics.Process helper;

        /// <summary>
        /// Runs the sync helper, if it ships beside the executable and is not running yet.
        /// </summary>
        public static void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XTFileSync.exe");
            if ((helper != null && !helper.HasExited) || !File.Exists(exe))
                return;
            ProcessStartInfo info = new ProcessStartInfo(exe);
            info.ArgumentList.Add(XTGlobals.FtpInfo);
            helper = System.Diagnostics.Process.Start(info);
        }

        public static void Stop()
        {
            if (helper == null)
                return;
            try
            {
                if (!helper.HasExited)
                    helper.Kill();
            }
            catch (Exception) { }
            helper = null;
        }

        /// <summary>
        /// Moves file into destDir (a folder under the Sync folder), creating it if needed.
        /// </summary>
        public static void MoveToSync(string file, string destDir)
        {
            Directory.CreateDirectory(destDir);
            File.Move(file, Path.Combine(destDir, Path.GetFileName(file)));
        }
    }
}
