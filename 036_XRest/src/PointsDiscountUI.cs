/*
 * A full-screen-capable modal dialog where the user picks a document type, series and number, a
 * salesman, a customer and an item, and records a points movement as one of three discount kinds,
 * then saves, voids or prints it. Every input handler pushes its value into the shared
 * pointsDiscountManager through a setter, sometimes recalculates, and then calls one of the Raise
 * methods, which copy CurrentDocument back into the widgets and enable them only while the
 * document is new. InitializeNewDocument replaces the manager after construction, after a
 * successful save, after a void and on New, so no document state outlives those points. The
 * constructor must filter the type and series lists before MyBuild fills the combos from them, and
 * MyBuild must create every widget before InitializeNewDocument writes into them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Gdk;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using Key = Gdk.Key;

namespace XRest
{
    #region Class
    /// <summary>
    /// Modal dialog for one points-discount document; all document data lives in
    /// pointsDiscountManager, and the widgets only mirror it.
    /// </summary>
    public class PointsDiscountUI : Dialog
    {
        #region Membervars

        /// <summary>
        /// Entry indexes match DCPDocumentsTypeList positions, which CbDocument_Changed and
        /// RaiseDocument rely on.
        /// </summary>
        private ComboBox cbDocument;
        /// <summary>
        /// Entry indexes match _listDocSeries positions, used the same way by CbSerie_Changed and
        /// RaiseDocument.
        /// </summary>
        private ComboBox cbSerie;
        /// <summary>
        /// Its Name "txtNumber" is what BtKeyBoard_Clicked checks to re-run the number commit after
        /// on-screen typing.
        /// </summary>
        private EntryXD txtNumber;
        private EntryXD txtSalesMan;
        private XDctrDateCalendarWT calendarDate;
        private EntryXD txtEntityKeyId;
        private EntryXD txtEntityName;
        private EntryXD txtEntityVat;
        private EntryXD txtEntityPoints;
        private Label lbSalesManName;
        private ComboBox cbDiscountType;
        private EntryXD txtDiscount;
        private Label lbValAmount;
        private EntryXD txtValAmount;
        private Label lbExpirationDate;
        private EntryXD txtExpirationDate;
        private TextView tView;
        /// <summary>
        /// Item detail notebook; RaiseValProperties shows it only for invoice discounts.
        /// </summary>
        private NotebookXD middleBottomBook;
        private EntryXD txtItemKeyId;
        private EntryXD txtItemDescription;
        private EntryXD txtItemQuantity;
        private XDctrButtonWT btSave;
        private XDctrButtonWT btDeleted;
        private XDctrButtonWT btPrint;

        /// <summary>
        /// Document types whose InvoiceType is "DCP", in global list order; the first one is the
        /// default for every new document.
        /// </summary>
        private List<XConfigDocumentsTypesBE> DCPDocumentsTypeList;
        /// <summary>
        /// Series offered in cbSerie, filtered in the constructor; the first one is the default for
        /// every new document.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        /// <summary>
        /// Holds the document being edited; it is replaced as a whole by InitializeNewDocument, so
        /// handlers always read it fresh.
        /// </summary>
        private PointsDiscountManager pointsDiscountManager;
        #endregion

        #region Constructors

        public PointsDiscountUI(Gtk.Window parent) 
        {
            // Undecorated, centred, modal and transient for the parent, so the caller's window
            // stays blocked until this dialog is destroyed.
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;

            // Equals is called on InvoiceType, so a type whose InvoiceType is null would throw
            // here.
            DCPDocumentsTypeList = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType.Equals("DCP")).ToList();
            // Keeps series that are active, whose Offline flag matches the current mode, that are
            // listed in the terminal's offline series when offline, and that are not POS or Web
            // billing series; for example an online terminal skips every offline series whatever
            // the ini list holds.
            _listDocSeries = GlobalVars.GlobalListXConfigDocumentsSeries.Where(s =>
                                                                                !s.Inactive &&
                                                                                s.Offline == GlobalVars.IsOffline &&
                                                                                (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true) &&
                                                                                s.SourceBilling != (int)SourceBilling.BillingPOS &&
                                                                                s.SourceBilling != (int)SourceBilling.BillingWeb).ToList();

            // Builds the widgets first because InitializeNewDocument and its Raise methods write
            // straight into them.
            MyBuild();
            // Creates the first manager; until this line pointsDiscountManager is null, so no
            // handler that reads it may run earlier.
            InitializeNewDocument();
        }
        #endregion


        #region Private methods

        /// <summary>
        /// Builds the whole layout in code: a scaled 1024x768 Fixed background holding a VBox with
        /// header, top fields, a main-data notebook, an item notebook and a bottom button bar.
        /// </summary>
        private void MyBuild()
        {
            //Contenedor Principal
            VBox vboxpri = new VBox();
            // ViewUtils scaling keeps the margins proportional to the screen size, like every size
            // in this method.
            vboxpri.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            vboxpri.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            ////
            //Background
            ////
            Fixed fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            //if full screen
            if (IniFile.ScreenMode.ToUpper() == "FULLSCREEN")
            {
                //Set full screen
                this.Fullscreen();
            }

            Label lbDocument = new Label(Localization.Language.Translate(10412));
            lbDocument.WidthRequest = ViewUtils.scale(80);
            lbDocument.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbDocument, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            // Entries read "KeyId - Description" and keep the list order, so combo index 0 is
            // DCPDocumentsTypeList[0].
            string[] dataTypes = DCPDocumentsTypeList.Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();
            cbDocument = new ComboBox(dataTypes);
            // Active is set before Changed is attached, so this selection does not call
            // CbDocument_Changed while pointsDiscountManager is still null.
            cbDocument.Active = 0;
            cbDocument.Changed += CbDocument_Changed;

            string[] dataSeries = _listDocSeries.Select(s => s.Id.ToString() + " - " + s.Description).ToArray();
            cbSerie = new ComboBox(dataSeries);
            // Same order as for cbDocument: selecting first and subscribing after keeps
            // CbSerie_Changed from running during the build.
            cbSerie.Active = 0;
            cbSerie.Changed += CbSerie_Changed;

            txtNumber = new EntryXD();
            txtNumber.Name = "txtNumber";
            txtNumber.WidthRequest = ViewUtils.scale(80);
            // Integer format without a sign limits the number to non-negative whole values,
            // matching GetInteger in the number handlers.
            txtNumber.Format = EntryXD.FormatType.Integer;
            txtNumber.AcceptsNegativeSignal = false;
            txtNumber.HasFrame = true;
            // Both key release and focus out commit the number; the handlers compare with the
            // current number so the second of the two does nothing.
            txtNumber.KeyReleaseEvent += TxtNumber_KeyReleaseEvent;
            txtNumber.FocusOutEvent += TxtNumber_FocusOutEvent;

            Label lbSalesMan = new Label(Localization.Language.Translate(14080));
            lbSalesMan.WidthRequest = ViewUtils.scale(80);
            lbSalesMan.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbSalesMan, false, SkinUtilsUI.Font.FontSize.Paragraph1);


            txtSalesMan = new EntryXD();
            txtSalesMan.AcceptsNegativeSignal = false;
            txtSalesMan.HasFrame = true;
            txtSalesMan.Format = EntryXD.FormatType.Integer;
            // Salesman ids are committed the same two ways as the document number.
            txtSalesMan.KeyReleaseEvent += TxtSalesMan_KeyReleaseEvent;
            txtSalesMan.FocusOutEvent += TxtSalesMan_FocusOutEvent;

            XDctrButtonWT btSalesManSearch = new XDctrButtonWT(ButtonType.SearchSmall);
            btSalesManSearch.HeightRequest = 32;
            btSalesManSearch.Clicked += BtSalesManSearch_Clicked;

            lbSalesManName = new Label();
            SkinUtilsUI.Font.SetLabelFont(lbSalesManName, false, SkinUtilsUI.Font.FontSize.Paragraph1);


            Label lbDate = new Label(Localization.Language.Translate(10151));
            lbDate.WidthRequest = ViewUtils.scale(50);
            lbDate.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbDate, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            calendarDate = new XDctrDateCalendarWT();
            // The date starts at now; later changes go straight to CurrentDocument.CreateDate
            // through CalendarDate_ValueChanged.
            calendarDate.Value = DateTime.Now;
            calendarDate.ValueChanged += CalendarDate_ValueChanged;

            Label lbEntityKeyId = new Label(Localization.Language.Translate(4235));
            lbEntityKeyId.WidthRequest = ViewUtils.scale(50);
            lbEntityKeyId.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbEntityKeyId, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            txtEntityKeyId = new EntryXD();
            txtEntityKeyId.HasFrame = true;
            txtEntityKeyId.KeyReleaseEvent += TxtEntityKeyId_KeyReleaseEvent;
            // The customer key is free text; the handlers wrap it in a new Account rather than
            // looking it up here.
            txtEntityKeyId.FocusOutEvent += TxtEntityKeyId_FocusOutEvent;


            XDctrButtonWT btEntitySearch = new XDctrButtonWT(ButtonType.SearchSmall);
            btEntitySearch.HeightRequest = 32;
            btEntitySearch.Clicked += BtEntitySearch_Clicked;


            Label lbEntityName = new Label(Localization.Language.Translate(103));
            lbEntityName.WidthRequest = ViewUtils.scale(110);
            lbEntityName.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbEntityName, false, SkinUtilsUI.Font.FontSize.Paragraph1);


            txtEntityName = new EntryXD();
            // Name, VAT and points are filled only by RaiseEntityProperties, so the user cannot
            // edit them.
            txtEntityName.IsEditable = false;
            txtEntityName.HasFrame = true;


            Label lbEntityVat = new Label(Localization.Language.Translate(20002));
            lbEntityVat.WidthRequest = ViewUtils.scale(110);
            lbEntityVat.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbEntityVat, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            txtEntityVat = new EntryXD();
            txtEntityVat.IsEditable = false;
            txtEntityVat.HasFrame = true;


            Label lbEntityBalance = new Label(Localization.Language.Translate(37078));
            lbEntityBalance.WidthRequest = ViewUtils.scale(110);
            lbEntityBalance.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbEntityBalance, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            txtEntityPoints = new EntryXD();
            txtEntityPoints.Xalign = 1;
            txtEntityPoints.IsEditable = false;
            txtEntityPoints.HasFrame = true;

            // Homogeneous HBox, so the left column (document, salesman) and right column (date,
            // customer) get equal widths.
            HBox hboxtop = new HBox(true, 0);
            VBox vboxTL = new VBox();
            VBox vboxTR = new VBox();

            HBox line1 = new HBox();
            line1.PackStart(lbDocument, false, false, 5);
            line1.PackStart(cbDocument, false, false, 5);
            line1.PackStart(cbSerie, false, false, 5);
            line1.PackStart(txtNumber, false, false, 5);
            vboxTL.PackStart(line1, false, false, 5);

            line1 = new HBox();
            line1.PackStart(lbSalesMan, false, false, 5);
            line1.PackStart(btSalesManSearch, false, false, 5);
            line1.PackStart(txtSalesMan, false, false, 5);
            line1.PackStart(lbSalesManName, false, false, 5);
            vboxTL.PackStart(line1, false, false, 5);

            // Expand false with fill true lets each column take its allotted half without growing
            // beyond it.
            hboxtop.PackStart(vboxTL, false, true, 5);
            line1 = new HBox();
            line1.PackStart(lbDate, false, false, 5);
            line1.PackStart(calendarDate, false, false, 5);
            line1.PackStart(lbEntityKeyId, false, false, 5);
            line1.PackStart(btEntitySearch, false, false, 5);
            line1.PackStart(txtEntityKeyId, false, false, 5);
            vboxTR.PackStart(line1, false, false, 5);

            line1 = new HBox();
            line1.PackStart(lbEntityName, false, false, 5);
            // Only the customer name entry expands, taking the rest of its row.
            line1.PackStart(txtEntityName, true, true, 5);
            vboxTR.PackStart(line1, false, true, 5);

            line1 = new HBox();
            line1.PackStart(lbEntityVat, false, false, 5);
            line1.PackStart(txtEntityVat, false, false, 5);
            vboxTR.PackStart(line1, false, false, 5);

            line1 = new HBox();
            line1.PackStart(lbEntityBalance, false, false, 5);
            line1.PackStart(txtEntityPoints, false, false, 5);
            vboxTR.PackStart(line1, false, false, 5);
            hboxtop.PackStart(vboxTR, false, true, 5);

            //Encabezado del titulo
            Label lbHeader = new Label(Localization.Language.Translate(37229));
            SkinUtilsUI.Font.SetLabelFont(lbHeader, true, SkinUtilsUI.Font.FontSize.H1);

            vboxpri.PackStart(lbHeader, false, true, 5);
            vboxpri.PackStart(hboxtop, false, true, 5);



            /// MIDDLE 
            NotebookXD middleMiddleBook = new NotebookXD();
            VBox vboxMainData = new VBox();
            vboxMainData.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            middleMiddleBook.AddNewTab(Localization.Language.Translate(13539), null, vboxMainData);
            vboxpri.PackStart(middleMiddleBook, false, true, 5);

            //wdtLine
            Label lbDiscountType = new Label(Localization.Language.Translate(37075));
            lbDiscountType.Xalign = 0;
            lbDiscountType.WidthRequest = ViewUtils.scale(100);
            // Order here fixes the index mapping used by CbDiscountType_Changed and
            // RaiseValProperties: 0 invoice, 1 voucher, 2 tax.
            string[] prefix = { Localization.Language.Translate(37079), Localization.Language.Translate(37080), Localization.Language.Translate(37107) };
            cbDiscountType = new ComboBox(prefix);
            cbDiscountType.Active = 0;
            cbDiscountType.Changed += CbDiscountType_Changed;

            Label lbDiscount = new Label(Localization.Language.Translate(37076));
            lbDiscount.Xalign = 0;
            lbDiscount.WidthRequest = ViewUtils.scale(100);

            txtDiscount = new EntryXD();
            txtDiscount.HasFrame = true;
            txtDiscount.Format = EntryXD.FormatType.Decimal;
            // This entry, unlike the others, allows a minus sign, so a negative points movement
            // can reach SetPointsMovement.
            txtDiscount.AcceptsNegativeSignal = true;
            txtDiscount.KeyReleaseEvent += TxtDiscount_KeyReleaseEvent;
            txtDiscount.FocusOutEvent += TxtDiscount_FocusOutEvent;

            lbValAmount = new Label(Localization.Language.Translate(10153));
            lbValAmount.Xalign = 0;
            lbValAmount.WidthRequest = ViewUtils.scale(100);

            txtValAmount = new EntryXD();
            txtValAmount.HasFrame = true;
            txtValAmount.Format = EntryXD.FormatType.Decimal;
            txtValAmount.AcceptsNegativeSignal = false;
            // The value is computed by the manager and shown by RaiseValProperties, never typed.
            txtValAmount.IsEditable = false;

            lbExpirationDate = new Label(Localization.Language.Translate(20477));
            lbExpirationDate.Xalign = 0;
            txtExpirationDate = new EntryXD();
            txtExpirationDate.HasFrame = true;
            // Filled only for voucher discounts with the voucher's expiration date.
            txtExpirationDate.IsEditable = false;

            Label lbObservation = new Label(Localization.Language.Translate(827));
            lbObservation.Xalign = 0;
            lbObservation.WidthRequest = ViewUtils.scale(100);

            tView = new TextView();
            tView.HeightRequest = ViewUtils.scale(50);
            tView.BorderWidth = 2;

            //Linea 1
            HBox hbox = new HBox();
            hbox.PackStart(lbDiscountType, false, false, 5);
            hbox.PackStart(cbDiscountType, false, false, 5);
            vboxMainData.PackStart(hbox, false, false, 5);
            //Linea 2
            hbox = new HBox();
            hbox.PackStart(lbDiscount, false, false, 5);
            hbox.PackStart(txtDiscount, false, false, 5);
            vboxMainData.PackStart(hbox, false, false, 5);
            //Linea 3
            hbox = new HBox();
            hbox.PackStart(lbValAmount, false, false, 5);
            hbox.PackStart(txtValAmount, false, false, 5);
            hbox.PackStart(lbExpirationDate, false, false, 5);
            hbox.PackStart(txtExpirationDate, false, false, 5);
            vboxMainData.PackStart(hbox, false, false, 5);

            //Linea 4
            hbox = new HBox();
            hbox.PackStart(lbObservation, false, false, 5);
            hbox.PackStart(tView, true, true, 5);
            vboxMainData.PackStart(hbox, true, true, 5);

            /// Bottom 
            middleBottomBook = new NotebookXD();
            VBox vboxBottom = new VBox();
            vboxBottom.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            middleBottomBook.AddNewTab(Localization.Language.Translate(30129), null, vboxBottom);
            vboxpri.PackStart(middleBottomBook, false, true, 5);

            //Detail
            Label lbDetail = new Label(Localization.Language.Translate(14181));
            lbDetail.Xalign = 0;
            lbDetail.WidthRequest = ViewUtils.scale(100);

            XDctrButtonWT btItemSearch = new XDctrButtonWT(ButtonType.SearchSmall);
            btItemSearch.HeightRequest = 32;
            btItemSearch.Clicked += BtItemSearch_Clicked;

            txtItemKeyId = new EntryXD();
            txtItemKeyId.HasFrame = true;
            txtItemKeyId.KeyReleaseEvent += TxtItemKeyId_KeyReleaseEvent;
            txtItemKeyId.FocusOutEvent += TxtItemKeyId_FocusOutEvent;

            Label lbItemDescription = new Label(Localization.Language.Translate(70));
            lbItemDescription.Xalign = 0;
            lbItemDescription.WidthRequest = ViewUtils.scale(100);

            txtItemDescription = new EntryXD();
            txtItemDescription.HasFrame = true;
            txtItemDescription.IsEditable = false;

            Label lbItemQuantity = new Label(Localization.Language.Translate(10302));
            lbItemQuantity.Xalign = 0;
            lbItemQuantity.WidthRequest = ViewUtils.scale(100);

            txtItemQuantity = new EntryXD();
            txtItemQuantity.HasFrame = true;
            txtItemQuantity.Format = EntryXD.FormatType.Decimal;
            // Quantity is decimal and, unlike the discount entry, does not set
            // AcceptsNegativeSignal here.
            txtItemQuantity.KeyReleaseEvent += TxtItemQuantity_KeyReleaseEvent;
            txtItemQuantity.FocusOutEvent += TxtItemQuantity_FocusOutEvent;

            //Linea 1
            hbox = new HBox();
            hbox.PackStart(lbDetail, false, false, 5);
            hbox.PackStart(txtItemKeyId, false, false, 5);
            hbox.PackStart(btItemSearch, false, false, 5);
            hbox.PackStart(lbItemDescription, false, false, 5);
            hbox.PackStart(txtItemDescription, true, true, 5);
            vboxBottom.PackStart(hbox, false, true, 5);
            //Linea 2 
            hbox = new HBox();
            hbox.PackStart(lbItemQuantity, false, false, 5);
            hbox.PackStart(txtItemQuantity, false, false, 5);
            vboxBottom.PackStart(hbox, false, true, 5);

            //Barra de botones
            HBox hboxButtons = new HBox();

            XDctrButtonWT btkeyBoard = new XDctrButtonWT(ButtonType.Keyboard);
            btkeyBoard.Clicked += BtKeyBoard_Clicked;

            XDctrButtonWT btNew = new XDctrButtonWT(ButtonType.Create);
            btNew.Clicked += BtNew_Clicked;

            btPrint = new XDctrButtonWT(ButtonType.Print);
            btPrint.Clicked += BtPrint_Clicked;

            btSave = new XDctrButtonWT(ButtonType.Save);
            btSave.Clicked += BtSave_Clicked;

            btDeleted = new XDctrButtonWT(ButtonType.Delete);
            btDeleted.Clicked += BtDeleted_Clicked;

            // Local only; exit stays enabled whatever the document state, while save, delete and
            // print are fields so RaiseButtons can toggle them.
            XDctrButtonWT btExit = new XDctrButtonWT(ButtonType.Cancel);
            btExit.Clicked += BtExit_Clicked;


            hboxButtons.PackStart(btkeyBoard, false, false, 5);
            hboxButtons.PackStart(btNew, false, false, 5);
            hboxButtons.PackStart(btPrint, false, false, 5);

            // PackEnd fills from the right edge, so Save ends up rightmost, then Exit, then Delete
            // to its left.
            hboxButtons.PackEnd(btSave, false, false, 5);
            hboxButtons.PackEnd(btExit, false, false, 5);
            hboxButtons.PackEnd(btDeleted, false, false, 5);

            // Packed at the end of the main VBox so the button bar sits at the bottom.
            vboxpri.PackEnd(hboxButtons, false, true, 5);

            fix.Put(vboxpri, 0, 0);
            // Adds the background to the dialog's content area.
            VBox.Add(fix);
            // ShowAll runs before InitializeNewDocument, so the visibility set later by
            // RaiseValProperties is not undone by it.
            ShowAll();
        }

        /// <summary>
        /// Saves only a new, non-deleted document: stores the observation, recalculates, validates
        /// and saves, then offers printing and starts a fresh document.
        /// </summary>
        protected void BtSave_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Empty observation text is not sent, so the manager keeps whatever observation it
                // already had.
                if (tView != null && !string.IsNullOrEmpty(tView.Buffer.Text))
                    pointsDiscountManager.SetObservation(tView.Buffer.Text);

                // CanSaveDocument shows its own message for a voided document and silently refuses
                // one that is already saved.
                if (CanSaveDocument())
                {
                    // Recalculating right before Validate means the totals checked and saved match
                    // the latest inputs even if no field lost focus.
                    pointsDiscountManager.Calculate();

                    // Short-circuit: Save runs only when Validate returns true, and nothing below
                    // runs if either fails.
                    if (pointsDiscountManager.Validate() && pointsDiscountManager.Save())
                    {
                        // Printing is offered while the saved document is still current;
                        // InitializeNewDocument below would replace it.
                        if (MessageDG.ShowQuestionYesNo(this, Localization.Language.Translate(34073), Localization.Language.Translate(34072)) == MessageDG.MessageResponse.Yes)
                        {
                            PrintDocument();
                        }

                        // Replaces the manager with a blank new document, so the dialog is ready
                        // for the next entry.
                        InitializeNewDocument();

                        //Update EntityList
                        DataOperationsManager.OnUpdate(pointsDiscountManager.CurrentDocument.Entity);
                    }
                }
            }
            catch (LicenseMismatchException)
            {
                // A license mismatch gets its own translated message; any other exception shows
                // its raw message with an empty title.
                string str = Localization.Language.Translate(34074);
                MessageDG.ShowError(this, str, Localization.Language.Translate(34075));
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(this, "", ex.Message);
            }
        }
        /// <summary>
        /// After confirmation, voids the current document if it exists and is not already deleted,
        /// then starts a new one; errors are only logged.
        /// </summary>
        protected void BtDeleted_Clicked(XDctrButtonWT button)
        {
            try
            {
                if (MessageDG.ShowQuestionYesNo(this, "", Localization.Language.Translate(2085)) == MessageDG.MessageResponse.Yes)
                {
                    if (pointsDiscountManager.CurrentDocument != null)
                    {
                        // An already deleted document is left alone and the dialog stays on it.
                        if (!pointsDiscountManager.CurrentDocument.Deleted)
                        {
                            pointsDiscountManager.Void();

                            InitializeNewDocument();
                        }
                    }
                }                    
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }       
        /// <summary>
        /// Prints whatever document is current; RaiseButtons enables this only for saved documents.
        /// </summary>
        protected void BtPrint_Clicked(XDctrButtonWT button)
        {
            PrintDocument();
        }
        protected void BtNew_Clicked(XDctrButtonWT button)
        {
            InitializeNewDocument();
        }
        /// <summary>
        /// Writes the calendar value directly onto the document; no recalculation or refresh
        /// follows.
        /// </summary>
        protected void CalendarDate_ValueChanged(XDctrDateCalendarWT sender, DateTime date)
        {
            pointsDiscountManager.CurrentDocument.CreateDate = calendarDate.Value;
        }
        /// <summary>
        /// Commits the typed number when it differs from the current one, then refreshes every
        /// section and the buttons, since each Raise method reads CurrentDocument and its IsNew
        /// flag.
        /// </summary>
        protected void TxtNumber_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            // The comparison keeps focus out after an Enter commit from calling SetNumber a second
            // time with the same value.
            if (pointsDiscountManager.CurrentDocument.Number != (o as EntryXD).GetInteger())
            {
                try
                {
                    pointsDiscountManager.SetNumber((o as EntryXD).GetInteger());

                    RaiseEntityProperties();
                    RaiseSalesManProperties();
                    RaiseValProperties();
                    RaiseItemProperties();
                    RaiseButtons();
                }
                catch (Exception ex)
                {
                    // Failures from SetNumber are only logged; the widgets keep whatever they
                    // showed before.
                    Log.Write(ex);
                }
            }
        }
        /// <summary>
        /// Same commit as focus out, but only on Return or keypad Enter.
        /// </summary>
        protected void TxtNumber_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                if (pointsDiscountManager.CurrentDocument.Number != (o as EntryXD).GetInteger())
                {
                    try
                    {
                        pointsDiscountManager.SetNumber((o as EntryXD).GetInteger());

                        RaiseEntityProperties();
                        RaiseSalesManProperties();
                        RaiseValProperties();
                        RaiseItemProperties();
                        RaiseButtons();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the quantity when it differs; no Raise method runs, so the entry keeps the text
        /// as typed.
        /// </summary>
        protected void TxtItemQuantity_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (pointsDiscountManager.CurrentDocument.ItemQuantity != (o as EntryXD).GetDecimal())
            {
                pointsDiscountManager.SetItemQuantity((o as EntryXD).GetDecimal());                
            }
        }
        /// <summary>
        /// Enter variant of the quantity commit, with the same equality guard.
        /// </summary>
        protected void TxtItemQuantity_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                if (pointsDiscountManager.CurrentDocument.ItemQuantity != (o as EntryXD).GetDecimal())
                {
                    pointsDiscountManager.SetItemQuantity((o as EntryXD).GetDecimal());                    
                }
            }
        }
        /// <summary>
        /// Sends the typed item key to the manager and redisplays the item, so an unknown key shows
        /// whatever the manager resolved, including an empty item.
        /// </summary>
        protected void TxtItemKeyId_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (pointsDiscountManager.CurrentDocument.ItemKeyId != (o as EntryXD).Text)
            {
                pointsDiscountManager.SetItemKeyId((o as EntryXD).Text);
                RaiseItemProperties();
            }
        }
        /// <summary>
        /// Enter variant of the item key commit.
        /// </summary>
        protected void TxtItemKeyId_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                if (pointsDiscountManager.CurrentDocument.ItemKeyId != (o as EntryXD).Text)
                {
                    pointsDiscountManager.SetItemKeyId((o as EntryXD).Text);
                    RaiseItemProperties();
                }
            }
        }
        /// <summary>
        /// On Enter, sets the points movement and recalculates so the amount, voucher and
        /// expiration shown by RaiseValProperties follow the new points.
        /// </summary>
        protected void TxtDiscount_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                // GetDecimal reads the entry; RaiseValProperties then rewrites it in the
                // 0.00###### format, so 5 shows as 5.00.
                decimal points = (o as EntryXD).GetDecimal();
                pointsDiscountManager.SetPointsMovement(points);
                pointsDiscountManager.Calculate();

                RaiseValProperties();
            }
        }
        /// <summary>
        /// Unlike the other entries there is no equality check, so every focus out sets the points
        /// and recalculates again.
        /// </summary>
        protected void TxtDiscount_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            decimal points = (o as EntryXD).GetDecimal();
            pointsDiscountManager.SetPointsMovement(points);
            pointsDiscountManager.Calculate();

            RaiseValProperties();
        }
        /// <summary>
        /// On Enter, replaces the customer with a new Account holding only the typed key, then
        /// redisplays the customer fields.
        /// </summary>
        protected void TxtEntityKeyId_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                // The null checks make any key count as a change when there is no customer or it
                // has no key, so the typed key is always applied then.
                if (pointsDiscountManager.CurrentDocument.Entity == null || (pointsDiscountManager.CurrentDocument.Entity.KeyId == null) || !pointsDiscountManager.CurrentDocument.Entity.KeyId.Equals((o as EntryXD).Text))
                {
                    pointsDiscountManager.SetAccount(new Account() { KeyId = (o as EntryXD).Text });

                    RaiseEntityProperties();
                }
            }
        }
        /// <summary>
        /// Focus-out variant of the customer key commit, with the same null-guarded comparison.
        /// </summary>
        protected void TxtEntityKeyId_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (pointsDiscountManager.CurrentDocument.Entity == null || (pointsDiscountManager.CurrentDocument.Entity.KeyId == null) || !pointsDiscountManager.CurrentDocument.Entity.KeyId.Equals((o as EntryXD).Text))
            {
                pointsDiscountManager.SetAccount(new Account() { KeyId = (o as EntryXD).Text });

                RaiseEntityProperties();
            }
        }
        /// <summary>
        /// On Enter, sets the salesman by numeric id when it differs and redisplays id and name.
        /// </summary>
        protected void TxtSalesMan_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key.Equals(Key.Return) || args.Event.Key.Equals(Key.KP_Enter))
            {
                if (pointsDiscountManager.CurrentDocument.SalesManId != (o as EntryXD).GetInteger())
                {
                    pointsDiscountManager.SetSalesmanId((o as EntryXD).GetInteger());

                    RaiseSalesManProperties();
                }
            }
        }
        /// <summary>
        /// Focus-out variant of the salesman id commit.
        /// </summary>
        protected void TxtSalesMan_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (pointsDiscountManager.CurrentDocument.SalesManId != (o as EntryXD).GetInteger())
            {
                pointsDiscountManager.SetSalesmanId((o as EntryXD).GetInteger());

                RaiseSalesManProperties();
            }
        }
        /// <summary>
        /// Opens the on-screen keyboard for the focused widget when it is exactly an EntryXD;
        /// subclasses of EntryXD do not match GetType().Equals.
        /// </summary>
        protected void BtKeyBoard_Clicked(XDctrButtonWT button)
        {
            Gtk.Widget widgetEntry = null;
            try
            {
                // With nothing focused this is null, and the resulting exception is caught and
                // logged below.
                widgetEntry = this.Focus;

                if (widgetEntry.GetType().Equals(typeof(EntryXD)))
                {
                    var entry = widgetEntry as EntryXD;
                    // The entry is passed by ref, so the keyboard writes straight into the focused
                    // field.
                    KeyboardWT key = new KeyboardWT(this, ref entry, true);

                    key.OnEnterKeyPress += delegate
                    {
                        // Only the number field is committed on keyboard Enter; other fields rely
                        // on their own focus-out handlers.
                        if (widgetEntry.Name.Equals("txtNumber"))
                        {
                            // Passing null args is enough because TxtNumber_FocusOutEvent reads
                            // only the sender.
                            TxtNumber_FocusOutEvent(widgetEntry, null);
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Picks a customer from the global list, sets it, and also adopts that customer's default
        /// salesman when one exists.
        /// </summary>
        protected void BtEntitySearch_Clicked(XDctrButtonWT button)
        {
            try
            {
                QuickListSearchUI<Entity> ventasSearch = new QuickListSearchUI<Entity>(this, GlobalVars.GlobalListEntity, QuickSearchTypes.Customers);
                var entity = ventasSearch.GetSelectedItem();

                // A cancelled search returns null and leaves the document unchanged.
                if (entity == null)
                {
                    return;
                }

                pointsDiscountManager.SetCustomer(entity);

                RaiseEntityProperties();

                // SalesMan 0 or below means no default salesman, so the current one stays.
                if (pointsDiscountManager.CurrentDocument.Entity.SalesMan > 0)
                {
                    // SingleOrDefault throws if two employees share the id; that exception ends in
                    // the catch below after the customer is already set.
                    var user = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == pointsDiscountManager.CurrentDocument.Entity.SalesMan);

                    if(user != null)
                    {
                        pointsDiscountManager.SetSalesman(user);
                        RaiseSalesManProperties();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Picks a salesman from the employee list and redisplays id and name; cancel changes
        /// nothing.
        /// </summary>
        protected void BtSalesManSearch_Clicked(XDctrButtonWT button)
        {
            try
            {
                QuickListSearchUI<UserBE> ventasSearch = new QuickListSearchUI<UserBE>(this, GlobalVars.GlobalListEmployee, QuickSearchTypes.Users );
                var vendedor = ventasSearch.GetSelectedItem();

                if (vendedor == null)
                {
                    return;
                }

                pointsDiscountManager.SetSalesman(vendedor);

                RaiseSalesManProperties();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Picks an item from the global item list and redisplays key, description and quantity;
        /// cancel changes nothing.
        /// </summary>
        protected void BtItemSearch_Clicked(XDctrButtonWT button)
        {
            try
            {
                QuickListSearchUI<ItemBE> ventasSearch = new QuickListSearchUI<ItemBE>(this, GlobalVars.GlobalListItemBE, QuickSearchTypes.Items);
                var item = ventasSearch.GetSelectedItem();

                if (item == null)
                {
                    return;
                }

                pointsDiscountManager.SetItem(item);
                RaiseItemProperties();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Switching series sets it on the manager and shows the number the manager now holds for
        /// the document.
        /// </summary>
        protected void CbSerie_Changed(object sender, EventArgs e)
        {
            // Active is -1 with no selection, and an empty list would make any index invalid, so
            // both cases are skipped.
            if (cbSerie.Active >= 0 && _listDocSeries.Count > 0)
            {
                pointsDiscountManager.SetSeries(_listDocSeries[cbSerie.Active].Id);                
                txtNumber.Text = pointsDiscountManager.CurrentDocument.Number.ToString();
            }
        }
        /// <summary>
        /// Switching document type sets it on the manager and shows the resulting number, guarded
        /// the same way as the series handler.
        /// </summary>
        protected void CbDocument_Changed(object sender, EventArgs e)
        {
            if (cbDocument.Active >= 0 && DCPDocumentsTypeList.Count > 0)
            {
                pointsDiscountManager.SetType(DCPDocumentsTypeList[cbDocument.Active].Id);                
                txtNumber.Text = pointsDiscountManager.CurrentDocument.Number.ToString();
            }
        }

        /// <summary>
        /// Exit destroys the dialog window and then disposes it.
        /// </summary>
        protected void BtExit_Clicked(XDctrButtonWT button)
        {
            base.Destroy();
            base.Dispose();
        }
        /// <summary>
        /// Maps the combo index to a discount type, recalculates and refreshes the value section;
        /// any index outside 0 to 2 falls back to invoice.
        /// </summary>
        protected void CbDiscountType_Changed(object sender, EventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            // This first Calculate runs with the type still unchanged; the one inside each case
            // runs after SetDiscountType.
            pointsDiscountManager.Calculate();
            switch (combo.Active)
            {
                case 0:
                    {
                        pointsDiscountManager.SetDiscountType(PointsDiscountType.Invoice);
                        pointsDiscountManager.Calculate();
                        RaiseValProperties();
                        break;
                    }
                case 1:
                    {
                        pointsDiscountManager.SetDiscountType(PointsDiscountType.Voucher);
                        pointsDiscountManager.Calculate();
                        RaiseValProperties();
                        break;
                    }
                case 2:
                    {
                        pointsDiscountManager.SetDiscountType(PointsDiscountType.Tax);
                        pointsDiscountManager.Calculate();
                        RaiseValProperties();
                        break;
                    }
                default:
                    {
                        pointsDiscountManager.SetDiscountType(PointsDiscountType.Invoice);
                        pointsDiscountManager.Calculate();
                        RaiseValProperties();
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns false with a message for a voided document, false silently for a saved one, and
        /// true only for a new, non-deleted document.
        /// </summary>
        private bool CanSaveDocument()
        {
            bool bCanSave = true;
            
            if (pointsDiscountManager.CurrentDocument.Deleted == true)
            {
                MessageDG.ShowExclamation(this, "", Localization.Language.Translate(33873));
                bCanSave = false;
            }
            else
            {
                // A document that is not new has already been stored, so saving it again is
                // refused.
                if (!pointsDiscountManager.CurrentDocument.IsNew)
                    bCanSave &= false;
            }

            return bCanSave;
        }
        #region Raisers
        /// <summary>
        /// Starts a blank document on a fresh manager over a clone of the current database, applies
        /// the default type, series and logged-in salesman, and refreshes every widget.
        /// </summary>
        private void InitializeNewDocument()
        {
            pointsDiscountManager = new PointsDiscountManager(Db.CurrentDatabase.Clone());
            // Init is called before any setter so the manager has a current document for them to
            // change.
            pointsDiscountManager.Init();
            
            // With no DCP types or no series the defaults are skipped, and RaiseDocument then
            // leaves the header widgets untouched.
            if (DCPDocumentsTypeList.Count > 0)
            {
                pointsDiscountManager.SetType(DCPDocumentsTypeList.ElementAt(0).Id);
            }

            if (_listDocSeries.Count > 0)
            {
                pointsDiscountManager.SetSeries(_listDocSeries.ElementAt(0).Id);
            }
            // SingleOrDefault yields null when the logged-in employee is not in the list;
            // RaiseSalesManProperties then clears the salesman fields.
            pointsDiscountManager.SetSalesman(GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == GlobalVars.GlobalEmployeeNumber));

            // RaiseDocument goes first so the type, series and number match the new document
            // before the other sections are redrawn.
            RaiseDocument();

            RaiseEntityProperties();
            RaiseSalesManProperties();
            RaiseValProperties();
            RaiseItemProperties();
            RaiseButtons();
        }
        /// <summary>
        /// Prints the document and, for a voucher discount with a voucher, the voucher too; print
        /// errors are logged and not shown.
        /// </summary>
        private void PrintDocument()
        {
            try
            {
                if (pointsDiscountManager.CurrentDocument != null)
                {
                    XCPrintSystem.PrintDiscountPoints(pointsDiscountManager.CurrentDocument);

                    if(pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Voucher && pointsDiscountManager.CurrentDocument.Voucher != null)
                        XCPrintSystem.PrintVoucher(pointsDiscountManager.CurrentDocument.Voucher, null, null);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Shows the number and selects the combos for the current type and series, only when both
        /// entities are set.
        /// </summary>
        private void RaiseDocument()
        {
            if (pointsDiscountManager.CurrentDocument.TypeEntity != null && pointsDiscountManager.CurrentDocument.SeriesEntity != null)
            {
                txtNumber.Text = pointsDiscountManager.CurrentDocument.Number.ToString();
                
                XConfigDocumentsTypesBE _cbDocumentActiveItem = DCPDocumentsTypeList.FirstOrDefault(x => x.Id == pointsDiscountManager.CurrentDocument.Type);
                // IndexOf gives -1 when the type is not in the filtered list, which leaves the
                // combo with no selection.
                cbDocument.Active = DCPDocumentsTypeList.IndexOf(_cbDocumentActiveItem);

                // Changing Active here can raise CbSerie_Changed, which sets the same series again
                // and rewrites the number.
                cbSerie.Active = _listDocSeries.IndexOf(pointsDiscountManager.CurrentDocument.SeriesEntity);                
            }
        }
        /// <summary>
        /// Shows the salesman id and name or blanks them when there is none; the id entry is
        /// editable only while the document is new.
        /// </summary>
        private void RaiseSalesManProperties()
        {
            if (pointsDiscountManager.CurrentDocument.Salesman != null)
            {
                txtSalesMan.Text = pointsDiscountManager.CurrentDocument.Salesman.Id.ToString();
                lbSalesManName.Text = pointsDiscountManager.CurrentDocument.Salesman.Name;
            }
            else
            {
                txtSalesMan.Text = "";
                lbSalesManName.Text = "";
            }

            txtSalesMan.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
        }
        /// <summary>
        /// Shows the customer key, name, VAT and points balance, or clears them all, and enables
        /// them only for a new document.
        /// </summary>
        private void RaiseEntityProperties()
        {
            if (pointsDiscountManager.CurrentDocument.Entity != null)
            {
                txtEntityKeyId.Text = string.IsNullOrEmpty(pointsDiscountManager.CurrentDocument.Entity.KeyId) ? "" : pointsDiscountManager.CurrentDocument.Entity.KeyId;
                txtEntityName.Text = string.IsNullOrEmpty(pointsDiscountManager.CurrentDocument.Entity.Name) ? "" : pointsDiscountManager.CurrentDocument.Entity.Name;
                txtEntityVat.Text = string.IsNullOrEmpty(pointsDiscountManager.CurrentDocument.Entity.Vat) ? "" : pointsDiscountManager.CurrentDocument.Entity.Vat;
                // The format keeps two to eight decimals: a balance of 120 shows as 120.00 and
                // 3.125 as 3.125.
                txtEntityPoints.Text = string.Format("{0:0.00######}", pointsDiscountManager.CurrentDocument.PointsBalance);
            }
            else
            {
                txtEntityKeyId.Text = "";
                txtEntityName.Text = "";
                txtEntityVat.Text = "";
                txtEntityPoints.Text = "";
            }

            txtEntityKeyId.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtEntityName.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtEntityVat.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtEntityPoints.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
        }
        /// <summary>
        /// Redraws the points, observation, discount type and its value fields, choosing which of
        /// the value, expiration and item widgets are visible by discount type.
        /// </summary>
        private void RaiseValProperties()
        {
            // The points are written back in the 0.00###### format, so a typed 7 becomes 7.00.
            txtDiscount.Text = string.Format("{0:0.00######}", pointsDiscountManager.CurrentDocument.PointsMovement);

            // The observation text is reloaded from the document, replacing any unsaved text in
            // the view.
            tView.Buffer.Text = pointsDiscountManager.CurrentDocument.Observations;

            // Invoice discounts show no amount of their own and need the item notebook, so it is
            // shown and the amount is set to 0.
            if (pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Invoice)
            {
                cbDiscountType.Active = 0;
                txtValAmount.Text = "0";
                middleBottomBook.Visible = true;
            }
            // A separate if rather than else if, so after the invoice branch this chain is still
            // checked; with an invoice type neither of its branches matches.
            if (pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Tax)
            {
                // Tax shows the document total, for example 12.5 as 12.50, and hides the item
                // notebook.
                cbDiscountType.Active = 2;
                txtValAmount.Text = string.Format("{0:0.00######}", pointsDiscountManager.CurrentDocument.TotalAmount);
                middleBottomBook.Visible = false;
            }
            else if(pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Voucher)
            {
                // Without a voucher object the combo, amount and expiration are left as they were,
                // but the item notebook is still hidden.
                if (pointsDiscountManager.CurrentDocument.Voucher != null)
                {
                    // Assigning Active can raise CbDiscountType_Changed, which sets the same type
                    // and calls back into this method.
                    cbDiscountType.Active = 1;
                    txtValAmount.Text = string.Format("{0:0.00######}", pointsDiscountManager.CurrentDocument.Voucher.TotalValue);
                    // Expiration is shown as year-month-day, for example 2030-01-31 style text.
                    txtExpirationDate.Text = pointsDiscountManager.CurrentDocument.Voucher.ExpirationDate.ToString("yyyy-MM-dd");
                }

                middleBottomBook.Visible = false;
            }

            // The amount row appears for voucher and tax discounts only.
            lbValAmount.Visible = (pointsDiscountManager.CurrentDocument.DiscountType != PointsDiscountType.Invoice);
            txtValAmount.Visible = (pointsDiscountManager.CurrentDocument.DiscountType != PointsDiscountType.Invoice);

            // The expiration row appears only for vouchers.
            lbExpirationDate.Visible = pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Voucher;
            txtExpirationDate.Visible = pointsDiscountManager.CurrentDocument.DiscountType == PointsDiscountType.Voucher;

            // All value inputs are locked once the document is saved.
            cbDiscountType.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtValAmount.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtDiscount.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            tView.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtExpirationDate.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
        }
        /// <summary>
        /// Shows the item key, description and quantity, or clears them with a quantity of 0;
        /// editable only for a new document.
        /// </summary>
        private void RaiseItemProperties()
        {
            if (pointsDiscountManager.CurrentDocument.Item != null)
            {
                txtItemKeyId.Text = pointsDiscountManager.CurrentDocument.Item.KeyId;
                txtItemDescription.Text = pointsDiscountManager.CurrentDocument.Item.Description;
                // Quantity uses the default decimal ToString, not the 0.00###### format used for
                // points.
                txtItemQuantity.Text = pointsDiscountManager.CurrentDocument.ItemQuantity.ToString();
            }
            else
            {
                txtItemKeyId.Text = "";
                txtItemDescription.Text = "";
                txtItemQuantity.Text = "0";
            }

            txtItemKeyId.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtItemDescription.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
            txtItemQuantity.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;
        }
        /// <summary>
        /// Save is enabled only for a new document; delete and print only for a saved one, so
        /// exactly one group is active at a time.
        /// </summary>
        private void RaiseButtons()
        {
            btSave.Sensitive = pointsDiscountManager.CurrentDocument.IsNew;

            btDeleted.Sensitive = !pointsDiscountManager.CurrentDocument.IsNew;

            btPrint.Sensitive = !pointsDiscountManager.CurrentDocument.IsNew;
        }

        #endregion
        #endregion

    }
    #endregion
}
