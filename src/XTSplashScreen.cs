using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace IXSALIA
{
    public class XtSplashScreen : SplashScreen
    {
        private DispatcherTimer dt;
        public XtSplashScreen(string resourceName):base(resourceName)
        {
        }

        /// <summary>
        /// Repeat calls while the timer exists are ignored. The splash is shown without auto-close
        /// and closes only when minDur has elapsed.
        /// </summary>
        public void Show(TimeSpan minDur, bool topmost = true)
        {
            if (dt == null)
            {
                base.Show(false, topmost);
                dt = new DispatcherTimer(minDur, DispatcherPriority.Loaded, CloseAfterDelay, Dispatcher.CurrentDispatcher);
            }
        }

        /// <summary>
        /// The timer is stopped first so that the tick fires once. The splash then fades out over
        /// 300 ms.
        /// </summary>
        private void CloseAfterDelay(object sender, EventArgs e)
        {
            dt.Stop();
            Close(TimeSpan.FromMilliseconds(300));
        }
    }
}
