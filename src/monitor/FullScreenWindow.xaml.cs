/*
 * Builds its XAML content and keeps the RemoteView passed in by its creator in a private field.
 */
namespace IXSALIA.monitor
{
    /// <summary>
    /// FullScreenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreenWindow
    {
        private RemoteView remoteView;
        public FullScreenWindow(RemoteView remoteView)
        {
            this.InitializeComponent();
            this.remoteView = remoteView;
        }
    }
}
