using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Backups of a terminal in its Dropbox folder (DropboxBackupConfig). A backup is one zip,
    /// backup-yyyyMMdd_HHmmss.zip, holding what the settings ask for: database.zip (the database
    /// backup of BackupUtilCLR), the doclayout folder and the user images folder. A restore puts
    /// them back. Progress (0 to 100) and what is being done come as events.
    /// </summary>
    public class DropboxBackupManager
    {
        private const string DatabaseEntry = "database.zip";
        private const string DocLayoutsEntry = "doclayout";
        private const string UserImagesEntry = "images/user";

        private readonly DropboxManager _manager = new DropboxManager();
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly DropboxBackupConfig _config = new DropboxBackupConfig();

        public event EventHandler<DropboxOperationArgs> CurrentOperation;
        public event EventHandler<BackupUtilCLR.IncrementProgressArgs> CurrentProgress;

        public DropboxBackupManager()
        {
            _configProvider.Get(_config);
        }

        private static string UserImagesPath => Path.Combine(Constant.PathImage, "user");

        /// <summary>
        /// When a backup is due (every BackupEveryNDays since the last one), makes it, after asking
        /// when the settings say so.
        /// </summary>
        public static void CheckAndBackupToDropbox(Func<bool> confirm)
        {
            var manager = new DropboxBackupManager();
            if (!manager._manager.IsConnectedToDropbox || manager._config.BackupEveryNDays <= 0
                || DateTime.Now < manager._config.LastBackupDate.AddDays(manager._config.BackupEveryNDays))
                return;
            if (manager._config.AskForConfirmation && !confirm())
                return;
            Task.Run(manager.BackupAsync);
        }

        public async Task<bool> BackupAsync()
        {
            string work = Path.Combine(Path.GetTempPath(), "dropbox-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(work);
                Report(Localization.Language.Translate(40283), 0);
                string archive = Path.Combine(work, $"backup-{DateTime.Now:yyyyMMdd_HHmmss}.zip");
                using (var zip = new ZipFile())
                {
                    if (_config.BackupDatabase)
                    {
                        var backup = new BackupUtilCLR();
                        var code = BackupUtilCLR.BackupCompletedStatus.ERROR;
                        backup.BackupCompleted += (sender, e) => code = e.Code;
                        string databaseFolder = Path.Combine(work, "database");
                        backup.StartBackupInForeground(databaseFolder);
                        if (code != BackupUtilCLR.BackupCompletedStatus.SUCCESS)
                            return false;
                        zip.AddFile(Directory.GetFiles(databaseFolder).Single(), "").FileName = DatabaseEntry;
                    }
                    if (_config.BackupDocLayouts && Directory.Exists(Constant.PathDocLayout))
                        zip.AddDirectory(Constant.PathDocLayout, DocLayoutsEntry);
                    if (_config.BackupUserImages && Directory.Exists(UserImagesPath))
                        zip.AddDirectory(UserImagesPath, UserImagesEntry);
                    zip.Save(archive);
                }
                Report(Path.GetFileName(archive), 50);

                string target = _manager.GetFullBackupPath(_config.BackupFolderPath) + "/" + Path.GetFileName(archive);
                HttpResponseMessage response = await _manager.PostContentAsync("/2/files/upload", new { path = target, mode = "overwrite" },
                    new ByteArrayContent(File.ReadAllBytes(archive)));
                if (!response.IsSuccessStatusCode)
                {
                    Log.Write("Dropbox upload: " + (int)response.StatusCode + " " + await response.Content.ReadAsStringAsync());
                    return false;
                }

                _config.LastBackupDate = DateTime.Now;
                _configProvider.Save(_config);
                Report(Localization.Language.Translate(40278), 100);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Report(ex.Message, 0);
                return false;
            }
            finally
            {
                if (Directory.Exists(work))
                    Directory.Delete(work, true);
            }
        }

        /// <summary>
        /// The names of the backups in the terminal's Dropbox folder.
        /// </summary>
        public async Task<List<string>> ListBackupsAsync()
        {
            HttpResponseMessage response = await _manager.PostJsonAsync("/2/files/list_folder", new { path = _manager.GetFullBackupPath(_config.BackupFolderPath) });
            if (!response.IsSuccessStatusCode)
                return new List<string>();
            JObject listing = JObject.Parse(await response.Content.ReadAsStringAsync());
            return listing["entries"].Where(entry => (string)entry[".tag"] == "file" && ((string)entry["name"]).EndsWith(".zip"))
                .Select(entry => (string)entry["name"]).ToList();
        }

        /// <summary>
        /// Downloads a backup of the folder and puts back what it holds: the database (through
        /// BackupUtilCLR's restore), the document layouts and the user images.
        /// </summary>
        public async Task<bool> RestoreAsync(string backupName)
        {
            string work = Path.Combine(Path.GetTempPath(), "dropbox-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(work);
                Report(backupName, 0);
                HttpResponseMessage response = await _manager.PostContentAsync("/2/files/download",
                    new { path = _manager.GetFullBackupPath(_config.BackupFolderPath) + "/" + backupName }, null);
                if (!response.IsSuccessStatusCode)
                    return false;
                string archive = Path.Combine(work, backupName);
                File.WriteAllBytes(archive, await response.Content.ReadAsByteArrayAsync());
                Report(backupName, 50);

                using (var zip = ZipFile.Read(archive))
                {
                    foreach (ZipEntry entry in zip.Entries.Where(e => !e.IsDirectory))
                    {
                        if (entry.FileName == DatabaseEntry)
                            entry.Extract(work, ExtractExistingFileAction.OverwriteSilently);
                        else if (entry.FileName.StartsWith(DocLayoutsEntry + "/"))
                            ExtractTo(entry, Constant.PathDocLayout, DocLayoutsEntry);
                        else if (entry.FileName.StartsWith(UserImagesEntry + "/"))
                            ExtractTo(entry, UserImagesPath, UserImagesEntry);
                    }
                }

                string database = Path.Combine(work, DatabaseEntry);
                if (File.Exists(database))
                {
                    var restored = new TaskCompletionSource<BackupUtilCLR.BackupCompletedStatus>();
                    var backup = new BackupUtilCLR();
                    backup.RestoreCompleted += (sender, e) => restored.TrySetResult(e.Code);
                    backup.StartRestore(database);
                    if (await restored.Task != BackupUtilCLR.BackupCompletedStatus.SUCCESS)
                        return false;
                }
                Report(backupName, 100);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Report(ex.Message, 0);
                return false;
            }
            finally
            {
                if (Directory.Exists(work))
                    Directory.Delete(work, true);
            }
        }

        private static void ExtractTo(ZipEntry entry, string folder, string entryFolder)
        {
            string path = Path.Combine(folder, entry.FileName.Substring(entryFolder.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
                entry.Extract(file);
        }

        private void Report(string operation, long progress)
        {
            CurrentOperation?.Invoke(this, new DropboxOperationArgs { OperationDescription = operation });
            CurrentProgress?.Invoke(this, new BackupUtilCLR.IncrementProgressArgs { Progress = progress });
        }
    }
}
