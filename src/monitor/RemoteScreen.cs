/*
 * Keeps the monitor list box and a stored list of watched device IDs in step with a bound
 * collection of selected devices. An added device goes to the front of both. A removed device
 * first has its remote view disconnected and then leaves both. Replace, Move and Reset only pass
 * through to the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using IXSALIA.raldezo;

namespace IXSALIA.monitor
{
    public class RemoteScreen
    {
        public int ScreenSize;
        public Device device;

        public RemoteScreen()
        {
        }
    }

    /// <summary>
    /// 一个用于绑定“被选设备”的集合。
    /// 一个使用ObservableCollection因为它我们可以派生并截取集合已更改的事件。
    /// </summary>
    public class SelectedDevicesCollection : ObservableCollection<Device>
    {
        private MonitorView monitorView;

        public SelectedDevicesCollection(MonitorView monitorView)
        {
            this.monitorView = monitorView;
        }

        /// <summary>
        /// The handlers run before base.OnCollectionChanged, so the list box and the stored list
        /// are already updated when bound listeners are notified.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    e.NewItems.Cast<Device>().ToList().ForEach(OnAdded);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    e.OldItems.Cast<Device>().ToList().ForEach(OnRemoved);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }

            base.OnCollectionChanged(e);
        }

        private void OnAdded(Device o)
        {
            if (o != null)
            {
                this.AddDevice(o.ID);
                // Inserting at index 0 puts the newest selection first, as AddDevice does for new
                // IDs.
                monitorView.MonitorListBox.Items.Insert(0, o);
            }
        }

        private void OnRemoved(Device o)
        {
            if (o != null)
            {
                this.RemoveDevice(o.ID);
                // The tile's session ends before its tile goes.
                DependencyObject tile = monitorView.MonitorListBox.ItemContainerGenerator.ContainerFromItem(o);
                // The container is null when the item has none generated, and then no view is
                // disconnected; the lookup has to come before Items.Remove, after which the
                // container is gone.
                RemoteView view = tile == null ? null : MonitorView.FindVisualChild<RemoteView>(tile);
                if (view != null)
                {
                    view.doDisconnect();
                }
                monitorView.MonitorListBox.Items.Remove(o);
            }
        }

        public List<string> GetMonitorDevices()
        {
            return App.UserDB.GetListProperty(UserDB.PROP_KEY_MONITOR);
        }

        public void AddDevice(string ID)
        {
            List<string> list = this.GetMonitorDevices();
            // An ID already present keeps its place. Above 50 entries, only index 50, the oldest,
            // is dropped: 50 stored IDs plus a new one makes 51, and removing index 50 leaves 50.
            if (!list.Contains(ID))
            {
                list.Insert(0, ID);
            }
            if (list.Count > 50)
            {
                list.RemoveAt(50);
            }
            App.UserDB.SetListProperty(UserDB.PROP_KEY_MONITOR, list);
        }

        public void RemoveDevice(string ID)
        {
            List<string> list = this.GetMonitorDevices();
            if (list.Contains(ID))
            {
                list.Remove(ID);
            }
            // The list is written back on every call, even when the ID was absent.
            App.UserDB.SetListProperty(UserDB.PROP_KEY_MONITOR, list);
        }
    }
}
