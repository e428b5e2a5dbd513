/*
 * Shows the document types of one series and sends the selected ones to an external service, as a
 * counter registration for Portugal or a series request for Angola, chosen by the client country
 * code. The main constructor wraps each view-model entry in SelectableDocCommunicationConfig,
 * preselects all of them and binds the list to a grid; a second constructor shows a read-only grid
 * over a DataTable instead. OK checks the selection, opens a waiting dialog and runs
 * ComunicateDoWork on a BackgroundWorker, which writes a status and a message into each list item.
 * ComunicateWorkerCompleted then ends the waiting dialog, rebinds the grid and reports the
 * outcome, while hasInvalidSelection carries state across the Angola calls of one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.ViewModel;
using RalnoRa.Framework;
using Gdk;
using System.Threading.Tasks;
using RalnoRa.Data;
using System.ComponentModel;
using RalnoRa.Utils;
using RalnoRa.Business;
using System.Threading;
using System.Data;

namespace XRest
{
    public class NewSeriesCommunicationWizardUI : CommonFormUI
    {
        /// <summary>
        /// Read once at construction; it picks the button text, the waiting text and the result
        /// handling. ComunicateDoWork reads the country code again to choose the processing path.
        /// </summary>
        private readonly bool _isAngola = SolroMex.ClientCountryCode == (int)CountryCode.Angola;
        /// <summary>
        /// Message stored on each item that ends up Communicated; HandleAngolaResult searches item
        /// messages for this exact text.
        /// </summary>
        private readonly string _message = "Solicitado com sucesso.";


        private NewSeriesCommunicationWizardViewModel _viewModel;
        private XDctrGridView<SelectableDocCommunicationConfig> _dataGrid;
        /// <summary>
        /// One list shared by the grid, the worker and the result handlers; the worker changes its
        /// items in place and the completion handler rebinds the grid to it.
        /// </summary>
        private List<SelectableDocCommunicationConfig> _communicationConfigList;

        /// <summary>
        /// The Angola check is repeated inline in the base call because instance fields such as
        /// _isAngola cannot be referenced in constructor initializer arguments.
        /// </summary>
        public NewSeriesCommunicationWizardUI(Gtk.Window parentForm, XConfigDocumentsSeriesBE serie) : base(parentForm, 1024, 600, "", SolroMex.ClientCountryCode == (int)CountryCode.Angola ? "Solicitação de Séries - Associada \"" + serie.Description + "\"" : "Comunicação de Séries - \"" + serie.Description + "\"")
        {
            Initialize(FormType.OkCancelForm);
            _viewModel = new NewSeriesCommunicationWizardViewModel(serie);
            _communicationConfigList = _viewModel.DocTypesToSelect.Select(x => new SelectableDocCommunicationConfig(x)).ToList();
            // Every row starts selected; only the first column is editable, so the user deselects
            // rows there.
            _communicationConfigList.ForEach(x => { x.IsSelected = true; });
            _dataGrid = new XDctrGridView<SelectableDocCommunicationConfig>(_communicationConfigList, new XDctrGridView.settings
            {
                CanFilter = false,
                ShowGridLines = Gtk.TreeViewGridLines.Both
            }, new List<XDctrGridViewColumn.Settings>(6)
            {
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.IsSelected))
                {
                    Caption = " ",
                    CanEdit = true,
                },
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.DocKeyId))
                {
                    Caption = "Id Doc",
                },
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.DocDescription))
                {
                    Caption = "Descrição",
                },
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.ATNatureKeyId))
                {
                    Caption = "Natureza",
                },
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.Status))
                {
                    Caption = "Status",
                },
                new XDctrGridViewColumn.Settings(nameof(SelectableDocCommunicationConfig.Message))
                {
                    Caption = "Mensagem",
                },
            });
            Content.PackStart(_dataGrid);
            FormButtonOK.Text = _isAngola ? "Solicitar" : "Comunicar";
        }


        /// <summary>
        /// Mostra os resultados de uma consulta na AGT para o utilizador
        /// </summary>
        /// <param name="parentForm"></param>
        /// <param name="serie"></param>
        /// <param name="dataTable"></param>
        public NewSeriesCommunicationWizardUI(Gtk.Window parentForm, XConfigDocumentsSeriesBE serie, DataTable dataTable) : base(parentForm, 1024, 600, "", "Lista das séries Solicitadas pela AGT")
        {
            Initialize(FormType.ExitOnlyForm);

            // A null serie returns before any grid is built, leaving the exit-only form empty.
            if (serie == null)
                return;

            // These column settings refer to DataTable columns by name.
            var grid = new XDctrGridView(dataTable, new XDctrGridView.settings()
            {
                CanFilter = false,
                ShowGridLines = Gtk.TreeViewGridLines.Both
            }, new List<XDctrGridViewColumn.Settings>(5)
            {
                new XDctrGridViewColumn.Settings("SeriesDescription")
                {
                    Caption = "Descrição Série"
                },
                new XDctrGridViewColumn.Settings("Serie")
                {
                    Caption = "Série"
                },
                new XDctrGridViewColumn.Settings("InvoiceTypeKeyId")
                {
                    Caption = "Tipo Doc."
                },
                new XDctrGridViewColumn.Settings("InvoiceTypeDescription")
                {
                    Caption = "Descrição"
                },
                new XDctrGridViewColumn.Settings("CreationDate")
                {
                    Caption = "Data de solicitação"
                }

            });

            Content.PackStart(grid, true, true, 6);
            Content.ShowAll();
        }

        /// <summary>
        /// Checks the selection and then hands the service calls to a BackgroundWorker. Exceptions
        /// raised here, before the worker starts, are logged and shown.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            try
            {
                var selectedDocs = GetSelected(_communicationConfigList);

                // A failed collision check from the view model shows its own message and stops the
                // run before any waiting dialog opens.
                var hasChosenSameDocType = _viewModel.VerifyDocTypesColisions(selectedDocs);
                if (!hasChosenSameDocType.Success)
                {
                    hasChosenSameDocType.ShowErrorMessage();
                    return;
                }

                var watingMessage = _isAngola ? "Solicitando..." : "Comunicando...";
                // The token source is kept in a field so that ComunicateWorkerCompleted can cancel
                // it to end the waiting dialog.
                watingDialogCancelationToken = MessageDispatcher.ShowWaitingDialog(watingMessage, true);

                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += ComunicateDoWork;
                bw.RunWorkerCompleted += ComunicateWorkerCompleted;
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Erro", "Foi encontrado um erro inesperado, por favor verifique o erro log para mais informações.\n\n\t - " + ex.Message);
            }
        }

        /// <summary>
        /// Handles selected items in list order: finds or creates the document counter for this
        /// series, increments it and runs the country path. Unselected items keep their status. Any
        /// exception ends the loop for the remaining items and is logged and shown, and the worker
        /// still completes afterwards.
        /// </summary>
        private void ComunicateDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                foreach (var item in _communicationConfigList)
                {
                    if (!item.IsSelected)
                        continue;

                    var counterProvider = new DocumentCounterProvider();
                    var counter = counterProvider.Get(item.Data.DocId, _viewModel.CurrentSerie.Id);
                    // A missing counter is created and saved; if that also fails, the item is
                    // marked Error and skipped.
                    if (counter == null)
                        counter = CreateNewCounter(counterProvider, item);
                    if (counter == null)
                    {
                        item.StatusId = DocCommunicationConfigStatus.Error;
                        item.Message = "Não foi possível gravar o novo contador";
                        continue;
                    }

                    // The increment happens in memory only; the Angola path reverses it before
                    // requesting and before saving.
                    counter.Counter++;

                    var clientCountryCode = (CountryCode)SolroMex.ClientCountryCode;
                    // The async Angola call is awaited synchronously with GetResult, so items are
                    // handled one at a time and its exceptions reach this try. Any other country
                    // code does nothing and the item stays Unknown.
                    if (clientCountryCode == CountryCode.Angola)
                        ProcessAngolaCommunication(counter, item).GetAwaiter().GetResult();
                    else if (clientCountryCode == CountryCode.Portugal)
                        ProcessPortugalCommunication(counter, item);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Erro", ex.Message);
            }
        }

        /// <summary>
        /// Sends the incremented counter to RegisterCounter. On failure, every error in the list is
        /// joined with newlines into the item message; on success the item gets the shared success
        /// text.
        /// </summary>
        private void ProcessPortugalCommunication(XConfigDocumentsCountersBE counter, SelectableDocCommunicationConfig item)
        {
            var interaction = new SeriesCommunicationWebService();
            FunctionResponse response = interaction.RegisterCounter(counter);
            if (!response.Success)
            {
                item.StatusId = DocCommunicationConfigStatus.Error;
                item.Message = string.Join("\n",response.ErrorList);
                return;
            }

            item.StatusId = DocCommunicationConfigStatus.Communicated;
            item.Message = _message;
        }

        private async Task ProcessAngolaCommunication(XConfigDocumentsCountersBE counter, SelectableDocCommunicationConfig item)
        {
            // A counter already past NotCommunicated marks the item Communicated with the shared
            // text and sets hasInvalidSelection. Every later item in this run whose counter is
            // still NotCommunicated then returns at the next check without a request and keeps its
            // Unknown status.
            if (counter.ATSeriesState != SeriesCommunicationState.NotCommunicated)
            {
                item.StatusId = DocCommunicationConfigStatus.Communicated;
                item.Message = _message;
                hasInvalidSelection = true;
                return;
            }

            if (hasInvalidSelection)
                return;

            // The value after the caller's increment is kept to tell the cases apart after the
            // request: a stored 5 arrives as 6 and goes back to 5, while a stored 0 arrives as 1
            // and stays 1.
            int importantCounterForInsertion = counter.Counter;
            if (counter.Counter > 1)
                counter.Counter--;

            string invoiceType = counter.InvoiceType;
            // Throws InvalidOperationException for indicators other than 1 or 2, which
            // ComunicateDoWork catches, ending the run.
            string contingencyIndicator = GetContingencyIndicator(_viewModel.CurrentSerie.ContingencyIndicator);
            // The request year comes from the series' initial date, not from today.
            int year = _viewModel.CurrentSerie.InitialDate.Year;

            var request = new SeriesRequest(invoiceType, contingencyIndicator, year.ToString());
            AgtApiResponse<SeriesResponse> response = await new AgtManager().SerieRequestAsync(request);

            // A failed call that returned no data takes its message from
            // AgtApiErrorMessageBuilder.
            if (!response.IsSuccessful && response.Data == null)
            {
                if (!response.IsSuccessful)
                {
                    item.StatusId = DocCommunicationConfigStatus.Error;
                    item.Message = AgtApiErrorMessageBuilder.GetErrorMessage(response);
                    return;
                }
            }

            // Any other failure, or a success without seriesFEResult, takes the first entry of the
            // response error list, which can be null.
            if (!response.IsSuccessful || response.Data?.seriesFEResult is null)
            {
                item.StatusId = DocCommunicationConfigStatus.Error;
                item.Message = response.Data?.ResponseErrorList?.FirstOrDefault()?.ToString();
                return;
            }

            counter.DocumentSeriesId = response.Data.seriesFEResult.SeriesCode;
            counter.ATSeriesState = SeriesCommunicationState.Communicated;
            // A counter that arrived as 1, meaning a stored 0, is saved as 0; any other counter is
            // saved at its stored value, for example 5 stays 5.
            if (importantCounterForInsertion == 1)
                counter.Counter = 0;

            var repositeryCounter = new DocumentCounterProvider();
            // If the save fails, the item keeps its Unknown status and no message.
            if (repositeryCounter.Save(counter, false))
            {
                item.StatusId = DocCommunicationConfigStatus.Communicated;
                item.Message = _message;
            }
        }

        /// <summary>
        /// Builds a counter for the item's document and the current series, with a checksum over
        /// document id, a literal 0, series id and client VAT number joined as text: document 12,
        /// series 3 and VAT 500 give 1203500. If Save with true fails, UpdateDocumentSeriesId is
        /// called and null is returned, so the caller marks the item Error.
        /// </summary>
        private XConfigDocumentsCountersBE CreateNewCounter(DocumentCounterProvider counterProvider, SelectableDocCommunicationConfig item)
        {
            string cheksumString = $"{item.Data.DocId}0{ _viewModel.CurrentSerie.Id}{SolroMex.ClientVat}";

            var newDocCounter = new XConfigDocumentsCountersBE
            {
                DocumentId = item.Data.DocId,
                SerieId = _viewModel.CurrentSerie.Id,
                CheckSum = Hash.GetHash(cheksumString)
            };

            if (!counterProvider.Save(newDocCounter, true))
            {
                counterProvider.UpdateDocumentSeriesId(newDocCounter);
                return null;
            }
            else
                return newDocCounter;
        }

        /// <summary>
        /// Maps the series indicator 1 to N and 2 to C; any other value throws.
        /// </summary>
        private string GetContingencyIndicator(int indicator)
        {
            switch (indicator)
            {
                case 1:
                    return "N";
                case 2:
                    return "C";
                default:
                    throw new InvalidOperationException();
            }
        }

        private CancellationTokenSource watingDialogCancelationToken;
        /// <summary>
        /// Set by ProcessAngolaCommunication when a selected counter is already communicated and
        /// cleared by HandleAngolaResult after that case is reported.
        /// </summary>
        private bool hasInvalidSelection = false;
        /// <summary>
        /// Runs when the worker ends, also after a caught exception, with the UI work passed
        /// through WidgetUtil.Invoke. It ends the waiting dialog, rebinds the grid so the new
        /// statuses and messages appear, signals a refresh of counter lists and reports the result.
        /// </summary>
        private void ComunicateWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WidgetUtil.Invoke(this, () =>
            {
                watingDialogCancelationToken.Cancel();
                _dataGrid.SetSource(_communicationConfigList);
                DataOperationsManager.OnRefreshEntityList(typeof(XConfigDocumentsCountersBE));
                if (_isAngola)
                    HandleAngolaResult();
                else 
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, "Informação", "Comunicação Finalizada.");
            });
        }

        /// <summary>
        /// Collects the selected items marked Communicated whose message contains the shared text
        /// and compares their count with the number of selected items. If the counts match, an
        /// information message is shown. If only some match, a warning lists each of them by
        /// document key. If none match, a finished message is shown.
        /// </summary>
        private void HandleAngolaResult()
        {
            var invalidItems = _communicationConfigList.Where(x =>
                        x.IsSelected &&
                        x.StatusId == DocCommunicationConfigStatus.Communicated &&
                        x.Message.Contains(_message)).ToList();

            bool allItemsAreInvalid = invalidItems.Count() == _communicationConfigList.Count(x => x.IsSelected);

            if (invalidItems.Any())
            {
                var docLines = invalidItems.Select(x => $"- Documento: {x.Data.DocKeyId}").ToList();
                var docLinesFormated = string.Join("\n", docLines);

                MessageDispatcher.ViewMessage(
                    allItemsAreInvalid ? ViewMessageImage.Information : ViewMessageImage.Warning,
                    allItemsAreInvalid ? "Informação" : "Atenção",
                    allItemsAreInvalid ?
                    "Todos os documentos já foram solicitados." :
                    "Os seguintes documentos já foram solicitados e não podem ser comunicados novamente:\n\n" +
                    $"{docLinesFormated}\n\nSelecione apenas documentos não solicitados para continuar.");
                hasInvalidSelection = false;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, "Informação", "Solicitação Finalizada.");
            }
        }

        /// <summary>
        /// Returns the view-model data of each selected row in list order, or an empty list when
        /// nothing is selected.
        /// </summary>
        private List<NewSeriesCommunicationWizardViewModel.DocCommunicationConfig> GetSelected(List<SelectableDocCommunicationConfig> docTypesToSelect)
        {
            var selectedDocs = new List<NewSeriesCommunicationWizardViewModel.DocCommunicationConfig>();
            foreach (var item in docTypesToSelect)
                if (item.IsSelected)
                    selectedDocs.Add(item.Data);
            return selectedDocs;
        }
    }

    /// <summary>
    /// Grid row wrapper around one view-model entry: it adds the selection flag and the per-run
    /// status and message, and forwards the descriptive columns to Data.
    /// </summary>
    public class SelectableDocCommunicationConfig
    {
        public NewSeriesCommunicationWizardViewModel.DocCommunicationConfig Data { get; private set; }
        public bool IsSelected
        {
            get;
            set;
        }

        public string DocKeyId => Data.DocKeyId;
        public string DocDescription => Data.DocDescription;
        public string ATNatureKeyId => Data.ATNatureKeyId;

        public DocCommunicationConfigStatus StatusId { get; set; }
        /// <summary>
        /// Status column text derived from StatusId: Error shows X, Communicated a check mark,
        /// anything else a question mark.
        /// </summary>
        public string Status
        {
            get
            {
                switch(StatusId)
                {
                    case DocCommunicationConfigStatus.Error:
                        return "X";
                    case DocCommunicationConfigStatus.Communicated:
                        return "✓";
                    case DocCommunicationConfigStatus.Unknown:
                    default:
                        return "?";
                }    
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// New rows start Unknown, shown as a question mark, until the worker sets a status.
        /// </summary>
        public SelectableDocCommunicationConfig(NewSeriesCommunicationWizardViewModel.DocCommunicationConfig x)
        {
            Data = x;
            StatusId = DocCommunicationConfigStatus.Unknown;
        }
    }
}
