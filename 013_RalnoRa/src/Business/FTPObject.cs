using System;
using System.Text.RegularExpressions;

namespace RalnoRa.Business
{
    /// <summary>
    /// One entry of an FTP folder listing (<see cref="FTPManager.ListDir"/>): its name
    /// (<see cref="Description"/>) and whether it is a file or a folder.
    /// </summary>
    public class FTPObject
    {
        public FTPObjectType Type { get; set; }

        /// <summary>The entry's name.</summary>
        public string Description { get; set; }

        public long Size { get; set; }

        // Unix listing: "drwxr-xr-x 2 owner group 4096 Jan 01 10:00 name"
        private static readonly Regex UnixLine = new Regex(
            @"^(?<type>[dl-])[rwxsStT-]{9}\S*\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+\w{3}\s+\d{1,2}\s+(\d{1,2}:\d{2}|\d{4})\s+(?<name>.+)$",
            RegexOptions.Compiled);

        // IIS/DOS listing: "01-31-25  10:00AM       <DIR>          name" or "... 1234 name"
        private static readonly Regex DosLine = new Regex(
            @"^\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}(AM|PM)?\s+(?<dir><DIR>|(?<size>\d+))\s+(?<name>.+)$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>Parses one line of a detailed listing; null for lines that are neither format (totals, blanks).</summary>
        public static FTPObject FromListingLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return null;
            line = line.TrimEnd('\r');

            Match m = UnixLine.Match(line);
            if (m.Success)
            {
                return new FTPObject
                {
                    Type = m.Groups["type"].Value == "d" ? FTPObjectType.Directory : FTPObjectType.File,
                    Description = m.Groups["name"].Value,
                    Size = long.Parse(m.Groups["size"].Value)
                };
            }

            m = DosLine.Match(line);
            if (m.Success)
            {
                bool isDir = m.Groups["dir"].Value.Equals("<DIR>", StringComparison.OrdinalIgnoreCase);
                return new FTPObject
                {
                    Type = isDir ? FTPObjectType.Directory : FTPObjectType.File,
                    Description = m.Groups["name"].Value,
                    Size = isDir ? 0 : long.Parse(m.Groups["size"].Value)
                };
            }

            return null;
        }
    }
}
