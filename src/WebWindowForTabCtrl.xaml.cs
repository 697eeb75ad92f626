using System;
using System.Windows.Controls;

namespace IXSALIA
{
    /// <summary>
    /// A web page of the console inside a tab page.
    /// </summary>
    public partial class WebWindowForTabCtrl : UserControl
    {
        public WebWindowForTabCtrl(string url)
        {
            InitializeComponent();
            this.Browser.Navigate(new Uri(url));
        }
    }
}
