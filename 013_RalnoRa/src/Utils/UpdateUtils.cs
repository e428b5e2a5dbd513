using System;
using System.IO;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The application's update packs: which update the installation is on. Each installed pack
    /// leaves its number in the file <see cref="VersionFileName"/> in the application folder;
    /// packs and their messages are named by the series letter and a four-digit number
    /// (e.g. U1234.message).
    /// </summary>
    public class UpdateUtils
    {
        /// <summary>How the updater was started (kept for the log and the folders it looks in).</summary>
        public enum StartupType
        {
            FromNull = 0,
            APPSTART = 1,
            XD = 2,
            SpawnPrm = 3,
            ViaKitchen = 4
        }

        /// <summary>Letter that starts the names of this product's update files.</summary>
        public const string UPDATE_SERIES = "U";

        public const string VersionFileName = "update.version";

        public StartupType Startup { get; }

        /// <summary>Folder the version file is read from; by default the application folder.</summary>
        public string ApplicationFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public UpdateUtils(StartupType startup)
        {
            Startup = startup;
        }

        /// <summary>Number of the installed update pack; 0 when none is recorded or the file cannot be read.</summary>
        public int GetCurrentUpdateFileVersion()
        {
            try
            {
                string path = Path.Combine(ApplicationFolder ?? string.Empty, VersionFileName);
                if (!File.Exists(path))
                    return 0;
                string text = File.ReadAllText(path).Trim();
                if (text.StartsWith(UPDATE_SERIES, StringComparison.OrdinalIgnoreCase))
                    text = text.Substring(UPDATE_SERIES.Length);
                int version;
                return int.TryParse(text, out version) ? version : 0;
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }
    }
}
