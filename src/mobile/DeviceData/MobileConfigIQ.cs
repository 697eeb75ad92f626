/*
 * Defines an XMPP IQ of type SET addressed to a device. Its child element is an empty cmd in the
 * xt:mobileconfig namespace, carrying a path attribute and an optional token. param is filled in
 * by the parser but is not written into the XML.
 */
using System;
using System.Linq;
using System.Text;
using IXSALIA.xmpp;


namespace IXSALIA.mobile.DeviceData
{
    public class MobileConfigIQ : IQ
    {
        private string path;
        private string token;
        private string param;

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public void setParam(string param)
        {
            this.param = param;
        }

        /// <summary>
        /// The parameterless form leaves the IQ's address, type, path and token unset.
        /// MobileConfigIQProvider uses it when building a parsed reply.
        /// </summary>
        public MobileConfigIQ()
        {

        }

        public MobileConfigIQ(string to, string path,string token)
        {
            this.setTo(to);
            this.setType(Type.SET);
            this.path = path;
            this.token = token;
        }

        public override string getChildElementXML()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("<cmd xmlns=\"xt:mobileconfig\" ");
            // When the token is null, the token attribute is left out entirely. With token "t" and
            // path "a" the output is <cmd xmlns="xt:mobileconfig" token="t" path="a" ></cmd>.
            if (token != null)
            {
                buf.Append("token=\"").Append(token).Append("\" ");
            }
            // Path is always written. A null path produces path="".
            buf.Append("path=\"").Append(path).Append("\" ");
            buf.Append(">");
            buf.Append("</cmd>");
            return buf.ToString();
        }
    }
}
