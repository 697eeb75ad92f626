using System;
using System.Collections;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Windows;

namespace IXSALIA
{
    public class DeviceManager
    {
        Device device;

        public DeviceManager(Device device)
        {
            this.device = device;
        }

        /// <summary>
        /// Returns null when the device has no IP.
        /// </summary>
        private ManagementScope GetScope()
        {
            if (string.IsNullOrEmpty(device.IP))
                return null;

            ManagementPath path = new ManagementPath(@"\\" + device.IP + @"\Root\CIMV2");
            return new ManagementScope(path);
        }

        /// <summary>
        /// Reads Win32_OperatingSystem from the device; gives an empty table when the query fails.
        /// </summary>
        public Hashtable GetSystemInfo()
        {
            Hashtable result = new Hashtable();

            try
            {
                ObjectQuery query = new ObjectQuery("Select * from Win32_OperatingSystem");
                // A null scope from GetScope is passed through unchanged.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(GetScope(), query);
                foreach (ManagementObject os in searcher.Get())
                {
                    // Add throws on a repeated key, so more than one result row ends up in the
                    // catch.
                    result.Add("Caption", os["Caption"].ToString());
                    result.Add("OSArchitecture", os["OSArchitecture"].ToString());
                    // Convert.ToString turns a null CSDVersion into an empty string, where
                    // ToString would throw.
                    result.Add("CSDVersion", Convert.ToString(os["CSDVersion"]));
                    result.Add("CSName", os["CSName"].ToString());
                    result.Add("RegisteredUser", os["RegisteredUser"].ToString());
                    result.Add("SerialNumber", os["SerialNumber"].ToString());
                    result.Add("Version", os["Version"].ToString());
                    result.Add("SystemDrive", os["SystemDrive"].ToString());
                }
            }
            catch (Exception e)
            {
                // Errors are shown to the user, and whatever keys were already added are returned.
                MessageBox.Show(e.Message);
            }

            return result;
        }
    }
}
