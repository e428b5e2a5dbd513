/*
 * A modal Gtk dialog lets the cashier choose a voucher to pay part of a total. When the customer
 * has a points balance, it can also turn points into a new voucher. The constructor reads the
 * customer's points first. MyBuild then lays out the widgets and LoadVars fills the document-type
 * and series combos and primes the points manager; both read the points total and LoadVars writes
 * into the widgets, so the order is fixed. A voucher reaches _voucher by barcode, by
 * type/series/number lookup, from the search list, or from points generation, and
 * RaiseVoucherProperties then copies it into the read-only fields. BtOk_Clicked checks that
 * voucher, records the amount to spend on it, and closes with Ok so the caller can read the
 * Voucher property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// Dialog that shows a top points section and a bottom voucher section. The top section is only
    /// packed when the customer has points. The bottom section is always shown and drives the
    /// voucher lookups.
    /// </summary>
    public class VoucherUI : Dialog
    {
        private EntryXD txtNumber;
        private ComboBox cbDocumentSerie;
        private ComboBox cbDocumentType;
        private EntryXD txtBarcode;
        private EntryXD txtValue;
        private EntryXD txtExpirationDate;
        private EntryXD txtUsageDate;
        private EntryXD txtSpendValue;
        private EntryXD txtAvaiableValue;
        /// <summary>
        /// Customer for the points section. A null entity, or one whose KeyId is "0", is treated as
        /// no customer: no points are read and the top section stays disabled.
        /// </summary>
        private Entity _entity;
        private XDctrButtonWT _btGenerate;
        private VBox topVbox;
        private VBox bottomVbox;
        private Label lbAvaiblePoints;
        private Label lbAvailableValue;
        private EntryXD txtNumberOfPoints;
        private EntryXD txtValueOfPoints;
        /// <summary>
        /// Points balance read from the ledger in the constructor and read again after a voucher is
        /// generated. It sets the dialog height, decides whether the top section is packed, and is
        /// the upper limit for points typed by the user.
        /// </summary>
        private decimal totalAvailablePoints;
        private Label lbRemainingPoints;
        /// <summary>
        /// Points that cover _total, as worked out by the points manager in LoadVars.
        /// HandlerSetPoints falls back to this value whenever typed points are refused or the user
        /// declines the adjusted amount.
        /// </summary>
        private decimal necessaryPoints;
        /// <summary>
        /// Each row i of cbDocumentType holds element i of this list, because rows are appended in
        /// list order. Lookups therefore index the list with the combo's Active value.
        /// </summary>
        private List<XConfigDocumentsTypesBE> _documentsList;
        /// <summary>
        /// Parallel to the rows of cbDocumentSerie in the same way as _documentsList is to its
        /// combo.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _seriesList;
        private PointsDiscountManager pointsDiscountManager;
        private Voucher _voucher;
        /// <summary>
        /// Amount still to pay, passed in by the caller. The default spend amount is the smaller of
        /// this and the voucher's remaining value.
        /// </summary>
        private decimal _total;
        /// <summary>
        /// Set while RaiseVoucherProperties moves the combos, so that their Changed events do not
        /// start a new lookup that would replace _voucher.
        /// </summary>
        private bool _suppressLookup;

        /// <summary>
        /// Null until a voucher is found, selected or generated. After Ok it carries TotalToSpend
        /// and the increased SpentValue.
        /// </summary>
        public Voucher Voucher
        {
            get
            {
                return _voucher;
            }
        }

        /// <summary>
        /// Undecorated, modal and centred over parent. The points balance must be known before
        /// MyBuild runs, because it decides the height and layout.
        /// </summary>
        public VoucherUI(Window parent, Entity entity, decimal totalToPay) : base()
        {
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Resizable = true;
            this.AllowGrow = true;
            _entity = entity;
            _total = totalToPay;
            // Only a real customer has points read. Otherwise totalAvailablePoints keeps its
            // default of 0, so the top section is neither packed nor enabled.
            if (_entity != null && _entity.KeyId != "0")
            {
                this.totalAvailablePoints = new EntityPointsLedgerProvider().GetEntityPoints(_entity, Function.GetSessionDateTime());
            }
            // LoadVars fills combos and labels created here, so it must run after MyBuild.
            MyBuild();
            LoadVars();
        }

        /// <summary>
        /// Builds every widget and wires its events. The points widgets are always created, even
        /// when they are not packed, because LoadVars and the handlers refer to them
        /// unconditionally.
        /// </summary>
        private void MyBuild()
        {
            try
            {
                int maxWidth = 600;
                int maxHeight = 320;
                // The taller height only leaves room for the points section when it is going to be
                // packed, which uses the same test further down.
                if (this.totalAvailablePoints > 0)
                {
                    maxHeight = 550;
                }
                SetSizeRequest(maxWidth, maxHeight);
                var fix = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fix, maxWidth, maxHeight);
                var vbox = new VBox();
                vbox.BorderWidth = 10;
                vbox.SetSizeRequest(maxWidth, maxHeight);
                this.topVbox = new VBox();
                this.bottomVbox = new VBox();
                Label lbTitle1 = new Label(Localization.Language.Translate(20511));
                SkinUtilsUI.Font.SetLabelFont(lbTitle1, false, SkinUtilsUI.Font.FontSize.H1);
                lbRemainingPoints = new Label(Localization.Language.Translate(37078));
                // Stays hidden until RaiseRemainingValues shows it after a voucher is generated
                // from points.
                lbRemainingPoints.Visible = false;
                SkinUtilsUI.Font.SetLabelFont(lbRemainingPoints, false, SkinUtilsUI.Font.FontSize.H2);
                // ======================================================
                Label lbClient = new Label(Localization.Language.Translate(4235) + ": ");
                SkinUtilsUI.Font.SetLabelFont(lbClient, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                lbClient.Xalign = 0;
                Label lbUsername = new Label();
                SkinUtilsUI.Font.SetLabelFont(lbUsername, false, SkinUtilsUI.Font.FontSize.H2);
                lbUsername.WidthRequest = ViewUtils.scale(250);
                // With no entity, the customer name is left empty.
                lbUsername.Text = _entity?.Name ?? string.Empty;
                // ======================================================
                Label lbAvailable = new Label(Localization.Language.Translate(33693) + ": ");
                SkinUtilsUI.Font.SetLabelFont(lbAvailable, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                lbAvailable.Xalign = 0;
                lbAvailable.WidthRequest = 80;
                lbAvaiblePoints = new Label();
                lbAvaiblePoints.Xalign = 1;
                lbAvaiblePoints.WidthRequest = 150;
                SkinUtilsUI.Font.SetLabelFont(lbAvaiblePoints, false, SkinUtilsUI.Font.FontSize.H2);
                Label lbAvailableVal = new Label(Localization.Language.Translate(31960));
                lbAvailableVal.Xalign = 0;
                lbAvailableVal.WidthRequest = 80;
                SkinUtilsUI.Font.SetLabelFont(lbAvailableVal, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                lbAvailableValue = new Label();
                lbAvailableValue.Xalign = 1;
                lbAvailableValue.WidthRequest = 150;
                SkinUtilsUI.Font.SetLabelFont(lbAvailableValue, false, SkinUtilsUI.Font.FontSize.H2);
                // ======================================================
                Label lbGenerateVoucher = new Label(Localization.Language.Translate(33693));
                lbGenerateVoucher.WidthRequest = 80;
                lbGenerateVoucher.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbGenerateVoucher, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtNumberOfPoints = new EntryXD();
                txtNumberOfPoints.HasFrame = false;
                txtNumberOfPoints.Format = EntryXD.FormatType.Integer;
                // Both events go to the same handler. It acts only on focus-out or an Enter key,
                // so typing digits does not recalculate on every key.
                txtNumberOfPoints.FocusOutEvent += HandlerSetPoints;
                txtNumberOfPoints.KeyReleaseEvent += HandlerSetPoints;
                Label lbValueVoucher = new Label(Localization.Language.Translate(10153));
                lbValueVoucher.WidthRequest = 80;
                lbValueVoucher.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbValueVoucher, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtValueOfPoints = new EntryXD();
                txtValueOfPoints.HasFrame = false;
                txtValueOfPoints.Format = EntryXD.FormatType.Decimal;
                // Read-only because its value always comes from the points manager and never from
                // the user.
                txtValueOfPoints.IsEditable = false;
                _btGenerate = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Add);
                _btGenerate.Text = Localization.Language.Translate(14393);
                _btGenerate.HeightRequest = 45;
                _btGenerate.Clicked += HandlerGenerateVoucher;
                // ======================================================
                Label lbTitle2 = new Label(Localization.Language.Translate(20472));
                SkinUtilsUI.Font.SetLabelFont(lbTitle2, false, SkinUtilsUI.Font.FontSize.H1);
                Label lbBarcode = new Label(Localization.Language.Translate(12325));
                lbBarcode.WidthRequest = 110;
                lbBarcode.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbBarcode, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtBarcode = new EntryXD();
                // Matches the 13-character width that TxtBarcodeChanged pads shorter input to
                // before parsing it.
                txtBarcode.MaxLength = 13;
                txtBarcode.FocusOutEvent += TxtBarcodeChanged;
                txtBarcode.KeyReleaseEvent += TxtBarcodeChanged;

                XDctrButtonWT btSearch = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Search);
                btSearch.HeightRequest = 35;
                btSearch.Clicked += BtSearch_Clicked;

                Label lbDocument = new Label(Localization.Language.Translate(10412));
                lbDocument.WidthRequest = 110;
                lbDocument.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbDocument, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                cbDocumentType = new ComboBox();
                cbDocumentType.WidthRequest = 155;
                // Changed also fires when Active is set from code. That is why
                // RaiseVoucherProperties raises _suppressLookup around its own combo assignments.
                cbDocumentType.Changed += TxtChanged;
                Label lbDocSeriesNumber = new Label(Localization.Language.Translate(10449));
                lbDocSeriesNumber.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbDocSeriesNumber, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                cbDocumentSerie = new ComboBox();
                cbDocumentSerie.WidthRequest = 80;
                cbDocumentSerie.Changed += TxtChanged;
                Label lbNumber = new Label(Localization.Language.Translate(102));
                lbNumber.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbNumber, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtNumber = new EntryXD();
                txtNumber.WidthRequest = 58;
                txtNumber.Format = EntryXD.FormatType.Integer;
                // Number lookup happens on focus-out or Enter. Other keys are ignored by
                // TxtChanged.
                txtNumber.FocusOutEvent += TxtChanged;
                txtNumber.KeyReleaseEvent += TxtChanged;
                Label lbUsageDate = new Label(Localization.Language.Translate(37364));
                lbUsageDate.Xalign = 0;
                lbUsageDate.WidthRequest = 110;
                SkinUtilsUI.Font.SetLabelFont(lbUsageDate, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtUsageDate = new EntryXD();
                // Usage, expiration, total and available fields are read-only displays filled by
                // RaiseVoucherProperties.
                txtUsageDate.IsEditable = false;
                Label lbDueDate = new Label(Localization.Language.Translate(14340));
                lbDueDate.Xalign = 0;
                lbDueDate.WidthRequest = 80;
                SkinUtilsUI.Font.SetLabelFont(lbDueDate, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtExpirationDate = new EntryXD();
                txtExpirationDate.IsEditable = false;
                Label lbVoucherAvailableValue = new Label("Valor Disponível:");
                lbVoucherAvailableValue.WidthRequest = 110;
                lbVoucherAvailableValue.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbVoucherAvailableValue, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtAvaiableValue = new EntryXD();
                txtAvaiableValue.IsEditable = false;
                Label lbTotalValue = new Label("Valor Total:");
                lbTotalValue.WidthRequest = 80;
                lbTotalValue.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbTotalValue, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtValue = new EntryXD();
                txtValue.IsEditable = false;
                Label lbSpendValue = new Label("Valor a Descontar:");
                lbSpendValue.WidthRequest = 110;
                lbSpendValue.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbSpendValue, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                txtSpendValue = new EntryXD();
                // The only editable amount in the voucher section. BtOk_Clicked checks it against
                // the voucher's remaining value.
                txtSpendValue.Format = EntryXD.FormatType.Decimal;
                // ======================================================
                XDctrButtonWT btnOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Confirm);
                btnOk.HeightRequest = 45;
                btnOk.Clicked += BtOk_Clicked;
                XDctrButtonWT btnCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
                btnCancel.HeightRequest = 45;
                btnCancel.Clicked += CancelBt_Clicked;
                XDctrButtonWT btnKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
                btnKeyboard.HeightRequest = 45;
                btnKeyboard.Clicked += KeyboardBt_Clicked;
                // FIM BOTOES
                // ======================================================
                HBox topHBox1 = new HBox();
                topHBox1.PackStart(lbTitle1, false, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                topHBox1 = new HBox();
                topHBox1.PackStart(lbRemainingPoints, true, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                topHBox1 = new HBox();
                topHBox1.PackStart(lbClient, false, true, 5);
                topHBox1.PackStart(lbUsername, false, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                topHBox1 = new HBox();
                topHBox1.PackStart(lbAvailable, false, true, 5);
                topHBox1.PackStart(lbAvaiblePoints, false, true, 5);
                topHBox1.PackStart(lbAvailableVal, false, true, 5);
                topHBox1.PackStart(lbAvailableValue, false, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                topHBox1 = new HBox();
                topHBox1.PackStart(lbGenerateVoucher, false, true, 5);
                topHBox1.PackStart(txtNumberOfPoints, false, true, 5);
                topHBox1.PackStart(lbValueVoucher, false, true, 5);
                topHBox1.PackStart(txtValueOfPoints, false, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                topHBox1 = new HBox();
                // The empty fixed-width labels act as side spacers around the generate button.
                Label tmp1 = new Label();
                tmp1.WidthRequest = 80;
                Label tmp2 = new Label();
                tmp2.WidthRequest = 60;
                topHBox1.PackStart(tmp1, false, true, 5);
                topHBox1.PackStart(_btGenerate, true, true, 5);
                topHBox1.PackStart(tmp2, false, true, 5);
                topVbox.PackStart(topHBox1, false, true, 5);
                // Same threshold as the height choice. With no points, the top section is never
                // added to the window, although LoadVars still writes into its widgets.
                if (this.totalAvailablePoints > 0)
                {
                    vbox.PackStart(topVbox, false, true, 5);
                    vbox.PackStart(new HSeparator(), false, true, 5);
                }
                HBox hBox = new HBox();
                hBox.PackStart(lbTitle2, false, true, 5);
                bottomVbox.PackStart(hBox, false, true, 5);

                hBox = new HBox();
                hBox.PackStart(lbBarcode, false, false, 5);
                hBox.PackStart(txtBarcode, true, true, 5);
                hBox.PackStart(btSearch, false, false, 5);
                bottomVbox.PackStart(hBox, false, true, 5);

                hBox = new HBox();
                hBox.PackStart(lbDocument, false, false, 5);
                hBox.PackStart(cbDocumentType, false, false, 5);
                hBox.PackStart(lbDocSeriesNumber, false, false, 5);
                hBox.PackStart(cbDocumentSerie, false, false, 5);
                hBox.PackStart(lbNumber, false, false, 5);
                hBox.PackStart(txtNumber, false, false, 5);
                bottomVbox.PackStart(hBox, false, false, 5);

                hBox = new HBox();
                hBox.PackStart(lbUsageDate, false, false, 5);
                hBox.PackStart(txtUsageDate, false, false, 5);
                hBox.PackStart(lbDueDate, false, false, 5);
                hBox.PackStart(txtExpirationDate, false, false, 5);
                bottomVbox.PackStart(hBox, false, false, 5);

                hBox = new HBox();
                hBox.PackStart(lbVoucherAvailableValue, false, false, 5);
                hBox.PackStart(txtAvaiableValue, false, false, 5);
                hBox.PackStart(lbTotalValue, false, false, 5);
                hBox.PackStart(txtValue, false, false, 5);
                bottomVbox.PackStart(hBox, false, false, 5);

                hBox = new HBox();
                hBox.PackStart(lbSpendValue, false, false, 5);
                hBox.PackStart(txtSpendValue, false, false, 5);
                bottomVbox.PackStart(hBox, false, false, 5);

                vbox.PackStart(bottomVbox, false, false, 5);

                hBox = new HBox();
                hBox.PackStart(btnKeyboard, false, false, 5);
                hBox.PackEnd(btnOk, false, false, 5);
                hBox.PackEnd(btnCancel, false, false, 5);
                vbox.PackEnd(hBox, false, true, 5);

                fix.Put(vbox, 0, 0);
                this.VBox.Add(fix);
                // Barcodes from a serial reader arrive through this event and land in txtBarcode.
                SerialPortMapper.Initialize();
                SerialPortMapper.BarcodeReadCompleted += HandleSerialBarcodeRetrieved;
                // ======================================================
                ShowAll();                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }            
        }

        /// <summary>
        /// Fills the combos from the global configuration lists, then, for a real customer, sets up
        /// the points manager. It also works out how many points cover the total and what the full
        /// balance is worth.
        /// </summary>
        private void LoadVars()
        {
            try
            {
                var vProv = new VoucherProvider();
                var documentTypeIds = vProv.GetAvailableDocTypes();
                // Default document types are those with invoice type VCH, DCP or NC.
                _documentsList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("VCH") || x.InvoiceType.Equals("DCP")
                            || x.InvoiceType.Equals("NC")).ToList();
                // When the provider returns type ids, they replace the default list entirely.
                if (documentTypeIds.Count > 0)
                {
                    _documentsList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => documentTypeIds.Contains(x.Id)).ToList();
                }
                // Series must be active and match the current offline mode. When offline, a series
                // must also be listed in the terminal's offline series, and two billing sources
                // are excluded.
                _seriesList = GlobalVars.GlobalListXConfigDocumentsSeries.Where(s =>  !s.Inactive && s.Offline == GlobalVars.IsOffline
                            && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true)
                            && s.SourceBilling != (int)SourceBilling.BillingPOS
                            && s.SourceBilling != (int)SourceBilling.InventoryMoviments).ToList();
                //Document Type
                cbDocumentType.Clear();
                Gtk.CellRendererText docType = new Gtk.CellRendererText();
                cbDocumentType.PackStart(docType, false);
                cbDocumentType.AddAttribute(docType, "text", 0);
                Gtk.ListStore docTypeModel = new Gtk.ListStore(typeof(string));
                cbDocumentType.Model = docTypeModel;
                foreach (XConfigDocumentsTypesBE docT in _documentsList)
                {
                    docTypeModel.AppendValues(docT.Description);
                }
                // The first document type is selected whenever the list has any entries.
                if (_documentsList != null && _documentsList.Count > 0)
                {
                    cbDocumentType.Active = 0;
                }
                //Serie
                cbDocumentSerie.Clear();
                Gtk.CellRendererText docSerie = new Gtk.CellRendererText();
                cbDocumentSerie.PackStart(docSerie, false);
                cbDocumentSerie.AddAttribute(docSerie, "text", 0);
                Gtk.ListStore docSerieModel = new Gtk.ListStore(typeof(string));
                cbDocumentSerie.Model = docSerieModel;
                foreach (XConfigDocumentsSeriesBE serie in _seriesList)
                {
                    docSerieModel.AppendValues(serie.Description);
                }
                if (_seriesList != null)
                {
                    // If the terminal's default series is not in the list, FirstOrDefault gives
                    // null, IndexOf returns -1, and the combo is left with no selection.
                    cbDocumentSerie.Active = _seriesList.IndexOf(_seriesList.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId));
                }

                if (_entity != null && _entity.KeyId != "0")
                {
                    // Format "0.##" drops trailing zeros: 40 shows as "40" and 12.5 as "12.5".
                    lbAvaiblePoints.Text = this.totalAvailablePoints.ToString("0.##");
                    lbRemainingPoints.Text = Localization.Language.Translate(37078) + " " + this.totalAvailablePoints.ToString("0.##");
                    // The manager works on a clone of the current database object rather than on
                    // the instance shared by the program.
                    pointsDiscountManager = new PointsDiscountManager(Db.CurrentDatabase.Clone());
                    pointsDiscountManager.Init();
                    if (GlobalVars.GlobalListXConfigDocumentsTypes.Count > 0)
                    {
                        // The points document is given the first type whose invoice type is DCP,
                        // if one exists.
                        XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.InvoiceType.Equals("DCP"));
                        if (type != null)
                        {
                            pointsDiscountManager.SetType(type.Id);
                        }
                    }
                    SaleZoneAreaObjectBE table = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                    // Single throws unless exactly one employee matches. The catch below then logs
                    // the error and the rest of the points setup is skipped.
                    UserBE employee = GlobalVars.GlobalListEmployee.Single(l => l.Id == GlobalVars.GlobalEmployeeNumber);

                    // Series for the points document, taken from the first positive value in this
                    // order: selected series, table default, employee default, terminal default.
                    // If none is positive, it stays 1.
                    int serieId = 1;
                    if (GlobalVars.GlobalSelectedSerieId > 0)
                        serieId = GlobalVars.GlobalSelectedSerieId;
                    else
                    if (table != null && table.DefaultSerieId > 0)
                        serieId = table.DefaultSerieId;
                    else if (employee.DefaultSerieId > 0)
                        serieId = employee.DefaultSerieId;
                    else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
                        serieId = IniFile.TerminalConfiguration.DefaultSerieId;
                    pointsDiscountManager.SetAccount(new Account() { KeyId = _entity.KeyId });
                    pointsDiscountManager.SetCustomer(_entity);
                    pointsDiscountManager.SetSeries(serieId);
                    pointsDiscountManager.SetDiscountType(PointsDiscountType.ByValue);
                    // First pass uses the whole balance, so the voucher total computed here is
                    // what all the points are worth. That value goes into lbAvailableValue.
                    pointsDiscountManager.SetPointsMovement(totalAvailablePoints);
                    pointsDiscountManager.Calculate();
                    // Points needed to cover _total, computed before the second pass changes the
                    // movement.
                    necessaryPoints = pointsDiscountManager.GetPointsByValue(_total);
                    // A SymbolPosition of 0 puts the currency symbol before the amount; any other
                    // value puts it after.
                    if (GlobalVars.GlobalActualCurrency.SymbolPosition == 0)
                        lbAvailableValue.Text = GlobalVars.GlobalActualCurrency.Symbol + pointsDiscountManager.CurrentDocument.Voucher.TotalValue.ToString("N2");
                    else
                        lbAvailableValue.Text = pointsDiscountManager.CurrentDocument.Voucher.TotalValue.ToString("N2") + GlobalVars.GlobalActualCurrency.Symbol;
                    // Second pass uses only the points needed for the total. These points and
                    // their value become the defaults shown in the entry fields.
                    pointsDiscountManager.SetPointsMovement(necessaryPoints);
                    pointsDiscountManager.Calculate();
                    txtNumberOfPoints.Text = necessaryPoints.ToString();
                    txtValueOfPoints.Text = pointsDiscountManager.CurrentDocument.Voucher.TotalValue.ToString("N2");
                    pointsDiscountManager.SetVoucherUsageDate(DateTime.Now);
                    // A customer with a zero balance keeps the points section disabled.
                    if (totalAvailablePoints == 0)
                    {
                        topVbox.Sensitive = false;
                    }
                }
                else
                {
                    topVbox.Sensitive = false;
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Recalculates the points voucher from the typed points on focus-out or Enter. Without a
        /// real customer and an initialised manager it does nothing.
        /// </summary>
        private void HandlerSetPoints(object sender, EventArgs args)
        {
            try
            {
                if (_entity != null && _entity.KeyId != "0" && pointsDiscountManager != null)
                {
                    bool execute = false;
                    if (args.GetType() == typeof(FocusOutEventArgs))
                    {
                        execute = true;
                    }
                    if (args.GetType() == typeof(KeyReleaseEventArgs))
                    {
                        if (((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.Return || ((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.KP_Enter)
                            execute = true;
                    }
                    if (execute)
                    {
                        int points = 0;
                        // Text that does not parse as an integer, such as an empty field or
                        // "10.5", counts as 0 points.
                        int.TryParse(txtNumberOfPoints.Text, out points);
                        // When the points equal the current movement, no recalculation is done and
                        // the fields are simply refreshed below.
                        if (points != pointsDiscountManager.CurrentDocument.PointsMovement)
                        {
                            if (points <= totalAvailablePoints)
                            {
                                pointsDiscountManager.SetPointsMovement(points);
                                pointsDiscountManager.Calculate();
                                // A positive rest means some of the entered points add no value.
                                // Example: for 120 points with a rest of 20, the user is offered
                                // 100 points for the same voucher total.
                                decimal restValue = pointsDiscountManager.GetPointsRemainingValue();
                                if (restValue > 0)
                                {
                                    string s = String.Format(Localization.Language.Translate(37094), pointsDiscountManager.CurrentDocument.PointsMovement,
                                        pointsDiscountManager.CurrentDocument.PointsMovement - restValue, pointsDiscountManager.CurrentDocument.Voucher.TotalValue);
                                    if (MessageDG.ShowQuestionYesNo(this, "", s) == MessageDG.MessageResponse.Yes)
                                    {
                                        // Accepting trims the movement to the points that actually
                                        // count.
                                        pointsDiscountManager.SetPointsMovement(pointsDiscountManager.CurrentDocument.PointsMovement - restValue);
                                        pointsDiscountManager.Calculate();
                                    }
                                    else
                                    {
                                        // Declining goes back to the points that cover the total.
                                        pointsDiscountManager.SetPointsMovement(necessaryPoints);
                                        pointsDiscountManager.Calculate();
                                    }
                                }
                            }
                            else
                            {
                                // More points than the balance are not allowed, so the movement
                                // returns to the points that cover the total.
                                pointsDiscountManager.SetPointsMovement(necessaryPoints);
                                pointsDiscountManager.Calculate();
                            }
                        }
                        if (pointsDiscountManager.CurrentDocument != null)
                        {
                            // The fields are rewritten from the manager, so a refused or adjusted
                            // amount replaces whatever the user typed.
                            txtNumberOfPoints.Text = pointsDiscountManager.CurrentDocument.PointsMovement.ToString();
                        }
                        else
                        {
                            txtNumberOfPoints.Text = "0";
                        }
                        if (pointsDiscountManager.CurrentDocument.Voucher != null)
                        {
                            txtValueOfPoints.Text = pointsDiscountManager.CurrentDocument.Voucher.TotalValue.ToString("N2");
                        }
                        else
                        {
                            txtValueOfPoints.Text = "0";
                        }
                        // The usage date is stamped with the current time after every
                        // recalculation.
                        pointsDiscountManager.SetVoucherUsageDate(DateTime.Now);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The two value checks return at once. Deleted and non-new documents are refused as well,
        /// so only a fresh document with a positive balance and a positive voucher total can be
        /// saved.
        /// </summary>
        private bool CanSaveDocument()
        {
            bool result = true;
            if (pointsDiscountManager.CurrentDocument.PointsBalance <= 0)
            {
                return false;
            }
            if (pointsDiscountManager.CurrentDocument.Voucher.TotalValue <= 0)
            {
                return false;
            }
            if (pointsDiscountManager.CurrentDocument.Deleted)
            {
                result = false;
            }
            if (!pointsDiscountManager.CurrentDocument.IsNew)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs only when CanSaveDocument passes. That requires pointsDiscountManager, which is
        /// only created for a real customer.
        /// </summary>
        private void HandlerGenerateVoucher(XDctrButtonWT sender)
        {
            try
            {
                if (CanSaveDocument())
                {
                    pointsDiscountManager.Calculate();
                    // Save runs only when Validate succeeds, because && stops at the first false.
                    if (pointsDiscountManager.Validate() && pointsDiscountManager.Save())
                    {
                        if (pointsDiscountManager.CurrentDocument.Voucher != null)
                        {
                            RalnoRa.Framework.DataOperationsManager.OnUpdate(pointsDiscountManager.CurrentDocument.Entity);
                            // The dialog keeps a clone of the voucher, so later recalculation by
                            // the manager does not change what the caller receives.
                            _voucher = pointsDiscountManager.CurrentDocument.Voucher.Clone();
                            // The generated voucher is shown at once as the selected voucher, and
                            // the ledger is read again so the remaining points reflect the points
                            // just spent.
                            RaiseVoucherProperties();
                            RaiseRemainingValues();
                            // Printing is optional. The points document is printed first, then the
                            // voucher itself when the discount is by value.
                            if (MessageDG.ShowQuestionYesNo(this, Localization.Language.Translate(34073), Localization.Language.Translate(34072)) == MessageDG.MessageResponse.Yes)
                            {
                                XCPrintSystem.PrintDiscountPoints(pointsDiscountManager.CurrentDocument);

                                if (pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.ByValue && pointsDiscountManager.CurrentDocument.Voucher != null)
                                {
                                    XCPrintSystem.PrintVoucher(pointsDiscountManager.CurrentDocument.Voucher, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (LicenseMismatchException)
            {
                string msg = Localization.Language.Translate(34074);
                MessageDG.ShowError(this, msg, Localization.Language.Translate(34075));
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(this, "", e.Message);
            }
        }

        /// <summary>
        /// Lists vouchers filtered by the selected type and series and lets the user pick one.
        /// </summary>
        protected void BtSearch_Clicked(XDctrButtonWT button)
        {
            try
            {
                var vProv = new VoucherProvider();
                DocumentSelectionCriteria criteria = new DocumentSelectionCriteria
                {
                    TypeId = _documentsList.ElementAtOrDefault(cbDocumentType.Active)?.Id ?? 0,
                    SeriesId = _seriesList.ElementAtOrDefault(cbDocumentSerie.Active)?.Id ?? 0
                };
                // Whether vouchers from deleted series are included depends on the
                // AllowVWithDeletedSeries flag.
                var vouchers = vProv.GetAll(false, true, FlagSettingsManager.HasFlag(AdvancedFlags.AllowVWithDeletedSeries), criteria);
                var search = new QuickListSearchUI<Voucher>(this, vouchers, QuickSearchTypes.Voucher, 800, 600);
                Voucher selVoucher = search.GetSelectedItem();
                // Closing the list without a choice leaves the current voucher and fields as they
                // were.
                if (selVoucher == null)
                    return;
                _voucher = selVoucher;
                RaiseVoucherProperties();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Recalculates the available points and updates the label
        /// </summary>
        private void RaiseRemainingValues()
        {
            // For a customer without a real key the previous balance is kept and only redisplayed.
            if (_entity != null && _entity.KeyId != "0")
            {
                this.totalAvailablePoints = new EntityPointsLedgerProvider().GetEntityPoints(_entity, Function.GetSessionDateTime());
            }
            lbRemainingPoints.Text = Localization.Language.Translate(37078) + " " + this.totalAvailablePoints.ToString("0.##");
            // This is where the remaining-points label first becomes visible.
            lbRemainingPoints.Visible = true;
        }

        /// <summary>
        /// Copies _voucher into the fields, or clears them when it is null. It also sets whether
        /// the points section can be used: it is off while a voucher is loaded, and on only when
        /// the manager's document has a positive points balance.
        /// </summary>
        private void RaiseVoucherProperties()
        {
            if (_voucher != null)
            {
                txtBarcode.Text = _voucher.Barcode;

                // Setting Active fires Changed, which reaches TxtChanged. Without this flag, that
                // handler would look the voucher up again from half-updated combos and could
                // replace _voucher during the update.
                _suppressLookup = true;
                try
                {
                    // A type or series not in the lists gives index -1, which leaves that combo
                    // with no selection.
                    cbDocumentType.Active = _documentsList.IndexOf(_documentsList.FirstOrDefault(x => x.KeyId == _voucher.TypeEntity.KeyId));

                    if (_seriesList != null)
                    {
                        cbDocumentSerie.Active = _seriesList.IndexOf(_seriesList.FirstOrDefault(x => x.Id == _voucher.DocSerieId));
                    }
                }
                finally
                {
                    // Cleared in finally, so an exception cannot leave later lookups blocked for
                    // good.
                    _suppressLookup = false;
                }
                txtNumber.Text = _voucher.DocNumber.ToString();
                if (GlobalVars.GlobalActualCurrency.SymbolPosition == 0)
                {
                    // "{0:0.00######}" keeps at least two and at most eight decimals: 5 gives
                    // "5.00" and 5.125 gives "5.125".
                    txtValue.Text = GlobalVars.GlobalActualCurrency.Symbol + string.Format("{0:0.00######}", _voucher.TotalValue);
                    txtAvaiableValue.Text = GlobalVars.GlobalActualCurrency.Symbol + string.Format("{0:0.00######}", _voucher.RemainingValue);
                }
                else
                {
                    txtValue.Text = string.Format("{0:0.00######}", _voucher.TotalValue) + GlobalVars.GlobalActualCurrency.Symbol;
                    txtAvaiableValue.Text = string.Format("{0:0.00######}", _voucher.RemainingValue) + GlobalVars.GlobalActualCurrency.Symbol;
                }
                txtExpirationDate.Text = _voucher.ExpirationDate.ToString("yyyy-MM-dd");
                txtUsageDate.Text = _voucher.UsageDate.ToString("yyyy-MM-dd");
                // The spend amount defaults to the smaller of the total and the remaining value.
                // For a total of 30 and a remaining value of 20 it shows "20.00".
                txtSpendValue.Text = _total < _voucher.RemainingValue ? string.Format("{0:0.00######}", _total) : string.Format("{0:0.00######}", _voucher.RemainingValue);
                // Once a voucher is loaded, points generation is disabled.
                topVbox.Sensitive = false;
            }
            else
            {
                txtBarcode.Text = string.Empty;
                // This assignment is not under _suppressLookup, so its Changed event reaches
                // TxtChanged.
                cbDocumentType.Active = 0;
                if (_seriesList != null)
                {
                    cbDocumentSerie.Active = _seriesList.IndexOf(_seriesList.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId));
                }
                txtNumber.Text = string.Empty;
                txtSpendValue.Text = string.Empty;
                txtAvaiableValue.Text = string.Empty;
                txtValue.Text = string.Empty;
                txtExpirationDate.Text = string.Empty;
                txtAvaiableValue.Text = string.Empty;
                // The points section is re-enabled only when there is still a positive points
                // balance on the manager's document.
                if (pointsDiscountManager != null && pointsDiscountManager.CurrentDocument != null && pointsDiscountManager.CurrentDocument.PointsBalance > 0)
                {
                    topVbox.Sensitive = true;
                }
                else
                {
                    topVbox.Sensitive = false;
                }                
            }           
        }

        /// <summary>
        /// Looks a voucher up from its barcode on Enter or focus-out.
        /// </summary>
        protected void TxtBarcodeChanged(object sender, EventArgs args)
        {
            bool execute = false;
            if (args.GetType() == typeof(KeyReleaseEventArgs))
            {
                if (((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.Return || ((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.KP_Enter)
                    execute = true;
            }
            if (args.GetType() == typeof(FocusOutEventArgs))
            {
                execute = true;
            }
            // After OK has set a spend amount on the voucher, no further lookup may replace it.
            if (_voucher != null && _voucher.TotalToSpend > 0)
            {
                execute = false;
            }
            if (execute && !string.IsNullOrWhiteSpace(txtBarcode.Text))
            {
                string barcode = txtBarcode.Text.Trim();
                // Short input is left-padded with zeros to 13 characters, so "12345" becomes
                // "0000000012345". The length check then rejects anything longer than 13.
                barcode = barcode.PadLeft(13, '0');
                DocumentIdentifier doc;
                if (barcode.Length == 13 && BarcodeGenerator.ParseDocumentBarcode(barcode, out doc))
                {
                    // GetVoucher returns null when nothing matches, which clears the fields below.
                    _voucher = GetVoucher(doc.Type, doc.Series, doc.Number);
                }

                // When parsing fails, _voucher is unchanged and the fields are redrawn from it.
                RaiseVoucherProperties();
            }
        }

        /// <summary>
        /// Looks a voucher up from the type, series and number fields. It is called from the number
        /// entry, from both combos, and from the on-screen keyboard with a null sender.
        /// </summary>
        protected void TxtChanged(object sender, EventArgs args)
        {
            bool execute = false;
            if (args.GetType() == typeof(KeyReleaseEventArgs))
            {
                if (((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.Return || ((KeyReleaseEventArgs)args).Event.Key == Gdk.Key.KP_Enter)
                    execute = true;
            }
            if (args.GetType() == typeof(FocusOutEventArgs))
            {
                execute = true;
            }
            else if (sender.GetType() == typeof(ComboBox))
            {
                execute = true;
            }
            // Blocked for the same reason as in TxtBarcodeChanged, and also while
            // RaiseVoucherProperties is moving the combos.
            if (_voucher != null && _voucher.TotalToSpend > 0)
            {
                execute = false;
            }
            if (_suppressLookup)
            {
                execute = false;
            }
            if (execute)
            {
                // Both combos need a selection and the number field needs text, otherwise indexing
                // the lists would fail.
                if (cbDocumentType.Active >= 0 && cbDocumentSerie.Active >= 0 && !string.IsNullOrEmpty(txtNumber.Text))
                {
                    XConfigDocumentsTypesBE type = _documentsList[cbDocumentType.Active];
                    if (type != null)
                    {
                        int docTypeId = type.Id;
                        int docSerie = _seriesList[cbDocumentSerie.Active].Id;
                        // If no voucher has this type, series and number, _voucher becomes null
                        // and the fields are cleared.
                        int docNumber = txtNumber.GetInteger();
                        _voucher = GetVoucher(docTypeId, docSerie, docNumber);
                        RaiseVoucherProperties();
                    }
                    
                }
            }            
        }

        /// <summary>
        /// Only fills the barcode field. The lookup itself still waits for focus-out or Enter on
        /// that field.
        /// </summary>
        protected void HandleSerialBarcodeRetrieved(string code)
        {
            txtBarcode.Text = code;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure shows its own message: voucher
        /// present, not deleted, remaining value positive, usage date reached, not expired, spend
        /// amount positive, and spend amount not above the remaining value.
        /// </summary>
        private void BtOk_Clicked(XDctrButtonWT button)
        {
            if (_voucher != null)
            {
                if (!_voucher.Deleted)
                {
                    if (_voucher.RemainingValue > 0)
                    {
                        // Only dates are compared, so the time of day is ignored. A voucher usable
                        // from today passes, and one expiring today is still accepted.
                        if (_voucher.UsageDate.Date <= DateTime.Now.Date)
                        {
                            if (_voucher.ExpirationDate.Date >= DateTime.Now.Date)
                            {
                                if (txtSpendValue.GetDecimal() > 0)
                                {
                                    if (_voucher.RemainingValue >= txtSpendValue.GetDecimal())
                                    {
                                        // Example: remaining 20 and spend 15 give TotalToSpend 15
                                        // and raise SpentValue by 15. The caller receives these
                                        // values through the Voucher property.
                                        _voucher.TotalToSpend = txtSpendValue.GetDecimal();
                                        _voucher.SpentValue += _voucher.TotalToSpend;
                                        this.Respond(ResponseType.Ok);
                                        Destroy();
                                    }
                                    else
                                    {
                                        MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44013));
                                    }
                                }
                                else
                                {
                                    MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44014));                                    
                                }
                            }
                            else
                            {
                                MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44015));
                            }                            
                        }
                        else
                        {
                            MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44016, new string[] { _voucher.UsageDate.ToString("yyyy-MM-dd") }));
                        }
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44017));
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44018));
                }
            }
            else
            {
                MessageDG.ShowExclamation(this, "", Localization.Language.Translate(44019));
            }

        }

        /// <summary>
        /// Closes the dialog with a Cancel response.
        /// </summary>
        private void CancelBt_Clicked(XDctrButtonWT button)
        {
            Destroy();
            this.Respond(ResponseType.Cancel);
        }

        //Abre o teclado
        private void KeyboardBt_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Uses the widget that currently has focus. If that lookup throws, the error is
                // logged and no keyboard opens.
                Widget a = this.Focus;
                // Only a widget whose exact type is EntryXD gets a keyboard. Subclasses do not
                // match this test.
                if (a.GetType().Equals(typeof(EntryXD)))
                {
                    EntryXD entry = (EntryXD)a;
                    var keyboard = new KeyboardWT(this, ref entry, true);
                    // Enter on the keyboard runs the type/series/number lookup through a synthetic
                    // focus-out, whichever entry was being edited.
                    keyboard.OnEnterKeyPress += () => {
                        TxtChanged(null, new FocusOutEventArgs());
                    };
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        /// <summary>
        /// Any provider error is logged and turned into null, which callers handle the same way as
        /// a voucher that does not exist.
        /// </summary>
        private Voucher GetVoucher(int docTypeId, int serie, int number)
        {
            try
            {
                VoucherProvider vProv = new VoucherProvider();
                return vProv.Get(docTypeId, serie, number);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
