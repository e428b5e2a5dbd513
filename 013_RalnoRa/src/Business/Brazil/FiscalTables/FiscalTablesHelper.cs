using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.FiscalTables
{
    /// <summary>
    /// Locates the Brazilian fiscal tables (NCM, CEST, CFOP, IBS/CBS classifications, one CSV each
    /// under NFe\FiscalTables) and refreshes them from the update FTP server, where every
    /// published version sits in a folder named by its date (yyyyMMdd) under the table's folder.
    /// </summary>
    public static class FiscalTablesHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Update server. A setting, so that installations (and tests) point it at their own
        /// mirror; by default this machine.
        /// </summary>
        public static string UpdateServer { get; set; } = "ftp://localhost";

        public static string UpdateUser { get; set; } = "anonymous";

        public static string UpdatePassword { get; set; } = string.Empty;

        /// <summary>Whether updates are looked for at all (off when debugging, like the NCM loader).</summary>
        public static bool UpdatesEnabled { get; set; } = true;

        /// <summary>Full path of a table's CSV file: folder + name + ".csv".</summary>
        public static string GetFileFullPath(string folderPath, string fileName)
        {
            if (!fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                fileName += ".csv";
            return Path.Combine(folderPath ?? string.Empty, fileName);
        }

        /// <summary>
        /// Downloads the newest published version of a table when it is newer than the local file
        /// (the file's date is its last write) or when there is no local file. Failures are logged;
        /// the local file stays as it was.
        /// </summary>
        public static void VerifyAndUpdateFiscalTable(string folderPath, string fileName, string ftpFolderName)
        {
            string localFile = GetFileFullPath(folderPath, fileName);
            DateTime localDate = File.Exists(localFile) ? File.GetLastWriteTime(localFile).Date : DateTime.MinValue;
            UpdateFromServer(folderPath, fileName, ftpFolderName, localDate);
        }

        /// <summary>
        /// The NCM table carries its own expiration date (read from its first record): nothing is
        /// downloaded while that date has not passed; afterwards the newest published version is
        /// taken when it is newer than that date.
        /// </summary>
        public static void VerifyAndUpdateNcmFile(string folderPath, string fileName, string ftpFolderName, DateTime expirationDate)
        {
            if (expirationDate.Date >= DateTime.Today)
                return;
            UpdateFromServer(folderPath, fileName, ftpFolderName, expirationDate.Date);
        }

        /// <summary>
        /// The newest version folder (yyyyMMdd) dated no later than today; null when none.
        /// </summary>
        public static string SelectLatestVersion(System.Collections.Generic.IEnumerable<FTPObject> entries, DateTime today)
        {
            if (entries == null)
                return null;
            return entries
                .Where(e => e.Type == FTPObjectType.Directory)
                .Select(e => new { e.Description, Date = ParseVersion(e.Description) })
                .Where(e => e.Date.HasValue && e.Date.Value.Date <= today.Date)
                .OrderByDescending(e => e.Date.Value)
                .Select(e => e.Description)
                .FirstOrDefault();
        }

        private static DateTime? ParseVersion(string name)
        {
            DateTime date;
            if (DateTime.TryParseExact(name, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        private static void UpdateFromServer(string folderPath, string fileName, string ftpFolderName, DateTime currentVersion)
        {
            if (!UpdatesEnabled || string.IsNullOrEmpty(UpdateServer))
                return;

            try
            {
                var manager = new FTPManager(UpdateServer, ftpFolderName, UpdateUser, UpdatePassword);
                string latest = SelectLatestVersion(manager.ListDir(), DateTime.Today);
                if (latest == null || ParseVersion(latest).Value.Date <= currentVersion.Date)
                    return;

                Directory.CreateDirectory(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
                string remoteName = Path.GetFileName(GetFileFullPath(string.Empty, fileName));
                string localFile = GetFileFullPath(folderPath, fileName);
                string tempFolder = Path.Combine(Path.GetTempPath(), "fiscaltables_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(tempFolder);
                try
                {
                    var versionManager = new FTPManager(UpdateServer, ftpFolderName + "/" + latest, UpdateUser, UpdatePassword);
                    if (!versionManager.DownloadFile(remoteName, tempFolder))
                    {
                        Logger.Warn("[BR] {0}: download of version {1} failed", fileName, latest);
                        return;
                    }

                    // The previous file is kept beside the new one, named by the version it had.
                    if (File.Exists(localFile))
                    {
                        string old = localFile + "." + (currentVersion == DateTime.MinValue ? "old" : currentVersion.ToString("yyyyMMdd"));
                        if (File.Exists(old))
                            File.Delete(old);
                        File.Move(localFile, old);
                    }
                    File.Copy(Path.Combine(tempFolder, remoteName), localFile, true);
                    Logger.Info("[BR] {0}: updated to version {1}", fileName, latest);
                }
                finally
                {
                    try { Directory.Delete(tempFolder, true); } catch { }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Error updating fiscal table " + fileName + ".");
                Log.Write(ex);
            }
        }
    }
}
