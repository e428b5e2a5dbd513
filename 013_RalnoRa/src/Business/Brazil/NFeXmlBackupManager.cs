/*
 * Copies an NF-e XML file into a backup folder tree and builds paths inside that tree. Backup runs
 * only when the configured backup folder exists and differs from the NF-e path, and it logs
 * failures rather than throwing them. Both path builders place files under year, month and suffix
 * folders.
 */
using System;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    public class NFeXmlBackupManager
    {
        public static void Backup(string xmlLocation, string backupLocation)
        {
            var backupFolder = GlobalVars.GlobalNfeConfig?.BackupLocation;
            if (string.IsNullOrWhiteSpace(backupFolder) || !Directory.Exists(backupFolder))
                return;

            var path = RalnoRa.Entities.Brazil.SalesNFCeBE.NFePath;

            try
            {
                var fileName = Path.GetFileName(backupLocation);

                if (path.Equals(RalnoRa.Utils.GlobalVars.GlobalNfeConfig.BackupLocation))
                {
                    return;
                }

                if (!Directory.Exists(Path.GetDirectoryName(backupLocation)))
                    Directory.GetParent(backupLocation).Create();

                // Copies to a temporary file first, then deletes any existing file of the same name,
                // because File.Move throws when the target exists.
                if (File.Exists(xmlLocation))
                {
                    var tempLocation = backupLocation + ".tmp";
                    File.Copy(xmlLocation, tempLocation, true);
                    // The file name acts as a search pattern, so every matching file in the target
                    // folder is deleted before the move.
                    foreach (string foundXmlFile in Directory.EnumerateFiles(Path.GetDirectoryName(backupLocation), fileName))
                        File.Delete(foundXmlFile);
                    File.Move(tempLocation, backupLocation);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Returns null when no backup location is set. The month is not zero-padded, so month 5
        /// gives a folder named 5.
        /// </summary>
        public static string GetFileNameFrom(int year, int month,string suffix, string fileName) =>
            GlobalVars.GlobalNfeConfig.BackupLocation == null
                ? null
                : Path.Combine(GlobalVars.GlobalNfeConfig.BackupLocation, year.ToString(), month.ToString(), suffix, fileName);

        /// <summary>
        /// Unlike the overload above, this one has no null check, and it prefixes the file name
        /// with the access key and a hyphen.
        /// </summary>
        public static string GetFileNameFrom(SalesDocument salesDocument, SalesNFCeBE salesNfce,string suffix, string fileName) =>
            Path.Combine(GlobalVars.GlobalNfeConfig.BackupLocation, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), suffix, salesNfce.AccessKey + "-" + fileName);
    }
}
