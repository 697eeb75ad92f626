// Stand-in for AutoUpdater.NET (package Autoupdater.NET.Official, not served here): only the
// AutoUpdater.Start(url) that the app calls. It reads the update XML at url
// (<item><version>1.2.0.0</version><url>download address</url></item>), compares the version
// with the running program's, and offers the download when it is newer. Any failure (server
// unreachable, bad XML) is silent.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public static void Start(string url)
        {
            Version current = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
            Thread thread = new Thread(() =>
            {
                try
                {
                    string download = NewerDownload(url, current);
                    if (download != null)
                        Offer(download);
                }
                catch (Exception) { }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The download address when the update file names a version newer than current, else null.
        /// </summary>
        private static string NewerDownload(string url, Version current)
        {
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(client.GetStringAsync(url).Result);
                Version latest = new Version(doc.SelectSingleNode("/item/version").InnerText.Trim());
                return latest > current ? doc.SelectSingleNode("/item/url").InnerText.Trim() : null;
            }
        }

        private static void Offer(string download)
        {
            if (MessageBox.Show("发现新版本，是否现在下载？", "软件更新", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(new ProcessStartInfo(download) { UseShellExecute = true });
            }
        }
    }
}
