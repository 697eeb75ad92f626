namespace IXSALIA.mobile.DeviceData
{
    /// <summary>
    /// Rows of a phone's process, installed software, log and service lists (Device.mbProcessList,
    /// mbSoftwareList, mbLogList, mbServiceList); no code reads their fields yet.
    /// </summary>
    public class mbProcess
    {
    }

    public class InstallSoft
    {
    }

    public class MbLogInfo
    {
    }

    public class MbServiceInfo
    {
    }
}
