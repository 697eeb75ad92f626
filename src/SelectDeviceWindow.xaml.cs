using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// Lists the roster's devices; OK adds the chosen ones to the given collection and removes the
    /// unchosen ones from it.
    /// </summary>
    public partial class SelectDeviceWindow : Window
    {
        private ICollection<Device> selected;
        private int screenSize;

        public SelectDeviceWindow(ICollection<Device> selected)
            : this(selected, 0)
        {
        }

        /// <summary>
        /// The monitor wall passes its tile size (above 0), which the added devices take; there a
        /// non-VIP user may pick at most 2 devices.
        /// </summary>
        public SelectDeviceWindow(ICollection<Device> selected, int screenSize)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.selected = selected;
            this.screenSize = screenSize;
            this.DeviceList.ItemsSource = App.Roster.Devices;
            foreach (Device device in App.Roster.Devices.Where(d => selected.Contains(d)))
            {
                this.DeviceList.SelectedItems.Add(device);
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.screenSize > 0 && !App.User.VIP && this.DeviceList.SelectedItems.Count > 2)
            {
                MessageBox.Show("您已达到免费配额的限制，如您需要更多配额，或需要更多高级功能，请升级为VIP版本。", "系统提示");
                return;
            }
            foreach (Device device in App.Roster.Devices.ToList())
            {
                bool chosen = this.DeviceList.SelectedItems.Contains(device);
                if (chosen && !this.selected.Contains(device))
                {
                    if (this.screenSize > 0)
                    {
                        device.ScreenSize = this.screenSize;
                    }
                    this.selected.Add(device);
                }
                else if (!chosen && this.selected.Contains(device))
                {
                    this.selected.Remove(device);
                }
            }
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
