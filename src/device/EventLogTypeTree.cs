using System.Collections.Generic;

namespace IXSALIA.device
{
    /// <summary>
    /// A node of the work-order category tree (corp property "eventlog.typeList").
    /// Items is never null, also after JSON reading, which runs no constructor.
    /// </summary>
    public class EventLogTypeTree
    {
        public bool IsRoot { get; set; }

        public string Title { get; set; }

        private List<EventLogTypeTree> items;
        public List<EventLogTypeTree> Items
        {
            get { return items ?? (items = new List<EventLogTypeTree>()); }
            set { items = value; }
        }
    }
}
