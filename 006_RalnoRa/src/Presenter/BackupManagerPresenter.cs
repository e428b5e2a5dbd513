using System.Collections;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// The backup settings (one BackupConfig for the installation, kept through ConfigHelper),
    /// as the backup screen (BackupManagerViewModel) reads and stores them.
    /// </summary>
    public class BackupManagerPresenter : PresenterBase<BackupConfig>
    {
        public override List<BackupConfig> GetEntityList(bool LoadFullData = false)
        {
            BackupConfig config = ConfigHelper.Load<BackupConfig>();
            return config == null ? new List<BackupConfig>() : new List<BackupConfig> { config };
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(BackupConfig value, bool isNew)
        {
            ConfigHelper.Save(value);
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((BackupConfig)value, isNew);
        }

        public override bool Delete(BackupConfig value)
        {
            return ConfigHelper.Delete<BackupConfig>(nameof(BackupConfig));
        }

        public override bool Delete(object value)
        {
            return Delete((BackupConfig)value);
        }
    }
}
