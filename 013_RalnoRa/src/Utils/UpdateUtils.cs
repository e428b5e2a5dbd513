using System;
using System.IO;
using System.Linq;
using Ionic.Zip;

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

        public UpdateUtils() : this(StartupType.FromNull)
        {
        }

        /// <summary>The package that updates a terminal from the network share: AutoPen.zip.</summary>
        public const string AutoPenPackageName = "AutoPen";

        /// <summary>
        /// The network share the terminals take update packages from (AutoPen.zip, and the LAN
        /// updates D&lt;number&gt;.zip); by default the installation's "updates" folder.
        /// </summary>
        public string ShareFolder { get; set; } = Path.Combine(Constant.GetApplicationPath(), "updates");

        /// <summary>The total of the steps of CreateUpdFiles, before it starts.</summary>
        public static event EventHandler<SetProgressCounterArgs> SetProgressCounter;

        /// <summary>Each step of CreateUpdFiles done (the steps done so far).</summary>
        public static event EventHandler<IncrementedProgressArgs> IncrementedProgress;

        public class SetProgressCounterArgs : EventArgs
        {
            public SetProgressCounterArgs(int count)
            {
                Count = count;
            }

            public int Count { get; }
        }

        public class IncrementedProgressArgs : EventArgs
        {
            public IncrementedProgressArgs(int progress)
            {
                Progress = progress;
            }

            public int Progress { get; }
        }

        /// <summary>Whether the share holds the AutoPen package.</summary>
        public bool AutoPenAvailable()
        {
            return File.Exists(Path.Combine(ShareFolder ?? string.Empty, AutoPenPackageName + ".zip"));
        }

        /// <summary>The number of the newest LAN update on the share (its D&lt;number&gt;.zip), 0 when there is none.</summary>
        public int LanUpdateAvailable()
        {
            if (string.IsNullOrEmpty(ShareFolder) || !Directory.Exists(ShareFolder))
                return 0;
            return Directory.GetFiles(ShareFolder, "D*.zip")
                .Select(file => Path.GetFileNameWithoutExtension(file).Substring(1))
                .Select(number => int.TryParse(number, out int value) ? value : 0)
                .DefaultIfEmpty(0)
                .Max();
        }

        /// <summary>
        /// Copies a package from the share into the current folder, where the update screens open
        /// it: a LAN update by its number (D&lt;number&gt;.zip), any other by its name (AutoPen.zip).
        /// Returns the copy's path, or null when the share does not hold it.
        /// </summary>
        public string GetFileFromShare(string name)
        {
            string fileName = (name.All(char.IsDigit) ? "D" + name : name) + ".zip";
            string source = Path.Combine(ShareFolder ?? string.Empty, fileName);
            if (!File.Exists(source))
                return null;
            File.Copy(source, fileName, true);
            return Path.GetFullPath(fileName);
        }

        /// <summary>The update number a package carries (its <see cref="VersionFileName"/> entry); 0 when it has none.</summary>
        public int GetFileVersionFromZip(string zipPath)
        {
            if (!File.Exists(zipPath))
                return 0;
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                ZipEntry entry = zip.Entries.FirstOrDefault(e => !e.IsDirectory && string.Equals(Path.GetFileName(e.FileName), VersionFileName, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    return 0;
                using (var reader = new StreamReader(entry.OpenReader()))
                {
                    string text = reader.ReadToEnd().Trim();
                    if (text.StartsWith(UPDATE_SERIES, StringComparison.OrdinalIgnoreCase))
                        text = text.Substring(UPDATE_SERIES.Length);
                    return int.TryParse(text, out int version) ? version : 0;
                }
            }
        }

        /// <summary>
        /// Unpacks a package into the installation as update files: each of its files is written as
        /// "&lt;file&gt;.upd" under the installation's folder (two levels above the program), and the
        /// updater puts them in place when the program starts again. The progress events tell the
        /// number of files and each one written.
        /// </summary>
        public void CreateUpdFiles(string zipPath)
        {
            string root = Constant.GetApplicationPath();
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                var files = zip.Entries.Where(e => !e.IsDirectory).ToList();
                SetProgressCounter?.Invoke(this, new SetProgressCounterArgs(files.Count));
                int done = 0;
                foreach (ZipEntry entry in files)
                {
                    string target = Path.Combine(root, entry.FileName.Replace('\\', '/') + ".upd");
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream output = File.Create(target))
                        entry.Extract(output);
                    IncrementedProgress?.Invoke(this, new IncrementedProgressArgs(++done));
                }
            }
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
