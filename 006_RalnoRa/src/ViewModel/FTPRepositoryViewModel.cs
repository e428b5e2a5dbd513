/*
 * Backs an FTP repository settings screen: the constructor copies each field of
 * GlobalVars.GlobalFTPRepositoryConfig into bindable properties, and Save writes them back,
 * persists them through ConfigProvider and stores the config in GlobalVars again. Test and the
 * file operations each create their own FTPDocumentManager. FillFileList fills FileList from the
 * server. DownloadFiles then fetches whatever the view has put in SelectedFiles into DownloadPath
 * on a BackgroundWorker, reporting progress through DownloadProgress and DownloadInProgress.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Data;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using System.ComponentModel;
using System;

namespace RalnoRa.ViewModel
{
    public class FTPRepositoryViewModel : BindableBase
    {
        /// <summary>
        /// Set once in the constructor from the global config; Save copies the properties into this
        /// same object before persisting it.
        /// </summary>
        private FTPRepositoryConfig _config;
        private ConfigProvider _configProvider;
        private List<string> _fileList;
        private List<string> _selectedFiles;

        private bool _configIncludedByDocumentType;

        /// <summary>
        /// Re-evaluated on every read, so it reflects the license state at the time of binding.
        /// </summary>
        public bool GDPR2ModuleActive => SolroMex.IsModuleActive(LicenseModules.GDPR2);

        /// <summary>
        /// Only replacing the list raises a change notification; adding items to it does not, which
        /// is why FillFileList raises FileList itself after filling.
        /// </summary>
        public List<string> FileList
        {
            get { return _fileList; }
            set
            {
                _fileList = value;
                RaisePropertyChanged("FileList");
            }
        }

        public List<string> SelectedFiles
        {
            get { return _selectedFiles; }
            set
            {
                _selectedFiles = value;
                RaisePropertyChanged("SelectedFiles");
            }
        }

        /// <summary>
        /// These auto-properties raise no notification on their own; the constructor raises one for
        /// each after assigning it.
        /// </summary>
        public bool Active { get; set; }
        public string ServerAddress { get; set; }
        public string ServerUser { get; set; }
        public string ServerPassword { get; set; }

        public bool IncludeSales { get; set; }
        public bool IncludePurchases { get; set; }
        public bool IncludeReceipts{ get; set; }
        public bool MaintainDocumentHistory { get; set; }
        public bool GroupDocumentsByKeyId { get; set; }
        public bool SaveDocumentAsPDF { get; set; }
        public bool SaveDocumentAsJSON { get; set; }
        public bool SaveDatabaseBackup { get; set; }

        public bool ConfigIncludedByDocumentType
        {
            get => _configIncludedByDocumentType;
            set
            {
                _configIncludedByDocumentType = value;
                RaisePropertyChanged(nameof(ConfigIncludedByDocumentType));
            }
        }

        /// <summary>
        /// Also plain auto-properties; DownloadFiles raises the progress notifications by hand, and
        /// DownloadPath is passed as the target to every DownloadDocument call.
        /// </summary>
        public string DownloadProgress { get; set; }
        public bool DownloadInProgress { get; set; }
        public string DownloadPath { get; set; }


        public FTPRepositoryViewModel()
        {
            _config = GlobalVars.GlobalFTPRepositoryConfig;
            FileList = new List<string>();
            SelectedFiles = new List<string>();

            Active = _config.Active;
            RaisePropertyChanged("Active");

            ServerAddress = _config.ServerAddress;
            RaisePropertyChanged("ServerAddress");

            ServerUser = _config.ServerUser;
            RaisePropertyChanged("ServerUser");

            ServerPassword = _config.ServerPassword;
            RaisePropertyChanged("ServerPassword");

            IncludeSales = _config.IncludeSales;
            RaisePropertyChanged("IncludeSales");

            IncludePurchases = _config.IncludePurchases;
            RaisePropertyChanged("IncludePurchases");

            IncludeReceipts = _config.IncludeReceipts;
            RaisePropertyChanged("IncludeReceipts");

            MaintainDocumentHistory = _config.MaintainDocumentHistory;
            RaisePropertyChanged("MaintainDocumentHistory");

            GroupDocumentsByKeyId = _config.GroupDocumentsByKeyId;
            RaisePropertyChanged("GroupDocumentsByKeyId");

            SaveDocumentAsPDF = _config.SaveDocumentAsPDF;
            RaisePropertyChanged("SaveDocumentAsPDF");

            SaveDocumentAsJSON = _config.SaveDocumentAsJSON;
            RaisePropertyChanged("SaveDocumentAsJSON");

            SaveDatabaseBackup = _config.SaveDatabaseBackup;
            RaisePropertyChanged("SaveDatabaseBackup");

            ConfigIncludedByDocumentType = _config.ConfigIncludedByDocumentType;
            RaisePropertyChanged("ConfigIncludedByDocumentType");
        }

        public void Save()
        {
            if (ServerAddress != null && !ServerAddress.StartsWith("ftp://"))
            {
                ServerAddress = "ftp://" + ServerAddress;
            }
            _configProvider = new RalnoRa.Data.ConfigProvider();
            _config.Active = Active;
            _config.IncludePurchases = IncludePurchases;
            _config.IncludeReceipts = IncludeReceipts;
            _config.IncludeSales = IncludeSales;
            _config.MaintainDocumentHistory = MaintainDocumentHistory;
            _config.ServerAddress = ServerAddress;
            _config.ServerPassword = ServerPassword;
            _config.ServerUser = ServerUser;
            _config.GroupDocumentsByKeyId = GroupDocumentsByKeyId;
            _config.SaveDocumentAsPDF = SaveDocumentAsPDF;
            _config.SaveDocumentAsJSON = SaveDocumentAsJSON;
            _config.SaveDatabaseBackup = SaveDatabaseBackup;
            _config.ConfigIncludedByDocumentType = ConfigIncludedByDocumentType;
            // The config is persisted first and then reassigned to GlobalVars, so the global copy
            // matches what was just written.
            _configProvider.Save(this._config as IConfig);
            GlobalVars.GlobalFTPRepositoryConfig = _config;
        }

        public void Test()
        {
            // Saving first makes the stored settings match what is on the form before the server
            // check runs.
            Save();
            FTPDocumentManager ftpDocumentManager = new FTPDocumentManager();
            if (ftpDocumentManager.ServerAccessible())
            {
                MessageDispatcher.Show(Language.Translate(42112));
            }
            else
            {
                MessageDispatcher.Show(Language.Translate(42113));
            }
        }

        public void FillFileList()
        {
            // New lists drop any earlier listing and selection; DownloadProgress is cleared
            // without a change notification.
            FileList = new List<string>();
            SelectedFiles = new List<string>();
            DownloadProgress = "";

            FTPDocumentManager ftpDocumentManager = new FTPDocumentManager();
            List<string> filesList = ftpDocumentManager.GetDocumentList();

            // Items are added to the new list one by one, so the single RaisePropertyChanged below
            // is what tells the view the list changed.
            foreach (string file in filesList)
            {
                FileList.Add(file);
            }
            RaisePropertyChanged("FileList");
        }

        public void DownloadFiles()
        {
            // The check is on FileList, but the files downloaded are the ones in SelectedFiles.
            if (FileList != null)
            {
                // The count is taken before the worker starts; with three files selected, the
                // progress text is built from 1, 2 and 3 against a total of 3.
                var selectedItems = SelectedFiles;
                var totalNumberOfFiles = selectedItems.Count;
                var downloadedFiles = 0;
                FTPDocumentManager ftpDocumentManager = new FTPDocumentManager();
                DownloadInProgress = true;
                RaisePropertyChanged("DownloadInProgress");
                var worker = new BackgroundWorker();
                // Runs on a background thread, so each property notification here is raised from
                // that thread. Files are downloaded in order, and an exception from one stops the
                // loop and leaves the remaining files undone.
                worker.DoWork += (s, ev) =>
                {
                    foreach (string file in selectedItems)
                    {
                        ftpDocumentManager.DownloadDocument(DownloadPath, file);
                        // The counter is pre-incremented, so the text after the first finished
                        // file reports 1, not 0.
                        DownloadProgress = Language.Translate(42114, (++downloadedFiles).ToString(), totalNumberOfFiles.ToString());
                        RaisePropertyChanged("DownloadProgress");
                    }
                };
                worker.RunWorkerAsync();

                // BackgroundWorker raises this after DoWork ends, even when it ended with an
                // exception. The flag is cleared either way; the error is shown if there was one,
                // otherwise the completion message.
                worker.RunWorkerCompleted += (s, ev) =>
                {
                    // The flag is cleared before any message is shown, on both the error and
                    // success paths.
                    DownloadInProgress = false;
                    RaisePropertyChanged("DownloadInProgress");
                    if (ev.Error != null)
                    {
                        MessageDispatcher.Show(ev.Error.Message);
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(42116), Language.Translate(42115));
                    }
                };
            }
        }
    }
}
