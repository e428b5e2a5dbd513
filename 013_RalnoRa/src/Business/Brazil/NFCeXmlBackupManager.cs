/*
 * Builds NFC-e XML backup paths laid out as backup root, year, month, a caller-given suffix and
 * file name, and copies files into that tree. Backup does nothing when the configured backup
 * directory is unset or missing. Both GetFileNameFrom overloads return null when no backup root is
 * configured.
 */
using System;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    public class NFCeXmlBackupManager
    {
        public static void Backup(string xmlLocation, string backupLocation)
        {
            var config = GlobalVars.GlobalNfceConfig;
            var backupDirectory = config?.BackupLocation;
            if (string.IsNullOrEmpty(backupDirectory) || !Directory.Exists(backupDirectory))
            {
                return;
            }

            var alternativePath = SalesNFCeBE.NFCePath;

            try
            {
                var fileToSearch = Path.GetFileName(backupLocation);

                // Copying stops when the NFC-e working path equals the backup root.
                if (alternativePath.Equals(GlobalVars.GlobalNfceConfig.BackupLocation))
                {
                    return;
                }
                
                // backupLocation is a file path, so its parent directory is what gets created.
                if (!Directory.Exists(backupLocation))
                {
                    Directory.GetParent(backupLocation).Create();
                }

                // The source is copied to a temporary file first; only then is any file with the
                // target's name deleted, because File.Move throws if the target exists.
                if (File.Exists(xmlLocation))
                {
                    var tempLocation = backupLocation + ".tmp";
                    File.Copy(xmlLocation, tempLocation, true);
                    // The search pattern is the target's bare file name, so this finds any earlier
                    // backup with that name.
                    var files = Directory.EnumerateFiles(Path.GetDirectoryName(backupLocation), fileToSearch);
                    foreach (var existingFile in files)
                    {
                        File.Delete(existingFile);
                    }
                    File.Move(tempLocation, backupLocation);
                }


            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        public static string GetFileNameFrom(SalesDocument salesDocument, SalesNFCeBE salesNfce, string suffix, string fileName)
        {
            var backupDirectory = GlobalVars.GlobalNfceConfig.BackupLocation;
            if(backupDirectory == null)
            {
                return null;
            }

            // Documents dated before the cutoff take the legacy naming branch.
            var newVersion = salesDocument.OsDate.Ticks >= new DateTime(2019, 3, 1).Ticks;
            if (!newVersion)
            {
                var convertedName = fileName;
                // In legacy names, procNFe.xml maps to NFe.xml. NFC-e joins key and name with '-',
                // while other document types use ' - '. For example, an NFC-e with key K and
                // procNFe.xml gives K-NFe.xml.
                if(fileName == "procNFe.xml" || fileName == "NFe.xml")
                {
                    convertedName = "NFe.xml";
                }

                return Path.Combine(backupDirectory, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(),
                suffix, salesNfce.DocumentType == BRDocumentType.NFCe ? salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + convertedName : salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + " - " + convertedName);
            }
            // For example, key K with procEventoNFe.xml gives K_110111_01-procEventoNFe.xml. The
            // month folder has no leading zero, so month 3 becomes '3'.
            return Path.Combine(backupDirectory, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), 
                suffix, salesNfce.AccessKey  + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
        }

        /// <summary>
        /// Uses the same layout without a sales document; fileName is used exactly as given.
        /// </summary>
        public static string GetFileNameFrom(int year, int month, string suffix, string fileName)
        {
            var backupDirectory = GlobalVars.GlobalNfceConfig.BackupLocation;
            if (backupDirectory == null)
            {
                return null;
            }
            return Path.Combine(backupDirectory, year.ToString(), month.ToString(), 
                suffix, fileName);
        }
    }
}
