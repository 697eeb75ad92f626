using System;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// VIPNotifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VIPNotifyWindow : Window
    {
        public VIPNotifyWindow()
        {
            InitializeComponent();
            Icon = XTGlobals.Icon;
            Uri logoUri = new Uri("pack://siteoforigin:,,,/logo.ico", UriKind.RelativeOrAbsolute);
            MainIcon.Source = new System.Windows.Media.Imaging.BitmapImage(logoUri);
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
