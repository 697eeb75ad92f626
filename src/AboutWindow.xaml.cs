using System;
using System.Diagnostics;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            Icon = XTGlobals.Icon;
            Uri logoUri = new Uri("pack://siteoforigin:,,,/logo.ico", UriKind.RelativeOrAbsolute);
            MainIcon.Source = new System.Windows.Media.Imaging.BitmapImage(logoUri);
            Title = "关于" + XTGlobals.AppTitle;
            TitleText.Text = XTGlobals.AppTitle;
            VersionText.Text = "版本：" + XTGlobals.APP_VERSION;
            CopyrightText.Text = "Copyright © " + XTGlobals.Copyright;
            WebSiteText.Text = XTGlobals.WebSite;
        }

        private void WebSite_Click(object sender, RoutedEventArgs e)
        {
            string url = XTGlobals.WebSite;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
