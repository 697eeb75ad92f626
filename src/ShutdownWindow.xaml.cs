using System;
using System.Collections.Generic;
using System.Windows;
using IXSALIA.model;
using IXSALIA.util;
using IXSALIA.xmpp;
using IXSALIA.xmpp.ext;

namespace IXSALIA
{
    /// <summary>
    /// ShutdownWindow.xaml 的交互逻辑：向选中的设备发送远程重启或关机指令，并显示每台设备的应答。
    /// </summary>
    public partial class ShutdownWindow : Window
    {
        public ICollection<Device> SelectedDevices = new DeviceCollection();

        public ShutdownWindow()
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            SelectdeviceGrid.ItemsSource = this.SelectedDevices;
        }

        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            new SelectDeviceWindow(this.SelectedDevices) { Owner = this }.Show();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!XTGlobals.Permission.has(Permission.REMOTE_REBOOT))
            {
                MessageBox.Show("您没有该功能的操作权限，请咨询管理员。", "系统提示");
                return;
            }
            if (SelectedDevices.Count == 0)
            {
                MessageBox.Show("请选择设备。");
                return;
            }
            string type = btnReboot.IsChecked == true ? SysinfoIQ.TYPE_REBOOT : SysinfoIQ.TYPE_SHUTDOWN;
            string action = btnReboot.IsChecked == true ? "重启" : "关机";
            string authCode = AuthCodeBox.Password;
            txtResult.Clear();
            foreach (Device device in SelectedDevices)
            {
                if (!String.IsNullOrEmpty(authCode))
                {
                    device.Password = authCode;
                    device.Key = authCode;
                }
                IQTaskListener iqListener = new IQTaskListener();
                iqListener.Callback = new IQCallBack(delegate(IQ iqResult)
                {
                    string result = "已发送远程" + action + "指令";
                    if (iqResult.isError())
                    {
                        device.Authorize = "";
                        XMPPError error = iqResult.getError();
                        result = "失败";
                        if (error != null && XMPPError.Condition.service_unavailable.Equals(error.getCondition()))
                        {
                            result = "对方不在线";
                        }
                        else if (error != null && XMPPError.Condition.not_authorized.Equals(error.getCondition()))
                        {
                            result = "授权码错误";
                        }
                    }
                    showResult(device, result);
                });
                iqListener.Timeout = new IQTimeout(delegate()
                {
                    showResult(device, "连接超时");
                });
                iqListener.send(new SysinfoIQ(device.JID, device.Authorize, type, ""), 15, false);
            }
        }

        private void showResult(Device device, string result)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                txtResult.AppendText(device.Title + "：" + result + "\r\n");
            }));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
