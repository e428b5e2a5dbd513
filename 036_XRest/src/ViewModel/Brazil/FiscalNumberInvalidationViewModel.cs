/*
 * View model for a screen that marks a range of fiscal document numbers in a series as unused,
 * through the NFe base service for the chosen document type. The constructor loads the active
 * series, the selectable document types and every past invalidation. It then filters the
 * invalidations to the selected type and builds the grid columns. Issuing runs validation, asks
 * for confirmation and calls IgnoreNumeration. On success it reloads the history and clears the
 * inputs. Changing the document type only refilters the cached history list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.ViewModel.Brazil
{
    public class FiscalNumberInvalidationViewModel : BindableBase
    {
        private readonly DocumentSeriesProvider _documentSeriesProvider;
        private readonly FiscalNumberInvalidationProvider _fiscalNumberInvalidationProvider;
        private string _justificationEntry = string.Empty;
        /// <summary>
        /// Full invalidation history ordered by authorization date. It is reloaded only in the
        /// constructor and after a successful issue. The grid shows a filtered copy of it.
        /// </summary>
        private List<FiscalNumberInvalidation> _fiscalNumberInvalidations;
        private int _startNumberEntry;
        public int StartNumberEntry
        {
            get => _startNumberEntry;
            set => SetProperty(ref _startNumberEntry, value);
        }
        private int _endNumberEntry;
        public int EndNumberEntry
        {
            get => _endNumberEntry;
            set => SetProperty(ref _endNumberEntry, value);
        }
        public string JustificationEntry
        {
            get => _justificationEntry;
            set => SetProperty(ref _justificationEntry, value);
        }
        /// <summary>
        /// Key is the series Id. When no series qualifies, this keeps the default pair with key 0.
        /// </summary>
        private KeyValuePair<int, string> _serieSelected;
        public KeyValuePair<int, string> SerieSelected
        {
            get => _serieSelected;
            set => SetProperty(ref _serieSelected, value);
        }
        /// <summary>
        /// Key is the integer value of a BRDocumentType. It is cast back to the enum when choosing
        /// the service and compared with each row's DocType when filtering.
        /// </summary>
        private KeyValuePair<int, string> _brDocumentTypeSelected;
        public KeyValuePair<int, string> BrDocumentTypeSelected
        {
            get => _brDocumentTypeSelected;
            set => SetProperty(ref _brDocumentTypeSelected, value);
        }
        public ICommand<CommandParameter> IssueCommand { get; set; }
        public ICommand<CommandParameter> BrDocumentTypeChangedCommand { get; set; }
        public List<KeyValuePair<int, string>> SeriesCollection { get; set; }
        public List<KeyValuePair<int, string>> BrDocumentTypeCollection { get; set; }
        private List<FiscalNumberInvalidation> _FiscalNumberInvalidationCollection;
        public List<FiscalNumberInvalidation> FiscalNumberInvalidationCollection
        {
            get => _FiscalNumberInvalidationCollection;
            set => SetProperty(ref _FiscalNumberInvalidationCollection, value);
        }
        public FiscalNumberInvalidation FiscalNumberInvalidationSelected { get; set; }
        public List<Column> XDctrGridViewColumns { get; set; }
        /// <summary>
        /// True when the constructor received no document type.
        /// </summary>
        public bool IsFromFunction { get; set; }
        /// <summary>
        /// Order matters here. The type selection and the history list must exist before
        /// CreateFiscalNumberInvalidationCollection runs, because it reads both, and a null history
        /// list would throw.
        /// </summary>
        public FiscalNumberInvalidationViewModel(BRDocumentType? docType)
        {
            // Both providers work over the same database clone.
            var db = Db.CurrentDatabase.Clone();
            _documentSeriesProvider = new DocumentSeriesProvider(db);
            _fiscalNumberInvalidationProvider = new FiscalNumberInvalidationProvider(db);
            IsFromFunction = !docType.HasValue;
            CreateSerieCollection();
            CreateBrDocumentCollection(docType);
            GetAllFiscalNumberInvalidation();
            CreateFiscalNumberInvalidationCollection();
            CreateXDGridViewColumns();
            IssueCommand = new DelegateCommand<CommandParameter>(nameof(IssueCommand), _ => OnIssueRequest());
            BrDocumentTypeChangedCommand = new DelegateCommand<CommandParameter>(nameof(BrDocumentTypeChangedCommand), _ => OnBrDocumentTypeChanged());
        }

        /// <summary>
        /// Validation errors and a "No" answer stop before any dialog appears. Exceptions from the
        /// service are shown and logged. The waiting dialog is cancelled in finally, whether the
        /// call succeeds or throws.
        /// </summary>
        private void OnIssueRequest()
        {
            var validationResponse = Validate();
            if (!validationResponse.Success)
            {
                validationResponse.ShowErrorMessage();
                return;
            }

            if (!ConfirmInvalidation())
                return;

            var dialog = MessageDispatcher.ShowWaitingDialog();
            try
            {
                ExecuteInvalidation(validationResponse.ResponseData);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            finally
            {
                dialog?.Cancel();
            }
        }

        /// <summary>
        /// No database query runs here. The cached history is just filtered again for the new type.
        /// </summary>
        private void OnBrDocumentTypeChanged()
        {
            CreateFiscalNumberInvalidationCollection();
        }

        private bool ConfirmInvalidation()
        {
            // The message shows the series Id (the key), not its description.
            var message = $"Deseja realmente inutilizar a faixa de numeração de {StartNumberEntry} a {EndNumberEntry} da série {SerieSelected.Key}?";
            return MessageDispatcher.Show(message, "Confirmação", MessageButton.YesNo) == MessageResult.Yes;
        }

        /// <summary>
        /// A failed result is reported without throwing, and the entries stay as typed so the user
        /// can retry. Only a success refreshes the history and clears the inputs.
        /// </summary>
        private void ExecuteInvalidation(FiscalNumberInvalidationData data)
        {
            var service = new NFeBaseServicesManagerFactory()
                .Create((BRDocumentType)BrDocumentTypeSelected.Key);

            var result = service.IgnoreNumeration(
                data.StartNumber,
                data.EndNumber,
                data.SerieId,
                data.Justification
            );

            if (!result.Success)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "Erro", result.GetErrorMessage());
                return;
            }

            MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "Sucesso", "Numeração ignorada com sucesso.");
            RefreshData();
        }

        private void HandleError(Exception ex)
        {
            MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, "Erro", ex.Message);
            Log.Write(ex);
        }

        private void RefreshData()
        {
            GetAllFiscalNumberInvalidation();
            CreateFiscalNumberInvalidationCollection();
            CleanUpEntries();
        }

        /// <summary>
        /// The selected key is compared with the integer value of each row's DocType. When the
        /// selection is NFCE, only NFCE rows remain.
        /// </summary>
        private void CreateFiscalNumberInvalidationCollection()
        {
            FiscalNumberInvalidationCollection = _fiscalNumberInvalidations
                .Where(f =>
                {
                    var number = BrDocumentTypeSelected.Key;
                    return (int)f.DocType == number;
                })
                .ToList();
        }

        /// <summary>
        /// Offers every BRDocumentType except CFe and CTe, in enum declaration order, with the enum
        /// name as display text.
        /// </summary>
        private void CreateBrDocumentCollection(BRDocumentType? docType)
        {
            var excludedTypes = new[]
            {
                BRDocumentType.CFe,
                BRDocumentType.CTe
            };

            BrDocumentTypeCollection = Enum.GetValues(typeof(BRDocumentType))
                .Cast<BRDocumentType>()
                .Where(dt => !excludedTypes.Contains(dt))
                .Select(dt => new KeyValuePair<int, string>((int)dt, dt.ToString()))
                .ToList();

            // A given type is kept only if it is NFE or NFCE. A null or any other type falls back
            // to the first entry of the collection built above.
            BrDocumentTypeSelected = docType.HasValue && IsValidDocumentType(docType.Value)
                ? new KeyValuePair<int, string>((int)docType.Value, docType.Value.ToString())
                : BrDocumentTypeCollection.First();
        }

        private bool IsValidDocumentType(BRDocumentType docType)
        {
            return docType == BRDocumentType.NFE || docType == BRDocumentType.NFCE;
        }

        private void CreateXDGridViewColumns()
        {
            // Nine grid columns, each bound by property name to a FiscalNumberInvalidation field.
            XDctrGridViewColumns = new List<Column>(9)
            {
                new Column(nameof(FiscalNumberInvalidation.AuthorizationDate), "Data de Emissão"),

                new Column(nameof(FiscalNumberInvalidation.ProtocolNumber), "Protocolo"),

                new Column(nameof(FiscalNumberInvalidation.StartNumber), "N. Inicial"),

                new Column(nameof(FiscalNumberInvalidation.EndNumber), "N. Final"),

                new Column(nameof(FiscalNumberInvalidation.SerieId), "Série"),

                new Column(nameof(FiscalNumberInvalidation.EnvironmentDisplayName), "Ambiente"),

                new Column(nameof(FiscalNumberInvalidation.Justification), "Justificação"),

                new Column(nameof(FiscalNumberInvalidation.Terminal), "Terminal"),

                new Column(nameof(FiscalNumberInvalidation.UserId), "Usuário")
            };
        }

        private void GetAllFiscalNumberInvalidation()
        {
            _fiscalNumberInvalidations = _fiscalNumberInvalidationProvider.GetAll()
                .OrderBy(f => f.AuthorizationDate).ToList();
        }

        private void CreateSerieCollection()
        {
            SeriesCollection = new List<KeyValuePair<int, string>>();
            // Inactive series and PAF facilitator series (Z) are left out; when offline, only series
            // listed in the terminal's ListOfflineSeries are kept.
            var documentSeriesCollection = _documentSeriesProvider.GetAll()
                .Where(s => !s.Inactive
                            && (!GlobalVars.IsOffline || IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id))
                            && s.SourceBilling != (int)SourceBilling.Z).ToList();

            SeriesCollection = documentSeriesCollection.Select(s => new KeyValuePair<int, string>(s.Id, s.Description)).ToList();
            SerieSelected = SeriesCollection.FirstOrDefault();
        }

        /// <summary>
        /// Resets to values that Validate rejects, so each new issue needs fresh input.
        /// </summary>
        private void CleanUpEntries()
        {
            StartNumberEntry = 0;
            EndNumberEntry = 0;
            JustificationEntry = string.Empty;
        }

        /// <summary>
        /// Checks run in order and return at the first failure, so only one error is reported at a
        /// time, and ResponseData stays unset on failure. With start 10 and end 5, both numbers
        /// pass, but the third check fails. The justification length counts every character,
        /// untrimmed, so any 15-character text that is not all whitespace passes.
        /// </summary>
        private FunctionResponse<FiscalNumberInvalidationData> Validate()
        {
            var response = new FunctionResponse<FiscalNumberInvalidationData>(true);

            if (StartNumberEntry < 1)
            {
                response.AppendError("Número inicial deve ser maior que zero.");
                return response;
            }

            if (EndNumberEntry < 1)
            {
                response.AppendError("Número final deve ser maior que zero.");
                return response;
            }

            if (EndNumberEntry < StartNumberEntry)
            {
                response.AppendError("Número final deve ser maior ou igual ao número inicial.");
                return response;
            }

            if (string.IsNullOrWhiteSpace(JustificationEntry) || JustificationEntry.Length < 15)
            {
                response.AppendError($"A justificação deve ter pelo menos {15} caracteres.");
                return response;
            }

            response.ResponseData = new FiscalNumberInvalidationData
            {
                StartNumber = StartNumberEntry,
                EndNumber = EndNumberEntry,
                SerieId = SerieSelected.Key.ToString(),
                Justification = JustificationEntry
            };

            return response;
        }

        /// <summary>
        /// Snapshot of the validated inputs passed to ExecuteInvalidation, so that call does not
        /// read the bound properties again.
        /// </summary>
        private sealed class FiscalNumberInvalidationData
        {
            public int StartNumber { get; set; }
            public int EndNumber { get; set; }
            public string SerieId { get; set; }
            public string Justification { get; set; }
        }
    }
}
