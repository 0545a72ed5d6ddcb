/*
 * Looks up one key in one section of an INI file. Section and key match case-insensitively, and
 * the file is re-read on every call.
 */
using System;
using System.IO;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// ini文件读取
    /// </summary>
    public class INIFile
    {
        public string path;

        public INIFile(string iniPath)
        {
            path = iniPath;
        }

        /// <summary>
        /// 读取节点下的键值，文件、节点或键不存在时返回null
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            // Lines before any [section] header have a null section and can never match.
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int index = line.IndexOf('=');
                // Lines without '=' or starting with '=' are skipped, as are lines of other
                // sections.
                if (index <= 0 || !string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // The first match wins. The value is everything after the first '=', trimmed,
                    // so "a = b=c" gives "b=c".
                    return line.Substring(index + 1).Trim();
                }
            }
            return null;
        }
    }
}
