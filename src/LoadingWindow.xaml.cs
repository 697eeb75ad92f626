using System;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// The "please wait" dialog of a connect. Cancel or closing it calls CancelCallback and hides
    /// it; xClose only hides it. Every method can be called from any thread, as in AuthWindow.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        private string tipText;
        public CallBack CancelCallback { get; set; }

        public LoadingWindow(string title)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.Title = title;
            this.Closing += new System.ComponentModel.CancelEventHandler(delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
                if (CancelCallback != null)
                {
                    CancelCallback();
                }
            });
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void setTips(string text)
        {
            this.tipText = text;
            if (this.Dispatcher.CheckAccess())
            {
                this.Tips.Text = tipText;
                if (!this.IsVisible)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() => setTips(tipText)));
            }
        }

        public void xShow()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (!this.IsVisible)
                {
                    this.Show();
                }
                this.Activate();
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() => xShow()));
            }
        }

        public void xClose()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Hide();
            }
            else
            {
                this.Dispatcher.BeginInvoke((Action)(() => xClose()));
            }
        }
    }
}
