/*
 * Static helpers for an XMPP-style client: building and splitting JIDs, random codes, MD5 hex
 * digests, JSON conversion via DataContractJsonSerializer, and formatting of IPs, byte sizes,
 * paths and comma lists. No method keeps state between calls. toJID and toResource combine:
 * toResource adds the "xt_" prefix that toJID then appends after the slash, and toUID recovers the
 * id from such a JID.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security;
using System.Text.RegularExpressions;
using System.Text;

namespace IXSALIA.util
{
    public class StringUtils
    {
        /// <summary>
        /// Builds "id@domain" from XTGlobals.XMPP_DOMAIN and adds "/resource" only when a resource
        /// is given, e.g. id "u1", resource "xt_pc" gives "u1@&lt;domain&gt;/xt_pc".
        /// </summary>
        public static string toJID(string id, string resource = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(id);
            sb.Append("@");
            sb.Append(XTGlobals.XMPP_DOMAIN);
            if (!string.IsNullOrEmpty(resource))
            {
                sb.Append("/").Append(resource);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds the "xt_" prefix at most once: "pc" becomes "xt_pc", "xt_pc" stays as is, and null
        /// or empty input is returned unchanged.
        /// </summary>
        public static string toResource(string appType)
        {
            string resource = appType;
            if (!string.IsNullOrEmpty(resource) && !resource.StartsWith("xt_"))
            {
                resource = "xt_" + appType;
            }
            return resource;
        }

        /// <summary>
        /// Keeps the text before the first "@", so "u1@domain/xt_pc" gives "u1"; a null jid gives
        /// an empty string.
        /// </summary>
        public static string toUID(string jid)
        {
            string userId = "";
            if (jid != null)
            {
                userId = jid.Substring(0, jid.IndexOf("@"));
            }
            return userId;
        }

        /// <summary>获取随机字符串
        /// 
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string random(int len)
        {
            int number;
            char code;

            string checkCode = String.Empty;

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] buffer = new byte[4];

                for (int i = 0; i < len; i++)
                {
                    rng.GetBytes(buffer);
                    // Masking off the sign bit keeps number non-negative, so the remainders below
                    // stay within '0'-'9' and 'A'-'Z'. The lowest bit picks digit or letter; the
                    // remainders come from the bits above it.
                    number = BitConverter.ToInt32(buffer, 0) & int.MaxValue;

                    // Example: number 24 is even, 24/2 % 10 = 2, giving '2'; number 7 is odd, 7/2
                    // % 26 = 3, giving 'D'.
                    if (number % 2 == 0)
                        code = (char)('0' + (ushort)(number / 2 % 10));
                    else
                        code = (char)('A' + (ushort)(number / 2 % 26));

                    checkCode += code.ToString();
                }
            }
            return checkCode;
        }

        public static string escapeForXML(string str)
        {
            return SecurityElement.Escape(str);
        }

        /// <summary>
        /// 返回一个字符串的MD5散列值
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static string hash(string sourceString)
        {
            return hash(Encoding.UTF8, sourceString);
        }

        /// <summary>
        /// 返回一个字符串的MD5散列值
        /// </summary>
        /// <param name="encode">指定编码格式</param>
        /// <param name="sourceString">字符串</param>
        /// <returns></returns>
        public static string hash(Encoding encode, string sourceString)
        {
            byte[] result = MD5.Create().ComputeHash(encode.GetBytes(sourceString));
            StringBuilder strbul = new StringBuilder(32);
            for (int i = 0; i < result.Length; i++)
            {
                // PadLeft keeps each byte at two lowercase hex digits (byte 10 is "a", padded to
                // "0a"), so the 16-byte MD5 digest always yields 32 characters.
                strbul.Append(result[i].ToString("x").PadLeft(2, '0'));//x为小写

            }
            return strbul.ToString();
        }

        /// <summary>
        /// 返回一个utf-8字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string toUTF8(string str)
        {
            // Round-trips through UTF-8 bytes; a well-formed string comes back equal, while lone
            // surrogates are replaced by U+FFFD under the default encoder.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str);
            return Encoding.UTF8.GetString(utf8Bytes);
        }

        /// <summary>
        /// Convert an C# object to JSON data format string
        /// </summary>
        /// <param name="obj">the object to serialize</param>
        /// <returns>JSON Data(string) </returns>
        public static string toJson(object obj)
        {
            // obj must be non-null because its runtime type picks the contract; the serializer
            // writes UTF-8, which is why the buffer is decoded as UTF-8.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                ser.WriteObject(stream, obj);
                StringBuilder sb = new StringBuilder();
                sb.Append(Encoding.UTF8.GetString(stream.ToArray()));
                return sb.ToString();
            }
        }

        /// <summary>
        /// JSON Data to C# Object
        /// C#对象需要有[DataContract] [DataMember]标注为可序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static T jsonToObject<T>(string jsonString)
        {
            // Any failure, including malformed JSON, is printed to the console and turned into
            // default(T), so callers cannot tell a parse error from a JSON null.
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
                T res = (T)ser.ReadObject(stream);
                stream.Close(); return res;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
            }
            return default(T);
        }


        public static string ipToString(long ip)
        {
            var sb = new StringBuilder();
            sb.Append(ip >> 24 & 0xFF);
            sb.Append('.');
            sb.Append(ip >> 16 & 0xFF);
            sb.Append('.');
            sb.Append(ip >> 8 & 0xFF);
            sb.Append('.');
            sb.Append(ip & 0xFF);
            return sb.ToString();
        }

        public static string formatSize(long size)
        {
            if (size == 0)
            {
                return "0B";
            }
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            // The base-1024 logarithm picks the unit: 1536 gives log about 1.06, idx 1, then
            // 1536/1024 = 1.5 and "1.5KB"; values under 1024 stay in bytes.
            int idx = (int)Math.Floor(Math.Log(size, 1024));
            return Math.Round(size / Math.Pow(1024, idx), 2) + units[idx];
        }

        public static string formatSizeUlong(ulong size)
        {
            if (size == 0)
            {
                return "0B";
            }
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            // Same scaling as formatSize, with the ulong converted to double for Math.Log and
            // Math.Pow.
            int idx = (int)Math.Floor(Math.Log(size, 1024));
            return Math.Round(size / Math.Pow(1024, idx), 2) + units[idx];
        }

        public static string getFilename(string path, string separator = "/")
        {
            if (!string.IsNullOrEmpty(path))
            {
                // When the separator is absent LastIndexOf returns -1, so the whole path is
                // returned; "a/b/c.txt" gives "c.txt".
                return path.Substring(path.LastIndexOf(separator) + 1);
            }
            return null;
        }

        public static List<string> String2List(string str, char dim = ',')
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(str))
            {
                // Split keeps empty entries, so "a,,b" yields "a", "", "b"; null or empty input
                // yields an empty list.
                string[] strs = str.Split(dim);
                foreach (string s in strs)
                {
                    list.Add(s);
                }
            }
            return list;
        }

        public static string List2String(List<string> items, string dim = ",")
        {
            StringBuilder sb = new StringBuilder();
            // The separator starts empty and is set after the first item, so it appears only
            // between items; an empty list gives "".
            string d = "";
            foreach (string item in items)
            {
                sb.Append(d);
                sb.Append(item);
                d = dim;
            }
            return sb.ToString();
        }


        public static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than digits, '.' and '-', so "-1.5"
            // passes, "1e5" fails and an empty string passes.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        public static bool IsURL(string uri)
        {
            // Only absolute URIs count, so a relative path like "a/b" returns false.
            return Uri.IsWellFormedUriString(uri, UriKind.Absolute);
        }
    }
}
