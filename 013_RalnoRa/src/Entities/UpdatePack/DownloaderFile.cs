using System;

namespace RalnoRa.Entities.UpdatePack
{
    /// <summary>
    /// A file of an update pack the downloader service offers: where it goes (relative to the application folder) and where to fetch it.
    /// </summary>
    public class DownloaderFile
    {
        public string FileName { get; set; }

        public string Url { get; set; }

        public string CheckSum { get; set; }

        public long Size { get; set; }

        public DateTime Date { get; set; }
    }
}
