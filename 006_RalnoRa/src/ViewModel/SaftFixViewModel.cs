using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The SAF-T correction window (a SAF-T file that was made but failed validation): after a
    /// backup into the backup folder, the documents issued are corrected for the problems the file
    /// checks find (as the POS does); what was done, or the problem, can go to support.
    /// </summary>
    public class SaftFixViewModel : BindableBase
    {
        private string _problemDescription;

        public SaftFixViewModel()
        {
            BackupConfig = ConfigHelper.Load<BackupConfig>() ?? new BackupConfig();
        }

        /// <summary>The backup settings (the folder the backup before the corrections goes to).</summary>
        public BackupConfig BackupConfig { get; private set; }

        /// <summary>A backup was taken in this window, so the corrections may run.</summary>
        public bool BackupDone { get; set; }

        /// <summary>The problem of the SAF-T file, then the corrections made.</summary>
        public string ProblemDescription
        {
            get { return _problemDescription; }
            set
            {
                _problemDescription = value;
                RaisePropertyChanged("ProblemDescription");
            }
        }

        /// <summary>
        /// Runs the corrections of the documents (a SQLite database is compacted after them); each
        /// line done, once, is logged to fixsaft.log and shown. Nothing runs without a backup.
        /// </summary>
        public void Rectify()
        {
            if (!BackupDone)
                return;
            var done = new List<string>();
            done.AddRange(SaftBO.RectifyCloseDateDifferents());
            done.AddRange(SaftBO.RectifyNegativeMeal());
            done.AddRange(SaftBO.RectifyNegativeLines());
            done.AddRange(SaftBO.RectifyCustomers());
            done.AddRange(SaftBO.RectifyHeaderWithoutBodys());
            done.AddRange(SaftBO.RectifyInvalidCharaters());
            if (IniFile.DbType == DatabaseType.SQLite)
                Db.CurrentDatabase.ExecuteCommand("VACUUM");
            done = done.Distinct().ToList();
            foreach (string line in done)
                Log.Write(line, Constant.PathLog + "fixsaft.log");
            ProblemDescription = string.Join("\n", done);
        }

        /// <summary>Puts the text in the support folder (beside the configuration) for the support team.</summary>
        public void SendToSupport(string text)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Constant.PathConfig, "support")).FullName;
            File.WriteAllText(Path.Combine(folder, "SAFT_fix.txt"), text ?? string.Empty);
        }
    }
}
