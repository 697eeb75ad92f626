using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// VIPExpireNotifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPExpireNotifyWindow : Window
    {
        public VIPExpireNotifyWindow()
        {
            InitializeComponent();
            Icon = XTGlobals.Icon;
            // siteoforigin resolves against the application's launch folder, not embedded
            // resources, so logo.ico must ship beside the executable.
            Uri logoUri = new Uri("pack://siteoforigin:,,,/logo.ico", UriKind.RelativeOrAbsolute);
            MainIcon.Source = new System.Windows.Media.Imaging.BitmapImage(logoUri);
        }

        private void Help_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // This opens the link with the system's default handler for http URLs.
            Process.Start(new ProcessStartInfo("http://wpa.b.qq.com/cgi/wpa.php?ln=1&key=YOUR_WPA_KEY") { UseShellExecute = true });
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
