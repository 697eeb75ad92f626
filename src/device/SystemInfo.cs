namespace IXSALIA.device
{
    /// <summary>
    /// Empty types for a device's system information and the rows of its process, software,
    /// service and event lists: the types of Device.Sysinfo, ProcessList, SoftwareList,
    /// ServiceList and EventList.
    /// </summary>
    public class SystemInfo
    {
    }

    public class Process
    {
    }

    public class Software
    {
    }

    public class Service
    {
    }

    public class EventItem
    {
    }
}
