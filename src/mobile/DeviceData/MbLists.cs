namespace IXSALIA.mobile.DeviceData
{
    /// <summary>
    /// Empty types for the rows of a phone's process, installed software, log and service lists:
    /// the element types of Device.mbProcessList, mbSoftwareList, mbLogList and mbServiceList.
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
