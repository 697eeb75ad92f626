/*
 * Shows the user's monitored devices as a list, loads the saved selection on a background worker,
 * and handles screen size and fullscreen for every entry. InitMonitorDevice reads saved device IDs
 * off the UI thread, then uses Dispatcher.Invoke to add the matching roster devices and a trailing
 * placeholder entry. It then restores the saved size. The size menu, fullscreen requests and
 * Escape all write Device.ScreenSize on each list item: the shared ScreenSize value, or
 * FULL_SCREEN for one device and 0 for the rest. Size changes are written back to the user
 * database under "monitor.config".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using IXSALIA.util;
using System.Windows.Threading;

namespace IXSALIA.monitor
{
    /// <summary>
    /// MonitorView.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorView : UserControl
    {


        /// <summary>
        /// Started once from the constructor; DoWork is the only event attached, so its single job
        /// is InitMonitorDevice.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgWork = new System.ComponentModel.BackgroundWorker();

        private static MonitorView INSTANCE = null;

        public ICollection<Device> SelectedDevices;
        public static MonitorView Instance
        {
            get
            {
                // The collection is assigned only after the constructor returns. The worker's
                // Dispatcher.Invoke callbacks cannot run until the UI thread is free, so when this
                // getter runs on the UI thread they already see SelectedDevices set.
                if (INSTANCE == null)
                {
                    INSTANCE = new MonitorView();
                    INSTANCE.SelectedDevices = new SelectedDevicesCollection(INSTANCE);
                }

                return INSTANCE;
            }
        }


        /// <summary>
        ///草稿
        /// </summary>
        public int ScreenSize = NORMAL_SCREEN;
        /// <summary>
        /// Sizes 1 to 3 come from the size menu, and FULL_SCREEN is given to the single enlarged
        /// device. The fullscreen handlers give every other device 0.
        /// </summary>
        public static int FULL_SCREEN = 4;
        public const int SMALL_SCREEN = 1;
        public const int NORMAL_SCREEN = 2;
        public const int LARGE_SCREEN = 3;

        

        public MonitorView()
        {
            InitializeComponent();
            // Both events are static, so this instance stays subscribed for as long as those
            // sources live.
            App.FullscreenHandler += new EventHandler(App_FullscreenHandler);
            RemoteView.RemoteScreenHandler += new RemoteView.UserRequest(RemoteView_RemoteScreenHandler);
            bgWork.WorkerReportsProgress = true;
            bgWork.WorkerSupportsCancellation = true;
            bgWork.DoWork += new DoWorkEventHandler(bw_DoWork);
            if (!bgWork.IsBusy)
            {
                bgWork.RunWorkerAsync();

            }
            if (XTGlobals.IsCustomerVersion || XTGlobals.Standalone)
            {

                MultiScreenText.Text = App.Locale("TxtMultiScreen2");
            }
            // Checked after the customer/standalone branch, so the monitor title wins when both
            // flags are set.
            if (XTGlobals.IsMonitorVersion)
            {
                MultiScreenText.Text = App.Locale("RealTimeMonitor");
            }
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            InitMonitorDevice();

        }
        
        public const string ADDUSER_REMOTEVIEW_FLAG = "AddBtn";
        private void InitMonitorDevice()
        {
            // Read on the worker thread; only the list updates below are marshalled to the UI
            // thread.
            List<string> devicesID = App.UserDB.GetListProperty(UserDB.PROP_KEY_MONITOR);
            this.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        foreach (string s in System.Linq.Enumerable.Reverse(devicesID)) // saved newest first; each add goes to the top
                        {
                            Device d = App.Roster.findDevice(s);
                            if (d == null)
                                continue;
                            SelectedDevices.Add(d);
                        }
                    }
            ));

            // Placeholder entry whose ID, JID and Status all equal ADDUSER_REMOTEVIEW_FLAG, so
            // handlers can tell it apart from real devices. It goes straight into
            // MonitorListBox.Items, not into SelectedDevices.
            Device ad_dev = new Device();
            ad_dev.Status = ADDUSER_REMOTEVIEW_FLAG;
            ad_dev.ID = ADDUSER_REMOTEVIEW_FLAG;
            ad_dev.JID = ADDUSER_REMOTEVIEW_FLAG;
            this.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        MonitorListBox.Items.Add(ad_dev);
                    }
            ));

            //初始化用户选择的屏幕大小
            string userScreenSize = App.UserDB.GetProperty("monitor.config", null);
            if (!String.IsNullOrEmpty(userScreenSize))
            {
                // The saved value is whatever FontSelectedChange stored, normally "1" to "3", and
                // int.Parse throws on anything non-numeric. An unknown number matches no case, so
                // no size is applied, no menu item is checked, and ScreenSize stays NORMAL_SCREEN.
                int size = int.Parse(userScreenSize);
                // The click handlers ignore their arguments, so passing null is enough. They reach
                // the UI through FontSelectedChange's Dispatcher.Invoke even though this code runs
                // on the worker thread.
                switch (size)
                {
                    case SMALL_SCREEN:
                        FontSmallItem_Click(null, null);
                        break;
                    case NORMAL_SCREEN:
                        FontNormalItem_Click(null, null);
                        break;
                    case LARGE_SCREEN:
                        FontBigItem_Click(null, null);
                        break;


                }
            }
            else
            {
                // With no saved value, the default NORMAL_SCREEN is applied and then stored.
                FontSelectedChange();
            }

        }

        /// <summary>
        /// A device asks to be shown alone. If the app is not fullscreen, it switches fullscreen on
        /// and enlarges that device. If it already is fullscreen and another device is enlarged,
        /// the request moves the enlargement to this device. If this device is already FULL_SCREEN,
        /// nothing happens.
        /// </summary>
        void RemoteView_RemoteScreenHandler(object sender, Device e)
        {

            if (App.Fullscreen == false)
            {
                App.Fullscreen = !App.Fullscreen;
                e.ScreenSize = FULL_SCREEN;

                foreach (Device d in MonitorListBox.Items)
                {
                    if (!d.Equals(e))
                        d.ScreenSize = 0;
                }

                // The scrollbar is disabled so the single enlarged device fills the view instead
                // of scrolling.
                ScrollViewer sv = FindVisualChild<ScrollViewer>(MonitorListBox);
                if (sv != null)
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            else
            {
                if (e.ScreenSize != FULL_SCREEN)
                {
                    e.ScreenSize = FULL_SCREEN;
                    foreach (Device d in MonitorListBox.Items)
                    {
                        if (!d.Equals(e))
                            d.ScreenSize = 0;
                    }

                    //影藏滚动条
                    ScrollViewer sv = FindVisualChild<ScrollViewer>(MonitorListBox);
                    if (sv != null)
                        sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
            }
        }

        /// <summary>
        /// Runs whenever App raises FullscreenHandler, in both directions. Each time it resets
        /// every device to the shared ScreenSize, so any single enlarged device returns to the
        /// common size.
        /// </summary>
        void App_FullscreenHandler(object sender, EventArgs e)
        {


            if (App.Fullscreen)
            {
                TopBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                TopBorder.Visibility = System.Windows.Visibility.Visible;
                //恢复滚动条
                ScrollViewer sv = FindVisualChild<ScrollViewer>(MonitorListBox);
                if (sv != null)
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }

            foreach (Device d in MonitorListBox.Items)
                d.ScreenSize = ScreenSize;
            // Gives the list keyboard focus so MonitorListBox_KeyDown receives Escape.
            MonitorListBox.Focus();

        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // Accounts without VIP may monitor at most two devices. The message tells the user the
            // free quota is reached and suggests upgrading to VIP.
            if (App.User.VIP == false && SelectedDevices.Count >= 2)
            {
                MessageBox.Show("您已达到免费配额的限制，如您需要更多配额，或需要更多高级功能，请升级为VIP版本。", "系统提示");
                return;
            }

            // The window receives the shared collection itself, so devices it adds go straight
            // into this view's selection.
            SelectDeviceWindow sdw = new SelectDeviceWindow(SelectedDevices, ScreenSize);
            sdw.Show();

           
        }

        private void FontSmallItem_Click(object sender, RoutedEventArgs e)
        {
            ScreenSize = SMALL_SCREEN;

            FontSelectedChange();
        }

        private void FontNormalItem_Click(object sender, RoutedEventArgs e)
        {
            ScreenSize = NORMAL_SCREEN;

            FontSelectedChange();
        }

        private void FontBigItem_Click(object sender, RoutedEventArgs e)
        {
            ScreenSize = LARGE_SCREEN;

            FontSelectedChange();
        }

        private void SwitchDesktop_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies ScreenSize to every list item, the placeholder included. It sets the check marks
        /// so exactly one of the three matching items is checked, and stores the number as text;
        /// for example, LARGE_SCREEN is saved as "3" and parsed back by InitMonitorDevice.
        /// </summary>
        private void FontSelectedChange()
        {
            //设置大小
            this.Dispatcher.Invoke(new Action(
                () =>
                {

                    foreach (Device d in MonitorListBox.Items)
                    {
                        d.ScreenSize = ScreenSize;

                    }

                    this.FontSmallItem.IsChecked = ScreenSize == SMALL_SCREEN;
                    this.FontNormalItem.IsChecked = ScreenSize == NORMAL_SCREEN;
                    this.FontBigItem.IsChecked = ScreenSize == LARGE_SCREEN;
                    App.UserDB.SetProperty("monitor.config", ScreenSize.ToString());
                }
            ));
        }

        private void BtnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            App.Fullscreen = !App.Fullscreen;
        }

        private void MonitorListBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // Escape leaves fullscreen and restores the shared size on every device. The scrollbar
            // returns to Auto here, while App_FullscreenHandler sets it to Visible.
            if (e.Key == Key.Escape)
            {
                App.Fullscreen = false;

                foreach (Device d in MonitorListBox.Items)
                {
                    d.ScreenSize = ScreenSize;
                }

                //恢复滚动条

                ScrollViewer sv = FindVisualChild<ScrollViewer>(MonitorListBox);
                if (sv != null)
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;

            // An image at opacity 0 is still hit-tested in WPF, so a hidden image keeps receiving
            // MouseEnter and can reappear on hover.
            img.Opacity = 1;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = (Image)sender;

            img.Opacity = 0;
        }


        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Searches depth first in child order and returns the first match, which may be deep
            // inside an earlier branch. It returns null when nothing matches. For a ListBox this
            // finds the ScrollViewer inside its template.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        ///< summary>
        /// 寻找指定类型的子对象。
        ///< /summary>
        ///< typeparam name="childItem">子对象的类型。< /typeparam>
        ///< param name="obj">要寻找的父对象。< /param>
        ///< returns>所找到的子对象。不存在时返回null。< /returns>
        public static childItem FindCurrentVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Unlike FindVisualChild, this checks only direct children and never recurses. It also
            // writes the matched type to the console.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    Console.WriteLine(child.GetType());
                    return (childItem)child;
                }

            }
            return null;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender must be a Grid, or the cast throws.
            Image img = FindCurrentVisualChild<Image>((Grid)sender);
            // The placeholder's image, tagged with ADDUSER_REMOTEVIEW_FLAG as its Uid, is left
            // alone so the add button does not fade in and out.
            if (img != null && img.Uid != ADDUSER_REMOTEVIEW_FLAG)
                img.Opacity = 1;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = FindCurrentVisualChild<Image>((Grid)sender);
            if (img != null && img.Uid != ADDUSER_REMOTEVIEW_FLAG)
                img.Opacity = 0;
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = (Image)sender;
            // The image's Uid carries the device ID, which is looked up in the roster again rather
            // than taken from the list item.
            Device d = App.Roster.findDevice(img.Uid);
            SelectedDevices.Remove(d);
        }
    }
}
