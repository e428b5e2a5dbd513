/*
 * Lets a sales or receipt document be paid with a stored voucher, and can first turn the
 * customer's loyalty points into a new voucher. The constructor takes the customer from the
 * document and calls LoadData. LoadData fills the type and series lists, points the presenter at a
 * starting type and series, and, when there is a customer, reads the points balance and prepares a
 * PointsDiscountManager. Setting Type, Series and Number (directly, through Barcode or through
 * FindVoucher) selects a voucher and caps its spend at the amount still open. Apply then validates
 * and builds the VoucherPaymentDetail. GenerateVoucher saves a points document, loads its voucher
 * for spending and prints or sends it.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.GC.Core.ViewModel
{
    public class VoucherPaymentViewModel : BindableBase
    {
        /// <summary>
        /// Customer read from the document in the constructor. It is only filled when the
        /// document's exact type is SalesDocument or ReceiptDocument; otherwise it stays null, and
        /// every points feature is then off. Members that use it cast it to Account.
        /// </summary>
        private Entities.Entity _entity = null;

        /// <summary>
        /// Points balance read in LoadData, from the loyalty processor or from the points ledger.
        /// It stays zero when that lookup throws or when the customer is not a loyalty subscriber.
        /// </summary>
        private decimal _availablePoints;

        /// <summary>
        /// Voucher value the customer's whole balance would produce, computed once in LoadData.
        /// </summary>
        private decimal _availableValue;

        /// <summary>
        /// Points needed to cover the document's PaidAmount. PointsToUse falls back to this when
        /// more points are asked for than are available.
        /// </summary>
        private decimal _necessaryPoints;

        private Entities.Document _document = null;

        private VoucherPaymentPresenter _presenter = null;

        /// <summary>
        /// Result of a successful Apply; it stays null until then.
        /// </summary>
        private VoucherPaymentDetail _voucherPaymentDetail = null;

        private List<XConfigDocumentsTypesBE> _documentsTypesList = null;

        private List<XConfigDocumentsSeriesBE> _documentSeriesList = null;

        /// <summary>
        /// Payment lines already recorded on the document. IsRepeatedVoucher checks them so one
        /// voucher is not used twice.
        /// </summary>
        private List<InvoicePaymentDetailsBE> _paymentDetails = null;

        /// <summary>
        /// Created only in LoadData, and only when both lists have entries and a customer is known.
        /// Members that can run without it check for null.
        /// </summary>
        private PointsDiscountManager _pointsDiscountManager = null;

        private bool _isAssignPointsEnable = false;

        /// <summary>
        /// Amount being paid right now. It is subtracted from PaidAmount when capping a voucher's
        /// spend, and it is the minimum spend when _singlePayment is true.
        /// </summary>
        private decimal _currentPaymentAmount;

        /// <summary>
        /// When true, CanApply rejects a voucher whose spend does not cover the whole current
        /// payment amount.
        /// </summary>
        private bool _singlePayment;

        /// <summary>
        /// Raised by PrintDocument at most once per print run, to ask the view which email
        /// addresses to send to.
        /// </summary>
        public EventHandler<RequestMailSelectionEventArgs> RequestMailSelection = null;

        public VoucherPaymentViewModel(Entities.Document document, decimal currentPaymentAmount, List<InvoicePaymentDetailsBE> paymentDetails, bool singlePayment)
        {
            _currentPaymentAmount = currentPaymentAmount;
            _paymentDetails = paymentDetails;
            _singlePayment = singlePayment;
            if (document != null)
            {
                // Exact type comparison, so subclasses of these document types leave _entity null.
                if (document.GetType() == typeof(SalesDocument))
                {
                    _entity = (document as SalesDocument).Entity;
                }
                else if (document.GetType() == typeof(ReceiptDocument))
                {
                    _entity = (document as ReceiptDocument).Entity;
                }
            }

            // Requests the subscriber balance on a worker thread so the constructor does not wait
            // for it. The returned balance is not stored here; afterwards only the bindings are
            // refreshed, and any failure is logged rather than thrown.
            if (GlobalVars.IsLoyaltySystemActive && LoyaltyProcessor.Current.UsePointsAsPaymentType && LoyaltyProcessor.Current.IsSubscriber(_entity))
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        LoyaltyProcessor.Current.GetSubscriberBalance(_entity);
                        RaiseProperties();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(new Exception(Language.Translate(42815), ex));
                    }
                });
            }

            // Must be assigned before LoadData, which reads the document's PaidAmount.
            this._document = document;
            _presenter = new VoucherPaymentPresenter();
            LoadData();
            // Same test as IsAssignPointsVisible, evaluated once at construction. GenerateVoucher
            // later sets it to false once a voucher has been issued.
            _isAssignPointsEnable = (_entity != null &&
                                    (_entity as Account).KeyId != "0" &&
                                    _pointsDiscountManager != null &&
                                    _availablePoints > 0);
        }

        public int Type
        {
            get
            {
                return _presenter.CurrentVoucher.DocTypeId;
            }
            // The presenter decides whether the new type is accepted. Only then is the points
            // manager moved to the same type and the bindings refreshed, so a generated voucher
            // keeps the type shown on screen.
            set
            {
                if (_presenter.SetType(value))
                {
                    if (_pointsDiscountManager != null)
                    {
                        _pointsDiscountManager.SetType(value);
                    }
                    RaiseProperties();
                }
            }
        }

        public int Series
        {
            get
            {
                return _presenter.CurrentVoucher.DocSerieId;
            }
            // Mirrors Type: the series reaches the points manager and the bindings only when the
            // presenter accepts it.
            set
            {
                if (_presenter.SetSeries(value))
                {
                    if (_pointsDiscountManager != null)
                    {
                        _pointsDiscountManager.SetSeries(value);
                    }
                    RaiseProperties();
                }
            }
        }

        public int Number
        {
            get
            {
                return _presenter.CurrentVoucher.DocNumber;
            }
            // Once the presenter accepts the number, spend is capped at the smaller of PaidAmount
            // minus _currentPaymentAmount and the voucher's RemainingValue. Example: PaidAmount 50
            // and current payment 20 leave 30 open. A voucher with 40 remaining then spends 30,
            // while one with 25 remaining spends 25. GenerateVoucher and FindVoucher use the same
            // formula.
            set
            {
                if (_presenter.SetNumber(value))
                {
                    _presenter.CurrentVoucher.TotalToSpend = _document.PaidAmount - _currentPaymentAmount > _presenter.CurrentVoucher.RemainingValue ? _presenter.CurrentVoucher.RemainingValue : _document.PaidAmount - _currentPaymentAmount;
                    RaiseProperties();
                }
            }
        }

        public bool IsExpired
        {
            // Compared against today's date, so a voucher that expires today is not yet expired.
            get
            {
                if (_presenter.CurrentVoucher != null)
                {
                    return _presenter.CurrentVoucher.ExpirationDate < DateTime.Now.Date;
                }
                return false;
            }
        }

        public bool IsDeleted
        {
            // Reports false for an expired voucher even when it is also deleted, so the view shows
            // only one of the two states.
            get
            {
                return _presenter.CurrentVoucher != null &&
                       !IsExpired &&
                       _presenter.CurrentVoucher.Deleted;
            }
        }

        public decimal TotalValue
        {
            get
            {
                return _presenter.CurrentVoucher.TotalValue;
            }
        }

        public DateTime UsageDate
        {
            get
            {
                return _presenter.CurrentVoucher.UsageDate;
            }
        }

        public string MaskCurrency
        {
            get
            {
                return GlobalVars.GlobalCurrency.MaskCurrency(true, true);
            }
        }

        public decimal RemainingValue
        {
            // Worked out here as TotalValue minus SpentValue. The Number and SpendValue setters
            // use the voucher's own RemainingValue instead.
            get
            {
                return _presenter.CurrentVoucher.TotalValue - _presenter.CurrentVoucher.SpentValue;
            }
        }

        public decimal SpendValue
        {
            get
            {
                return _presenter.CurrentVoucher.TotalToSpend;
            }
            // A value above the voucher's RemainingValue is dropped silently. The change notice is
            // still raised, so the bound field shows the stored amount again.
            set
            {
                if (_presenter.CurrentVoucher.RemainingValue >= value)
                {
                    _presenter.CurrentVoucher.TotalToSpend = value;
                }

                RaisePropertyChanged("SpendValue");
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return _presenter.CurrentVoucher.ExpirationDate;
            }
        }

        public string Barcode
        {
            get
            {
                if (_presenter.CurrentVoucher == null || _presenter.CurrentVoucher.IsNew)
                {
                    return String.Empty;
                }

                return _presenter.CurrentVoucher.Barcode;
            }
            // Input is trimmed and left-padded with zeros to 13 characters, so "12345" becomes
            // "0000000012345". Longer input stays longer, fails the length check and changes
            // nothing. A parsed barcode sets type, then series, then number, so Number's spend cap
            // runs last, once the type and series are in place.
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    value = value.Trim().PadLeft(13, '0');
                    DocumentIdentifier docIdentifier;
                    if (value.Length == 13 && BarcodeGenerator.ParseDocumentBarcode(value, out docIdentifier))
                    {
                        this.Type = docIdentifier.Type;
                        this.Series = docIdentifier.Series;
                        this.Number = docIdentifier.Number;
                    }
                }
            }
        }

        public VoucherPaymentDetail VoucherPaymentDetail
        {
            get
            {
                return _voucherPaymentDetail;
            }
        }

        public List<XConfigDocumentsTypesBE> DocumentTypesList
        {
            get
            {
                return _documentsTypesList;
            }
            // A null assignment is ignored, so the list is never cleared through this setter.
            set
            {
                if (value != null)
                {
                    SetProperty(ref _documentsTypesList, value, "DocumentsTypesList");
                }
            }
        }

        public List<XConfigDocumentsSeriesBE> DocumentSeriesList
        {
            get
            {
                return _documentSeriesList;
            }
            set
            {
                if (value != null)
                {
                    SetProperty(ref _documentSeriesList, value, "DocumentSeriesList");
                }
            }
        }

        public bool IsAssignPointsVisible
        {
            // Recomputed on every read. It needs a customer, an account KeyId other than "0", a
            // points manager and a positive balance.
            get
            {
                return _entity != null &&
                        (_entity as Account).KeyId != "0" &&
                        _pointsDiscountManager != null &&
                        _availablePoints > 0;
            }
        }

        public bool IsAssignPointsEnable
        {
            get
            {
                return this._isAssignPointsEnable;
            }
            set
            {
                _isAssignPointsEnable = value;
            }
        }

        public Entities.Entity CurrentEntity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
            }
        }

        public decimal AvailablePoints
        {
            get
            {
                return _availablePoints;
            }
        }

        public decimal AvailableValue
        {
            get
            {
                return _availableValue;
            }
        }

        public decimal PointsToUse
        {
            get
            {
                return _pointsDiscountManager.CurrentDocument.PointsMovement;
            }
            // The request only takes effect when there is a customer, an account KeyId other than
            // "0" and a points manager. The change notice is raised in every case.
            set
            {
                if (_entity != null &&
                    (_entity as Account).KeyId != "0" &&
                    _pointsDiscountManager != null)
                {
                    // Within the balance, the points are applied and the voucher recalculated,
                    // then GetPointsRemainingValue reports how many of those points would not turn
                    // into value. If that count is positive, the user chooses between trimming the
                    // points by it and using none. Example: 130 points with 30 left over become
                    // 100 on Yes and 0 on No.
                    if (value <= _availablePoints)
                    {
                        _pointsDiscountManager.SetPointsMovement(value);
                        _pointsDiscountManager.Calculate();
                        decimal potentialLossValue = _pointsDiscountManager.GetPointsRemainingValue();
                        if (potentialLossValue > 0)
                        {
                            if (MessageDispatcher.Show(string.Format(Language.Translate(37094),
                                    _pointsDiscountManager.CurrentDocument.PointsMovement, _pointsDiscountManager.CurrentDocument.PointsMovement - potentialLossValue, _pointsDiscountManager.CurrentDocument.Voucher.TotalValue),
                                   Language.Translate(37095), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                            {
                                _pointsDiscountManager.SetPointsMovement(_pointsDiscountManager.CurrentDocument.PointsMovement - potentialLossValue);
                            }
                            else
                            {
                                _pointsDiscountManager.SetPointsMovement(0);
                                _pointsDiscountManager.Calculate();
                            }
                        }
                    }
                    else
                    {
                        // Asking for more than the balance sets the points to _necessaryPoints,
                        // the amount LoadData derived from PaidAmount.
                        _pointsDiscountManager.SetPointsMovement(_necessaryPoints);
                        _pointsDiscountManager.Calculate();
                    }
                }
                // Only PointsValueToUse is notified; the voucher value follows from the points
                // just set.
                RaisePropertyChanged("PointsValueToUse");
            }
        }

        public decimal PointsValueToUse
        {
            get
            {
                // Zero when no points manager exists, for example when no customer is known.
                if (_pointsDiscountManager == null)
                {
                    return decimal.Zero;
                }
                return _pointsDiscountManager.CurrentDocument.Voucher.TotalValue;
            }
        }

        /// <summary>
        /// The caller reads the result from VoucherPaymentDetail. It links the voucher's Guid to
        /// this document's type, series and number, for the voucher's TotalToSpend.
        /// </summary>
        public bool Apply()
        {
            if (CanApply())
            {
                _voucherPaymentDetail = new VoucherPaymentDetail() { Guid = Guid.NewGuid(), VoucherGuid = _presenter.CurrentVoucher.Guid, DocTypeId = _document.Type, DocSerieId = _document.Series, DocNumber = _document.Number, Amount = _presenter.CurrentVoucher.TotalToSpend, Voucher = _presenter.CurrentVoucher };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order, and only the first failure is shown as a warning. The order
        /// is: no voucher or a new one, deleted, usage date after today, expired, spend above
        /// remaining, already used on this document, and spend below the current amount on a single
        /// payment. Example: with _singlePayment on, a current amount of 30 and a spend of 25, the
        /// last check rejects the voucher.
        /// </summary>
        private bool CanApply()
        {
            bool validPayment = true;
            if (_presenter.CurrentVoucher == null || _presenter.CurrentVoucher.IsNew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42816));
                validPayment = false;
            }
            else if (_presenter.CurrentVoucher.Deleted)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42817));
                validPayment = false;
            }
            else if (_presenter.CurrentVoucher.UsageDate.Date > DateTime.Now.Date)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42818, _presenter.CurrentVoucher.UsageDate.ToShortDateString()));
                validPayment = false;
            }
            else if (_presenter.CurrentVoucher.ExpirationDate.Date < DateTime.Now.Date)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42819));
                validPayment = false;
            }
            else if (RemainingValue < SpendValue)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42820));
                validPayment = false;
            }
            else if (IsRepeatedVoucher())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42821));
                validPayment = false;
            }
            else if (_presenter.CurrentVoucher.TotalToSpend < _currentPaymentAmount && _singlePayment)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(42822));
                validPayment = false;
            }

            return validPayment;
        }

        private bool IsRepeatedVoucher()
        {
            // With no earlier payment lines there is nothing to compare against.
            if (_paymentDetails == null || _paymentDetails.Count == 0)
            {
                return false;
            }

            // Matches on voucher Guid, skipping lines that have no voucher detail.
            return _paymentDetails.Any(x => x.VoucherPaymentDetail != null && x.VoucherPaymentDetail.VoucherGuid == _presenter.CurrentVoucher.Guid);
        }

        /// <summary>
        /// Fills the type and series lists and points the presenter at a starting type and series.
        /// When a customer is known, it also sets up the points manager and works out the values
        /// for the points feature.
        /// </summary>
        private void LoadData()
        {
            _documentSeriesList = _presenter.GetDocumentSeriesList();
            VoucherProvider provider = new VoucherProvider();
            List<int> documentTypeIds = provider.GetAvailableDocTypes();
            // When the provider lists no document types, the global list is filtered to the
            // invoice types "VCH", "DCP" and "NC".
            if (documentTypeIds.Count == 0)
            {
                _documentsTypesList = new List<XConfigDocumentsTypesBE>(GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("VCH") || x.InvoiceType.Equals("DCP") || x.InvoiceType.Equals("NC")));
            }
            else
            {
                _documentsTypesList = new List<XConfigDocumentsTypesBE>(GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => documentTypeIds.Contains(x.Id)));
            }

            // If either list is empty, the presenter is not initialized and no points manager is
            // created.
            if (_documentsTypesList.Count > 0 && _documentSeriesList.Count > 0)
            {
                // Uses the terminal's configured default series when it is in the list, and
                // otherwise the first series.
                var defaultSerie = _documentSeriesList.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
                int serie = _documentSeriesList[0].Id;
                if (defaultSerie != null)
                {
                    serie = defaultSerie.Id;
                }
                // Starts at the first document type, the chosen series and number 0.
                _presenter.Init(_documentsTypesList.ElementAt(0).Id, serie, 0);
                // Without a customer the points manager stays null, which hides and disables the
                // points feature.
                if (_entity == null)
                {
                    return;
                }

                if (GlobalVars.IsLoyaltySystemActive)
                {
                    if (LoyaltyProcessor.Current.UsePointsAsPaymentType && LoyaltyProcessor.Current.IsSubscriber(_entity))
                    {
                        // A balance already held by the processor is reused. Otherwise it is
                        // fetched, and a failed fetch counts as zero points.
                        if (!LoyaltyProcessor.Current.HasBalance())
                        {
                            try
                            {
                                _availablePoints = LoyaltyProcessor.Current.GetSubscriberBalance(_entity);
                            }
                            catch
                            {
                                _availablePoints = 0;
                            }
                        }
                        else
                        {
                            _availablePoints = LoyaltyProcessor.Current.GetAvailablePoints();
                        }
                    }
                }
                else
                {
                    // Without the loyalty system, points come from the local ledger as of now.
                    EntityPointsLedgerProvider _entityPointsLedgerProvider = new EntityPointsLedgerProvider();
                    _availablePoints = _entityPointsLedgerProvider.GetEntityPoints(_entity, DateTime.Now);
                }

                _pointsDiscountManager = new PointsDiscountManager();
                _pointsDiscountManager.Init();
                _pointsDiscountManager.SetType(_documentsTypesList.ElementAt(0).Id);
                _pointsDiscountManager.SetSeries(serie);
                _pointsDiscountManager.SetAccount(new Account() { KeyId = (_entity as Account).KeyId });
                _pointsDiscountManager.SetCustomer(_entity);
                _pointsDiscountManager.SetDiscountType(PointsDiscountType.SkipProductDiscountValue);
                _pointsDiscountManager.SetVoucherUsageDate(DateTime.Now);
                // The first calculation uses the whole balance to get _availableValue. The second
                // uses only the points needed for PaidAmount, so the manager is left at
                // _necessaryPoints. Swapping the two would leave the manager holding the full
                // balance.
                _pointsDiscountManager.SetPointsMovement(AvailablePoints);
                _pointsDiscountManager.Calculate();
                _availableValue = _pointsDiscountManager.CurrentDocument.Voucher.TotalValue;
                _necessaryPoints = _pointsDiscountManager.GetPointsByValue(_document.PaidAmount);
                _pointsDiscountManager.SetPointsMovement(_necessaryPoints);
                _pointsDiscountManager.Calculate();
            }
        }

        /// <summary>
        /// Creates a points voucher from the current points setting, loads it into the presenter
        /// ready to spend, and prints it. Every failure is reported to the user instead of being
        /// thrown.
        /// </summary>
        public void GenerateVoucher()
        {
            try
            {
                if (CanSaveDocument())
                {
                    // If the current type is not "DCP" and the manager offers documents, the first
                    // one's Id is used as the type before the final calculation.
                    if (_pointsDiscountManager.CurrentDocument.TypeEntity.InvoiceType != "DCP" && _pointsDiscountManager.Documents.Count > 0)
                    {
                        _pointsDiscountManager.SetType(_pointsDiscountManager.Documents[0].Id);
                    }

                    _pointsDiscountManager.Calculate();

                    if (_pointsDiscountManager.Validate())
                    {
                        if (_pointsDiscountManager.Save())
                        {
                            // After a successful save, an active loyalty subscriber with a known
                            // balance has the points removed remotely. The amount is truncated to
                            // a whole number, so 120.7 becomes 120.
                            if (GlobalVars.IsLoyaltySystemActive && LoyaltyProcessor.Current.UsePointsAsPaymentType &&
                                LoyaltyProcessor.Current.IsSubscriber(_entity) && LoyaltyProcessor.Current.HasBalance())
                            {
                                LoyaltyProcessor.Current.SetPointsManually(_entity, Convert.ToInt32(Math.Truncate(PointsToUse)), LoyaltyPointMovementType.Remove, LoyaltyManualPointMovementReason.User, _pointsDiscountManager.CurrentDocument.DocumentIdentifier);
                            }

                            if (_pointsDiscountManager.CurrentDocument.Voucher != null)
                            {
                                DataOperationsManager.OnUpdate(_pointsDiscountManager.CurrentDocument.Entity);
                                // The voucher is cloned and marked not new, because CanApply
                                // rejects new vouchers. The local points balance is reduced by the
                                // points used, and the spend is capped with the same formula as
                                // Number.
                                Voucher voucher = _pointsDiscountManager.CurrentDocument.Voucher.Clone();
                                if (voucher != null)
                                {
                                    voucher.IsNew = false;
                                    _pointsDiscountManager.CurrentDocument.PointsBalance -= _pointsDiscountManager.CurrentDocument.PointsMovement;
                                    _presenter.SetVoucher(voucher);
                                    _presenter.CurrentVoucher.TotalToSpend = _document.PaidAmount - _currentPaymentAmount > _presenter.CurrentVoucher.RemainingValue ? _presenter.CurrentVoucher.RemainingValue : _document.PaidAmount - _currentPaymentAmount;
                                }

                                // Once a voucher has been issued, points cannot be assigned again
                                // in this session.
                                _isAssignPointsEnable = false;
                                RaiseProperties();
                                PrintDocument();
                            }
                        }
                    }
                }
            }
            catch (LicenseMismatchException)
            {
                string message = Language.Translate(34074);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34075), message);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
               MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", ex.Message);
            }
        }

        /// <summary>
        /// Outputs the points document and, when one exists, its voucher, for each layout option
        /// the main window returns. Nothing is output when that request is not handled.
        /// </summary>
        private void PrintDocument()
        {
            PrintLayoutOptsRequestEventArgs e = null;
            LayoutPresenter layoutPresenter = new LayoutPresenter();
            List<string> listMailSelection = null;
            bool requestMailSelection = false;
            e = MainWindowViewModel.OnPrintLayoutOptsRequest(typeof(PointsDiscountDocument), _pointsDiscountManager.CurrentDocument);
            if (!e.Handled)
            {
                return;
            }
            try
            {
                List<MessageOption> docOptions = null;
                MessageOption selectedDocOption = null;
                // When there is a voucher, the user picks the document, the voucher or both, with
                // both as the default. Cancelling stops all output.
                if (_pointsDiscountManager.CurrentDocument.Voucher != null)
                {
                    docOptions = new List<MessageOption>();
                    docOptions.Add(new MessageOption("Documento"));
                    docOptions.Add(new MessageOption("Voucher (Talão)"));
                    docOptions.Add(new MessageOption("Ambos"));
                    selectedDocOption = MessageDispatcher.ShowOptionsMessage(allowCancel: true, Language.Translate(41603), Language.Translate(42275), string.Empty, docOptions, docOptions[2]);
                    if (selectedDocOption == null)
                    {
                        return;
                    }
                }

                for (int i = 0; i < e.PrintLayoutOpts.Count; i++)
                {
                    Layout selectedLayout = e.PrintLayoutOpts[i].Layout;
                    PrintingSetting settings = e.PrintLayoutOpts[i].ToSettings();
                    // A layout with no content is filled and written back into the option before
                    // use.
                    if (e.PrintLayoutOpts[i].Layout.Content == null)
                    {
                        Layout layout = e.PrintLayoutOpts[i].Layout;
                        layoutPresenter.FillContent(ref layout);
                        e.PrintLayoutOpts[i].Layout = layout;
                    }

                    if (e.PrintLayoutOpts[i].PrintToPrinter)
                    {
                        settings.PrintMode = PrintingMode.Printer;
                        // With no voucher, both option lists are null, so this test holds and the
                        // document prints. The voucher branch below then finds no voucher and
                        // prints nothing.
                        if ((docOptions == null && selectedDocOption == null) ||
                           ((docOptions != null && selectedDocOption != null) &&
                              (selectedDocOption == docOptions[0] || selectedDocOption == docOptions[2])))
                        {
                            PrintEngine.Print(_pointsDiscountManager.CurrentDocument, selectedLayout, settings);
                        }
                        if ((docOptions == null && selectedDocOption == null) ||
                            ((docOptions != null && selectedDocOption != null) &&
                                (selectedDocOption == docOptions[1] || selectedDocOption == docOptions[2])))
                        {
                            if (_pointsDiscountManager.CurrentDocument.Voucher != null)
                            {
                                // The voucher always prints with the default voucher layout and
                                // the current option's printer settings.
                                Layout layout = layoutPresenter.GetDefaultLayout(Utils.Extensions.GetLayoutPath(typeof(Voucher)));
                                if (layout.Content == null)
                                {
                                    layoutPresenter.FillContent(ref layout);
                                }
                                PrintEngine.Print(_pointsDiscountManager.CurrentDocument.Voucher, layout, settings);
                            }
                        }
                    }

                    if (e.PrintLayoutOpts[i].SendToMail || e.PrintLayoutOpts[i].PrintToPdf)
                    {
                        // Email addresses are asked for only once per run and reused for later
                        // options. If the view does not handle the request, an empty list is used;
                        // if nothing is subscribed, the list stays null.
                        if (e.PrintLayoutOpts[i].SendToMail && requestMailSelection == false)
                        {
                            if (RequestMailSelection != null)
                            {
                                RequestMailSelectionEventArgs args = new RequestMailSelectionEventArgs(_pointsDiscountManager.CurrentDocument.Entity as IPersonalDataHolder);
                                RequestMailSelection(this, args);
                                if (args.Handled)
                                {
                                    listMailSelection = args.ListMailSelection;
                                }
                                else
                                {
                                    listMailSelection = new List<string>();
                                }
                            }
                            requestMailSelection = true;
                        }

                        _pointsDiscountManager.CurrentDocument.EmailOrExportDocument(e.PrintLayoutOpts[i], null, null, listMailSelection, null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = Language.Translate(30393);
                MessageDispatcher.Show(errorMessage + ": " + ex.Message, errorMessage, MessageButton.Ok, MessageImage.Error, MessageResult.OK);
            }
        }

        private bool CanSaveDocument()
        {
            // A saveable document needs a positive points balance, must be new and must not be
            // deleted.
            bool valid = true;
            if (_pointsDiscountManager.CurrentDocument.PointsBalance <= decimal.Zero)
            {
                return false;
            }

            if (_pointsDiscountManager.CurrentDocument.Deleted)
            {
                valid = false;
            }

            if (!_pointsDiscountManager.CurrentDocument.IsNew)
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Refreshes the voucher bindings. PointsToUse, PointsValueToUse and the available points
        /// and value are not included.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("Type");
            RaisePropertyChanged("Series");
            RaisePropertyChanged("Number");
            RaisePropertyChanged("UsageDate");
            RaisePropertyChanged("IsExpired");
            RaisePropertyChanged("IsDeleted");
            RaisePropertyChanged("TotalValue");
            RaisePropertyChanged("ExpirationDate");
            RaisePropertyChanged("RemainingValue");
            RaisePropertyChanged("IsAssignPointsEnable");
            RaisePropertyChanged("SpendValue");
            RaisePropertyChanged("Barcode");
        }

        /// <summary>
        /// Opens the voucher search, seeded with the current voucher and optional text. A chosen
        /// voucher is loaded with the usual spend cap, and the bindings are refreshed even when
        /// nothing is chosen.
        /// </summary>
        public void FindVoucher(string searchString = null)
        {
            Voucher voucher = Core.Utils.Search.FindEntity(new VoucherPresenter(_presenter.CurrentVoucher), _presenter.CurrentVoucher, searchString);
            if (voucher != null)
            {
                _presenter.SetVoucher(voucher);
                _presenter.CurrentVoucher.TotalToSpend = _document.PaidAmount - _currentPaymentAmount > _presenter.CurrentVoucher.RemainingValue ? _presenter.CurrentVoucher.RemainingValue : _document.PaidAmount - _currentPaymentAmount;
            }
            RaiseProperties();
        }
    }
}
