using System;
using System.IO;

namespace INI
{
    // Reads a settings file of [section] headers and key=value lines, as the Windows profile API does:
    // sections and keys match without regard to case, and a key that is not there gives "".
    public class IniFile
    {
        private string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Reads the file again on each call. The first match wins, so a repeated key further down
        /// is never returned.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            string section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Keys above the first header match only a null Section. A line that starts with
                // '=' has no key and is skipped.
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && String.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(line.Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return "";
        }
    }
}
