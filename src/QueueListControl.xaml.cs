using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXSALIA.queue;

namespace IXSALIA
{
    /// <summary>
    /// QueueListControl.xaml 的交互逻辑：等待服务的客户（App.Queue），接入即打开会话。
    /// </summary>
    public partial class QueueListControl : UserControl
    {
        public QueueListControl()
        {
            InitializeComponent();
            QueueGrid.ItemsSource = App.Queue;
        }

        private void AckBtn_Click(object sender, RoutedEventArgs e)
        {
            App.Roster.ackQueue(QueueGrid.SelectedItem as QueueItem);
        }

        private void QueueGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AckBtn_Click(sender, e);
        }
    }
}
