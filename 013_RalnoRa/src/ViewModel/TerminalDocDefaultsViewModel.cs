/*
 * Lets a user choose, per document type, the default series for one terminal. The constructor
 * loads that terminal's stored defaults into Data, keyed by document type id, and fills the type
 * and series lists from the global caches, with a placeholder series of id 0 first. Choosing a
 * type makes UpdateSelectedSeries look up that type's stored series. SaveCommand writes the
 * current type and series pair into Data, then replaces every stored row for the terminal with the
 * whole dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class TerminalDocDefaultsViewModel : BindableBase
    {
        XConfigDocumentsTypesBE _selectedType;

        public string ViewTitle { get; set; }
        public int TerminalId { get; set; }
        public string TerminalDescription { get; set; }
        public Dictionary<int, DocDefaultsConfig> Data { get; set; }
        public List<XConfigDocumentsTypesBE> DocumentTypes { get; set; }
        public XConfigDocumentsTypesBE SelectedDocumentType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                // Only SelectedDocumentSeries is refreshed and notified here; no change event is
                // raised for the type itself.
                UpdateSelectedSeries(_selectedType);
            }
        }
        private void UpdateSelectedSeries(XConfigDocumentsTypesBE selectedType)
        {
            // Verifica se os dados necessários estão disponíveis
            if (this.Data == null || this.Data.Count == 0 ||
                DocumentSeries == null || DocumentSeries.Count == 0 ||
                GlobalVars.GlobalListXConfigDocumentsSeries == null || GlobalVars.GlobalListXConfigDocumentsSeries.Count == 0)
            {
                // The guard also fires during construction: the first type is selected before
                // DocumentSeries is assigned, which is why the constructor sets
                // SelectedDocumentSeries itself.
                return;
            }

            XConfigDocumentsSeriesBE selectedSeries;

            // Verifica se o tipo de documento existe em Data
            if (!this.Data.ContainsKey(selectedType.Id))
            {
                // Define um valor padrão para SelectedDocumentSeries, caso o tipo não esteja no dicionário
                selectedSeries = DocumentSeries[0];
            }
            else
            {
                // Obtém o seriesId associado ao SelectedDocumentType
                int seriesId = this.Data[selectedType.Id].SerieId;

                // The stored id is looked up in the global series list, and an id not found there
                // falls back to entry 0 of DocumentSeries.
                selectedSeries = GlobalVars.GlobalListXConfigDocumentsSeries
                    .FirstOrDefault(s => s.Id == seriesId) ?? DocumentSeries[0];
            }

            SelectedDocumentSeries = selectedSeries;
            RaisePropertyChanged(nameof(SelectedDocumentSeries));
        }


        public List<XConfigDocumentsSeriesBE> DocumentSeries { get; set; }
        public XConfigDocumentsSeriesBE SelectedDocumentSeries { get; set; }
        public ICommand<CommandParameter> SaveCommand { get; set; }

        public TerminalDocDefaultsViewModel() : this(IniFile.Terminal)
        {
        }
        public TerminalDocDefaultsViewModel(int terminalId)
        {
            ViewTitle = Language.Translate(45802);
            TerminalId = terminalId;
            // Null when the terminal id is not in the global terminal list.
            TerminalDescription = GlobalVars.GlobalListTerminals.FirstOrDefault(x => x.Id == TerminalId)?.Description;

            this.Data = new TerminalProvider().GetAllDocDefaultsConfig(terminalId);


            DocumentTypes = GlobalVars.GlobalListXConfigDocumentsTypes.ToList();
            // First throws if the global document type list is empty, so at least one type is
            // required.
            SelectedDocumentType = DocumentTypes.First();


            DocumentSeries = GlobalVars.GlobalListXConfigDocumentsSeries.ToList();
            // The placeholder with id 0 and a translated description sits at index 0 and serves as
            // the fallback selection.
            DocumentSeries.Insert(0, new XConfigDocumentsSeriesBE { Id = 0, Description = Language.Translate(4317) });

            // Here a stored id not in the list falls back to entry 0, as in UpdateSelectedSeries.
            SelectedDocumentSeries = this.Data.ContainsKey(SelectedDocumentType.Id) ? DocumentSeries.FirstOrDefault(s => s.Id == this.Data[SelectedDocumentType.Id].SerieId) ?? DocumentSeries[0] : DocumentSeries[0];

            SaveCommand = new DelegateCommand<CommandParameter>("save", param => Save());
        }

        private void Save()
        {
            // Only the selected type's entry is changed or added; DocId is set from the key so
            // entry and key agree.
            if (this.Data.ContainsKey(SelectedDocumentType.Id))
            {
                this.Data[SelectedDocumentType.Id].SerieId = SelectedDocumentSeries.Id;
                this.Data[SelectedDocumentType.Id].DocId = SelectedDocumentType.Id;
                this.Data[SelectedDocumentType.Id].TerminalId = TerminalId;
            }
            else
            {
                this.Data[SelectedDocumentType.Id] = new DocDefaultsConfig
                {
                    SerieId = SelectedDocumentSeries.Id,
                    DocId = SelectedDocumentType.Id,
                    TerminalId = TerminalId
                };
            }

            SaveToDb();
        }

        private void SaveToDb()
        {
            try
            {
                var provider = new TerminalProvider();
                // All stored rows for the terminal are deleted and the whole dictionary written
                // back, so Data must hold every entry to keep; a failure is logged and reported,
                // while the in-memory change remains.
                provider.DeleteDocDefaultsConfig(TerminalId);
                provider.SaveDocDefaultsConfig(Data, TerminalId);
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.Show(Language.Translate(14312), Constant.ApplicationName, MessageButton.OK, MessageImage.Exclamation);
            }
        }

        public void RaiseAll()
        {
            // Notifies all bound properties except TerminalId and SaveCommand.
            RaisePropertyChanged(nameof(ViewTitle));
            RaisePropertyChanged(nameof(TerminalDescription));
            RaisePropertyChanged(nameof(Data));
            RaisePropertyChanged(nameof(DocumentTypes));
            RaisePropertyChanged(nameof(SelectedDocumentType));
            RaisePropertyChanged(nameof(DocumentSeries));
            RaisePropertyChanged(nameof(SelectedDocumentSeries));
        }
    }
}
