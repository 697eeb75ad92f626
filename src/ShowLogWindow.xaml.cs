using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// The log window (F1). Closing only hides it, so the one instance can be shown again.
    /// </summary>
    public partial class ShowLogWindow : Window
    {
        private static ShowLogWindow instance;

        public static ShowLogWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShowLogWindow();
                }
                return instance;
            }
        }

        private ShowLogWindow()
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.Closing += new System.ComponentModel.CancelEventHandler(delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                e.Cancel = true;
                this.Hide();
            });
        }

        /// <summary>
        /// Appends one line in the colour color (0xRRGGBB); it can be called from any thread.
        /// </summary>
        public void Log(string msg, int color)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() => Log(msg, color)));
                return;
            }
            Paragraph line = new Paragraph(new Run(msg));
            line.Margin = new Thickness(0);
            line.Foreground = new SolidColorBrush(Color.FromRgb((byte)(color >> 16), (byte)(color >> 8), (byte)color));
            this.LogDocument.Blocks.Add(line);
            this.LogBox.ScrollToEnd();
        }
    }
}
