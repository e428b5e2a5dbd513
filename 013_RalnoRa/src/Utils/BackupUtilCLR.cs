using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using MySqlConnector;
using RalnoRa.Data;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The POS's backup and restore that run beside its screens. A backup is a zip in the chosen folder,
    /// backup-day-month-year_hour-minute-second.zip, holding the current database: its SQLite file, or a dump
    /// of the MySQL database as DbName.sql. A restore puts the database of such a zip back; a zip without the
    /// current engine's kind of database is INCOMPATIBLE_DATABASES. Progress (bytes written) and the end come
    /// as events, from a worker thread unless the backup runs in the foreground.
    /// </summary>
    public class BackupUtilCLR
    {
        public enum BackupCompletedStatus
        {
            SUCCESS = 0,
            Successfull = SUCCESS,
            ERROR = 1,
            INCOMPATIBLE_DATABASES = 2,
            INCOMPATIBLE_DATABASE_STOCK = 3
        }

        public class ReturnCodeArgs : EventArgs
        {
            public BackupCompletedStatus Code { get; set; }
        }

        public class IncrementProgressArgs : EventArgs
        {
            public long Progress { get; set; }
        }

        public class SetMaxProgressArgs : EventArgs
        {
            public long Count { get; set; }
        }

        public event EventHandler<ReturnCodeArgs> BackupCompleted;
        public event EventHandler<ReturnCodeArgs> RestoreCompleted;
        public event EventHandler<IncrementProgressArgs> CurrentProgress;
        public event EventHandler<SetMaxProgressArgs> MaxProgress;

        private static DbUniversal Database => Db.CurrentDatabase;

        private static bool IsSqlite => Database.DbType == DbTypes.SQLITE;

        // As the SQLite layer opens it: a bare file name lives in the database folder, a path is taken as given.
        private static string SqliteFile => Database.Database.Replace('\\', '/').Contains("/") ? Database.Database : Constant.PathDatabase + Database.Database;

        public void StartBackup(string path)
        {
            new Thread(() => StartBackupInForeground(path)) { IsBackground = true }.Start();
        }

        public void StartRestore(string path)
        {
            new Thread(() => RestoreCompleted?.Invoke(this, new ReturnCodeArgs { Code = Restore(path) })) { IsBackground = true }.Start();
        }

        public void StartBackupInForeground(string path)
        {
            var code = BackupCompletedStatus.SUCCESS;
            string dump = Path.Combine(Path.GetTempPath(), Database.Database + ".sql");
            try
            {
                Directory.CreateDirectory(path);
                DateTime now = DateTime.Now;
                using (var zip = new ZipFile())
                {
                    zip.SaveProgress += (sender, e) =>
                    {
                        if (e.EventType != ZipProgressEventType.Saving_EntryBytesRead)
                            return;
                        MaxProgress?.Invoke(this, new SetMaxProgressArgs { Count = e.TotalBytesToTransfer });
                        CurrentProgress?.Invoke(this, new IncrementProgressArgs { Progress = e.BytesTransferred });
                    };
                    if (IsSqlite)
                    {
                        zip.AddFile(SqliteFile, "");
                    }
                    else
                    {
                        Run(backup => backup.ExportToFile(dump));
                        zip.AddFile(dump, "");
                    }
                    zip.Save(Path.Combine(path, $"backup-{now.Day}-{now.Month}-{now.Year}_{now.Hour}-{now.Minute}-{now.Second}.zip"));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                code = BackupCompletedStatus.ERROR;
            }
            File.Delete(dump);
            BackupCompleted?.Invoke(this, new ReturnCodeArgs { Code = code });
        }

        private static BackupCompletedStatus Restore(string path)
        {
            try
            {
                using (var zip = ZipFile.Read(path))
                {
                    ZipEntry entry = zip.Entries.FirstOrDefault(e => !e.IsDirectory && e.FileName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase) != IsSqlite);
                    if (entry == null)
                        return BackupCompletedStatus.INCOMPATIBLE_DATABASES;
                    if (IsSqlite)
                    {
                        using (FileStream file = File.Create(SqliteFile))
                            entry.Extract(file);
                    }
                    else
                    {
                        using (var sql = new MemoryStream())
                        {
                            entry.Extract(sql);
                            sql.Position = 0;
                            Run(backup => backup.ImportFromMemoryStream(sql));
                        }
                    }
                }
                return BackupCompletedStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return BackupCompletedStatus.ERROR;
            }
        }

        private static void Run(Action<MySqlBackup> work)
        {
            using (var connection = new MySqlConnection($"server={Database.Server};user={Database.UserName};port={Database.Port};pwd={Database.Password};database={Database.Database};convertzerodatetime=true;"))
            using (var command = new MySqlCommand { Connection = connection })
            using (var backup = new MySqlBackup(command))
            {
                connection.Open();
                work(backup);
            }
        }
    }
}
