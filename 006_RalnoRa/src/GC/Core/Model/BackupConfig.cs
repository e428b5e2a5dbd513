using System;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// The backup settings and reminder dates (UTC), stored once through ConfigHelper: the backup
    /// folder, when the last backup and the last reminder were, when the next are due, and the
    /// intervals in days that set them (BackupManagerViewModel edits it, the main window's start
    /// and the mandatory-backup dialog read and move the dates).
    /// </summary>
    [Serializable]
    public class BackupConfig : ICloneable
    {
        public string BackupPath { get; set; }
        public DateTime LastBackup { get; set; }
        public DateTime NextBackup { get; set; }
        public int MandatoryInterval { get; set; }
        /// <summary>The folder is changed only from the settings, not by the backup dialog.</summary>
        public bool SaveOnlyOnConfig { get; set; }
        public int NoticationInterval { get; set; }
        public bool NotificationEnabled { get; set; }
        public DateTime LastNotification { get; set; }
        public DateTime NextNotification { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
