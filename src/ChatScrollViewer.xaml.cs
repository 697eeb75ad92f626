using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXSALIA
{
    public class ChatScrollViewer : FlowDocumentScrollViewer
    {
        public ChatScrollViewer()
        { }

        private ScrollViewer scrollViewer;

        /// <summary>
        /// This follows the first child at each level down to the first ScrollViewer and caches it.
        /// If the template is not applied yet, it returns null, and a null result is not cached, so
        /// the search runs again on the next access.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get
            {
                if (scrollViewer == null)
                {
                    DependencyObject childContainer = this;
                    while (VisualTreeHelper.GetChildrenCount(childContainer) > 0)
                    {

                        childContainer = VisualTreeHelper.GetChild((childContainer as Visual), 0);

                        if (childContainer is ScrollViewer)
                        {
                            break;
                        }
                    }
                    scrollViewer = childContainer as ScrollViewer;
                }
                
                return scrollViewer;
            }
        }

        /// <summary>
        /// This does nothing while no inner ScrollViewer can be found.
        /// </summary>
        public void ScrollToEnd()
        {
            if (ScrollViewer != null)
            {
                this.ScrollViewer.ScrollToEnd();
            }
        }
    }
}
