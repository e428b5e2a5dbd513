/*
 * Modal dialog that collects the header data for a sales document: type and series, customer,
 * employee, load and unload places and times, observations, an external reference, and the earlier
 * documents it draws lines from. The constructor runs LoadVars, MyBuild and LoadEvents in that
 * order, because each step reads fields the previous one set. Referenced documents go into
 * listRelatedDocs. Their lines are split between unRelatedLines (still available) and relatedLines
 * (chosen), and the Move handlers shift quantities between the two grids. On OK,
 * OnButtonSaveClicked validates the input, writes the results into GlobalVars, the board object
 * and the main window's document controller, then responds Accept; Exit responds Cancel.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Entities.Guita;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Linq;
using Address = RalnoRa.Address;

namespace XRest
{
    /// <summary>
    /// Undecorated modal Gtk dialog. Callers learn the outcome from the ResponseType it sends:
    /// Accept after a successful save, Cancel from the exit button. The data itself comes back
    /// through the GlobalVars fields that OnButtonSaveClicked fills, not through return values.
    /// </summary>
    public class CustomerDataUI : Gtk.Dialog
    {
        #region Private
        /// <summary>
        /// Payment detail lookup used by VerifyDocumentExistMbDetails. One instance serves every
        /// related-document check made while the dialog is open.
        /// </summary>
        private readonly PaymentMBWayDetailsProvider detailsProvider = new PaymentMBWayDetailsProvider();
        /// <summary>
        /// The 1024 by 768 design size, scaled by ViewUtils to the current screen. MyBuild uses
        /// these two values for the dialog size request, the background fill and the main vertical
        /// box.
        /// </summary>
        private int _WinWidth = ViewUtils.scale(1024);
        private int _WinHeight = ViewUtils.scaleHeight(768);

        /// <summary>
        /// Right-hand notebook. Its tabs are added in this order: tab 0 holds the observation text
        /// and tab 1 holds the two line grids with the move buttons. MyBuild switches to tab 1 when
        /// the left notebook shows its related-documents page, or when the document type is "NC" or
        /// "ND".
        /// </summary>
        private NotebookXD nbReferences;

        /// <summary>
        /// The four "Original" buttons move quantity from unRelatedLines into relatedLines. The
        /// four "Destiny" buttons move quantity back. In each set there is one button each for a
        /// typed quantity, one unit, the selected line and all lines. Focusing a grid enables only
        /// the set that moves out of that grid.
        /// </summary>
        private XDctrButtonWT moveOriginalXButton;
        private XDctrButtonWT moveOriginalOneButton;
        private XDctrButtonWT moveOriginalLineButton;
        private XDctrButtonWT moveOriginalAllButton;
        private XDctrButtonWT moveDestinyXButton;
        private XDctrButtonWT moveDestinyOneButton;
        private XDctrButtonWT moveDestinyLineButton;
        private XDctrButtonWT moveDestinyAllButton;

        /// <summary>
        /// listRelatedDocs holds the headers of the documents being referenced. unRelatedLines
        /// holds their lines with the quantity still free to use. relatedLines holds the lines
        /// chosen for the new document; OnButtonSaveClicked copies these into the document
        /// controller.
        /// </summary>
        private DataGridList<DocumentHeaderBE> listRelatedDocs;
        private DataGridList<DocumentBodyBE> unRelatedLines;
        private DataGridList<DocumentBodyBE> relatedLines;

        private VBox mainVbox;
        private HBox hboxBasicData, UpHBox, DownHBox, buttonHBox;
        private XDctrDateCalendarWT calDocDate, calDocDueDate, calStockDate, calLoadDate, calUnloadDate;
        /// <summary>
        /// btExist is the exit button that answers Cancel, and btSave is the OK button that runs
        /// the full validation and transfer.
        /// </summary>
        private XDctrButtonWT btAddCustomer, btCustomerSearch, btEmployeeSearch, btZoneSearch, btKeyboard, btSave, btExist, btSaveRelatedDoc, btDeleteRelatedDoc, btSearchRelatedDoc, btCustomerAddress, btLoadAddress, btUnloadAddress;
        private ComboBox cmbSerie, cmbDocumetType;
        private HourPickerXD hpLoadHour, hpUnloadHour;
        private ComboBox cmbDocIni, cmbSerieIni;
        private XDctrDateCalendarWT filterCalendar;
        private TextView txvObservation;

        /// <summary>
        /// Text entries for the customer, employee, zone, references and load place. Most of them
        /// subscribe ActivateKeyboard on focus so the on-screen keyboard button can target them.
        /// </summary>
        private EntryXD txtCustomerNumber, txtCustomerName, txtCustomerAddress, txtCustomerPostalCode, txtCustomerState, txtCustomerCity, txtCustomerVAT, txtEmployeeNumber, txtEmployeeName, txtZoneId, txtZoneDescription, txtYourReference, txtMatricula, txtLoadPlace, txtLoadPlaceCity, txtLoadPlacePostalcode, txtLoadPlaceState;
        private Gtk.ComboBox cbxLoadcountry;
        private EntryXD txtUnloadPlace, txtUnLoadPlaceCity, txtUnLoadPlacePostalCode, txtUnLoadPlaceState;
        private Gtk.ComboBox cbxUnLoadcountry;
        private EntryXD txtNumberIni;
        /// <summary>
        /// Two-letter country code mapped to the displayed country name, from
        /// Localization.GetISO31661Alpha2. Both country combos list the values in dictionary order.
        /// The save code turns a combo's ActiveText back into a code by looking up the key whose
        /// value matches that text.
        /// </summary>
        private Dictionary<string, string> countryDic;
        private ComboBoxEntry cmbRefInvoiceType;
        private ComboBoxEntry cmbRefDocumentKeyId;
        private ComboBoxEntry cmbRefSerie;
        private EntryXD entryRefNumber;

        private HBox hbExternalReference;

        /// <summary>
        /// Column definitions for listRelatedDocs. Each entry is a translated caption followed by a
        /// DocumentHeaderBE member name and an alignment, joined with commas.
        /// </summary>
        private string[] headersRelatedColumns = {
            Language.Translate(5041) + ",DocumentTypeDescriptionHolder,left",
            Language.Translate(10449) + ",SerieId,right",
            Language.Translate(102) + ",Number,right",
            Language.Translate(13016) +",CreationDateDate,left"
				};

        /// <summary>
        /// Column definitions shared by both line grids. The quantity and amount columns carry two
        /// extra fields, a 0 and a numeric format string: N3 for quantity and N2 for money.
        /// </summary>
        private string[] relatedLinesColumns = {
            Language.Translate(14181) + ",ItemKeyId,left",
            Language.Translate(20057) + ",DescriptionHolder,left",
            Language.Translate(10302) + ",Quantity,right,0,N3",
            Language.Translate(10760) + ",RetailPrice,right,0,N2",
            Language.Translate(10752) +",TotalAmount,right,0,N2"
				};

        /// <summary>
        /// One-shot flag. It is set just before LoadUser writes txtEmployeeNumber from code, so
        /// that the Changed handler skips clearing the user once and then resets the flag. Without
        /// it, loading a salesman or picking an employee from the search would immediately erase
        /// that choice.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Result of the last related-document search. ClearRelatedDocuments sets it back to null.
        /// </summary>
        List<DocumentHeaderBE> tmpDocList = null;

        /// <summary>
        /// Relation type stamped on every DocumentReferenceBE built at save. It is
        /// INVOICING_REVERSING when the current type's InvoiceType is "NC" or "ND", and
        /// REVERSING_INVOICING for every other type, including when no type is selected.
        /// </summary>
        private DocumentRelationType DocumentRelationType
        {
            get
            {
                var relationType = DocumentRelationType.REVERSING_INVOICING;
                if (currentDocumentType != null)
                {
                    if (currentDocumentType.InvoiceType.Equals("NC") || currentDocumentType.InvoiceType.Equals("ND"))
                    {
                        relationType = DocumentRelationType.INVOICING_REVERSING;
                    }
                }

                return relationType;
            }
        }


        /// <summary>
        /// Full series list and the list shown in the document series combo. The display arrays are
        /// built from these lists in the same order, so a combo's Active index is also the index
        /// into its list.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        private List<XConfigDocumentsSeriesBE> _listDocSeriesFull;
        private List<XConfigDocumentsTypesBE> _listDocTypes;
        private List<XConfigDocumentsTypesBE> _listReferenceDocTypes;
        private string[] arrayReferenceDocTypes;
        private string[] arrayDocTypes;
        private string[] arraySeries;
        private string[] arraySeriesFull;
        /// <summary>
        /// Initial Active indexes for the series and document-type combos. LoadVars computes them
        /// and MyBuild reads them, so they must be set before the widgets exist.
        /// </summary>
        private int tempSelectedSerie;
        private int tempSelectedDocType;

        /// <summary>
        /// Employee who will own the document. LoadVars replaces a missing employee with an empty
        /// UserBE, but ClearUser and lookups that find no match set it to null, which makes the
        /// save stop with a message.
        /// </summary>
        private UserBE currentUser;
        private Entity currentCustomer;
        DocumentHeaderBE tmpRelatedDoc;

        /// <summary>
        /// Selections kept in step with cmbDocumetType and cmbSerie by their Changed handlers. The
        /// save and search code reads these fields, not the combos.
        /// </summary>
        private XConfigDocumentsTypesBE currentDocumentType;
        private XConfigDocumentsSeriesBE currentDocumentSerie;
        /// <summary>
        /// Copied from GlobalVars.GlobalBoardNumber. When it is 0, the save neither creates a board
        /// object nor touches the document references and related lines.
        /// </summary>
        private int _boardNumber;
        DocumentHeaderBO docHeaderControler;
        /// <summary>
        /// Board record loaded for _boardNumber. It supplies the initial observation text, and the
        /// save writes the customer key and observations back into it.
        /// </summary>
        private SaleZoneAreaObjectBE saleZoneAreaObject;
        /// <summary>
        /// Configuration read in the constructor after MyBuild has run. The related-document search
        /// takes its final date from this object's SessionDate, and the save uses it for
        /// TaxPointDate.
        /// </summary>
        private readonly XConfigBE _xconfig;
        /// <summary>
        /// Reference to an external origin document. It is parsed from GlobalVars.GlobalDocRef
        /// through ConcatenatedString, seeds the reference combos, and is rebuilt from them at save
        /// for "NC" and "ND" types.
        /// </summary>
        private ExternalDocumentPrimaryKey _externalDocumentPrimaryKey;
        /// <summary>
        /// Last text widget that received focus while being of an accepted type. OpenKeyboard sends
        /// its input there.
        /// </summary>
        private object currentFocusedObject;
        private KeyboardWT keyboard;

        #endregion

        #region Construtor

        /// <summary>
        /// The call order matters. LoadVars fills the lists, indexes, user and customer that
        /// MyBuild reads. LoadEvents attaches handlers to buttons that MyBuild creates. The dates
        /// are assigned last, so the load and unload dates are derived from the final document
        /// date.
        /// </summary>
        public CustomerDataUI(Window parentWin)
        {
            Title = "Dados do Documento";
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parentWin;

            TypeHint = Gdk.WindowTypeHint.Dialog;

            // LoadVars must run first. MyBuild reads arrayDocTypes, arraySeries, currentUser,
            // currentCustomer, saleZoneAreaObject and _externalDocumentPrimaryKey directly, and
            // these fields are empty until LoadVars sets them.
            LoadVars();
            MyBuild();
            LoadEvents();

            // When a configuration exists for IniFile.ConfigID, it becomes
            // GlobalVars.GlobalXConfigBE and every date widget starts at its SessionDate.
            // Otherwise every date widget starts at the current time. This overrides the values
            // MyBuild set, including the 30-day due date.
            var xConfigDataHelper = new XConfigMemoryHelper();
            _xconfig = xConfigDataHelper.Get(IniFile.ConfigID);

            if (_xconfig != null)
            {
                GlobalVars.GlobalXConfigBE = _xconfig;
                calDocDate.Value = _xconfig.SessionDate;
                calDocDueDate.Value = _xconfig.SessionDate;
                calStockDate.Value = _xconfig.SessionDate;
                calLoadDate.Value = _xconfig.SessionDate;
                calUnloadDate.Value = _xconfig.SessionDate;
                filterCalendar.Value = _xconfig.SessionDate;
            }
            else
            {
                calDocDate.Value = DateTime.Now;
                calDocDueDate.Value = DateTime.Now;
                calStockDate.Value = DateTime.Now;
                calLoadDate.Value = DateTime.Now;
                calUnloadDate.Value = DateTime.Now;
                filterCalendar.Value = DateTime.Now;
            }

            // The explicit call recomputes the load and unload dates from whichever document date
            // was just set.
            InitializeLoadAndUnloadDates();
        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// Builds the widget tree: a Fixed container holding mainVbox, which has rows for the basic
        /// data, UpHBox (document data and customer columns), DownHBox (the
        /// load/unload/related-documents notebook and the observation/lines notebook) and the
        /// action buttons. It only reads state prepared by LoadVars and ends by hiding the external
        /// reference row for types other than "NC" and "ND".
        /// </summary>
        private void MyBuild()
        {
            SetSizeRequest(_WinWidth, _WinHeight);

            // The screen mode setting is compared after trimming and upper-casing, so "
            // fullscreen" also switches the dialog to full screen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                Fullscreen();
            }

            Fixed fixedContainer = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, _WinWidth, _WinHeight);
            Add(fixedContainer);

            mainVbox = new VBox(false, 6);
            mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVbox.WidthRequest = _WinWidth;
            mainVbox.HeightRequest = _WinHeight;
            fixedContainer.Put(mainVbox, 0, 0);

            hboxBasicData = new HBox(false, 6);
            mainVbox.PackStart(hboxBasicData, false, false, 0);

            // The combo items come from arrayDocTypes, so the Active index set here is the same
            // index into _listDocTypes that OnComboBoxDocumentTypeChange reads.
            cmbDocumetType = new ComboBox(arrayDocTypes);
            cmbDocumetType.Active = tempSelectedDocType;
            cmbDocumetType.WidthRequest = ViewUtils.scale(75);
            hboxBasicData.PackStart(cmbDocumetType, true, true, 0);

            // The series combo lists arraySeries, built from _listDocSeries, and starts at the
            // index LoadVars chose.
            cmbSerie = new ComboBox(arraySeries);
            cmbSerie.Active = tempSelectedSerie;
            cmbSerie.WidthRequest = ViewUtils.scale(60);
            hboxBasicData.PackStart(cmbSerie, true, true, 0);

            calDocDate = new XDctrDateCalendarWT();
            calDocDate.Value = DateTime.Now;
            calDocDate.WidthRequest = ViewUtils.scale(75);
            // Every change of the document date recomputes both load and unload dates and hours,
            // so manual edits to those fields are replaced whenever the document date changes
            // afterwards.
            calDocDate.ValueChanged += (calendar, date) =>
            {
                InitializeLoadAndUnloadDates();
            };
            hboxBasicData.PackStart(calDocDate, true, true, 0);

            Label lblCustomer = new Label(Language.Translate(10314));
            SkinUtilsUI.Font.SetLabelFont(lblCustomer);
            hboxBasicData.PackStart(lblCustomer, false, false, 0);

            txtCustomerNumber = new EntryXD();
            txtCustomerNumber.Name = "CustomerNumber";
            txtCustomerNumber.FontSize = ViewUtils.scaleHeight(15);
            // currentCustomer comes from LoadVars, either the session customer or the customer
            // with key "0". The null checks in these initialisers fall back to empty text.
            txtCustomerNumber.Text = currentCustomer != null ? currentCustomer.KeyId : "";
            txtCustomerNumber.WidthRequest = ViewUtils.scale(80);
            txtCustomerNumber.HeightRequest = ViewUtils.scaleHeight(40);
            hboxBasicData.PackStart(txtCustomerNumber, true, true, 0);
            // Focus on the entry records it for the keyboard button. The name "CustomerNumber" is
            // what OpenKeyboard checks to reload the customer after keyboard input.
            txtCustomerNumber.FocusInEvent += ActivateKeyboard;

            btCustomerSearch = new XDctrButtonWT(ButtonType.Search);
            hboxBasicData.PackStart(btCustomerSearch, false, false, 0);

            btAddCustomer = new XDctrButtonWT(ButtonType.Add);
            hboxBasicData.PackStart(btAddCustomer, false, false, 0);

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            UpHBox = new HBox(false, 6);
            mainVbox.PackStart(UpHBox, false, false, 0);

            VBox documentDataVBox = new VBox(false, 6);
            UpHBox.PackStart(documentDataVBox, true, true, 0);

            HBox stockDateHBox = new HBox(false, 6);
            documentDataVBox.PackStart(stockDateHBox, false, false, 0);

            Label lblStockDate = new Label(Language.Translate(32185));
            SkinUtilsUI.Font.SetLabelFont(lblStockDate);
            lblStockDate.Xalign = 0f;
            lblStockDate.WidthRequest = ViewUtils.scale(100);
            stockDateHBox.PackStart(lblStockDate, false, false, 0);

            calStockDate = new XDctrDateCalendarWT();
            calStockDate.Value = DateTime.Now;
            stockDateHBox.PackStart(calStockDate, true, true, 0);

            HBox employeeHBox = new HBox(false, 6);
            documentDataVBox.PackStart(employeeHBox, false, false, 0);

            Label lblEmployee = new Label(Language.Translate(14080));
            SkinUtilsUI.Font.SetLabelFont(lblEmployee);
            lblEmployee.WidthRequest = ViewUtils.scale(100);
            lblEmployee.Xalign = 0f;
            employeeHBox.PackStart(lblEmployee, false, false, 0);

            txtEmployeeNumber = new EntryXD();
            txtEmployeeNumber.Name = "EmployeeNumber";
            txtEmployeeNumber.Format = EntryXD.FormatType.Integer;
            txtEmployeeNumber.FontSize = ViewUtils.scaleHeight(15);
            txtEmployeeNumber.HeightRequest = ViewUtils.scaleHeight(35);
            txtEmployeeNumber.WidthRequest = ViewUtils.scale(50);
            // An employee Id of 0 is shown as empty fields, which is the case for the blank UserBE
            // that LoadVars creates when the session employee is not found.
            txtEmployeeNumber.Text = currentUser.Id == 0 ? "" : currentUser.Id.ToString();
            employeeHBox.PackStart(txtEmployeeNumber, false, false, 0);
            txtEmployeeNumber.FocusInEvent += ActivateKeyboard;

            txtEmployeeName = new EntryXD();
            txtEmployeeName.FontSize = ViewUtils.scaleHeight(15);
            txtEmployeeName.HeightRequest = ViewUtils.scaleHeight(35);
            txtEmployeeName.Text = currentUser.Id != 0 ? currentUser.Name : "";
            employeeHBox.PackStart(txtEmployeeName, true, true, 0);

            btEmployeeSearch = new XDctrButtonWT(ButtonType.Search);
            btEmployeeSearch.HeightRequest = ViewUtils.scaleHeight(35);
            employeeHBox.PackStart(btEmployeeSearch, false, false, 0);

            HBox zoneHBox = new HBox(false, 6);
            documentDataVBox.PackStart(zoneHBox, false, false, 0);

            Label lblZone = new Label(Language.Translate(4224));
            SkinUtilsUI.Font.SetLabelFont(lblZone);
            lblZone.WidthRequest = ViewUtils.scale(100);
            lblZone.Xalign = 0f;
            zoneHBox.PackStart(lblZone, false, false, 0);

            txtZoneId = new EntryXD();
            txtZoneId.Format = EntryXD.FormatType.Integer;
            txtZoneId.FontSize = ViewUtils.scaleHeight(15);
            txtZoneId.HeightRequest = ViewUtils.scaleHeight(35);
            txtZoneId.WidthRequest = ViewUtils.scale(50);
            // The zone entries and search button are created disabled, and OnButtonZoneSearch only
            // writes to the console.
            txtZoneId.Sensitive = false;
            zoneHBox.PackStart(txtZoneId, false, false, 0);
            txtZoneId.FocusInEvent += ActivateKeyboard;

            txtZoneDescription = new EntryXD();
            txtZoneDescription.FontSize = ViewUtils.scaleHeight(15);
            txtZoneDescription.HeightRequest = ViewUtils.scaleHeight(35);
            txtZoneDescription.Sensitive = false;
            zoneHBox.PackStart(txtZoneDescription, true, true, 0);
            txtZoneDescription.FocusInEvent += ActivateKeyboard;

            btZoneSearch = new XDctrButtonWT(ButtonType.Search);
            btZoneSearch.HeightRequest = ViewUtils.scaleHeight(35);
            btZoneSearch.Sensitive = false;
            zoneHBox.PackStart(btZoneSearch, false, false, 0);

            HBox yourReferenceHBox = new HBox(false, 6);
            documentDataVBox.PackStart(yourReferenceHBox, false, false, 0);

            Label lblYourReference = new Label(Language.Translate(32024));
            SkinUtilsUI.Font.SetLabelFont(lblYourReference);
            lblYourReference.WidthRequest = ViewUtils.scale(100);
            lblYourReference.Xalign = 0f;
            yourReferenceHBox.PackStart(lblYourReference, false, false, 0);

            txtYourReference = new EntryXD();
            txtYourReference.Text = "";
            txtYourReference.FontSize = ViewUtils.scaleHeight(15);
            txtYourReference.HeightRequest = ViewUtils.scaleHeight(35);
            // Read-only summary of the related documents. FillReferecesTxt rewrites it each time a
            // document is added or removed.
            txtYourReference.Sensitive = false;
            yourReferenceHBox.PackStart(txtYourReference, true, true, 0);
            txtYourReference.FocusInEvent += ActivateKeyboard;

            HBox dueDateHBox = new HBox(false, 6);
            documentDataVBox.PackStart(dueDateHBox, false, false, 0);

            Label lblDueDate = new Label(Language.Translate(5048));
            SkinUtilsUI.Font.SetLabelFont(lblDueDate);
            lblDueDate.WidthRequest = ViewUtils.scale(100);
            lblDueDate.Xalign = 0f;
            dueDateHBox.PackStart(lblDueDate, false, false, 0);

            calDocDueDate = new XDctrDateCalendarWT();
            // This 30-day default is replaced by the constructor, which sets the due date to the
            // session date or the current date.
            calDocDueDate.Value = DateTime.Now.AddDays(30);
            calDocDueDate.WidthRequest = ViewUtils.scale(75);
            dueDateHBox.PackStart(calDocDueDate, true, true, 0);

            // Entry combos allow free text as well as the six listed codes. Active 0 preselects
            // "FT" unless the parsed external reference supplies another type below.
            cmbRefInvoiceType = new ComboBoxEntry(new string[] { "FT", "FR", "FS", "VD", "NC", "ND" });
            cmbRefInvoiceType.WidthRequest = ViewUtils.scale(55);
            cmbRefInvoiceType.Active = 0;

            // Offers the KeyIds of every configured document type whose InvoiceType is one of the
            // same six codes. When the global type list is null, the combo is empty.
            string[] refDocumentKeyIds = new string[0];
            if (GlobalVars.GlobalListXConfigDocumentsTypes != null)
            {
                refDocumentKeyIds = GlobalVars.GlobalListXConfigDocumentsTypes
                    .Where(x => x.InvoiceType.Equals("FT") || x.InvoiceType.Equals("FS") || x.InvoiceType.Equals("VD") ||
                                x.InvoiceType.Equals("FR") || x.InvoiceType.Equals("NC") || x.InvoiceType.Equals("ND"))
                    .Select(y => y.KeyId).ToArray();
            }

            cmbRefDocumentKeyId = new ComboBoxEntry(refDocumentKeyIds);
            cmbRefDocumentKeyId.WidthRequest = ViewUtils.scale(55);

            // Series are offered by their numeric Id as text, which is the form stored in the
            // external key's Series field.
            string[] refSeries = new string[0];
            if (GlobalVars.GlobalListXConfigDocumentsSeries != null)
            {
                refSeries = GlobalVars.GlobalListXConfigDocumentsSeries.Select(y => y.Id.ToString()).ToArray();
            }

            cmbRefSerie = new ComboBoxEntry(refSeries);
            cmbRefSerie.WidthRequest = ViewUtils.scale(55);

            entryRefNumber = new EntryXD();
            entryRefNumber.Format = EntryXD.FormatType.Integer;
            entryRefNumber.HasFrame = true;
            entryRefNumber.WidthRequest = ViewUtils.scale(55);
            entryRefNumber.FocusInEvent += ActivateKeyboard;

            hbExternalReference = new HBox(false, 6);

            Label lblSeparator = new Label("/");
            SkinUtilsUI.Font.SetLabelFont(lblSeparator);

            Label lblExternalReference = new Label(Language.Translate(39450));
            lblExternalReference.WidthRequest = ViewUtils.scale(100);
            lblExternalReference.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFont(lblExternalReference);

            documentDataVBox.PackStart(hbExternalReference, false, false, 0);
            hbExternalReference.PackStart(lblExternalReference, false, false, 0);
            hbExternalReference.PackStart(cmbRefInvoiceType, true, true, 0);
            hbExternalReference.PackStart(cmbRefDocumentKeyId, true, true, 0);
            hbExternalReference.PackStart(cmbRefSerie, true, true, 0);
            hbExternalReference.PackStart(lblSeparator, false, false, 0);
            hbExternalReference.PackStart(entryRefNumber, true, true, 0);

            // Only the parts that were present in GlobalVars.GlobalDocRef are copied into the
            // entries. Empty strings and a number of 0 or less leave the defaults in place.
            if (!string.IsNullOrEmpty(_externalDocumentPrimaryKey.InvoiceType))
            {
                cmbRefInvoiceType.Entry.Text = _externalDocumentPrimaryKey.InvoiceType;
            }
            if (!string.IsNullOrEmpty(_externalDocumentPrimaryKey.KeyId))
            {
                cmbRefDocumentKeyId.Entry.Text = _externalDocumentPrimaryKey.KeyId;
            }
            if (!string.IsNullOrEmpty(_externalDocumentPrimaryKey.Series))
            {
                cmbRefSerie.Entry.Text = _externalDocumentPrimaryKey.Series;
            }
            if (_externalDocumentPrimaryKey.Number > 0)
            {
                entryRefNumber.Text = _externalDocumentPrimaryKey.Number.ToString();
            }

            UpHBox.PackStart(new VSeparator(), false, false, 0);

            VBox customerVBox = new VBox(false, 6);
            UpHBox.PackStart(customerVBox, true, true, 0);

            HBox customerNameHBox = new HBox(false, 6);
            customerVBox.PackStart(customerNameHBox, false, false, 0);

            Label lblCustomerName = new Label(Language.Translate(103));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerName);
            lblCustomerName.Xalign = 0f;
            lblCustomerName.WidthRequest = ViewUtils.scale(80);
            customerNameHBox.PackStart(lblCustomerName, false, false, 0);

            txtCustomerName = new EntryXD();
            txtCustomerName.FontSize = ViewUtils.scaleHeight(15);
            txtCustomerName.HeightRequest = ViewUtils.scaleHeight(35);
            txtCustomerName.Text = currentCustomer != null ? currentCustomer.Name : "";
            customerNameHBox.PackStart(txtCustomerName, true, true, 0);
            txtCustomerName.FocusInEvent += ActivateKeyboard;

            HBox customerAddressHBox = new HBox(false, 6);
            customerVBox.PackStart(customerAddressHBox, false, false, 0);

            Label lblCustomerAddress = new Label(Language.Translate(2504));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerAddress);
            lblCustomerAddress.Xalign = 0f;
            lblCustomerAddress.WidthRequest = ViewUtils.scale(80);
            customerAddressHBox.PackStart(lblCustomerAddress, false, false, 0);

            txtCustomerAddress = new EntryXD();
            txtCustomerAddress.FontSize = ViewUtils.scaleHeight(15);
            txtCustomerAddress.HeightRequest = ViewUtils.scaleHeight(35);
            txtCustomerAddress.Text = currentCustomer != null ? currentCustomer.Address : "";
            customerAddressHBox.PackStart(txtCustomerAddress, true, true, 0);
            txtCustomerAddress.FocusInEvent += ActivateKeyboard;

            btCustomerAddress = new XDctrButtonWT(ButtonType.Search);
            btCustomerAddress.HeightRequest = ViewUtils.scaleHeight(35);
            btCustomerAddress.Clicked += OnButtonCustomerAddressClick;
            customerAddressHBox.PackStart(btCustomerAddress, false, false, 0);

            HBox customerPostalCodeHBox = new HBox(false, 6);
            customerVBox.PackStart(customerPostalCodeHBox, false, false, 0);

            Label lblCustomerPostalCode = new Label(Language.Translate(4259));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerPostalCode);
            lblCustomerPostalCode.Xalign = 0f;
            lblCustomerPostalCode.WidthRequest = ViewUtils.scale(80);
            customerPostalCodeHBox.PackStart(lblCustomerPostalCode, false, false, 0);

            txtCustomerPostalCode = new EntryXD();
            txtCustomerPostalCode.FontSize = ViewUtils.scaleHeight(15);
            txtCustomerPostalCode.HeightRequest = ViewUtils.scaleHeight(35);
            txtCustomerPostalCode.WidthRequest = ViewUtils.scale(100);
            txtCustomerPostalCode.Text = currentCustomer != null ? currentCustomer.PostalCode : "";
            customerPostalCodeHBox.PackStart(txtCustomerPostalCode, false, false, 0);
            txtCustomerPostalCode.FocusInEvent += ActivateKeyboard;

            txtCustomerState = new EntryXD();
            txtCustomerState.FontSize = ViewUtils.scaleHeight(15);
            txtCustomerState.HeightRequest = ViewUtils.scaleHeight(35);
            txtCustomerState.Text = currentCustomer != null ? currentCustomer.State : "";
            customerPostalCodeHBox.PackStart(txtCustomerState, true, true, 0);
            txtCustomerState.FocusInEvent += ActivateKeyboard;

            HBox customerCityHBox = new HBox(false, 6);
            customerVBox.PackStart(customerCityHBox, false, false, 0);

            Label lblCustomerCity = new Label(Language.Translate(46488));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerCity);
            lblCustomerCity.Xalign = 0f;
            lblCustomerCity.WidthRequest = ViewUtils.scale(80);
            customerCityHBox.PackStart(lblCustomerCity, false, false, 0);

            txtCustomerCity = new EntryXD
            {
                FontSize = ViewUtils.scaleHeight(15),
                HeightRequest = ViewUtils.scaleHeight(35),
                Text = currentCustomer != null ? currentCustomer.City : ""
            };
            customerCityHBox.PackStart(txtCustomerCity, true, true, 0);
            txtCustomerCity.FocusInEvent += ActivateKeyboard;

            HBox customerVatHBox = new HBox(false, 6);
            customerVBox.PackStart(customerVatHBox, false, false, 0);

            Label lblCustomerVat = new Label(Language.Translate(2513));
            SkinUtilsUI.Font.SetLabelFont(lblCustomerVat);
            lblCustomerVat.Xalign = 0f;
            lblCustomerVat.WidthRequest = ViewUtils.scale(80);
            customerVatHBox.PackStart(lblCustomerVat, false, false, 0);

            txtCustomerVAT = new EntryXD();
            txtCustomerVAT.FontSize = ViewUtils.scaleHeight(15);
            txtCustomerVAT.HeightRequest = ViewUtils.scaleHeight(35);
            txtCustomerVAT.Text = currentCustomer != null ? currentCustomer.Vat : "";
            customerVatHBox.PackStart(txtCustomerVAT, true, true, 0);
            txtCustomerVAT.FocusInEvent += ActivateKeyboard;
            txtCustomerVAT.KeyReleaseEvent += txtCustomerVAT_KeyReleaseEvent;

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            DownHBox = new HBox(false, 6);
            mainVbox.PackStart(DownHBox, true, true, 0);

            // Page indexes follow the AddNewTab order: 0 load, 1 unload, 2 related documents.
            // Opening page 2 also brings the lines tab of nbReferences to the front, so the chosen
            // document lines are visible next to the list.
            NotebookXD nbDocumentData = new NotebookXD();
            nbDocumentData.SwitchPage += (o, page) =>
            {
                if (page == 2)
                {
                    nbReferences.CurrentTab = 1;
                }
            };
            nbDocumentData.WidthRequest = 320;
            nbDocumentData.BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
            DownHBox.PackStart(nbDocumentData, true, true, 0);

            VBox loadVBox = new VBox(false, 6);
            loadVBox.BorderWidth = 6;
            nbDocumentData.AddNewTab(Language.Translate(14346), null, loadVBox);

            HBox carrierHBox = new HBox(false, 6);
            loadVBox.PackStart(carrierHBox, false, false, 0);

            Label lblCarrier = new Label(Language.Translate(20033));
            SkinUtilsUI.Font.SetLabelFont(lblCarrier);
            lblCarrier.Xalign = 0f;
            lblCarrier.WidthRequest = ViewUtils.scale(100);
            carrierHBox.PackStart(lblCarrier, false, false, 0);

            txtMatricula = new EntryXD();
            txtMatricula.HeightRequest = ViewUtils.scaleHeight(30);
            txtMatricula.FontSize = ViewUtils.scaleHeight(15);
            // Carrier text prefers the session value GlobalVars.CarrierDescription, then the
            // customer's CarrierDescription, and otherwise empty. OnButtonSaveClicked stores this
            // text back into GlobalVars.CarrierDescription.
            txtMatricula.Text = string.IsNullOrEmpty(GlobalVars.CarrierDescription)
                ? (string.IsNullOrEmpty(currentCustomer.CarrierDescription) ? "" : currentCustomer.CarrierDescription)
                : GlobalVars.CarrierDescription;
            carrierHBox.PackStart(txtMatricula, true, true, 0);
            txtMatricula.FocusInEvent += ActivateKeyboard;

            HBox loadPlaceHBox = new HBox(false, 6);
            Label lblLoadPlace = new Label(Language.Translate(4302));
            SkinUtilsUI.Font.SetLabelFont(lblLoadPlace);
            lblLoadPlace.Xalign = 0f;
            lblLoadPlace.WidthRequest = ViewUtils.scale(100);
            loadPlaceHBox.PackStart(lblLoadPlace, false, false, 0);

            txtLoadPlace = new EntryXD();
            txtLoadPlace.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlace.FontSize = ViewUtils.scaleHeight(15);
            // The load place starts from the SolroMex client address fields, not from the
            // customer. SetLoadPlaceFields restores these same values whenever a customer is
            // loaded.
            txtLoadPlace.Text = SolroMex.ClientAddress;
            loadPlaceHBox.PackStart(txtLoadPlace, true, true, 0);
            loadVBox.PackStart(loadPlaceHBox, false, false, 0);
            txtLoadPlace.FocusInEvent += ActivateKeyboard;

            HBox loadPostalCodeHBox = new HBox(false, 6);
            Label lblLoadPostalCode = new Label(Language.Translate(4303));
            SkinUtilsUI.Font.SetLabelFont(lblLoadPostalCode);
            lblLoadPostalCode.Xalign = 0f;
            lblLoadPostalCode.WidthRequest = ViewUtils.scale(100);
            loadPostalCodeHBox.PackStart(lblLoadPostalCode, false, false, 0);

            txtLoadPlacePostalcode = new EntryXD();
            txtLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlacePostalcode.WidthRequest = ViewUtils.scale(110);
            txtLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight(15);
            txtLoadPlacePostalcode.Text = SolroMex.ClientPostalCode;
            loadPostalCodeHBox.PackStart(txtLoadPlacePostalcode, false, false, 0);
            txtLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

            txtLoadPlaceState = new EntryXD();
            txtLoadPlaceState.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlaceState.FontSize = ViewUtils.scaleHeight(15);
            txtLoadPlaceState.Text = SolroMex.ClientState;
            loadPostalCodeHBox.PackStart(txtLoadPlaceState, true, true, 0);
            txtLoadPlaceState.FocusInEvent += ActivateKeyboard;
            loadVBox.PackStart(loadPostalCodeHBox, false, false, 0);

            HBox loadCityHBox = new HBox(false, 6);
            Label lblLoadCity = new Label(Language.Translate(4305));
            SkinUtilsUI.Font.SetLabelFont(lblLoadCity);
            lblLoadCity.Xalign = 0f;
            lblLoadCity.WidthRequest = ViewUtils.scale(100);
            loadCityHBox.PackStart(lblLoadCity, false, false, 0);

            txtLoadPlaceCity = new EntryXD();
            txtLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(30);
            txtLoadPlaceCity.FontSize = ViewUtils.scaleHeight(15);
            txtLoadPlaceCity.Text = SolroMex.ClientCity;
            loadCityHBox.PackStart(txtLoadPlaceCity, true, true, 0);
            loadVBox.PackStart(loadCityHBox, false, false, 0);
            txtLoadPlaceCity.FocusInEvent += ActivateKeyboard;

            HBox loadCountryHBox = new HBox(false, 6);
            loadVBox.PackStart(loadCountryHBox, false, false, 0);

            Label lblLoadCountry = new Label(Language.Translate(30452));
            lblLoadCountry.Xalign = 0f;
            lblLoadCountry.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFont(lblLoadCountry);
            loadCountryHBox.PackStart(lblLoadCountry, false, false, 0);

            // The combo text array follows the dictionary's enumeration order. That order is what
            // GetCountryPosition, GetCountryIndex and the position loop in LoadCustomer use as
            // indexes.
            countryDic = Localization.GetISO31661Alpha2();
            string[] countries = new string[countryDic.Count];
            int position = 0;
            foreach (KeyValuePair<string, string> country in countryDic)
            {
                countries[position] = country.Value;
                position++;
            }

            cbxLoadcountry = new ComboBox(countries);
            cbxLoadcountry.HeightRequest = ViewUtils.scaleHeight(30);
            // The initial load country is the index returned by Localization.GetCountryPosition.
            cbxLoadcountry.Active = Localization.GetCountryPosition();
            loadCountryHBox.PackStart(cbxLoadcountry, true, true, 0);

            HBox loadDateHBox = new HBox(false, 6);
            loadVBox.PackStart(loadDateHBox, false, false, 0);

            Label lblLoadDate = new Label(Language.Translate(14347));
            SkinUtilsUI.Font.SetLabelFont(lblLoadDate);
            lblLoadDate.Xalign = 0f;
            lblLoadDate.WidthRequest = ViewUtils.scale(100);
            loadDateHBox.PackStart(lblLoadDate, false, false, 0);

            calLoadDate = new XDctrDateCalendarWT();
            calLoadDate.Value = DateTime.Now;
            loadDateHBox.PackStart(calLoadDate, true, true, 0);

            hpLoadHour = new HourPickerXD();
            loadDateHBox.PackStart(hpLoadHour, true, true, 0);

            // Expanding empty Fixed widgets on both sides keep the fixed-width address button
            // centred in its row.
            HBox loadAddressButtonHBox = new HBox();
            loadVBox.PackStart(loadAddressButtonHBox, false, false, 0);
            loadAddressButtonHBox.PackStart(new Fixed(), true, true, 0);

            btLoadAddress = new XDctrButtonWT(ButtonType.Find, Language.Translate(46964));
            btLoadAddress.WidthRequest = ViewUtils.scale(220);
            btLoadAddress.Clicked += OnButtonLoadClick;
            loadAddressButtonHBox.PackStart(btLoadAddress, false, false, 0);
            loadAddressButtonHBox.PackStart(new Fixed(), true, true, 0);

            VBox unloadVBox = new VBox(false, 6);
            unloadVBox.BorderWidth = 6;
            nbDocumentData.AddNewTab(Language.Translate(14348), null, unloadVBox);

            HBox unloadPlaceHBox = new HBox(false, 6);
            unloadVBox.PackStart(unloadPlaceHBox, false, false, 0);

            Label lblUnloadPlace = new Label(Language.Translate(4302));
            SkinUtilsUI.Font.SetLabelFont(lblUnloadPlace);
            lblUnloadPlace.Xalign = 0f;
            lblUnloadPlace.WidthRequest = ViewUtils.scale(100);
            unloadPlaceHBox.PackStart(lblUnloadPlace, false, false, 0);

            txtUnloadPlace = new EntryXD();
            txtUnloadPlace.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnloadPlace.FontSize = ViewUtils.scaleHeight(15);
            // The unload place defaults to the customer's own address, postal code, state and
            // city, each falling back to empty text.
            txtUnloadPlace.Text = string.IsNullOrEmpty(currentCustomer.Address) ? "" : currentCustomer.Address;
            unloadPlaceHBox.PackStart(txtUnloadPlace, true, true, 0);
            txtUnloadPlace.FocusInEvent += ActivateKeyboard;

            HBox unloadPostalCodeHBox = new HBox(false, 6);
            unloadVBox.PackStart(unloadPostalCodeHBox, false, false, 0);

            Label lblUnloadPostalCode = new Label(Language.Translate(4303));
            SkinUtilsUI.Font.SetLabelFont(lblUnloadPostalCode);
            lblUnloadPostalCode.Xalign = 0f;
            lblUnloadPostalCode.WidthRequest = ViewUtils.scale(100);
            unloadPostalCodeHBox.PackStart(lblUnloadPostalCode, false, false, 0);

            txtUnLoadPlacePostalCode = new EntryXD();
            txtUnLoadPlacePostalCode.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnLoadPlacePostalCode.WidthRequest = ViewUtils.scale(110);
            txtUnLoadPlacePostalCode.FontSize = ViewUtils.scaleHeight(15);
            txtUnLoadPlacePostalCode.Text = string.IsNullOrEmpty(currentCustomer.PostalCode) ? "" : currentCustomer.PostalCode;
            unloadPostalCodeHBox.PackStart(txtUnLoadPlacePostalCode, false, true, 0);
            txtUnLoadPlacePostalCode.FocusInEvent += ActivateKeyboard;

            txtUnLoadPlaceState = new EntryXD();
            txtUnLoadPlaceState.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnLoadPlaceState.FontSize = ViewUtils.scaleHeight(15);
            txtUnLoadPlaceState.Text = string.IsNullOrEmpty(currentCustomer.State) ? "" : currentCustomer.State;
            unloadPostalCodeHBox.PackStart(txtUnLoadPlaceState, true, true, 0);
            txtUnLoadPlaceState.FocusInEvent += ActivateKeyboard;

            HBox unloadCityHBox = new HBox(false, 6);
            Label lblUnloadCity = new Label(Language.Translate(4305));
            SkinUtilsUI.Font.SetLabelFont(lblUnloadCity);
            lblUnloadCity.Xalign = 0f;
            lblUnloadCity.WidthRequest = ViewUtils.scale(100);
            unloadCityHBox.PackStart(lblUnloadCity, false, false, 0);

            txtUnLoadPlaceCity = new EntryXD();
            txtUnLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(30);
            txtUnLoadPlaceCity.FontSize = ViewUtils.scaleHeight(15);
            txtUnLoadPlaceCity.Text = string.IsNullOrEmpty(currentCustomer.City) ? "" : currentCustomer.City;
            txtUnLoadPlaceCity.FocusInEvent += ActivateKeyboard;
            unloadCityHBox.PackStart(txtUnLoadPlaceCity, true, true, 0);
            unloadVBox.PackStart(unloadCityHBox, false, false, 0);

            HBox unloadCountryHBox = new HBox(false, 6);
            unloadVBox.PackStart(unloadCountryHBox, false, false, 0);

            Label lblUnloadCountry = new Label(Language.Translate(30452));
            lblUnloadCountry.Xalign = 0f;
            lblUnloadCountry.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFont(lblUnloadCountry);
            unloadCountryHBox.PackStart(lblUnloadCountry, false, false, 0);

            // Refills the same array with the same names before building the second combo, so both
            // country combos share one index order.
            position = 0;
            foreach (KeyValuePair<string, string> country in countryDic)
            {
                countries[position] = country.Value;
                position++;
            }

            // The unload country is the customer's Country mapped through GetCountryIndex when
            // set, otherwise the default position used for the load country.
            cbxUnLoadcountry = new ComboBox(countries)
            {
                HeightRequest = ViewUtils.scaleHeight(30),
                Active = !string.IsNullOrEmpty(currentCustomer.Country)
                    ? Localization.GetCountryIndex(currentCustomer.Country)
                    : Localization.GetCountryPosition()
            };
            unloadCountryHBox.PackStart(cbxUnLoadcountry, true, true, 0);

            HBox unloadDateHBox = new HBox(false, 6);
            unloadVBox.PackStart(unloadDateHBox, false, false, 0);

            Label lblUnloadDate = new Label(Language.Translate(14349));
            SkinUtilsUI.Font.SetLabelFont(lblUnloadDate);
            lblUnloadDate.Xalign = 0f;
            lblUnloadDate.WidthRequest = ViewUtils.scale(100);
            unloadDateHBox.PackStart(lblUnloadDate, false, false, 0);

            calUnloadDate = new XDctrDateCalendarWT();
            calUnloadDate.Value = DateTime.Now;
            unloadDateHBox.PackStart(calUnloadDate, true, true, 0);

            hpUnloadHour = new HourPickerXD();
            unloadDateHBox.PackStart(hpUnloadHour, true, true, 0);

            HBox unloadAddressButtonHBox = new HBox();
            unloadVBox.PackStart(unloadAddressButtonHBox, false, false, 0);
            unloadAddressButtonHBox.PackStart(new Fixed(), true, true, 0);

            btUnloadAddress = new XDctrButtonWT(ButtonType.Find, "Procurar Morada");
            btUnloadAddress.WidthRequest = ViewUtils.scale(220);
            btUnloadAddress.Clicked += OnButtonUnLoadClick;
            unloadAddressButtonHBox.PackStart(btUnloadAddress, false, false, 0);
            unloadAddressButtonHBox.PackStart(new Fixed(), true, true, 0);

            unloadVBox.PackStart(new Fixed(), true, true, 0);

            VBox relatedDocsVBox = new VBox(false, 6);
            relatedDocsVBox.BorderWidth = 6;
            nbDocumentData.AddNewTab(Language.Translate(20409), null, relatedDocsVBox);

            // Starts empty. ReloadReferences, the search button and the add-by-number button are
            // the paths that put headers here.
            listRelatedDocs = new DataGridList<DocumentHeaderBE>(new List<DocumentHeaderBE>(), headersRelatedColumns);
            listRelatedDocs.AlternatingRows = true;
            relatedDocsVBox.PackStart(listRelatedDocs, true, true, 0);

            HBox relatedDocFilterHBox = new HBox(false, 1);
            relatedDocFilterHBox.HeightRequest = ViewUtils.scaleHeight(28);
            relatedDocsVBox.PackStart(relatedDocFilterHBox, false, false, 0);

            cmbDocIni = new ComboBox(arrayReferenceDocTypes);
            cmbDocIni.WidthRequest = ViewUtils.scale(120);
            relatedDocFilterHBox.PackStart(cmbDocIni, true, true, 0);

            // Picks the preselected reference type. For "ND" it is the first active "NC" type. For
            // other types that are neither shipment documents nor "NC", it is the first active
            // global reference type when any active global document type exists. In every other
            // case it is the terminal's default document type.
            XConfigDocumentsTypesBE defaultReferenceDocType = null;
            if (currentDocumentType != null && currentDocumentType.InvoiceType == "ND")
            {
                defaultReferenceDocType = _listReferenceDocTypes.FirstOrDefault(x => x.InvoiceType == "NC" && !x.Inactive);
            }
            else if (!currentDocumentType.IsShipmentDocument() && currentDocumentType.InvoiceType != "NC" &&
                     _listDocTypes.Any(x => x.GlobalDocument && !x.Inactive))
            {
                defaultReferenceDocType = _listReferenceDocTypes.FirstOrDefault(x => x.GlobalDocument && !x.Inactive);
            }
            else
            {
                defaultReferenceDocType = _listReferenceDocTypes.FirstOrDefault(
                    x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
            }

            // A preselected type that is not found leaves the filter on the first reference type,
            // index 0.
            int referenceDocTypeIndex = 0;
            if (defaultReferenceDocType != null)
            {
                referenceDocTypeIndex = _listReferenceDocTypes.IndexOf(defaultReferenceDocType);
            }
            cmbDocIni.Active = referenceDocTypeIndex;

            cmbSerieIni = new ComboBox(arraySeriesFull);
            cmbSerieIni.WidthRequest = ViewUtils.scale(120);
            relatedDocFilterHBox.PackStart(cmbSerieIni, true, true, 0);

            // Preselects the terminal's default series in the related-document filter when it is
            // found, otherwise index 0.
            XConfigDocumentsSeriesBE defaultSerie = _listDocSeries.FirstOrDefault(
                x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
            int serieIndex = 0;
            if (defaultSerie != null)
            {
                serieIndex = _listDocSeries.LastIndexOf(defaultSerie);
            }
            cmbSerieIni.Active = serieIndex;

            txtNumberIni = new EntryXD();
            txtNumberIni.Format = EntryXD.FormatType.Integer;
            txtNumberIni.WidthRequest = ViewUtils.scale(100);
            txtNumberIni.FocusInEvent += ActivateKeyboard;
            relatedDocFilterHBox.PackStart(txtNumberIni, true, true, 0);

            // Start of the date range for the related-document search. The end of the range is
            // always the configuration's SessionDate.
            filterCalendar = new XDctrDateCalendarWT();
            filterCalendar.WidthRequest = ViewUtils.scale(180);
            relatedDocFilterHBox.PackStart(filterCalendar, true, true, 0);

            // The homogeneous box gives the add, delete and search buttons equal widths.
            HBox relatedDocButtonsHBox = new HBox(true, 6);
            relatedDocButtonsHBox.HeightRequest = ViewUtils.scaleHeight(30);
            relatedDocsVBox.PackStart(relatedDocButtonsHBox, false, false, 0);

            btSaveRelatedDoc = new XDctrButtonWT(ButtonType.Add);
            relatedDocButtonsHBox.PackStart(btSaveRelatedDoc, true, true, 0);

            btDeleteRelatedDoc = new XDctrButtonWT(ButtonType.Delete);
            relatedDocButtonsHBox.PackStart(btDeleteRelatedDoc, true, true, 0);

            btSearchRelatedDoc = new XDctrButtonWT(ButtonType.Find);
            relatedDocButtonsHBox.PackStart(btSearchRelatedDoc, true, true, 0);

            DownHBox.PackStart(new VSeparator(), false, false, 0);

            nbReferences = new NotebookXD();
            nbReferences.WidthRequest = 300;

            VBox observationVBox = new VBox(false, 0);
            nbReferences.AddNewTab(Language.Translate(20051), null, observationVBox);

            txvObservation = new TextView();
            txvObservation.WidthRequest = ViewUtils.scale(480);
            // Observation text is taken from the board record only when it exists and has
            // non-empty InvoiceObs. The save writes the edited text back to the same field.
            if (saleZoneAreaObject != null && !string.IsNullOrEmpty(saleZoneAreaObject.InvoiceObs))
            {
                txvObservation.Buffer.Text = saleZoneAreaObject.InvoiceObs;
            }
            observationVBox.PackStart(txvObservation, true, true, 0);
            txvObservation.FocusInEvent += ActivateKeyboard;

            mainVbox.PackStart(new HSeparator(), false, false, 0);

            // Focusing the source grid enables the four "Original" buttons and disables the four
            // "Destiny" ones, so a move always starts from the grid the user last worked in.
            unRelatedLines = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), relatedLinesColumns);
            unRelatedLines.FocusIn += (o, args) =>
            {
                moveOriginalXButton.Sensitive = true;
                moveOriginalOneButton.Sensitive = true;
                moveOriginalLineButton.Sensitive = true;
                moveOriginalAllButton.Sensitive = true;
                moveDestinyXButton.Sensitive = false;
                moveDestinyOneButton.Sensitive = false;
                moveDestinyLineButton.Sensitive = false;
                moveDestinyAllButton.Sensitive = false;
            };

            // Asks for a quantity on a numeric keyboard, then moves that much of the selected line
            // down into relatedLines.
            moveOriginalXButton = new XDctrButtonWT();
            moveOriginalXButton.Text = Language.Translate(20005);
            moveOriginalXButton.Sensitive = false;
            moveOriginalXButton.Clicked += MoveXDown;

            // Moves exactly one unit of the selected line down.
            moveOriginalOneButton = new XDctrButtonWT();
            moveOriginalOneButton.Text = "1";
            moveOriginalOneButton.Sensitive = false;
            moveOriginalOneButton.Clicked += MoveOneDown;

            // Moves the whole selected line down, merging it into a line with the same Guid when
            // relatedLines already has one.
            moveOriginalLineButton = new XDctrButtonWT();
            moveOriginalLineButton.Text = Language.Translate(31907);
            moveOriginalLineButton.Sensitive = false;
            moveOriginalLineButton.Clicked += MoveLineDown;

            // Moves every line of unRelatedLines down and leaves that grid empty.
            moveOriginalAllButton = new XDctrButtonWT();
            moveOriginalAllButton.Text = Language.Translate(14412);
            moveOriginalAllButton.Sensitive = false;
            moveOriginalAllButton.Clicked += MoveAllDown;

            // The "Destiny" buttons mirror the four above and move quantity from relatedLines back
            // to unRelatedLines.
            moveDestinyXButton = new XDctrButtonWT();
            moveDestinyXButton.Text = Language.Translate(20005);
            moveDestinyXButton.Sensitive = false;
            moveDestinyXButton.Clicked += MoveXUp;

            moveDestinyOneButton = new XDctrButtonWT();
            moveDestinyOneButton.Text = "1";
            moveDestinyOneButton.Sensitive = false;
            moveDestinyOneButton.Clicked += MoveOneUp;

            moveDestinyLineButton = new XDctrButtonWT();
            moveDestinyLineButton.Text = Language.Translate(31907);
            moveDestinyLineButton.Sensitive = false;
            moveDestinyLineButton.Clicked += MoveLineUp;

            moveDestinyAllButton = new XDctrButtonWT();
            moveDestinyAllButton.Text = Language.Translate(14412);
            moveDestinyAllButton.Sensitive = false;
            moveDestinyAllButton.Clicked += MoveAllUp;

            // Focusing the destination grid enables only the buttons that move lines out of it.
            relatedLines = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), relatedLinesColumns);
            relatedLines.FocusIn += (o, args) =>
            {
                moveOriginalXButton.Sensitive = false;
                moveOriginalOneButton.Sensitive = false;
                moveOriginalLineButton.Sensitive = false;
                moveOriginalAllButton.Sensitive = false;
                moveDestinyXButton.Sensitive = true;
                moveDestinyOneButton.Sensitive = true;
                moveDestinyLineButton.Sensitive = true;
                moveDestinyAllButton.Sensitive = true;
            };

            // When both session structures survive from an earlier use of the dialog, the related
            // documents and line split are rebuilt. AddLinesRelations reads the quantities
            // recorded in GlobalDictionaryDocumentReferences to refill relatedLines.
            if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalDictionaryDocumentReferences != null)
            {
                ReloadReferences();
            }

            VBox linesVBox = new VBox(false, 0);
            nbReferences.AddNewTab(Language.Translate(14181), null, linesVBox);
            linesVBox.PackStart(unRelatedLines, true, true, 0);

            HBox moveButtonsHBox = new HBox();
            moveButtonsHBox.PackStart(moveOriginalXButton, true, true, 5);
            moveButtonsHBox.PackStart(moveOriginalOneButton, true, true, 5);
            moveButtonsHBox.PackStart(moveOriginalLineButton, true, true, 5);
            moveButtonsHBox.PackStart(moveOriginalAllButton, true, true, 5);
            moveButtonsHBox.PackStart(new Fixed(), true, false, 5);
            moveButtonsHBox.PackStart(moveDestinyXButton, true, true, 5);
            moveButtonsHBox.PackStart(moveDestinyOneButton, true, true, 5);
            moveButtonsHBox.PackStart(moveDestinyLineButton, true, true, 5);
            moveButtonsHBox.PackStart(moveDestinyAllButton, true, true, 5);
            linesVBox.PackStart(moveButtonsHBox, false, false, 5);

            linesVBox.PackStart(relatedLines, true, true, 0);

            DownHBox.PackStart(nbReferences, true, true, 0);

            // For "NC" and "ND" the dialog opens on the related-documents page and the lines tab,
            // because those types are expected to reference an origin document.
            if (currentDocumentType != null)
            {
                if (currentDocumentType.InvoiceType == "NC" || currentDocumentType.InvoiceType == "ND")
                {
                    nbDocumentData.CurrentTab = 2;
                    nbReferences.CurrentTab = 1;
                }
            }

            buttonHBox = new HBox(false, 6);
            mainVbox.PackStart(buttonHBox, false, false, 0);

            // Disabled until ActivateKeyboard records a focused text widget it can serve.
            btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btKeyboard.Sensitive = false;
            buttonHBox.PackStart(btKeyboard, false, false, 0);
            btKeyboard.Clicked += OpenKeyboard;

            // PackEnd places OK at the right edge and Exit to its left.
            btSave = new XDctrButtonWT(ButtonType.Ok);
            buttonHBox.PackEnd(btSave, false, false, 0);

            btExist = new XDctrButtonWT(ButtonType.Exit);
            buttonHBox.PackEnd(btExist, false, false, 0);

            VBox.Add(fixedContainer);
            ShowAll();

            // Must come after ShowAll. ShowAll makes every child visible, including the external
            // reference row, and this call hides that row again for types other than "NC" and
            // "ND".
            RefreshExternalReferences();
        }

        /// <summary>
        /// Inicializa os campos Data Carga e Data Descarga a partir da data do documento
        /// </summary>
        private void InitializeLoadAndUnloadDates()
        {
            // Returns early while calDocDate does not exist yet, for example during MyBuild, or
            // when it has no value. Otherwise CalculateLoadAndUnloadDates uses the document date
            // and the configured LoadDateAdditionMinutes; its InitialDate feeds the load calendar
            // and hour, and its FinalDate feeds the unload ones. GlobalVars.GlobalXConfigBE must
            // be set when this runs past the early return.
            if (calDocDate == null || calDocDate.Value == null)
            {
                return;
            }

            var dates = SalesDocumentManager.CalculateLoadAndUnloadDates(calDocDate.Value, GlobalVars.GlobalXConfigBE.OtherConfigurations.LoadDateAdditionMinutes);

            DateTime loadDate = dates.InitialDate;
            DateTime unloadDate = dates.FinalDate;

            // The calendars and the hour pickers receive the same DateTime values. The save later
            // recombines the calendar's date with the picker's time of day.
            calLoadDate.Value = loadDate;
            calUnloadDate.Value = unloadDate;
            hpLoadHour.Value = loadDate;
            hpUnloadHour.Value = unloadDate;
        }

        private void OnButtonCustomerAddressClick(XDctrButtonWT button)
        {
            // Builds the choice list with the current customer's own addresses first, matched on
            // EntityKeyId, followed by every load/unload address converted to Address. With no
            // current customer, the key comparison is against null.
            var addressProvider = new LoadUnloadAddressProvider();
            List<Address> l = addressProvider.GetAll().ConvertAll(x => x.ToAddress());
            List<Address> temp = new List<Address>();
            temp.AddRange(GlobalVars.GlobalListAllEntityAddresses.Where(e => e.EntityKeyId == currentCustomer?.KeyId).Select(x => x.ToAddress()));
            temp.AddRange(l);
            l = temp;

            QuickListSearchUI<Address> f = new QuickListSearchUI<Address>(this, l, QuickSearchTypes.Selection, 800, 600,
                new List<XDctrGridViewColumn.Settings>
                {
                    new XDctrGridViewColumn.Settings("Line1"){Caption = Language.Translate(32078)},
                    new XDctrGridViewColumn.Settings("Line2"){Caption = Language.Translate(32079)},
                    new XDctrGridViewColumn.Settings("City"){Caption = Language.Translate(32080)},
                    new XDctrGridViewColumn.Settings("StateOrProvince"){Caption = Language.Translate(32081)},
                    new XDctrGridViewColumn.Settings("PostalCode"){Caption = Language.Translate(32082)},
                    new XDctrGridViewColumn.Settings("Country"){Caption = Language.Translate(32083)},
                });

            // Only Accept with a selected row changes the entries. Line1, postal code, state and
            // city are copied, while Line2 and Country are only shown in the list.
            if (f.Run() == (int) ResponseType.Accept)
            {
                var selected = f.GetSelectedItem();
                if (selected != null)
                {
                    this.txtCustomerAddress.Text = selected.Line1;
                    this.txtCustomerPostalCode.Text = selected.PostalCode;
                    this.txtCustomerState.Text = selected.StateOrProvince;
                    this.txtCustomerCity.Text = selected.City;
                }
            }
        }

        private void LoadVars()
        {
            // Offers active types of DocumentType 0, excluding InvoiceType "CM". Reference types
            // also admit DocumentType 1 and are used for the related-document filter and lookups.
            _listDocTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where(
                x => x.DocumentType == 0 && !x.Inactive && !x.InvoiceType.Equals("CM")).ToList();
            _listReferenceDocTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => (x.DocumentType == 0 || x.DocumentType == 1) && !x.Inactive && !x.InvoiceType.Equals("CM")).ToList();
            // Display strings are "KeyId - Description", built in list order so combo indexes map
            // straight back to the lists.
            arrayReferenceDocTypes = _listReferenceDocTypes.Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();
            arrayDocTypes = _listDocTypes.Select(t => (t.KeyId + " - " + t.Description).ToString()).ToArray();

            // The session's chosen type wins when its Id is positive, otherwise the terminal
            // default. When FindIndex returns -1, the first type is used, so _listDocTypes must
            // contain at least one entry.
            if (GlobalVars.GlobalSelectedDocumentTypeId > 0)
                tempSelectedDocType =
                    _listDocTypes.FindIndex(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
            else
                tempSelectedDocType =
                    _listDocTypes.FindIndex(o => o.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);

            if (tempSelectedDocType < 0)
            {
                currentDocumentType = _listDocTypes[0];
                tempSelectedDocType = 0;
            }
            else
            {
                currentDocumentType = _listDocTypes[tempSelectedDocType];
            }

            // Series come from the provider, not from GlobalVars. Inactive series are dropped, as
            // are those with SourceBilling Z, and while offline also those missing from the
            // terminal's ListOfflineSeries.
            var tempList = new DocumentSeriesProvider().GetAll();

            _listDocSeriesFull = tempList.Where(s => !s.Inactive &&
                                                     (GlobalVars.IsOffline
                                                         ? IniFile.TerminalConfiguration.TerminalMisc
                                                             .ListOfflineSeries.Contains(s.Id)
                                                         : true) && s.SourceBilling != (int)SourceBilling.Z).ToList();

            // _listDocSeries applies the offline filter to the full list and feeds the document
            // series combo.
            _listDocSeries = _listDocSeriesFull.Where(s => GlobalVars.IsOffline
                ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id)
                : true).ToList();

            arraySeriesFull = _listDocSeriesFull.Select(s => s.Id + " - " + s.Description).ToArray();
            arraySeries = _listDocSeries.Select(s => s.Id + " - " + s.Description).ToArray();

            // Series priority: the session's series when its Id is positive, then the per-type
            // default in DicDocDefaultsConfig when its SerieId is not 0, then the terminal
            // default. A per-type entry with SerieId 0 leaves tempSelectedSerie at its previous
            // value, which is 0 on a new dialog.
            if (GlobalVars.GlobalSelectedSerieId > 0)
            {
                tempSelectedSerie = _listDocSeries.FindIndex(
                    o => o.Id == GlobalVars.GlobalSelectedSerieId);
            }
            else if (IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(currentDocumentType.Id))
            {
                DocDefaultsConfig defaultConfig =
                    IniFile.TerminalConfiguration.DicDocDefaultsConfig[currentDocumentType.Id];
                if (defaultConfig.SerieId != 0)
                {
                    tempSelectedSerie =
                        _listDocSeries.FindIndex(
                            o => o.Id == defaultConfig.SerieId);
                }
            }
            else
            {
                tempSelectedSerie = _listDocSeries.FindIndex(
                    o => o.Id == IniFile.TerminalConfiguration.DefaultSerieId);
            }

            // An unknown series falls back to the first one and becomes the session series. With
            // no series at all, no current series is set.
            if (tempSelectedSerie < 0 && _listDocSeries.Count > 0)
            {
                currentDocumentSerie = _listDocSeries[0];
                GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;
                tempSelectedSerie = 0;
            }
            else if (_listDocSeries.Count > 0)
            {
                // A found index is used directly to set the current series.
                currentDocumentSerie = _listDocSeries[tempSelectedSerie];
            }

            // The session employee. SingleOrDefault throws if two employees share the same Id.
            currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == GlobalVars.GlobalEmployeeNumber);

            // The placeholder user has Id 0, which MyBuild shows as empty employee fields.
            if (currentUser == null)
                currentUser = new UserBE();

            // The session customer is reused when present. Otherwise the entity with key "0" is
            // loaded and a Clone of it becomes the session customer.
            if (GlobalVars.GlobalCustomer != null)
            {
                currentCustomer = GlobalVars.GlobalCustomer;
            }
            else
            {
                currentCustomer = new Entity();
                currentCustomer = new EntityProvider().Get("0");
                GlobalVars.GlobalCustomer = currentCustomer.Clone();
            }

            _boardNumber = GlobalVars.GlobalBoardNumber;
            // The board record is read once here and kept in saleZoneAreaObject for the
            // observation text and the save.
            saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(_boardNumber);
            // Always creates the key, so MyBuild can read its parts. It is filled only when
            // GlobalVars.GlobalDocRef is non-empty.
            _externalDocumentPrimaryKey = new ExternalDocumentPrimaryKey();
            if (!string.IsNullOrEmpty(GlobalVars.GlobalDocRef))
            {
                _externalDocumentPrimaryKey.ConcatenatedString = GlobalVars.GlobalDocRef;
            }
        }

        #region Eventos

        private void LoadEvents()
        {
            // Runs after MyBuild because every button and entry referenced here is created there.
            // Some handlers, such as the address and move buttons, are attached in MyBuild itself.
            btExist.Clicked += OnButtonExistClicked;
            btSave.Clicked += OnButtonSaveClicked;
            btZoneSearch.Clicked += OnButtonZoneSearch;
            btEmployeeSearch.Clicked += OnButtonEmployeeSearch;
            btAddCustomer.Clicked += OnButtonAddCustomerClicked;
            btCustomerSearch.Clicked += OnButtonCustomerSearchClicked;
            btSaveRelatedDoc.Clicked += OnButtonSaveRelatedDocClicked;
            btDeleteRelatedDoc.Clicked += OnButtonDeleteRelatedDocClicked;
            btSearchRelatedDoc.Clicked += OnButtonSearchRelatedDocClicked;

            // Enter on the customer number looks the customer up. Leaving the field does the same
            // when the text no longer matches the current customer's key.
            txtCustomerNumber.KeyReleaseEvent += OnEntryCustomerNumberKeyRelease;
            txtCustomerNumber.FocusOutEvent += OnEntryCustomerNumberFocusOut;
            txtEmployeeNumber.KeyReleaseEvent += OnEntryEmployeeNumberKeyRelease;
            txtEmployeeNumber.Changed += OnEntryEmployeeNumberChange;
            cmbDocumetType.Changed += OnComboBoxDocumentTypeChange;
            cmbSerie.Changed += OnComboBoxDocumentSerieChange;
        }

        private void LoadUser(UserBE user, bool loadId)
        {
            // With loadId false the number field is left untouched. This is used when the number
            // was just typed, so Changed does not fire and clear the user.
            txtEmployeeName.Text = string.IsNullOrEmpty(user.Name) ? "" : user.Name;
            if (loadId)
                txtEmployeeNumber.Text = user.Id.ToString();
        }

        private void LoadCustomer(Entity customer)
        {
            // Related documents belong to the previous customer, so the documents and both line
            // grids are emptied before the new data is shown.
            ClearRelatedDocuments();

            // A null customer is replaced with a blank Entity, so every field below is cleared
            // instead of throwing.
            if (customer == null)
                customer = new Entity();

            SetCustomerFields(customer);
            SetLoadPlaceFields();
            SetUnloadPlaceFields(customer);

            // Walks the country dictionary in combo order, counting positions until the key equals
            // the customer's Country. On a match both country combos take that position. If
            // nothing matches, the unload combo keeps its current selection.
            int pos1 = 0;
            foreach (KeyValuePair<string, string> p in RalnoRa.Utils.Localization.GetISO31661Alpha2())
            {
                if (p.Key == customer.Country)
                {
                    this.cbxLoadcountry.Active = pos1;
                    this.cbxUnLoadcountry.Active = pos1;
                    break;
                }
                else
                {
                    this.cbxLoadcountry.Active = 152;
                    pos1 += 1;
                }
            }

            // A positive SalesMan on the customer makes that employee the current user. _loaded is
            // raised first so the Changed event fired by LoadUser does not clear the new user
            // again.
            if (customer.SalesMan > 0)
            {
                UserBE user = GlobalVars.GlobalListEmployee.SingleOrDefault(e => e.Id == customer.SalesMan);

                if (user != null)
                {
                    currentUser = user.Clone();
                    _loaded = true;
                    LoadUser(currentUser, true);
                }
            }
        }

        /// <summary>
        /// Insere os campos de Cliente
        /// </summary>
        /// <param name="customer"></param>
        private void SetCustomerFields(Entity customer)
        {
            // Each field takes the customer's value or empty text when it is null or empty. The
            // carrier entry is overwritten too, so loading a customer replaces the session carrier
            // text shown by MyBuild.
            this.txtCustomerNumber.Text = string.IsNullOrEmpty(customer.KeyId)
                ? string.Empty
                : customer.KeyId;
            this.txtCustomerAddress.Text = string.IsNullOrEmpty(customer.Address)
                ? string.Empty
                : customer.Address;
            this.txtCustomerState.Text =
                string.IsNullOrEmpty(customer.State) ? string.Empty : customer.State;
            this.txtCustomerName.Text = string.IsNullOrEmpty(customer.Name) ? string.Empty : customer.Name;
            this.txtCustomerPostalCode.Text = string.IsNullOrEmpty(customer.PostalCode)
                ? string.Empty
                : customer.PostalCode;
            this.txtCustomerVAT.Text = string.IsNullOrEmpty(customer.Vat)
                ? string.Empty
                : customer.Vat;
            this.txtCustomerCity.Text =
                string.IsNullOrEmpty(customer.City) ? string.Empty : customer.City;
            this.txtMatricula.Text =
                string.IsNullOrEmpty(customer.CarrierDescription) ? string.Empty : customer.CarrierDescription;
        }

        private void SetLoadPlaceFields()
        {
            // The load place is reset to the SolroMex client values regardless of which customer
            // is loaded.
            this.txtLoadPlace.Text = SolroMex.ClientAddress;
            this.txtLoadPlaceCity.Text = SolroMex.ClientCity;
            this.txtLoadPlacePostalcode.Text = SolroMex.ClientPostalCode;
            this.txtLoadPlaceState.Text = SolroMex.ClientState;
        }

        private void SetUnloadPlaceFields(Entity customer)
        {
            // The unload place mirrors the customer's address fields, each falling back to empty
            // text.
            this.txtUnloadPlace.Text =
                string.IsNullOrEmpty(customer.Address) ? string.Empty : customer.Address;
            this.txtUnLoadPlaceCity.Text =
                string.IsNullOrEmpty(customer.City) ? string.Empty : customer.City;
            this.txtUnLoadPlacePostalCode.Text = string.IsNullOrEmpty(customer.PostalCode)
                ? string.Empty
                : customer.PostalCode;
            this.txtUnLoadPlaceState.Text =
                string.IsNullOrEmpty(customer.State) ? string.Empty : customer.State;
        }

        private void ClearUser()
        {
            // A null user makes the next save stop with message 45522 until an employee is chosen
            // again.
            currentUser = null;
            txtEmployeeName.Text = "";
            txtEmployeeNumber.Text = "";
        }

        private void ClearRelatedDocuments()
        {
            // Each grid receives a new empty list. The session relations in GlobalVars are left
            // untouched.
            this.listRelatedDocs.ModifyList(new List<DocumentHeaderBE>());
            this.unRelatedLines.ModifyList(new List<DocumentBodyBE>());
            this.relatedLines.ModifyList(new List<DocumentBodyBE>());
            tmpDocList = null;
        }

        protected void OnButtonCustomerSearchClicked(XDctrButtonWT button)
        {
            // Active entities of EntityType 0 are offered. When the global list is null, null is
            // passed on.
            List<Entity> entityList = GlobalVars.GlobalListEntity;
            if (GlobalVars.GlobalListEntity != null)
                entityList =
                    GlobalVars.GlobalListEntity.Where(x => !x.Inactive && x.EntityType == 0)
                        .ToList();

            QuickListSearchUI<Entity> selection = new QuickListSearchUI<Entity>(this, entityList,
                QuickSearchTypes.Customers, 800, 600);

            Entity entity = selection.GetSelectedItem();

            // The payment helper is reset even when the search returns no entity.
            InvoiceHelperGuitaPaymentDetails.ResetValues();

            if (entity != null)
            {
                currentCustomer = entity;
                LoadCustomer(currentCustomer);
            }
        }

        protected void txtCustomerVAT_KeyReleaseEvent(object sender, KeyReleaseEventArgs args)
        {
            // Only Return and keypad Enter trigger the lookup.
            if ((args.Event.Key != Gdk.Key.Return) && (args.Event.Key != Gdk.Key.KP_Enter))
                return;

            var vat = (sender as Entry).Text;

            // The VAT is validated against the client's country code, and an invalid number is
            // ignored silently.
            if (!FunctionValidation.ValidateVat(vat, Localization.GetCountryCode(SolroMex.ClientCountryCode)))
                return;

            // A known VAT loads that entity. An unknown but valid VAT creates an unsaved Entity
            // with key "0" that carries only the VAT.
            var customer = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.Vat == (sender as Entry).Text);

            if (customer != null)
                currentCustomer = customer;
            else
                currentCustomer = new Entity()
                {
                    KeyId = "0",
                    Vat = vat
                };

            LoadCustomer(currentCustomer);
        }

        protected void OnButtonEmployeeSearch(XDctrButtonWT button)
        {
            // Active users whose Profile is not Nilvalue are offered.
            QuickListSearchUI<UserBE> selection = new QuickListSearchUI<UserBE>(this,
                GlobalVars.GlobalListEmployee.Where(x => !x.Inactive && x.Profile != UserProfile.Nilvalue)
                    .ToList(), QuickSearchTypes.Users, 800, 600);
            var user = selection.GetSelectedItem();

            if (user != null)
            {
                _loaded = true;
                currentUser = user;
                LoadUser(currentUser, true);
            }
        }

        protected void OnButtonZoneSearch(XDctrButtonWT button)
        {
            // The zone search only writes a line to the console; the zone controls are disabled in
            // MyBuild.
            Console.WriteLine("zone Search");
        }

        protected void OnButtonExistClicked(XDctrButtonWT button)
        {
            // Cancel is sent before Destroy, so a caller waiting on Run receives it.
            this.Respond(ResponseType.Cancel);
            Destroy();
        }

        protected void OnButtonSaveClicked(XDctrButtonWT button)
        {
            try
            {
                // Each check shows its message and returns without responding, so the dialog stays
                // open for correction.
                if (currentDocumentType == null)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(45519));
                    return;
                }

                if (currentDocumentSerie == null)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(45520));
                    return;
                }

                // This variable refers to the same object as currentCustomer, so the field updates
                // further down also change currentCustomer and any list entry it came from.
                Entity currentDocumentCustomer = currentCustomer;
                if (currentDocumentCustomer == null)
                {
                    // With no customer, saving continues only when the document type is both
                    // global and a shipment document. A new Entity with key "0" is then built from
                    // the typed name and VAT.
                    if (!currentDocumentType.GlobalDocument || !currentDocumentType.IsShipmentDocument())
                    {
                        MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(45521));
                        return;
                    }
                    currentDocumentCustomer = new Entity
                    {
                        KeyId = "0",
                        Name = txtCustomerName.Text,
                        Vat = txtCustomerVAT.Text
                    };
                }

                if (currentUser == null)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(45522));
                    return;
                }

                // When a document is referenced but none of its lines was moved to relatedLines,
                // the save stops.
                if (this.listRelatedDocs.DocumentList.Count > 0 && this.relatedLines.DocumentList.Count <= 0)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(45523));
                    return;
                }
                
                // Runs before validation, so an empty VAT becomes "999999990" for clients in
                // Portugal or Angola and is validated in that form.
                SetConsumerVatIfEmpty();

                // The trimmed VAT is validated against the document customer's Country, not the
                // client's country used by the VAT key handler.
                bool isVatValid = FunctionValidation.ValidateVat(txtCustomerVAT.Text.Trim(), currentDocumentCustomer.Country);

                if (!isVatValid)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(37918));
                    return;
                }

                // Every related document's type must still be an allowed reference or conversion
                // source for the current type.
                if (!ValidateRelatedDocuments())
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(46407));
                    return;
                }

                // Session selections are stored only after every blocking check has passed.
                GlobalVars.GlobalSelectedDocumentTypeId = currentDocumentType.Id;
                GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;

                // The customer receives the entry values. The postal code and VAT are trimmed;
                // name, address, state and city are kept as typed.
                currentDocumentCustomer.Name = txtCustomerName.Text;
                currentDocumentCustomer.Address = txtCustomerAddress.Text;
                currentDocumentCustomer.State = txtCustomerState.Text;
                currentDocumentCustomer.City = txtCustomerCity.Text;
                currentDocumentCustomer.PostalCode = txtCustomerPostalCode.Text.Trim();
                currentDocumentCustomer.Vat = txtCustomerVAT.Text.Trim();

                // Hands the customer to the main window before the document lines below are added.
                MainWindow.SetCustomer(currentDocumentCustomer);

                // The document date and carrier text are stored for use after the dialog closes.
                GlobalVars.GlobalCurrentDocumentDate = calDocDate.Value;
                GlobalVars.CarrierDescription = txtMatricula.Text;

                SaleZoneAreaObjectProvider saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider();

                // An existing board record gets the customer key and observations. Otherwise, when
                // a board number is set, a new record is created with SaleZoneAreaId 1, status
                // Available, total 0 and this terminal. The last Save argument is false for the
                // existing record and true for the new one.
                if (saleZoneAreaObject != null)
                {
                    saleZoneAreaObject.CustomerKeyId = currentDocumentCustomer.KeyId;
                    saleZoneAreaObject.InvoiceObs = this.txvObservation.Buffer.Text;
                    DataOperationsManager.Save(saleZoneAreaObjectProvider, saleZoneAreaObject, false);
                }
                else if (_boardNumber != 0)
                {
                    saleZoneAreaObject = new SaleZoneAreaObjectBE
                    {
                        CustomerKeyId = currentDocumentCustomer.KeyId,
                        Id = _boardNumber,
                        SaleZoneAreaId = 1,
                        Description = _boardNumber.ToString(),
                        Status = Convert.ToInt32(BoardStatus.Available),
                        Total = 0,
                        Terminal = IniFile.Terminal,
                        InvoiceObs = this.txvObservation.Buffer.Text
                    };

                    DataOperationsManager.Save(saleZoneAreaObjectProvider, saleZoneAreaObject, true);
                }

                //Guardar as datas nas variaveis globais
                DateTime date = (this.calLoadDate.Value).Date;
                // The calendar supplies the day and the picker supplies the time. For example, a
                // load calendar on day D and a picker at 14:30:05 give D at 14:30:05; the unload
                // date is built the same way.
                date = date.AddHours(this.hpLoadHour.Value.Hour);
                date = date.AddMinutes(this.hpLoadHour.Value.Minute);
                GlobalVars.LoadPlaceDate = date.AddSeconds(this.hpLoadHour.Value.Second);
                date = (this.calUnloadDate.Value).Date;
                date = date.AddHours(this.hpUnloadHour.Value.Hour);
                date = date.AddMinutes(this.hpUnloadHour.Value.Minute);
                GlobalVars.UnloadPlaceDate = date.AddSeconds(this.hpUnloadHour.Value.Second);

                // Only "NC" and "ND" take the external reference. Each non-empty combo text and a
                // positive number replace the matching part of the key, and parts left empty keep
                // their earlier values.
                if ((currentDocumentType.InvoiceType == "NC" || currentDocumentType.InvoiceType == "ND"))
                {
                    if (!string.IsNullOrEmpty(this.cmbRefInvoiceType.ActiveText))
                    {
                        _externalDocumentPrimaryKey.InvoiceType = this.cmbRefInvoiceType.ActiveText;
                    }
                    if (!string.IsNullOrEmpty(this.cmbRefDocumentKeyId.ActiveText))
                    {
                        _externalDocumentPrimaryKey.KeyId = this.cmbRefDocumentKeyId.ActiveText;
                    }
                    if (!string.IsNullOrEmpty(this.cmbRefSerie.ActiveText))
                    {
                        _externalDocumentPrimaryKey.Series = this.cmbRefSerie.ActiveText;
                    }
                    if (this.entryRefNumber.GetInteger() > 0)
                    {
                        _externalDocumentPrimaryKey.Number = this.entryRefNumber.GetInteger();
                    }

                    // The creation date is the document date in yyyy-MM-dd form.
                    _externalDocumentPrimaryKey.CreationDate = this.calDocDate.Value.ToString("yyyy-MM-dd");

                    // Only a key that reports IsValid is written back to GlobalVars.GlobalDocRef.
                    if (_externalDocumentPrimaryKey.IsValid)
                    {
                        GlobalVars.GlobalDocRef = _externalDocumentPrimaryKey.ConcatenatedString;
                    }

                    // For clients in Portugal, one of these is required: a related document, a
                    // related line or a valid external key. When the requirement is met, or for
                    // other countries, the user must also accept the voucher usage warning.
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal && listRelatedDocs.DocumentList.Count <= 0 &&
                        (this.relatedLines.DocumentList.Count <= 0) && !_externalDocumentPrimaryKey.IsValid)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43512));
                        return;
                    }
                    else if (!ValidateOriginReferenceVoucherUsage())
                    {
                        return;
                    }
                }

                // Shipment types "GT", "GR", "GA", "GC" and "GD" get transport checks. For clients
                // in Portugal, a load time earlier than now or an unload time before the load time
                // stops the save.
                if (currentDocumentType.InvoiceType == "GT" || currentDocumentType.InvoiceType == "GR" ||
                    currentDocumentType.InvoiceType == "GA" || currentDocumentType.InvoiceType == "GC" ||
                    currentDocumentType.InvoiceType == "GD")
                {
                    if (GlobalVars.LoadPlaceDate < DateTime.Now && SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43513));
                        return;
                    }
                    else if (GlobalVars.UnloadPlaceDate < GlobalVars.LoadPlaceDate && SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43514));
                        return;
                    }
                    else if (string.IsNullOrEmpty(this.txtLoadPlace.Text) || string.IsNullOrEmpty(this.txtLoadPlaceCity.Text) ||
                        string.IsNullOrEmpty(this.txtLoadPlacePostalcode.Text) || string.IsNullOrEmpty(this.cbxLoadcountry.ActiveText) ||
                        string.IsNullOrEmpty(this.hpLoadHour.Value.ToString()))
                    {
                        // Incomplete load place data only asks for confirmation; answering No
                        // stops the save.
                        if (MessageDG.ShowQuestionYesNo(this, "", Language.Translate(43515)) ==
                            MessageDG.MessageResponse.No)
                        {
                            return;
                        }
                    }

                    // Incomplete unload place data asks for confirmation in the same way.
                    if (string.IsNullOrEmpty(this.txtUnloadPlace.Text) || string.IsNullOrEmpty(this.txtUnLoadPlaceCity.Text) ||
                        string.IsNullOrEmpty(this.txtUnLoadPlacePostalCode.Text) || string.IsNullOrEmpty(this.cbxUnLoadcountry.ActiveText) ||
                        string.IsNullOrEmpty(this.hpUnloadHour.Value.ToString()))
                    {
                        if (MessageDG.ShowQuestionYesNo(this, "", Language.Translate(43518)) ==
                            MessageDG.MessageResponse.No)
                        {
                            return;
                        }
                    }

                    // For clients in Portugal, when the VAT is not "999999990" and the load postal
                    // code does not already contain four digits, a dash and three digits, the code
                    // is checked against the load country. The match is not anchored, so "x
                    // 1234-567" also passes.
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal && currentDocumentCustomer.Vat != "999999990" &&
                        !System.Text.RegularExpressions.Regex.IsMatch(this.txtLoadPlacePostalcode.Text.Trim(), @"\b\d{4}-\d{3}\b"))
                    {
                        // The country code is found by matching the combo text to a dictionary
                        // value. Only "PT" triggers the fix-up below; postal codes for other
                        // countries are left as typed.
                        var key = countryDic.FirstOrDefault(p => p.Value == this.cbxLoadcountry.ActiveText).Key;

                        if (key == "PT")
                        {
                            if (!System.Text.RegularExpressions.Regex.IsMatch(this.txtLoadPlacePostalcode.Text.Trim(), @"^\d{4}$"))
                            {
                                MessageDG.ShowExclamation(this, "", Language.Translate(43519));
                                return;
                            }

                            // A bare four-digit code is completed with "-000", for example "1000"
                            // becomes "1000-000". Any other form was rejected just above.
                            this.txtLoadPlacePostalcode.Text = this.txtLoadPlacePostalcode.Text.Trim() + "-000";
                        }
                    }

                    // The unload postal code gets the same treatment, but this check additionally
                    // requires a non-empty customer VAT.
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal && !string.IsNullOrEmpty(currentDocumentCustomer.Vat) &&
                        currentDocumentCustomer.Vat != "999999990" &&
                         !System.Text.RegularExpressions.Regex.IsMatch(this.txtUnLoadPlacePostalCode.Text.Trim(), @"\b\d{4}-\d{3}\b"))
                    {
                        var key = countryDic.FirstOrDefault(p => p.Value == this.cbxUnLoadcountry.ActiveText).Key;

                        if (key == "PT")
                        {
                            if (!System.Text.RegularExpressions.Regex.IsMatch(this.txtUnLoadPlacePostalCode.Text.Trim(), @"^\d{4}$"))
                            {
                                MessageDG.ShowExclamation(this, "", Language.Translate(43520));
                                return;
                            }

                            this.txtUnLoadPlacePostalCode.Text = this.txtUnLoadPlacePostalCode.Text.Trim() + "-000";
                        }
                    }

                    // With the transport web service enabled, an unload country other than "PT"
                    // shows a warning but does not stop the save.
                    if (GlobalVars.GlobalXConfigBE.UseTransportationWS)
                    {
                        var key2 = countryDic
                            .FirstOrDefault(p => p.Value == this.cbxUnLoadcountry.ActiveText).Key;

                        if (key2 != "PT")
                        {
                            MessageDG.ShowExclamation(this, "", Language.Translate(43521));
                        }
                    }
                }
                else
                {
                    // Other document types apply the same postal code fix-up only when the field
                    // is non-empty. The first pattern test here runs on the untrimmed text.
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal && !string.IsNullOrEmpty(this.txtLoadPlacePostalcode.Text) &&
                        !System.Text.RegularExpressions.Regex.IsMatch(this.txtLoadPlacePostalcode.Text, @"\b\d{4}-\d{3}\b"))
                    {
                        var key = countryDic.FirstOrDefault(p => p.Value == this.cbxLoadcountry.ActiveText).Key;

                        if (key == "PT")
                        {
                            if (!System.Text.RegularExpressions.Regex.IsMatch(this.txtLoadPlacePostalcode.Text.Trim(), @"^\d{4}$"))
                            {
                                MessageDG.ShowExclamation(this, "", Language.Translate(43523));
                                return;
                            }

                            this.txtLoadPlacePostalcode.Text = this.txtLoadPlacePostalcode.Text.Trim() + "-000";
                        }
                    }

                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal && !string.IsNullOrEmpty(this.txtUnLoadPlacePostalCode.Text) &&
                        !System.Text.RegularExpressions.Regex.IsMatch(this.txtUnLoadPlacePostalCode.Text, @"\b\d{4}-\d{3}\b"))
                    {
                        var key = countryDic.FirstOrDefault(p => p.Value == this.cbxUnLoadcountry.ActiveText).Key;

                        if (key == "PT")
                        {
                            if (!System.Text.RegularExpressions.Regex.IsMatch(this.txtUnLoadPlacePostalCode.Text.Trim(), @"^\d{4}$"))
                            {
                                MessageDG.ShowExclamation(this, "", Language.Translate(43524));
                                return;
                            }

                            this.txtUnLoadPlacePostalCode.Text = this.txtUnLoadPlacePostalCode.Text.Trim() + "-000";
                        }
                    }
                }

                // Stored as fields joined with ';': place, city, trimmed postal code and the
                // country code. The country code is found by matching the combo text to a
                // dictionary value, and "PT" is used when no value matches.
                string countryCode = countryDic.FirstOrDefault(p => p.Value == this.cbxLoadcountry.ActiveText).Key;

                GlobalVars.LoadPlaceDescription = this.txtLoadPlace.Text + ";" + this.txtLoadPlaceCity.Text + ";" +
                                                  this.txtLoadPlacePostalcode.Text.Trim() + ";" +
                                                  (string.IsNullOrEmpty(countryCode) ? "PT" : countryCode + ";");

                // The unload description is built the same way from the unload fields.
                string countryCodeUnload = countryDic.FirstOrDefault(p => p.Value == this.cbxUnLoadcountry.ActiveText).Key;

                GlobalVars.UnloadPlaceDescription = this.txtUnloadPlace.Text + ";" + this.txtUnLoadPlaceCity.Text + ";" +
                                                    this.txtUnLoadPlacePostalCode.Text.Trim() + ";" +
                                                    (string.IsNullOrEmpty(countryCodeUnload)
                                                        ? "PT"
                                                        : countryCodeUnload + ";");
                
                // The due date is stored for the invoice.
                GlobalVars.DueDateInvoice = calDocDueDate.Value;
                
                // A different employee without a password is switched to directly. A different
                // employee with a password gets a login window. The same employee is simply set
                // again.
                if (GlobalVars.GlobalEmployeeNumber != currentUser.Id && String.IsNullOrEmpty(currentUser.Password))
                {
                    ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(currentUser.Id, false, null);
                }
                else if (GlobalVars.GlobalEmployeeNumber != currentUser.Id)
                {
                    new UserLoginWT(ItemsSelectionWT.GetInstance().mainWindow, ItemsSelectionWT.GetInstance().mainWindow, currentUser.Id, false);
                }
                else
                {
                    ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(currentUser.Id, false, null);
                }
                
                // Refreshes the item selection screen's type and series display for this board and
                // user.
                ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, currentUser);

                // Relations and copied lines are kept only for documents on a board. A board
                // number of 0 skips this whole section.
                if (_boardNumber != 0)
                {
                    if (listRelatedDocs.DocumentList.Count > 0)
                    {
                        GlobalVars.GlobalListDocRelations = listRelatedDocs.DocumentList;
                    }
                    else
                    {
                        GlobalVars.GlobalListDocRelations = null;
                    }

                    // The dictionary keys are the Guids of lines copied by an earlier save. Those
                    // lines are removed from the document controller first, so reopening and
                    // saving again replaces them instead of adding duplicates.
                    if (GlobalVars.GlobalDictionaryDocumentReferences != null)
                    {
                        List<DocumentBodyBE> currentDetails = ItemsSelectionWT.GetInstance().documentController.GetList();

                        if (currentDetails.Count > 0 && GlobalVars.GlobalDictionaryDocumentReferences.Count > 0)
                        {
                            // Each removal refreshes the main grid from the controller's current
                            // list.
                            foreach (KeyValuePair<Guid, DocumentReferenceBE> bodyReference in GlobalVars.GlobalDictionaryDocumentReferences)
                            {
                                DocumentBodyBE detail = currentDetails.FirstOrDefault(x => x.Guid == bodyReference.Key);

                                if (detail != null)
                                {
                                    ItemsSelectionWT.GetInstance().documentController.RemoveFromDocumentBody(currentUser, detail, detail.Quantity);
                                    ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(ItemsSelectionWT.GetInstance()
                                        .documentController.GetList());
                                }
                            }
                        }
                    }

                    // Set lines are followed by their children in the flat list, so each child
                    // gets its own copied line and reference.
                    if (relatedLines.DocumentList.Count > 0)
                    {
                        List<DocumentBodyBE> details = new List<DocumentBodyBE>();

                        foreach (DocumentBodyBE line in relatedLines.DocumentList)
                        {
                            details.Add(line);
                            if (line.ItemType == (int)ItemType.Set && line.ChildList.Count > 0)
                            {
                                foreach (var child in line.ChildList)
                                {
                                    details.Add(child);
                                }
                            }
                        }

                        // The dictionary is emptied and then filled only with references for the
                        // lines added in this pass.
                        if (GlobalVars.GlobalDictionaryDocumentReferences == null)
                        {
                            GlobalVars.GlobalDictionaryDocumentReferences =
                                new Dictionary<Guid, DocumentReferenceBE>();
                        }
                        GlobalVars.GlobalDictionaryDocumentReferences.Clear();

                        // Caches the origin document type and looks it up again only when
                        // DocumentTypeId changes between consecutive lines.
                        XConfigDocumentsTypesBE tempDocumentType = null;
                        foreach (DocumentBodyBE detail in details)
                        {
                            if (tempDocumentType == null || tempDocumentType.Id != detail.DocumentTypeId)
                            {
                                tempDocumentType =
                                    _listReferenceDocTypes.FirstOrDefault(x => x.Id == detail.DocumentTypeId);
                            }

                            // Each copy is bound to this terminal, board and employee. Its own
                            // Guid becomes both the dictionary key and the reference's
                            // DestinationBodyGuid.
                            DocumentBodyBE newDetail = detail.Clone(true);
                            newDetail.Terminal = IniFile.Terminal;
                            newDetail.SaleZoneAreaObjectId = _boardNumber;
                            newDetail.CreationUserId = currentUser.Id;

                            ItemBE itemBE = new ItemBE();

                            // Stock-controlled items take the current type's StockFlow. When the
                            // item is missing, TryGetValue sets itemBE to null, and that null is
                            // what AddDocumentBody receives.
                            if (GlobalVars.GlobalDictionaryItems.TryGetValue(newDetail.ItemKeyId, out itemBE))
                            {
                                if (itemBE.StockControl)
                                {
                                    newDetail.StockFlow = currentDocumentType.StockFlow;
                                }
                            }

                            // StockBehavior always follows the current document type.
                            newDetail.StockBehavior = currentDocumentType.StockBehaviour;

                            // The tax point date is reset to the session date and time when the
                            // origin type does not change stock, or when its stock flow or
                            // behaviour differs from the current type's.
                            if (tempDocumentType.StockFlow == (int)StockFlow.DONT_CHANGE ||
                                tempDocumentType.StockFlow != currentDocumentType.StockFlow ||
                                tempDocumentType.StockBehaviour != currentDocumentType.StockBehaviour)
                            {
                                newDetail.TaxPointDate = Function.GetSessionDateTime(_xconfig);
                            }

                            // Each reference records the origin document and line, the quantity
                            // taken and the new line's Guid, with the relation type chosen by the
                            // DocumentRelationType property.
                            DocumentReferenceBE reference = new DocumentReferenceBE();
                            // The payment helpers hold a single document Guid, so after the loop
                            // they carry the origin document of the last copied line.
                            InvoiceHelperGuitaPaymentDetails.DocumentGuid = detail.DocumentGuid;
                            reference.OriginDocumentGuid = detail.DocumentGuid;
                            reference.OriginBodyGuid = detail.Guid;
                            reference.Quantity = detail.Quantity;
                            reference.DestinationBodyGuid = newDetail.Guid;
                            reference.RelationType = DocumentRelationType;
                            InvoiceHelperMbwayPaymentDetails.DocumentGuid = detail.DocumentGuid.ToString();

                            GlobalVars.GlobalDictionaryDocumentReferences.Add(newDetail.Guid, reference);

                            // The start request flag is raised before each line is added to the
                            // controller.
                            ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(true);

                            ItemsSelectionWT.GetInstance().documentController.AddDocumentBody(newDetail, itemBE, null);
                        }

                        // The main grid and total are refreshed once after all lines are added.
                        ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(ItemsSelectionWT.GetInstance().documentController.GetList());
                        ItemsSelectionWT.GetInstance().SetTotalValue(ItemsSelectionWT.GetInstance().documentController.VirtualTotal);

                        // A forced service tax value is converted to a percentage of the subtotal.
                        // For example, a value of 5 on a subtotal of 50 gives 10. A zero subtotal
                        // gives 0 instead of dividing.
                        decimal serviceTaxPercentage = 0m;

                        if (GlobalVars.ForcedServiceTaxValue != -1)
                        {
                            serviceTaxPercentage = ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal == 0 ? 0m :
                                (GlobalVars.ForcedServiceTaxValue * 100m) / ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal;
                        }
                        else
                        {
                            // Without a forced value, the percentage is 0 when service tax is off,
                            // otherwise ForcedServiceTax unless it is -1, in which case
                            // GlobalServiceTax is used.
                            serviceTaxPercentage = !GlobalVars.GlobalCalculateServiceTax ? 0m :
                                GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax;
                        }

                        decimal serviceTaxAmount = ItemsSelectionWT.GetInstance().documentController.VirtualTotalServiceTax;

                        // A board with cancelled or suspended service tax zeroes both the
                        // percentage and the amount.
                        SaleZoneAreaObjectBE board = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == _boardNumber);

                        if (board != null)
                        {
                            if (board.ServiceTxCanceled || board.ServiceTxSuspended)
                            {
                                serviceTaxPercentage = 0;
                                serviceTaxAmount = 0;
                            }
                        }

                        // Pushes the controller's new totals, the header discount and the service
                        // tax to the summary display. The two literal zeros are passed as given.
                        Function.SetInformation(
                            ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal,
                            ItemsSelectionWT.GetInstance().documentController.VirtualTotalTaxes,
                            ItemsSelectionWT.GetInstance().documentController.HeaderDiscount,
                            GlobalVars.GlobalDiscountPercentage,
                            0m,
                            0m,
                            serviceTaxPercentage,
                            serviceTaxAmount,
                            ItemsSelectionWT.GetInstance().documentController.ItemsCount);
                    }
                    else
                    {
                        // When no lines were chosen, the session references are dropped entirely.
                        GlobalVars.GlobalDictionaryDocumentReferences = null;
                    }
                }

                // Accept is sent only after every step above succeeded.
                Respond(ResponseType.Accept);
                Destroy();
            }
            catch (Exception exception)
            {
                // Any exception is logged and the dialog stays open without sending a response.
                Log.Write(exception);
            }
        }

        private bool ValidateOriginReferenceVoucherUsage()
        {
            // Collects the distinct origin documents of the chosen lines. Without chosen lines the
            // check passes immediately.
            List<Guid> invoiceGuidList = this.relatedLines.DocumentList.Select(x => x.DocumentGuid).Distinct().ToList();
            var voucherProvider = new VoucherProvider();

            if (invoiceGuidList.Count == 0)
            {
                return true;
            }
            
            // Looks up vouchers issued from those documents, using today's date as the reference
            // date.
            List<Voucher> vouchers = voucherProvider.GetForDocuments(invoiceGuidList, DateTime.Now.Date);

            if (vouchers != null && vouchers.Count > 0)
            {
                // Builds one line per voucher from message 46934, showing its identifier and its
                // total and spent values formatted with the voucher currency's mask.
                string docs = string.Join("\n", vouchers.Select(x =>
                    Language.Translate(46934, x.DocumentIdentifier.ToString(), x.TotalValue.ToString(x.Currency.MaskCurrency()), x.SpentValue.ToString(x.Currency.MaskCurrency()))));

                // The save goes on only if the user answers Yes. No vouchers means the check
                // passes.
                return MessageDispatcher.Show(Language.Translate(46933, docs), Constant.ApplicationName,
                           MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes;
            }

            return true;
        }

        protected void OnButtonAddCustomerClicked(XDctrButtonWT button)
        {
            CustomerTempUI customerUI;
            // The customer editor opens prefilled only when a customer is loaded, its VAT is not
            // "999999990" and the user agrees. Otherwise it opens blank.
            if (currentCustomer != null && currentCustomer.Vat != "999999990" &&
                MessageDG.ShowQuestionYesNo(this, Language.Translate(39924), Language.Translate(39925)) ==
                MessageDG.MessageResponse.Yes)
            {
                customerUI = new CustomerTempUI(this, false, currentCustomer);
            }
            else
            {
                customerUI = new CustomerTempUI(this, false);
            }

            // ShowAll returns immediately, so the result arrives through editionDoneEvent. A null
            // result clears currentCustomer without changing the fields.
            customerUI.ShowAll();
            customerUI.editionDoneEvent += delegate(Entity customer)
            {
                this.currentCustomer = customer;
                if (currentCustomer != null) LoadCustomer(currentCustomer);
            };
        }

        protected void OnEntryCustomerNumberKeyRelease(object o, KeyReleaseEventArgs args)
        {
            if ((args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.KP_Enter))
            {
                // The lookup uses the exact, trimmed key. SingleOrDefault throws if two entities
                // share that key.
                Entity customer = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == txtCustomerNumber.Text.Trim());
                // An inactive match shows a warning and keeps the previous customer. A missing
                // match sets currentCustomer to null, and LoadCustomer then blanks the fields.
                if (customer != null && customer.Inactive)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(20524));
                }
                else
                {
                    currentCustomer = customer;
                }

                // Reloading also clears the related documents, even when the customer did not
                // change.
                LoadCustomer(currentCustomer);
            }
        }

        protected void OnEntryCustomerNumberFocusOut(object o, FocusOutEventArgs args)
        {
            // Runs only when a customer is loaded and its key differs from the raw, untrimmed
            // text. An inactive match just writes the warning text to the console.
            if (currentCustomer != null && currentCustomer.KeyId != txtCustomerNumber.Text)
            {
                Entity customer = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == txtCustomerNumber.Text.Trim());
                if (customer != null && customer.Inactive)
                    Console.WriteLine(Language.Translate(20524));
                else
                {
                    currentCustomer = customer;
                }

                LoadCustomer(currentCustomer);
            }
        }

        protected void OnEntryEmployeeNumberKeyRelease(object o, KeyReleaseEventArgs args)
        {
            // Return always triggers the lookup. Keypad Enter triggers it only when the text
            // parses as an integer, because GetInteger returns -1 otherwise.
            if ((args.Event.Key == Gdk.Key.Return) ||
                ((args.Event.Key == Gdk.Key.KP_Enter) && txtEmployeeNumber.GetInteger() != -1))
            {
                currentUser =
                    GlobalVars.GlobalListEmployee.SingleOrDefault(e =>
                        e.Id == txtEmployeeNumber.GetInteger());
                // An unknown number leaves currentUser null and keeps the previously displayed
                // name.
                if (currentUser != null)
                {
                    LoadUser(currentUser, false);
                }
            }
        }

        protected void OnEntryEmployeeNumberChange(object sender, EventArgs e)
        {
            // Any edit of the employee number discards the current user, except for the one change
            // caused by LoadUser after _loaded was raised.
            if (currentUser != null)
            {
                if (!_loaded)
                    ClearUser();
                else
                    _loaded = false;
            }
        }

        protected void OnComboBoxDocumentSerieChange(object sender, EventArgs e)
        {
            // Maps the combo index straight into _listDocSeries, which has the same order as the
            // combo items.
            currentDocumentSerie = _listDocSeries[cmbSerie.Active];
        }

        protected void OnComboBoxDocumentTypeChange(object sender, EventArgs e)
        {
            // Also applies the new type's default series from DicDocDefaultsConfig, when set and
            // present in _listDocSeries, and updates the series combo to match.
            currentDocumentType = _listDocTypes[cmbDocumetType.Active];

            if (IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(currentDocumentType.Id))
            {
                DocDefaultsConfig defaultConfig = IniFile.TerminalConfiguration.DicDocDefaultsConfig[currentDocumentType.Id];
                if (defaultConfig.SerieId != 0)
                {
                    int defaultSerieIndex = _listDocSeries.FindIndex(s => s.Id == defaultConfig.SerieId);
                    if (defaultSerieIndex >= 0)
                    {
                        currentDocumentSerie = _listDocSeries[defaultSerieIndex];
                        cmbSerie.Active = defaultSerieIndex;
                    }
                }
            }

            // The external reference row is shown for "NC" and "ND" and hidden for other types.
            RefreshExternalReferences();
        }

        protected void OnButtonSearchRelatedDocClicked(XDctrButtonWT button)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();

            // The series and type filters are taken from the filter combos when they have a
            // selection. A positive typed number restricts the search to exactly that number.
            if (this.cmbSerieIni.Active >= 0 && this.cmbDocIni.Active >= 0)
            {
                criteria.SeriesId = _listDocSeriesFull[this.cmbSerieIni.Active].Id;
                criteria.TypeId = _listReferenceDocTypes[this.cmbDocIni.Active].Id;
            }
            else if (this.cmbSerieIni.Active >= 0)
            {
                criteria.SeriesId = _listDocSeries[this.cmbSerieIni.Active].Id;
            }
            else if (this.cmbDocIni.Active >= 0)
            {
                criteria.TypeId = _listReferenceDocTypes[this.cmbDocIni.Active].Id;
            }

            if (this.txtNumberIni.GetInteger() > 0)
            {
                criteria.InitialNumber = this.txtNumberIni.GetInteger();
                criteria.FinalNumber = this.txtNumberIni.GetInteger();
            }

            // Documents are searched from the filter date up to the session date.
            criteria.InitialDate = filterCalendar.Value;
            criteria.FinalDate = _xconfig.SessionDate;

            // A customer filter is applied when a customer is loaded and the chosen reference type
            // is not a global document.
            if (currentCustomer != null && this.cmbDocIni.Active >= 0 && !_listReferenceDocTypes[this.cmbDocIni.Active].GlobalDocument)
            {
                criteria.InitialEntity = currentCustomer.KeyId;
                criteria.FinalEntity = currentCustomer.KeyId;
            }

            // Allowed origin invoice types depend on the current type. "NC" accepts "FT", "FR",
            // "ND", "FS" and "VD". "ND" accepts "NC". "FC" accepts "GC". Shipment types and "FT",
            // "FR", "FS" and "VD" accept the listed guide and quote-like codes. Any other type
            // sets no invoice type filter.
            if (currentDocumentType.InvoiceType.Equals("NC"))
            {
                criteria.InvoiceTypes = new List<string> { "FT", "FR", "ND", "FS", "VD" };
            }
            else if (currentDocumentType.InvoiceType.Equals("ND"))
            {
                criteria.InvoiceTypes = new List<string> { "NC" };
            }
            else if (currentDocumentType.InvoiceType.Equals("FC"))
            {
                criteria.InvoiceTypes = new List<string> { "GC" };
            }
            else if (currentDocumentType.IsShipmentDocument() || currentDocumentType.InvoiceType.Equals("FT") || currentDocumentType.InvoiceType.Equals("FR") || currentDocumentType.InvoiceType.Equals("FS") || currentDocumentType.InvoiceType.Equals("VD"))
            {
                criteria.InvoiceTypes = new List<string> { "GT", "GR", "GC", "GD", "GA", "NE", "ORC", "DI", "FPF", "FC" };
            }

            // Only headers the provider reports as unconverted are offered. A null result becomes
            // an empty list.
            tmpDocList = salesDocumentProvider.GetUnconvertedHeaders(criteria);

            if (tmpDocList == null)
            {
                tmpDocList = new List<DocumentHeaderBE>();
            }

            // The picked header is kept in tmpRelatedDoc, which ValidateInvoicePaymentDetails also
            // reads.
            tmpRelatedDoc = null;
            QuickListSearchUI<DocumentHeaderBE> selection = new QuickListSearchUI<DocumentHeaderBE>(this, tmpDocList,
                QuickSearchTypes.DocumentsHeaders, 800, 600);
            tmpRelatedDoc = selection.GetSelectedItem();

            if (tmpRelatedDoc == null)
            {
                return;
            }
            else
            {
                // The same type, series and number cannot be added twice.
                if (this.listRelatedDocs.DocumentList.Any(d =>
                    (d.SerieId == tmpRelatedDoc.SerieId) && (d.Number == tmpRelatedDoc.Number) &&
                    (d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId)))
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43531));
                    return;
                }

                // Updates the Guita payment state before the check below, which reads it together
                // with the headers already listed.
                ProcessInvoiceAndRelatedDocs(this.listRelatedDocs.DocumentList, tmpRelatedDoc);

                if (!ValidateInvoicePaymentDetails())
                    return;

                // A document with MB details is accepted only as the first document, and then
                // blocks every later one. A document without MB details sets the counter to 1,
                // which makes a later MB document fail. For example, documents A (no details) and
                // then B (details) end with B refused.
                if (VerifyDocumentExistMbDetails(tmpRelatedDoc.Guid))
                {
                    if (InvoiceHelperMbwayPaymentDetails.Counter == 0)
                    {
                        InvoiceHelperMbwayPaymentDetails.Counter++;
                        InvoiceHelperMbwayPaymentDetails.VerifySucess = true;
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46080));
                        return;
                    }
                }
                else
                {
                    // VerifySucess marks that an MB document was already accepted.
                    if (InvoiceHelperMbwayPaymentDetails.VerifySucess)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46080));
                        return;
                    }
                    InvoiceHelperMbwayPaymentDetails.Counter = 1;
                }

                XConfigDocumentsTypesBE refrenceDocumentType;

                // When the reference type is known, the header gets its description, key and
                // invoice type, and the type pair must pass the nature check.
                if ((refrenceDocumentType =
                    _listReferenceDocTypes.SingleOrDefault(
                        d => d.Id == tmpRelatedDoc.DocumentTypeId)) != null)
                {
                    tmpRelatedDoc.DocumentTypeDescriptionHolder = refrenceDocumentType.Description;
                    tmpRelatedDoc.DocumentKeyId = refrenceDocumentType.KeyId;
                    tmpRelatedDoc.InvoiceType = refrenceDocumentType.InvoiceType;

                    // The current type must accept the origin type as a reference or conversion
                    // source.
                    if (!DocumentNature.IsInAllowedReferenceOrConversionNatures(currentDocumentType.InvoiceType, refrenceDocumentType.InvoiceType))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46407));
                        return;
                    }
                }

                // A header is listed only when at least one of its lines lands in a grid.
                // Otherwise message 43533 is shown.
                if (AddLinesRelations(tmpRelatedDoc))
                {
                    listRelatedDocs.AddDocument(tmpRelatedDoc);

                    FillReferecesTxt();
                }
                else
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43533));
                    return;
                }
            }
        }

        private void ReloadReferences()
        {
            try
            {
                // Replays the headers saved in the session. Headers whose lines cannot be loaded,
                // or that have no quantity left, are skipped silently.
                if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Count > 0)
                {
                    foreach (DocumentHeaderBE tmpRelatedDoc in  GlobalVars.GlobalListDocRelations)
                    {
                        // The same AddLinesRelations path rebuilds the grids, so quantities
                        // recorded in GlobalDictionaryDocumentReferences reappear in relatedLines.
                        if (AddLinesRelations(tmpRelatedDoc))
                        {
                            listRelatedDocs.AddDocument(tmpRelatedDoc);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void RefreshExternalReferences()
        {
            // With no document type, the row keeps its current visibility. Type codes are compared
            // ignoring case.
            if (currentDocumentType != null)
            {
                if (currentDocumentType.InvoiceType.Equals("NC", StringComparison.InvariantCultureIgnoreCase) ||
                    currentDocumentType.InvoiceType.Equals("ND", StringComparison.InvariantCultureIgnoreCase))
                {
                    hbExternalReference.ShowAll();
                }
                else
                {
                    hbExternalReference.HideAll();
                }
            }
        }

        /// <summary>
        /// Adicona as linhas à DataGrid
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private bool AddLinesRelations(DocumentHeaderBE header)
        {
            // Loads the origin lines, attaches Set children, derives unit prices, and removes
            // quantities already used. It then puts session-referenced quantities in relatedLines
            // and the rest in unRelatedLines. Any exception is logged and reported as false.
            bool retVal = false;

            try
            {
                // References already stored for this document are used below to subtract
                // quantities converted earlier.
                List<DocumentReferenceBE> documentReferences = new DocumentReferenceProvider().GetAllForDocument(header.Guid);
                List<DocumentBodyBE> relationsNewList = new List<DocumentBodyBE>();
                List<DocumentBodyBE> relationsList = new List<DocumentBodyBE>();

                SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
                // Lines are read from "DocumentsBodys" first, then from "DocBodysManual". When
                // neither returns lines, a message is shown and the result is false.
                List<DocumentBodyBE> details = salesDocumentProvider.GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");

                if (details == null)
                {
                    details = salesDocumentProvider.GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocBodysManual");
                }

                if (details == null)
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43535));
                    return false;
                }

                // A non-Set line whose SortLevel equals a Set line's SortLevel becomes that Set's
                // child. The children are then removed from the top-level list, so only the Set
                // line is shown.
                if (details.Any(x => x.ItemType == (int) ItemType.Set))
                {
                    var itemDetailsAux = details.Where(x => x.ItemType == (int) ItemType.Set).ToList();

                    foreach (var item in details)
                    {
                        if (item.ItemType != (int) ItemType.Set)
                        {
                            var father = itemDetailsAux.FirstOrDefault(x => x.SortLevel == item.SortLevel && x.ItemType == (int)ItemType.Set);

                            if (father != null)
                            {
                                father.ChildList.Add(item);
                            }
                        }
                    }

                    foreach (DocumentBodyBE item in itemDetailsAux)
                    {
                        foreach (DocumentBodyBE itemChild in item.ChildList)
                        {
                            details.RemoveAll(x => x.Guid == itemChild.Guid);
                        }
                    }
                }

                foreach (DocumentBodyBE detail in details)
                {
                    if (detail.ItemType == (int)ItemType.Set)
                    {
                        // A Set line's totals are the sums of its children's totals.
                        detail.TotalAmount = detail.ChildList.Sum(x => x.TotalAmount);
                        detail.TotalNetAmount = detail.ChildList.Sum(x => x.TotalNetAmount);
                    }

                    // Unit prices come from the totals, rounded to six places away from zero. For
                    // example, a total of 10 over a quantity of 3 gives 3.333333.
                    detail.RetailPrice =
                        Math.Round((detail.TotalAmount/detail.Quantity), 6, MidpointRounding.AwayFromZero);
                    detail.NetPrice =
                        Math.Round((detail.TotalNetAmount/detail.Quantity), 6, MidpointRounding.AwayFromZero);

                    // The discount fields are zeroed; the derived unit prices already come from
                    // the line totals.
                    detail.DiscountValue = 0;
                    detail.Discount = "0";
                    detail.HeaderDiscountAmount = 0;
                    detail.DiscountPercent1 = 0;
                    detail.DiscountPercent2 = 0;
                    detail.DiscountPercent3 = 0;
                    detail.TotalDiscounts = 0;

                    // Quantities already referenced in stored relations are subtracted. For
                    // example, a line of 10 with 3 already referenced keeps 7.
                    if (documentReferences != null)
                    {
                        decimal qtyUsed = documentReferences.Sum(
                            x =>
                            {
                                if (x.OriginBodyGuid == detail.Guid)
                                    return x.Quantity;
                                else
                                    return 0;
                            });

                        detail.Quantity = detail.Quantity - qtyUsed;
                    }

                    // Quantities referenced in the current session are split off into a clone for
                    // relatedLines and subtracted from the line. Continuing the example, 2 in
                    // session references puts 2 in relatedLines and leaves 5.
                    if (GlobalVars.GlobalDictionaryDocumentReferences != null)
                    {
                        decimal qtyUsed =
                            GlobalVars.GlobalDictionaryDocumentReferences.Values.Sum(
                                x =>
                                {
                                    if (x.OriginBodyGuid == detail.Guid)
                                        return x.Quantity;
                                    else
                                        return 0;
                                });

                        if (qtyUsed > 0)
                        {
                            var clonedDetail = detail.Clone();
                            clonedDetail.Quantity = qtyUsed;
                            DocumentBodyBO.GetInstance().CalculateBody(clonedDetail, true);
                            relationsList.Add(clonedDetail);
                        }

                        detail.Quantity = detail.Quantity - qtyUsed;
                    }

                    // Only lines with a positive remaining quantity are recalculated and offered
                    // in unRelatedLines.
                    if (detail.Quantity > 0)
                    {
                        DocumentBodyBO.GetInstance().CalculateBody(detail, true);

                        // Items with attributes get their attribute values loaded from the origin
                        // line's Guid.
                        if (GlobalVars.GlobalDictionaryItems != null)
                        {
                            if (GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId))
                            {
                                if (GlobalVars.GlobalDictionaryItems[detail.ItemKeyId].AttributeInfo.HasAttributes)
                                {
                                    var provider = new SalesDocumentProvider();
                                    List<ItemAttributeElement> details1 = provider.GetDetailAttributes(detail.Guid);

                                    detail.AttributesInfo = new ItemDocAttributeInfo
                                    {
                                        Attributes = details1
                                    };
                                }
                            }
                        }

                        relationsNewList.Add(detail);
                    }
                }

                bool _result = false;

                // The result is true when either grid received at least one line.
                if (relationsNewList.Count > 0)
                {
                    this.unRelatedLines.DocumentList.AddRange(relationsNewList);
                    this.unRelatedLines.ReConnectData();
                    _result = true;
                }

                if (relationsList.Count > 0)
                {
                    this.relatedLines.DocumentList.AddRange(relationsList);
                    this.relatedLines.ReConnectData();
                    _result = true;
                }

                retVal = _result;
            }
            catch (Exception exception)
            {
                // An exception makes the whole document count as not added.
                Log.Write(exception);
                retVal = false;
            }

            return retVal;
        }

        private void RemoveLinesReference(DocumentHeaderBE header)
        {
            try
            {
                this.unRelatedLines.DocumentList.RemoveAll(x => x.DocumentTypeId == header.DocumentTypeId && x.SerieId == header.SerieId && x.Number == header.Number);
                this.unRelatedLines.ReConnectData();

                this.relatedLines.DocumentList.RemoveAll(x => x.DocumentTypeId == header.DocumentTypeId && x.SerieId == header.SerieId && x.Number == header.Number);
                this.relatedLines.ReConnectData();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveXDown(XDctrButtonWT sender)
        {
            // The numeric keyboard starts at 0. Its OK event converts the double to decimal and
            // moves that quantity, and a value of 0 is ignored by MoveReferenceItemDown.
            MacEmployeeKeyboardWT numberKeyboard = new MacEmployeeKeyboardWT(this,
                Language.Translate(10302), 0);
            // The handler runs only when the keyboard reports OK, so closing it any other way
            // moves nothing.
            numberKeyboard.OnOKClickedEvent += delegate (Double Value)
            {
                decimal qnt = (decimal)Value;

                this.MoveReferenceItemDown(qnt);
            };
        }

        private void MoveXUp(XDctrButtonWT sender)
        {
            // Mirror of MoveXDown that moves the typed quantity from relatedLines back up.
            MacEmployeeKeyboardWT numberKeyboard = new MacEmployeeKeyboardWT(this,
                Language.Translate(10302), 0);
            numberKeyboard.OnOKClickedEvent += delegate (Double Value)
            {
                decimal qnt = (decimal)Value;

                this.MoveReferenceItemUp(qnt);
            };
        }

        private void MoveOneDown(XDctrButtonWT sender)
        {
            try
            {
                // Moves exactly one unit; any exception is logged.
                this.MoveReferenceItemDown(1);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveOneUp(XDctrButtonWT sender)
        {
            try
            {
                this.MoveReferenceItemUp(1);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveLineDown(XDctrButtonWT sender)
        {
            try
            {
                // With no selected line, nothing happens.
                DocumentBodyBE selected = this.unRelatedLines.GetSelectedDocument();

                if (selected != null)
                {
                    DocumentBodyBE itemInList = this.relatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);

                    // When relatedLines already has a line with the same Guid, the quantities are
                    // merged and that line is recalculated. The selected line itself is dropped
                    // from unRelatedLines.
                    if (itemInList != null)
                    {
                        this.unRelatedLines.DocumentList.Remove(selected);
                        this.unRelatedLines.ReConnectData();

                        itemInList.Quantity += selected.Quantity;

                        DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);

                        this.relatedLines.ReConnectData();
                    }
                    else
                    {
                        // Without a match, the same object moves to relatedLines unchanged.
                        this.unRelatedLines.DocumentList.Remove(selected);
                        this.unRelatedLines.ReConnectData();
                        this.relatedLines.DocumentList.Add(selected);
                        this.relatedLines.ReConnectData();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveLineUp(XDctrButtonWT sender)
        {
            try
            {
                // Mirror of MoveLineDown: the selected related line is merged back into the source
                // line with the same Guid, or moved as is.
                DocumentBodyBE selected = this.relatedLines.GetSelectedDocument();

                if (selected != null)
                {
                    DocumentBodyBE itemInList = this.unRelatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);

                    if (itemInList != null)
                    {
                        this.relatedLines.DocumentList.Remove(selected);
                        this.relatedLines.ReConnectData();

                        itemInList.Quantity = itemInList.Quantity + selected.Quantity;

                        DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);

                        this.unRelatedLines.ReConnectData();
                    }
                    else
                    {
                        this.relatedLines.DocumentList.Remove(selected);
                        this.relatedLines.ReConnectData();
                        this.unRelatedLines.DocumentList.Add(selected);
                        this.unRelatedLines.ReConnectData();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveAllDown(XDctrButtonWT sender)
        {
            try
            {
                // Each source line is merged into a destination line with the same Guid or
                // appended. The source grid is cleared only after the loop, so indexes stay valid
                // during it.
                for (int cont = 0; cont < unRelatedLines.RowsCount; cont++)
                {
                    DocumentBodyBE selected = this.unRelatedLines.DocumentList[cont];

                    DocumentBodyBE itemInList = this.relatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);

                    if (itemInList != null)
                    {
                        itemInList.Quantity += selected.Quantity;
                        DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    }
                    else
                    {
                        this.relatedLines.DocumentList.Add(selected);
                    }
                }

                // Both grids are refreshed once at the end.
                this.unRelatedLines.DocumentList.Clear();
                this.unRelatedLines.ReConnectData();

                this.relatedLines.ReConnectData();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        private void MoveAllUp(XDctrButtonWT sender)
        {
            try
            {
                // Mirror of MoveAllDown that sends every chosen line back to unRelatedLines.
                for (int cont = 0; cont < relatedLines.RowsCount; cont++)
                {
                    DocumentBodyBE selected = this.relatedLines.DocumentList[cont];

                    DocumentBodyBE itemInList = this.unRelatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);

                    if (itemInList != null)
                    {
                        itemInList.Quantity += selected.Quantity;
                        DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    }
                    else
                    {
                        this.unRelatedLines.DocumentList.Add(selected);
                    }
                }

                this.relatedLines.DocumentList.Clear();
                this.relatedLines.ReConnectData();

                this.unRelatedLines.ReConnectData();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }

        protected void OnButtonDeleteRelatedDocClicked(XDctrButtonWT button)
        {
            // Acts only when a row is selected. The header is read before RemoveDocument so its
            // Guid can still be used below.
            if (listRelatedDocs.SelectedRow >= 0)
            {
                DocumentHeaderBE header = listRelatedDocs.GetSelectedDocument();

                listRelatedDocs.RemoveDocument();

                if (header != null)
                {
                    // Also removes the header from the session relations when that same object is
                    // present there.
                    if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Contains(header))
                    {
                        GlobalVars.GlobalListDocRelations.Remove(header);
                    }

                    // Lines are removed from both grids by their origin document Guid.
                    this.unRelatedLines.DocumentList.RemoveAll(
                        x => x.DocumentGuid.Equals(header.Guid));
                    this.unRelatedLines.ReConnectData();

                    this.relatedLines.DocumentList.RemoveAll(
                        x => x.DocumentGuid.Equals(header.Guid));
                    this.relatedLines.ReConnectData();

                    // The MB state is reset when the removed document had MB details or when no
                    // document remains. VerifyDocumentExistMbDetails also copies that document's
                    // phone number and transaction Id into the helper.
                    if (VerifyDocumentExistMbDetails(header.Guid) || listRelatedDocs.RowsCount == 0)
                    {
                        InvoiceHelperMbwayPaymentDetails.Counter = 0;
                        InvoiceHelperMbwayPaymentDetails.VerifySucess = false;
                    }

                    // The Guita state is reset on the same conditions, and the lookup stores the
                    // removed document's transaction Id first.
                    if (IsDocumentGuitaDetailsValid(header.Guid) || listRelatedDocs.RowsCount == 0)
                    {
                        InvoiceHelperGuitaPaymentDetails.ResetValues();
                    }
                }

                // The reference summary is rebuilt after every removal.
                FillReferecesTxt();
            }
        }

        protected void OnButtonSaveRelatedDocClicked(XDctrButtonWT button)
        {
            // Adding by number needs both a series and a type selected in the filter.
            if (cmbSerieIni.Active < 0 || cmbDocIni.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14198));
                return;
            }

            if (docHeaderControler == null)
                docHeaderControler = new DocumentHeaderBO();

            if ((_listReferenceDocTypes.Count <= cmbDocIni.Active) || (_listDocSeries.Count <= cmbSerieIni.Active)) return;
            int DocTypeId = _listReferenceDocTypes[cmbDocIni.Active].Id;
            int serieId = _listDocSeries[cmbSerieIni.Active].Id;

            // The chosen reference type must be allowed for the current document type before
            // anything is loaded.
            if (!DocumentNature.IsInAllowedReferenceOrConversionNatures(currentDocumentType.InvoiceType, _listReferenceDocTypes.Find(x => x.Id == DocTypeId)?.InvoiceType))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46407));
                return;
            }

            DocumentHeaderProvider docProvider = new DocumentHeaderProvider();

            tmpRelatedDoc = null;
            // The header is read from "DocumentsHeaders" first, then from "DocHeadersManual",
            // using the typed number, series and type.
            tmpRelatedDoc = docProvider.Get(this.txtNumberIni.GetInteger(), serieId,
                     DocTypeId, "DocumentsHeaders");

            if (tmpRelatedDoc == null)
            {
                tmpRelatedDoc = docProvider.Get(this.txtNumberIni.GetInteger(), serieId,
                     DocTypeId, "DocHeadersManual");
            }

            if (tmpRelatedDoc == null)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43537));
                return;
            }

            //Verifica se o documento carregado já foi usado
            if (this.listRelatedDocs.DocumentList.Any(d => (d.SerieId == tmpRelatedDoc.SerieId) && (d.Number == tmpRelatedDoc.Number) && (d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId)))
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43539));
                return;
            }

            // With no customer loaded, one is built from the header's entity data and shown.
            // Loading it clears any related documents already listed.
            if (currentCustomer == null)
            {
                currentCustomer = new Entity
                {
                    KeyId = tmpRelatedDoc.EntityKeyId,
                    Vat = tmpRelatedDoc.EntityVat,
                    Name = tmpRelatedDoc.EntityDescription,
                    Address = tmpRelatedDoc.EntityAddress,
                    City = tmpRelatedDoc.EntityCity,
                    State = tmpRelatedDoc.EntityState,
                    PostalCode = tmpRelatedDoc.EntityPostalCode,
                    Country = tmpRelatedDoc.EntityCountry
                };

                LoadCustomer(currentCustomer);
            }

            // A VAT that differs from the customer's, ignoring case, is accepted only for global
            // shipment-document types.
            if (!tmpRelatedDoc.EntityVat.Equals(currentCustomer.Vat, StringComparison.InvariantCultureIgnoreCase))
            {
                var docType = _listReferenceDocTypes.FirstOrDefault(x => x.Id == tmpRelatedDoc.DocumentTypeId);
                if (docType == null || !docType.GlobalDocument || !docType.IsShipmentDocument())
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43540));
                    return;
                }
            }

            XConfigDocumentsTypesBE refrenceDocumentType;

            if ((refrenceDocumentType =
                _listReferenceDocTypes.SingleOrDefault(d => d.Id == tmpRelatedDoc.DocumentTypeId)) != null)
            {
                tmpRelatedDoc.DocumentTypeDescriptionHolder = refrenceDocumentType.Description;
                tmpRelatedDoc.DocumentKeyId = refrenceDocumentType.KeyId;
                tmpRelatedDoc.InvoiceType = refrenceDocumentType.InvoiceType;
            }

            // As in the search path, the header is listed only if some of its lines could be
            // placed.
            if (AddLinesRelations(tmpRelatedDoc))
            {
                listRelatedDocs.AddDocument(tmpRelatedDoc);

                FillReferecesTxt();
            }
            else
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43533));
            }

            // The number field is cleared after every attempt that gets this far, successful or
            // not.
            this.txtNumberIni.Text = "";
        }

        private void FillReferecesTxt()
        {
            if (this.txtYourReference != null)
            {
                this.txtYourReference.Text = string.Empty;
                foreach (DocumentHeaderBE doc in listRelatedDocs.DocumentList)
                {
                    // Each document adds "KeyId Serie/Number ". For example, two documents give "A
                    // 1/5 B 2/7 ", with a trailing space.
                    this.txtYourReference.Text = this.txtYourReference.Text + doc.DocumentKeyId + " " + doc.SerieId.ToString() + "/" + doc.Number.ToString() + " ";
                }
            }
        }

        protected void OnButtonLoadClick(XDctrButtonWT button)
        {
            // Offers every stored load/unload place. On Accept, the description, city, postal
            // code, state and country fill the load fields.
            var loadPlaceProvider = new LoadUnloadAddressProvider();
            List<LoadUnloadPlaceBE> l = loadPlaceProvider.GetAll();

            QuickListSearchUI<LoadUnloadPlaceBE> f = new QuickListSearchUI<LoadUnloadPlaceBE>(this, l, QuickSearchTypes.LoadUnloadPlaces, 800, 600);
            if (f.Run() == (int) ResponseType.Accept)
            {
                LoadUnloadPlaceBE selected = f.GetSelectedItem();

                if (selected != null)
                {
                    this.txtLoadPlace.Text = selected.Description;
                    this.txtLoadPlaceCity.Text = selected.City;
                    this.txtLoadPlacePostalcode.Text = selected.PostalCode;
                    this.txtLoadPlaceState.Text = selected.State;
                    this.cbxLoadcountry.Active = Localization.GetCountryIndex(selected.Country);
                }
            }
        }

        protected void OnButtonUnLoadClick(XDctrButtonWT button)
        {
            // Same list for the unload side. On Accept, the description, city, postal code and
            // country fill the unload fields.
            var unloadPlaceProvider = new LoadUnloadAddressProvider();
            List<LoadUnloadPlaceBE> l = unloadPlaceProvider.GetAll();

            QuickListSearchUI<LoadUnloadPlaceBE> f = new QuickListSearchUI<LoadUnloadPlaceBE>(this, l, QuickSearchTypes.LoadUnloadPlaces, 800, 600);
            if (f.Run() == (int) ResponseType.Accept)
            {
                LoadUnloadPlaceBE selected = f.GetSelectedItem();

                if (selected != null)
                {
                    this.txtUnloadPlace.Text = selected.Description;
                    this.txtUnLoadPlaceCity.Text = selected.City;
                    this.txtUnLoadPlacePostalCode.Text = selected.PostalCode;
                    this.cbxUnLoadcountry.Active = Localization.GetCountryIndex(selected.Country);
                }
            }
        }

        private void MoveReferenceItemDown(decimal qnt)
        {
            // A quantity of 0 or no selected line does nothing.
            if (qnt == 0 )
                return;

            DocumentBodyBE selected = this.unRelatedLines.GetSelectedDocument();

            if (selected == null)
                return;

            // The row index is kept so the same row can be selected again after a partial move
            // refreshes the grid.
            int idRow = this.unRelatedLines.SelectedRow;
            DocumentBodyBE itemInList = this.relatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);
                    
            if (itemInList != null)
            {
                // A quantity at or above the line's quantity moves the whole line into the
                // matching related line. For example, asking 7 of a line of 5 moves 5.
                if (qnt >= selected.Quantity)
                {
                    this.unRelatedLines.DocumentList.Remove(selected);
                    this.unRelatedLines.ReConnectData();
                    
                    itemInList.Quantity += selected.Quantity;
                    SetMenuChildQuantity(itemInList, itemInList.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    this.relatedLines.ReConnectData();
                }
                else
                {
                    // A partial move shifts qnt between the two lines with the same Guid. For
                    // example, 2 from 5 leaves 3 below and adds 2 to the related line, and both
                    // are recalculated.
                    selected.Quantity -= qnt;
                    SetMenuChildQuantity(selected, selected.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(selected, true);
                    this.unRelatedLines.ReConnectData();
                    
                    itemInList.Quantity += qnt;
                    SetMenuChildQuantity(itemInList, itemInList.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    this.relatedLines.ReConnectData();
                    this.unRelatedLines.SelectedRow = idRow;
                }
            }
            else
            {
                // Without a matching line, a full move transfers the object itself.
                if (qnt >= selected.Quantity)
                {
                    this.unRelatedLines.DocumentList.Remove(selected);
                    this.unRelatedLines.ReConnectData();
                
                    this.relatedLines.DocumentList.Add(selected);
                    this.relatedLines.ReConnectData();
                }
                else
                {
                    // A partial move without a match creates a clone with cloned children. The
                    // clone gets qnt and the original keeps the rest, for example 5 split into 3
                    // and 2.
                    var clone = selected.Clone();

                    foreach (DocumentBodyBE child in selected.ChildList)
                    {
                        clone.ChildList.Add(child.Clone());
                    }
                    
                    selected.Quantity -= qnt;
                    SetMenuChildQuantity(selected, selected.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(selected, true);
                    this.unRelatedLines.ReConnectData();
                    
                    clone.Quantity = qnt;
                    SetMenuChildQuantity(clone, clone.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(clone, true);
                    
                    this.relatedLines.DocumentList.Add(clone);
                    this.relatedLines.ReConnectData();
                    this.unRelatedLines.SelectedRow = idRow;
                }
            }
        }

        private bool VerifyDocumentExistMbDetails(System.Guid DocumentGuid)
        {
            // A found detail is copied into the MB helper's phone number and transaction Id before
            // returning true.
            PaymentMBWayDetail detail = this.detailsProvider.GetByDocumentGuid(DocumentGuid);

            if (detail!=null)
            {
                InvoiceHelperMbwayPaymentDetails.PhoneNumber = detail.PhoneNumber;
                InvoiceHelperMbwayPaymentDetails.TransactionId = detail.TransactionId;
                return true;
            }

            return false;
        }

        private void MoveReferenceItemUp(decimal qnt)
        {
            // Mirror of MoveReferenceItemDown from relatedLines back to unRelatedLines, with the
            // same zero, full and partial cases.
            if (qnt == 0)
                return;

            DocumentBodyBE selected = this.relatedLines.GetSelectedDocument();

            if (selected == null)
                return;
            
            int idRow = this.relatedLines.SelectedRow;
            DocumentBodyBE itemInList = this.unRelatedLines.DocumentList.FirstOrDefault(x => x.Guid == selected.Guid);

            // With a matching source line, the quantity is merged back. A partial move leaves the
            // rest selected in relatedLines.
            if (itemInList != null)
            {
                if (qnt >= selected.Quantity)
                {
                    this.relatedLines.DocumentList.Remove(selected);
                    this.relatedLines.ReConnectData();
                    
                    itemInList.Quantity = itemInList.Quantity + selected.Quantity;
                    SetMenuChildQuantity(itemInList, itemInList.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    this.unRelatedLines.ReConnectData();
                }
                else
                {
                    selected.Quantity -= qnt;
                    SetMenuChildQuantity(selected, selected.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(selected, true);
                    this.relatedLines.ReConnectData();

                    itemInList.Quantity = itemInList.Quantity + qnt;
                    SetMenuChildQuantity(itemInList, itemInList.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(itemInList, true);
                    this.unRelatedLines.ReConnectData();
                    this.relatedLines.SelectedRow = idRow;
                }
            }
            else
            {
                // Without a match, a full move transfers the object and a partial move splits it
                // into a clone, as in the downward case.
                if (qnt >= selected.Quantity)
                {
                    this.relatedLines.DocumentList.Remove(selected);
                    this.relatedLines.ReConnectData();
                
                    this.unRelatedLines.DocumentList.Add(selected);
                    this.unRelatedLines.ReConnectData();
                }
                else
                {
                    var clone = selected.Clone();
                    foreach (DocumentBodyBE child in selected.ChildList)
                    {
                        clone.ChildList.Add(child.Clone());
                    }
                
                    selected.Quantity -= qnt;
                    SetMenuChildQuantity(selected, selected.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(selected, true);
                    this.relatedLines.ReConnectData();

                    clone.Quantity = qnt;
                    SetMenuChildQuantity(clone, clone.Quantity);
                    DocumentBodyBO.GetInstance().CalculateBody(clone, true);
                    this.unRelatedLines.DocumentList.Add(clone);
                    this.unRelatedLines.ReConnectData();
                    this.relatedLines.SelectedRow = idRow;
                }
            }
        }

        private void SetMenuChildQuantity(DocumentBodyBE documentBody, decimal quantity)
        {
            // Only Set lines have children to update.
            if (documentBody.ItemType != (int)ItemType.Set)
                return;

            // Each child gets the parent's quantity itself, not a multiple of it. For example, a
            // Set of 3 sets every child to 3.
            foreach (DocumentBodyBE child in documentBody.ChildList)
            {
                child.Quantity = quantity;
            }
        }

        private void SetConsumerVatIfEmpty()
        {
            // Applies only to an empty VAT field for clients in Portugal or Angola.
            if (string.IsNullOrEmpty(txtCustomerVAT.Text) && 
                ((SolroMex.ClientCountryCode == (int)CountryCode.Portugal) 
                || (SolroMex.ClientCountryCode == (int)CountryCode.Angola)))
            {
                txtCustomerVAT.Text = "999999990";
            }
        }

        private bool ValidateRelatedDocuments()
        {
            // Returns false at the first related document that fails the nature check. A type not
            // found in the reference list passes null as the origin type.
            foreach(var doc in listRelatedDocs.DocumentList)
            {
                if(!DocumentNature.IsInAllowedReferenceOrConversionNatures(currentDocumentType.InvoiceType, _listReferenceDocTypes.Find(x => x.Id == doc.DocumentTypeId)?.InvoiceType))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsDocumentGuitaDetailsValid(System.Guid documentGuid)
        {
            // A found detail stores its transaction Id in the Guita helper and returns true.
            var guitaDetailsProvider = new GuitaPaymentDetailProvider();
            var details = guitaDetailsProvider.GetByDocumentGuid(documentGuid);

            if (details == null)
                return false;

            InvoiceHelperGuitaPaymentDetails.TransactionId = details.TransactionId;

            return true;
        }

        private void ProcessInvoiceAndRelatedDocs(List<DocumentHeaderBE> listRelatedDocs, DocumentHeaderBE tmpRelatedDoc)
        {
            // Only the first document linked to a credit note is considered. A document without
            // payment details is skipped.
            if (InvoiceHelperGuitaPaymentDetails.Counter == 0 && !listRelatedDocs.Any() && currentDocumentType.InvoiceType == "NC" && tmpRelatedDoc.GetInvoicePaymentDetails.Count > 0 && tmpRelatedDoc.GetInvoicePaymentDetails[0].PaymentMechanism == "GA")
            {
                // Marks the first credit-note reference paid with "GA" as verified and loads its
                // transaction Id. The non-zero Counter then makes ValidateInvoicePaymentDetails
                // refuse later documents.
                InvoiceHelperGuitaPaymentDetails.Counter++;
                InvoiceHelperGuitaPaymentDetails.IsVerificationSuccessful = true;
                IsDocumentGuitaDetailsValid(tmpRelatedDoc.Guid);
            }
        }

        private bool ValidateInvoicePaymentDetails()
        {
            // The check applies only when the first listed document has payment details. A new
            // document is then refused if its first payment mechanism is "GA" or a Guita reference
            // was already recorded. The very first document always passes, because the list is
            // still empty.
            if (listRelatedDocs.DocumentList.Count > 0 && listRelatedDocs.DocumentList[0].GetInvoicePaymentDetails.Count > 0)
            {
                if ((tmpRelatedDoc.GetInvoicePaymentDetails.Count > 0 && tmpRelatedDoc.GetInvoicePaymentDetails[0].PaymentMechanism == "GA") || 
                 InvoiceHelperGuitaPaymentDetails.Counter != 0)
                {
                    MessageDG.ShowExclamation(
                        this, Constant.ApplicationName, Language.Translate(46351));
                    return false;
                }
            }
            return true;
        }
        #endregion Eventos
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            // The button is disabled first and re-enabled only for a focused widget whose exact
            // runtime type is one of the four listed. Subclasses of these types do not match, and
            // currentFocusedObject keeps its previous value.
            this.btKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
            {
                currentFocusedObject = sender;
                this.btKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                currentFocusedObject = sender;
                this.btKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                this.btKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                this.btKeyboard.Sensitive = true;
            }
        }

        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            // Does nothing when no text widget was recorded. Other widget types fall through
            // without opening a keyboard.
            if (currentFocusedObject != null)
            {
                keyboard = null;
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentFocusedObject as EntryXD;
                    // Integer entries use the numeric keyboard, and its RunInt result becomes the
                    // entry's EditValue.
                    if (entry.Format == EntryXD.FormatType.Integer)
                    {
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "Ref", false);
                        entry.EditValue = numericKeyboard.RunInt();
                    }
                    else
                    {
                        // Other entries use the full keyboard. On Enter, the entry name decides
                        // the follow-up: "CustomerNumber" reloads the customer, and
                        // "EmployeeNumber" with a parsable number reloads the employee without
                        // rewriting the number.
                        keyboard = new KeyboardWT(this, ref entry);
                        keyboard.OnEnterKeyPress += delegate
                        {
                            // This lookup has no inactive-customer check, unlike the key handler,
                            // and a missing key blanks the fields.
                            if (entry.Name == "CustomerNumber")
                            {
                                currentCustomer = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == txtCustomerNumber.Text.Trim());

                                LoadCustomer(currentCustomer);
                            }
                            if (entry.Name == "EmployeeNumber" && txtEmployeeNumber.GetInteger() != -1)
                            {
                                currentUser =
                                    GlobalVars.GlobalListEmployee.SingleOrDefault(e =>
                                        e.Id == txtEmployeeNumber.GetInteger());
                                if (currentUser != null)
                                {
                                    LoadUser(currentUser, false);
                                }
                            }
                        };
                    }
                    ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView tv = currentFocusedObject as TextView;
                    // The text view gets a modal full keyboard; no Enter hook is attached.
                    keyboard = new KeyboardWT(this, ref tv, false, true);
                    keyboard.Modal = true;
                }
            }
        }
        #endregion
    }
}
