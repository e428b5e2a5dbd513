/*
 * Backs a settings view for B2B general options. The constructor reads a B2BConfig through
 * ConfigProvider and edits its GeneralSettings object, or a fresh one when none is stored,
 * directly through the bound properties. It also builds the list of series offered as a default.
 * Nothing is persisted until SaveCommand runs Save, which writes the whole config back and starts
 * or stops the pending-documents monitor to match the flag. Save then reports success and asks the
 * view to close; on any exception it logs and shows the message instead.
 */
using RalnoRa.Business.B2B;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.GC.Core.ViewModel
{
    public class B2BGeneralSettingsViewModel : BindableBase
    {
        private readonly B2BGeneralSettings _generalSettings;
        private readonly B2BConfig _b2bConfig;
        private readonly ConfigProvider _configProvider;
        private readonly DelegateCommand<CommandParameter> _saveCommand; 

        public event EventHandler CloseViewRequest;

        public string Title
        {
            get
            {
                return Language.Translate(47256);
            }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeries
        {
            get;
            set;
        }

        public int DefaultSerieEntity
        {
            get
            {
                return _generalSettings.DefaultSerieEntity;
            }

            set
            {
                _generalSettings.DefaultSerieEntity = value;
                // Keeps the selected series object in step with the stored id. It stays null when
                // DocumentSeries is not loaded or no series has that id.
                SelectedDocumentSeries = DocumentSeries?.FirstOrDefault(s => s.Id == DefaultSerieEntity);
            }
        }
        public XConfigDocumentsSeriesBE SelectedDocumentSeries 
        { 
            get;
            set;
        }

        public bool CheckPendingDocuments
        {
            get
            {
                return _generalSettings.CheckPendingDocuments;
            }

            set
            {
                _generalSettings.CheckPendingDocuments = value;
            }
        }
        public int CheckPendingDocumentsIntervalMinutes
        {
            get
            {
                return _generalSettings.CheckPendingDocumentsIntervalMinutes;
            }

            set
            {
                _generalSettings.CheckPendingDocumentsIntervalMinutes = value;
            }
        }

        public DelegateCommand<CommandParameter> SaveCommand
        {
            get
            {
                return _saveCommand;
            }
        }

        public B2BGeneralSettingsViewModel()
        {
            _configProvider = new ConfigProvider();

            _b2bConfig = new B2BConfig();
            // Fills _b2bConfig in place from stored configuration; the next line covers a
            // GeneralSettings that is still null.
            _configProvider.Get(_b2bConfig);
            _generalSettings = _b2bConfig.GeneralSettings ?? new B2BGeneralSettings();
            _saveCommand = new DelegateCommand<CommandParameter>("SaveGeneralSettings", _ => Save());
            // Runs after _generalSettings is assigned, because RaiseAll notifies properties that
            // read from that object.
            LoadData();
            RaiseAll();
        }

        private void LoadData()
        {
            LoadDocumentSeries();
        }

        private void RaiseAll()
        {
            RaisePropertyChanged("DefaultSerieEntity");
            RaisePropertyChanged("CheckPendingDocuments");
            RaisePropertyChanged("CheckPendingDocumentsIntervalMinutes");
        }

        private void LoadDocumentSeries()
        {
            // Only active series are offered, sorted by description. The null-conditional leaves
            // series null when the global list is missing, and the check below turns that into an
            // empty list.
            List<XConfigDocumentsSeriesBE> series = GlobalVars.GlobalListXConfigDocumentsSeries
                ?.Where(s => !s.Inactive)
                .OrderBy(s => s.Description)
                .ToList();

            if (series == null)
                series = new List<XConfigDocumentsSeriesBE>();

            // An entry with Id 0 is always placed first, so a DefaultSerieEntity of 0 matches it.
            // With no active series, for example, the list holds only this entry.
            series.Insert(0, new XConfigDocumentsSeriesBE() { Id = 0, Description = Language.Translate(47264) });
            DocumentSeries = series;
        }

        private void Save()
        {
            try
            {
                // Reassigning covers the case where the constructor made a fresh settings object
                // because none was stored.
                _b2bConfig.GeneralSettings = _generalSettings;
                _configProvider.Save(_b2bConfig);

                // Saving applies the flag at once: true starts the instance returned by
                // GetInstance, false stops it.
                if (_b2bConfig.GeneralSettings.CheckPendingDocuments)
                    B2BPendingDocumentsMonitor.GetInstance().Start();
                else                
                    B2BPendingDocumentsMonitor.GetInstance().Stop();
                
                MessageDispatcher.ViewMessage(Language.Translate(47256), Language.Translate(47257));
                // Closing is requested only after the save and the monitor call succeed. A failure
                // in either skips it and leaves the view open showing the error.
                CloseViewRequest?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(Language.Translate(47256), ex.Message);
            }
        }
    }
}
