/*
 * MainMenu describes one navigation entry (key, icon path, display name, status and total), and
 * its Name, Status and Total setters raise PropertyChanged so bound views refresh. getList builds
 * a new shared list on each call, choosing entries from the XTGlobals edition flags. Outside the
 * monitor edition you get Home, labelled with the user's name, and Queue; inside it you get
 * Monitor and VideoSetting. Device is added unless the customer edition is set. For example, a
 * monitor edition that is not the customer edition gives Monitor, VideoSetting, Device.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IXSALIA.util;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using System.Net.Sockets;


using AutoUpdaterDotNET;
using System.Windows.Threading;

namespace IXSALIA
{
    class MainMenu : INotifyPropertyChanged
    {
        public string Key { get; set; }
        public string Icon { get; set; }
        private string name;
        public string Name {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        private int status;

        public int Status {
            get { return status; }
            set
            {
                this.status = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            }
        }
        private int total;

        public int Total
        {
            get { return total; }
            set
            {
                this.total = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Total"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is attached, and the setters call this after
        /// storing the value, so handlers read the new value; it fires even when the value is
        /// unchanged.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Static and shared by all callers; each getList call points it at a new list, so lists
        /// returned earlier are not changed later.
        /// </summary>
        static List<MainMenu> menuList;
        /// <summary>
        /// The list is built at each call (each login), so the user name and edition flags are the current ones.
        /// </summary>
        public static List<MainMenu> getList()
        {
            {
   
                menuList = new List<MainMenu>();
                if (!XTGlobals.IsMonitorVersion)
                {
                    menuList.Add(new MainMenu { Key = "Home", Name = App.User.Name, Icon = "Images/home.png", Status = 0 });
                }
                if (XTGlobals.IsMonitorVersion)
                {
                    // These initializers set the status field directly, so no PropertyChanged is
                    // raised, and no handler could be attached yet anyway.
                    menuList.Add(new MainMenu { Key = "Monitor", Name = App.Locale("RealTimeMonitor"), Icon = "Images/ic_monitor.png", status = 0 });
                    menuList.Add(new MainMenu { Key = "VideoSetting", Name = App.Locale("VideoSetting"), Icon = "Images/ic_tool.png", status = 0 });
                }
               
             
                // This check is separate from the monitor flag, so Device can follow either
                // edition's entries.
                if (!IXSALIA.util.XTGlobals.IsCustomerVersion)
                {
                    menuList.Add(new MainMenu { Key = "Device", Name = App.Locale("MDevice"), Icon = "Images/ic_monitor.png", Status = 0 });
               
                }
                if (!IXSALIA.util.XTGlobals.IsMonitorVersion)
                {
                    menuList.Add(new MainMenu { Key = "Queue", Name = App.Locale("MQueue"), Icon = "Images/ic_chat.png", Status = 0 });
                }
                
             
            }
            return menuList;
        }
    }

}
