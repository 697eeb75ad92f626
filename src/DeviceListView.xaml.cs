using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IXSALIA
{
    /// <summary>
    /// DeviceListView.xaml 的交互逻辑：设备列表（App.Roster），双击打开会话。
    /// </summary>
    public partial class DeviceListView : UserControl
    {
        private ICollectionView devicesView;
        private Action<string> inputAction;
        private bool inputAllowEmpty;

        public DeviceListView()
        {
            InitializeComponent();
            this.DataContext = App.Roster;
            devicesView = new CollectionViewSource { Source = App.Roster.Devices }.View;
            devicesView.Filter = new Predicate<object>(FilterDevice);
            DeviceGrid.ItemsSource = devicesView;
            GroupBox.ItemsSource = App.Roster.Groups;
            GroupBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 第一项“按分组...”显示全部设备。
        /// </summary>
        private bool FilterDevice(object item)
        {
            GroupDescription group = GroupBox.SelectedItem as GroupDescription;
            if (group == null || GroupBox.SelectedIndex == 0)
            {
                return true;
            }
            return group.Name.Equals(((Device)item).Group);
        }

        private void GroupBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (devicesView != null)
            {
                devicesView.Refresh();
            }
        }

        private Device SelectedDevice
        {
            get { return DeviceGrid.SelectedItem as Device; }
        }

        private void DeviceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedDevice != null && App.User.VIP)
            {
                App.Roster.LoadDeviceProp(SelectedDevice);
            }
        }

        private void DeviceGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenMenu_Click(sender, e);
        }

        private void OpenMenu_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                App.Instance.xMainWindow.openSession(SelectedDevice);
            }
        }

        private void RenameMenu_Click(object sender, RoutedEventArgs e)
        {
            Device device = SelectedDevice;
            if (device == null) { return; }
            ShowInput("新名称：", device.Name, false, (string text) =>
            {
                App.Roster.rename(device, text);
            });
        }

        /// <summary>
        /// VIP 用户的备注保存在服务器，其他用户的保存在 UserDB（Device.Remark 从那里读取）。
        /// </summary>
        private void RemarkMenu_Click(object sender, RoutedEventArgs e)
        {
            Device device = SelectedDevice;
            if (device == null) { return; }
            ShowInput("备注：", device.Remark, true, (string text) =>
            {
                if (App.User.VIP)
                {
                    App.Roster.RemarkDevice(device, text);
                }
                else
                {
                    App.UserDB.SetProperty("remark." + device.ID, text);
                }
                device.Remark = text;
            });
        }

        private void DeleteMenu_Click(object sender, RoutedEventArgs e)
        {
            Device device = SelectedDevice;
            if (device == null) { return; }
            if (MessageBox.Show("确定要删除设备“" + device.Title + "”吗？", "系统提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                App.Roster.delete(device);
            }
        }

        private void AddMenu_Click(object sender, RoutedEventArgs e)
        {
            ShowInput("设备ID：", "", false, (string text) =>
            {
                App.Roster.add(text);
            });
        }

        private void ShowInput(string label, string text, bool allowEmpty, Action<string> action)
        {
            inputAction = action;
            inputAllowEmpty = allowEmpty;
            InputLabel.Text = label;
            InputBox.Text = text;
            InputPanel.Visibility = Visibility.Visible;
            InputBox.Focus();
            InputBox.SelectAll();
        }

        private void InputOkBtn_Click(object sender, RoutedEventArgs e)
        {
            string text = InputBox.Text.Trim();
            if (String.IsNullOrEmpty(text) && !inputAllowEmpty)
            {
                MessageBox.Show("请输入内容。", "系统提示");
                return;
            }
            InputPanel.Visibility = Visibility.Collapsed;
            if (inputAction != null)
            {
                inputAction(text);
                inputAction = null;
            }
        }

        private void InputCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            inputAction = null;
            InputPanel.Visibility = Visibility.Collapsed;
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                InputOkBtn_Click(sender, e);
            }
        }
    }
}
