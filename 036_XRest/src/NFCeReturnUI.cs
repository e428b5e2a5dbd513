/*
 * A modal GTK dialog that gathers the header data for a sales document before it is issued: type,
 * series, date, customer, employee, CFOP, load and unload places, and references to earlier
 * documents. The constructor runs three steps in a fixed order. LoadVars fills the lists and
 * current selections, MyBuild creates the widgets from them, and LoadEvents wires the handlers to
 * those widgets. Reference documents are found by search or by number, and AddLinesRelations
 * splits their lines between an unrelated grid and a related grid, where the move buttons shift
 * quantities. On save the choices go into GlobalVars, and the related lines are cloned into the
 * main document through ItemsSelectionWT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using System.Text.RegularExpressions;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using static RalnoRa.Utils.Localization;
using Widget = Gtk.Widget;


namespace XRest
{
	/// <summary>
	/// A Gtk.Dialog subclass that ends in one of two ways. Save responds ResponseType.Accept and
	/// exit responds ResponseType.Cancel, and both destroy the dialog themselves. A caller
	/// therefore reads the outcome from the GlobalVars values that save fills in, not from this
	/// object's fields.
	/// </summary>
	public class NFCeReturnUI : Gtk.Dialog
	{
		/// <summary>
		/// Side notebook holding the related-documents tab. Its SwitchPage handler drives
		/// nbReferences.
		/// </summary>
		private NotebookXD nbExtraInfo;
		/// <summary>
		/// Notebook with the observation text tab and the line-referencing tab. The line tab stacks
		/// unRelatedLines, the move-button row and relatedLines.
		/// </summary>
		private NotebookXD nbReferences;

		/// <summary>
		/// Row of line-move controls. RefreshHBoxMoveButtons empties and repacks it whenever the
		/// arrow or the CFOP widget changes.
		/// </summary>
		private Gtk.HBox hBoxMoveButtons;
		/// <summary>
		/// Leading spacer in the move row. Its padding is _hBoxFillMoveButtonsSize, or half of that
		/// while the CFOP combo takes the place of the CFOP button, so the wider combo still fits.
		/// </summary>
		private Gtk.HBox hBoxFillMoveButtons;
		private XDctrButtonWT btnMoveQnt;
		private XDctrButtonWT btnMoveOne;
		private XDctrButtonWT btnMoveLine;
		private XDctrButtonWT btnMoveAll;
		/// <summary>
		/// Pressing it swaps itself for comboBoxCFOPFromItem in the move row. Picking a code in the
		/// combo swaps the button back.
		/// </summary>
		private XDctrButtonWT btnCFOPFromItem;
		/// <summary>
		/// Arrow images show the move direction: down when the unrelated grid has focus, up when
		/// the related grid does.
		/// </summary>
		private Gtk.Image arrowDown;
		private Gtk.Image arrowUp;
		private int _hBoxFillMoveButtonsSize = ViewUtils.scale (100);

		/// <summary>
		/// Headers of the documents referenced so far. On save it becomes
		/// GlobalVars.GlobalListDocRelations, and FillReferecesTxt reads it to build the reference
		/// text.
		/// </summary>
		private DataGridList<DocumentHeaderBE> listRelatedDocs;
		/// <summary>
		/// Lines of the referenced documents that are still available and are not yet chosen for
		/// the new document.
		/// </summary>
		private DataGridList<ExtendedDocumentBodyBE> unRelatedLines;
		/// <summary>
		/// Lines chosen to be referenced. Only this grid feeds the CFOP check in HasInvalidFields
		/// and the bodies added to the main document on save.
		/// </summary>
		private DataGridList<ExtendedDocumentBodyBE> relatedLines;

		private int _WinWidth = ViewUtils.scale (1024);
		private int _WinHeight = ViewUtils.scaleHeight (768);

		private Gtk.VBox mainVbox;
		private Gtk.HBox hboxBasicData;
		private Gtk.HBox UpHBox;
		private Gtk.HBox DownHBox;
		private Gtk.HBox buttonHBox;

		/// <summary>
		/// Each spec is a comma-separated string. The second field names a property read from the
		/// row type, for example DocumentTypeDescriptionHolder or Number on DocumentHeaderBE. The
		/// third field gives the alignment.
		/// </summary>
		private	string[] headersRelatedColumns = { Language.Translate (5041) + ",DocumentTypeDescriptionHolder,left" , 
			Language.Translate (10449) + ",SerieId,right" , 
			Language.Translate (102) + ",Number,right",
			Language.Translate (13016) + ",CreationDateDate,left" };
		/// <summary>
		/// Shared by both line grids. The property names ItemKeyId, ItemDescription, CFOP,
		/// Quantity, RetailPrice and TotalAmount must exist on ExtendedDocumentBodyBE, which is why
		/// that wrapper exposes them. N3 and N2 are the numeric formats for quantity and amounts.
		/// </summary>
		private string[] relatedLinesColumns = { Language.Translate (14181) + ",ItemKeyId,left" , Language.Translate (20057) + ",ItemDescription,left",
			"CFOP,CFOP,right, 60",
			Language.Translate (10302) + ",Quantity,right,0,N3",
			Language.Translate (10760) + ",RetailPrice,right,0,N2",
			Language.Translate (10752) + ",TotalAmount,right,0,N2" };

		/// <summary>
		/// All four calendars, and filterCalendar, start at DateTime.Now in MyBuild. The
		/// constructor then overwrites them with the session date when a configuration is found.
		/// </summary>
		private XDctrDateCalendarWT calDocDate;
		private XDctrDateCalendarWT calStockDate;
		private XDctrDateCalendarWT calLoadDate;
		private XDctrDateCalendarWT calUnloadDate;


		private XDctrButtonWT btAddCustomer;
		private XDctrButtonWT btCustomerSearch;
		private XDctrButtonWT btEmployeeSearch;
		private XDctrButtonWT btZoneSearch;
		private XDctrButtonWT btKeyboard;
		private XDctrButtonWT btSave;
		private XDctrButtonWT btExist;
		private XDctrButtonWT btSaveRelatedDoc;
		private XDctrButtonWT btDeleteRelatedDoc;
		private XDctrButtonWT btSearchRelatedDoc;
		private XDctrButtonWT btLoadAddress;
		private XDctrButtonWT btUnlodadAddress;
		
		private Gtk.ComboBox cmbSerie;
		private Gtk.ComboBox cmbDocumetType;
		private Gtk.ComboBox cmbLoadHour;
		private Gtk.ComboBox cmbUnloadHour;
		/// <summary>
		/// Together with cmbSerieIni, txtNumberIni and filterCalendar, this forms the criteria row
		/// used both to search for a reference document and to add one by exact number.
		/// </summary>
		private Gtk.ComboBox cmbDocIni;
		private Gtk.ComboBox cmbSerieIni;

		private XDctrDateCalendarWT filterCalendar;

		private Gtk.TextView txvObservation;

		private EntryXD txtCustomerNumber;
		private EntryXD txtCustomerName;
		private EntryXD txtCustomerAddress;
		private EntryXD txtCustomerPostalCode;
		private EntryXD txtCustomerState;
		private EntryXD txtCustomerVAT;

		private EntryXD txtEmployeeNumber;
		private EntryXD txtEmployeeName;

		private EntryXD txtZoneId;
		private EntryXD txtZoneDescription;

		private EntryXD txtYourReference;
		private EntryXD txtMatricula;


		private EntryXD txtLoadPlace;
		private EntryXD txtLoadPlaceCity;
		private EntryXD txtLoadPlacePostalcode;
		private Gtk.ComboBox cbxLoadcountry;

		private EntryXD txtUnloadPlace;
		private EntryXD txtUnLoadPlaceCity;
		private EntryXD txtUnLoadPlacePostalcode;
		private Gtk.ComboBox cbxUnLoadcountry;

		private EntryXD txtNumberIni;

		/// <summary>
		/// Maps country key to display name. The country combos show only the values, so the save
		/// code maps a selected name back to its key with FirstOrDefault on Value.
		/// </summary>
		private Dictionary<string, string> countryDic;

		/// <summary>
		/// Sets one CFOP on every line in both grids at once.
		/// </summary>
		Gtk.ComboBox cmbCFOP;
		/// <summary>
		/// Sets the CFOP of the single selected line. Index 0 is a prompt entry that does not parse
		/// as a number.
		/// </summary>
		Gtk.ComboBox comboBoxCFOPFromItem;
		EntryXD entryRefNumber;
		Gtk.HBox hbExternalReference;

		/// <summary>
		/// One-shot flag for OnEntryEmployeeNumberChange. Code that fills txtEmployeeNumber sets it
		/// to true first. The Changed event that follows then only resets the flag instead of
		/// clearing currentUser.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Result of the last reference search. Kept so the selection dialog has a list, and set to
		/// null by ClearRelatedDocuments.
		/// </summary>
		private List<DocumentHeaderBE> tmpDocList;
		/// <summary>
		/// _listDocSeries feeds cmbSerie and _listDocSeriesFull feeds cmbSerieIni. A combo's Active
		/// value is used as an index into its list, so each list must stay in the same order as its
		/// display array.
		/// </summary>
		private List<XConfigDocumentsSeriesBE> _listDocSeries;
		private List<XConfigDocumentsSeriesBE> _listDocSeriesFull;
		/// <summary>
		/// _listDocTypes holds the types the new document may take. _listReferenceDocTypes also
		/// admits DocumentType 1, so those documents can be referenced even though they cannot be
		/// issued here.
		/// </summary>
		private List<XConfigDocumentsTypesBE> _listDocTypes;
		private List<XConfigDocumentsTypesBE> _listReferenceDocTypes;

		private string[] arrayReferenceDocTypes;
		private string[] arrayDocTypes;
		private string[] arraySeries;
		private string[] arraySeriesFull;

		/// <summary>
		/// Combo positions worked out in LoadVars before the widgets exist. MyBuild applies them to
		/// cmbSerie and cmbDocumetType.
		/// </summary>
		private int tempSelectedSerie;
		private int tempSelectedDocType;
		private Int32 _boardNumber;

		private UserBE currentUser;
		private Entity currentCustomer;
		private DocumentHeaderBE tmpRelatedDoc;
		private XConfigDocumentsTypesBE currentDocumentType;
		private XConfigDocumentsSeriesBE currentDocumentSerie;
		/// <summary>
		/// Created lazily by OnButtonSaveRelatedDocClicked and not read anywhere else in this
		/// class.
		/// </summary>
		private DocumentHeaderBO docHeaderControler;

		/// <summary>
		/// The board's record for GlobalVars.GlobalBoardNumber, loaded in LoadVars. It prefills the
		/// observation text, and save updates it or creates it.
		/// </summary>
		private SaleZoneAreaObjectBE saleZoneAreaObject;
		private XConfigBE _xconfig;
		/// <summary>
		/// Invoice types NC and ND give Single relations and every other type gives Related. Save
		/// stamps the value on each DocumentReferenceBE it builds.
		/// </summary>
		private DocumentRelationType DocumentRelationType {
			get {
				DocumentRelationType docType = DocumentRelationType.Related;
				if (currentDocumentType != null) {
					if (currentDocumentType.InvoiceType.Equals ("NC") || currentDocumentType.InvoiceType.Equals ("ND")) {
						docType = DocumentRelationType.Single;
					}
				}
				return docType;
			}
		}
		/// <summary>
		/// Starts from the concatenated string in GlobalVars.GlobalDocRef. For NC and ND documents,
		/// save fills in Number and CreationDate and writes the string back only when the key
		/// reports IsValid.
		/// </summary>
		private CommonStructures.ExternalDocumentPrimaryKey _externalDocumentPrimaryKey;
		/// <summary>
		/// Last focused text widget, recorded by ActivateKeyboard and read by OpenKeyboard to
		/// decide what the on-screen keyboard edits.
		/// </summary>
		private object currentFocusedObject;

		private KeyboardWT keyboard;


		/// <summary>
		/// The order LoadVars, MyBuild, LoadEvents is required. MyBuild reads the arrays, indices,
		/// currentUser and currentCustomer that LoadVars sets. LoadEvents attaches handlers to
		/// widgets that only exist after MyBuild.
		/// </summary>
		public NFCeReturnUI (Gtk.Window parentWin)
		{
			Title = "Dados do Documento";
			Decorated = false;
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parentWin;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			LoadVars ();
			MyBuild ();
			LoadEvents ();

			// Runs after MyBuild because it overwrites the calendar values set there. It also
			// stores the configuration in GlobalVars.GlobalXConfigBE, which OnButtonSaveClicked
			// reads for UseTransportationWS.
			XConfigMemoryHelper xconfigM = new XConfigMemoryHelper ();
			_xconfig = xconfigM.Get (IniFile.ConfigID);

			if (_xconfig != null) {
				GlobalVars.GlobalXConfigBE = _xconfig;

				calDocDate.Value = _xconfig.SessionDate;
				calStockDate.Value = _xconfig.SessionDate;
				calLoadDate.Value = _xconfig.SessionDate;
				calUnloadDate.Value = _xconfig.SessionDate;
				filterCalendar.Value = _xconfig.SessionDate;
			} else {
				calDocDate.Value = DateTime.Now;
				calStockDate.Value = DateTime.Now;
				calLoadDate.Value = DateTime.Now;
				calUnloadDate.Value = DateTime.Now;
				filterCalendar.Value = DateTime.Now;
			}
		}

		/// <summary>
		/// Builds the whole layout top to bottom: the basic-data row, an upper area with employee,
		/// zone, reference and CFOP on the left and customer details on the right, and a lower area
		/// with the two notebooks. The button bar comes last. Widgets are filled straight from
		/// currentCustomer and currentUser, so LoadVars must have run.
		/// </summary>
		private void MyBuild ()
		{
			//Buid Main
			this.SetSizeRequest (_WinWidth, _WinHeight);

			Fixed backgroundFix = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (backgroundFix, _WinWidth, _WinHeight);

			this.Add (backgroundFix);

			mainVbox = new Gtk.VBox (false, 6);
			mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight (15);
			mainVbox.WidthRequest = _WinWidth;
			mainVbox.HeightRequest = _WinHeight;
			backgroundFix.Put (mainVbox, 0, 0);

			/*
			* Building Main Parameters
			*/

			hboxBasicData = new Gtk.HBox (false, 6);
			mainVbox.PackStart (hboxBasicData, false, false, 0);


			// The combo is built from arrayDocTypes, so position i matches _listDocTypes[i]. The
			// Changed handler relies on that match.
			cmbDocumetType = new Gtk.ComboBox (arrayDocTypes);
			cmbDocumetType.Active = tempSelectedDocType;
			cmbDocumetType.WidthRequest = ViewUtils.scale (75);
			hboxBasicData.PackStart (cmbDocumetType, true, true, 0);

			cmbSerie = new Gtk.ComboBox (arraySeries);
			cmbSerie.Active = tempSelectedSerie;
			cmbSerie.WidthRequest = ViewUtils.scale (60);
			hboxBasicData.PackStart (cmbSerie, true, true, 0);

			calDocDate = new XDctrDateCalendarWT ();
			calDocDate.Value = DateTime.Now;
			calDocDate.WidthRequest = ViewUtils.scale (75);
			hboxBasicData.PackStart (calDocDate, true, true, 0);

			Gtk.Label lblCustomer = new Gtk.Label (Language.Translate(10314));
			SkinUtilsUI.Font.SetLabelFont (lblCustomer);

			hboxBasicData.PackStart (lblCustomer, false, false, 0);

			txtCustomerNumber = new EntryXD ();
			// OpenKeyboard's enter handler checks this exact Name to know it must look the
			// customer up again.
			txtCustomerNumber.Name = "CustomerNumber";
			txtCustomerNumber.FontSize = ViewUtils.scaleHeight (15);
			// Shows the customer's key when one was loaded, otherwise nothing.
			txtCustomerNumber.Text = ( currentCustomer != null ) ? currentCustomer.KeyId : "";
			txtCustomerNumber.WidthRequest = ViewUtils.scale (80);
			// Every editable entry routes FocusInEvent to ActivateKeyboard, which enables the
			// on-screen keyboard button and records the entry as its target.
			txtCustomerNumber.FocusInEvent += ActivateKeyboard;
			hboxBasicData.PackStart (txtCustomerNumber, true, true, 0);

			btCustomerSearch = new XDctrButtonWT (ButtonType.Search);
			hboxBasicData.PackStart (btCustomerSearch, false, false, 0);

			btAddCustomer = new XDctrButtonWT (ButtonType.Add);
			hboxBasicData.PackStart (btAddCustomer, false, false, 0);

			mainVbox.PackStart (new Gtk.HSeparator (), false, false, 0);


			/*
			* Building Extra Parameters
			*/

			UpHBox = new Gtk.HBox (false, 6);
			mainVbox.PackStart (UpHBox, false, false, 0);

			// ++++++++++ Left Area
			Gtk.VBox leftVbox = new Gtk.VBox (false, 6);
			UpHBox.PackStart (leftVbox, true, true, 7);

			Gtk.HBox HBDocDate = new Gtk.HBox (false, 6);
			leftVbox.PackStart (HBDocDate, false, false, 0);

			Gtk.Label lblDocDate = new Gtk.Label (Language.Translate(32185));
			SkinUtilsUI.Font.SetLabelFont (lblDocDate);
			lblDocDate.Xalign = 0;
			lblDocDate.WidthRequest = ViewUtils.scale (100);
			HBDocDate.PackStart (lblDocDate, false, false, 0);

			calStockDate = new XDctrDateCalendarWT ();
			calStockDate.Value = DateTime.Now;
			HBDocDate.PackStart (calStockDate, true, true, 0);


			Gtk.HBox hboxEmployee = new Gtk.HBox (false, 6);
			leftVbox.PackStart (hboxEmployee, false, false, 0);

			Gtk.Label lblEmployee = new Gtk.Label (Language.Translate(14080));
			SkinUtilsUI.Font.SetLabelFont (lblEmployee);
			lblEmployee.WidthRequest = ViewUtils.scale (100);
			lblEmployee.Xalign = 0;

			hboxEmployee.PackStart (lblEmployee, false, false, 0);

			txtEmployeeNumber = new EntryXD ();
			// Name checked by OpenKeyboard to reload the employee after keyboard entry.
			txtEmployeeNumber.Name = "EmployeeNumber";
			txtEmployeeNumber.Format = EntryXD.FormatType.Integer;
			txtEmployeeNumber.FontSize = ViewUtils.scaleHeight (15);
			txtEmployeeNumber.HeightRequest = ViewUtils.scaleHeight (35);
			txtEmployeeNumber.WidthRequest = ViewUtils.scale (50);
			// LoadVars replaces a missing employee with an empty UserBE, so currentUser is never
			// null here. An Id of 0 leaves both employee fields blank.
			txtEmployeeNumber.Text = ( currentUser.Id != 0 ) ? currentUser.Id.ToString() : "";
			hboxEmployee.PackStart (txtEmployeeNumber, false, false, 0);
			txtEmployeeNumber.FocusInEvent += ActivateKeyboard;

			txtEmployeeName = new EntryXD ();
			txtEmployeeName.FontSize = ViewUtils.scaleHeight (15);
			txtEmployeeName.HeightRequest = ViewUtils.scaleHeight (35);
			txtEmployeeName.Text = ( currentUser.Id != 0 ) ? currentUser.Name : "";
			hboxEmployee.PackStart (txtEmployeeName, true, true, 0);

			btEmployeeSearch = new XDctrButtonWT (ButtonType.Search);
			btEmployeeSearch.HeightRequest = ViewUtils.scaleHeight (35);
			hboxEmployee.PackStart (btEmployeeSearch, false, false, 0);


			Gtk.HBox hboxZone = new Gtk.HBox (false, 6);
			leftVbox.PackStart (hboxZone, false, false, 0);

			Gtk.Label lblZone = new Gtk.Label (Language.Translate(4224));
			SkinUtilsUI.Font.SetLabelFont (lblZone);
			lblZone.WidthRequest = ViewUtils.scale (100);
			lblZone.Xalign = 0;
			hboxZone.PackStart (lblZone, false, false, 0);

			txtZoneId = new EntryXD ();
			txtZoneId.Format = EntryXD.FormatType.Integer;
			txtZoneId.FontSize = ViewUtils.scaleHeight (15);
			txtZoneId.HeightRequest = ViewUtils.scaleHeight (35);
			txtZoneId.WidthRequest = ViewUtils.scale (50);
			txtZoneId.Sensitive = false;
			hboxZone.PackStart (txtZoneId, false, false, 0);
			txtZoneId.FocusInEvent += ActivateKeyboard;

			txtZoneDescription = new EntryXD ();
			txtZoneDescription.FontSize = ViewUtils.scaleHeight (15);
			txtZoneDescription.HeightRequest = ViewUtils.scaleHeight (35);
			txtZoneDescription.Sensitive = false;
			hboxZone.PackStart (txtZoneDescription, true, true, 0);
			txtZoneDescription.FocusInEvent += ActivateKeyboard;


			btZoneSearch = new XDctrButtonWT (ButtonType.Search);
			btZoneSearch.HeightRequest = ViewUtils.scaleHeight (35);
			btZoneSearch.Sensitive = false;
			hboxZone.PackStart (btZoneSearch, false, false, 0);

			Gtk.HBox HBYourReference = new Gtk.HBox (false, 6);
			leftVbox.PackStart (HBYourReference, false, false, 0);

			Gtk.Label lblYourReference = new Gtk.Label (Language.Translate(32024));
			SkinUtilsUI.Font.SetLabelFont (lblYourReference);
			lblYourReference.WidthRequest = ViewUtils.scale (100);
			lblYourReference.Xalign = 0;

			HBYourReference.PackStart (lblYourReference, false, false, 0);

			txtYourReference = new EntryXD ();
			txtYourReference.Text = "";
			txtYourReference.FontSize = ViewUtils.scaleHeight (15);
			txtYourReference.HeightRequest = ViewUtils.scaleHeight (35);
			// Read-only. FillReferecesTxt fills it from the referenced headers.
			txtYourReference.Sensitive = false;
			HBYourReference.PackStart (txtYourReference, true, true, 0);

			txtYourReference.FocusInEvent += ActivateKeyboard;

			// New Stuff //
			Gtk.HBox hbCfop = new Gtk.HBox (false, 6);
			leftVbox.PackStart (hbCfop, false, false, 0);

			Gtk.Label cfopLabel = new Gtk.Label ("CFOP");
			SkinUtilsUI.Font.SetLabelFont (cfopLabel);
			cfopLabel.WidthRequest = ViewUtils.scale (100);
			cfopLabel.Xalign = 0;
			hbCfop.PackStart (cfopLabel, false, false, 0);

			// Items are "code – description", joined with an en dash. OnComboBoxCFOP_Changed
			// splits on the same character. An item "1234 – text" gives "1234 " before the dash,
			// which trims and parses to 1234.
			cmbCFOP = new ComboBox (FiscalTaxesBrazilManager.GetCfopList ().Select (x => x.Item1.ToString () + " – " + x.Item2).ToArray ());
			cmbCFOP.WidthRequest = ViewUtils.scale (150);
			hbCfop.PackStart (cmbCFOP, true, true, 0);

			// Only digits are accepted. On save, a value above zero becomes the Number of the
			// external document key for NC and ND documents.
			entryRefNumber = new EntryXD ();
			entryRefNumber.Format = EntryXD.FormatType.Integer;
			entryRefNumber.WidthRequest = ViewUtils.scale (55);
			entryRefNumber.Text = string.Empty;

			hbExternalReference = new HBox (false, 6);
			Gtk.Label hbExternalLabel = new Gtk.Label (Language.Translate(39450));
			hbExternalLabel.WidthRequest = ViewUtils.scale(100);
			hbExternalLabel.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(hbExternalLabel);

			leftVbox.PackStart(hbExternalReference, false, false, 0);
			hbExternalReference.PackStart (hbExternalLabel, false, false, 0);
			hbExternalReference.PackStart(entryRefNumber, true, true, 0);
			leftVbox.PackStart(hbExternalReference, false, false, 0);
			// ------- //

			UpHBox.PackStart (new Gtk.VSeparator (), false, false, 0);

			// ++++++++++ Right Area
			Gtk.VBox rightVbox = new Gtk.VBox (false, 6);
			UpHBox.PackStart (rightVbox, true, true, 0);

			Gtk.HBox HBCustName = new Gtk.HBox (false, 6);
			rightVbox.PackStart (HBCustName, false, false, 0);

			Gtk.Label lblCustName = new Gtk.Label (Language.Translate(103));
			SkinUtilsUI.Font.SetLabelFont (lblCustName);
			lblCustName.Xalign = 0;
			lblCustName.WidthRequest = ViewUtils.scale (80);
			HBCustName.PackStart (lblCustName, false, false, 0);

			txtCustomerName = new EntryXD ();
			txtCustomerName.FontSize = ViewUtils.scaleHeight (15);
			txtCustomerName.HeightRequest = ViewUtils.scaleHeight (35);
			txtCustomerName.Text = ( currentCustomer != null ) ? currentCustomer.Name : "";
			HBCustName.PackStart (txtCustomerName, true, true, 0);
			txtCustomerName.FocusInEvent += ActivateKeyboard;

			Gtk.HBox HBAddress = new Gtk.HBox (false, 6);
			rightVbox.PackStart (HBAddress, false, false, 0);

			Gtk.Label lblCustAddress = new Gtk.Label (Language.Translate(2504));			
			SkinUtilsUI.Font.SetLabelFont (lblCustAddress);
			lblCustAddress.Xalign = 0;
			lblCustAddress.WidthRequest = ViewUtils.scale (80);
			HBAddress.PackStart (lblCustAddress, false, false, 0);

			txtCustomerAddress = new EntryXD ();
			txtCustomerAddress.FontSize = ViewUtils.scaleHeight (15);
			txtCustomerAddress.HeightRequest = ViewUtils.scaleHeight (35);
			txtCustomerAddress.Text = ( currentCustomer != null ) ? currentCustomer.Address : "";
			HBAddress.PackStart (txtCustomerAddress, true, true, 0);
			txtCustomerAddress.FocusInEvent += ActivateKeyboard;

			Gtk.HBox HBLocation = new Gtk.HBox (false, 6);
			rightVbox.PackStart (HBLocation, false, false, 0);

			Gtk.Label lblCustCity = new Gtk.Label (Language.Translate(4259));
			SkinUtilsUI.Font.SetLabelFont (lblCustCity);
			lblCustCity.Xalign = 0;
			lblCustCity.WidthRequest = ViewUtils.scale (80);
			HBLocation.PackStart (lblCustCity, false, false, 0);

			txtCustomerPostalCode = new EntryXD ();
			txtCustomerPostalCode.FontSize = ViewUtils.scaleHeight (15);
			txtCustomerPostalCode.HeightRequest = ViewUtils.scaleHeight (35);
			txtCustomerPostalCode.WidthRequest = ViewUtils.scale (100);
			txtCustomerPostalCode.Text = ( currentCustomer != null ) ? currentCustomer.PostalCode : "";
			HBLocation.PackStart (txtCustomerPostalCode, false, false, 0);
			txtCustomerPostalCode.FocusInEvent += ActivateKeyboard;

			txtCustomerState = new EntryXD ();
			txtCustomerState.FontSize = ViewUtils.scaleHeight (15);
			txtCustomerState.HeightRequest = ViewUtils.scaleHeight (35);
			txtCustomerState.Text = ( currentCustomer != null ) ? currentCustomer.State : "";
			HBLocation.PackStart (txtCustomerState, true, true, 0);
			txtCustomerState.FocusInEvent += ActivateKeyboard;


			Gtk.HBox HBVAT = new Gtk.HBox (false, 6);
			rightVbox.PackStart (HBVAT, false, false, 0);

			Gtk.Label lblCustVAT = new Gtk.Label (Language.Translate(2513));
			SkinUtilsUI.Font.SetLabelFont (lblCustVAT);
			lblCustVAT.Xalign = 0;
			lblCustVAT.WidthRequest = ViewUtils.scale (80);
			HBVAT.PackStart (lblCustVAT, false, false, 0);

			txtCustomerVAT = new EntryXD ();
			txtCustomerVAT.FontSize = ViewUtils.scaleHeight (15);
			txtCustomerVAT.HeightRequest = ViewUtils.scaleHeight (35);
			txtCustomerVAT.Text = ( currentCustomer != null ) ? currentCustomer.Vat : "";
			HBVAT.PackStart (txtCustomerVAT, true, true, 0);
			txtCustomerVAT.FocusInEvent += ActivateKeyboard;
			txtCustomerVAT.KeyReleaseEvent += txtCustomerVAT_KeyReleaseEvent;


			mainVbox.PackStart (new Gtk.HSeparator (), false, false, 0);

			// ++++++++++ Down Area
			DownHBox = new Gtk.HBox (false, 6);
			mainVbox.PackStart (DownHBox, true, true, 0);

			/*
			*   Notebook for Extra Tabs
			*/

			nbExtraInfo = new NotebookXD ();
			// Choosing page index 2 of the side notebook also moves the references notebook to its
			// second tab, the line grids, so both halves show the same step.
			nbExtraInfo.SwitchPage += delegate(object o, int page) {
				if (page == 2) {
					nbReferences.CurrentTab = 1;
				}
			};
			nbExtraInfo.WidthRequest = 320;
			nbExtraInfo.BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			DownHBox.PackStart (nbExtraInfo, true, true, 0);

			// -- Notebook Tab 1 -- Others
			Gtk.VBox others = new Gtk.VBox (false, 6);
			others.BorderWidth = 6;


			Gtk.HBox hboxMatricula = new Gtk.HBox (false, 6);
			others.PackStart (hboxMatricula, false, false, 0);

			Gtk.Label lblMatricula = new Gtk.Label (Language.Translate(20033));
			SkinUtilsUI.Font.SetLabelFont (lblMatricula);
			lblMatricula.Xalign = 0;
			lblMatricula.WidthRequest = ViewUtils.scale (100);
			hboxMatricula.PackStart (lblMatricula, false, false, 0);

			txtMatricula = new EntryXD ();
			txtMatricula.HeightRequest = ViewUtils.scaleHeight (30);
			txtMatricula.FontSize = ViewUtils.scaleHeight (15);
			// Precedence is GlobalVars.CarrierDescription first, then the customer's carrier
			// description, then empty.
			txtMatricula.Text = ( string.IsNullOrEmpty (GlobalVars.CarrierDescription) ) ? ( string.IsNullOrEmpty (currentCustomer.CarrierDescription) ) ? "" : currentCustomer.CarrierDescription : GlobalVars.CarrierDescription;
			hboxMatricula.PackStart (txtMatricula, true, true, 0);
			txtMatricula.FocusInEvent += ActivateKeyboard;

			Gtk.HBox hboxLoadPlace = new Gtk.HBox (false, 6);
			Gtk.Label plLoadPlace = new Gtk.Label (Language.Translate(4302));
			SkinUtilsUI.Font.SetLabelFont (plLoadPlace);
			plLoadPlace.Xalign = 0;
			plLoadPlace.WidthRequest = ViewUtils.scale (100);
			hboxLoadPlace.PackStart (plLoadPlace, false, false, 0);
			txtLoadPlace = new EntryXD ();
			txtLoadPlace.HeightRequest = ViewUtils.scaleHeight (30);
			txtLoadPlace.FontSize = ViewUtils.scaleHeight (15);
			// The load place defaults to the client address in SolroMex. LoadCustomer sets these
			// three fields the same way, so changing customer resets a load place the user typed.
			txtLoadPlace.Text = SolroMex.ClientAddress;
			hboxLoadPlace.PackStart (txtLoadPlace, true, true, 0);
			others.PackStart (hboxLoadPlace, false, false, 0);
			txtLoadPlace.FocusInEvent += ActivateKeyboard;

			Gtk.HBox hboxLoadPlaceCity = new Gtk.HBox (false, 6);
			Gtk.Label plLoadPlaceCity = new Gtk.Label (Language.Translate(4305));
			SkinUtilsUI.Font.SetLabelFont (plLoadPlaceCity);
			plLoadPlaceCity.Xalign = 0;
			plLoadPlaceCity.WidthRequest = ViewUtils.scale (100);
			hboxLoadPlaceCity.PackStart (plLoadPlaceCity, false, false, 0);
			txtLoadPlaceCity = new EntryXD ();
			txtLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight (30);
			txtLoadPlaceCity.FontSize = ViewUtils.scaleHeight (15);
			txtLoadPlaceCity.Text = SolroMex.ClientCity;
			hboxLoadPlaceCity.PackStart (txtLoadPlaceCity, true, true, 0);
			btLoadAddress = new XDctrButtonWT (ButtonType.Search);
			btLoadAddress.SetSizeRequest (ViewUtils.scale (45), ViewUtils.scaleHeight (30));
			btLoadAddress.Clicked += OnButtonLoadClick;
			hboxLoadPlaceCity.PackStart (btLoadAddress, false, false, 0);
			others.PackStart (hboxLoadPlaceCity, false, false, 0);
			txtLoadPlaceCity.FocusInEvent += ActivateKeyboard;

			Gtk.HBox hboxLoadPlacePostalcode = new Gtk.HBox (false, 6);
			Gtk.Label plLoadPlacePostalcode = new Gtk.Label (Language.Translate(4303));
			SkinUtilsUI.Font.SetLabelFont (plLoadPlacePostalcode);
			plLoadPlacePostalcode.Xalign = 0;
			plLoadPlacePostalcode.WidthRequest = ViewUtils.scale (100);
			hboxLoadPlacePostalcode.PackStart (plLoadPlacePostalcode, false, false, 0);
			txtLoadPlacePostalcode = new EntryXD ();
			txtLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight (30);
			txtLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight (15);
			txtLoadPlacePostalcode.Text = SolroMex.ClientPostalCode;
			hboxLoadPlacePostalcode.PackStart (txtLoadPlacePostalcode, true, true, 0);
			txtLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;


			// ---- Countries -----
			countryDic = Localization.GetISO31661Alpha2 ();

			string[] comboList = new string[countryDic.Count];
			int index = 0;
			foreach (KeyValuePair<string, string> kvp in countryDic) {
				comboList [index] = kvp.Value;
				index++;
			}
			cbxLoadcountry = new Gtk.ComboBox (comboList);
			cbxLoadcountry.Active = Localization.GetCountryPosition ();
			hboxLoadPlacePostalcode.PackStart (cbxLoadcountry, true, true, 0);

			others.PackStart (hboxLoadPlacePostalcode, false, false, 0);
			// ----------------

			Gtk.HBox hboxLoadHour = new Gtk.HBox (false, 6);
			others.PackStart (hboxLoadHour, false, false, 0);

			Gtk.Label lblLoadHour = new Gtk.Label (Language.Translate(14347));
			SkinUtilsUI.Font.SetLabelFont (lblLoadHour);
			lblLoadHour.Xalign = 0;
			lblLoadHour.WidthRequest = ViewUtils.scale (100);
			hboxLoadHour.PackStart (lblLoadHour, false, false, 0);

			calLoadDate = new XDctrDateCalendarWT ();
			calLoadDate.Value = DateTime.Now;
			hboxLoadHour.PackStart (calLoadDate, true, true, 0);

			// Each HourRange entry is a time string. The loop picks the first one whose parsed
			// time today is at or after now, so late in the day no entry matches and Active stays
			// unset. An entry that fails to parse leaves DateTime.MinValue, which never passes the
			// test.
			cmbLoadHour = new Gtk.ComboBox (ReportInfoBO.HourRange);
			hboxLoadHour.PackStart (cmbLoadHour, true, true, 0);
			for (int i = 0; i < ReportInfoBO.HourRange.Length; i++) {
				DateTime hour;
				DateTime.TryParse (ReportInfoBO.HourRange [i], out hour);
				if (hour >= DateTime.Now) {
					cmbLoadHour.Active = i;
					break;
				}
			}


			// -- Notebook Tab 2 -- Others 2
			Gtk.VBox others2 = new Gtk.VBox (false, 6);
			others2.BorderWidth = 6;


			Gtk.HBox hboxUnloadPlace = new Gtk.HBox (false, 6);
			Gtk.Label plUnloadPlace = new Gtk.Label (Language.Translate(4302));
			SkinUtilsUI.Font.SetLabelFont (plUnloadPlace);
			plUnloadPlace.Xalign = 0;
			plUnloadPlace.WidthRequest = ViewUtils.scale (100);
			hboxUnloadPlace.PackStart (plUnloadPlace, false, false, 0);
			txtUnloadPlace = new EntryXD ();
			txtUnloadPlace.HeightRequest = ViewUtils.scaleHeight (30);
			txtUnloadPlace.FontSize = ViewUtils.scaleHeight (15);
			// Unload place, city, postal code and country all default to the customer's own data.
			txtUnloadPlace.Text = ( string.IsNullOrEmpty (currentCustomer.Address) ) ? "" : currentCustomer.Address;
			hboxUnloadPlace.PackStart (txtUnloadPlace, true, true, 0);
			others2.PackStart (hboxUnloadPlace, false, false, 0);
			txtUnloadPlace.FocusInEvent += ActivateKeyboard;

			Gtk.HBox hboxUnLoadPlaceCity = new Gtk.HBox (false, 6);
			Gtk.Label plUnLoadPlaceCity = new Gtk.Label (Language.Translate(4305));
			SkinUtilsUI.Font.SetLabelFont (plUnLoadPlaceCity);
			plUnLoadPlaceCity.Xalign = 0;
			plUnLoadPlaceCity.WidthRequest = ViewUtils.scale (100);
			hboxUnLoadPlaceCity.PackStart (plUnLoadPlaceCity, false, false, 0);
			txtUnLoadPlaceCity = new EntryXD ();
			txtUnLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight (30);
			txtUnLoadPlaceCity.FontSize = ViewUtils.scaleHeight (15);
			txtUnLoadPlaceCity.Text = ( string.IsNullOrEmpty (currentCustomer.City) ) ? "" : currentCustomer.City;
			hboxUnLoadPlaceCity.PackStart (txtUnLoadPlaceCity, true, true, 0); 
			btUnlodadAddress = new XDctrButtonWT (ButtonType.Search);
			btUnlodadAddress.SetSizeRequest (ViewUtils.scale (45), ViewUtils.scaleHeight (30));
			btUnlodadAddress.Clicked += OnButtonUnLoadClick;
			hboxUnLoadPlaceCity.PackStart (btUnlodadAddress, false, false, 0);
			others2.PackStart (hboxUnLoadPlaceCity, false, false, 0);
			txtUnLoadPlaceCity.FocusInEvent += ActivateKeyboard;

			Gtk.HBox hboxUnLoadPlacePostalcode = new Gtk.HBox (false, 6);
			Gtk.Label plUnLoadPlacePostalcode = new Gtk.Label (Language.Translate(4303));

			SkinUtilsUI.Font.SetLabelFont (plUnLoadPlacePostalcode);
			plUnLoadPlacePostalcode.Xalign = 0;
			plUnLoadPlacePostalcode.WidthRequest = ViewUtils.scale (100);
			hboxUnLoadPlacePostalcode.PackStart (plUnLoadPlacePostalcode, false, false, 0);
			txtUnLoadPlacePostalcode = new EntryXD ();
			txtUnLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight (30);
			txtUnLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight (15);
			txtUnLoadPlacePostalcode.Text = ( string.IsNullOrEmpty (currentCustomer.PostalCode) ) ? "" : currentCustomer.PostalCode;
			hboxUnLoadPlacePostalcode.PackStart (txtUnLoadPlacePostalcode, true, true, 0);
			txtUnLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

			// Refills the same comboList array with the same country names for the unload combo.
			index = 0;
			foreach (KeyValuePair<string, string> kvp in countryDic) {
				comboList [index] = kvp.Value;
				index++;
			}
			cbxUnLoadcountry = new Gtk.ComboBox (comboList);
			// An explicit customer country wins. Otherwise the default position from Localization
			// is used, as for the load combo.
			if (!string.IsNullOrEmpty (currentCustomer.Country)) {
				cbxUnLoadcountry.Active = Localization.GetCountryIndex (currentCustomer.Country);
			} else {
				cbxUnLoadcountry.Active = Localization.GetCountryPosition ();	
			}
			hboxUnLoadPlacePostalcode.PackStart (cbxUnLoadcountry, true, true, 0);
			others2.PackStart (hboxUnLoadPlacePostalcode, false, false, 0);
			// ----------------

			Gtk.HBox hboxUnLoadHour = new Gtk.HBox (false, 6);
			others2.PackStart (hboxUnLoadHour, false, false, 0);

			Gtk.Label lblUnLoadHour = new Gtk.Label (Language.Translate(14349));
			SkinUtilsUI.Font.SetLabelFont (lblUnLoadHour);
			lblUnLoadHour.Xalign = 0;
			lblUnLoadHour.WidthRequest = ViewUtils.scale (100);
			hboxUnLoadHour.PackStart (lblUnLoadHour, false, false, 0);

			calUnloadDate = new XDctrDateCalendarWT ();
			calUnloadDate.Value = DateTime.Now;
			hboxUnLoadHour.PackStart (calUnloadDate, true, true, 0);

			cmbUnloadHour = new Gtk.ComboBox (ReportInfoBO.HourRange);
			hboxUnLoadHour.PackStart (cmbUnloadHour, true, true, 0);
			cmbUnloadHour.Active = 47;


			others2.PackStart (new Gtk.Fixed (), true, true, 0);

			Gtk.VBox hbExtra = new Gtk.VBox (false, 6);
			hbExtra.BorderWidth = 6;
			nbExtraInfo.AddNewTab (Language.Translate(20409), null, hbExtra);

			// Starts empty. Rows arrive only through AddLinesRelations succeeding in the search or
			// add-by-number handlers.
			listRelatedDocs = new DataGridList<DocumentHeaderBE> (new List<DocumentHeaderBE> (), headersRelatedColumns);
			listRelatedDocs.AlternatingRows = true;
			hbExtra.PackStart (listRelatedDocs, true, true, 0);

			Gtk.HBox hboxReferece = new Gtk.HBox (false, 1);
			hboxReferece.HeightRequest = ViewUtils.scaleHeight (28);
			hbExtra.PackStart (hboxReferece, false, false, 0);

			cmbDocIni = new Gtk.ComboBox (arrayReferenceDocTypes);
			cmbDocIni.WidthRequest = ViewUtils.scale (120);
			hboxReferece.PackStart (cmbDocIni, true, true, 0);

			// XDConfigs
			XConfigDocumentsTypesBE tDoc = null;

			if (currentDocumentType != null && currentDocumentType.InvoiceType == "ND") {
				tDoc = _listReferenceDocTypes.FirstOrDefault (x => x.InvoiceType == "NC" && !x.Inactive);
			} else if (!currentDocumentType.IsShipmentDocument () && currentDocumentType.InvoiceType != "NC") {
				if (_listDocTypes.Any (x => x.GlobalDocument && !x.Inactive)) {
					tDoc = _listReferenceDocTypes.FirstOrDefault (x => x.GlobalDocument && !x.Inactive);
				} else {
					tDoc = _listReferenceDocTypes.FirstOrDefault (x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
				}
			} else {
				tDoc = _listReferenceDocTypes.FirstOrDefault (x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
			}

			// Without a match the combo falls back to position 0.
			int dInd = 0;
			if (tDoc != null) {
				dInd = _listReferenceDocTypes.IndexOf (tDoc);
			}
			cmbDocIni.Active = dInd;


			cmbSerieIni = new Gtk.ComboBox (arraySeriesFull);
			cmbSerieIni.WidthRequest = ViewUtils.scale (120);
			hboxReferece.PackStart (cmbSerieIni, true, true, 0);

			// Series default is the terminal's default series. Position 0 is used when that series
			// is not in _listDocSeries.
			XConfigDocumentsSeriesBE sDocT = _listDocSeries.FirstOrDefault (x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
			int sInd = 0;
			if (sDocT != null) {
				sInd = _listDocSeries.LastIndexOf (sDocT);
			}
			cmbSerieIni.Active = sInd;

			txtNumberIni = new EntryXD ();
			txtNumberIni.Format = EntryXD.FormatType.Integer;
			txtNumberIni.WidthRequest = ViewUtils.scale (100);
			txtNumberIni.FocusInEvent += ActivateKeyboard;
			hboxReferece.PackStart (txtNumberIni, true, true, 0);

			filterCalendar = new XDctrDateCalendarWT ();
			filterCalendar.WidthRequest = ViewUtils.scale (180);
			hboxReferece.PackStart (filterCalendar, true, true, 0);


			Gtk.HBox hboxRefButtons = new Gtk.HBox (true, 6);
			hboxRefButtons.HeightRequest = ViewUtils.scaleHeight (30);
			hbExtra.PackStart (hboxRefButtons, false, false, 0);

			btSaveRelatedDoc = new XDctrButtonWT (ButtonType.Add);
			hboxRefButtons.PackStart (btSaveRelatedDoc, true, true, 0);

			btDeleteRelatedDoc = new XDctrButtonWT (ButtonType.Delete);
			hboxRefButtons.PackStart (btDeleteRelatedDoc, true, true, 0);


			btSearchRelatedDoc = new XDctrButtonWT (ButtonType.LoadDoc);
			hboxRefButtons.PackStart (btSearchRelatedDoc, true, true, 0);


			DownHBox.PackStart (new Gtk.VSeparator (), false, false, 0);

			nbReferences = new NotebookXD ();
			nbReferences.WidthRequest = 300;

			
			// -- Notebook -- References
			Gtk.VBox hbRefence = new Gtk.VBox (false, 0);
			nbReferences.AddNewTab (Language.Translate(20051), null, hbRefence);

			txvObservation = new Gtk.TextView ();
			txvObservation.WidthRequest = ViewUtils.scale(480);
			// Restores the observation saved for this board the last time the dialog was accepted.
			if ( saleZoneAreaObject != null && !String.IsNullOrEmpty(saleZoneAreaObject.InvoiceObs)) {
				txvObservation.Buffer.Text = saleZoneAreaObject.InvoiceObs;
			}
			hbRefence.PackStart (txvObservation, true, true, 0);
			txvObservation.FocusInEvent += ActivateKeyboard;

			mainVbox.PackStart (new Gtk.HSeparator (), false, false, 0);

			// Both grids begin empty and share the column specs. Their FocusIn handlers decide
			// which way the move buttons act.
			unRelatedLines = new DataGridList<ExtendedDocumentBodyBE> (new List<ExtendedDocumentBodyBE> (), relatedLinesColumns);
			relatedLines = new DataGridList<ExtendedDocumentBodyBE> (new List<ExtendedDocumentBodyBE> (), relatedLinesColumns);
			unRelatedLines.FocusIn += OnUnRelatedLines_FocusIn;
			relatedLines.FocusIn += OnRelatedLines_FocusIn;

			// All move buttons start insensitive. They are enabled only when one of the line grids
			// first gains focus.
			btnCFOPFromItem = new XDctrButtonWT ();
			btnCFOPFromItem.Text = "CFOP";
			btnCFOPFromItem.Clicked += OnBtnCFOPFromItem_Clicked;
			btnCFOPFromItem.Sensitive = false;

			btnMoveQnt = new XDctrButtonWT ();
			// The "{0}" template with Replace leaves just the translated label.
			btnMoveQnt.Text = "{0}".Replace ("{0}", Language.Translate(20005));
			btnMoveQnt.Clicked += OnBtnMoveQnt_Clicked;
			btnMoveQnt.Sensitive = false;

			btnMoveOne = new XDctrButtonWT ();
			btnMoveOne.Text = "1";
			btnMoveOne.Clicked += OnBtnMoveOne_Clicked;
			btnMoveOne.Sensitive = false;

			btnMoveLine = new XDctrButtonWT ();
			btnMoveLine.Text = Language.Translate(31907);
			btnMoveLine.Clicked += OnBtnMoveLine_Clicked;
			btnMoveLine.Sensitive = false;

			btnMoveAll = new XDctrButtonWT ();
			btnMoveAll.Text = Language.Translate(14412);
			btnMoveAll.Clicked += OnBtnMoveAll_Clicked;
			btnMoveAll.Sensitive = false;

			// The prompt is placed at index 0 so Active 0 shows it. Its text has no en dash, so
			// Split returns the whole string, TryParse fails, and the Changed handler makes no
			// change.
			List<string> items = new List<string> ();
			items.Add("Selecione um CFOP...");
			items.AddRange(FiscalTaxesBrazilManager.GetCfopList ().Select (x => x.Item1.ToString () + " – " + x.Item2));
			comboBoxCFOPFromItem = new Gtk.ComboBox (items.ToArray());
			comboBoxCFOPFromItem.WidthRequest = ViewUtils.scale (160);
			comboBoxCFOPFromItem.Active = 0;

			arrowDown = ResourceManagerUtil.GetImage("16x16.blue_arrow_down.png");
			arrowUp = ResourceManagerUtil.GetImage("16x16.blue_arrow_up.png");

			VBox refItens = new VBox(false, 0);

			// -- Notebook -- RelatedItems
			nbReferences.AddNewTab (Language.Translate (14181), null, refItens);

			refItens.PackStart(unRelatedLines, true, true, 0);

			// First layout of the row, with no arrow. The first grid focus rebuilds it with the
			// arrow included.
			hBoxMoveButtons = new HBox ();
			hBoxFillMoveButtons = new Gtk.HBox();
			hBoxMoveButtons.PackStart(hBoxFillMoveButtons, true, false, (uint)_hBoxFillMoveButtonsSize);
			hBoxMoveButtons.PackStart (btnMoveQnt, true, true, 5);
			hBoxMoveButtons.PackStart (btnMoveOne, true, true, 5);
			hBoxMoveButtons.PackStart (btnMoveLine, true, true, 5);
			hBoxMoveButtons.PackStart (btnMoveAll, true, true, 5);
			hBoxMoveButtons.PackStart (btnCFOPFromItem, true, true, 5);
			refItens.PackStart (hBoxMoveButtons, false, false, 5);

			refItens.PackStart(relatedLines, true, true, 0);

			DownHBox.PackStart (nbReferences, true, true, 0);

			// NC and ND documents always reference others, so their tabs open directly on related
			// documents and line grids.
			if (currentDocumentType != null) {
				if (currentDocumentType.InvoiceType == "NC" || currentDocumentType.InvoiceType == "ND") {
					nbExtraInfo.CurrentTab = 2;
					nbReferences.CurrentTab = 1;
				}
			}


			/*
			*  Buttons Area
			*/
			buttonHBox = new Gtk.HBox (false, 6);
			mainVbox.PackStart (buttonHBox, false, false, 0);

			// Stays disabled until ActivateKeyboard sees a focused supported widget.
			btKeyboard = new XDctrButtonWT (ButtonType.Keyboard);
			btKeyboard.Sensitive = false;
			buttonHBox.PackStart (btKeyboard, false, false, 0);
			btKeyboard.Clicked += OpenKeyboard;


			btSave = new XDctrButtonWT (ButtonType.Save);
			buttonHBox.PackEnd (btSave, false, false, 0);

			btExist = new XDctrButtonWT (ButtonType.Exit);
			buttonHBox.PackEnd (btExist, false, false, 0);

			this.VBox.Add (backgroundFix);
			this.ShowAll ();
		}


		/// <summary>
		/// Computes every list, array and current selection that MyBuild needs, without touching
		/// any widget. Selections are restored from GlobalVars when set there. Otherwise terminal
		/// defaults are used, with the first entry as the last fallback.
		/// </summary>
		private void LoadVars ()
		{
			// Keeps series that are active, are not SourceBilling Z and, when offline, appear in
			// the terminal's offline series list. _listDocSeries applies the same offline test to
			// that result.
			_listDocSeriesFull = new DocumentSeriesProvider ().GetAll ().Where (s => !s.Inactive && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains (s.Id) : true) && s.SourceBilling != (int)SourceBilling.Z).ToList ();
			_listDocSeries = _listDocSeriesFull.Where (s => GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains (s.Id) : true).ToList ();
			arraySeriesFull = _listDocSeriesFull.Select (s => s.Id.ToString () + " - " + s.Description).ToArray ();
			arraySeries = _listDocSeries.Select (s => s.Id.ToString () + " - " + s.Description).ToArray ();

			// A stored global series id above zero wins over the terminal default. FindIndex
			// returns -1 when the id is absent, and that case falls through to the block below.
			if (GlobalVars.GlobalSelectedSerieId > 0) {
				tempSelectedSerie = _listDocSeries.FindIndex (o => o.Id == GlobalVars.GlobalSelectedSerieId);
			} else {
				tempSelectedSerie = _listDocSeries.FindIndex (o => o.Id == IniFile.TerminalConfiguration.DefaultSerieId);
			}

			// With no match, the first series is used and its id is written back to
			// GlobalVars.GlobalSelectedSerieId. With an empty list, currentDocumentSerie stays
			// null, and HasInvalidFields stops the save.
			if (tempSelectedSerie < 0 && _listDocSeries.Count > 0) {
				currentDocumentSerie = _listDocSeries [0];
				GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;
				tempSelectedSerie = 0;
			} else if (_listDocSeries.Count > 0) {
				currentDocumentSerie = _listDocSeries [tempSelectedSerie];
			}

			// Combo DocType Active
			_listDocTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where (x => x.DocumentType == 0 && !x.Inactive && !x.InvoiceType.Equals ("CM")).ToList ();
			_listReferenceDocTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where (x => (x.DocumentType == 0 || x.DocumentType == 1) && !x.Inactive && !x.InvoiceType.Equals ("CM")).ToList ();

			arrayReferenceDocTypes = _listReferenceDocTypes.Select (t => (t.KeyId + " - " + t.Description).ToString ()).ToArray ();
			arrayDocTypes = _listDocTypes.Select (t => (t.KeyId + " - " + t.Description).ToString ()).ToArray ();

			// Without a stored type, the first NC type is the default. If that lookup also fails,
			// index 0 is used, which needs _listDocTypes to hold at least one entry.
			if (GlobalVars.GlobalSelectedDocumentTypeId > 0) {
				tempSelectedDocType = _listDocTypes.FindIndex (o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
			} else {
				tempSelectedDocType = _listDocTypes.FindIndex (o => o.InvoiceType == "NC");
			}

			if (tempSelectedDocType < 0) {
				currentDocumentType = _listDocTypes [0];
				tempSelectedDocType = 0;
			} else {
				currentDocumentType = _listDocTypes [tempSelectedDocType];
			}

			// SingleOrDefault throws if two employees share the id, so ids are expected to be
			// unique. A missing employee becomes an empty UserBE so MyBuild can read Id and Name.
			currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault (e => e.Id == GlobalVars.GlobalEmployeeNumber);
			if (currentUser == null) {
				currentUser = new UserBE ();
			}

			// Load Customer
			if (GlobalVars.GlobalCustomer != null) {
				currentCustomer = GlobalVars.GlobalCustomer;
			} else {
				currentCustomer = new Entity ();
				currentCustomer = new EntityProvider ().Get ("0");
				GlobalVars.GlobalCustomer = currentCustomer.Clone ();
			}

			// Get SaleZoneAreaObject
			_boardNumber = GlobalVars.GlobalBoardNumber;
			saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance ().DbSelect (_boardNumber);

			// Get external doc key
			_externalDocumentPrimaryKey = new CommonStructures.ExternalDocumentPrimaryKey ();
			if (!string.IsNullOrEmpty (GlobalVars.GlobalDocRef)) {
				_externalDocumentPrimaryKey.ConcatenatedString = GlobalVars.GlobalDocRef;
			}
		}

		/// <summary>
		/// Must run after MyBuild. Because the handlers are attached only now, the Active values
		/// set during MyBuild on cmbDocumetType and cmbSerie do not fire
		/// OnComboBoxDocumentTypeChange or OnComboBoxDocumentSerieChange.
		/// </summary>
		private void LoadEvents ()
		{
			btExist.Clicked += OnButtonExistClicked;
			btSave.Clicked += OnButtonSaveClicked;
			btZoneSearch.Clicked += OnButtonZoneSearch;
			btEmployeeSearch.Clicked += OnButtonEmployeeSearch;
			txtEmployeeNumber.KeyReleaseEvent += OnEntryEmployeeNumberKeyRelease;
			txtEmployeeNumber.Changed += OnEntryEmployeeNumberChange;
			btAddCustomer.Clicked += OnButtonAddCustomerClicked;
			btCustomerSearch.Clicked += OnButtonCustomerSearchClicked;
			txtCustomerNumber.KeyReleaseEvent += OnEntryCustomerNumberKeyRelease;
			txtCustomerNumber.FocusOutEvent += OnEntryCustomerNumberFocusOut;
			cmbCFOP.Changed += OnComboBoxCFOP_Changed;
			comboBoxCFOPFromItem.Changed += OnComboBoxCFOPFromItem_Changed;
			btSaveRelatedDoc.Clicked += OnButtonSaveRelatedDocClicked;
			btDeleteRelatedDoc.Clicked += OnButtonDeleteRelatedDocClicked;
			btSearchRelatedDoc.Clicked += OnButtonSearchRelatedDocClicked;
			cmbDocumetType.Changed += OnComboBoxDocumentTypeChange;
			cmbSerie.Changed += OnComboBoxDocumentSerieChange;
		}

		/// <summary>
		/// Fills the employee name, and the number too when loadId is true. Writing the number
		/// raises Changed, so callers that pass true set _loaded first. Callers that pass false
		/// reached here because the user already typed the number.
		/// </summary>
		private void LoadUser (UserBE user, bool loadId)
		{
			txtEmployeeName.Text = ( String.IsNullOrEmpty (user.Name) ) ? "" : user.Name;
			if (loadId) {
				txtEmployeeNumber.Text = "{0}".Replace ("{0}", user.Id.ToString ());
			}
		}

		/// <summary>
		/// Copies a customer into every customer-dependent field. It first drops all referenced
		/// documents and lines, since those were picked for the previous customer. A null customer
		/// is shown as an empty Entity, but currentCustomer is not changed. The load place is
		/// always reset to the SolroMex client address.
		/// </summary>
		private void LoadCustomer (Entity customer)
		{
			ClearRelatedDocuments ();
			if (customer == null) {
				customer = new Entity ();
			}
			txtCustomerNumber.Text = ( String.IsNullOrEmpty (customer.KeyId) ) ? String.Empty : customer.KeyId;
			txtCustomerAddress.Text = ( String.IsNullOrEmpty (customer.Address) ) ? String.Empty : customer.Address;
			txtCustomerState.Text = ( String.IsNullOrEmpty (customer.State) ) ? String.Empty : customer.State;
			txtCustomerName.Text = ( String.IsNullOrEmpty (customer.Name) ) ? String.Empty : customer.Name;
			txtCustomerPostalCode.Text = ( String.IsNullOrEmpty (customer.PostalCode) ) ? String.Empty : customer.PostalCode;
			txtCustomerVAT.Text = ( String.IsNullOrEmpty (customer.Vat) ) ? String.Empty : customer.Vat;

			txtLoadPlace.Text = SolroMex.ClientAddress;
			txtLoadPlaceCity.Text = SolroMex.ClientCity;
			txtLoadPlacePostalcode.Text = SolroMex.ClientPostalCode;
			txtMatricula.Text = ( String.IsNullOrEmpty (customer.CarrierDescription) ) ? String.Empty : customer.CarrierDescription;

			txtUnloadPlace.Text = ( String.IsNullOrEmpty (customer.Address) ) ? String.Empty : customer.Address;
			txtUnLoadPlaceCity.Text = ( String.IsNullOrEmpty (customer.City) ) ? String.Empty : customer.City;
			txtUnLoadPlacePostalcode.Text = ( String.IsNullOrEmpty (customer.PostalCode) ) ? String.Empty : customer.PostalCode;

			// Looks for customer.Country among the dictionary keys in enumeration order. On a
			// match, both country combos take that position and the loop stops. Each key that does
			// not match sets only the load combo to 152, so with no match the unload combo keeps
			// its previous selection.
			int index = 0;
			foreach (KeyValuePair<string, string> kvp in Localization.GetISO31661Alpha2 ()) {
				if (kvp.Key == customer.Country) {
					cbxLoadcountry.Active = index;
					cbxUnLoadcountry.Active = index;
					break;
				} else {
					cbxLoadcountry.Active = 152;
				}
				index++;
			}

			// Load Sales Man
			if (customer.SalesMan > 0) {
				UserBE user = GlobalVars.GlobalListEmployee.SingleOrDefault (e => e.Id == customer.SalesMan);
				if (user != null) {
					currentUser = user.Clone ();
					_loaded = true;
					LoadUser (currentUser, true);
				}
			}
		}
			
		/// <summary>
		/// Leaves currentUser null, which HasInvalidFields reports at save. The Text write below
		/// raises Changed again, but with currentUser null that handler does nothing.
		/// </summary>
		private void ClearUser ()
		{
			currentUser = null;
			txtEmployeeName.Text = "";
			txtEmployeeNumber.Text = "";
		}

		/// <summary>
		/// Empties all three grids through ModifyList. It does not touch
		/// GlobalVars.GlobalDictionaryDocumentReferences.
		/// </summary>
		private void ClearRelatedDocuments ()
		{
			listRelatedDocs.ModifyList (new List<DocumentHeaderBE> ());
			unRelatedLines.ModifyList (new List<ExtendedDocumentBodyBE> ());
			relatedLines.ModifyList (new List<ExtendedDocumentBodyBE> ());
			tmpDocList = null;
		}

		/// <summary>
		/// Offers only active entities of EntityType 0 when the global list exists. A cancelled
		/// search leaves the current customer as it is.
		/// </summary>
		protected void OnButtonCustomerSearchClicked (XDctrButtonWT button)
		{
			List<Entity> list = GlobalVars.GlobalListEntity;

			if ( GlobalVars.GlobalListEntity != null) {
				list = GlobalVars.GlobalListEntity.Where(x => !x.Inactive && x.EntityType == 0).ToList();
			}

			QuickListSearchUI<Entity> qlSearch = new QuickListSearchUI<Entity>(this, list, QuickSearchTypes.Customers, 800, 600);

			Entity selectedCustomer = qlSearch.GetSelectedItem ();

			if (selectedCustomer != null) {
				currentCustomer = selectedCustomer;
				LoadCustomer (currentCustomer);
			}
		}

		/// <summary>
		/// On Enter, a VAT that passes validation for the client country selects the first customer
		/// with that exact VAT. When none matches, a new entity with key "0" and only the VAT is
		/// used. A VAT that fails validation changes nothing.
		/// </summary>
		protected void txtCustomerVAT_KeyReleaseEvent (object sender, Gtk.KeyReleaseEventArgs args) {

			if( args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return ) {

				var vat = ( sender as Entry ).Text;

				if (FunctionValidation.ValidateVat(vat, Localization.GetCountryCode((int)SolroMex.ClientCountryCode))) {
					var foundedCustomer = GlobalVars.GlobalListEntity.FirstOrDefault (x => x.Vat == ( sender as Entry ).Text);

					if (foundedCustomer != null) {
						currentCustomer = foundedCustomer;
					}
					else {
						currentCustomer = new Entity() { KeyId = "0", Vat = vat };
					}

					LoadCustomer (currentCustomer);
				}
			}
		}

		/// <summary>
		/// Offers active employees except supervisors. The _loaded flag keeps the Changed event
		/// from LoadUser from clearing the selection.
		/// </summary>
		protected void OnButtonEmployeeSearch (XDctrButtonWT button)
		{
			QuickListSearchUI<UserBE> qlSearch = new QuickListSearchUI<UserBE> (this, GlobalVars.GlobalListEmployee.Where (x => !x.Inactive && x.Profile != UserProfile.Supervisor).ToList (), QuickSearchTypes.Users, 800, 600);
			UserBE selectedEmployee = qlSearch.GetSelectedItem ();

			if (selectedEmployee != null) {
				_loaded = true;
				currentUser = selectedEmployee;
				LoadUser (currentUser, true);
			}
		}

		protected void OnButtonZoneSearch (XDctrButtonWT button)
		{
			System.Console.WriteLine ("zone Search");
		}


		/// <summary>
		/// Responds Cancel and destroys the dialog. Nothing gathered here is written to GlobalVars.
		/// </summary>
		protected void OnButtonExistClicked (XDctrButtonWT button)
		{

			Respond (ResponseType.Cancel);
			this.Destroy ();
		}

		/// <summary>
		/// Validates, then publishes the dialog's data. It writes the customer, dates, places and
		/// selections to GlobalVars and the main window, saves the board record, and, for a nonzero
		/// board, turns related lines into bodies of the main document. Any check that fails shows
		/// a message and returns with the dialog still open.
		/// </summary>
		protected void OnButtonSaveClicked (XDctrButtonWT button)
		{
			// An exception is only logged. Respond is then never reached, so the dialog stays open
			// and may have published part of its data already.
			try {

				Entity customer = currentCustomer;

				if (HasInvalidFields ()) {
					return;
				}

				// A null customer gets this far only for a global shipment document type, the
				// single case HasInvalidFields lets through.
				if (customer == null) {
					customer = new Entity () { KeyId = "0", Name = txtCustomerName.Text, Vat = txtCustomerVAT.Text };
				}

				// Stored so the next LoadVars preselects the same type and series.
				GlobalVars.GlobalSelectedDocumentTypeId = currentDocumentType.Id;
				GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;

				// customer is the same object currentCustomer refers to, not a copy. These edits
				// therefore also change any list or global entry that object came from.
				customer.Name = txtCustomerName.Text;
				customer.Address = txtCustomerAddress.Text;
				customer.State = txtCustomerState.Text;
				customer.PostalCode = txtCustomerPostalCode.Text.Trim();

				MainWindow.SetCustomer (customer);

				GlobalVars.GlobalCurrentDocumentDate = calDocDate.Value;
				GlobalVars.CarrierDescription = txtMatricula.Text;

				SaleZoneAreaObjectProvider salesDocProvider = new SaleZoneAreaObjectProvider ();

				// Updates the board's existing record. When none exists and a board number is set,
				// it creates one with that number as Id and description, zero total, available
				// status and this terminal.
				if ( saleZoneAreaObject != null) {
					saleZoneAreaObject.CustomerKeyId = customer.KeyId;
					saleZoneAreaObject.InvoiceObs = txvObservation.Buffer.Text;
					DataOperationsManager.Save<SaleZoneAreaObjectBE, Int32>(salesDocProvider, saleZoneAreaObject);
				} else if (_boardNumber != 0) {
					saleZoneAreaObject = new SaleZoneAreaObjectBE ();
					saleZoneAreaObject.CustomerKeyId = customer.KeyId;
					saleZoneAreaObject.Id = _boardNumber;
					saleZoneAreaObject.SaleZoneAreaId = 1;
					saleZoneAreaObject.Description = _boardNumber.ToString ();
					saleZoneAreaObject.Status = Convert.ToInt32 (BoardStatus.Available);
					saleZoneAreaObject.Total = 0;
					saleZoneAreaObject.Terminal = IniFile.Terminal;
					saleZoneAreaObject.InvoiceObs = txvObservation.Buffer.Text;
					DataOperationsManager.Save<SaleZoneAreaObjectBE, Int32>(salesDocProvider, saleZoneAreaObject, true);
				}

				// Hour entries have the form "HH:mm", so "14:30" gives hour 14 and minute 30.
				// Seconds come from the current clock. An empty combo text falls back to the
				// current hour and minute.
				int hour = !String.IsNullOrEmpty (cmbLoadHour.ActiveText) ? Convert.ToInt32 (cmbLoadHour.ActiveText.Split (':') [0]) : DateTime.Now.Hour;
				int minute = !String.IsNullOrEmpty (cmbLoadHour.ActiveText) ? Convert.ToInt32 (cmbLoadHour.ActiveText.Split (':') [1]) : DateTime.Now.Minute;
				GlobalVars.LoadPlaceDate = new DateTime (calLoadDate.Value.Year, calLoadDate.Value.Month, calLoadDate.Value.Day, hour, minute, DateTime.Now.Second);

				hour = !String.IsNullOrEmpty (cmbUnloadHour.ActiveText) ? Convert.ToInt32 (cmbUnloadHour.ActiveText.Split (':') [0]) : DateTime.Now.Hour;
				minute = !String.IsNullOrEmpty (cmbUnloadHour.ActiveText) ? Convert.ToInt32 (cmbUnloadHour.ActiveText.Split (':') [1]) : DateTime.Now.Minute;
				GlobalVars.UnloadPlaceDate = new DateTime (calUnloadDate.Value.Year, calUnloadDate.Value.Month, calUnloadDate.Value.Day, hour, minute, DateTime.Now.Second);

				// For NC and ND, a reference number above zero and the document date complete the
				// external key. GlobalDocRef is updated only when the key validates.
				if (currentDocumentType.InvoiceType == "NC" || currentDocumentType.InvoiceType == "ND") {

					if (entryRefNumber.GetInteger () > 0) {
						_externalDocumentPrimaryKey.Number = entryRefNumber.GetInteger ();
					}
					_externalDocumentPrimaryKey.CreationDate = calDocDate.Value.ToString ("yyyy-MM-dd");
					if (_externalDocumentPrimaryKey.IsValid) {
						GlobalVars.GlobalDocRef = _externalDocumentPrimaryKey.ConcatenatedString;
					}
				}

				// When the client country code is 351, an NC or ND document needs at least one
				// referenced document, a related line, or a valid external key.
				if (currentDocumentType.InvoiceType == "NC" || currentDocumentType.InvoiceType == "ND") {
					if (SolroMex.ClientCountryCode == 351 && listRelatedDocs.DocumentList.Count <= 0 && relatedLines.DocumentList.Count <= 0 && !_externalDocumentPrimaryKey.IsValid) {
						MessageDG.ShowExclamation (this, "", "Neste tipo de documento é obrigatório a referência a outros documentos.");
						return;
					}
				}
				// Checks that apply only to the transport types GT, GR, GA, GC and GD. Under
				// client country code 351, load must not be before now and unload must not be
				// before load. Incomplete load or unload data only asks the user for confirmation.
				if (currentDocumentType.InvoiceType == "GT" || currentDocumentType.InvoiceType == "GR" || currentDocumentType.InvoiceType == "GA" || currentDocumentType.InvoiceType == "GC" || currentDocumentType.InvoiceType == "GD") {
					if (GlobalVars.LoadPlaceDate < DateTime.Now && SolroMex.ClientCountryCode == 351) {
						MessageDG.ShowExclamation (this, Constant.ApplicationName, "A Data de carga não pode ser inferior á data actual.");
						return;
					}
					if (GlobalVars.UnloadPlaceDate < GlobalVars.LoadPlaceDate && SolroMex.ClientCountryCode == 351) {
						MessageDG.ShowExclamation (this, Constant.ApplicationName, "A Data de Descarga não pode ser inferior á data de Carga");
						return;
					}
					if (String.IsNullOrEmpty (txtLoadPlaceCity.Text) || String.IsNullOrEmpty (txtLoadPlacePostalcode.Text) || String.IsNullOrEmpty (cbxLoadcountry.ActiveText) || String.IsNullOrEmpty (cmbLoadHour.ActiveText)) {
						if (MessageDG.ShowQuestionYesNo (this, "", "Dados de Local de carga incompletos. Deseja continuar?") == MessageDG.MessageResponse.No) {
							return;
						}
					}
					if (String.IsNullOrEmpty (txtUnLoadPlaceCity.Text) || String.IsNullOrEmpty (txtUnLoadPlacePostalcode.Text) || String.IsNullOrEmpty (cbxUnLoadcountry.ActiveText) || String.IsNullOrEmpty (cmbUnloadHour.ActiveText)) {
						if (MessageDG.ShowQuestionYesNo (this, "", "Dados de Local de descarga incompletos. Deseja continuar?") == MessageDG.MessageResponse.No) {
							return;
						}
					}

					// Under client country code 351, a load postal code not in "####-###" form is
					// checked when the load country key is "PT". A bare four-digit code is
					// completed, so "1000" becomes "1000-000". Anything else, such as "10", blocks
					// the save.
					if (SolroMex.ClientCountryCode == 351 && customer.Vat != "999999990" && !Regex.IsMatch (txtLoadPlacePostalcode.Text.Trim (), @"\b\d{4}-\d{3}\b")) {
						if (countryDic.FirstOrDefault (p => p.Value == cbxLoadcountry.ActiveText).Key == "PT") {
							if (!Regex.IsMatch (txtLoadPlacePostalcode.Text.Trim (), @"^\d{4}$")) {
								MessageDG.ShowExclamation (this, "", "Código Postal de local de Carga inválido. Deve conter o seguinte formato '0000-000'");
								return;
							}
							txtLoadPlacePostalcode.Text = txtLoadPlacePostalcode.Text.Trim () + "-000";
						}
					}
					// Same completion for the unload postal code. This branch also requires the
					// customer VAT to be non-empty.
					if (SolroMex.ClientCountryCode == 351 && !String.IsNullOrEmpty(customer.Vat) && customer.Vat != "999999990" && !Regex.IsMatch (txtUnLoadPlacePostalcode.Text.Trim (), @"\b\d{4}-\d{3}\b")) {
						if (countryDic.FirstOrDefault (p => p.Value == cbxUnLoadcountry.ActiveText).Key == "PT") {
							if (!Regex.IsMatch (txtUnLoadPlacePostalcode.Text.Trim (), @"^\d{4}$")) {
								MessageDG.ShowExclamation (this, "", "Código Postal de local de Descarga inválido. Deve conter o seguinte formato '0000-000'");
								return;
							}
							txtUnLoadPlacePostalcode.Text = txtUnLoadPlacePostalcode.Text.Trim () + "-000";
						}
					}
					// Only a warning: saving continues when the unload country key is not "PT".
					if (GlobalVars.GlobalXConfigBE.UseTransportationWS) {
						if (countryDic.FirstOrDefault (p => p.Value == cbxUnLoadcountry.ActiveText).Key != "PT") {
							MessageDG.ShowExclamation (this, "", "O País de destino é diferente de Portugal. O documento não será comunicado à AT.");
						}
					}
				} else {
					// For the other document types, the same postal-code completion runs only when
					// a postal code was entered.
					if (SolroMex.ClientCountryCode == 351 && !String.IsNullOrEmpty (txtLoadPlacePostalcode.Text) && !Regex.IsMatch (txtLoadPlacePostalcode.Text, @"\b\d{4}-\d{3}\b")) {
						if (countryDic.FirstOrDefault (p => p.Value == cbxLoadcountry.ActiveText).Key == "PT") {
							if (!Regex.IsMatch (txtLoadPlacePostalcode.Text.Trim (), @"^\d{4}$")) {
								MessageDG.ShowExclamation (this, "", "Código Postal de local de Carga inválido. Deve conter o seguinte formato '0000-000'");
								return;
							}
							txtLoadPlacePostalcode.Text = txtLoadPlacePostalcode.Text.Trim () + "-000";
						}
					}
					if (SolroMex.ClientCountryCode == 351 && !String.IsNullOrEmpty (txtUnLoadPlacePostalcode.Text) && !Regex.IsMatch (txtUnLoadPlacePostalcode.Text, @"\b\d{4}-\d{3}\b")) {
						if (countryDic.FirstOrDefault (p => p.Value == cbxUnLoadcountry.ActiveText).Key == "PT") {
							if (!Regex.IsMatch (txtUnLoadPlacePostalcode.Text.Trim (), @"^\d{4}$")) {
								MessageDG.ShowExclamation (this, "", "Código Postal de local de Descarga inválido. Deve conter o seguinte formato '0000-000'");
								return;
							}
							txtUnLoadPlacePostalcode.Text = txtUnLoadPlacePostalcode.Text.Trim () + "-000";
						}
					}
				}

				// Builds "place;city;postal;COUNTRY;" from the fields. When no country key is
				// found, the tail is "PT" without a trailing semicolon, for example "Rua
				// A;Lisboa;1000-000;PT".
				var selectedLoadCountry = countryDic.FirstOrDefault (p => p.Value == cbxLoadcountry.ActiveText).Key;
				GlobalVars.LoadPlaceDescription = txtLoadPlace.Text + ";" + txtLoadPlaceCity.Text + ";" + txtLoadPlacePostalcode.Text.Trim () + ";" + (string.IsNullOrEmpty(selectedLoadCountry) ? "PT" : selectedLoadCountry + ";");

				var selectedUnloadCountry = countryDic.FirstOrDefault (p => p.Value == cbxUnLoadcountry.ActiveText).Key;
				GlobalVars.UnloadPlaceDescription = txtUnloadPlace.Text + ";" + txtUnLoadPlaceCity.Text + ";" + txtUnLoadPlacePostalcode.Text.Trim () + ";" + (string.IsNullOrEmpty (selectedUnloadCountry) ? "PT" : selectedUnloadCountry + ";");

				// A changed employee without a password is set directly. A changed employee with a
				// password goes through UserLoginWT. An unchanged employee is simply set again.
				if (GlobalVars.GlobalEmployeeNumber != currentUser.Id && string.IsNullOrEmpty(currentUser.Password)) {
					ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(currentUser.Id, false); 
				}
				else if (GlobalVars.GlobalEmployeeNumber != currentUser.Id) {
					new UserLoginWT(ItemsSelectionWT.GetInstance().mainWindow, ItemsSelectionWT.GetInstance().mainWindow, currentUser.Id, false, EmployeMovementType.Normal);
				} else {
					ItemsSelectionWT.GetInstance().mainWindow.SetEmployeeNumber(currentUser.Id, false);
				}
				ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, currentUser);

				// References and related lines reach the main document only when a board number is
				// set.
				if (_boardNumber != 0) {
					if (listRelatedDocs.DocumentList.Count > 0) {
						GlobalVars.GlobalListDocRelations = listRelatedDocs.DocumentList;
					} else {
						GlobalVars.GlobalListDocRelations = null;
					}

					if (relatedLines.DocumentList.Count > 0) {
						if (GlobalVars.GlobalDictionaryDocumentReferences == null) {
							GlobalVars.GlobalDictionaryDocumentReferences = new Dictionary<Guid, DocumentReferenceBE> ();
						}
						// The session dictionary is rebuilt from relatedLines alone, so it holds
						// exactly the lines in the related grid at save time.
						GlobalVars.GlobalDictionaryDocumentReferences.Clear ();
						XConfigDocumentsTypesBE docTypePrev = null;

						foreach (var detail in relatedLines.DocumentList) {
							// Caches the origin document type across consecutive lines of the same
							// type to avoid repeated lookups.
							if (docTypePrev == null || docTypePrev.Id != detail.DocumentBodyBE.DocumentTypeId) {
								docTypePrev = _listReferenceDocTypes.FirstOrDefault (x => x.Id == detail.DocumentBodyBE.DocumentTypeId);
							}
							// Each related line becomes a clone bound to this terminal, board and
							// employee, and the current document type sets its stock behaviour.
							DocumentBodyBE newDocBody = detail.DocumentBodyBE.Clone (true);
							newDocBody.Terminal = IniFile.Terminal;
							newDocBody.SaleZoneAreaObjectId = _boardNumber;
							newDocBody.CreationUserId = currentUser.Id;

							ItemBE item;
							// Stock flow is copied only for items with stock control. TryGetValue
							// leaves item null when the key is missing.
							if (GlobalVars.GlobalDictionaryItems.TryGetValue(newDocBody.ItemKeyId, out item)) {
								if (item.StockControl) {
									newDocBody.StockFlow = currentDocumentType.StockFlow;
								}
							}
							newDocBody.StockBehavior = currentDocumentType.StockBehaviour;

							// The tax point date is reset to the session time when the origin type
							// has no stock flow, or differs from the current type in flow or
							// behaviour.
							if (docTypePrev.StockFlow == (int)StockFlow.none || docTypePrev.StockFlow != currentDocumentType.StockFlow || docTypePrev.StockBehaviour != currentDocumentType.StockBehaviour) {
								newDocBody.TaxPointDate = Function.GetSessionDateTime(_xconfig);
							}

							// Links the origin document and body to the new body with the full
							// quantity of the line. The new body's Guid is the dictionary key.
							DocumentReferenceBE docReference = new DocumentReferenceBE ();
							docReference.OriginDocumentGuid = detail.DocumentBodyBE.DocumentGuid;
							docReference.OriginBodyGuid = detail.DocumentBodyBE.Guid;
							docReference.Quantity = detail.DocumentBodyBE.Quantity;
							docReference.DestinationBodyGuid = newDocBody.Guid;
							docReference.RelationType = DocumentRelationType;

							// Writes the line's CFOP onto the item object taken from
							// GlobalVars.GlobalDictionaryItems, so the shared item carries that
							// CFOP afterwards.
							if (item != null) {
								item.Cfop = detail.CFOP;
							}
							GlobalVars.GlobalDictionaryDocumentReferences.Add (newDocBody.Guid, docReference);

							ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(true);
							ItemsSelectionWT.GetInstance().documentController.AddDocumentBody (newDocBody, item);

						}
						// Refreshes the main grid and total once, after all bodies have been
						// added.
						ItemsSelectionWT.GetInstance ().dataGridListView.ModifyList (ItemsSelectionWT.GetInstance().documentController.GetList ());
						ItemsSelectionWT.GetInstance ().SetTotalValue (ItemsSelectionWT.GetInstance().documentController.VirtualTotal);

						// A forced service tax value, one not equal to -1, is turned into a
						// percentage of the subtotal: a forced 5 on a subtotal of 50 gives 10, and
						// a zero subtotal gives 0. Otherwise the forced percentage or the global
						// percentage applies when service tax is calculated, and 0 applies when it
						// is not.
						decimal tmpServiceTaxPercentage = GlobalVars.ForcedServiceTaxValue != -1 ? ((ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal == 0) ? 0 : ((GlobalVars.ForcedServiceTaxValue * 100) / ItemsSelectionWT.GetInstance().documentController.VirtualSubTotal)) 
							: (GlobalVars.GlobalCalculateServiceTax ? (GlobalVars.ForcedServiceTax != -1) ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax : 0);

						var serviceTax = ItemsSelectionWT.GetInstance().documentController.VirtualTotalServiceTax;
						var selectedSaleZoneAreaObject = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == _boardNumber);

						if (selectedSaleZoneAreaObject != null)
						{
							// A board with service tax cancelled or suspended zeroes both the
							// percentage and the amount.
							if (selectedSaleZoneAreaObject.ServiceTxCanceled || selectedSaleZoneAreaObject.ServiceTxSuspended) 
							{
								tmpServiceTaxPercentage = 0; serviceTax = 0;
							}
						}

						Function.SetInformation (ItemsSelectionWT.GetInstance ().documentController.VirtualSubTotal, ItemsSelectionWT.GetInstance ().documentController.VirtualTotalTaxes, ItemsSelectionWT.GetInstance().documentController.HeaderDiscount,
							GlobalVars.GlobalDiscountPercentage, 0, 0, tmpServiceTaxPercentage, serviceTax, ItemsSelectionWT.GetInstance ().documentController.ItemsCount);
					} else {
						// No related lines means no references are carried into the main document.
						GlobalVars.GlobalDictionaryDocumentReferences = null;
					}
				}

				Respond (ResponseType.Accept);
				this.Destroy ();

			} catch (Exception ex) {
				Log.Write (ex);
			}
		}

		/// <summary>
		/// When a customer is loaded whose VAT differs from "999999990" and the user answers yes,
		/// the editor opens on that customer. Otherwise it opens empty. The callback loads whatever
		/// customer the editor returns.
		/// </summary>
		protected void OnButtonAddCustomerClicked (XDctrButtonWT button)
		{
			CustomerTempUI customerCreation;
			if (currentCustomer != null && currentCustomer.Vat != "999999990" && MessageDG.ShowQuestionYesNo (this, Language.Translate(39924), Language.Translate(39925)) == MessageDG.MessageResponse.Yes) {
				customerCreation = new CustomerTempUI (this, false, currentCustomer);
			} else {
				customerCreation = new CustomerTempUI (this, false);
			}
			customerCreation.ShowAll ();
			customerCreation.editionDoneEvent += delegate (Entity customer) {
				currentCustomer = customer;
				if (currentCustomer != null) {
					LoadCustomer (currentCustomer);
				}
			};
		}

		/// <summary>
		/// On Enter the key is looked up trimmed. An inactive match shows a message and keeps the
		/// previous customer. A key with no match sets currentCustomer to null, and the fields then
		/// show an empty entity.
		/// </summary>
		protected void OnEntryCustomerNumberKeyRelease (object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter) {
				Entity checkCustomer = GlobalVars.GlobalListEntity.SingleOrDefault (c => c.KeyId == txtCustomerNumber.Text.Trim ());

				if (checkCustomer != null && checkCustomer.Inactive == true) {
					MessageDG.ShowExclamation (this, Language.Translate(63), Language.Translate(20524));
				} else {
					currentCustomer = checkCustomer;
				}
				LoadCustomer (currentCustomer);
			}
		}

		protected void OnEntryCustomerNumberFocusOut (object o, Gtk.FocusOutEventArgs args)
		{
			// Temos de verificar se houve alterações no nº de cliente, porque um leitor de código de barras pode já ter feito o OnEntryCustomerNumberKeyRelease que está ligado ao scan do próprio
			if (currentCustomer != null && currentCustomer.KeyId != txtCustomerNumber.Text) {
				Entity checkCustomer = GlobalVars.GlobalListEntity.SingleOrDefault (c => c.KeyId == txtCustomerNumber.Text.Trim ());

				// Here an inactive customer is only reported on the console. The previous customer
				// is then reloaded.
				if (checkCustomer != null && checkCustomer.Inactive == true) {
					Console.WriteLine(Language.Translate(20524));
				} else {
					currentCustomer = checkCustomer;
				}
				LoadCustomer (currentCustomer);
			}
		}


		/// <summary>
		/// Return always triggers the lookup. Keypad Enter triggers it only when the entry holds a
		/// valid integer. A missing id leaves currentUser null, so save is blocked until an
		/// employee is chosen.
		/// </summary>
		protected void OnEntryEmployeeNumberKeyRelease (object o, Gtk.KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Return || (args.Event.Key == Gdk.Key.KP_Enter && txtEmployeeNumber.GetInteger () != -1)) {
				currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault (e => e.Id == txtEmployeeNumber.GetInteger ());

				if (currentUser != null) {
					LoadUser (currentUser, false);
				}
			}
		}

		/// <summary>
		/// Typing over a loaded employee's number clears the selection. The one Changed event
		/// caused by LoadUser is absorbed by resetting _loaded.
		/// </summary>
		protected void OnEntryEmployeeNumberChange (object sender, EventArgs e)
		{
			if (currentUser != null) {
				if (!_loaded) {
					ClearUser ();
				} else {
					_loaded = false;
				}
			}
		}

		/// <summary>
		/// The combo's position indexes the list it was built from, so series and type stay matched
		/// to their lists.
		/// </summary>
		protected void OnComboBoxDocumentSerieChange (object sender, EventArgs e)
		{
			currentDocumentSerie = _listDocSeries [cmbSerie.Active];
		}

		protected void OnComboBoxDocumentTypeChange (object sender, EventArgs e)
		{
			currentDocumentType = _listDocTypes [cmbDocumetType.Active];
		}

		/// <summary>
		/// Builds search criteria from the reference row and shows the matches in a selection
		/// dialog. The chosen header is accepted only if it is not already listed and
		/// AddLinesRelations can place at least one of its lines in a grid.
		/// </summary>
		protected void OnButtonSearchRelatedDocClicked (XDctrButtonWT button)
		{
			DocumentSelectionCriteria criteria = new DocumentSelectionCriteria ();

			// With both combos set, the series comes from _listDocSeriesFull, the list cmbSerieIni
			// was built from.
			if (cmbSerieIni.Active >= 0 && cmbDocIni.Active >= 0) {
				criteria.SeriesId = _listDocSeriesFull [cmbSerieIni.Active].Id;
				criteria.TypeId = _listReferenceDocTypes [cmbDocIni.Active].Id;
			} else if (cmbSerieIni.Active >= 0) {
				criteria.SeriesId = _listDocSeries [cmbSerieIni.Active].Id;
			} else if (cmbDocIni.Active >= 0) {
				criteria.TypeId = _listReferenceDocTypes [cmbDocIni.Active].Id;
			}

			// A number above zero becomes an exact match, with InitialNumber equal to FinalNumber.
			if (txtNumberIni.GetInteger () > 0) {
				criteria.InitialNumber = txtNumberIni.GetInteger ();
				criteria.FinalNumber = txtNumberIni.GetInteger ();
			}

			criteria.InitialDate = filterCalendar.Value;
			// The date range runs from the filter date to the session date, or to now when no config was loaded.
			criteria.FinalDate = _xconfig != null ? _xconfig.SessionDate : DateTime.Now;

			// The search is limited to the current customer unless the selected reference type is
			// a global document.
			if (currentCustomer != null && cmbDocIni.Active >= 0 && !_listReferenceDocTypes [cmbDocIni.Active].GlobalDocument) {
				criteria.InitialEntity = currentCustomer.KeyId;
				criteria.FinalEntity = currentCustomer.KeyId;
			}

			// Tipos de Documentos
			if (currentDocumentType.InvoiceType.Equals ("NC") || currentDocumentType.KeyId.Equals ("NFE")) {
				criteria.InvoiceTypes = new List<string> () {
					"FT",
					"FR",
					"ND",
					"FS",
					"VD"
				};
			} else if (currentDocumentType.InvoiceType.Equals ("ND")) {
				criteria.InvoiceTypes = new List<string> () {
					"NC"
				};
			} else if (currentDocumentType.InvoiceType.Equals ("FC")) {
				criteria.InvoiceTypes = new List<string> () {
					"GC"
				};
			} else if (currentDocumentType.IsShipmentDocument () || currentDocumentType.InvoiceType.Equals ("FT") || currentDocumentType.InvoiceType.Equals ("FR") || currentDocumentType.InvoiceType.Equals ("FS") || currentDocumentType.InvoiceType.Equals ("VD")) {
				criteria.InvoiceTypes = new List<string> () {
					"GT",
					"GR",
					"GC",
					"GD",
					"GA",
					"NE",
					"ORC",
					"DI",
					"FPF",
					"FC"
				};
			} else {
				// Outros tipos de documentos são apenas permitidos os tipos para referencia, caso contrario
				// aparecem em sugestões mas é impossivel de relacionar.
				// Ex. Documentos Internos (IN) podem ser aparecer como sugestão do ponto de relação, mas nunca podem ser relacionados. 
			}

			DocumentHeaderProvider docHeaderManager = new DocumentHeaderProvider ();
			tmpDocList = docHeaderManager.GetAllHeaders (criteria);
			// A null result becomes an empty list so the selection dialog always has a list to
			// show.
			if (tmpDocList == null) {
				tmpDocList = new List<DocumentHeaderBE> ();
			}
			tmpRelatedDoc = null;

			QuickListSearchUI<DocumentHeaderBE> qlSearch = new QuickListSearchUI<DocumentHeaderBE> (this, tmpDocList, QuickSearchTypes.DocumentsHeaders, 800, 600);

			tmpRelatedDoc = qlSearch.GetSelectedItem ();
			if (tmpRelatedDoc == null) {
				return;
			}

			// Is already on list?
			if (listRelatedDocs.DocumentList.Any (d => d.SerieId == tmpRelatedDoc.SerieId && d.Number == tmpRelatedDoc.Number && d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId)) {
				MessageDG.ShowInfo (this, Constant.ApplicationName, "Este documento já se encontra na lista");
				return;
			}

			// Tratar de todas as linhas
			XConfigDocumentsTypesBE cfgDocType = null;
			// Fills the display fields from the type configuration. The grid's first column and
			// FillReferecesTxt read them.
			if ((cfgDocType = _listReferenceDocTypes.SingleOrDefault (d => d.Id == tmpRelatedDoc.DocumentTypeId)) != null) {
				tmpRelatedDoc.DocumentTypeDescriptionHolder = cfgDocType.Description;
				tmpRelatedDoc.DocumentKeyId = cfgDocType.KeyId;
				tmpRelatedDoc.InvoiceType = cfgDocType.InvoiceType;
			}

			if (AddLinesRelations (tmpRelatedDoc)) {
				listRelatedDocs.AddDocument (tmpRelatedDoc);
				FillReferecesTxt ();
			} else {
				MessageDG.ShowInfo (this, Constant.ApplicationName, "As linhas deste documento já foram referenciadas na totalidade");
			}
		}

		/// <summary>
		/// Parses the code before the en dash and applies it to every line in both grids. New lists
		/// are handed to ModifyList, but they hold the same row objects.
		/// </summary>
		protected void OnComboBoxCFOP_Changed(object sender, EventArgs e)
		{
			int valueCfop;

			List<ExtendedDocumentBodyBE> tempExtendedUnRelatedBodys = new List<ExtendedDocumentBodyBE>(unRelatedLines.DocumentList);
			List<ExtendedDocumentBodyBE> tempRelatedDocumentBodys = new List<ExtendedDocumentBodyBE>(relatedLines.DocumentList);

			if (cmbCFOP.Active != -1 && int.TryParse(cmbCFOP.ActiveText.Split('–')[0].Trim(), out valueCfop))
			{
				tempExtendedUnRelatedBodys.ForEach(x => x.CFOP = valueCfop);
				tempRelatedDocumentBodys.ForEach(x => x.CFOP = valueCfop);

				relatedLines.ModifyList(tempRelatedDocumentBodys);
				unRelatedLines.ModifyList(tempExtendedUnRelatedBodys);
			}
		}

		/// <summary>
		/// Applies the chosen code to a clone of the selected line and replaces the row with it. It
		/// then swaps the combo back to the CFOP button.
		/// </summary>
		protected void OnComboBoxCFOPFromItem_Changed(object sender, EventArgs e)
		{
			DataGridList<ExtendedDocumentBodyBE> selectedDataGridList = GetSelectedReferencedDataGridList();
			int valueCfop;

			if (selectedDataGridList != null && int.TryParse(comboBoxCFOPFromItem.ActiveText.Split('–')[0].Trim(), out valueCfop)) 
			{
				var selectedDocument = selectedDataGridList.GetSelectedDocument().Clone();
				selectedDocument.CFOP = valueCfop;

				selectedDataGridList.ModifySelectedDocument(selectedDocument);

				RefreshHBoxMoveButtons((uint)_hBoxFillMoveButtonsSize, btnCFOPFromItem, GetArrowBySelectedGrid());
			}
		}

		/// <summary>
		/// Loads the bodies of one reference document and works out how much of each can still be
		/// referenced. It returns true when any line was added to either grid. Failures are logged
		/// and return false.
		/// </summary>
		private bool AddLinesRelations (DocumentHeaderBE header)
		{
			try
			{
				DocumentReferenceProvider docMng = new DocumentReferenceProvider();
				List<DocumentReferenceBE> references = docMng.GetAllForDocument(header.Guid);
				SalesDocumentProvider docProvider = new SalesDocumentProvider();

				List<DocumentBodyBE> newBodys = new List<DocumentBodyBE>();
				List<DocumentBodyBE> othrBodys = new List<DocumentBodyBE> ();
				// Reads the bodies from "DocumentsBodys" and falls back to "DocBodysManual" when
				// that returns null.
				List<DocumentBodyBE> tempList = docProvider.GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");

				if (tempList == null) {
					tempList = docProvider.GetAllDocumentBodyOf (header.DocumentTypeId, header.SerieId, header.Number, "DocBodysManual");
				}

				if (tempList == null)
				{
					MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foram encontradas linhas para este documento");
					return false;
				}
				else
				{
					foreach (DocumentBodyBE detail in tempList)
					{
						// Unit prices are rebuilt from line totals, so a total of 30 over 4 units
						// gives 7.5. A zero quantity makes the decimal division throw, and the
						// catch then returns false.
						detail.RetailPrice = Math.Round(detail.TotalAmount / detail.Quantity, 6, MidpointRounding.AwayFromZero);
						detail.NetPrice = Math.Round(detail.TotalNetAmount / detail.Quantity, 6, MidpointRounding.AwayFromZero);

						// Discount fields are zeroed because the recomputed prices already include
						// them.
						detail.DiscountValue = 0;
						detail.Discount = "0";
						detail.HeaderDiscountAmount = 0;
						detail.DiscountPercent1 = 0;
						detail.DiscountPercent2 = 0;
						detail.DiscountPercent3 = 0;
						detail.TotalDiscounts = 0;

						// Subtracts the quantity other documents already reference. Example: 10
						// units with 3 referenced leaves 7.
						if (references != null)
						{
							//Só pode relacionar a quantidade original menos a que está devolvida
							decimal desacrementQuantiy = references.Sum(x => (x.OriginBodyGuid == detail.Guid ) ? x.Quantity : 0);
							detail.Quantity = detail.Quantity - desacrementQuantiy;
						}

						// Quantity already referenced in this session is shown again as a
						// related-grid row. Continuing the example, a session quantity of 2 gives
						// a related row of 2 and leaves 5 available.
						if (GlobalVars.GlobalDictionaryDocumentReferences != null)
						{
							//Ir verificar se esta linha já foi referenciada nesta sessão.
							decimal sessionReleatedQuantiy = GlobalVars.GlobalDictionaryDocumentReferences.Values.Sum(x => (x.OriginBodyGuid == detail.Guid) ? x.Quantity : 0);

							if (sessionReleatedQuantiy > 0)
							{
								//Calcular os valores para repor no Documento.
								var newBody = detail.Clone();
								newBody.Quantity = sessionReleatedQuantiy;

								DocumentBodyBO.GetInstance().CalculateBody(newBody, true);
								othrBodys.Add(newBody);
							}

							detail.Quantity = detail.Quantity - sessionReleatedQuantiy;
						}

						// Only lines with quantity left go to the unrelated grid, recalculated for
						// that quantity. Items with attributes get their attribute data loaded.
						if (detail.Quantity > 0)
						{
							DocumentBodyBO.GetInstance().CalculateBody(detail, true);
							if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId))
							{
								if (GlobalVars.GlobalDictionaryItems[detail.ItemKeyId].AttributeInfo.HasAttributes)
								{
									List<ItemAttributeElement> attributes = new SalesDocumentProvider().GetDetailAttributes(detail.Guid);
									detail.AttributesInfo = new ItemDocAttributeInfo();
									detail.AttributesInfo.Attributes = attributes;
								}
							}
							newBodys.Add(detail);
						}
					}

					bool modified = false;
					List<ExtendedDocumentBodyBE> extendedUnRelatedBodys = new List<ExtendedDocumentBodyBE>();
					List<ExtendedDocumentBodyBE> extendedRelatedBodys = new List<ExtendedDocumentBodyBE>();

					newBodys.ForEach(x => extendedUnRelatedBodys.Add(new ExtendedDocumentBodyBE { DocumentBodyBE = x }));
					othrBodys.ForEach(x => extendedRelatedBodys.Add(new ExtendedDocumentBodyBE { DocumentBodyBE = x }));

					// Rows are appended, not replacing what is there, so lines from earlier
					// referenced documents stay in the grids.
					if (newBodys.Count > 0)
					{
						unRelatedLines.DocumentList.AddRange(extendedUnRelatedBodys);
						unRelatedLines.ReConnectData();
						modified = true;
					}

					if (othrBodys.Count > 0) {
						relatedLines.DocumentList.AddRange(extendedRelatedBodys);
						relatedLines.ReConnectData();
						modified = true;
					}

					return modified;
				}
			}
			catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}

		/// <summary>
		/// Opens a numeric keypad. The value confirmed there is moved from whichever grid has a
		/// selection.
		/// </summary>
		private void OnBtnMoveQnt_Clicked(XDctrButtonWT sender)
		{
			MacEmployeeKeyboardWT macEmployeeKeyboardWT = new MacEmployeeKeyboardWT(this, Language.Translate(10302), 0);
			macEmployeeKeyboardWT.OnOKClickedEvent += delegate(double Value)
			{
				MoveItemsBetweenReferencedDataGridLists((decimal)Value);
			};
		}

		private void OnBtnMoveOne_Clicked(XDctrButtonWT sender) 
		{
			MoveItemsBetweenReferencedDataGridLists(1);
		}

		/// <summary>
		/// The unrelated grid is checked first. When both grids have a selection, lines move from
		/// unrelated to related.
		/// </summary>
		private void OnBtnMoveLine_Clicked(XDctrButtonWT sender) 
		{
			if (IsSelectedReferencedDataGridList(unRelatedLines))
			{
				MoveOneLineOfItems(unRelatedLines, relatedLines);
			}
			else if (IsSelectedReferencedDataGridList(relatedLines))
			{
				MoveOneLineOfItems(relatedLines, unRelatedLines);
			}
		}

		private void OnBtnMoveAll_Clicked(XDctrButtonWT sender)
		{
			if (IsSelectedReferencedDataGridList(unRelatedLines))
			{
				MoveAllItems(unRelatedLines, relatedLines);
			}
			else if (IsSelectedReferencedDataGridList(relatedLines))
			{
				MoveAllItems(relatedLines, unRelatedLines);
			}
		}

		/// <summary>
		/// Shows the per-line combo at the prompt entry with half the spacer padding. Without a
		/// selected line it only shows a message.
		/// </summary>
		private void OnBtnCFOPFromItem_Clicked(XDctrButtonWT sender) 
		{
			if (GetSelectedReferencedDataGridList() != null)
			{
				comboBoxCFOPFromItem.Active = 0;
				RefreshHBoxMoveButtons((uint)_hBoxFillMoveButtonsSize / 2, comboBoxCFOPFromItem, GetArrowBySelectedGrid());
			}
			else
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Selecione um registro para alterar o CFOP");
			}
		}

		/// <summary>
		/// Sets the arrow to down and keeps whichever CFOP widget is currently in the row. It then
		/// enables the move buttons.
		/// </summary>
		private void OnUnRelatedLines_FocusIn(object o, Gtk.FocusInEventArgs args)
		{
			RefreshHBoxMoveButtons((uint)GetHBoxFillMoveButtonsSize(), GetCurrentCFOPWidget(), arrowDown);
			SetSensitiveReferencedItemsButtons(true);
		}

		private void OnRelatedLines_FocusIn(object o, Gtk.FocusInEventArgs args)
		{
			RefreshHBoxMoveButtons((uint)GetHBoxFillMoveButtonsSize(), GetCurrentCFOPWidget(), arrowUp);
			SetSensitiveReferencedItemsButtons(true);
		}

		/// <summary>
		/// Removes the selected header together with every line of that document from both grids,
		/// from the global relation list, and from the session reference dictionary. The dictionary
		/// is rebuilt without entries whose origin is that document.
		/// </summary>
		protected void OnButtonDeleteRelatedDocClicked (XDctrButtonWT button)
		{
			if (listRelatedDocs.SelectedRow >= 0) {
				DocumentHeaderBE header = listRelatedDocs.GetSelectedDocument ();
				listRelatedDocs.RemoveDocument ();
				if (header != null) {
					if (GlobalVars.GlobalListDocRelations != null && GlobalVars.GlobalListDocRelations.Contains (header)) {
						GlobalVars.GlobalListDocRelations.Remove (header);
					}

					unRelatedLines.DocumentList.RemoveAll (delegate(ExtendedDocumentBodyBE x) {
						return x.DocumentBodyBE.DocumentGuid.Equals (header.Guid);
					});
					unRelatedLines.ReConnectData ();

					relatedLines.DocumentList.RemoveAll (delegate(ExtendedDocumentBodyBE x) {
						return x.DocumentBodyBE.DocumentGuid.Equals (header.Guid);
					});
					relatedLines.ReConnectData ();

					if (GlobalVars.GlobalDictionaryDocumentReferences != null) {
						GlobalVars.GlobalDictionaryDocumentReferences = GlobalVars.GlobalDictionaryDocumentReferences
							.Where (x => !x.Value.OriginDocumentGuid.Equals (header.Guid))
							.ToDictionary (x => x.Key, x => x.Value);
					}
				}
				this.FillReferecesTxt();
			}
		}

		/// <summary>
		/// Adds a reference document by series, type and number instead of by search. Both
		/// reference combos must have a selection, and their positions must fall inside the lists
		/// used below.
		/// </summary>
		protected void OnButtonSaveRelatedDocClicked (XDctrButtonWT button)
		{
			if (cmbSerieIni.Active < 0 || cmbDocIni.Active < 0) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate(14198));
				return;
			}
			if (docHeaderControler == null) {
				docHeaderControler = new DocumentHeaderBO ();
			}
			if (_listReferenceDocTypes.Count <= cmbDocIni.Active) {
				return;
			}
			if (_listDocSeries.Count <= cmbSerieIni.Active) {
				return;
			}

			int docType = _listReferenceDocTypes [cmbDocIni.Active].Id;
			int docSerie = _listDocSeries [cmbSerieIni.Active].Id;

			DocumentHeaderProvider headerProvider = new DocumentHeaderProvider();
			tmpRelatedDoc = null;
			// Looks in "DocumentsHeaders" first and then in "DocHeadersManual".
			tmpRelatedDoc = headerProvider.Get (txtNumberIni.GetInteger (), docSerie, docType, "DocumentsHeaders");
			if (tmpRelatedDoc == null) {
				tmpRelatedDoc = headerProvider.Get (txtNumberIni.GetInteger (), docSerie, docType, "DocHeadersManual");
			}
			if (tmpRelatedDoc == null) {
				MessageDG.ShowExclamation (this, Constant.ApplicationName, "Este documento não existe.\nPor favor selecione um novo documento.");
				return;
			}

			if (listRelatedDocs.DocumentList.Any (d => d.SerieId == tmpRelatedDoc.SerieId && d.Number == tmpRelatedDoc.Number && d.DocumentTypeId == tmpRelatedDoc.DocumentTypeId)) {
				MessageDG.ShowInfo (this, Constant.ApplicationName, "Este documento já se encontra na lista.");
				return;
			}

			// Without a customer, one is built from the document's entity fields and loaded.
			// LoadCustomer empties the grids before AddLinesRelations fills them.
			if (currentCustomer == null) {
				currentCustomer = new Entity () { KeyId = tmpRelatedDoc.EntityKeyId, Vat = tmpRelatedDoc.EntityVat, Name = tmpRelatedDoc.EntityDescription, Address = tmpRelatedDoc.EntityAddress, City = tmpRelatedDoc.EntityCity, State = tmpRelatedDoc.EntityState, PostalCode = tmpRelatedDoc.EntityPostalCode, Country = tmpRelatedDoc.EntityCountry };
				LoadCustomer (currentCustomer);
			}

			// A document from another VAT, compared ignoring case, is accepted only when its type
			// is a global shipment document.
			if (!tmpRelatedDoc.EntityVat.Equals (currentCustomer.Vat, StringComparison.InvariantCultureIgnoreCase)) {
				XConfigDocumentsTypesBE docConfig = _listReferenceDocTypes.FirstOrDefault(x => x.Id == tmpRelatedDoc.DocumentTypeId);
				if (docConfig == null || !docConfig.GlobalDocument || !docConfig.IsShipmentDocument())
				{
					MessageDG.ShowInfo (this, Constant.ApplicationName, "O documento seleccionado não pertence á mesma entidade.");
					return;
				}
			}

			// Tratar de todas as linhas
			XConfigDocumentsTypesBE cfgDocType = null;
			if ((cfgDocType = _listReferenceDocTypes.SingleOrDefault (d => d.Id == tmpRelatedDoc.DocumentTypeId)) != null) {
				tmpRelatedDoc.DocumentTypeDescriptionHolder = cfgDocType.Description;
				tmpRelatedDoc.DocumentKeyId = cfgDocType.KeyId;
				tmpRelatedDoc.InvoiceType = cfgDocType.InvoiceType;
			}

			if (this.AddLinesRelations (tmpRelatedDoc)) {
				listRelatedDocs.AddDocument (tmpRelatedDoc);
				FillReferecesTxt ();
			} else {
				MessageDG.ShowInfo (this, Constant.ApplicationName, "As linhas deste documento já foram referenciadas na totalidade");
			} 
			txtNumberIni.Text = "";
		}

		/// <summary>
		/// Concatenates "key serie/number " for each header. Two documents give, for example, "FT
		/// 1/25 NC 2/3 ".
		/// </summary>
		private void FillReferecesTxt ()
		{
			if (txtYourReference != null) {
				txtYourReference.Text = string.Empty;
				foreach (DocumentHeaderBE docHeader in listRelatedDocs.DocumentList) {
					txtYourReference.Text += docHeader.DocumentKeyId + " " + docHeader.SerieId.ToString() + "/" + docHeader.Number.ToString() + " ";
				}
			}
		}

		/// <summary>
		/// Runs the place search modally. Only an Accept response with a selected place fills the
		/// load fields.
		/// </summary>
		protected void OnButtonLoadClick (XDctrButtonWT button)
		{
			List<LoadUnloadPlaceBE> list = new LoadUnloadAddressProvider ().GetAll ();
			QuickListSearchUI<LoadUnloadPlaceBE> qlSearch = new QuickListSearchUI<LoadUnloadPlaceBE> (this, list, QuickSearchTypes.LoadUnloadPlaces, 800, 600);

			int result = qlSearch.Run ();

			if (result == (int)ResponseType.Accept) {
				LoadUnloadPlaceBE selectedPlace = qlSearch.GetSelectedItem ();

				if (selectedPlace != null) {
					txtLoadPlace.Text = selectedPlace.Description;
					txtLoadPlaceCity.Text = selectedPlace.City;
					txtLoadPlacePostalcode.Text = selectedPlace.PostalCode;
					cbxLoadcountry.Active = Localization.GetCountryIndex (selectedPlace.Country);
				}
			}
		}

		protected void OnButtonUnLoadClick (XDctrButtonWT button)
		{
			List<LoadUnloadPlaceBE> list = new LoadUnloadAddressProvider ().GetAll ();
			QuickListSearchUI<LoadUnloadPlaceBE> qlSearch = new QuickListSearchUI<LoadUnloadPlaceBE> (this, list, QuickSearchTypes.LoadUnloadPlaces, 800, 600);

			int result = qlSearch.Run ();

			if (result == (int)ResponseType.Accept) {
				LoadUnloadPlaceBE selectedPlace = qlSearch.GetSelectedItem ();

				if (selectedPlace != null) {
					txtUnloadPlace.Text = selectedPlace.Description;
					txtUnLoadPlaceCity.Text = selectedPlace.City;
					txtUnLoadPlacePostalcode.Text = selectedPlace.PostalCode;
					cbxUnLoadcountry.Active = Localization.GetCountryIndex (selectedPlace.Country);
				}
			}
		}

		/// <summary>
		/// Disables the keyboard button and enables it again only for a focused widget of one of
		/// four exact types. The comparison uses GetType() equality, so a subclass of these types
		/// does not match.
		/// </summary>
		protected void ActivateKeyboard (object sender, FocusInEventArgs args)
		{
			btKeyboard.Sensitive = false;
			if (sender.GetType () == typeof(Gtk.Entry)) {
				if ((sender as Gtk.Entry).IsFocus) {
					currentFocusedObject = sender;
					btKeyboard.Sensitive = true;
				}
			}
			if (sender.GetType () == typeof(Gtk.TextView)) {
				if ((sender as Gtk.TextView).IsFocus) {
					currentFocusedObject = sender;
					btKeyboard.Sensitive = true;
				}
			}
			if (sender.GetType () == typeof(FormatedEntryWT)) {
				if ((sender as FormatedEntryWT).IsFocus) {
					currentFocusedObject = sender;
					btKeyboard.Sensitive = true;
				}
			}
			if (sender.GetType () == typeof(EntryXD)) {
				if ((sender as EntryXD).IsFocus) {
					currentFocusedObject = sender;
					btKeyboard.Sensitive = true;
				}
			}
		}

		/// <summary>
		/// Opens the on-screen keyboard on the recorded widget. For an EntryXD, pressing Enter
		/// repeats the customer or employee lookup according to the entry's Name. A TextView gets
		/// the multi-line keyboard, and any other type does nothing.
		/// </summary>
		protected void OpenKeyboard (XDctrButtonWT sender)
		{
			if (currentFocusedObject != null) {
				keyboard = null;
				if (currentFocusedObject.GetType () == typeof(EntryXD)) {
					EntryXD entry = currentFocusedObject as EntryXD;
					keyboard = new KeyboardWT (this, ref entry, false);
					keyboard.OnEnterKeyPress += delegate {
						if ((entry) as EntryXD != null && entry.Name == "CustomerNumber") {
							currentCustomer = GlobalVars.GlobalListEntity.SingleOrDefault (c => c.KeyId == txtCustomerNumber.Text.Trim ());
							LoadCustomer (currentCustomer);
						} else if ((entry) as EntryXD != null && entry.Name == "EmployeeNumber" && txtEmployeeNumber.GetInteger () != -1) {
							currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault (e => e.Id == txtEmployeeNumber.GetInteger ());
							if (currentUser != null) {
								LoadUser (currentUser, false);
							}
						}
					};
					this.ShowAll ();
				} else if (currentFocusedObject.GetType () == typeof(Gtk.TextView)) {
					Gtk.TextView tvt = currentFocusedObject as Gtk.TextView;
					keyboard = new KeyboardWT (this, ref tvt, false, true);
					keyboard.Modal = true;
				}
			}
		}

		/// <summary>
		/// Returns true at the first failing rule, after showing its message. The order is: type,
		/// series, customer, employee, a missing CFOP on a related line under client country code
		/// 55, and referenced documents with no related lines.
		/// </summary>
		private bool HasInvalidFields()
		{
			if (currentDocumentType == null)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Tipo de Documento selecionado é inválido");
				return true;
			}

			if (currentDocumentSerie == null)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Serie selecionada é inválido");
				return true;
			}

			// A missing customer is allowed only for a document type that is both global and a
			// shipment document.
			if (currentCustomer == null)
			{
				if (!(currentDocumentType.GlobalDocument && currentDocumentType.IsShipmentDocument()))
				{
					MessageDG.ShowInfo(this, Constant.ApplicationName, "Cliente selecionado é inválido");
					return true;
				}
			}

			if (currentUser == null)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Empregado selecionado é inválido");
				return true;
			}

			ExtendedDocumentBodyBE documentWithoutCFOP = relatedLines.DocumentList.FirstOrDefault(x => x.CFOP == 0);
			if (documentWithoutCFOP != null && SolroMex.ClientCountryCode == 55)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Selecione um CFOP para o item " + documentWithoutCFOP.DocumentBodyBE.ItemKeyId);

				// Selects the first line without a CFOP so the user can fix it at once.
				relatedLines.SelectedRow = relatedLines.DocumentList.FindIndex(x => x.DocumentBodyBE.Guid == documentWithoutCFOP.DocumentBodyBE.Guid);

				return true;
			}
			if (listRelatedDocs.DocumentList.Count > 0 && relatedLines.DocumentList.Count <= 0)
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Deve referenciar as linhas do documento");
				return true;
			}

			return false;
		}

		private void SetSensitiveReferencedItemsButtons(bool sensitive)
		{
			btnMoveQnt.Sensitive = sensitive;
			btnMoveOne.Sensitive = sensitive;
			btnMoveLine.Sensitive = sensitive;
			btnMoveAll.Sensitive = sensitive;
			btnCFOPFromItem.Sensitive = sensitive;
		}

		/// <summary>
		/// Removes every child and repacks them in a fixed order: spacer, arrow, the four move
		/// buttons, then the given CFOP widget. The same widget objects are reused, so they must be
		/// removed before they can be packed again.
		/// </summary>
		private void RefreshHBoxMoveButtons(uint paddingHBoxFillMoveButtons, Widget cfopWidget, Widget arrowWidget)
		{
			//Remove all
			hBoxMoveButtons.Foreach(hBoxMoveButtons.Remove);

			//Add all
			hBoxFillMoveButtons = new Gtk.HBox();
			hBoxMoveButtons.PackStart(hBoxFillMoveButtons, true, false, paddingHBoxFillMoveButtons);
			hBoxMoveButtons.PackStart(arrowWidget, false, false, 5);
			hBoxMoveButtons.PackStart(btnMoveQnt, true, true, 5);
			hBoxMoveButtons.PackStart(btnMoveOne, true, true, 5);
			hBoxMoveButtons.PackStart(btnMoveLine, true, true, 5);
			hBoxMoveButtons.PackStart(btnMoveAll, true, true, 5);
			hBoxMoveButtons.PackStart(cfopWidget, true, true, 5);
			hBoxMoveButtons.ShowAll();
		}

		/// <summary>
		/// The related grid's selection decides the arrow, even when the unrelated grid also has
		/// one.
		/// </summary>
		private Widget GetArrowBySelectedGrid()
		{
			if (relatedLines.GetSelectedDocument() != null) return arrowUp;
			else return arrowDown;
		}

		private Boolean HBoxMoveButtonsContainsWidget(Widget widget)
		{
			return hBoxMoveButtons.AllChildren.Cast<Widget>().Contains(widget);
		}

		/// <summary>
		/// Reads the current CFOP mode from the row itself: the combo being packed means the
		/// per-line editor is open.
		/// </summary>
		private Widget GetCurrentCFOPWidget()
		{
			var retVal = (Widget)btnCFOPFromItem;
			if (HBoxMoveButtonsContainsWidget(comboBoxCFOPFromItem)) retVal = comboBoxCFOPFromItem;
			return retVal;
		}

		private int GetHBoxFillMoveButtonsSize()
		{
			if (HBoxMoveButtonsContainsWidget(comboBoxCFOPFromItem)) return _hBoxFillMoveButtonsSize / 2;
			else return _hBoxFillMoveButtonsSize;
		}

		/// <summary>
		/// The unrelated grid takes priority when both grids have a selected row.
		/// </summary>
		private DataGridList<ExtendedDocumentBodyBE> GetSelectedReferencedDataGridList()
		{
			ExtendedDocumentBodyBE unRelatedSelectedDocument = unRelatedLines.GetSelectedDocument();
			ExtendedDocumentBodyBE relatedSelectedDocument = relatedLines.GetSelectedDocument();

			if (unRelatedSelectedDocument != null) return unRelatedLines;
			else if (relatedSelectedDocument != null) return relatedLines;
			else return null;
		}

		private Boolean IsSelectedReferencedDataGridList(DataGridList<ExtendedDocumentBodyBE> referencedDataGridList)
		{
			return referencedDataGridList.GetSelectedDocument() != null;
		}

		/// <summary>
		/// Merges into the destination row that has the same body Guid, or creates a new row when
		/// there is none.
		/// </summary>
		private void MoveItems(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList, Decimal quantityToMove)
		{
			ExtendedDocumentBodyBE sourceDocument = sourceDataGridList.GetSelectedDocument();
			if (sourceDocument != null)
			{
				ExtendedDocumentBodyBE destinationDocument = GetSameDocumentInDestinationGrid(sourceDocument, destinationDataGridList);
				if (destinationDocument != null)
				{
					MoveExistingBodysBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, destinationDocument, quantityToMove);
				}
				else
				{
					MoveNewBodysBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, quantityToMove);
				}
			}
		}

		/// <summary>
		/// Moving the whole quantity or more merges the entire row. A smaller amount moves only
		/// part of it. The source selection index is restored afterwards.
		/// </summary>
		private void MoveExistingBodysBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList,
		                                                   DataGridList<ExtendedDocumentBodyBE> destinationDataGridList,
		                                                   ExtendedDocumentBodyBE sourceDocument, ExtendedDocumentBodyBE destinationDocument, Decimal quantityToMove)
		{
			int sourceIndex = sourceDataGridList.SelectedRow;

			if (quantityToMove >= sourceDocument.DocumentBodyBE.Quantity)
			{
				MoveExistingDocumentBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, destinationDocument);
			}
			else
			{
				MoveExistingItemBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, destinationDocument, quantityToMove);
			}

			sourceDataGridList.SelectedRow = sourceIndex;
		}

		/// <summary>
		/// Moving the whole quantity or more moves the row object itself. A smaller amount leaves
		/// the source in place and adds a clone carrying the moved amount.
		/// </summary>
		private void MoveNewBodysBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList, 
		                                              ExtendedDocumentBodyBE sourceDocument, Decimal quantityToMove)
		{
			int sourceIndex = sourceDataGridList.SelectedRow;

			if (quantityToMove >= sourceDocument.DocumentBodyBE.Quantity)
			{
				MoveNewDocumentBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument);
			}
			else
			{
				MoveNewItemBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, sourceDocument.Clone(), quantityToMove);
			}

			sourceDataGridList.SelectedRow = sourceIndex;
		}

		private void MoveExistingItemBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList,
		                                                  ExtendedDocumentBodyBE sourceDocument, ExtendedDocumentBodyBE destinationDocument, Decimal quantityToMove)
		{
			// Example: source 5, destination 2, move 3. The source becomes 2 and the destination
			// 5, and both are recalculated.
			Decimal newSourceQuantity = sourceDocument.DocumentBodyBE.Quantity - quantityToMove;
			Decimal newDestinationQuantity = destinationDocument.DocumentBodyBE.Quantity + quantityToMove;
			UpdateDocuments(sourceDocument, destinationDocument, newSourceQuantity, newDestinationQuantity);

			destinationDataGridList.ReConnectData();
			sourceDataGridList.ReConnectData();
		}

		private void MoveNewItemBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList,
		                                             ExtendedDocumentBodyBE sourceDocument, ExtendedDocumentBodyBE destinationDocument, Decimal quantityToMove)
		{
			// Example: source 5, move 2. The source keeps 3 and the clone is added with 2.
			Decimal newSourceQuantity = sourceDocument.DocumentBodyBE.Quantity - quantityToMove;
			UpdateDocuments(sourceDocument, destinationDocument, newSourceQuantity, quantityToMove);
			destinationDataGridList.DocumentList.Add(destinationDocument);

			sourceDataGridList.ReConnectData();
			destinationDataGridList.ReConnectData();
		}

		private void UpdateDocuments(ExtendedDocumentBodyBE sourceDocument, ExtendedDocumentBodyBE destinationDocument, Decimal quantitySourceDocument, Decimal quantityDestinationDocument)
		{
			RecalculateDocument(sourceDocument, quantitySourceDocument);
			RecalculateDocument(destinationDocument, quantityDestinationDocument);

			// The destination row always takes the source row's CFOP.
			destinationDocument.CFOP = sourceDocument.CFOP;
		}

		private void MoveExistingDocumentBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList,
		                                                      ExtendedDocumentBodyBE sourceDocument, ExtendedDocumentBodyBE destinationDocument)
		{
			// The source row is dropped and its quantity added to the matching destination row,
			// which also takes its CFOP.
			sourceDataGridList.DocumentList.Remove(sourceDocument);
			sourceDataGridList.ReConnectData();

			destinationDocument.CFOP = sourceDocument.CFOP;
			RecalculateDocument(destinationDocument, destinationDocument.DocumentBodyBE.Quantity + sourceDocument.DocumentBodyBE.Quantity);

			destinationDataGridList.ReConnectData();
		}

		private void MoveNewDocumentBetweenDataGridLists(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList,
		                                                 ExtendedDocumentBodyBE selectedDocument)
		{
			sourceDataGridList.DocumentList.Remove(selectedDocument);
			sourceDataGridList.ReConnectData();

			destinationDataGridList.DocumentList.Add(selectedDocument);
			destinationDataGridList.ReConnectData();
		}

		private void MoveOneLineOfItems(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList)
		{
			ExtendedDocumentBodyBE sourceDocument = sourceDataGridList.GetSelectedDocument();
			if (sourceDocument != null)
			{
				ExtendedDocumentBodyBE destinationDocument = GetSameDocumentInDestinationGrid(sourceDocument, destinationDataGridList);
				if (destinationDocument != null)
				{
					MoveExistingDocumentBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument, destinationDocument);
				}
				else
				{
					MoveNewDocumentBetweenDataGridLists(sourceDataGridList, destinationDataGridList, sourceDocument);
				}
			}
		}

		/// <summary>
		/// Moves every row of the source, merging quantities into rows with the same Guid and
		/// adding the rest. The source is cleared only after the loop, because the foreach
		/// enumerates that same list.
		/// </summary>
		private void MoveAllItems(DataGridList<ExtendedDocumentBodyBE> sourceDataGridList, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList)
		{
			foreach (ExtendedDocumentBodyBE sourceDocument in sourceDataGridList.DocumentList)
			{
				ExtendedDocumentBodyBE destinationDocument = GetSameDocumentInDestinationGrid(sourceDocument, destinationDataGridList);
				if (destinationDocument != null)
				{
					RecalculateDocument(destinationDocument, destinationDocument.DocumentBodyBE.Quantity + sourceDocument.DocumentBodyBE.Quantity);
				}
				else
				{
					destinationDataGridList.DocumentList.Add(sourceDocument);
				}
			}

			sourceDataGridList.DocumentList.Clear();

			sourceDataGridList.ReConnectData();
			destinationDataGridList.ReConnectData();
		}

		private void MoveItemsBetweenReferencedDataGridLists(Decimal quantityToMove)
		{
			if (IsSelectedReferencedDataGridList(unRelatedLines))
			{
				MoveItems(unRelatedLines, relatedLines, quantityToMove);
			}
			else if (IsSelectedReferencedDataGridList(relatedLines))
			{
				MoveItems(relatedLines, unRelatedLines, quantityToMove);
			}
		}

		/// <summary>
		/// Sets the new quantity, then CalculateBody recomputes the body's totals from it.
		/// </summary>
		private void RecalculateDocument(ExtendedDocumentBodyBE document, Decimal quantity)
		{
			document.DocumentBodyBE.Quantity = quantity;
			DocumentBodyBO.GetInstance().CalculateBody(document.DocumentBodyBE, true);
		}

		private ExtendedDocumentBodyBE GetSameDocumentInDestinationGrid(ExtendedDocumentBodyBE sourceDocument, DataGridList<ExtendedDocumentBodyBE> destinationDataGridList)
		{
			// Rows are matched on DocumentBodyBE.Guid. A partial move merges into an existing row
			// only when the two carry the same Guid.
			return destinationDataGridList.DocumentList.FirstOrDefault(x => x.DocumentBodyBE.Guid == sourceDocument.DocumentBodyBE.Guid);
		}

		/// <summary>
		/// Grid row wrapper around a DocumentBodyBE. Its read-only properties pass body values
		/// through under the names used in relatedLinesColumns. CFOP is kept on the wrapper, not on
		/// the body, and save copies it onto the item.
		/// </summary>
		private class ExtendedDocumentBodyBE
		{
			private DocumentBodyBE _currentDocumentBodyBE;

			public DocumentBodyBE DocumentBodyBE 
			{
				get { return _currentDocumentBodyBE; }
				set { _currentDocumentBodyBE = value; }
			}
			public String ItemKeyId { get { return DocumentBodyBE.ItemKeyId; } }
			public String ItemDescription { get { return DocumentBodyBE.ItemDescription; } }
			public Decimal Quantity { get { return DocumentBodyBE.Quantity; } }
			public Decimal RetailPrice { get { return DocumentBodyBE.RetailPrice; } }
			public Decimal TotalAmount { get { return DocumentBodyBE.TotalAmount; } }
			public int CFOP { get; set; }

			public ExtendedDocumentBodyBE ()
			{
				_currentDocumentBodyBE = new DocumentBodyBE();
			}

			/// <summary>
			/// MemberwiseClone copies CFOP. The body is cloned separately so a quantity change on
			/// one row does not affect the other.
			/// </summary>
			public ExtendedDocumentBodyBE Clone()
			{
				ExtendedDocumentBodyBE clonedExtendedDocumentBodyBE = (ExtendedDocumentBodyBE) this.MemberwiseClone();
				clonedExtendedDocumentBodyBE.DocumentBodyBE = _currentDocumentBodyBE.Clone();
				return clonedExtendedDocumentBodyBE;
			}
		}
	}
}
