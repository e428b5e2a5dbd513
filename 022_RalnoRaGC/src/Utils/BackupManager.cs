using System;
using System.IO;
using MySqlConnector;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The back office's backup and restore of its database (the backup manager screen and the mandatory backup
    /// window): a MySQL database is dumped to (and read back from) an .sql file, as the scheduled backup does; a
    /// SQLite database file is copied.
    /// </summary>
    public static class BackupManager
    {
        /// <summary>Writes a backup of the current database into the folder and returns the file written.</summary>
        public static string Backup(string directory)
        {
            Directory.CreateDirectory(directory);
            if (IniFile.DbType == (int)StartupPresenter.DatabaseTypes.MySql)
            {
                string file = Path.Combine(directory, $"{IniFile.DbName}_{DateTime.Now:yyyyMMddHHmmss}.sql");
                using (MySqlConnection connection = new MySqlConnection(ConnectionString))
                using (MySqlCommand command = new MySqlCommand())
                using (MySqlBackup backup = new MySqlBackup(command))
                {
                    command.Connection = connection;
                    connection.Open();
                    backup.ExportToFile(file);
                }
                return file;
            }

            string copy = Path.Combine(directory, $"{Path.GetFileNameWithoutExtension(IniFile.DbName)}_{DateTime.Now:yyyyMMddHHmmss}{Path.GetExtension(IniFile.DbName)}");
            File.Copy(IniFile.DbName, copy, false);
            return copy;
        }

        /// <summary>Replaces the current database's data with a backup file written by <see cref="Backup"/>.</summary>
        public static void Restore(string file)
        {
            if (IniFile.DbType == (int)StartupPresenter.DatabaseTypes.MySql)
            {
                using (MySqlConnection connection = new MySqlConnection(ConnectionString))
                using (MySqlCommand command = new MySqlCommand())
                using (MySqlBackup backup = new MySqlBackup(command))
                {
                    command.Connection = connection;
                    connection.Open();
                    backup.ImportFromFile(file);
                }
                return;
            }

            File.Copy(file, IniFile.DbName, true);
        }

        private static string ConnectionString =>
            $"server={IniFile.DbServer};user={IniFile.DbUser};port={IniFile.DbPort};pwd={IniFile.DbPassword};database={IniFile.DbName};convertzerodatetime=true;";
    }
}
