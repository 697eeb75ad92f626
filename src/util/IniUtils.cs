using System;
using System.IO;

namespace IXSALIA.util
{
    /// <summary>
    /// Reads "key=value" lines under "[section]" headers of an INI file; section and key names
    /// ignore case. A missing file, section or key gives the default.
    /// </summary>
    public class IniUtils
    {
        private string path;

        public IniUtils(string path)
        {
            this.path = path;
        }

        public string IniReadValue(string section, string key, string def)
        {
            if (!File.Exists(path))
                return def;
            string current = null;
            foreach (string line in File.ReadAllLines(path))
            {
                string s = line.Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    current = s.Substring(1, s.Length - 2).Trim();
                }
                else if (section.Equals(current, StringComparison.OrdinalIgnoreCase) && s.IndexOf('=') > 0
                    && key.Equals(s.Substring(0, s.IndexOf('=')).Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return s.Substring(s.IndexOf('=') + 1).Trim();
                }
            }
            return def;
        }
    }
}
