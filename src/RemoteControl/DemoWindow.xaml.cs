/*
 * A window that switches between a borderless maximized full-screen mode and a normal bordered
 * window, and slides a toolbox panel in and out of view. Each toggle keeps its own private flag,
 * and the flag decides what the next click does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXSALIA.RemoteControl
{
    /// <summary>
    /// Interaction logic for DemoWindow.xaml
    /// </summary>
    public partial class DemoWindow : Window
    {
        public DemoWindow()
        {
            InitializeComponent();
        }
        Boolean isFull = false;
        private void fullBtn_Click_1(object sender, RoutedEventArgs e)
        {
            // Leaving full screen sets the border back to a single border, because entering it
            // removed the border. The caption is swapped so that it names the action the next
            // click will take.
            if (isFull)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                isFull = false;
                fullBtn.Content = "全屏";
                return;
            }
            this.WindowState = System.Windows.WindowState.Maximized;
            this.WindowStyle = System.Windows.WindowStyle.None;
            isFull = true;
            fullBtn.Content = "退出";
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        Boolean isHidden = false;
        private void hiddenBtn_Click_1(object sender, RoutedEventArgs e)
        {
            if (isHidden)
            {
                toolbox.Margin = new Thickness(0, 0, 0, 0);
                isHidden = false;
                return;
            }
            // A top margin of -35 shifts the toolbox 35 units upward; setting the margin back to
            // zero returns it to its laid-out position.
            toolbox.Margin = new Thickness(0, -35, 0, 0);
            isHidden = true;
        }
    }
}
