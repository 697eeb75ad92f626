using System;
using System.Collections.Generic;
using System.Text;

namespace IXSALIA.util
{
    /// <summary>
    /// Addresses on the web console (XTGlobals.ApiURL and ApiPort) that lead to the page named by
    /// the parameter pid.
    /// </summary>
    public class XTApiUtils
    {
        public static string getRedirectURL(Dictionary<string, string> parameters)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("http://").Append(XTGlobals.ApiURL).Append(":").Append(XTGlobals.ApiPort).Append("/redirect");
            string separator = "?";
            foreach (KeyValuePair<string, string> p in parameters)
            {
                buf.Append(separator).Append(Uri.EscapeDataString(p.Key)).Append("=").Append(Uri.EscapeDataString(p.Value));
                separator = "&";
            }
            return buf.ToString();
        }

        /// <summary>
        /// The same address signed in as the logged-in user: uid and the hash of the password.
        /// </summary>
        public static string getAuthRedirectURL(Dictionary<string, string> parameters)
        {
            return getAuthRedirectURL(parameters, App.User);
        }

        public static string getAuthRedirectURL(Dictionary<string, string> parameters, User user)
        {
            Dictionary<string, string> auth = new Dictionary<string, string>(parameters);
            auth["uid"] = user.ID;
            auth["pwd"] = StringUtils.hash(user.Password);
            return getRedirectURL(auth);
        }
    }
}
