using System.Windows;
using System.Windows.Controls;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// The pop-out window of a remote desktop tab; RemoteView takes the tab back when it closes.
    /// </summary>
    public partial class PopRControlWindow : Window
    {
        public PopRControlWindow(TabItem tab, string title)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.Title = title;
            this.RemoteTab.Items.Add(tab);
            tab.IsSelected = true;
        }
    }
}
