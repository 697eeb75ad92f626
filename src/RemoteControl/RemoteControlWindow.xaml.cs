/*
 * Hosts one remote-control session for a client ID and forwards window events to the
 * RemoteControlCanvas named CanvasPaint. On load, the canvas gets the native handle, starts its
 * render timer and receives the ID. The public x-prefixed and Remote* methods may be called from
 * any thread; off the UI thread, each re-runs itself through the dispatcher. A maximize request
 * becomes sizing the window to the remote screen, capped to the primary working area. Closing
 * disconnects the session unless the ID was already cleared.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;

using IXSALIA.raldezo;

namespace IXSALIA.RemoteControl
{
    /// <summary>
    /// RemoteControlWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteControlWindow
    {
        /// <summary>
        /// Session ID given by the caller; zero means no live session, which Window_Closing and
        /// WindowMaximize both check.
        /// </summary>
        private uint vncClientID;

        public RemoteControlWindow(uint vncClientID)
        {
            InitializeComponent();
            this.vncClientID = vncClientID;
        }

        public RemoteControlCanvas RemoteCanvas
        {
            get { return this.CanvasPaint; }
        }

        /// <summary>
        /// The native handle exists only once the window has its source, so it is fetched here
        /// rather than in the constructor; the canvas gets the handle before its render timer
        /// starts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(this);
            IntPtr hWnd = wih.Handle;

            this.CanvasPaint.hWnd = hWnd;

            this.CanvasPaint.SetupRenderTimer();

            this.CanvasPaint.vncClientID = vncClientID;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // RemoteDisconnected sets the ID to zero before it closes the window, so a close
            // caused by the remote side does not send a second disconnect.
            if (vncClientID > 0)
            {
                AgentService.Instance.xtvDisconnect(vncClientID);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.CanvasPaint.UninitFrame();
        }

        /// <summary>
        /// Can be called from any thread. A window that is already visible is only activated, and
        /// the maximize flag is ignored then.
        /// </summary>
        public void xShow(bool maximize)
        {
            if (this.Dispatcher.CheckAccess())
            {// 如果调用是从UI线程来的，则可以立即执行。
                if (this.IsVisible)
                {
                    if (!this.IsActive)
                    {
                        this.Activate();
                    }

                    return;
                }

                this.Show();
                this.Activate();
                // Turning Topmost on and then off brings the window above others once without
                // keeping it on top.
                this.Topmost = true;
                this.Topmost = false;

                if (maximize)
                {
                    WindowMaximize();
                }
            }
            else
            {// 如果不是，则封送此调用到正确的UI线程。
                this.Dispatcher.Invoke(new Action(() =>
                {
                    xShow(maximize);
                }));
            }
        }

        public void xClose()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Close();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    xClose();
                }));
            }
        }

        public void RemoteTerminated()
        {
            // On the UI thread only the message box is shown. On the marshalled path below,
            // RemoteDisconnected also runs once the box is dismissed, which clears the ID and
            // closes the window.
            if (this.Dispatcher.CheckAccess())
            {
                MessageBox.Show(this, "远程控制中断！", "远程控制", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoteTerminated();
                    RemoteDisconnected();
                }));
            }
        }

        public void RemoteDisconnected()
        {
            if (this.Dispatcher.CheckAccess())
            {// 如果调用是从UI线程来的，则可以立即执行。
                this.vncClientID = 0;
                this.CanvasPaint.UninitFrame();
                this.Close();
            }
            else
            {// 如果不是，则封送此调用到正确的UI线程。
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoteDisconnected();
                }));
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            this.CanvasPaint.WindowKeyDown(e);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            this.CanvasPaint.WindowKeyUp(e);
        }

        private void WindowMaximize()
        {
            var wih = new WindowInteropHelper(this);
            IntPtr hWnd = wih.Handle;

            // The window is resized only with a live session and a known remote resolution;
            // otherwise it is left as is.
            if (this.vncClientID > 0 && ((this.CanvasPaint.ScreenWidth > 0) && (this.CanvasPaint.ScreenHeight > 0)))
            {
                Win32.RECT rc;
                rc.left = 0;
                rc.top = 0;
                rc.right = this.CanvasPaint.ScreenWidth;
                rc.bottom = this.CanvasPaint.ScreenHeight;

                int dwStyle = Win32.GetWindowLong(hWnd, Win32.GWL_STYLE);
                // AdjustWindowRect grows the client rectangle by the frame of the current style,
                // so the whole remote screen fits in the client area; for example, 800x600 could
                // become 816x639.
                Win32.AdjustWindowRect(ref rc, (uint)dwStyle, false);
                int w = rc.right - rc.left;
                int h = rc.bottom - rc.top;

                System.Drawing.Rectangle scrRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                w = Math.Min(w, scrRect.Width);
                h = Math.Min(h, scrRect.Height);
                // The size is capped to the primary working area and centered in it; with 816x639
                // in a 1920x1040 area, x = (1920-816)/2 = 552 and y = (1040-639)/2 = 200 by
                // integer division.
                int scrX = (scrRect.Width - w) / 2;
                int scrY = (scrRect.Height - h) / 2;

                this.Left = scrX;
                this.Top = scrY;
                this.Width = w;
                this.Height = h;
                // The max size stops the user from making the window larger than the remote screen
                // plus its frame.
                this.MaxWidth = w;
                this.MaxHeight = h;
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // A maximize is undone and replaced by sizing to the remote screen; the base handler,
            // which raises StateChanged, then runs only for the nested change back to Normal.
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                WindowMaximize();
            }
            else
            {
                base.OnStateChanged(e);
            }
        }
    }
}
