/*
 * Plain holder for two lists of date-times and one date-time; the lists stay null until assigned,
 * because the constructor sets nothing.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class BackupSchedule
    {
        public BackupSchedule()
        {
        }

        public List<DateTime> BackupList
        {
            get;
            set;
        }

        public List<DateTime> RestoreList
        {
            get;
            set;
        }

        public DateTime NextBackup
        {
            get;
            set;
        }
    }
}
