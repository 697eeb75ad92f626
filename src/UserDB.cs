using System.Collections.Generic;
using IXSALIA.util;

namespace IXSALIA
{
    /// <summary>
    /// The logged-in user's key/value settings, in user.db under the user's own folder.
    /// A list is kept as one comma-separated value.
    /// </summary>
    public class UserDB : AppDB
    {
        public static string PROP_KEY_AUTO_BUSY = "auto.busy";
        public static string PROP_KEY_MONITOR = "monitor.list";
        public static string PROP_KEY_RECENT_DEVICES = "recent.devices";

        public UserDB() : base(XTGlobals.getUserDataPath() + "user.db")
        {
        }

        public List<string> GetListProperty(string name)
        {
            return StringUtils.String2List(GetProperty(name));
        }

        public void SetListProperty(string name, List<string> list)
        {
            SetProperty(name, StringUtils.List2String(list));
        }

        /// <summary>
        /// Newest first, without repeats, at most 10 ids.
        /// </summary>
        public void AddRecentDevice(string id)
        {
            List<string> list = GetListProperty(PROP_KEY_RECENT_DEVICES);
            list.Remove(id);
            list.Insert(0, id);
            if (list.Count > 10)
            {
                list.RemoveAt(10);
            }
            SetListProperty(PROP_KEY_RECENT_DEVICES, list);
        }
    }
}
