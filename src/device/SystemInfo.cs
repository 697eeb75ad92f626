namespace IXSALIA.device
{
    /// <summary>
    /// A device's system information and the rows of its process, software, service and event
    /// lists (Device.Sysinfo, ProcessList, SoftwareList, ServiceList, EventList); no code reads
    /// their fields yet.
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
