using System.Collections.ObjectModel;

namespace IXSALIA
{
    /// <summary>
    /// The roster's device list, observable so that lists bound to it follow its changes.
    /// </summary>
    public class DeviceCollection : ObservableCollection<Device>
    {
    }
}
