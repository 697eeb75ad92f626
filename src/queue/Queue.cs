using System.Collections.ObjectModel;

namespace IXSALIA.queue
{
    /// <summary>
    /// The waiting queue of people asking for service.
    /// </summary>
    public class Queue : ObservableCollection<QueueItem>
    {
    }
}
