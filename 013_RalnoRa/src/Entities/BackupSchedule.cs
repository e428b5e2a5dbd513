/*
 * Plain data holder for backup and restore times and the next backup time; both lists are null
 * until assigned.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class BackupSchedule
    {
        public BackupSchedule() {
        }
        public List<DateTime> BackupList { get; set; }
        public List<DateTime> RestoreList { get; set; }
        public DateTime NextBackup { get; set; }
    }
}
