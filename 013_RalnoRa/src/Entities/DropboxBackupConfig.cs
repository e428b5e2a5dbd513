using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The automatic Dropbox backup of a terminal: every how many days (0: none), into which folder,
    /// whether to ask first, what goes in it (database, document layouts, user images) and when the
    /// last one was made.
    /// </summary>
    public class DropboxBackupConfig : IConfig
    {
        public string Id => "DropboxBackupConfig";

        public string SecondaryId { get; set; } = IniFile.Terminal.ToString();

        public int BackupEveryNDays { get; set; }
        public string BackupFolderPath { get; set; } = "";
        public bool AskForConfirmation { get; set; } = true;
        public bool BackupDatabase { get; set; } = true;
        public bool BackupDocLayouts { get; set; }
        public bool BackupUserImages { get; set; }
        public DateTime LastBackupDate { get; set; }

        public bool Deserialize(string objectString)
        {
            var config = JsonConvert.DeserializeObject<DropboxBackupConfig>(objectString ?? "");
            if (config == null)
                return false;
            BackupEveryNDays = config.BackupEveryNDays;
            BackupFolderPath = config.BackupFolderPath;
            AskForConfirmation = config.AskForConfirmation;
            BackupDatabase = config.BackupDatabase;
            BackupDocLayouts = config.BackupDocLayouts;
            BackupUserImages = config.BackupUserImages;
            LastBackupDate = config.LastBackupDate;
            return true;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
