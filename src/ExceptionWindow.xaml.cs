/*
 * Shows a window describing an exception and its chain of inner exceptions. Show builds two texts:
 * a numbered list of messages for ExceptionMessage, and a report for ExceptionTrace. The report
 * starts with a header of time, OS caption, referenced System.Core version and application
 * version, followed by numbered stack traces. Show then calls xShow, which moves to the UI thread
 * if needed and brings the window forward. Each environment lookup catches its own errors and
 * falls back to "Unknown".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Management;

namespace IXSALIA
{
    public partial class ExceptionWindow : Window
    {
        private string OSVersion
        {
            get
            {
                string str = "Unknown";
                try
                {
                    // Runs a WMI query on every read and returns the Caption of the first
                    // Win32_OperatingSystem result; any failure is written to the console and
                    // "Unknown" is returned.
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    using (var results = searcher.Get())
                    {
                        var captions = from item in results.OfType<ManagementObject>()
                                     let oSItem = item.GetPropertyValue("Caption")
                                     select oSItem;
                        object first = captions.FirstOrDefault();
                        str = first != null ? first.ToString() : "Unknown"; 
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return str;
            }
        }

        private string DotNetVersion
        {
            get
            {
                string str = "Unknown";
                try
                {
                    // Reports the System.Core version recorded as a reference of this assembly at
                    // build time, which need not match the runtime version. If no such reference
                    // exists, First throws and "Unknown" is returned.
                    str = Assembly.GetExecutingAssembly().GetReferencedAssemblies().Where<AssemblyName>(assemblyName => assemblyName.Name == "System.Core").First<AssemblyName>().Version.ToString();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                return str;
            }
        }

        public string AppVersion
        {
            get
            {
                try
                {
                    // Uses the version of Application.ResourceAssembly; any failure gives
                    // "Unknown".
                    return "IXSALIA Agent v" + Application.ResourceAssembly.GetName().Version;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return "Unknown";
                }
            }
        }

        public ExceptionWindow()
        {
            InitializeComponent();
        }

        public void Show(Exception rootException)
        {
            // A null exception returns without showing anything.
            if (rootException == null) return;
            try
            {
                StringBuilder buffMsg = new StringBuilder();
                StringBuilder buffTrace = new StringBuilder();
                buffTrace.Append("Date: ").Append(DateTime.Now.ToLocalTime().ToString()).Append("\r\n");
                buffTrace.Append("System: ").Append(OSVersion).Append("\r\n");
                buffTrace.Append(".NET Framework: ").Append(DotNetVersion).Append("\r\n");
                buffTrace.Append("\r\n");
                buffTrace.Append("App Version: ").Append(AppVersion);
                buffTrace.Append("\r\n");
                buffTrace.Append("-------------------------------------------------------");
                buffTrace.Append("\r\n");
                // The root is pushed first and each inner exception after it, so popping numbers
                // the innermost as 1. A wrapping B wrapping C yields 1 for C, 2 for B and 3 for A,
                // in both texts.
                Stack<Exception> stack = new Stack<Exception>();
                stack.Push(rootException);
                Exception curException = rootException;
                while (curException.InnerException != null)
                {
                    curException = curException.InnerException;
                    stack.Push(curException);
                }
                int cnt = 1;
                while (stack.Count > 0)
                {
                    Exception exception = stack.Pop();
                    buffMsg.Append(cnt).Append("-Exception: ");
                    buffMsg.Append(exception.Message);
                    buffMsg.Append("\r\n");
                    buffTrace.Append(cnt).Append("-Trace: ").Append("\r\n");
                    buffTrace.Append(exception.StackTrace);
                    buffTrace.Append("\r\n");
                    buffTrace.Append("-------------------------------------------------------");
                    buffTrace.Append("\r\n");
                    cnt++;
                }
                ExceptionMessage.Text = buffMsg.ToString();
                ExceptionTrace.Text = buffTrace.ToString();
                xShow();
            }
            catch (Exception e)
            {
                // If building the texts or showing the window fails, a message box with the root
                // exception's message is shown instead.
                Console.Write(e.Message);
                MessageBox.Show("程序运行异常: " + rootException.Message);
            }
        }

        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies only the trace text, meaning the header and stack traces, not the message
                // list.
                Clipboard.SetData(DataFormats.Text, ExceptionTrace.Text);
                MessageBox.Show("异常信息已拷贝到剪贴板。");
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void xShow()
        {
            // When called off the UI thread, the call is queued with BeginInvoke and returns at
            // once, before the window appears.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => xShow()));
                return;
            }
            else
            {
                // An already visible window is only activated, not shown again.
                if (this.IsVisible)
                {
                    if (!this.IsActive)
                    {
                        Activate();
                    }
                    return;
                }
                base.Show();
                Activate();
                // Switching Topmost on and then off brings the window in front of others without
                // leaving it pinned above them.
                Topmost = true;
                Topmost = false;
            }
        }
    }
}
