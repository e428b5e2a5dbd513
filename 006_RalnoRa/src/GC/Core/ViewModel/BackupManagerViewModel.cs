/*
 * Drives the backup settings view. It loads a BackupConfig through ConfigHelper or falls back to
 * defaults, exposes its fields as bindable properties and builds a menu of save, cancel, backup
 * and restore buttons. It also reports a missing backup path as a validation error. Changing an
 * interval recomputes the matching next date on the same object. Saving validates the values and
 * then persists a clone. Backup and Restore only raise events for a listener, and Restore does so
 * only after a confirmation code is accepted.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BackupManagerViewModel : ViewModelBase<Model.BackupConfig>, IDataErrorInfo
    {
        private PresenterBase<Model.BackupConfig> _presenter = new BackupManagerPresenter();

        private MenuGroups _menu;
        
        /// <summary>
        /// This is the live object that every property edits and that Model and BaseModel return;
        /// _backupToSave only receives a clone when saving.
        /// </summary>
        private BackupConfig _backupConfig = new BackupConfig();

        private BackupConfig _backupToSave = new BackupConfig();

        public event EventHandler<EventArgs> BackupRequest;        
        public event EventHandler<EventArgs> RestoreRequest;
        public event EventHandler<EventArgs> SaveBackupConfigRequest;
       
        public BackupManagerViewModel()
        {   
            // ModelType returns typeof(BackupConfig), so ViewId becomes "BackupConfig.ViewModel".
            this.ViewId = this.ModelType.Name + ".ViewModel";

            // ler da conf
            var conf = ConfigHelper.Load<BackupConfig>();

            // Defaults apply only when nothing is loaded: a 30-day mandatory interval and a 15-day
            // notification interval, both counted in days by the setters below. Assigning through
            // the property raises its change notification.
            if (conf != null)
                this.BackupConfig = conf;
            else
            this.BackupConfig = new BackupConfig()
                {
                    MandatoryInterval = 30,
                    NoticationInterval = 15,
                    SaveOnlyOnConfig=true,
                    NotificationEnabled=true
                };
        }

        ~BackupManagerViewModel()
        {
            BackupRequest = null;
            RestoreRequest = null;
            SaveBackupConfigRequest = null;
        }

        #region properties

        public BackupConfig BackupConfig
        {
            get { return _backupConfig; }
            set
            {
                _backupConfig = value;
                RaisePropertyChanged("BackupConfig");
            }
        }

        public BackupConfig BackupToSave
        {
            get { return _backupToSave; }
            set
            {
                _backupToSave = value;
            }
        }
    
        #region Backup config

        public string BackupPath
        {
            get { return _backupConfig.BackupPath; }
            set
            {
                _backupConfig.BackupPath = value;
                RaisePropertyChanged("BackupPath");
            }
        }

        public DateTime LastBackup
        {
            // The stored value is converted to local time on read, while the setter stores what it
            // is given unchanged. LastBackupHolder formats this local value with the "G" general
            // date/time pattern.
            get { return _backupConfig.LastBackup.ToLocalTime(); }
            set 
            {
                _backupConfig.LastBackup = value;
                // A mandatory interval of 0 means no scheduled backup, so NextBackup becomes
                // DateTime.MaxValue. Otherwise the next backup is counted from the current UTC
                // time; an interval of 30 gives UtcNow plus 30 days.
                if (_backupConfig.MandatoryInterval == 0)
                    this.NextBackup = DateTime.MaxValue;
                else
                    this.NextBackup = DateTime.UtcNow.AddDays(_backupConfig.MandatoryInterval);
                
                RaisePropertyChanged("LastBackup");
            }
        }

        public string LastBackupHolder
        {
            get
            {
                return this.LastBackup.ToString("G");
            }
        }

        public DateTime NextBackup
        {
            get { return _backupConfig.NextBackup; }
            set 
            {   
                _backupConfig.NextBackup = value;                
                RaisePropertyChanged("NextBackup");
            }
        }
          
        public int MandatoryInterval
        {
            get { return _backupConfig.MandatoryInterval; }
            set 
            {
                _backupConfig.MandatoryInterval = value;

                // Here the next date is counted from the stored LastBackup rather than from now,
                // so a value of 7 puts NextBackup 7 days after LastBackup. A value of 0 again
                // gives DateTime.MaxValue.
                if (value == 0)
                    this.NextBackup = DateTime.MaxValue;
                else
                    this.NextBackup = _backupConfig.LastBackup.AddDays(value);
                
                RaisePropertyChanged("MandatoryInterval");
            }
        }

        public bool SaveOnlyOnConfig
        {
            get { return _backupConfig.SaveOnlyOnConfig; }
            set 
            {
                _backupConfig.SaveOnlyOnConfig = value;                
                RaisePropertyChanged("SaveOnlyOnConfig");
            }
        }

        public int NoticationInterval
        {
            get { return _backupConfig.NoticationInterval; }
            set
            {
                _backupConfig.NoticationInterval = value;
                // There is no zero case here: a value of 0 makes NextNotification equal to
                // LastNotification.
                this.NextNotification = _backupConfig.LastNotification.AddDays(value);                
                RaisePropertyChanged("NoticationInterval");
            }
        }

        public bool NotificationEnabled
        {
            get { return _backupConfig.NotificationEnabled; }
            set 
            {
                _backupConfig.NotificationEnabled = value;                
                RaisePropertyChanged("NotificationEnabled");
            }
        }

        public DateTime LastNotification
        {
            get { return _backupConfig.LastNotification; }
            // These two setters write straight into the config without raising a change
            // notification.
            set { _backupConfig.LastNotification = value; }
        }

        public DateTime NextNotification
        {
            get { return _backupConfig.NextNotification; }
            set { _backupConfig.NextNotification = value; }
        }

        #endregion

        // ---------------------------------------------------------------- //

        public bool HasMandatoryBackups
        {
            get
            {
                // Mandatory backups apply only when the client country code equals 351. This
                // decides whether SaveBackupConfig rejects a mandatory interval of 0 or less.
                return SolroMex.ClientCountryCode == 351;
            }
        }

        // ---------------------------------------------------------------- //

        #endregion

        #region overriden members

        public override string Title
        {
            get { return Language.Translate(30327); }
        }

        public override Type ModelType
        {
            get { return typeof(BackupConfig); }
        }

        public override MenuGroups Menu
        {
            get 
            {
                // The menu is built on first read and reused afterwards.
                if (_menu == null) this.CreateMenu();
                return _menu; 
            }
        }

        public override object BaseModel
        {
            get { return _backupConfig; }
        }

        public override Model.BackupConfig Model
        {
            get { return _backupConfig; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override PresenterBase<BackupConfig> Presenter
        {
            get { return _presenter; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // A null parameter and every action other than "save" are allowed. "save" is allowed
            // while _backupConfig is not null.
            if (param == null) return true;

            switch (param.Action)
            {
                case "save":
                    return this.CanSaveBackupConfig();                
                default:
                    return true;
            }
        }

        #endregion

        #region private methods

        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = this.Title;

            // The edit and safety groups are nested inside the options group, which is the menu's
            // only top-level item. Each button is wired to one of the private handlers below.
            var optionsGroup = new MenuGroup("Options", Language.Translate(30326));
            var editGroup = new MenuGroup("edit", Language.Translate(30320));
            var safetyGroup = new MenuGroup("safety", Language.Translate(30321));

            editGroup.Items.Add(CreateMenuButton("save", Language.Translate(30322), "save",      "16x16/save.png",   "32x32/save.png  ", this.SaveBackupConfig));
            editGroup.Items.Add(CreateMenuButton("cancel", Language.Translate(30323), "cancel",    "16x16/cancel.png", "32x32/cancel.png", this.Cancel));
            safetyGroup.Items.Add(CreateMenuButton("backup", Language.Translate(30324), "backup",     "16x16/archive-export.png", "32x32/archive-export.png", this.Backup));
            safetyGroup.Items.Add(CreateMenuButton("restore", Language.Translate(30325), "restore",   "16x16/archive-import.png", "32x32/archive-import.png", this.Restore));

            optionsGroup.Items.Add(editGroup);
            optionsGroup.Items.Add(safetyGroup);

            _menu.Items.Add(optionsGroup);
        }

        private bool CanSaveBackupConfig()
        {            
            if (_backupConfig == null)
                return false;
                               
            return true;                    
        }

        private void Cancel(CommandParameter param)
        {
            this.CloseView(null);
        }

        private void Backup(CommandParameter param)
        {
            // Only a set path is checked here; the backup itself is done by whoever subscribes to
            // BackupRequest.
            if (String.IsNullOrEmpty(_backupConfig.BackupPath))
            {
                MessageDispatcher.Show(Language.Translate(30328));
                return;
            }

            this.BackupRequest.Invoke(this, new EventArgs());
        }

        private void Restore(CommandParameter param)
        {
            // A random five-digit code (10000 to 99999) goes into the translated explanation with
            // SolroMex.Number and the client fiscal name. The same code is passed to
            // ValidateFunctionPassword, and RestoreRequest is raised only when that returns true.
            Random r = new Random();
            int rInt = r.Next(10000, 99999);

            String Explanation = Language.Translate(35907, SolroMex.Number, SolroMex.ClientFiscalName, rInt.ToString());

            if (MessageDispatcher.ValidateFunctionPassword(Language.Translate(35908), Explanation, rInt.ToString(), false))
            {
                this.RestoreRequest.Invoke(this, new EventArgs());
            }
        }

        private void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest(false);
        }

        private void SaveBackupConfig(CommandParameter param)
        {
            if (String.IsNullOrEmpty(_backupConfig.BackupPath))
            {
                MessageDispatcher.Show(Language.Translate(30328));
                return;
            }

            // The checks run in order: path, then a notification interval of 1 to 90, then a
            // mandatory interval of at most 90, which must be at least 1 only when
            // HasMandatoryBackups. The first failure shows its message and stops. Outside code 351
            // a mandatory interval of 0 passes, while 91 fails everywhere.
            if (_backupConfig.NoticationInterval <= 0 || _backupConfig.NoticationInterval > 90)
            {
                MessageDispatcher.Show(Language.Translate(30329));
                return;
            }

            if ((_backupConfig.MandatoryInterval <= 0 && HasMandatoryBackups) || _backupConfig.MandatoryInterval > 90)
            {
                MessageDispatcher.Show(Language.Translate(30330));
                return;
            }

            // Save Backup config
            _backupToSave = (BackupConfig)_backupConfig.Clone();
            // A clone, not the live object, is what gets saved and kept in BackupToSave.
            ConfigHelper.Save(_backupToSave);

            MessageDispatcher.ViewMessage("", Language.Translate(35909));
        }

        #endregion

        #region errors

        string IDataErrorInfo.Error
        {
            get { return this.GetError(); }
        }

        /// <summary>
        /// Error reports only a missing backup path. The indexer gives the same message just for
        /// the "BackupPath" column, and an empty string for any other column or when a path is set.
        /// </summary>
        private string GetError()
        {

            if (String.IsNullOrEmpty(_backupConfig.BackupPath))
            {
                return Language.Translate(31330);
            }

            return String.Empty;
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                String error = String.Empty;

                if (columnName == "BackupPath" && String.IsNullOrEmpty(_backupConfig.BackupPath))
                {
                    error = Language.Translate(31330);
                }
                
                return error;
            }
        }

        #endregion
    }
}
