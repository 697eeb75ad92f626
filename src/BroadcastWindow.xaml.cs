using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using IXSALIA.util;
using IXSALIA.xmpp;

namespace IXSALIA
{
    /// <summary>
    /// BroadcastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BroadcastWindow : Window
    {
        public ICollection<Device> SelectedDevices = new DeviceCollection();
        public BroadcastWindow()
        {
            InitializeComponent();
            init();
        }
        private void init()
        {
            txtBody.Focus();
            SelectdeviceGrid.ItemsSource = this.SelectedDevices;
            this.btnSend.Click += new RoutedEventHandler(btnSend_Click);
            this.btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
        }
        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            // The selection window edits the same collection the grid is bound to, so its changes
            // show here directly.
            new SelectDeviceWindow(this.SelectedDevices) { Owner = this }.Show();
        }
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevices == null || SelectedDevices.Count == 0)
            {
                MessageBox.Show("请选择接收消息的对象。");
                return;
            }
            if (String.IsNullOrWhiteSpace(txtBody.Text))
            {
                MessageBox.Show("请输入要群发的内容。");
                return;
            }
            // A body longer than 100 characters is refused.
            if (txtBody.Text.Length > 100)
            {
                MessageBox.Show("消息内容需少于50个字符，更多的内容建议放在网页链接中。");
                return;
            }
            if (!String.IsNullOrWhiteSpace(txtLink.Text) && !"http://".Equals(txtLink.Text))
            {
                if (!txtLink.Text.StartsWith("http://") && !txtLink.Text.StartsWith("https://"))
                {
                    // The scheme is written back into the box, so the validated text is exactly
                    // what gets sent.
                    txtLink.Text = "http://" + txtLink.Text;
                }
                if (!StringUtils.IsURL(txtLink.Text))
                {
                    MessageBox.Show("无效的网页链接地址，请重新输入。");
                    return;
                }
            }

            doSend();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void doSend()
        {
            // Pop-up mode sends headline messages with the link as subject. Chat mode appends the
            // link in parentheses to the body.
            if (btnPopMode.IsChecked == true)
            {
                //以关闭按钮弹窗模式发送
                Message msg = new Message();
                msg.setType(Message.Type.headline);
                if (!String.IsNullOrWhiteSpace(txtLink.Text) && !"http://".Equals(txtLink.Text))
                {
                    msg.setSubject(txtLink.Text);
                }
                msg.setBody(txtBody.Text);
                // One Message object is reused for every device; only the recipient changes before
                // each send.
                foreach (Device d in SelectedDevices)
                {
                    msg.setTo(d.JID);
                    AgentService.sendPacket(msg);
                }
                MessageBox.Show("消息广播已发送。", "系统提示");
            }
            else
            {
                //会话模式发送
                Message msg = new Message();
                msg.setType(Message.Type.chat);
                StringBuilder sb = new StringBuilder();
                sb.Append(txtBody.Text);

                if (!String.IsNullOrWhiteSpace(txtLink.Text) && !"http://".Equals(txtLink.Text))
                {
                    sb.Append("( ").Append(txtLink.Text).Append(" )");
                }
                msg.setBody(sb.ToString());

                foreach (Device d in SelectedDevices)
                {
                    msg.setTo(d.JID);
                    AgentService.sendPacket(msg);
                }
                MessageBox.Show("消息广播已发送。", "系统提示");
            }
        }
    }
}
