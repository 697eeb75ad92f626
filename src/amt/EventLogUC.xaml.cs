/*
 * Shows the managed machine's event log in a list and lets the user reload it, clear it or write
 * it to a file. A BackgroundWorker reads every record away from the UI thread. It starts in the
 * constructor, after a clear and on refresh. It wraps each record in an EventItemWrapper and
 * passes the finished list to the UI thread through the Dispatcher. EventItemWrapper turns a
 * Record into the display strings that the list shows and the save routine writes. A load is
 * skipped while another is still running, so two reads never overlap.
 */
using Intel.Manageability;
using Intel.Manageability.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.amt
{
    /// <summary>
    /// EventLogUC.xaml 的交互逻辑
    /// </summary>
    public partial class EventLogUC : UserControl
    {
        /// <summary>
        /// One worker is reused for every load; callers check IsBusy first because RunWorkerAsync
        /// throws InvalidOperationException if the worker is still running.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();
        IAMTInstance amt = null;
        public EventLogUC(IAMTInstance amt)
        {
            this.amt = amt;
            // Must run before the worker starts, since the load ends by setting lstEvents.
            InitializeComponent();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; an exception from the device read ends the worker and
            // arrives as e.Error in bw_RunWorkerCompleted.
            this.InitLog();
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends. A read that failed on the device is shown here.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        private void InitLog()
        {
            // Blocking call to the device, which is why it sits in DoWork rather than on the UI
            // thread.
            List<Record> recordList = amt.Events.Log.GetAllRecords();
            List<EventItemWrapper> eventdatalist = new List<EventItemWrapper>();
            foreach (Record r in recordList)
            {
                EventItemWrapper wrapper = new EventItemWrapper();
                wrapper.Record = r;
                eventdatalist.Add(wrapper);
            }
            // Each load builds a new list and replaces ItemsSource with it, rather than changing
            // the list already bound.
            SetEventList(eventdatalist);

        }

        private void SetEventList(List<EventItemWrapper> lst)
        {
            // Invoke blocks the worker until the UI thread has set the list, so the completed
            // handler runs only after the list is updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                lstEvents.ItemsSource = lst;
                // On an empty log nothing gets selected.
                if (lstEvents.Items.Count != 0)
                {
                    lstEvents.SelectedItem = (lstEvents.Items[0]);
                }
            }));
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否确定删除AMT日志", "清楚日志", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Clears on the device, then reloads so the list matches the emptied log; if a
                // load is already running, no second one is started.
                amt.Events.Log.ClearLog();
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
        }

        private void btnSaveToFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sf = new System.Windows.Forms.SaveFileDialog() { Filter = "Excel Workbook (*.xlsx)|*.xlsx*", FileName = "EventLog.csv" };
            if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Disposing the writer at the end of the block closes the file; an existing file
                // of that name is overwritten.
                using (var fs = new System.IO.StreamWriter(sf.FileName))
                {
                    fs.WriteLine("TimeStamp , EntityType , Entity , Severity , EventOffset , EntityInstance , SensorType , DeviceAddress");
                    // Writes out what the grid holds now, not a fresh read from the device; before
                    // the first load has filled the grid only the header line is written.
                    foreach (EventItemWrapper item in (List<EventItemWrapper>)lstEvents.ItemsSource ?? new List<EventItemWrapper>())
                    {
                        // One comma-joined line per record, in the header's column order;
                        // EntityInstance is read straight from the Record, not through a wrapper
                        // property.
                        fs.WriteLine(item.TimeStamp + "," + item.EntityType + "," + item.Entity + "," + item.Severity + "," + item.EventOffset + "," + item.Record.EntityInstance.ToString() + "," + item.SensorType + "," + item.DeviceAddress);
                    }
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        private void EventLog_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnReflash_Click(object sender, RoutedEventArgs e)
        {
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }
    }
    /// <summary>
    /// Read-only display view of one Record. Every getter reads Record when called, so Record must
    /// be set before the list or the save routine reads any property.
    /// </summary>
    public class EventItemWrapper
    {
        public Record Record;
        public string TimeStamp
        {
            get
            {
                return Record.TimeStamp.ToString();
            }
        }
        /// <summary>
        /// Returns the same object as the Record field.
        /// </summary>
        public Record r
        {
            get
            {
                return Record;
            }
        }
        public string Message
        {
            get
            {
                // A message containing that text gets a prefix, e.g. "… OS Hang Watchdog Event …"
                // becomes "Blue Screen: … OS Hang Watchdog Event …"; any other message is returned
                // unchanged.
                if (Record.Message.Contains("OS Hang Watchdog Event"))
                {
                    return "Blue Screen: " + Record.Message;
                }
                return Record.Message;
            }
        }
        public string Severity
        {
            get
            {
                return Record.Severity.Description;
            }
        }
        public string SensorType
        {
            get
            {
                return Record.SensorType.Description;
            }
        }
        public string DeviceAddress
        {
            get
            {
                // "X2" gives uppercase hex padded to at least two digits: 10 gives "0x0A", 255
                // gives "0xFF", 300 gives "0x12C".
                return "0x" + Record.DeviceAddress.ToString("X2");
            }
        }
        public string Entity
        {
            get
            {
                return Record.Entity.Description;
            }
        }
        public string EntityType
        {
            get
            {
                // Reads EventType; the Entity column comes from Record.Entity.
                return Record.EventType.Description;
            }
        }
        public string EventOffset
        {
            get
            {
                return Record.EventOffset.Description;
            }
        }
    }

}
