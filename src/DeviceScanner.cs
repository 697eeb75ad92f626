using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Net;
using System.Windows;

namespace IXSALIA
{
    /// <summary>
    /// Lists network computers on a BackgroundWorker and replaces the roster with the result.
    /// </summary>
    public class DeviceScanner
    {
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Creates the worker once; a call made while a scan is still running does nothing.
        /// </summary>
        public void find()
        {
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            }
            if (backgroundWorker.IsBusy != true)
            {
                backgroundWorker.RunWorkerAsync();
            }
        }

        public void cancel()
        {
            if (backgroundWorker != null && backgroundWorker.WorkerSupportsCancellation == true)
            {
                backgroundWorker.CancelAsync();
            }
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<Device> list = new List<Device>();

            try
            {
                // The WinNT: provider lists domains and workgroups, each holding its computers.
                DirectoryEntry root = new DirectoryEntry("WinNT:");

                foreach (DirectoryEntry subRoot in root.Children)
                {
                    foreach (DirectoryEntry de in subRoot.Children)
                    {
                        if (de.SchemaClassName == "Computer")
                        {
                            IPAddress[] ads = Dns.GetHostAddresses(de.Name);
                            string ip = "";
                            foreach (IPAddress ad in ads)
                            {
                                if (ad.ToString().Length <= 15)
                                {
                                    ip = ad.ToString();
                                    break;
                                }
                            }
                            // Every computer found is marked online without being probed.
                            list.Add(new Device { ID = de.Name, Name = de.Name, IP = ip, Status = "online", Group = subRoot.Name });
                        }
                    }
                }// end of foreach(root)

            }
            catch (Exception ex)
            {
                // On failure the devices gathered so far still go to the roster.
                Console.WriteLine(ex.Message);
            }

            // Cancellation is only checked once the whole enumeration has finished.
            if (backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
            else
            {
                e.Result = list;
            }
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                MessageBox.Show("Device scanning cancelled!");
            }
            else if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Device scanning error!");
            }
            else
            {
                // Runs on the thread that started the worker, where the roster can be updated.
                List<Device> list = (List<Device>)e.Result;
                App.Roster.Devices.Clear();
                foreach (Device item in list)
                {
                    App.Roster.Devices.Add(item);
                }
                MessageBox.Show("Device scanning completed!");
            }
        }
    }
}
