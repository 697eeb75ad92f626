using System.Collections.Generic;
using IXSALIA.util;

namespace IXSALIA.model
{
    /// <summary>
    /// The rights the corp property "permission" grants, as a comma-separated list of the names
    /// below, e.g. "file.transfer,remote.reboot". Built with no text, it grants all.
    /// </summary>
    public class Permission
    {
        public static string USER_DELETE = "user.delete";
        public static string FILE_TRANSFER = "file.transfer";
        public static string REMOTE_CONTROLLER_MODE = "remote.controller.mode";
        public static string REMOTE_REBOOT = "remote.reboot";

        private List<string> granted;

        public Permission()
        {
        }

        public Permission(string permission)
        {
            granted = StringUtils.String2List(permission);
        }

        public bool has(string permission)
        {
            return granted == null || granted.Contains(permission);
        }
    }
}
