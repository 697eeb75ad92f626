using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace IXSALIA
{
    /// <summary>
    /// An invisible window that is told of every clipboard change (WM_CLIPBOARDUPDATE) and hands
    /// the new local text to ClipboardMonitorDispatcher.
    /// </summary>
    public class ClipboardMonitor : Window
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        public ClipboardMonitor()
        {
            this.Width = 0;
            this.Height = 0;
            this.Left = -10000;
            this.Top = -10000;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
            AddClipboardFormatListener(source.Handle);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE && Clipboard.ContainsText())
            {
                ClipboardMonitorDispatcher.dispatch(Clipboard.GetText());
            }
            return IntPtr.Zero;
        }
    }

    public static class ClipboardMonitorDispatcher
    {
        static List<ClipboardMonitorListener> listeners = new List<ClipboardMonitorListener>();

        public static void addListener(ClipboardMonitorListener listener)
        {
            if (listener == null)
            {
                return;
            }
            listeners.Add(listener);
        }

        public static void removeListener(ClipboardMonitorListener listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Hands changed local clipboard text to the listeners, unless the engine itself wrote it
        /// (a clipboard update from the peer).
        /// </summary>
        public static void dispatch(string text)
        {
            if (AgentService.Instance.IsClipboardChangedByMyself())
            {
                return;
            }
            for (int i = 0; i < listeners.Count; ++i)
            {
                try
                {
                    listeners[i].onClipboardTextChanged(text);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
