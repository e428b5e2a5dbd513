/*
 * Implements a modal Gtk dialog for creating, editing, duplicating and deleting document types. A
 * grid on the right lists the types read from DocumentTypeProvider; activating a row, or leaving
 * the Id entry, loads that record into the form through LoadByKeyId. The combos are filled by
 * position in PopulateCombos, and saving writes those positions back onto the entity, so the order
 * of the appended texts is part of the stored data. When the print system combo is at index 1,
 * VerifyA4Data swaps in an XDR report file chooser, and Save writes a matching "FCONTA,<KeyId>"
 * report row holding print, copies, save and merge parameters. CleanUp resets the form and the
 * current entity between operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
  /// <summary>
  /// Builds its whole widget tree in code in MyBuild. Every widget field below is assigned there,
  /// before the constructor wires events or reads any widget.
  /// </summary>
  public class XConfigDocumentsTypesUI : Gtk.Window
  {
    private Gtk.ScrolledWindow ScroolBarLarge;
    private Gtk.Label labelPrintSystem;
    private Gtk.Label labelInvoiceType;
    private Gtk.VBox vbox5;
    private Gtk.HBox hbox16;
    private Gtk.VBox vbox2;
    private Gtk.HBox hbox1;
    private Gtk.VBox vbox3;
    private Gtk.HBox hbox3;
    private Gtk.Label labelId;
    private Gtk.Entry txtId;
    private Gtk.Fixed fixed2;
    private Gtk.HBox hbox4;
    private Gtk.HBox hbox66;
    private Gtk.Label labelDescription;
    private Gtk.Entry txtDescription;
    private Gtk.CheckButton chkInactive;
    private Gtk.CheckButton chkValued;
    private Gtk.HBox hbox10;
    private Gtk.HBox hbox11;
    private NotebookXD notebook2;
    /// <summary>
    /// Page of the print system tab. VerifyA4Data packs either vBoxA4FileChooser or vBoxCupon into
    /// it, depending on the print system index.
    /// </summary>
    private Gtk.VBox vbox4;
    private Gtk.HBox hbox12;
    private Gtk.Label labelPrintSystemType;
    private Gtk.ComboBox cmbPrintSystem;
    /// <summary>
    /// Packed into vbox4 only while the print system combo is at index 1. Holds the XDR file row,
    /// the print check, the copies combo and the merge check, and it also receives chkSaveDocuments
    /// while it is packed.
    /// </summary>
    private Gtk.VBox vBoxA4FileChooser;
    /// <summary>
    /// Used for every print system index other than 1. MyBuild creates it but does not pack it;
    /// only VerifyA4Data puts it into vbox4.
    /// </summary>
    private Gtk.VBox vBoxCupon;
    private XDctrButtonWT buttonCuponConfig;
    private Gtk.VBox vBoxA4;
    private Gtk.HBox hBoxA4FileChooser_File;
    private Gtk.Label labelPrintSystemType1;
    private Gtk.FileChooserButton fcbFcontaFile;
    private Gtk.HBox hbox13;
    private Gtk.CheckButton chkPrint;
    private Gtk.CheckButton chkSaveDocuments;
    private Gtk.CheckButton chkMergeDocuments;
    /// <summary>
    /// Copies selector. Its four entries are inserted in the constructor, and GetNVias and
    /// GetNViasValue convert between its index and the copies count stored in the report
    /// parameters.
    /// </summary>
    private Gtk.ComboBox cmbVias;
    private NotebookXD notebook1;
    private Gtk.VBox vbox1;
    private Gtk.HBox hbox6;
    private Gtk.Label labelType;
    private Gtk.ComboBox cmbTypes;
    private Gtk.HBox hbox7;
    private Gtk.Label labelStock;
    private Gtk.ComboBox cmbStockFlow;
    private Gtk.HBox hbox8;
    private Gtk.Label labelCheckingAccount;
    private Gtk.ComboBox cmbCheckingAccountFlow;
    private Gtk.HBox hbox9;
    private Gtk.Label labelCashier;
    private Gtk.ComboBox cmbCashierFlow;
    private Gtk.ComboBox cmbDefaultCashierAccount;
    private Gtk.ComboBox cmbMove;
    private Gtk.ComboBox cmbBatchType;
    private Gtk.ComboBox cmbSerialNumber;
    private Gtk.CheckButton chkForceAskBatches;
    private Gtk.Fixed fixed1;
    private Gtk.HBox hbox2;
    private XDctrButtonWT keyboardButton;
    private XDctrButtonWT buttonNew;
    private XDctrButtonWT buttonDuplicate;
    private Gtk.Fixed fixed4;
    private XDctrButtonWT buttonDelete;
    private XDctrButtonWT buttonClose;
    private XDctrButtonWT buttonSave;
    private NotebookXD notebook3;
    private Gtk.ComboBox cmbInvoiceType;
    private Gtk.Label labelWarning;
    private Gtk.Label labelReplacementDocumentType;
    private Gtk.ComboBox cmbReplacementDocumentType;
    /// <summary>
    /// Choices for the replacement document type: the global types whose InvoiceType is FT or FR,
    /// plus a blank entry with Id 0 inserted at index 0. Because of that entry, a combo index
    /// equals a list index, and index 0 stands for no replacement.
    /// </summary>
    private List<XConfigDocumentsTypesBE> _types;
    private Gtk.HBox hbox14;
    private Gtk.HBox hbox15;
    private Gtk.Label labelLimitValue;
    private Gtk.Label labelOperations;
    private XDctrNumbersWT txtLimitValue;
    private NotebookXD notebook4;
    private Gtk.VBox vboxLimits;
    private Gtk.HBox hboxLimits1;
    private Gtk.HBox hboxLimits2;
    private Gtk.Label labelNifLimit;
    private XDctrNumbersWT txtNifLimit;
    private Gtk.Label labelFullInfoLimit;
    private XDctrNumbersWT txtFullInfoLimit;
    /// <summary>
    /// Voucher tab. It is visible only while the selected invoice type is DCP, VCH or NC, and
    /// CleanUp hides it.
    /// </summary>
    private NotebookXD notebook5;
    private Gtk.VBox vboxVoucher;
    private Gtk.Label labelVoucherExpirationDays;
    private XDctrNumbersWT txtVoucherExpirationDays;
    private Gtk.Label labelVoucherDeductibleAfter;
    private XDctrNumbersWT txtVoucherDeductibleAfter;
    /// <summary>
    /// Always created, and read by CleanUp, LoadByKeyId and Save. It is packed into the layout only
    /// when the client country code equals 351; elsewhere it stays unpacked but still keeps and
    /// saves its Active value.
    /// </summary>
    private Gtk.CheckButton chkGlobalDocument;

    /// <summary>
    /// Used as TransientFor inside MyBuild, so the constructor assigns it before calling MyBuild.
    /// </summary>
    Window parentWindow;

    private DataGridList<XConfigDocumentsTypesBE> gridDoctypes;
	  /// <summary>
	  /// Rows shown in the grid. ReloadList replaces this list as a whole after every save,
	  /// duplicate or delete, and publishes the same instance to GlobalVars.
	  /// </summary>
	  private List<XConfigDocumentsTypesBE> _listDoctypes;
	  /// <summary>
	  /// Holds the entries of cmbDefaultCashierAccount in the same order as the combo. Index 0 is a
	  /// placeholder with Id 0, so a combo index maps straight to an account, and index 0 is saved
	  /// as no default account.
	  /// </summary>
	  private List<BusinessAccount> _cashierAccountsList;
	  /// <summary>
	  /// A single provider instance serves every Get, Save, Delete, existence check and list reload
	  /// in this window.
	  /// </summary>
	  private DocumentTypeProvider _documentTypeProvider;
	  /// <summary>
	  /// Record currently shown in the form. CleanUp replaces it with a new empty entity rather
	  /// than null, and LoadByKeyId replaces it with the stored record.
	  /// </summary>
	  private XConfigDocumentsTypesBE _doctype;
	  /// <summary>
	  /// Maps invoice type codes to translated labels, built by GetInvoiceTypes. Its key order is
	  /// the cmbInvoiceType index order: Keys.ElementAtOrDefault(Active) turns an index into a
	  /// code, and Keys IndexOf turns a code back into an index.
	  /// </summary>
	  private Dictionary<string,string> _invoiceTypes;
	  /// <summary>
	  /// Last entry or text view that gained focus. ActivateKeyboard records it, and OpenKeyboard
	  /// uses it to decide which widget the on-screen keyboard edits.
	  /// </summary>
	  private object currentFocusedObject;

    /// <summary>
    /// The steps run in a required order. The cashier account list must exist before MyBuild,
    /// because MyBuild builds cmbDefaultCashierAccount from it. PopulateCombos needs the combos
    /// that MyBuild created. CleanUp runs last, once every widget and the invoice type map exist.
    /// </summary>
    public XConfigDocumentsTypesUI(Gtk.Window parent)
      : base(Gtk.WindowType.Toplevel)
    {
      this.parentWindow = parent;

      // Index 0 is the "none" entry with Id 0; the translated text is only its display name.
      _cashierAccountsList = new List<BusinessAccount>() { new BusinessAccount { Id = 0, Name = Language.Translate(10493) } };
      // Offers only accounts that are non-null, not offline and of Type 1. They follow the
      // placeholder in the order of the global list.
      _cashierAccountsList.AddRange(GlobalVars.GlobalListBusinessAccount.Where(c => c != null 
                                                               && !c.Offline 
                                                               && c.Type == 1));

      this.MyBuild();
      DeleteEvent += new DeleteEventHandler(OnDeleteEvent);
      this.PopulateCombos();


      _documentTypeProvider = new DocumentTypeProvider();
      // The grid rows come from GetXDOnlyTypes; ReloadList later refreshes them with the same
      // call.
      _listDoctypes = _documentTypeProvider.GetXDOnlyTypes();

      // Each column spec is a "header,property,alignment" string: the first column binds KeyId and
      // the second binds Description.
      gridDoctypes = new DataGridList<XConfigDocumentsTypesBE>(this._listDoctypes, new string[] { Language.Translate(4294) + ",KeyId,left", Language.Translate(4295) + ",Description,left" });
      // Activating a row runs OnRowActivated, which loads the selected record into the form.
      gridDoctypes.RowActivated += OnRowActivated;
      gridDoctypes.SetDataGridLines(TreeViewGridLines.Both); 
			gridDoctypes.WidthRequest = 195;
			gridDoctypes.ShowAll();
      // Places the grid in hbox15, the right-hand pane that MyBuild left empty beside the form
      // column.
      this.hbox15.PackStart(this.gridDoctypes, true, true, 1);
      // From here on, every change of the print system index runs VerifyA4Data to repack the print
      // tab. This includes programmatic changes made while LoadByKeyId fills the form.
      this.cmbPrintSystem.Changed += new EventHandler(this.OncmbPrintSystemChanged);
      this.ShowAll();

      // ShowAll just made every packed widget visible, so the A4 box is hidden again here.
      // VerifyA4Data shows it again only for print system index 1.
      this.vBoxA4FileChooser.Hide();
      this.vBoxA4FileChooser.HideAll();
      this.fcbFcontaFile.Name = "A4";
      // The chooser offers only files matching *.xdr; the filter's display name is the pattern
      // itself.
      var filter = new Gtk.FileFilter();
      filter.Name = "*.xdr";
      filter.AddPattern("*.xdr");
      this.fcbFcontaFile.AddFilter(filter);
      // Four copies options at indices 0 to 3. GetNVias turns them into "2", "3", "4" and "1"
      // respectively.
      this.cmbVias.InsertText(0, Language.Translate(5006));
      this.cmbVias.InsertText(1, Language.Translate(12277));
      this.cmbVias.InsertText(2, Language.Translate(12278));
      this.cmbVias.InsertText(3, Language.Translate(4061));

      // Replaces the label that MyBuild gave chkPrint.
      this.chkPrint.Label = Language.Translate(12279);

      // The keyboard button starts disabled. ActivateKeyboard enables it only when a supported
      // widget takes focus.
      this.keyboardButton.Sensitive = false;
      this.keyboardButton.Clicked += OpenKeyboard;
      this.txtId.FocusInEvent += ActivateKeyboard;
      this.txtDescription.FocusInEvent += ActivateKeyboard;

      // For the numeric controls, the focus handler is attached to their inner CurrentEntry rather
      // than to the control itself.
      this.txtFullInfoLimit.CurrentEntry.FocusInEvent += ActivateKeyboard;
      this.txtLimitValue.CurrentEntry.FocusInEvent += ActivateKeyboard;
      this.txtNifLimit.CurrentEntry.FocusInEvent += ActivateKeyboard;
      this.txtVoucherDeductibleAfter.CurrentEntry.FocusInEvent += ActivateKeyboard;
      this.txtVoucherExpirationDays.CurrentEntry.FocusInEvent += ActivateKeyboard;

      // Leaves the form in the new-record state, with an empty entity in _doctype.
      this.CleanUp();
    }

    /// <summary>
    /// Creates and nests every widget. A Fixed container filling the window holds vbox2, which
    /// stacks a scrolled viewport above the button row hbox2. The viewport holds hbox1, made of the
    /// form column vbox3 and the grid pane hbox15. Some widgets are built even when a license
    /// module or country code keeps them out of the layout, and vBoxCupon is built but left for
    /// VerifyA4Data to pack, so other methods can always read and set them.
    /// </summary>
    private void MyBuild()
    {

      //Widget XRest.XConfigDocumentsTypesUI
      const int width = 660;
      // The base height is 730 on Mac or X11 and 760 elsewhere. Both dimensions then go through
      // ViewUtils scaling, as do the background and the vbox2 size further down.
      var height = Platform.IsMac || Platform.IsX11 ? 730 : 760;
      this.Name = "XRest.XConfigDocumentsTypesDG";
      // A modal, undecorated, non-resizable dialog kept above its parent; the scaled size requests
      // set its final size.
      this.Modal = true;
      this.WidthRequest = ViewUtils.scale(width);
      this.HeightRequest = ViewUtils.scaleHeight(height);
      this.TransientFor = this.parentWindow;
      this.TypeHint = Gdk.WindowTypeHint.Dialog;
      this.Title = Language.Translate(10486);
      this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
      this.Resizable = false;
      this.Decorated = false;

      // Container child XRest.XConfigDocumentsTypesUI.Gtk.Container+ContainerChild
      this.ScroolBarLarge = new Gtk.ScrolledWindow();
      this.ScroolBarLarge.CanFocus = true;
      this.ScroolBarLarge.Name = "ScroolBarLarge";
      this.ScroolBarLarge.ShadowType = Gtk.ShadowType.In;

      var viewport = new Gtk.Viewport();
      viewport.ShadowType = Gtk.ShadowType.None;

      this.vbox2 = new Gtk.VBox();
      vbox2.Name = "vbox2";
      vbox2.Spacing = 6;
      vbox2.BorderWidth = ((uint)(10));

      // Container child vbox2.Gtk.Box+BoxChild
      this.hbox1 = new Gtk.HBox();
      this.hbox1.Name = "hbox1";
      this.hbox1.Spacing = 6;

      // Container child hbox1.Gtk.Box+BoxChild
      this.vbox3 = new Gtk.VBox();
      this.vbox3.Name = "vbox3";
      this.vbox3.Spacing = 6;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox3 = new Gtk.HBox();
      this.hbox3.Name = "hbox3";
      this.hbox3.Spacing = 6;

      // Container child hbox3.Gtk.Box+BoxChild
      this.labelId = new Gtk.Label();
      this.labelId.WidthRequest = 60;
      this.labelId.Name = "labelId";
      this.labelId.Xalign = 0F;
      this.labelId.LabelProp = Language.Translate(4251) + " :";
      this.hbox3.Add(this.labelId);
      Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox3[this.labelId]));
      w1.Position = 0;
      w1.Expand = false;
      w1.Fill = false;

      // Container child hbox3.Gtk.Box+BoxChild
      this.txtId = new Gtk.Entry();
      this.txtId.WidthRequest = 20;
      this.txtId.CanFocus = true;
      this.txtId.Name = "txtId";
      this.txtId.IsEditable = true;
      // Key ids are limited to three characters, the same limit OnButtonDuplicateClicked applies
      // to a typed key.
      this.txtId.MaxLength = 3;
      this.txtId.InvisibleChar = '●';
      this.hbox3.Add(this.txtId);
      Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox3[this.txtId]));
      w2.Position = 1;

      // Container child hbox3.Gtk.Box+BoxChild
      this.fixed2 = new Gtk.Fixed();
      this.fixed2.Name = "fixed2";
      this.fixed2.HasWindow = false;
      this.hbox3.Add(this.fixed2);
      Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox3[this.fixed2]));
      w3.Position = 2;
      this.vbox3.Add(this.hbox3);
      Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
      w4.Position = 0;
      w4.Expand = false;
      w4.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox4 = new Gtk.HBox();
      this.hbox4.Name = "hbox4";
      this.hbox4.Spacing = 6;

      // Container child hbox4.Gtk.Box+BoxChild
      this.labelDescription = new Gtk.Label();
      this.labelDescription.WidthRequest = 60;
      this.labelDescription.Name = "labelDescription";
      this.labelDescription.Xalign = 0F;
      this.labelDescription.LabelProp = Language.Translate(4252) + " :";
      this.hbox4.Add(this.labelDescription);
      Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox4[this.labelDescription]));
      w5.Position = 0;
      w5.Expand = false;
      w5.Fill = false;

      // Container child hbox4.Gtk.Box+BoxChild
      this.txtDescription = new Gtk.Entry();
      this.txtDescription.CanFocus = true;
      this.txtDescription.Name = "txtDescription";
      this.txtDescription.IsEditable = true;
      this.txtDescription.InvisibleChar = '●';
      this.hbox4.Add(this.txtDescription);
      Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hbox4[this.txtDescription]));
      w6.Position = 1;
      this.vbox3.Add(this.hbox4);
      Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox4]));
      w7.Position = 1;
      w7.Expand = false;
      w7.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox66 = new Gtk.HBox();
      this.hbox66.Spacing = 6;

      // Container child hbox66.Gtk.Box+BoxChild
      this.chkInactive = new Gtk.CheckButton();
      this.chkInactive.CanFocus = true;
      this.chkInactive.Name = "chkInactive";
      this.chkInactive.Label = Language.Translate(30975);
      this.hbox66.Add(this.chkInactive);
      Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.hbox66[this.chkInactive]));
      w8.Position = 0;
      this.vbox3.Add(this.hbox66);
      Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox66]));
      w9.Position = 2;
      w9.Expand = false;
      w9.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox66 = new Gtk.HBox();
      this.hbox66.Spacing = 6;

      // Container child hbox66.Gtk.Box+BoxChild
      this.chkValued = new Gtk.CheckButton();
      this.chkValued.CanFocus = true;
      this.chkValued.Name = "chkValued";
      this.chkValued.Label = Language.Translate(35313);
      this.hbox66.Add(this.chkValued);
      Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.hbox66[this.chkValued]));
      w10.Position = 0;
      this.vbox3.Add(this.hbox66);
      Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox66]));
      w11.Position = 3;
      w11.Expand = false;
      w11.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox10 = new Gtk.HBox();
      this.hbox10.Name = "hbox10";
      this.hbox10.Spacing = 6;

      // Container child hbox10.Gtk.Box+BoxChild
      this.notebook3 = new NotebookXD();
      this.notebook3.CanFocus = true;
      this.notebook3.Name = "notebook3";

      // Container child notebook3.Gtk.Notebook+NotebookChild
      this.vbox5 = new Gtk.VBox();
      this.vbox5.Name = "vbox5";
      this.vbox5.Spacing = 6;

      // Container child vbox5.Gtk.Box+BoxChild
      this.hbox16 = new Gtk.HBox();
      this.hbox16.Name = "hbox16";
      this.hbox16.Spacing = 6;

      // Container child hbox16.Gtk.Box+BoxChild
      this.cmbInvoiceType = Gtk.ComboBox.NewText();
      this.cmbInvoiceType.Name = "cmbInvoiceType";
      // Turns the selected index into a code through _invoiceTypes. With no selection,
      // ElementAtOrDefault yields null and every else branch runs. The widgets it touches are
      // created further down in this method; the handler only runs on a change after construction.
      this.cmbInvoiceType.Changed += (sender, e) =>
       {
         var invoiceType = _invoiceTypes.Keys.ElementAtOrDefault(this.cmbInvoiceType.Active);
         // The voucher tab is shown for DCP, VCH and NC.
         if (invoiceType == "DCP" || invoiceType == "VCH"  ||
             invoiceType == "NC")
         {
           this.notebook5.Visible = true;
         }
         else
         {
           this.notebook5.Visible = false;
         }

         // DI and CAS show a translated warning under the combo; any other code clears and hides
         // it.
         if (invoiceType == "DI"|| invoiceType == "CAS")
         {
           this.labelWarning.LabelProp = Language.Translate(39456);
           this.labelWarning.Visible = true;
         }
         else
         {
           this.labelWarning.LabelProp = string.Empty;
           this.labelWarning.Visible = false;
         }

         // The replacement document type row appears only for the FS or VD codes.
         if (invoiceType == "FS" || invoiceType == "VD")
         {
           this.labelReplacementDocumentType.Visible = true;
           this.cmbReplacementDocumentType.Visible = true;
         }
         else
         {
           this.labelReplacementDocumentType.Visible = false;
           this.cmbReplacementDocumentType.Visible = false;
         }
       };

      this.hbox16.Add(this.cmbInvoiceType);
      Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox16[this.cmbInvoiceType]));
      w26.Position = 0;
      this.vbox5.Add(this.hbox16);
      Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vbox5[this.hbox16]));
      w27.Position = 0;
      w27.Expand = false;
      w27.Fill = false;

      // Row for the warning label. It expands inside its own box but not inside vbox5.
      Gtk.HBox hbox23 = new Gtk.HBox();
      this.labelWarning = new Gtk.Label(string.Empty);
      hbox23.PackStart(this.labelWarning, true, true, 6);
      this.vbox5.Add(hbox23);
      var labelWarningBox = (Gtk.Box.BoxChild)this.vbox5[hbox23];
      labelWarningBox.Position = 1;
      labelWarningBox.Expand = false;
      labelWarningBox.Fill = false;

      this.chkGlobalDocument = new Gtk.CheckButton();
      this.chkGlobalDocument.CanFocus = true;
      this.chkGlobalDocument.Name = "chkGlobalDocument";
      this.chkGlobalDocument.Label = Language.Translate(14229);
      this.chkGlobalDocument.DrawIndicator = true;
      this.chkGlobalDocument.UseUnderline = true;

      // The global document check is added to the invoice type tab only when the client country
      // code equals 351.
      if (SolroMex.ClientCountryCode == 351)
      {
        this.vbox5.Add(this.chkGlobalDocument);
        var chkGlobalDocumentChild = (Gtk.Box.BoxChild)this.vbox5[this.chkGlobalDocument];
        chkGlobalDocumentChild.Position = 2;
        chkGlobalDocumentChild.Expand = false;
        chkGlobalDocumentChild.Fill = false;
      }


      HBox hbox16_1 = new HBox();
      this.labelReplacementDocumentType = new Label(string.Empty);
      this.labelReplacementDocumentType.LabelProp = Language.Translate(40316);
      this.labelReplacementDocumentType.Wrap = true;
      hbox16_1.PackStart(this.labelReplacementDocumentType, false,false, 0);
      this.vbox5.Add(hbox16_1);
      // The replacement combo is added as a direct child of vbox5, below its label row, and filled
      // by PopulateCombos.
      this.cmbReplacementDocumentType = Gtk.ComboBox.NewText();
      this.cmbReplacementDocumentType.Name = "cmbReplacementDocumentType";
      this.vbox5.Add(this.cmbReplacementDocumentType);
      
      // Starts hidden; the cmbInvoiceType Changed handler shows the row for FS or VD.
      this.labelReplacementDocumentType.Visible = false;
      this.cmbReplacementDocumentType.Visible = false;
      
      this.notebook3.AddNewTab(Language.Translate(5041), null, this.vbox5);

      // Notebook tab
      this.labelInvoiceType = new Gtk.Label();
      this.labelInvoiceType.Name = "labelInvoiceType";
      this.labelInvoiceType.LabelProp = Language.Translate(5041);
      this.labelInvoiceType.ShowAll();
      this.hbox10.Add(this.notebook3);
      Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.hbox10[this.notebook3]));
      w34.Position = 1;
      this.vbox3.Add(this.hbox10);
      Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox10]));
      w35.Position = 4;
      w35.Expand = false;
      w35.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.hbox11 = new Gtk.HBox();
      this.hbox11.Name = "hbox11";
      this.hbox11.Spacing = 6;

      // Container child hbox11.Gtk.Box+BoxChild
      this.notebook2 = new NotebookXD();
      this.notebook2.CanFocus = true;
      this.notebook2.Name = "notebook2";

      // Container child notebook2.Gtk.Notebook+NotebookChild
      this.vbox4 = new Gtk.VBox();
      this.vbox4.Name = "vbox4";
      this.vbox4.Spacing = 6;

      // Container child vbox4.Gtk.Box+BoxChild
      this.hbox12 = new Gtk.HBox();
      this.hbox12.Name = "hbox12";
      this.hbox12.Spacing = 6;

      // Container child hbox12.Gtk.Box+BoxChild
      this.labelPrintSystemType = new Gtk.Label();
      this.labelPrintSystemType.WidthRequest = 55;
      this.labelPrintSystemType.Name = "labelPrintSystemType";
      this.labelPrintSystemType.Xalign = 0F;
      this.labelPrintSystemType.LabelProp = Language.Translate(14263);
      this.hbox12.Add(this.labelPrintSystemType);
      Gtk.Box.BoxChild w36 = ((Gtk.Box.BoxChild)(this.hbox12[this.labelPrintSystemType]));
      w36.Position = 0;
      w36.Expand = false;
      w36.Fill = false;



      // Container child hbox12.Gtk.Box+BoxChild
      this.cmbPrintSystem = Gtk.ComboBox.NewText();
      this.cmbPrintSystem.Name = "cmbPrintSystem";
      this.hbox12.Add(this.cmbPrintSystem);
      Gtk.Box.BoxChild w37 = ((Gtk.Box.BoxChild)(this.hbox12[this.cmbPrintSystem]));
      w37.Position = 1;
      this.vbox4.Add(this.hbox12);
      Gtk.Box.BoxChild w38 = ((Gtk.Box.BoxChild)(this.vbox4[this.hbox12]));
      w38.Position = 0;
      w38.Expand = false;
      w38.Fill = false;



      // Container child vbox4.Gtk.Box+BoxChild
      this.vBoxA4 = new Gtk.VBox();
      this.vBoxA4.Name = "vBoxA4";
      this.vBoxA4.Spacing = 6;

      // Container child vBoxA4.Gtk.Box+BoxChild
      this.vBoxA4FileChooser = new Gtk.VBox();
      this.vBoxA4FileChooser.Name = "vBoxA4FileChooser";
      this.vBoxA4FileChooser.Spacing = 6;

      // Container child vBoxA4FileChooser.Gtk.Box+BoxChild
      this.hBoxA4FileChooser_File = new Gtk.HBox();
      this.hBoxA4FileChooser_File.Name = "hBoxA4FileChooser_File";
      this.hBoxA4FileChooser_File.Spacing = 6;

      // Container child hBoxA4FileChooser_File.Gtk.Box+BoxChild
      this.labelPrintSystemType1 = new Gtk.Label();
      this.labelPrintSystemType1.WidthRequest = 55;
      this.labelPrintSystemType1.Name = "labelPrintSystemType1";
      this.labelPrintSystemType1.Xalign = 0F;
      this.labelPrintSystemType1.LabelProp = "Doc (XDR)";
      this.hBoxA4FileChooser_File.Add(this.labelPrintSystemType1);
      Gtk.Box.BoxChild w39 = ((Gtk.Box.BoxChild)(this.hBoxA4FileChooser_File[this.labelPrintSystemType1]));
      w39.Position = 0;
      w39.Expand = false;
      w39.Fill = false;

      // Container child hBoxA4FileChooser_File.Gtk.Box+BoxChild
      this.fcbFcontaFile = new Gtk.FileChooserButton(String.Format(String.Format(String.Format("Select A File"))), Gtk.FileChooserAction.Open);
      this.fcbFcontaFile.Name = "fcbFcontaFile";
      this.hBoxA4FileChooser_File.Add(this.fcbFcontaFile);
      Gtk.Box.BoxChild w40 = ((Gtk.Box.BoxChild)(this.hBoxA4FileChooser_File[this.fcbFcontaFile]));
      w40.Position = 1;
      this.vBoxA4FileChooser.Add(this.hBoxA4FileChooser_File);
      Gtk.Box.BoxChild w41 = ((Gtk.Box.BoxChild)(this.vBoxA4FileChooser[this.hBoxA4FileChooser_File]));
      w41.Position = 0;
      w41.Expand = false;
      w41.Fill = false;



      // Container child vBoxA4FileChooser.Gtk.Box+BoxChild
      this.hbox13 = new Gtk.HBox();
      this.hbox13.Name = "hbox13";
      this.hbox13.Spacing = 6;

      // Container child hbox13.Gtk.Box+BoxChild
      this.chkPrint = new Gtk.CheckButton();
      this.chkPrint.CanFocus = true;
      this.chkPrint.Name = "chkPrint";
      // The constructor later replaces this label text.
      this.chkPrint.Label = Language.Translate(14068);
      this.chkPrint.DrawIndicator = true;
      this.chkPrint.UseUnderline = true;
      this.hbox13.Add(this.chkPrint);
      Gtk.Box.BoxChild w42 = ((Gtk.Box.BoxChild)(this.hbox13[this.chkPrint]));
      w42.Position = 0;
      this.vBoxA4FileChooser.Add(this.hbox13);
      Gtk.Box.BoxChild w43 = ((Gtk.Box.BoxChild)(this.vBoxA4FileChooser[this.hbox13]));
      w43.Position = 1;
      w43.Expand = false;
      w43.Fill = false;

      // Container child vBoxA4FileChooser.Gtk.Box+BoxChild
      this.chkSaveDocuments = new Gtk.CheckButton();
      this.chkSaveDocuments.CanFocus = true;
      this.chkSaveDocuments.Name = "chkSaveDocuments";
      this.chkSaveDocuments.Label = Language.Translate(14067);
      this.chkSaveDocuments.DrawIndicator = true;
      this.chkSaveDocuments.UseUnderline = true;
      // This is the initial parent of chkSaveDocuments; VerifyA4Data moves it between
      // vBoxA4FileChooser and vBoxCupon.
      this.vBoxA4FileChooser.Add(this.chkSaveDocuments);
      Gtk.Box.BoxChild w44 = ((Gtk.Box.BoxChild)(this.vBoxA4FileChooser[this.chkSaveDocuments]));
      w44.Position = 2;
      w44.Expand = false;
      w44.Fill = false;

      // Container child vBoxA4FileChooser.Gtk.Box+BoxChild
      this.chkMergeDocuments = new Gtk.CheckButton();
      this.chkMergeDocuments.CanFocus = true;
      this.chkMergeDocuments.Name = "chkMergeDocuments";
      this.chkMergeDocuments.Label = Language.Translate(14082);
      this.chkMergeDocuments.DrawIndicator = true;
      this.chkMergeDocuments.UseUnderline = true;
      this.vBoxA4FileChooser.Add(this.chkMergeDocuments);
      Gtk.Box.BoxChild w45 = ((Gtk.Box.BoxChild)(this.vBoxA4FileChooser[this.chkMergeDocuments]));
      w45.Position = 3;
      w45.Expand = false;
      w45.Fill = false;
      this.vbox4.Add(this.vBoxA4FileChooser);
      Gtk.Box.BoxChild w46 = ((Gtk.Box.BoxChild)(this.vbox4[this.vBoxA4FileChooser]));
      w46.Position = 1;
      w46.Expand = false;
      w46.Fill = false;

      // Container child vbox4.Gtk.Box+BoxChild
      this.cmbVias = Gtk.ComboBox.NewText();
      this.cmbVias.Name = "cmbVias";
      // The copies combo goes into vBoxA4FileChooser, so it appears only together with the A4
      // options.
      this.vBoxA4FileChooser.Add(this.cmbVias);
      Gtk.Box.BoxChild w47 = ((Gtk.Box.BoxChild)(this.vBoxA4FileChooser[this.cmbVias]));
      w47.Position = 2;
      w47.Expand = false;
      w47.Fill = false;
      this.notebook2.AddNewTab(Language.Translate(10461), null, this.vbox4);

      // Notebook tab
      this.labelPrintSystem = new Gtk.Label();
      this.labelPrintSystem.Name = "labelPrintSystem";
      this.labelPrintSystem.LabelProp = Language.Translate(10461);
      this.labelPrintSystem.ShowAll();
      this.hbox11.Add(this.notebook2);
      Gtk.Box.BoxChild w49 = ((Gtk.Box.BoxChild)(this.hbox11[this.notebook2]));
      w49.Position = 0;
      this.vbox3.Add(this.hbox11);
      Gtk.Box.BoxChild w50 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox11]));
      w50.Position = 5;
      w50.Expand = false;
      w50.Fill = false;

      // Container child vbox3.Gtk.Box+BoxChild
      this.notebook1 = new NotebookXD();
      this.notebook1.CanFocus = true;
      this.notebook1.Name = "notebook1";

      // Container child notebook1.Gtk.Notebook+NotebookChild
      this.vbox1 = new Gtk.VBox();
      this.vbox1.Name = "vbox1";
      this.vbox1.Spacing = 6;

      // Container child vbox1.Gtk.Box+BoxChild
      this.hbox6 = new Gtk.HBox();
      this.hbox6.Name = "hbox6";
      this.hbox6.Spacing = 6;

      // Container child hbox6.Gtk.Box+BoxChild
      this.labelType = new Gtk.Label();
      this.labelType.WidthRequest = 70;
      this.labelType.Name = "labelType";
      this.labelType.Xalign = 0F;
      this.labelType.LabelProp = Language.Translate(14263);
      this.hbox6.Add(this.labelType);
      Gtk.Box.BoxChild w51 = ((Gtk.Box.BoxChild)(this.hbox6[this.labelType]));
      w51.Position = 0;
      w51.Expand = false;
      w51.Fill = false;

      // Container child hbox6.Gtk.Box+BoxChild
      this.cmbTypes = Gtk.ComboBox.NewText();
      this.cmbTypes.Name = "cmbTypes";
      this.hbox6.Add(this.cmbTypes);
      Gtk.Box.BoxChild w52 = ((Gtk.Box.BoxChild)(this.hbox6[this.cmbTypes]));
      w52.Position = 1;
      this.vbox1.Add(this.hbox6);
      Gtk.Box.BoxChild w53 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox6]));
      w53.Position = 0;
      w53.Expand = false;
      w53.Fill = false;

      // Container child vbox1.Gtk.Box+BoxChild
      this.hbox7 = new Gtk.HBox();
      this.hbox7.Name = "hbox7";
      this.hbox7.Spacing = 6;

      // Container child hbox7.Gtk.Box+BoxChild
      this.labelStock = new Gtk.Label();
      this.labelStock.WidthRequest = 70;
      this.labelStock.Name = "labelStock";
      this.labelStock.Xalign = 0F;
      this.labelStock.LabelProp = Language.Translate(13035);
      this.hbox7.Add(this.labelStock);
      Gtk.Box.BoxChild w54 = ((Gtk.Box.BoxChild)(this.hbox7[this.labelStock]));
      w54.Position = 0;
      w54.Expand = false;
      w54.Fill = false;

      // Container child hbox7.Gtk.Box+BoxChild
      this.cmbStockFlow = Gtk.ComboBox.NewText();
      this.cmbStockFlow.Name = "cmbStockFlow";
      this.hbox7.Add(this.cmbStockFlow);
      Gtk.Box.BoxChild w55 = ((Gtk.Box.BoxChild)(this.hbox7[this.cmbStockFlow]));
      w55.Position = 1;
      this.vbox1.Add(this.hbox7);
      Gtk.Box.BoxChild w56 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox7]));
      w56.Position = 1;
      w56.Expand = false;
      w56.Fill = false;

      // Container child vbox1.Gtk.Box+BoxChild
      Gtk.HBox hboxMove = new Gtk.HBox();
      hboxMove.Name = "hboxMove";
      hboxMove.Spacing = 6;

      Gtk.Label labelMove = new Gtk.Label();
      labelMove.WidthRequest = 70;
      labelMove.Name = "labelMove";
      labelMove.Xalign = 0F;
      labelMove.LabelProp = Language.Translate(39982);
      hboxMove.PackStart(labelMove, false, false, 0);


      this.cmbMove = Gtk.ComboBox.NewText();
      this.cmbMove.Name = "cmbMove";
      hboxMove.PackStart(this.cmbMove, true, true, 0);

      this.vbox1.Add(hboxMove);
      Gtk.Box.BoxChild w53Move = ((Gtk.Box.BoxChild)(this.vbox1[hboxMove]));
      w53Move.Position = 2;
      w53Move.Expand = false;
      w53Move.Fill = false;


      // Container child vbox1.Gtk.Box+BoxChild
      this.hbox8 = new Gtk.HBox();
      this.hbox8.Name = "hbox8";
      this.hbox8.Spacing = 6;

      // Container child hbox8.Gtk.Box+BoxChild
      this.labelCheckingAccount = new Gtk.Label();
      this.labelCheckingAccount.WidthRequest = 70;
      this.labelCheckingAccount.Name = "labelCheckingAccount";
      this.labelCheckingAccount.Xalign = 0F;
      this.labelCheckingAccount.LabelProp = Language.Translate(13034);
      this.hbox8.Add(this.labelCheckingAccount);
      Gtk.Box.BoxChild w57 = ((Gtk.Box.BoxChild)(this.hbox8[this.labelCheckingAccount]));
      w57.Position = 0;
      w57.Expand = false;
      w57.Fill = false;

      // Container child hbox8.Gtk.Box+BoxChild
      this.cmbCheckingAccountFlow = new Gtk.ComboBox(EnumExtensions.GetEnumDisplayNames(typeof(CheckingAccountFlow)).ToArray());
      this.cmbCheckingAccountFlow.Name = "cmbCheckingAccountFlow";
      this.hbox8.Add(this.cmbCheckingAccountFlow);
      Gtk.Box.BoxChild w58 = ((Gtk.Box.BoxChild)(this.hbox8[this.cmbCheckingAccountFlow]));
      w58.Position = 1;
      this.vbox1.Add(this.hbox8);
      Gtk.Box.BoxChild w59 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox8]));
      w59.Position = 3;
      w59.Expand = false;
      w59.Fill = false;

      // Container child vbox1.Gtk.Box+BoxChild
      this.hbox9 = new Gtk.HBox();
      this.hbox9.Name = "hbox9";
      this.hbox9.Spacing = 6;

      // Container child hbox9.Gtk.Box+BoxChild
      this.labelCashier = new Gtk.Label();
      this.labelCashier.WidthRequest = 70;
      this.labelCashier.Name = "labelCashier";
      this.labelCashier.Xalign = 0F;
      this.labelCashier.LabelProp = Language.Translate(10169);
      this.hbox9.Add(this.labelCashier);
      Gtk.Box.BoxChild w60 = ((Gtk.Box.BoxChild)(this.hbox9[this.labelCashier]));
      w60.Position = 0;
      w60.Expand = false;
      w60.Fill = false;

      // Container child hbox9.Gtk.Box+BoxChild
      this.cmbCashierFlow = Gtk.ComboBox.NewText();
      this.cmbCashierFlow.Name = "cmbCashierFlow";
      // Each change of cashier flow enables or disables the default account combo.
      this.cmbCashierFlow.Changed += OnCashierFlowChanged;
      this.hbox9.Add(this.cmbCashierFlow);
      Gtk.Box.BoxChild w61 = ((Gtk.Box.BoxChild)(this.hbox9[this.cmbCashierFlow]));
      w61.Position = 1;
      this.vbox1.Add(this.hbox9);
      Gtk.Box.BoxChild w62 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox9]));
      w62.Position = 4;
      w62.Expand = false;
      w62.Fill = false;
      
      var hBoxDefaultBusinessAccount = new Gtk.HBox();
      hBoxDefaultBusinessAccount.Name = "hBoxDefaultBusinessAccount";
      hBoxDefaultBusinessAccount.Spacing = 6;
      this.vbox1.Add(hBoxDefaultBusinessAccount);
      Gtk.Box.BoxChild w53BusinessAcc = ((Gtk.Box.BoxChild)(this.vbox1[hBoxDefaultBusinessAccount]));
      w53BusinessAcc.Position = 5;
      w53BusinessAcc.Expand = false;
      w53BusinessAcc.Fill = false;

      Gtk.Label labelDefaultBusinessAccount = new Gtk.Label();
      labelDefaultBusinessAccount.WidthRequest = 70;
      labelDefaultBusinessAccount.Name = "labelDefaultBusinessAccount";
      labelDefaultBusinessAccount.Xalign = 0F;
      labelDefaultBusinessAccount.LabelProp = Language.Translate(45099);
      hBoxDefaultBusinessAccount.Add(labelDefaultBusinessAccount);
      Gtk.Box.BoxChild w57BusinessAcc = ((Gtk.Box.BoxChild)(hBoxDefaultBusinessAccount[labelDefaultBusinessAccount]));
      w57BusinessAcc.Position = 0;
      w57BusinessAcc.Expand = false;
      w57BusinessAcc.Fill = false;
      
      // One entry per _cashierAccountsList item, in the same order, so that Save and LoadByKeyId
      // can map between accounts and positions.
      this.cmbDefaultCashierAccount = new Gtk.ComboBox(this._cashierAccountsList.Select(c => c.Name).ToArray());
      this.cmbDefaultCashierAccount.Name = "cmbDefaultCashierAccount";
      hBoxDefaultBusinessAccount.Add(this.cmbDefaultCashierAccount);
      Gtk.Box.BoxChild w58BusinessAcc = ((Gtk.Box.BoxChild)(hBoxDefaultBusinessAccount[this.cmbDefaultCashierAccount]));
      w58BusinessAcc.Position = 1;
      
      
      
      // Container child vbox1.Gtk.Box+BoxChild
      Gtk.HBox hbox9A = new Gtk.HBox();
      hbox9A.Name = "hbox9A";
      hbox9A.Spacing = 6;

      Gtk.Label labelBatchType = new Gtk.Label();
      labelBatchType.WidthRequest = 70;
      labelBatchType.Name = "labelBatchType";
      labelBatchType.Xalign = 0F;
      labelBatchType.LabelProp = Language.Translate(39553);
      hbox9A.PackStart(labelBatchType, false, false, 0);

      this.cmbBatchType = Gtk.ComboBox.NewText();
      this.cmbBatchType.Name = "cmbBatchType";
      hbox9A.PackStart(this.cmbBatchType, true, true, 0);

      // The batch row is packed only when the Warehouse module is active. cmbBatchType is still
      // reset, loaded and saved either way.
      if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Warehouse))
      {
        this.vbox1.Add(hbox9A);
        Gtk.Box.BoxChild w53_1 = ((Gtk.Box.BoxChild)(this.vbox1[hbox9A]));
        w53_1.Position = 6;
        w53_1.Expand = false;
        w53_1.Fill = false;
      }

      Gtk.HBox hBoxSerialNumber = new Gtk.HBox();
      hBoxSerialNumber.Spacing = 6;

      Gtk.Label labelSerialNumber = new Gtk.Label(Language.Translate(39552));
      labelSerialNumber.WidthRequest = 70;
      labelSerialNumber.Wrap = true;

      this.cmbSerialNumber = Gtk.ComboBox.NewText();

      hBoxSerialNumber.PackStart(labelSerialNumber, false, false, 0);
      hBoxSerialNumber.PackStart(this.cmbSerialNumber, true, true, 0);

      // The serial number row is packed only when the SerialNumbering module is active; its combo
      // is handled like the batch combo.
      if (RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.SerialNumbering))
      {
        this.vbox1.Add(hBoxSerialNumber);
        Gtk.Box.BoxChild w53_2 = ((Gtk.Box.BoxChild)(this.vbox1[hBoxSerialNumber]));
        w53_2.Position = 7;
        w53_2.Expand = false;
        w53_2.Fill = false;
      }

      Gtk.Label labelForceAsk = new Gtk.Label(Language.Translate(45762));
      labelForceAsk.Wrap = true;

      // The check button carries a wrapping Label child, so long text wraps instead of widening
      // the column. The tooltip repeats the same text.
      this.chkForceAskBatches = new Gtk.CheckButton();
      this.chkForceAskBatches.CanFocus = true;
      this.chkForceAskBatches.Name = "chkForceAskBatches";
      this.chkForceAskBatches.Add(labelForceAsk);
      this.chkForceAskBatches.TooltipText = Language.Translate(45762);
      this.chkForceAskBatches.DrawIndicator = true;
      this.chkForceAskBatches.UseUnderline = true;


      // Like the batch row, the force-ask check is shown only with the Warehouse module, but it is
      // always saved.
      if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Warehouse))
      {
        this.vbox1.Add(this.chkForceAskBatches);
        Gtk.Box.BoxChild w53_3 = ((Gtk.Box.BoxChild)(this.vbox1[this.chkForceAskBatches]));
        w53_3.Position = 8;
        w53_3.Expand = false;
        w53_3.Fill = false;
      }

      this.notebook1.AddNewTab(Language.Translate(10460), null, this.vbox1);

      // Notebook tab
      this.labelOperations = new Gtk.Label();
      this.labelOperations.Name = "labelOperations";
      this.labelOperations.LabelProp = Language.Translate(10460);
      this.labelOperations.ShowAll();
      this.vbox3.Add(this.notebook1);

      Gtk.Box.BoxChild w64 = ((Gtk.Box.BoxChild)(this.vbox3[this.notebook1]));
      w64.Position = 6;
      w64.Expand = false;
      w64.Fill = false;
           // Fixed espaçador para compensar tamanho do frame errado
      this.fixed1 = new Gtk.Fixed();
      this.fixed1.Name = "fixed1";
      this.fixed1.HasWindow = false;



      this.vbox3.Add(this.fixed1);
      Gtk.Box.BoxChild w64a = ((Gtk.Box.BoxChild)(this.vbox3[this.fixed1]));
      w64a.Position = 8;
      w64a.Expand = false;
      w64a.Fill = false;

      this.hbox1.Add(this.vbox3);
      Gtk.Box.BoxChild w66 = ((Gtk.Box.BoxChild)(this.hbox1[this.vbox3]));
      w66.Position = 0;
      w66.Expand = false;
      w66.Fill = false;

      // Container child hbox1.Gtk.Box+BoxChild
      this.notebook4 = new NotebookXD();
      this.notebook4.CanFocus = true;
      this.notebook4.Name = "notebook4";

      // Container child notebook4.Gtk.Notebook+NotebookChild
      this.vboxLimits = new Gtk.VBox();
      this.vboxLimits.Name = "vboxLimits";
      this.vboxLimits.Spacing = 6;

      // Container child vboxLimits.Gtk.Box+BoxChild
      this.hboxLimits1 = new Gtk.HBox();
      this.hboxLimits1.Name = "hboxLimits1";
      this.hboxLimits1.Spacing = 6;

      // Container child hboxLimits1.Gtk.Box+BoxChild
      this.hbox14 = new Gtk.HBox();
      this.hbox14.Name = "hbox14";
      this.hbox14.Spacing = 6;

      // Container child hbox14.Gtk.Box+BoxChild
      this.labelLimitValue = new Gtk.Label();
      this.labelLimitValue.WidthRequest = 70;
      this.labelLimitValue.Name = "labelLimitValue";
      this.labelLimitValue.Xalign = 0F;
      this.labelLimitValue.LabelProp = Language.Translate(315);
      this.hbox14.Add(this.labelLimitValue);
      Gtk.Box.BoxChild w67 = ((Gtk.Box.BoxChild)(this.hbox14[this.labelLimitValue]));
      w67.Position = 0;
      w67.Expand = false;
      w67.Fill = false;

      // Container child hbox14.Gtk.Box+BoxChild
      this.txtLimitValue = new XDctrNumbersWT();
      this.txtLimitValue.Events = Gdk.EventMask.ButtonPressMask;
      this.txtLimitValue.Name = "txtLimitValue";
      this.txtLimitValue.MaxCharacters = ((int)(0));
      this.txtLimitValue.ShowValidationsIcon = false;
      this.txtLimitValue.FontSize = 0;
      this.txtLimitValue.Desabled = false;
      this.txtLimitValue.AceptNull = false;
      this.txtLimitValue.AceptNegativeSignal = false;
      this.txtLimitValue.Height = 0;
      this.txtLimitValue.Width = 0;
      this.txtLimitValue.MaxCharacters = 12;
      this.hbox14.Add(this.txtLimitValue);
      Gtk.Box.BoxChild w68 = ((Gtk.Box.BoxChild)(this.hbox14[this.txtLimitValue]));
      w68.Position = 1;
      this.vboxLimits.Add(this.hbox14);
      Gtk.Box.BoxChild w69 = ((Gtk.Box.BoxChild)(this.vboxLimits[this.hbox14]));
      w69.Position = 4;
      w69.Expand = false;
      w69.Fill = false;

      // Container child vboxLimits.Gtk.Box+BoxChild
      this.labelNifLimit = new Gtk.Label();
      this.labelNifLimit.WidthRequest = 70;
      this.labelNifLimit.Name = "labelNifLimit";
      this.labelNifLimit.Xalign = 0F;
      this.labelNifLimit.Wrap = true;
      this.labelNifLimit.LabelProp = Language.Translate(316);
      this.hboxLimits1.Add(this.labelNifLimit);
      Gtk.Box.BoxChild w70 = ((Gtk.Box.BoxChild)(this.hboxLimits1[this.labelNifLimit]));
      w70.Position = 0;
      w70.Expand = false;
      w70.Fill = false;

      // Container child hboxLimits1.Gtk.Box+BoxChild
      this.txtNifLimit = new XDctrNumbersWT();
      this.txtNifLimit.Events = Gdk.EventMask.ButtonPressMask;
      this.txtNifLimit.Name = "txtNifLimit";
      this.txtNifLimit.MaxCharacters = ((int)(0));
      this.txtNifLimit.ShowValidationsIcon = false;
      this.txtNifLimit.FontSize = 0;
      this.txtNifLimit.Desabled = false;
      this.txtNifLimit.AceptNull = false;
      this.txtNifLimit.AceptNegativeSignal = false;
      this.txtNifLimit.Height = 0;
      this.txtNifLimit.Width = 0;
      this.txtNifLimit.MaxCharacters = 12;
      this.hboxLimits1.Add(this.txtNifLimit);
      Gtk.Box.BoxChild w71 = ((Gtk.Box.BoxChild)(this.hboxLimits1[this.txtNifLimit]));
      w71.Position = 1;
      this.vboxLimits.Add(this.hboxLimits1);
      Gtk.Box.BoxChild w72 = ((Gtk.Box.BoxChild)(this.vboxLimits[this.txtNifLimit]));
      w72.Position = 4;
      w72.Expand = false;
      w72.Fill = false;



      // Container child vboxLimits.Gtk.Box+BoxChild
      this.hboxLimits2 = new Gtk.HBox();
      this.hboxLimits2.Name = "hboxLimits1";
      this.hboxLimits2.Spacing = 6;


      // Container child hboxLimits1.Gtk.Box+BoxChild
      this.labelFullInfoLimit = new Gtk.Label();
      this.labelFullInfoLimit.WidthRequest = 70;
      this.labelFullInfoLimit.Name = "labelFullInfoLimit";
      this.labelFullInfoLimit.Xalign = 0F;
      this.labelFullInfoLimit.Wrap = true;
      this.labelFullInfoLimit.LabelProp = Language.Translate(318);
      this.hboxLimits2.Add(this.labelFullInfoLimit);
      Gtk.Box.BoxChild w75 = ((Gtk.Box.BoxChild)(this.hboxLimits2[this.labelFullInfoLimit]));
      w75.Position = 0;
      w75.Expand = false;
      w75.Fill = false;

      // Container child hboxLimits1.Gtk.Box+BoxChild
      this.txtFullInfoLimit = new XDctrNumbersWT();
      this.txtFullInfoLimit.Events = Gdk.EventMask.ButtonPressMask;
      this.txtFullInfoLimit.Name = "txtFullInfoLimit";
      this.txtFullInfoLimit.MaxCharacters = ((int)(0));
      this.txtFullInfoLimit.ShowValidationsIcon = false;
      this.txtFullInfoLimit.FontSize = 0;
      this.txtFullInfoLimit.Desabled = false;
      this.txtFullInfoLimit.AceptNull = false;
      this.txtFullInfoLimit.AceptNegativeSignal = false;
      this.txtFullInfoLimit.Height = 0;
      this.txtFullInfoLimit.Width = 0;
      this.txtFullInfoLimit.MaxCharacters = 12;
      this.hboxLimits2.Add(this.txtFullInfoLimit);
      Gtk.Box.BoxChild w76 = ((Gtk.Box.BoxChild)(this.hboxLimits2[this.txtFullInfoLimit]));
      w76.Position = 1;
      this.vboxLimits.Add(this.hboxLimits2);
      Gtk.Box.BoxChild w77 = ((Gtk.Box.BoxChild)(this.vboxLimits[this.txtFullInfoLimit]));
      w77.Position = 4;
      w77.Expand = false;
      w77.Fill = false;
      // The limits tab holds the limit value, the NIF limit and the full-info limit. Save converts
      // all three to the base currency.
      this.notebook4.AddNewTab(Language.Translate(317), null, this.vboxLimits);
      this.vbox3.Add(this.notebook4);
      Gtk.Box.BoxChild w79 = ((Gtk.Box.BoxChild)(this.vbox3[this.notebook4]));
      w79.Position = 7;
      w79.Expand = false;
      w79.Fill = false;

      // Notebook tab
      this.notebook5 = new NotebookXD();
      this.vboxVoucher = new Gtk.VBox();
      //
      //hbox element          
      //
      Gtk.HBox hbox16_vExpDay = new Gtk.HBox();

      this.labelVoucherExpirationDays = new Gtk.Label();
      this.labelVoucherExpirationDays.Xalign = 0F;
      this.labelVoucherExpirationDays.Text = Language.Translate(44260);

      this.labelVoucherExpirationDays.WidthRequest = 70;
      this.labelVoucherExpirationDays.Wrap = true;

      hbox16_vExpDay.PackStart(this.labelVoucherExpirationDays, false, false, 6);

      this.txtVoucherExpirationDays = new XDctrNumbersWT();
      this.txtVoucherExpirationDays.AceptNegativeSignal = false;

      hbox16_vExpDay.PackStart(this.txtVoucherExpirationDays, false, true, 6);
      this.vboxVoucher.PackStart(hbox16_vExpDay, false, false, 6);
      //
      //hbox element          
      //
      Gtk.HBox hBox_vDedAfter = new Gtk.HBox();

      this.labelVoucherDeductibleAfter = new Gtk.Label();
      this.labelVoucherDeductibleAfter.Xalign = 0F;
      this.labelVoucherDeductibleAfter.Text = Language.Translate(44261);

      this.labelVoucherDeductibleAfter.WidthRequest = 70;
      this.labelVoucherDeductibleAfter.Wrap = true;

      hBox_vDedAfter.PackStart(this.labelVoucherDeductibleAfter, false, false, 6);

      this.txtVoucherDeductibleAfter = new XDctrNumbersWT();
      this.txtVoucherDeductibleAfter.AceptNegativeSignal = false;

      hBox_vDedAfter.PackStart(this.txtVoucherDeductibleAfter, false, true, 6);
      this.vboxVoucher.PackStart(hBox_vDedAfter, false, false, 6);
      // 1st notebook tab
      this.notebook5.AddNewTab("Voucher", null, this.vboxVoucher);
      
      this.vbox3.Add(this.notebook5);
      Gtk.Box.BoxChild w81 = ((Gtk.Box.BoxChild)(this.vbox3[this.notebook5]));
      w81.Position = 8;
      w81.Expand = false;
      w81.Fill = false;

      // Empty right-hand pane; the constructor packs the document type grid into it.
      this.hbox15 = new Gtk.HBox();
      this.hbox15.Name = "hbox15";
      this.hbox15.Spacing = 6;

      this.hbox1.Add(this.hbox15);

      Gtk.Box.BoxChild w83 = ((Gtk.Box.BoxChild)(this.hbox1[this.hbox15]));
      w83.Position = 1;
      vbox2.Add(this.ScroolBarLarge);
      Gtk.Box.BoxChild w84 = ((Gtk.Box.BoxChild)(vbox2[this.hbox1]));
      w84.Position = 0;
      w84.Expand = false;
      w84.Fill = false;

      // Container child vbox2.Gtk.Box+BoxChild
      this.hbox2 = new Gtk.HBox();
      this.hbox2.Name = "hbox2";
      this.hbox2.Spacing = 6;

      // Container child hbox2.Gtk.Box+BoxChild
      this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
      this.keyboardButton.CanFocus = true;
      this.keyboardButton.Name = "keyboardButton";
      this.hbox2.Add(this.keyboardButton);
      Gtk.Box.BoxChild w85 = ((Gtk.Box.BoxChild)(this.hbox2[this.keyboardButton]));
      w85.Position = 0;
      w85.Expand = false;
      w85.Fill = false;

      // Container child hbox2.Gtk.Box+BoxChild
      this.buttonNew = new XDctrButtonWT(ButtonType.New);
      this.buttonNew.HeightRequest = 40;
      this.buttonNew.CanFocus = true;
      this.buttonNew.Name = "buttonNew";
      this.hbox2.Add(this.buttonNew);
      Gtk.Box.BoxChild w86 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonNew]));
      w86.Position = 1;
      w86.Expand = false;
      w86.Fill = false;

      // Container child hbox2.Gtk.Box+BoxChild
      this.buttonDuplicate = new XDctrButtonWT(ButtonType.Duplicate);
      this.buttonDuplicate.HeightRequest = 40;
      this.buttonDuplicate.CanFocus = true;
      this.buttonDuplicate.Name = "buttonDuplicate";
      this.buttonDuplicate.Text = Language.Translate(2057);
      this.hbox2.Add(this.buttonDuplicate);
      Gtk.Box.BoxChild w87 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonDuplicate]));
      w87.Position = 2;
      w87.Expand = false;
      w87.Fill = false;

      // Container child hbox2.Gtk.Box+BoxChild
      this.fixed4 = new Gtk.Fixed();
      this.fixed4.Name = "fixed4";
      this.fixed4.HasWindow = false;
      this.hbox2.Add(this.fixed4);
      Gtk.Box.BoxChild w88 = ((Gtk.Box.BoxChild)(this.hbox2[this.fixed4]));
      w88.Position = 3;

      // Container child hbox2.Gtk.Box+BoxChild
      this.buttonDelete = new XDctrButtonWT(ButtonType.Delete);
      this.buttonDelete.HeightRequest = 40;
      this.buttonDelete.Sensitive = false;
      this.buttonDelete.CanFocus = true;
      this.buttonDelete.Name = "buttonDelete";
      this.hbox2.Add(this.buttonDelete);
      Gtk.Box.BoxChild w89 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonDelete]));
      w89.Position = 4;
      w89.Expand = false;
      w89.Fill = false;

      // Container child hbox2.Gtk.Box+BoxChild
      this.buttonClose = new XDctrButtonWT(ButtonType.Close);
      this.buttonClose.HeightRequest = 40;
      this.buttonClose.CanFocus = true;
      this.buttonClose.Name = "buttonClose";
      this.hbox2.Add(this.buttonClose);
      Gtk.Box.BoxChild w90 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonClose]));
      w90.Position = 5;
      w90.Expand = false;
      w90.Fill = false;

      // Container child hbox2.Gtk.Box+BoxChild
      this.buttonSave = new XDctrButtonWT(ButtonType.Save);
      this.buttonSave.HeightRequest = 40;
      this.buttonSave.CanFocus = true;
      this.buttonSave.Name = "buttonSave";
      this.hbox2.Add(this.buttonSave);
      Gtk.Box.BoxChild w91 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonSave]));
      w91.Position = 6;
      w91.Expand = false;
      w91.Fill = false;
      vbox2.Add(this.hbox2);
      Gtk.Box.BoxChild w92 = ((Gtk.Box.BoxChild)(vbox2[this.hbox2]));
      w92.Position = 1;
      w92.Expand = false;
      w92.Fill = false;

      // Coupon print options: the printer configuration button and the advanced settings button.
      // It is packed into the print tab only by VerifyA4Data.
      this.vBoxCupon = new Gtk.VBox();
      this.vBoxCupon.Spacing = 6;
      this.vBoxCupon.BorderWidth = 20;

      // Container child vBoxCupon.Gtk.Box+BoxChild
      this.buttonCuponConfig = new XDctrButtonWT(ButtonType.SettingsInfo);
      this.buttonCuponConfig.Text = Language.Translate(314);
      this.buttonCuponConfig.HeightRequest = ViewUtils.scaleHeight(45);
      this.buttonCuponConfig.WidthRequest = ViewUtils.scale(80);
      // Opens the per-document printer setup through OnButtonCuponConfigClicked.
      this.buttonCuponConfig.Clicked += OnButtonCuponConfigClicked;

      this.vBoxCupon.PackStart(this.buttonCuponConfig, false, true, 6);

      XDctrButtonWT advancedSettingsButton = new XDctrButtonWT(ButtonType.Settings);
      advancedSettingsButton.Text = Language.Translate(44586);
      advancedSettingsButton.HeightRequest = ViewUtils.scaleHeight(45);
      advancedSettingsButton.WidthRequest = ViewUtils.scale(80);
      // Opens the flag editor for the current record through AdvancedSettingsButton_Clicked.
      advancedSettingsButton.Clicked += AdvancedSettingsButton_Clicked;
      this.vBoxCupon.PackStart(advancedSettingsButton, false, true, 6);

      //
      // Fixed (Dados Base)
      //

      var fixedContainer = new Gtk.Fixed();
      SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, ViewUtils.scale(width),
        ViewUtils.scaleHeight(height));
      this.Add(fixedContainer);

      vbox2.WidthRequest = ViewUtils.scale(width);
      vbox2.HeightRequest = ViewUtils.scaleHeight(height);

      viewport.Add(this.hbox1);
      this.ScroolBarLarge.Add(viewport);
      fixedContainer.Put(vbox2, 0, 0);

      // Hides the XDR file row.
      this.hBoxA4FileChooser_File.Hide();
      //
      // Event Handlers
      //
      this.txtId.FocusOutEvent += OnTxtIdFocusOutEvent;
      this.txtId.KeyReleaseEvent += OnTxtIdKeyReleaseEvent;
      this.buttonNew.Clicked += OnButtonNewClicked;
      this.buttonDuplicate.Clicked += OnButtonDuplicateClicked;
      this.buttonDelete.Clicked += OnButtonDeleteClicked;
      this.buttonClose.Clicked += OnButtonCloseClicked;
      this.buttonSave.Clicked += OnButtonSaveClicked;
    }

    /// <summary>
    /// With cashier flow at index 0, the default account combo is disabled. This matches Save,
    /// which stores DefaultAccountId 0 whenever that index is 0.
    /// </summary>
    private void OnCashierFlowChanged(object sender, EventArgs e)
    {
      cmbDefaultCashierAccount.Sensitive = cmbCashierFlow.Active != 0;
    }


    /// <summary>
    /// Opens the per-document printer configuration after three guards. The active protection check
    /// must pass, otherwise a restriction message appears. A record with a key must be loaded,
    /// otherwise the method returns silently. GlobalListPrintersFCONTA must hold at least one
    /// printer. When the child window is destroyed, DocumentsPrintersUI_Destroyed restores
    /// visibility here.
    /// </summary>
    public void OnButtonCuponConfigClicked(XDctrButtonWT button)
    {
      if (!FunctionValidation.ValidateFunctionActiveProtection())
      {
        MessageDG.ShowInfo(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
        return;
      }
      if (this._doctype == null || string.IsNullOrEmpty(this._doctype.KeyId))
      {
        return;
      }

      if (GlobalVars.GlobalListPrintersFCONTA == null || 
          GlobalVars.GlobalListPrintersFCONTA.Count == 0)
      {
        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14227));
        return;
      }

      DocumentsPrintersUI a = new DocumentsPrintersUI(this, this._doctype);
      a.ShowAll();
      a.Destroyed += DocumentsPrintersUI_Destroyed;
    }

    /// <summary>
    /// Edits the DocumentsFlags of _doctype in a generic flags dialog, passing a local copy by ref.
    /// Only when the dialog returns true is the copy written back and the record saved at once
    /// through the provider. This save is separate from the Save button and does not take in other
    /// edits still in the form.
    /// </summary>
    void AdvancedSettingsButton_Clicked(XDctrButtonWT button)
    {
      var repeatFlagsform = new UI_Forms.GenericFlagsUI();

      RalnoRa.Entities.DocumentsFlags documentFlags = this._doctype.DocumentsFlags;

      if (repeatFlagsform.DisplayFlagsSettings<DocumentsFlags>(typeof(DocumentsFlags), ref documentFlags))
      {
        this._doctype.DocumentsFlags = documentFlags;
        this._documentTypeProvider.Save(this._doctype, false);
      }
    }

    private void DocumentsPrintersUI_Destroyed(object sender, EventArgs e)
    {
      // ShowAll re-shows every child, including the voucher notebook, so its visibility is
      // recomputed from the invoice type in the same way as the combo's Changed handler.
      this.ShowAll();
      var invoiceType = _invoiceTypes.Keys.ElementAtOrDefault(this.cmbInvoiceType.Active);
      if (invoiceType == "DCP" || invoiceType == "VCH" || invoiceType == "NC")
      {
        this.notebook5.Visible = true;
      }
      else
      {
        this.notebook5.Visible = false;
      }
    }

    /// <summary>
    /// Removes widget only if it is currently a child of box, so VerifyA4Data can call it whatever
    /// is packed at the time.
    /// </summary>
    private void RemoveWidgets(Gtk.Widget widget, Box box)
    {
      if (WidgetIsInsideBox(widget, box))
      {
        box.Remove(widget);
      }
    }

    private bool WidgetIsInsideBox(Gtk.Widget widget, Box box)
    {
      // AllChildren also lists internal children, so any widget the box holds counts.
      return box.AllChildren.Cast<Gtk.Widget>().Contains(widget);
    }

    /// <summary>
    /// Repacks the print tab for the current print system index. Both optional boxes are first
    /// taken out of vbox4, and chkSaveDocuments is detached from whichever box holds it. Index 1
    /// then packs the A4 box together with chkSaveDocuments and loads the file and options from the
    /// report named "FCONTA,&lt;ID&gt;". Any other index packs the coupon box together with
    /// chkSaveDocuments. Exceptions are only logged.
    /// </summary>
    private void VerifyA4Data()
    {
      try
      {
        this.RemoveWidgets(this.vBoxCupon, this.vbox4);
        this.RemoveWidgets(this.vBoxA4FileChooser, this.vbox4);

        bool hasFCONTA = this.cmbPrintSystem.Active == 1;
        var parentBox = this.vbox4;
        // A Gtk widget can have only one parent, so chkSaveDocuments must be removed from its
        // current box before it is added to the other one.
        if (chkSaveDocuments.Parent is Box cbCurrentParent)
        {
          cbCurrentParent.Remove(chkSaveDocuments);
        }

        // Search if the row FCONTA.<ID> is present in the table REPORTS
        ReportProvider reportProvider = new ReportProvider();
        // Reports are read for this terminal and matched by an exact name built from the
        // upper-cased Id text, so txtId must already hold the key when this runs. LoadByKeyId sets
        // txtId before it triggers this method.
        List<ReportBE> allReports = reportProvider.GetAll(IniFile.Terminal);
        ReportBE uniqueFCONTA = allReports?.FirstOrDefault(r => r.Name == $"FCONTA,{this.txtId.Text.ToUpper()}");
        // Null when there is no report or the report has no parameters; ApplyReportParameters
        // treats null as defaults.
        string[] reportParameters = uniqueFCONTA?.Parameters?.Split(',');
        
        if (hasFCONTA)
        {
          parentBox.PackStart(this.vBoxA4FileChooser, true, true, 6);
          vBoxA4FileChooser.Add(chkSaveDocuments);
          parentBox.ShowAll();

          // With no stored report, proposes a base template by invoice type and clears the three
          // checks. GT gives GUIA_TRANSPORTE.xdr, RE gives RECIBO_BASE.xdr, and any other code, or
          // none, gives FACTURA_BASE.xdr, placed under Constant.PathDocumentsA4.
          if (uniqueFCONTA == null)
          {
            // fill with default values
            var filename = _doctype.InvoiceType switch
            {
              "GT" => "GUIA_TRANSPORTE",
              "RE" => "RECIBO_BASE",
              _ => "FACTURA_BASE"
            } + ".xdr";
            this.fcbFcontaFile.SetFilename(Constant.PathDocumentsA4(filename) + filename);
            this.chkPrint.Active = chkSaveDocuments.Active = chkMergeDocuments.Active = false;
          }
          else
          {
            // An existing report supplies both the file path and the option values.
            this.fcbFcontaFile.SetFilename(uniqueFCONTA.ReportURI);
            ApplyReportParameters(reportParameters);
          }


          this.vBoxA4FileChooser.Sensitive = true;
        }
        else
        {
          // Any print system other than index 1, including no selection, shows the coupon buttons.
          parentBox.PackStart(this.vBoxCupon, true, true, 6);
          vBoxCupon.Add(chkSaveDocuments);
          parentBox.ShowAll();
        }

      }
      catch (Exception ex)
      {
        Log.Write(ex.Message);
      }
    }

    /// <summary>
    /// Reads the comma-separated list that Save writes: [0] FCONTA, [1] key id, [2] print, [3]
    /// copies, [4] save documents, [5] merge. For example, "FCONTA,FT,True,3,False,True" checks
    /// print, selects copies index 1, leaves save off and checks merge. A list of fewer than four
    /// items resets the checks and selects copies index 0.
    /// </summary>
    private void ApplyReportParameters(string[] parameters)
    {
      if (parameters == null || parameters.Length < 4)
      {
        this.chkPrint.Active = chkMergeDocuments.Active = chkSaveDocuments.Active = false;
        this.cmbVias.Active = 0;
        return;
      }

      // bool.TryParse accepts the "True" and "False" text produced by interpolating bools;
      // anything it cannot parse counts as false.
      this.chkPrint.Active = bool.TryParse(parameters[2], out var mustPrint) && mustPrint;
      this.cmbVias.Active = GetNViasValue(parameters[3]);
      // A list of exactly four items leaves save unchecked, and any list that is not exactly six
      // items long leaves merge unchecked.
      this.chkSaveDocuments.Active = parameters.Length >= 5 && bool.TryParse(parameters[4], out var mustSave) && mustSave;
      this.chkMergeDocuments.Active = parameters.Length == 6 && bool.TryParse(parameters[5], out var mustMerge) && mustMerge;
    }

    private void OncmbPrintSystemChanged(object sender, EventArgs e)
    {
      // Every change of the print system index repacks the tab.
      this.VerifyA4Data();
    }

    /// <summary>
    /// Reloads the global report dictionary through MainWindow, then destroys the window. Close
    /// also comes through here, passing null args, which this method never reads.
    /// </summary>
    protected void OnDeleteEvent(object o, DeleteEventArgs args)
    {
      MainWindow.LoadGlobalDicReports();
      this.Destroy();
    }

    /// <summary>
    /// Loads the grid's selected record by its key. If there is no selection, or an exception
    /// occurs while loading, the form is reset instead.
    /// </summary>
    protected void OnRowActivated(object o, RowActivatedArgs args)
    {
      try
      {
        this._doctype = this.gridDoctypes.GetSelectedDocument();

        if (this._doctype == null)
        {
          this.CleanUp();
        }
        else
        {
          this.LoadByKeyId(this._doctype.KeyId.ToString());
        }
      }
      catch (Exception)
      {
        this.CleanUp();
      }
    }

    /// <summary>
    /// Clears the key and resets the form, then puts the cursor in the Id entry for a new key.
    /// </summary>
    protected void OnButtonNewClicked(XDctrButtonWT sender)
    {
      this.txtId.Text = "";
      this.CleanUp();
      if (this.txtId.CanFocus)
      {
        this.txtId.GrabFocus();
      }
    }

    protected void OnButtonCloseClicked(XDctrButtonWT sender)
    {
      OnDeleteEvent(this, null);
    }

    /// <summary>
    /// Copies the loaded record under a new key, after these checks in order: a saved record must
    /// be loaded (Id above 0), the user must not cancel the key prompt, the source must not be a
    /// cashier document, the key must be 1 to 3 characters, and it must not already exist. The
    /// clone gets Id 0 and the upper-cased key, is saved as a new record and reported to
    /// DataOperationsManager.OnCreate. The list is then reloaded and the form cleared.
    /// </summary>
    protected void OnButtonDuplicateClicked(XDctrButtonWT sender)
    {
      if (this._doctype == null || string.IsNullOrEmpty(this._doctype.KeyId) || this._doctype.Id <= 0)
      {
        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39430));
        return;
      }

      StringParameterUI rpt = new StringParameterUI(this, Language.Translate(36498));
      var newKeyId = rpt.GetUserValue();

      if (rpt.UserCanceled)
      {
        return;
      }

      if (this._doctype.IsCashierDocument())
      {
        MessageDG.ShowExclamation(this, Constant.ApplicationName,
          Language.Translate(46967));
        return;
      }

      if (string.IsNullOrEmpty(newKeyId) || newKeyId.Length > 3)
      {
        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(36087));
        return;
      }
      if (_documentTypeProvider.CheckIfExists(newKeyId))
      {
        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39431));
        return;
      }
      // Setting Id to 0 and passing true to Save makes the copy insert as a new record instead of
      // overwriting the source.
      var newDocType = _doctype.Clone();
      newDocType.Id = 0;
      newDocType.KeyId = newKeyId.ToUpper();

      try
      {
        this._documentTypeProvider.Save(newDocType, true);
        DataOperationsManager.OnCreate(newDocType);
        this.ReloadList();
        this.CleanUp();
        this.txtId.Text = "";
        if (this.txtId.CanFocus)
        {
          this.txtId.GrabFocus();
        }
      }
      catch (Exception)
      {
        // A failure while saving the copy shows an error and leaves the form and the list
        // unchanged.
        MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14392));
      }
    }

    /// <summary>
    /// Resets every input to the new-record state and replaces _doctype with an empty entity.
    /// Types, stock, checking account and invoice type go to -1 so that CanSave asks for them.
    /// Print system also goes to -1, which Save turns into 0. Cashier flow, move, batch, serial
    /// number, default account and replacement type go to their first entry.
    /// </summary>
    public void CleanUp()
    {
      this._doctype = new XConfigDocumentsTypesBE();
      this.txtDescription.Text = "";
      this.chkInactive.Active = false;
      // New records start as valued.
      this.chkValued.Active = true;
      this.buttonDelete.Sensitive = false;
      this.chkGlobalDocument.Active = false;
      this.cmbPrintSystem.Active = -1;
      this.cmbTypes.Active = -1;
      // Re-enables the type and invoice type combos that LoadByKeyId locks for types already used
      // by documents.
      this.cmbTypes.Sensitive = true;
      this.cmbStockFlow.Active = -1;
      this.cmbCheckingAccountFlow.Active = -1;
      this.cmbDefaultCashierAccount.Active = 0;
      this.cmbCashierFlow.Active = 0;
      this.cmbMove.Active = 0;
      this.cmbBatchType.Active = 0;
      this.cmbSerialNumber.Active = 0;
      this.chkForceAskBatches.Active = false;
      this.cmbInvoiceType.Active = -1;
      this.cmbInvoiceType.Sensitive = true;
      this.cmbReplacementDocumentType.Active = 0;
      this.txtLimitValue.Text = "";
      this.txtNifLimit.Text = "";
      this.txtFullInfoLimit.Text = "";
      this.txtVoucherDeductibleAfter.Text = "";
      this.txtVoucherExpirationDays.Text = "";
      // With no invoice type selected, the voucher tab and the replacement row are hidden
      // directly.
      this.notebook5.Visible = false;
      this.labelReplacementDocumentType.Visible = false;
      this.cmbReplacementDocumentType.Visible = false;
      this.chkSaveDocuments.Active = false;
			this.buttonDelete.Sensitive = true;
			this.buttonSave.Sensitive = true;
	  }

    /// <summary>
    /// Appends texts in a fixed order, because the saved fields store combo indices. For example,
    /// StockFlow 2 is the third stock text and CashierFlow 1 is the second cashier text, the values
    /// ValidateDefaultInvoiceType compares against. Calling this again would append duplicate
    /// entries.
    /// </summary>
    public void PopulateCombos()
    {
      cmbPrintSystem.AppendText(Language.Translate(13030));
      cmbPrintSystem.AppendText(Language.Translate(13031));

      // Two type entries; Save stores index 1 as DocumentType 2 and index 0 as 0.
      cmbTypes.AppendText(Language.Translate(13032));
      cmbTypes.AppendText(Language.Translate(13034));

      cmbStockFlow.AppendText(Language.Translate(13036));
      cmbStockFlow.AppendText(Language.Translate(13037));
      cmbStockFlow.AppendText(Language.Translate(13038));
      cmbStockFlow.AppendText(Language.Translate(20320));
      cmbStockFlow.AppendText(Language.Translate(20321));
      cmbStockFlow.AppendText(Language.Translate(20322));
      

      cmbCashierFlow.AppendText(Language.Translate(13036));
      cmbCashierFlow.AppendText(Language.Translate(13039));
      cmbCashierFlow.AppendText(Language.Translate(13040));

      cmbMove.AppendText(Language.Translate(39848));
      cmbMove.AppendText(Language.Translate(39849));
      cmbMove.AppendText(Language.Translate(39850));

      // The batch and serial number combos share the same two texts; Save casts each index to
      // ExtraInfoRequestType.
      cmbBatchType.AppendText(Language.Translate(39594));
      cmbBatchType.AppendText(Language.Translate(39593));

      cmbSerialNumber.AppendText(Language.Translate(39594));
      cmbSerialNumber.AppendText(Language.Translate(39593));
      
      // Because cmbInvoiceType is filled by enumerating _invoiceTypes, combo index i corresponds
      // to Keys.ElementAt(i).
      this._invoiceTypes = GetInvoiceTypes();
      foreach (KeyValuePair<string, string> type in this._invoiceTypes)
      {
        cmbInvoiceType.AppendText(type.Value);
      }

      // Replacement types are taken from the global list at this point and filtered to FT and FR.
      // The placeholder inserted at index 0 keeps combo and list indices aligned.
      this._types = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType == "FT" || x.InvoiceType == "FR").ToList();
      this._types.Insert(0, new XConfigDocumentsTypesBE() { Id = 0, Description = "" });
      foreach (var type in _types)
      {
        cmbReplacementDocumentType.AppendText(type.Description);
      }
      
    }

    /// <summary>
    /// Re-reads the types from the provider, pushes them into the grid, and replaces the global
    /// document type list with the same instance.
    /// </summary>
    public void ReloadList()
    {
      this._listDoctypes = new List<XConfigDocumentsTypesBE>();
      this._listDoctypes = this._documentTypeProvider.GetXDOnlyTypes();
      this.gridDoctypes.ModifyList(this._listDoctypes);
      GlobalVars.GlobalListXConfigDocumentsTypes = this._listDoctypes;
    }

    /// <summary>
    /// Validates and asks for confirmation, then copies the form into a new or existing entity and
    /// saves it. For print system 1 it also replaces the FCONTA report row for this key. Finally it
    /// reloads the list and clears the form. Any exception is logged, a generic error is shown, and
    /// no later step runs.
    /// </summary>
    protected void OnButtonSaveClicked(XDctrButtonWT sender)
    {
      try
      {
        // CanSave stops at the first rule that fails; its message is shown and nothing is saved.
        var response = this.CanSave();
        if (response != null && !response.Success)
        {
          MessageDispatcher.Show(response.GetErrorMessage(), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
          return;
        }

        // When the four operation combos differ from the defaults for FT, FS, NC or ND, the user
        // sees those defaults and can cancel. Other invoice types never prompt.
        string message = $"{Language.Translate(14193)} \n {GetDefaultOperationsDescription()}";
        if (!ValidateDefaultInvoiceType() && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, message) == MessageDG.MessageResponse.No)
        {
          return;
        }

        // Looks the record up by the key text; a null result means this is a new record.
        var bpDat = this._documentTypeProvider.Get(this.txtId.Text);
        bool newRecord = bpDat == null;

        if (bpDat == null)
        {
          bpDat = new XConfigDocumentsTypesBE();
        }

        // An existing record may change its invoice type only while no documents use it. The save
        // goes on if the record is new, the selected code equals the stored one, or
        // CountDocumentTypes returns 0.
        if (!(newRecord || bpDat.InvoiceType.Equals(_invoiceTypes.Keys.ElementAtOrDefault(cmbInvoiceType.Active))
          || DocumentHeaderBO.GetInstance().CountDocumentTypes(bpDat.Id) == 0))
        {
          MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(15063));
          return;
        }

        this.txtId.Text = this.txtId.Text.Trim().ToUpper();

				// A print system left unselected is stored as index 0.
				if (this.cmbPrintSystem.Active == -1)
				{
					this.cmbPrintSystem.Active = 0;
				}

        // An empty or blank description falls back to the key.
        if (string.IsNullOrEmpty(this.txtDescription.Text.Trim()))
        {
          this.txtDescription.Text = this.txtId.Text.ToUpper();
        }

        // Existing records keep their stored key; only a new record takes the normalized text.
        bpDat.KeyId = newRecord ? this.txtId.Text : bpDat.KeyId;
        bpDat.Description = this.txtDescription.Text;
        bpDat.Inactive = this.chkInactive.Active;
        bpDat.IsValued = this.chkValued.Active;
        // Type index 1 is stored as 2 and index 0 as 0; LoadByKeyId maps any stored value above 0
        // back to index 1.
        bpDat.DocumentType = this.cmbTypes.Active > 0 ? 2 : 0; // Documento de Guias
        // The flow, move and request fields store the raw combo indices, so reordering the texts
        // in PopulateCombos would change their meaning.
        bpDat.StockFlow = this.cmbStockFlow.Active;
        bpDat.CheckingAccountFlow = this.cmbCheckingAccountFlow.Active;
        bpDat.CashierFlow = this.cmbCashierFlow.Active;
        bpDat.MoveSetting = this.cmbMove.Active;
        bpDat.BatchesRequest = (ExtraInfoRequestType)this.cmbBatchType.Active;
        bpDat.SerialNumbersRequest = (ExtraInfoRequestType)this.cmbSerialNumber.Active;
        bpDat.ForceAskBatches = this.chkForceAskBatches.Active;

        bpDat.PrintSystemType = this.cmbPrintSystem.Active;
        // Every save through this form sets CertificationPT to true.
        bpDat.CertificationPT = true;
        bpDat.GlobalDocument = this.chkGlobalDocument.Active;
        // For example, cashier flow 1 with the default account combo at index 2 stores the Id of
        // the second real account. Cashier flow 0, or an index outside the list, stores 0.
        bpDat.DefaultAccountId = cmbCashierFlow.Active == 0 ? 0 : _cashierAccountsList.ElementAtOrDefault(cmbDefaultCashierAccount.Active)?.Id ?? 0; 
        // Amounts are read in the displayed currency and converted to the base currency. An empty
        // or whitespace-only field stores 0.
        bpDat.LimitValue = string.IsNullOrEmpty(this.txtLimitValue.Text.Trim())
          ? 0
          : GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(this.txtLimitValue.GetDecimal());

        bpDat.NifLimit = string.IsNullOrEmpty(this.txtNifLimit.Text.Trim())
          ? 0
          : GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(this.txtNifLimit.GetDecimal());

        bpDat.FullInfoLimit = string.IsNullOrEmpty(this.txtFullInfoLimit.Text.Trim())
          ? 0
          : GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(this.txtFullInfoLimit.GetDecimal());

        // Voucher day counts are read as integers. Here only an empty text stores 0; the text is
        // not trimmed first.
        bpDat.VoucherExpirationDays = string.IsNullOrEmpty(this.txtVoucherExpirationDays.Text)
          ? 0
          : this.txtVoucherExpirationDays.GetIntiger();

        bpDat.VoucherDeductibleAfter = string.IsNullOrEmpty(this.txtVoucherDeductibleAfter.Text)
          ? 0
          : this.txtVoucherDeductibleAfter.GetIntiger();

        // Null when no invoice type is selected, but CanSave has already rejected that case.
        bpDat.InvoiceType = _invoiceTypes.Keys.ElementAtOrDefault(cmbInvoiceType.Active);

        // Index 0 is the blank placeholder and stores 0; any other index looks up its Id in
        // _types.
        bpDat.ReplacementDocumentTypeId = this.cmbReplacementDocumentType.Active > 0 ? this._types[this.cmbReplacementDocumentType.Active].Id : 0;

        bpDat.SaveDocuments = this.chkSaveDocuments.Active;

        // DataOperationsManager.Save receives the provider together with the new-record flag
        // computed above.
        DataOperationsManager.Save(this._documentTypeProvider, bpDat, newRecord);

        // With print system 1, a report row named "FCONTA,<KeyId>" is written for this terminal.
        // For key FT with print checked, copies at index 1 and the other two checks off,
        // Parameters becomes "FCONTA,FT,True,3,False,False", which ApplyReportParameters reads
        // back.
        if (this.cmbPrintSystem.Active == 1)
        {
          /* Preenche REPORT-FCONTA */

          ReportBE newReport = new ReportBE
          {
            Name = $"FCONTA,{bpDat.KeyId}",
            ReportURI = fcbFcontaFile.Filename,
            Visible = true,
            Parameters = $"FCONTA,{bpDat.KeyId}," +
                         $"{chkPrint.Active}," +
                         $"{GetNVias()}," +
                         $"{this.chkSaveDocuments.Active}," +
                         $"{chkMergeDocuments.Active}",
            TerminalId = IniFile.Terminal
          };

          newReport.Visible = true;
          var reportProvider = new ReportProvider();

          // The last report with this name on this terminal, if any, is deleted before the new row
          // is inserted.
          var duplicatedReport = reportProvider.GetAll(IniFile.Terminal)
            .LastOrDefault(o => o.Name.Equals(newReport.Name));

          if (duplicatedReport != null)
          {
            reportProvider.Delete(duplicatedReport);
          }

          reportProvider.Insert(newReport);

          // Turns on SyvoVansUtil.FContaEnable once an FCONTA report has been stored.
          SyvoVansUtil.FContaEnable = true;
        }

        // Refreshes the grid and the global list, then resets the form for the next key.
        this.ReloadList();
        this.CleanUp();
        this.txtId.Text = string.Empty;
        if (this.txtId.CanFocus)
        {
          this.txtId.GrabFocus();
        }
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        MessageDG.ShowError(Language.Translate(65),Language.Translate(42296));
      }
    }

    /// <summary>
    /// Returns a successful response, or one carrying the error of the first rule that fails. The
    /// rules, in order: a key is present; type, stock, checking account, cashier flow and invoice
    /// type are selected; the key has only word characters; the invoice type is not CAS.
    /// </summary>
    private FunctionResponse CanSave()
    {
      FunctionResponse response = new FunctionResponse(true) {CanShowErrorMessage = true};
      if (string.IsNullOrEmpty(this.txtId.Text.Trim()))
      {
        response.AppendError(Language.Translate(10458));
        return response;
      }

      if (this.cmbTypes.Active == -1)
      {
        response.AppendError(Language.Translate(10440));
        return response;
      }

      if (this.cmbStockFlow.Active == -1)
      {
        response.AppendError(Language.Translate(10442));
        return response;
      }

      if (this.cmbCheckingAccountFlow.Active == -1)
      {
        response.AppendError(Language.Translate(10443));
        return response;
      }

      if (this.cmbCashierFlow.Active == -1)
      {
        response.AppendError(Language.Translate(10443));
        return response;
      }

      if (this.cmbInvoiceType.Active == -1)
      {
        response.AppendError(Language.Translate(319));
        return response;
      }

      // \w* allows letters, digits and underscores, so a key such as F-1 fails. An empty key was
      // already caught above.
      if (!Regex.IsMatch(this.txtId.Text, @"^\w*$"))
      {
        response.AppendError(Language.Translate(320));
        return response;
      }

      // CAS types cannot be saved from here; the same message blocks duplicating a cashier
      // document.
      if (_invoiceTypes.Keys.ElementAtOrDefault(cmbInvoiceType.Active).Equals("CAS", StringComparison.InvariantCultureIgnoreCase))
      {
        response.AppendError(Language.Translate(46967));
        return response;
      }

      return response;
    }

    /// <summary>
    /// Normalizes the key and loads it each time the Id entry loses focus. An existing key fills
    /// the form; an empty or unknown key resets it.
    /// </summary>
    protected void OnTxtIdFocusOutEvent(object o, FocusOutEventArgs args)
    {
      this.txtId.Text = this.txtId.Text.Trim().ToUpper();
      this.LoadByKeyId(this.txtId.Text);
    }

    /// <summary>
    /// Fills the form from the stored record for keyId, or resets it when the key is blank or not
    /// found. A record whose invoice type is neither a current combo key nor VD is refused with a
    /// message, and the form is cleared. Setting the combos fires their Changed handlers, so the
    /// print tab, warning and replacement row follow the loaded values.
    /// </summary>
    public void LoadByKeyId(string keyId)
    {
      if (keyId.Trim() == "")
      {
        this.CleanUp();
        return;
      }

      keyId = keyId.Trim().ToUpper();
      XConfigDocumentsTypesBE temp = new XConfigDocumentsTypesBE();

      temp = this._documentTypeProvider.Get(keyId);
      if (temp != null)
      {
        // VD is accepted although it has no entry in _invoiceTypes; for such a record the invoice
        // type combo ends up at -1.
        if (!_invoiceTypes.ContainsKey(temp.InvoiceType) && !temp.InvoiceType.Equals("VD"))
        {
          MessageDG.ShowExclamation(this, Constant.ApplicationName,
            Language.Translate(20257) + "\n" + temp.KeyId + " - " + temp.Description);
          CleanUp();
          this.txtId.Text = "";
          this.txtId.GrabFocus();
          return;
        }
        this._doctype = temp;
        // txtId is set before the print system combo changes, because VerifyA4Data builds the
        // report name from txtId.
        this.txtId.Text = keyId;
        this.txtDescription.Text = temp.Description;
        this.chkInactive.Active = temp.Inactive;
        this.chkValued.Active = temp.IsValued;
        this.chkGlobalDocument.Active = temp.GlobalDocument;
        this.cmbPrintSystem.Active = temp.PrintSystemType;
        this.cmbTypes.Active = temp.DocumentType > 0 ? 1 : 0;

        // Once documents exist for this type, its invoice type and type combos are locked,
        // matching the rule Save enforces.
        if (DocumentHeaderBO.GetInstance().CountDocumentTypes(temp.Id) != 0)
        {
          cmbInvoiceType.Sensitive = false;
          cmbTypes.Sensitive = false;
        }
        else
        {
          cmbInvoiceType.Sensitive = true;
          cmbTypes.Sensitive = true;
        }

        this.cmbStockFlow.Active = temp.StockFlow;
        this.cmbCheckingAccountFlow.Active = temp.CheckingAccountFlow;
        this.cmbCashierFlow.Active = temp.CashierFlow;
        this.cmbMove.Active = temp.MoveSetting;
        this.cmbBatchType.Active = (int)temp.BatchesRequest;

        this.cmbSerialNumber.Active = (int)temp.SerialNumbersRequest;
        this.chkForceAskBatches.Active = temp.ForceAskBatches;
        // The three limits are shown formatted with "0", so a decimal part is rounded away in the
        // display.
        this.txtLimitValue.Text = temp.LimitValue.ToString("0");
        this.txtNifLimit.Text = temp.NifLimit.ToString("0");
        this.txtFullInfoLimit.Text = temp.FullInfoLimit.ToString("0");

        this.txtVoucherExpirationDays.Text = temp.VoucherExpirationDays.ToString("0");
        this.txtVoucherDeductibleAfter.Text = temp.VoucherDeductibleAfter.ToString("0");

        // Finds the position of the account with the stored Id. IndexOf yields -1 when that
        // account is not offered, for instance an offline one, and the combo is left empty.
        this.cmbDefaultCashierAccount.Active = this._cashierAccountsList.IndexOf(this._cashierAccountsList.FirstOrDefault(x => x.Id == temp.DefaultAccountId));

        this.chkSaveDocuments.Active = temp.SaveDocuments;
        
        // A key's position in _invoiceTypes equals its combo index.
        this.cmbInvoiceType.Active = _invoiceTypes.Keys.ToList().IndexOf(temp.InvoiceType);
        // Id 0 finds the placeholder at index 0; an Id not in _types gives -1.
        this.cmbReplacementDocumentType.Active = _types.IndexOf(_types.FirstOrDefault(x => x.Id == temp.ReplacementDocumentTypeId));

        // Runs after chkSaveDocuments has been set. For print system 1, the value parsed from the
        // FCONTA report, or false when no report exists, therefore replaces the record's
        // SaveDocuments.
        this.VerifyA4Data();
        this.buttonDelete.Sensitive = true;
        if (temp.InvoiceType == "DCP" || temp.InvoiceType == "VCH" ||
            temp.InvoiceType == "NC")
        {
          this.notebook5.Visible = true;
        }
        else
        {
          this.notebook5.Visible = false;
        }

        // Cashier documents are read-only here, so save and delete are disabled for them.
        if (temp.IsCashierDocument())
        {
          this.buttonDelete.Sensitive = false;
          this.buttonSave.Sensitive = false;
        }
        else
        {
          this.buttonDelete.Sensitive = true;
          this.buttonSave.Sensitive = true;
        }
      }
      else
      {
        this.CleanUp();
      }
    }

    /// <summary>
    /// Enter or keypad Enter moves focus to the description, which raises the focus-out of txtId
    /// and loads the key.
    /// </summary>
    protected void OnTxtIdKeyReleaseEvent(object o, KeyReleaseEventArgs args)
    {
      var key = args.Event.Key;

      if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
      {
        this.txtDescription.GrabFocus();
      }
    }

    /// <summary>
    /// Deletes the current record only when no documents reference its Id, then reloads the list
    /// and clears the form. Otherwise it shows a message and keeps everything as it is.
    /// </summary>
    protected void OnButtonDeleteClicked(XDctrButtonWT sender)
    {
      if (this._doctype != null)
      {
        if (DocumentHeaderBO.GetInstance().CountDocumentTypes(this._doctype.Id) != 0)
        {
          MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(321));
          return;
        }

        this._documentTypeProvider.Delete(this._doctype);
        this.ReloadList();
        this.CleanUp();
      }
    }

    protected void OnCheckbutton1Toggled(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Disables the keyboard button first, then enables it and remembers the sender only when the
    /// sender holds focus and its exact runtime type is Gtk.Entry, Gtk.TextView or FormatedEntryWT.
    /// Because the check compares GetType, subclasses of those types do not match, and any other
    /// sender leaves the button off.
    /// </summary>
    protected void ActivateKeyboard(object sender, FocusInEventArgs args)
    {
      this.keyboardButton.Sensitive = false;
      if ((sender.GetType() == typeof(Gtk.Entry)) && (((Gtk.Entry)sender).IsFocus))
      {
        this.currentFocusedObject = sender;
        this.keyboardButton.Sensitive = true;
      }
      if ((sender.GetType() == typeof(Gtk.TextView)) && (((Gtk.TextView)sender).IsFocus))
      {
        this.currentFocusedObject = sender;
        this.keyboardButton.Sensitive = true;
      }
      if ((sender.GetType() == typeof(FormatedEntryWT)) && (((FormatedEntryWT)sender).IsFocus))
      {
        this.currentFocusedObject = sender;
        this.keyboardButton.Sensitive = true;
      }
    }

    /// <summary>
    /// Opens a keyboard for the remembered widget. Entries named XDctrNumbersEntry get the numeric
    /// keyboard, and its result is written into the entry as text. Other entries and text views get
    /// the full keyboard, bound to the widget by ref.
    /// </summary>
    protected void OpenKeyboard(XDctrButtonWT sender)
    {
      if (this.currentFocusedObject != null)
      {
        if (this.currentFocusedObject.GetType() == typeof(Gtk.Entry))
        {
          Gtk.Entry currentEntry = this.currentFocusedObject as Gtk.Entry;
          if (currentEntry.Name.ToString().Equals("XDctrNumbersEntry"))
          {
            XDctrNumericKeyboardWT childKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
            // The result of Run is unboxed to decimal and written back with ToString.
            decimal num = (decimal)childKeyboard.Run();
            currentEntry.Text = num.ToString();
          }
          else
          {
            Gtk.Entry currentEntry2 = this.currentFocusedObject as Gtk.Entry;
            KeyboardWT t = new KeyboardWT(this, ref currentEntry2, false, true);
            this.ShowAll();
          }
        }
        else if (this.currentFocusedObject.GetType() == typeof(Gtk.TextView))
        {
          Gtk.TextView currentEntry3 = this.currentFocusedObject as Gtk.TextView;
          KeyboardWT t2 = new KeyboardWT(this, ref currentEntry3, false, true)
          {
            Modal = true
          };
        }
      }
    }

    /// <summary>
    /// Validates if any changes were made to the DefaultOperations tab, if not, we won't prompt the user.
    /// </summary>
    /// <returns></returns>
    public bool ValidateDefaultInvoiceType()
    {
      // Expected defaults per code: FT and FS need type 0, stock 2, checking account 1 and cashier
      // 1; NC needs type 0, stock 1, checking account 2 and cashier 2; ND matches FT. For an FT
      // with stock at 1 the result is false, and Save asks for confirmation. Other codes, and no
      // selection, return true.
      switch (_invoiceTypes.Keys.ElementAtOrDefault(cmbInvoiceType.Active))
      {
        case "FT":
        case "FS":
          return cmbTypes.Active == 0 
            && cmbStockFlow.Active == 2 
            && cmbCheckingAccountFlow.Active == 1 
            && cmbCashierFlow.Active == 1;
        case "NC":
          return cmbTypes.Active == 0
                 && cmbStockFlow.Active == 1
                 && cmbCheckingAccountFlow.Active == 2
                 && cmbCashierFlow.Active == 2;
        case "ND":
          return cmbTypes.Active == 0
                 && cmbStockFlow.Active == 2
                 && cmbCheckingAccountFlow.Active == 1
                 && cmbCashierFlow.Active == 1;
        default:
          return true;
      }
    }

    /// <summary>
    /// Builds the text shown in the confirmation from Save, one line per operation, giving its
    /// label and the default entry's text. The translation ids used are the ones PopulateCombos
    /// appended at the expected indices; for example, 13038 is the stock text at index 2.
    /// </summary>
    public string GetDefaultOperationsDescription()
    {
      switch (_invoiceTypes.Keys.ElementAtOrDefault(this.cmbInvoiceType.Active))
      {
        case "FT":
        case "FS":
          return
            $"\n{Language.Translate(14194)}\n{labelType.Text}: {Language.Translate(13032)}\n{labelStock.Text}: {Language.Translate(13038)}\n{labelCheckingAccount.Text}: {Language.Translate(13039)}\n{labelCashier.Text}: {Language.Translate(13039)}";
        case "NC":
          return
            $"\n{Language.Translate(14194)}\n{labelType.Text}: {Language.Translate(13032)}\n{labelStock.Text}: {Language.Translate(13037)}\n{labelCheckingAccount.Text}: {Language.Translate(13040)}\n{labelCashier.Text}: {Language.Translate(13040)}";
        case "ND":
          return
            $"\n{Language.Translate(14194)}\n{labelType.Text}: {Language.Translate(13032)}\n{labelStock.Text}: {Language.Translate(13038)}\n{labelCheckingAccount.Text}: {Language.Translate(13039)}\n{labelCashier.Text}: {Language.Translate(13039)}";
        default:
          return "";
      }
    }


    public string GetNVias()
    {
      // Turns the copies index into the count stored in the report parameters: 0 gives "2", 1
      // gives "3", 2 gives "4", 3 or any other index gives "1", and no selection gives "-1".
      switch (this.cmbVias.Active)
      {
        case -1:
            return "-1";
        case 0:
          return "2";

        case 1:
          return "3";

        case 2:
          return "4";

        default:
          return "1";
      }
    }

    public int GetNViasValue(string parameter)
    {
      // Reverses GetNVias: "2", "3" and "4" give indices 0, 1 and 2, "1" gives 3, and "-1" gives
      // -1. Any unrecognized text also gives 3.
      switch (parameter)
      {
        case "-1":
          return -1;
        case "1":
          return 3;

        case "2":
          return 0;

        case "3":
          return 1;

        case "4":
          return 2;

        default:
          return 3;
      }
    }

    // *<seealso cref="https://info.portaldasfinancas.gov.pt/pt/informacao_fiscal/codigos_tecnicos/codigos_tipo_documentos/Pages/documentos.aspx/"/>*
    // PT

    private Dictionary<string,string> GetInvoiceTypes()
    {
      // The order of insertion fixes the combo order, and so the index each code receives. FS is
      // left out when the client country code equals 244, which shifts every later index by one.
      // Only codes are ever stored, never indices.
      var invoiceTypes = new Dictionary<string, string>();

      invoiceTypes.Add("FT", Language.Translate(14112));

      if (SolroMex.ClientCountryCode != 244)
      {
        invoiceTypes.Add("FS", Language.Translate(14113));
      }

      invoiceTypes.Add("FR", Language.Translate(14122));
      invoiceTypes.Add("NC", Language.Translate(14114));
      invoiceTypes.Add("ND", Language.Translate(14115));
      invoiceTypes.Add("GT", Language.Translate(14117));
      invoiceTypes.Add("GR", Language.Translate(14116));
      invoiceTypes.Add("GC",Language.Translate(20255));
      invoiceTypes.Add("GD", Language.Translate(14120));
      invoiceTypes.Add("CM", Language.Translate(40402));
      invoiceTypes.Add("DC", Language.Translate(14118));
      invoiceTypes.Add("NE", Language.Translate(20254));
      invoiceTypes.Add("FPF", Language.Translate(14121));
      invoiceTypes.Add("ORC", Language.Translate(20253));
      invoiceTypes.Add("FC", Language.Translate(35317));
      invoiceTypes.Add("RE", Language.Translate(14119));
      invoiceTypes.Add("DI", Language.Translate(14207));
      invoiceTypes.Add("VCH", Language.Translate(20472));
      invoiceTypes.Add("DCP", Language.Translate(20473));
      // CAS is listed and can be loaded, but CanSave refuses to save it.
      invoiceTypes.Add("CAS", Language.Translate(46966));

      return invoiceTypes;
    }
  }
}
