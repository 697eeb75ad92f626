using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;

namespace IXSALIA.raldezo
{
    /// <summary>
    /// The host of the WinForms remote picture (RemoteForm). Its window is drawn above all WPF
    /// content, so inside a ScrollViewer (the monitor wall) it is clipped to the visible part.
    /// </summary>
    public class ScrollViewerWindowsFormsHost : WindowsFormsHost
    {
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("user32.dll")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            base.OnWindowPositionChanged(rcBoundingBox);
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ScrollViewer))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            ScrollViewer viewer = parent as ScrollViewer;
            PresentationSource source = PresentationSource.FromVisual(this);
            if (viewer == null || source == null || this.Handle == IntPtr.Zero)
            {
                return;
            }
            Rect view = viewer.TransformToDescendant(this).TransformBounds(new Rect(0, 0, viewer.ViewportWidth, viewer.ViewportHeight));
            view.Intersect(new Rect(this.RenderSize));
            if (view.IsEmpty)
            {
                view = new Rect();
            }
            Matrix toDevice = source.CompositionTarget.TransformToDevice;
            SetWindowRgn(this.Handle, CreateRectRgn((int)(view.Left * toDevice.M11), (int)(view.Top * toDevice.M22),
                (int)(view.Right * toDevice.M11), (int)(view.Bottom * toDevice.M22)), true);
        }
    }
}
