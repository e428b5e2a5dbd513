/*
 * Lists invoices with their fiscal document status for a chosen date range, and offers two menu
 * actions on the listed rows: sending documents that have no request id, and checking the status
 * of documents already sent. The constructor builds the filter parameters and the grid columns.
 * Refresh loads rows from AgtTransactionHistoryProvider into _values and raises ReportRefreshed.
 * CanExecute reads _values to enable each action. Each action first checks for an internet
 * connection, opens a waiting dialog, calls AgtDocumentManager, and in its finally block calls
 * Refresh and cancels the dialog's token source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    [ReportDataType(typeof(InvoiceStatusData))]
    public class AgtInvoiceStatusReport : ReportBase
    {
        #region Private Members

        private ReportParameter<Date> _initialDate;
        private ReportParameter<Date> _finalDate;
        private ReportParameter<int> _invoiceType;
        private ReportParameter<int> _serie;
        private ReportParameter<int> _contigencyIndicator;
        private ReportParameter<int> _documentStatus;
        private ReportParameter<bool> _showCancelInvoice;
        /// <summary>
        /// Starts as an empty list, so Values and CanExecute have rows to read before the first
        /// Refresh. It is replaced only by Refresh (when the provider returns non-null) or by
        /// SetValues.
        /// </summary>
        private List<InvoiceStatusData> _values = new List<InvoiceStatusData>();
        private ObservableCollection<Column> _columns;
        /// <summary>
        /// Holds the token source returned by the waiting dialog of the action in progress. It
        /// stays null until the first action runs, which is why CancellationToken() uses a
        /// null-conditional call.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        private readonly AgtDocumentManager _agtInvoiceDocumentManager;

        #endregion

        public AgtInvoiceStatusReport()
        {
            SetupParams();
            // The columns come from InvoiceStatusData, the same type returned by ValuesType, and
            // are then extended with that type's extendable-object columns.
            _columns = typeof(InvoiceStatusData).GetColumns();
            typeof(InvoiceStatusData).AppendExtendableObjectColumns(_columns);
            _agtInvoiceDocumentManager = new AgtDocumentManager();
        }

        private void SetupParams()
        {
            // The default range covers the current calendar year: this parameter starts on the
            // first of January and the final date ends on the thirty-first of December.
            _initialDate = new ReportParameter<Date>
            {
                Name = "InitialDate",
                Description = Language.Translate(32989),
                Caption = Language.Translate(32970),
                Value = new DateTime(DateTime.Now.Year, 01, 01),
                ParamHolder = "@p_initialDate",
                IsVisible = true,
                Dynamic = false
            };

            _finalDate = new ReportParameter<Date>
            {
                Name = "EndDate",
                Description = Language.Translate(32990),
                Caption = Language.Translate(32971),
                Value = new DateTime(DateTime.Now.Year, 12, 31),
                ParamHolder = "@p_finalDate",
                IsVisible = true,
                Dynamic = false
            };

            // Value 0 selects the first entry of GetAllInvoiceTypes, which is the added "all"
            // option rather than a configured document type.
            _invoiceType = new ReportParameterList<int>
            {
                Name = "invoiceType",
                Description = "",
                Caption = Language.Translate(30980),
                ParamHolder = "@p_consultType",
                CaptionWidth = 150,
                Value = 0,
                Dynamic = false,
                ValueList = GetAllInvoiceTypes(),
                ViewType = ReportParameter.ParameterViewType.ComboBox
            };

            _serie = new ReportParameterList<int>
            {
                Name = "serie",
                Description = "",
                Caption = Language.Translate(44592),
                ParamHolder = "@p_serie",
                CaptionWidth = 150,
                Value = 0,
                Dynamic = false,
                ValueList = GetAllSeries(),
                ViewType = ReportParameter.ParameterViewType.ComboBox
            };

            // This parameter is disabled, so the user does not pick it. Its value is set by
            // ContigencyIndicatorBySerie whenever the series selection changes.
            _contigencyIndicator = new ReportParameterList<int>
            {
                Name = "contigencyIndicator",
                Description = "",
                Caption = Language.Translate(47416),
                ParamHolder = "@p_contigencyIndicator",
                CaptionWidth = 150,
                Value = 0,
                Dynamic = false,
                ValueList = GetContigencyIndicator(),
                ViewType = ReportParameter.ParameterViewType.ComboBox,
                IsEnabled = false
            };

            // The handler is attached only after both _serie and _contigencyIndicator exist,
            // because it reads the first and writes the second.
            _serie.SelectionChanged += ContigencyIndicatorBySerie;

            _documentStatus = new ReportParameterList<int>
            {
                Name = "documentStatus",
                Description = "",
                Caption = Language.Translate(33005),
                CaptionWidth = 150,
                Value = 0,
                Dynamic = false,
                ValueList = GetDocumentStatusFilterOptions(),
                ViewType = ReportParameter.ParameterViewType.ComboBox
            };

            _showCancelInvoice = new ReportParameter<bool>
            {
                Name = "showCancelInvoice",
                Description = "",
                Caption = "Incluir documentos de anulação",
                CaptionWidth = 200,
                Value = false,
                Dynamic = false
            };

            // Three groups: the date range, then series with invoice type, then contingency
            // indicator, document status and the cancellation-documents flag.
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972))
            {
                Parameters = new List<ReportParameter> { _initialDate, _finalDate }
            });
            ParameterGroups.Add(new ReportParameterGroup("")
            {
                Parameters = new List<ReportParameter> { _serie, _invoiceType }
            });
            ParameterGroups.Add(new ReportParameterGroup("")
            {
                Parameters = new List<ReportParameter> { _contigencyIndicator, _documentStatus, _showCancelInvoice }
            });
        }

        public override void Refresh()
        {
            // Both dates are written to ParamValue as year-month-day strings before any data is
            // loaded.
            _initialDate.ParamValue = _initialDate.Value.ToString("yyyy-MM-dd");
            _finalDate.ParamValue = _finalDate.Value.ToString("yyyy-MM-dd");
            
            var values = GetAllData();

            // A null result keeps the previous rows, but the view is still notified.
            if (values != null)
            {
                _values = values;
            }

            NotifyViewModel();
        }

        public override string Name => Language.Translate(47508);
        
        public override IList Values => _values;

        public override Type ValuesType => typeof(InvoiceStatusData);

        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        #region Functions

        /// <summary>
        /// No report query is supplied. Rows are loaded through GetAllData during Refresh.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            return null;
        }

        private List<InvoiceStatusData> GetAllData()
        {
            // The Date values are cast to DateTime. The selected series, invoice type, document
            // status and cancellation flag are passed on; 0 means the "all" entry of each list.
            return new AgtTransactionHistoryProvider().GetInvoiceStatusList((DateTime) _initialDate.Value, (DateTime) _finalDate.Value, _serie.Value, _invoiceType.Value, _documentStatus.Value, _showCancelInvoice.Value);
        }

        public override void SetValues(IList values)
        {
            // The cast throws if the list is not a List<InvoiceStatusData>. A null list is stored
            // as is, and CanExecute then disables both buttons.
            _values = (List<InvoiceStatusData>)values;
        }

        #endregion

        public override ObservableCollection<Column> Columns => _columns;

        public override string ReportGuid => "47094bfe-ae2e-451c-be8b-718ad9c48e94";

        #region Menu Options

        public override bool HasMenuOptions => true;
        public override MenuGroup GetMenuOptions(string viewId)
        {
            var group = new MenuGroup("CheckStatus", Language.Translate(4185));
            // The action strings "checkInvoice" and "registerInvoice" in these CommandParameters
            // are what CanExecute compares against.
            group.AppendMenuButton(viewId, "CheckStatus", Language.Translate(47510), new CommandParameter("checkInvoice"), "16x16/ok.png", "32x32/ok.png", CheckInvoiceStatus, canExecute: CanExecute);
            group.AppendMenuButton(viewId, "ComunicateInvoice",Language.Translate(47511), new CommandParameter("registerInvoice"), "16x16/arrow_up.png", "32x32/arrow_up.png", RegisterInvoiceAgt, canExecute: CanExecute);
            return group;
        }

        private bool CanExecute(CommandParameter arg)
        {
            if (_values == null)
            {
                return false;
            }

            if (arg.Action == "registerInvoice")
            {
                // Sending is enabled when at least one row has no request id and its status text
                // equals the description of the Invalid status. The comparison is on the
                // description string, not on an enum value.
                if(_values.Any(x => string.IsNullOrEmpty(x.RequestId) && x.Status.Equals(AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.Invalid))))
                {
                    return true;
                }
            }

            if (arg.Action == "checkInvoice")
            {
                // Checking is enabled when at least one row has a request id and a status text
                // that is neither the Approved nor the Issued description.
                if (_values.Any(x => !string.IsNullOrEmpty(x.RequestId) && x.Status != AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.Approved) && x.Status != AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.Issued)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is async void because it is the button handler. Every exception is caught inside,
        /// so none escapes to the caller.
        /// </summary>
        private async void RegisterInvoiceAgt(CommandParameter obj)
        {
            if (!Validation())
            {
                return;
            }

            // The dialog opens only after validation passes, so an offline check never leaves a
            // dialog open.
            _cancellationToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);

            try
            {
                // Only rows without a request id are sent, oldest creation date first, together
                // with the initial date of the filter.
                var result = await _agtInvoiceDocumentManager.SendDocumentWithoutRequestID(_values.Where(x => string.IsNullOrEmpty(x.RequestId)).OrderBy(x => x.CreationDate), (DateTime) _initialDate.Value);
                
                if (!result.Success)
                {
                    // When the send fails, only the first error in the list is shown.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33792), result.ErrorList[0]);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33792), ex.Message);
            }
            finally
            {
                // Rows are reloaded whether the send succeeded or failed, so the grid shows the
                // statuses as they stand afterwards. The token is cancelled after the reload.
                Refresh();
                CancellationToken();
            }
        }

        private void CheckInvoiceStatus(CommandParameter obj)
        {
            // The returned task is not awaited. ChecksInvoicetatusAsync catches its own
            // exceptions.
            ChecksInvoicetatusAsync();
        }

        private async Task ChecksInvoicetatusAsync()
        {
            // An empty list returns before the internet check, so no connection message appears.
            // Neither case opens a waiting dialog.
            if (!_values.Any() || !Validation())
            {
                return;
            }

            _cancellationToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);

            try
            {
                // Every row is passed, not only the rows that CanExecute looked at.
                var result = await _agtInvoiceDocumentManager.ChecksInvoicetatusAsync(_values);

                if (!result.Success)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33792), result.ErrorList[0]);
                }

                // With more than one error, the whole list is offered in a yes/no prompt. For
                // example, with three errors the first one may already have been shown as a
                // warning, and then all three are listed. Answering Yes cancels the current dialog
                // and runs the check again; that inner run refreshes on its own, and this outer
                // finally then refreshes once more and cancels the inner run's token source.
                if (result.ErrorList.Count > 1)
                {
                    if (MessageDispatcher.ShowMessageList(Language.Translate(4115), "", result.ErrorList, null,
                            MessageButton.YesNo, ViewMessageImage.Question) == MessageResult.Yes)
                    {
                        CancellationToken();
                        await ChecksInvoicetatusAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(65), ex.Message);
            }
            finally
            {
                Refresh();
                CancellationToken();
            }
        }

        #endregion

        #region Common GUI Methods

        private static List<KeyValuePair<int, string>> GetAllInvoiceTypes()
        {
            // The 0 entry comes first and serves as the "all" option. Next come configured
            // document types whose InvoiceType matches a KeyId in the AGT document nature list.
            var types = new List<KeyValuePair<int, string>> {new KeyValuePair<int, string>(0,Language.Translate(44459))};
            var agtDocumentTypes = DocumentNature.GetAGTDocumentNatureList();
            foreach (var doc in GlobalVars.GlobalListXConfigDocumentsTypes)
            {
                if (agtDocumentTypes.Any(x => x.KeyId == doc.InvoiceType))
                {
                    types.Add(new KeyValuePair<int, string>(doc.Id, doc.Description));
                }
            }

            return types;
        }

        private static List<KeyValuePair<int, string>> GetAllSeries()
        {
            var series = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(0, Language.Translate(44459)) };
            // Only series with a non-zero ContingencyIndicator are offered, after the 0 "all"
            // entry.
            foreach (var doc in GlobalVars.GlobalListXConfigDocumentsSeries.Where(x=>x.ContingencyIndicator != 0))
            {
                series.Add(new KeyValuePair<int, string>(doc.Id, doc.Description));
            }

            return series;
        }

        private static List<KeyValuePair<int, string>> GetContigencyIndicator()
        {
            // The keys are the ContigenceIndicatorType values cast to int, so they match the
            // ContingencyIndicator values copied by ContigencyIndicatorBySerie.
            var documentTypes = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>((int)ContigenceIndicatorType.NotApplicable, Language.Translate(32647)),
                new KeyValuePair<int, string>((int)ContigenceIndicatorType.Normal, Language.Translate(4061)),
                new KeyValuePair<int, string>((int)ContigenceIndicatorType.Contigence, Language.Translate(47509))
            };


            return documentTypes;
        }

        private static List<KeyValuePair<int, string>> GetDocumentStatusFilterOptions()
        {
            // The keys are the AgtInvoiceStatusFilterOptions values cast to int, and the first
            // one, All, matches the default Value 0 of _documentStatus only if All is 0.
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>((int)AgtInvoiceStatusFilterOptions.All, Language.Translate(14412)),
                new KeyValuePair<int, string>((int)AgtInvoiceStatusFilterOptions.ByCommunicated, Language.Translate(47512)),
                new KeyValuePair<int, string>((int)AgtInvoiceStatusFilterOptions.NotCommunicated, Language.Translate(47513))
            };
        }
        #endregion

        #region Util

        private void NotifyViewModel()
        {
            // The null-conditional call skips raising the event when no view has subscribed.
            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        private void CancellationToken()
        {
            _cancellationToken?.Cancel();
        }

        /// <summary>
        /// When there is no connection, this shows an error message and returns false. Both actions
        /// return before opening their waiting dialog in that case.
        /// </summary>
        private static Boolean Validation()
        {
            var result = true;
            if (!NetworkUtils.CheckForInternetConnection(true))
            {
                MessageDispatcher.Dispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41780), Language.Translate(38145));
                result = false;
            }
            return result;
        }

        private void ContigencyIndicatorBySerie(object sender, EventArgs e)
        {
            // Series 0, the "all" entry, sets the indicator to 0. Any other id copies the
            // ContingencyIndicator of the configured series that has that id.
            _contigencyIndicator.Value = _serie.Value != 0 ? GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _serie.Value).ContingencyIndicator : 0;
        }
        #endregion

        public override IList GetValuesFromDataTable(DataTable data)
        {
            // This report does not build its rows from a DataTable, so any call here throws.
            throw new NotSupportedException();
        }
    }
}
