using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalnoRa.Business
{
    /// <summary>
    /// A sectioned ini file ("[section]" lines, then "key=value" lines), read and written as the
    /// Windows profile functions do: a missing file, section or key reads as null, a value in double
    /// quotes reads without them, and writing a key replaces its value in its section or adds the
    /// key (and the section) at the end. The path may use '\' as its separator.
    /// </summary>
    public class IniManager
    {
        private readonly string _path;

        public IniManager(string path)
        {
            _path = path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public string Read(string key, string section)
        {
            if (!File.Exists(_path))
                return null;
            List<string> lines = File.ReadAllLines(_path).ToList();
            int index = Find(lines, key, section, out _);
            if (index < 0)
                return null;
            string value = lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            return value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;
        }

        public void Write(string key, string value, string section)
        {
            List<string> lines = File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
            int index = Find(lines, key, section, out int sectionEnd);
            if (index >= 0)
                lines[index] = key + "=" + value;
            else if (sectionEnd >= 0)
                lines.Insert(sectionEnd, key + "=" + value);
            else
                lines.AddRange(new[] { "[" + section + "]", key + "=" + value });
            string folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllLines(_path, lines);
        }

        /// <summary>
        /// The line of the key in the section (-1 when absent), and where the section's lines end
        /// (-1 when there is no such section).
        /// </summary>
        private static int Find(List<string> lines, string key, string section, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (inSection)
                        return -1;
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line[0] == ';')
                    continue;
                sectionEnd = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
