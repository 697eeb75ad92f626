/*
 * Shows one notification as a popup in the bottom-right of the work area and records it in
 * NotifyManager's notice history. The body is rendered as plain text or as a hyperlink. Open
 * popups are tracked by notification id in a static dictionary, so CloseWindows can close one by
 * id. The Closed handler removes that entry and runs the close callback. Each button runs its own
 * callback before closing, so the close callback also follows OK or cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using IXSALIA.util;
using System.Diagnostics;
using IXSALIA.model;

namespace IXSALIA {
    /// <summary>
    /// NotifyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NotifyWindow : Window {

        private Notify notify;
        private static Dictionary<string, NotifyWindow> windowsList;

        public NotifyWindow (Notify notify) {
            InitializeComponent();
            this.notify = notify;

            // The notice is recorded in the constructor, before the window is shown. Reading
            // notify.Link here already applies its http prefix.
            NotifyManager.Instance.AddNotice(new Notice {
                Title = notify.Title,
                Link = (String.IsNullOrEmpty(notify.Link)) ? null : notify.Link,
                Type = notify.Type,
                Datetime = DateTime.Now.ToString()
            });

            init();
            // Reading ID assigns a generated id when none was set, so windows without an explicit
            // id are registered too. A later window with the same id replaces the earlier entry.
            if (!string.IsNullOrEmpty(notify.ID)) {
                WindowsList[notify.ID] = this;
            }
            this.Closed += NotifyWindow_Closed;
        }

        private void init() {
            // Anchored to the bottom-right using the window's own Height and Width; the work area
            // excludes the taskbar.
            Top = SystemParameters.WorkArea.Height - this.Height;
            Left = SystemParameters.WorkArea.Width - this.Width;
            if (string.IsNullOrEmpty(notify.Link)) { // no link
                bodyText.Text = notify.Body;
            } else {
                Hyperlink hyperLink = new Hyperlink();
                // new Uri throws if the link, after prefixing, is still not a valid absolute URI.
                hyperLink.NavigateUri = new Uri(notify.Link);
                hyperLink.Inlines.Add(notify.Body);
                hyperLink.RequestNavigate += hyperLink_RequestNavigate;
                bodyText.Inlines.Add(hyperLink);
            }
            titleText.Text = notify.Title;
            // button visible
            if (notify.OkCallback != null || notify.CancelCallback != null) { // any button
                BtnBar.Visibility = Visibility.Visible;
            } else {
                BtnBar.Visibility = Visibility.Collapsed;
            }
            if (notify.OkCallback != null) { // Ok button
                OkBtn.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(notify.OkText)) {
                    OkBtn.Content = notify.OkText;
                }
            } else {
                OkBtn.Visibility = Visibility.Collapsed;
            }
            if (notify.CancelCallback != null) { // cancel button
                CancelBtn.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(notify.CancelText)) {
                    CancelBtn.Content = notify.CancelText;
                }
            } else {
                CancelBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void hyperLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
            this.Close();
        }

        /// <summary>
        /// The title-bar close button counts as cancel and runs the cancel callback.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e) {
            if (notify.CancelCallback != null) {
                notify.CancelCallback();
            }
            this.Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e) {
            if (notify.OkCallback != null) {
                notify.OkCallback();
            }
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e) {
            if (notify.CancelCallback != null) {
                notify.CancelCallback();
            }
            this.Close();
        }

        /// <summary>
        /// Created on first access and shared by every NotifyWindow.
        /// </summary>
        public static Dictionary<string, NotifyWindow> WindowsList {
            get {
                if (windowsList == null) {
                    windowsList = new Dictionary<string, NotifyWindow>();
                }
                return windowsList;
            }
        }

        /// <summary>
        /// Unknown ids are ignored. Closing raises NotifyWindow_Closed, which removes the entry.
        /// </summary>
        public static void CloseWindows (string id) {
            if (WindowsList.ContainsKey(id)) {
                NotifyWindow window;
                WindowsList.TryGetValue(id, out window);
                if (window != null) {
                    window.Close();
                }
            }
        }

        private void NotifyWindow_Closed(object sender, System.EventArgs e) {
            // remove dictionary
            NotifyWindow listed;
            // The entry is removed only if it still points to this window, so closing an older
            // popup does not unregister a newer one with the same id.
            if (notify != null && WindowsList.TryGetValue(notify.ID, out listed) && listed == this) {
                WindowsList.Remove(notify.ID);
            }
            if (notify.CloseCallback != null) {
                notify.CloseCallback();
            }
        }
    }
}
