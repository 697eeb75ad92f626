using System;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// A web page of the console in its own window.
    /// </summary>
    public partial class WebWindow : Window
    {
        public WebWindow(string title, string url, int width, int height)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.Title = title;
            this.Width = width;
            this.Height = height;
            this.Browser.Navigate(new Uri(url));
        }
    }
}
