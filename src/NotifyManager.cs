using System.Collections.ObjectModel;
using IXSALIA.model;

namespace IXSALIA
{
    /// <summary>
    /// The history of the notices shown in this run, newest first.
    /// </summary>
    public class NotifyManager
    {
        private static NotifyManager instance = new NotifyManager();
        public static NotifyManager Instance
        {
            get { return instance; }
        }

        public ObservableCollection<Notice> Notices = new ObservableCollection<Notice>();

        public void AddNotice(Notice notice)
        {
            Notices.Insert(0, notice);
        }
    }
}
