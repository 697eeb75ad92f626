using System;
using System.Windows;
using IXSALIA.device;
using IXSALIA.util;
using IXSALIA.xmpp.ext;

namespace IXSALIA
{
    /// <summary>
    /// EventLogPopWindow.xaml 的交互逻辑：会话结束后填写工单（问题类别和描述），以 EventIQ 发送。
    /// </summary>
    public partial class EventLogPopWindow : Window
    {
        private Device device;

        public EventLogPopWindow(Device device)
        {
            InitializeComponent();
            this.Icon = XTGlobals.Icon;
            this.device = device;
            this.Title = "工单 - " + device.Title;
            TypeTree.ItemsSource = XTGlobals.EventLogTypeList.Items;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            EventLogTypeTree type = TypeTree.SelectedItem as EventLogTypeTree;
            if (type == null)
            {
                MessageBox.Show("请选择问题类别。", "系统提示");
                return;
            }
            EventIQ.Send(device.JID, "[" + type.Title + "] " + txtBody.Text.Trim(), EventIQ.EventType.eventlog);
            this.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
