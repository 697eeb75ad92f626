/*
 * Declares an internal class DeviceCPU that has no members.
 */
namespace IXSALIA.mobile.DeviceData
{
    class DeviceCPU
    {
    }
}
