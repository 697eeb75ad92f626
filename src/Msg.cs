using System;

namespace IXSALIA
{
    /// <summary>
    /// Chat and transfer message record; type holds a Msg.Type value stored as an int.
    /// </summary>
    public class Msg
    {
        public enum Type
        {
            error = -1,
            tips  = 0,
            chat  = 1,
            screenshot = 2,
            file  = 3,
            remote= 4
        };

        /// <summary>
        /// Joins two ids with "/", so convid("a","b") gives "a/b"; argument order matters.
        /// </summary>
        public static string convid(string a, string b) 
        {
            return a + "/" + b;
        }

        public int id { get; set; }
        public string cid { get; set; }
        public string uid { get; set; }
        public string name { get; set; }
        public string message { get; set; }
        public string path { get; set; }
        public DateTime datetime { get; set; }
        public int type { get; set; }
    }
}
