/*
 * Maintains item groups as a tree in a Gtk window whose widgets are all built in code. Groups are
 * loaded recursively into an HTreeView, and each node is linked back to a cloned ItemGroupBE
 * through the node's hash stored in TreeHash. Activating a row fills the form, the complements
 * grid, the display-settings editors and the terminal selector. Save validates the form, updates
 * or inserts through ItemGroupProvider, then patches the GlobalVars caches and rebuilds the tree.
 * _itemGroup is shared by every handler; Id 0 marks the placeholder root or an unsaved form, which
 * most complement and style actions refuse.
 */
using Gdk;
using Gtk;
using HollyLibrary;
using MessagingToolkit.QRCode.Codec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Forms;

namespace XRest
{
public class ItemGroupUI : Gtk.Window
{
	private Gtk.Fixed fix;

	private Gtk.VBox vbox2;

	private Gtk.HBox hbox1;

	private Gtk.ScrolledWindow GtkScrolledWindow;

	private HTreeView htreeview1;

	private Gtk.VBox vbox3;

	private Gtk.VBox vbox4;

	private Gtk.Label labelId;

	private Gtk.HBox hbox3;

	private XDctrNumbersWT txtGroupId;

	private Gtk.Fixed fixed1;

	private Gtk.Label labelDescription;

	private Gtk.Entry txtDescription;

	private XDctrButtonWT btTranslations;

	private Gtk.HBox hboxCommission;

	private Gtk.Label labelCommission;

	private XDctrNumbersWT txtCommission;

	private Gtk.Label lblDocumentsPrintingOrder;

	private Gtk.HBox hbox4;

	private XDctrNumbersWT txtDocumentsPrintingOrder;

	private Gtk.HBox hbox2;

	private XDctrButtonWT keyboardButton;

	private XDctrButtonWT buttonNew;

	private Gtk.Fixed fixed4;

	private XDctrButtonWT buttonDelete;

	private XDctrButtonWT buttonClose;

	private XDctrButtonWT buttonSave;

	private Gtk.Window parentWindow;
	
	/// <summary>
	/// Each of the six visibility checkboxes maps one-to-one to a flag on ItemGroupBE
	/// (VisibleOnFAMIX, VisibleOnAUTOPLU, VisibleOnDELIVERY, VisibleOnMobile, AvailableOnline,
	/// OnDigitalMenu). Row activation reads them from the group and Save writes them back.
	/// </summary>
	private Gtk.CheckButton chkVisibleAUTOFAMIX;   //opções de visibilidade

    private Gtk.CheckButton chkVisibleAUTOPLU;
	
	private Gtk.CheckButton chkVisibleDELIVERY;
	
	private Gtk.CheckButton chkVisibleMOBILE;
	
	private Gtk.CheckButton chkVisibleAvailableOnline;

    private Gtk.CheckButton chkVisibileOnDigitalMenu;
	
	/// <summary>
	/// Rows are the ItemBE records returned by ItemGroupComplementProvider.GetAllForGroupId for
	/// _itemGroup.Id. The grid is reloaded through ModifyList after every add, remove, copy, row
	/// activation and New.
	/// </summary>
	private DataGridList<ItemBE> dataGridItemComplements;   //selector de complementos
	
	private Gtk.HBox hboxItemComplements;  //caixa que agrupa os complementos com seus botões
	
	private Gtk.VBox vboxItemComplements;  //caixa que agrupa os operadores dos complementos
	
	private XDctrButtonWT btnAddComplement;  //botão de adicionar complemento
	
	private XDctrButtonWT btnRemoveComplement;  //botão de apagar complemento
	
	private XDctrButtonWT btnCopyComplement;  //botão de copiar complementos
	
	private XDctrButtonWT btnAddFamily;  //botão de adicionar família

    /// <summary>
    /// Toggle whose state shows whether every cached item of the current group has ShowComplements
    /// set. Clicking it writes the new toggle state to all items of the group.
    /// </summary>
    private ButtonXD btnShowComplements;

    private NotebookXD notebook4;

	/// <summary>
	/// Editor for the group's own ItemGroupDisplaySettings. Its display text follows txtDescription
	/// through the Changed handler wired in the constructor.
	/// </summary>
	private ButtonConfigWT _itemgroupSettings;
	/// <summary>
	/// Editor for the nested ItemGroupDisplaySettings.ItemDisplaySettings. Its text entry is
	/// disabled, so only the style properties are edited here.
	/// </summary>
	private ButtonConfigWT _itemSettings;

	/// <summary>
	/// Terminal chooser over GlobalVars.GlobalListTerminals. Its HasChanges flag decides whether
	/// Save writes ItemGroupExtraConfigData.
	/// </summary>
	private MultiCheckSelectorWT<TerminalIdentification> _terminalSelectionWT;

    /// <summary>
    /// The selected index is cast straight to TaxFreeClassification on save, and the enum is cast
    /// back to an index on load. This only works while each enum value equals its position in
    /// Enum.GetValues order.
    /// </summary>
    private Gtk.ComboBox _cmbTaxFreeCategory;

    /// <summary>
    /// Set to the saved group's Id only when the parent window's Name is
    /// "XREST.POINTSCONFIGEDITUI". It is reset to 0 by the Close button.
    /// </summary>
    public int CurrentItemGroupId;

	private ItemGroupBO _itemGroupControl;

	/// <summary>
	/// The group shown in the form. LoadTree resets it to the placeholder root (Id 0), row
	/// activation replaces it with the stored record, and New replaces it with a fresh object.
	/// </summary>
	private ItemGroupBE _itemGroup;

	/// <summary>
	/// Top-level groups returned by GetTreeList(-1). They are cloned into _currentList, so tree
	/// bookkeeping never shares instances with this list.
	/// </summary>
	private List<ItemGroupBE> _dtItems;

	/// <summary>
	/// Flat list of every group in the tree, including the placeholder root. Each entry carries the
	/// hash of its node, and this list is the only way back from a selected HTreeNode to a group
	/// Id.
	/// </summary>
	private List<ItemGroupBE> _currentList;

	/// <summary>
	/// Display settings tied to the group last activated, prepared for a suggested Id by New or by
	/// the reset after Save, or overwritten by copy-to-all. Save uses it to decide whether its
	/// settings row already exists.
	/// </summary>
	private ItemGroupDisplaySettings _itemGroupDisplaySettings;

	/// <summary>
	/// Style clipboard filled by the style Copy button. The Paste button stays insensitive until
	/// this is set.
	/// </summary>
	private ItemGroupDisplaySettings _tempItemGroupDisplaySettings;

	private ItemGroupProvider _itemGroupProvider;

	/// <summary>
	/// Last widget that gained focus and qualified for the on-screen keyboard (Entry, TextView or
	/// FormatedEntryWT). OpenKeyboard acts on it.
	/// </summary>
	private object currentFocusedObject;

	private XDctrButtonWT _btnStyleCopyToAll;

	private XDctrButtonWT _btnStyleCopy;

	private XDctrButtonWT _btnStylePaste;

	private Gtk.Frame _frameStyle;

	private Gtk.VBox _vboxItemSettings;

	private Gtk.VBox _vboxItemGroupSettings;

    /// <summary>
    /// Design size in unscaled units; MyBuild passes both values through
    /// ViewUtils.scale/scaleHeight before use.
    /// </summary>
    private int winWidth = 1024, winHeigth = 768;

    /// <summary>
    /// Builds and shows the window, then loads the tree and wires the keyboard handlers. MyBuild
    /// must come first because it creates every widget field that the later steps touch.
    /// </summary>
    public ItemGroupUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
	{
        parentWindow = parent;
        // Keeps this window above the window that opened it; parentWindow is also read later to
        // decide which caller to refresh or close for.
        this.TransientFor = parent;

        MyBuild();
				
		this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);
		
		// ScreenMode is compared trimmed and case-insensitively, so " fullscreen " also switches
		// to full screen.
		if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
		{
			this.Fullscreen();
		}
		
		Translate();
		
		_itemGroupControl = new ItemGroupBO();
		_itemGroupProvider = new ItemGroupProvider();
		// Pre-fills the code field with the provider's suggested next Id so a new group can be
		// saved without typing one.
		txtGroupId.Text = _itemGroupProvider.GetNextSugestedId().ToString();
		
		//inicializa os checkbutton
		this.chkVisibleAUTOFAMIX.Active = true;
		this.chkVisibleAUTOPLU.Active = true;
		this.chkVisibleDELIVERY.Active = true;
		this.chkVisibleMOBILE.Active = true;
		this.chkVisibleAvailableOnline.Active = true;
		this.chkVisibileOnDigitalMenu.Active = true;
		
		// Leaves _itemGroup as the placeholder root with Id 0 until a row is activated.
		LoadTree();

        // The keyboard button stays disabled until ActivateKeyboard sees a qualifying focused
        // widget.
        keyboardButton.Sensitive = false;
        this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
        // XDctrNumbersWT exposes its inner entry as CurrentEntry; the focus event is raised by
        // that entry, not by the wrapper.
        this.txtGroupId.CurrentEntry.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
        this.txtDescription.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
        // Mirrors the description into the group display editor so the button preview shows the
        // name being typed.
        this.txtDescription.Changed += delegate
            {
                if (this._itemgroupSettings != null)
                    _itemgroupSettings.SetDisplayText(txtDescription.Text);
            };
        this.txtCommission.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
		// Like txtGroupId, the printing-order field's focus comes from its inner CurrentEntry.
		this.txtDocumentsPrintingOrder.CurrentEntry.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
	}

	/// <summary>
	/// Builds the whole widget tree by hand. The layout has the group tree on the left and the form
	/// on the right, a notebook whose pages are in a fixed order (group style, item style,
	/// complements), and a bottom bar of New/Delete/Close/Save. The window is shown before the main
	/// button handlers are attached at the end.
	/// </summary>
	private void MyBuild()
	{
		this.WidthRequest = ViewUtils.scale(winWidth);
		this.HeightRequest = ViewUtils.scaleHeight(winHeigth);
		this.Name = "XRest.ItemGroupUI";
		this.Title = "ItemGroupUI";
		this.TypeHint = Gdk.WindowTypeHint.Dialog;
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
		this.Resizable = false;
		this.AllowGrow = false;
		this.Decorated = false;

		this.fix = new Gtk.Fixed();
		// Paints the background across the full scaled window size that the root Fixed container
		// covers.
		SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, ViewUtils.scale(winWidth), ViewUtils.scaleHeight(winHeigth));
		this.Add(this.fix);

		this.vbox2 = new Gtk.VBox();
		this.vbox2.Name = "vbox2";
		this.vbox2.Spacing = 6;
		this.vbox2.BorderWidth = (uint)ViewUtils.scaleHeight(15);
		this.vbox2.HeightRequest = ViewUtils.scaleHeight(winHeigth);
		this.vbox2.WidthRequest = ViewUtils.scale(winWidth);

		this.hbox1 = new Gtk.HBox();
		this.hbox1.Name = "hbox1";
		this.hbox1.Spacing = 6;
		this.hbox1.BorderWidth = 3;

		this.GtkScrolledWindow = new Gtk.ScrolledWindow();
		// Fixed pixel width, not scaled like the window size, so the tree column does not grow
		// with the screen.
		this.GtkScrolledWindow.WidthRequest = 210;
		this.GtkScrolledWindow.Name = "GtkScrolledWindow";
		this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;

		this.htreeview1 = new HTreeView();
		this.htreeview1.CanFocus = true;
		this.htreeview1.Name = "htreeview1";
		this.htreeview1.EnableSearch = false;
		this.htreeview1.NodeIconVisible = false;
		this.htreeview1.IsCheckBoxTree = false;
		this.htreeview1.Editable = false;
		this.htreeview1.HeightRequest = 310;
		this.GtkScrolledWindow.Add(this.htreeview1);
		this.hbox1.Add(this.GtkScrolledWindow);

		this.vbox3 = new Gtk.VBox();
		this.vbox3.Name = "vbox3";
		this.vbox3.Spacing = 6;

		this.vbox4 = new Gtk.VBox();
		this.vbox4.Name = "vbox4";
		this.vbox4.Spacing = 6;

		this.labelId = new Gtk.Label();
		this.labelId.Name = "labelId";
		this.labelId.Xalign = 0F;
		// Portuguese text set here is kept as is when the configured language is PT; Translate
		// replaces it for any other language.
		this.labelId.LabelProp = "Código :";
		this.vbox4.PackStart(this.labelId, false, false, 0);

		Gtk.HBox hboxGroupId = new Gtk.HBox();
		this.txtGroupId = new XDctrNumbersWT();
		this.txtGroupId.Events = Gdk.EventMask.ButtonPressMask;
		this.txtGroupId.Name = "txtGroupId";
		// MaxCharacters 0 is passed to the XDctrNumbersWT control unchanged; the same settings are
		// repeated for the printing-order field below.
		this.txtGroupId.MaxCharacters = 0;
		this.txtGroupId.ShowValidationsIcon = false;
		this.txtGroupId.FontSize = 0;
		this.txtGroupId.Desabled = false;
		// With AceptNull and AceptNegativeSignal false, the control is set to refuse empty and
		// negative input.
		this.txtGroupId.AceptNull = false;
		this.txtGroupId.AceptNegativeSignal = false;
		this.txtGroupId.WidthRequest = 100;
		hboxGroupId.PackStart(this.txtGroupId, false, false, 0);
		this.vbox4.PackStart(hboxGroupId, false, false, 0);

		this.labelDescription = new Gtk.Label();
		this.labelDescription.Name = "labelDescription";
		this.labelDescription.Xalign = 0F;
		this.labelDescription.LabelProp = Language.Translate(70) + " :";
		this.vbox4.PackStart(this.labelDescription, false, false, 0);

		Gtk.HBox hboxDescription = new Gtk.HBox();
		hboxDescription.Name = "hboxDescription";
		hboxDescription.Spacing = 6;
		this.txtDescription = new Gtk.Entry();
		this.txtDescription.WidthRequest = 250;
		this.txtDescription.CanFocus = true;
		this.txtDescription.Name = "txtDescription";
		this.txtDescription.IsEditable = true;
		this.txtDescription.InvisibleChar = '●';
		hboxDescription.PackStart(this.txtDescription, false, false, 0);

		this.btTranslations = new XDctrButtonWT(ButtonType.Translations, 25, 25);
		this.btTranslations.Text = "";
		this.btTranslations.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtTranslations_Clicked);
		hboxDescription.PackStart(this.btTranslations, false, false, 5);
		this.vbox4.PackStart(hboxDescription, false, false, 0);

		this.labelCommission = new Gtk.Label(Language.Translate(906));
		this.labelCommission.Xalign = 0F;
		this.vbox4.PackStart(this.labelCommission, false, false, 0);

		this.hboxCommission = new Gtk.HBox();
		this.txtCommission = new XDctrNumbersWT();
		// Decimal formatting lets Save read the value through GetDecimal and row activation write
		// it back with two decimals.
		this.txtCommission.FormatationType = XDctrNumbersWT.FormatType.Decimal;
		this.txtCommission.WidthRequest = 100;
		this.hboxCommission.PackStart(this.txtCommission, false, false, 0);
		// Empty Fixed filler so the commission field keeps its requested width instead of
		// stretching.
		this.hboxCommission.PackStart(new Gtk.Fixed(), false, true, 0);
		this.vbox4.PackStart(this.hboxCommission, false, false, 0);
		this.vbox3.PackStart(this.vbox4, false, false, 0);

		this.lblDocumentsPrintingOrder = new Gtk.Label();
		this.lblDocumentsPrintingOrder.Name = "lblDocumentsPrintingOrder";
		this.lblDocumentsPrintingOrder.Xalign = 0F;
		this.lblDocumentsPrintingOrder.LabelProp = "Ordem na Impressão :";
		this.vbox3.Add(this.lblDocumentsPrintingOrder);
		// Position 1 places the printing-order label directly after vbox4, which was packed at
		// position 0.
		Gtk.Box.BoxChild printingOrderLabelChild = (Gtk.Box.BoxChild)this.vbox3[this.lblDocumentsPrintingOrder];
		printingOrderLabelChild.Position = 1;
		printingOrderLabelChild.Expand = false;
		printingOrderLabelChild.Fill = false;

		this.hbox4 = new Gtk.HBox();
		this.hbox4.Name = "hbox4";
		this.hbox4.Spacing = 6;
		this.txtDocumentsPrintingOrder = new XDctrNumbersWT();
		this.txtDocumentsPrintingOrder.Events = Gdk.EventMask.ButtonPressMask;
		this.txtDocumentsPrintingOrder.Name = "txtDocumentsPrintingOrder";
		this.txtDocumentsPrintingOrder.MaxCharacters = 0;
		this.txtDocumentsPrintingOrder.ShowValidationsIcon = false;
		this.txtDocumentsPrintingOrder.FontSize = 0;
		this.txtDocumentsPrintingOrder.Desabled = false;
		this.txtDocumentsPrintingOrder.AceptNull = false;
		this.txtDocumentsPrintingOrder.AceptNegativeSignal = false;
		this.txtDocumentsPrintingOrder.WidthRequest = 100;
		this.hbox4.Add(this.txtDocumentsPrintingOrder);
		Gtk.Box.BoxChild printingOrderEntryChild = (Gtk.Box.BoxChild)this.hbox4[this.txtDocumentsPrintingOrder];
		printingOrderEntryChild.Position = 0;
		printingOrderEntryChild.Fill = false;
		printingOrderEntryChild.Expand = false;

		Gtk.HBox hboxVisibility = new Gtk.HBox();
		hboxVisibility.Spacing = 6;
		// The visibility checkboxes start checked here; the constructor sets all six to checked
		// again after the build.
		this.chkVisibleAUTOFAMIX = new Gtk.CheckButton(Language.Translate(14187));
		this.chkVisibleAUTOFAMIX.Active = true;
		hboxVisibility.Add(this.chkVisibleAUTOFAMIX);
		Gtk.Box.BoxChild famixChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibleAUTOFAMIX];
		famixChild.Position = 0;
		famixChild.Fill = false;
		famixChild.Expand = false;

		this.chkVisibleAUTOPLU = new Gtk.CheckButton(Language.Translate(14188));
		this.chkVisibleAUTOPLU.Active = true;
		this.chkVisibleDELIVERY = new Gtk.CheckButton(Language.Translate(38301));
		this.chkVisibleMOBILE = new Gtk.CheckButton(Language.Translate(38302));
		this.chkVisibleMOBILE.Active = true;
		this.chkVisibleAvailableOnline = new Gtk.CheckButton(Language.Translate(40615));
		this.chkVisibleAvailableOnline.Active = true;
		this.chkVisibileOnDigitalMenu = new Gtk.CheckButton(Language.Translate(40650));
		this.chkVisibileOnDigitalMenu.Active = true;

		hboxVisibility.Add(this.chkVisibleAUTOPLU);
		Gtk.Box.BoxChild autoPluChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibleAUTOPLU];
		autoPluChild.Position = 1;
		autoPluChild.Fill = false;
		autoPluChild.Expand = false;

		hboxVisibility.Add(this.chkVisibleDELIVERY);
		Gtk.Box.BoxChild deliveryChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibleDELIVERY];
		deliveryChild.Position = 2;
		deliveryChild.Fill = false;
		deliveryChild.Expand = false;

		hboxVisibility.Add(this.chkVisibleMOBILE);
		Gtk.Box.BoxChild mobileChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibleMOBILE];
		mobileChild.Position = 3;
		mobileChild.Fill = false;
		mobileChild.Expand = false;

		// The printing-order entry row and the visibility row are placed after the label by
		// explicit BoxChild positions.
		this.vbox3.Add(this.hbox4);
		Gtk.Box.BoxChild hbox4Child = (Gtk.Box.BoxChild)this.vbox3[this.hbox4];
		hbox4Child.Position = 4;
		hbox4Child.Expand = false;
		hbox4Child.Fill = false;

		this.vbox3.Add(hboxVisibility);
		Gtk.Box.BoxChild visibilityChild = (Gtk.Box.BoxChild)this.vbox3[hboxVisibility];
		visibilityChild.Position = 5;
		visibilityChild.Expand = false;
		visibilityChild.Fill = false;

		hboxVisibility.Add(this.chkVisibleAvailableOnline);
		Gtk.Box.BoxChild availableOnlineChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibleAvailableOnline];
		availableOnlineChild.Position = 6;
		availableOnlineChild.Fill = false;
		availableOnlineChild.Expand = false;

		hboxVisibility.Add(this.chkVisibileOnDigitalMenu);
		Gtk.Box.BoxChild digitalMenuChild = (Gtk.Box.BoxChild)hboxVisibility[this.chkVisibileOnDigitalMenu];
		digitalMenuChild.Position = 7;
		digitalMenuChild.Fill = false;
		digitalMenuChild.Expand = false;

		// The combo's entries are the display names of every TaxFreeClassification value in
		// Enum.GetValues order. Index 0 is the default for new groups.
		string[] taxFreeCategories = Enum.GetValues(typeof(TaxFreeClassification))
			.Cast<TaxFreeClassification>()
			.Select(x => EnumExtensions.GetEnumDisplayName(x))
			.ToArray();
		this._cmbTaxFreeCategory = new Gtk.ComboBox(taxFreeCategories);
		this._cmbTaxFreeCategory.Active = 0;
		this._cmbTaxFreeCategory.WidthRequest = 250;

		Gtk.Label lblTaxFreeCategory = new Gtk.Label(Language.Translate(39980));
		lblTaxFreeCategory.Xalign = 0F;
		lblTaxFreeCategory.WidthRequest = 150;

		Gtk.VBox vboxTaxFree = new Gtk.VBox();
		vboxTaxFree.PackStart(lblTaxFreeCategory, false, false, 5);
		vboxTaxFree.PackStart(this._cmbTaxFreeCategory, false, false, 5);
		Gtk.HBox hboxTaxFree = new Gtk.HBox();
		hboxTaxFree.PackStart(vboxTaxFree, false, false, 0);

		// The tax-free row is only packed when the TaxFree module is licensed. The combo still
		// exists either way, so Save always writes its index, which is 0 unless changed.
		if (SolroMex.IsModuleActive(LicenseModules.TaxFree))
		{
			this.vbox3.PackStart(hboxTaxFree, false, false, 5);
		}

		this._terminalSelectionWT = new MultiCheckSelectorWT<TerminalIdentification>(Language.Translate(38238), GlobalVars.GlobalListTerminals);
		this.vbox3.PackStart(this._terminalSelectionWT, false, true, 5);

		// Page order matters: OnSwitchPage assumes page 0 holds _vboxItemGroupSettings and page 1
		// holds _vboxItemSettings. Complements are page 2.
		this.notebook4 = new NotebookXD();
		this.notebook4.Name = "notebook4";
		this.vbox3.PackStart(this.notebook4, true, true, 5);

		this._vboxItemGroupSettings = new Gtk.VBox();
		// Passing the settings type tells ButtonConfigWT which display-settings shape it edits.
		this._itemgroupSettings = new ButtonConfigWT(this, typeof(ItemGroupDisplaySettings));
		this._itemgroupSettings.EntryText.FocusInEvent += new Gtk.FocusInEventHandler(ActivateKeyboard);
		this._vboxItemGroupSettings.PackStart(this._itemgroupSettings, true, false, 0);
		this.notebook4.AddNewTab(Language.Translate(38390), null, this._vboxItemGroupSettings);

		this._vboxItemSettings = new Gtk.VBox();
		this._itemSettings = new ButtonConfigWT(this, typeof(ItemDisplaySettings));
		// The item editor's text entry is locked because item text comes from each item, not from
		// the group.
		this._itemSettings.EntryText.IsEditable = false;
		this._itemSettings.EntryText.Sensitive = false;
		this._vboxItemSettings.PackStart(this._itemSettings, true, false, 0);
		this.notebook4.AddNewTab(Language.Translate(38391), null, this._vboxItemSettings);

		this.hboxItemComplements = new Gtk.HBox(false, 6);
		// Each column spec reads as "header,property name,alignment"; the property names bind to
		// ItemBE.KeyId and ItemBE.Description.
		this.dataGridItemComplements = new DataGridList<ItemBE>(new List<ItemBE>(), new string[]
		{
			Language.Translate(14394) + ",KeyId,left",
			Language.Translate(20057) + ",Description,left"
		});
		this.dataGridItemComplements.WidthRequest = ViewUtils.scale(350);
		this.dataGridItemComplements.HeightRequest = ViewUtils.scaleHeight(280);
		this.hboxItemComplements.PackStart(this.dataGridItemComplements, true, false, 0);

		this.vboxItemComplements = new Gtk.VBox(false, 0);
		this.btnAddComplement = new XDctrButtonWT(ButtonType.Add);
		this.btnRemoveComplement = new XDctrButtonWT(ButtonType.Remove);
		this.btnCopyComplement = new XDctrButtonWT(ButtonType.Copy);
		this.btnCopyComplement.Text = Language.Translate(14084);
		this.btnAddFamily = new XDctrButtonWT(ButtonType.Add);
		this.btnAddFamily.Text = Language.Translate(72);

		this.btnShowComplements = new ButtonXD();
		// The label suffix is kept in step with ToggleValue by CheckShowComplementsToggle and the
		// worker completion handler.
		this.btnShowComplements.Label = Language.Translate(352) + " (OFF)";
		this.btnShowComplements.ToggleValue = false;
		this.btnShowComplements.IsToggleButton = true;
		this.btnShowComplements.ClickEffectColors.Border = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
		this.btnShowComplements.ButtonBorder = ViewUtils.scaleHeight(2);
		this.btnShowComplements.HeightRequest = ViewUtils.scaleHeight(45);
		this.btnShowComplements.WidthRequest = ViewUtils.scale(200);

		Gtk.Fixed complementsFiller = new Gtk.Fixed();
		// The filler packed with expand and fill pushes the complement buttons to the top of the
		// column.
		complementsFiller.HasWindow = false;

		this.btnAddComplement.Sensitive = true;
		this.btnRemoveComplement.Sensitive = true;
		this.btnCopyComplement.Sensitive = true;
		this.btnAddFamily.Sensitive = true;

		this.btnAddComplement.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAddComplementClicked);
		this.btnRemoveComplement.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonRemoveComplementClicked);
		this.btnCopyComplement.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCopyComplementClicked);
		this.btnAddFamily.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAddFamilyClicked);
		this.btnShowComplements.Clicked += new ButtonXD.ClickedEventHandler(OnButtonShowComplementsClicked);

		this.vboxItemComplements.PackStart(this.btnAddComplement, false, false, 0);
		this.vboxItemComplements.PackStart(this.btnAddFamily, false, false, 0);
		this.vboxItemComplements.PackStart(this.btnRemoveComplement, false, false, 0);
		this.vboxItemComplements.PackStart(this.btnCopyComplement, false, false, 0);
		this.vboxItemComplements.PackStart(this.btnShowComplements, false, false, 0);
		this.vboxItemComplements.PackStart(complementsFiller, true, true, 0);
		this.hboxItemComplements.PackStart(this.vboxItemComplements, false, false, 0);
		this.notebook4.AddNewTab(Language.Translate(14395), null, this.hboxItemComplements);

		// Batch-edit button opening ItemGroupBatchUI modally.
		XDctrButtonWT btnBatchEdit = new XDctrButtonWT(null, Language.Translate(20111));
		btnBatchEdit.HeightRequest = ViewUtils.scaleHeight(40);

		this._frameStyle = new Gtk.Frame(Language.Translate(46234));
		Gtk.HBox hboxStyle = new Gtk.HBox();

		Gtk.HBox hboxStyleCopyToAll = new Gtk.HBox();
		this._btnStyleCopyToAll = new XDctrButtonWT(ButtonType.Style, Language.Translate(46237));
		this._btnStyleCopyToAll.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCopyToAllClicked);
		hboxStyleCopyToAll.PackStart(this._btnStyleCopyToAll, true, true, 0);

		Gtk.HBox hboxStyleCopy = new Gtk.HBox();
		this._btnStyleCopy = new XDctrButtonWT(ButtonType.Style, Language.Translate(20115));
		this._btnStyleCopy.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCopyClicked);
		hboxStyleCopy.PackStart(this._btnStyleCopy, true, true, 0);

		// Paste starts disabled because _tempItemGroupDisplaySettings is still null until the
		// style Copy button fills it.
		this._btnStylePaste = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImagePageConfig + "pastestyle.png"), Language.Translate(34820));
		this._btnStylePaste.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonPasteClicked);
		this._btnStylePaste.Sensitive = false;
		hboxStyleCopy.PackStart(this._btnStylePaste, true, true, 0);

		hboxStyle.PackStart(hboxStyleCopyToAll, true, true, 0);
		hboxStyle.PackStart(hboxStyleCopy, true, true, 0);
		hboxStyle.BorderWidth = 5;
		WidgetUtil.SetBackgroundColor(hboxStyle, new Gdk.Color(255, 255, 255));
		this._frameStyle.Add(hboxStyle);
		// The style frame is a single widget that starts in the group-settings tab; OnSwitchPage
		// moves it between tabs 0 and 1.
		this._vboxItemGroupSettings.PackStart(this._frameStyle, false, false, 0);

		this.notebook4.SwitchPage += new NotebookXD.SwitchPageEventHandler(OnSwitchPage);

		// The batch-edit button is only packed into the layout when the client country code equals
		// 55. Its Clicked handler below is attached either way.
		if (SolroMex.ClientCountryCode == 55)
		{
			this.vbox3.PackStart(btnBatchEdit, true, true, 5);
		}
		btnBatchEdit.Clicked += delegate
			{
				new ItemGroupBatchUI(this) { Modal = true }.Show();
			};

		this.hbox1.Add(this.vbox3);
		Gtk.Box.BoxChild vbox3Child = (Gtk.Box.BoxChild)this.hbox1[this.vbox3];
		vbox3Child.Position = 1;
		vbox3Child.Expand = true;
		vbox3Child.Fill = true;

		// The whole upper area sits in a scrolled viewport so it stays reachable if the scaled
		// content exceeds the window.
		Gtk.ScrolledWindow scrolledWindow = new Gtk.ScrolledWindow();
		Gtk.Viewport viewport = new Gtk.Viewport();
		scrolledWindow.Add(viewport);
		this.vbox2.Add(scrolledWindow);
		((Gtk.Box.BoxChild)this.vbox2[scrolledWindow]).Position = 0;
		viewport.Add(this.hbox1);

		this.hbox2 = new Gtk.HBox();
		this.hbox2.Name = "hbox2";
		this.hbox2.Spacing = 6;
		this.hbox2.BorderWidth = 3;

		this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
		this.keyboardButton.Name = "keyboardButton";
		this.hbox2.Add(this.keyboardButton);
		Gtk.Box.BoxChild keyboardChild = (Gtk.Box.BoxChild)this.hbox2[this.keyboardButton];
		keyboardChild.Position = 0;
		keyboardChild.Expand = false;
		keyboardChild.Fill = false;

		this.buttonNew = new XDctrButtonWT(ButtonType.New);
		this.buttonNew.HeightRequest = 40;
		this.buttonNew.Name = "buttonNew";
		// New, Delete and Save are disabled while GlobalVars.IsOffline is set; Close and the
		// keyboard stay usable.
		this.buttonNew.Sensitive = !GlobalVars.IsOffline;
		this.hbox2.Add(this.buttonNew);
		Gtk.Box.BoxChild newChild = (Gtk.Box.BoxChild)this.hbox2[this.buttonNew];
		newChild.Position = 1;
		newChild.Expand = false;
		newChild.Fill = false;

		this.fixed4 = new Gtk.Fixed();
		this.fixed4.Name = "fixed4";
		this.fixed4.HasWindow = false;
		this.hbox2.Add(this.fixed4);
		((Gtk.Box.BoxChild)this.hbox2[this.fixed4]).Position = 2;

		this.buttonDelete = new XDctrButtonWT(ButtonType.Delete);
		this.buttonDelete.Name = "buttonDelete";
		this.buttonDelete.Sensitive = !GlobalVars.IsOffline;
		this.hbox2.Add(this.buttonDelete);
		Gtk.Box.BoxChild deleteChild = (Gtk.Box.BoxChild)this.hbox2[this.buttonDelete];
		deleteChild.Position = 3;
		deleteChild.Expand = false;
		deleteChild.Fill = false;

		this.buttonClose = new XDctrButtonWT(ButtonType.Close);
		this.buttonClose.HeightRequest = 40;
		this.buttonClose.Name = "buttonClose";
		this.hbox2.Add(this.buttonClose);
		Gtk.Box.BoxChild closeChild = (Gtk.Box.BoxChild)this.hbox2[this.buttonClose];
		closeChild.Position = 4;
		closeChild.Expand = false;
		closeChild.Fill = false;

		this.buttonSave = new XDctrButtonWT(ButtonType.Save);
		this.buttonSave.HeightRequest = 40;
		this.buttonSave.Name = "buttonSave";
		this.buttonSave.Sensitive = !GlobalVars.IsOffline;
		this.hbox2.Add(this.buttonSave);
		Gtk.Box.BoxChild saveChild = (Gtk.Box.BoxChild)this.hbox2[this.buttonSave];
		// Packing Save from the end pins it to the right edge of the bottom bar.
		saveChild.PackType = Gtk.PackType.End;
		saveChild.Position = 5;
		saveChild.Expand = false;
		saveChild.Fill = false;

		this.vbox2.Add(this.hbox2);
		Gtk.Box.BoxChild hbox2Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox2];
		hbox2Child.Position = 1;
		hbox2Child.Expand = false;
		hbox2Child.Fill = false;

		// The root Fixed holds the whole layout at the origin.
		this.fix.Put(this.vbox2, 0, 0);

		if (this.Child != null)
		{
			this.Child.ShowAll();
		}
		this.DefaultWidth = ViewUtils.scale(winWidth);
		this.DefaultHeight = ViewUtils.scaleHeight(winHeigth);
		// The window becomes visible here, inside the constructor, before Translate and LoadTree
		// have run.
		this.Show();
		this.txtGroupId.GrabFocus();

		// Main actions are wired last, after the first Show, so no handler runs while the widgets
		// are still being built.
		this.htreeview1.RowActivated += new Gtk.RowActivatedHandler(OnHtreeview1RowActivated);
		this.buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonNewClicked);
		this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDeleteClicked);
		this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCloseClicked);
		this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSaveClicked);
	}

	/// <summary>
	/// Replaces the window title and three labels with translated texts unless the configured
	/// language is PT, in which case the texts from MyBuild stay.
	/// </summary>
	public void Translate()
	{
		if (IniFile.Lang.Trim().ToUpper() == "PT")
		{
			return;
		}

		this.Title = Language.Translate(4138);
		labelId.LabelProp = Language.Translate(4139);
		labelDescription.LabelProp = Language.Translate(4140);
		lblDocumentsPrintingOrder.LabelProp = Language.Translate(4141);
	}
	
	/// <summary>
	/// Shared teardown for the window manager close and the Close button, which passes null args;
	/// args is not read. It reloads the global group list, and if the parent's Name is
	/// "XREST.ITEMSDG" (any case) it casts the parent to ItemUI and rebuilds that tree before
	/// destroying this window.
	/// </summary>
	protected void OnDeleteEvent (object o, Gtk.DeleteEventArgs args)
	{
		GlobalVars.LoadListItemGroups();
		
		if (parentWindow.Name.ToUpper() == "XREST.ITEMSDG")
		{
			((ItemUI)parentWindow).LoadTree();
		}
		
		Destroy();
	}
	
	//ADICIONAR COMPLEMENTO
	protected void OnButtonAddComplementClicked(XDctrButtonWT sender)
	{		
        // Adding complements needs a persisted group; Id 0 means the placeholder root or a new
        // form. The provider lists the items available as complements, a multi-select picker
        // returns the chosen ones, and one ItemGroupComplementBE (group Id plus item KeyId) is
        // inserted for each.
        if (_itemGroup.Id == 0)
        {
            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(115));
            return;
        }

		
		ItemGroupComplementProvider complementProvider = new ItemGroupComplementProvider();
		
		List<ItemBE> allComplements = complementProvider.GetAvailableItemGroupComplements(_itemGroup);
		
		// A null list is reported as an error and an empty list as a notice; nothing is inserted
		// in either case.
		if (allComplements != null)
		{
			if (allComplements.Count > 0)
			{			
				QuickListSearchUI<ItemBE> qlsearch = new QuickListSearchUI <ItemBE> (this, allComplements, QuickSearchTypes.ItemsMultiSelect);
										
				// A null selection leaves storage and the grid unchanged.
				List<ItemBE> selectedComplements = qlsearch.GetSelectedListItems();
				
				if (selectedComplements != null)
				{
					for (int i = 0; i < selectedComplements.Count; i++)
					{
						ItemGroupComplementBE newComplement = new ItemGroupComplementBE();
					
						newComplement.GroupId = _itemGroup.Id;
						newComplement.ComplementKeyId = selectedComplements.ElementAt(i).KeyId;
					
						complementProvider.Insert(newComplement);
						
						// The grid is reloaded inside the loop, so three selected items cause
						// three inserts and three reloads.
						dataGridItemComplements.ModifyList(complementProvider.GetAllForGroupId(_itemGroup.Id));
						// The global complements cache is only appended to when it has already
						// been loaded.
						if(GlobalVars.GlobalListItemsGroupsComplements != null)
						{
							GlobalVars.GlobalListItemsGroupsComplements.Add(newComplement);
						}
					}
				}
			}else{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(354));
				return;
			}
		}else{
			MessageDG.ShowError(this,Constant.ApplicationName, Language.Translate(355));
		}
	}

	//APAGAR COMPLEMENTO
	protected void OnButtonRemoveComplementClicked(XDctrButtonWT sender)
	{
		// Removal works from the selected grid row. The key is rebuilt as a new
		// ItemGroupComplementBE from the current group Id and the row's KeyId and passed to
		// Delete.
		ItemBE selectedItem = dataGridItemComplements.GetSelectedDocument();

		ItemGroupComplementBE selectedComplement = new ItemGroupComplementBE();
		
		if (selectedItem == null)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
			return;
		}
		
		ItemGroupComplementProvider complementProvider = new ItemGroupComplementProvider();
		
		selectedComplement.GroupId = _itemGroup.Id;
		selectedComplement.ComplementKeyId = selectedItem.KeyId;
			
		complementProvider.Delete(selectedComplement);
		
		dataGridItemComplements.ModifyList(complementProvider.GetAllForGroupId(_itemGroup.Id));
		// selectedComplement is a new instance, so Contains and Remove find the cached entry only
		// as far as ItemGroupComplementBE equality compares its fields.
		if (GlobalVars.GlobalListItemsGroupsComplements != null && GlobalVars.GlobalListItemsGroupsComplements.Contains(selectedComplement))
		{
			GlobalVars.GlobalListItemsGroupsComplements.Remove(selectedComplement);
		}
	}

	//COPIAR COMPLEMENTO
	protected void OnButtonCopyComplementClicked(XDctrButtonWT sender)
	{
		// Copies complements from another chosen group into the current one, which must already be
		// persisted.
		if (_itemGroup.Id == 0)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(115));
			return;
		}
		QuickListSearchUI<ItemGroupBE> qlsearch;
		
		ItemGroupComplementProvider complementProvider = new ItemGroupComplementProvider();
		
		ItemGroupBE selectedItemGroup;

		List<ItemGroupBE> groups_list = new List<ItemGroupBE>();
		
		// The provider result is checked before the picker opens: null is reported as an error and
		// empty as a notice, and no copy happens in either case.
		List<ItemBE> allComplements = complementProvider.GetAvailableConfiguredItemGroupComplements(_itemGroup);;
		
		if (allComplements == null)
		{
			MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(357));
			return;
		}
		
		if (allComplements.Count == 0)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(358));
			return;
		}
		
		// The current group is left out of the picker so it cannot be chosen as its own source.
		groups_list = GlobalVars.GlobalListItemGroups.Where(o => o.Id != _itemGroup.Id).ToList();
		
		qlsearch = new QuickListSearchUI <ItemGroupBE> (this, groups_list, QuickSearchTypes.ItemGroups);

		selectedItemGroup = qlsearch.GetSelectedItem();

		if (selectedItemGroup != null)
		{
			// Source is the picked group and target is the current group. Unlike add and
			// add-family, this path does not touch GlobalListItemsGroupsComplements.
			complementProvider.ItemGroupComplementCopy(selectedItemGroup.Id, _itemGroup.Id);
			
			dataGridItemComplements.ModifyList(complementProvider.GetAllForGroupId(_itemGroup.Id));
		}
	}
	
	//ADICIONAR FAMÍLIA
	protected void OnButtonAddFamilyClicked(XDctrButtonWT sender)
	{
		// Adds every complement found in another group to the current one, which must be
		// persisted. The picker lists all cached groups, including the current one, and is
		// parented to parentWindow rather than this window.
		if (_itemGroup.Id == 0)
		{
		    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(115));
            return;
		}
		
		QuickListSearchUI<ItemGroupBE> qlsearch = new QuickListSearchUI<ItemGroupBE>(parentWindow, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroups);
		
		ItemGroupBE itemGroup = qlsearch.GetSelectedItem();
		
		if (itemGroup == null)
		{
			return;
		}
		
		ItemGroupComplementProvider complementProvider = new ItemGroupComplementProvider();
		
		List<ItemBE> allComplements = complementProvider.GetAvailableComplementsInItemGroup(itemGroup);
		
		if (allComplements != null)
		{
			for (int i = 0; i < allComplements.Count; i++)
			{
				ItemGroupComplementBE newComplement = new ItemGroupComplementBE();

				newComplement.GroupId = _itemGroup.Id;
				newComplement.ComplementKeyId  = allComplements.ElementAt(i).KeyId;

				// Each insert runs in its own try block, so a failing pair is written to the
				// console and the loop moves on to the next complement.
				try
				{	
					complementProvider.Insert(newComplement);
					if (GlobalVars.GlobalListItemsGroupsComplements != null)
					{
						GlobalVars.GlobalListItemsGroupsComplements.Add(newComplement);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					continue;
				}
			}
		}else{
			MessageDG.ShowError(this,Constant.ApplicationName, Language.Translate(355));
		}
		
		// The grid is reloaded after the loop even when the provider returned null and an error
		// was shown.
		dataGridItemComplements.ModifyList(complementProvider.GetAllForGroupId(_itemGroup.Id));
	}

    /// <summary>
    /// Applies the toggle's new state to every item of the current group on a BackgroundWorker,
    /// with a cancellable waiting dialog shown meanwhile. DoWork loads the group's items, sets
    /// ShowComplements from button.ToggleValue and saves each item through DataOperationsManager.
    /// </summary>
    private void OnButtonShowComplementsClicked(ButtonXD button)
    {
        if (this._itemGroup == null)
            return;

        var cts = MessageDispatcher.ShowWaitingDialog(cancelAvailable: true);
        var bw = new System.ComponentModel.BackgroundWorker();
        bw.DoWork += delegate
            {
                var provider = new ItemProvider();
                var listItem = provider.GetAllForGroupId(_itemGroup.Id);
                foreach (var item in listItem)
                {
                    item.ShowComplements = button.ToggleValue;
                    DataOperationsManager.Save(provider, item);
                }
            };
        bw.RunWorkerCompleted += (_, e) =>
            {
                // The waiting dialog is closed first, whether the work succeeded or failed.
                cts.Cancel();
                // On error the message is shown and the label keeps its previous ON/OFF suffix,
                // even though ToggleValue has already changed.
                if (e.Error != null)
                {
                    MessageDG.ShowError(this, Constant.ApplicationName, e.Error.Message);
                    return;
                }
                if (button.ToggleValue)
                    button.Label = Language.Translate(352) + " (ON)";
                else
                    button.Label = Language.Translate(352) + " (OFF)";
            };
        bw.RunWorkerAsync();
    }

    /// <summary>
    /// Rebuilds the tree and _currentList from storage, starting with a placeholder root node whose
    /// group has Id 0. It only adds nodes, so callers that refill an existing tree (Save, Delete)
    /// clear htreeview1.Nodes first.
    /// </summary>
    public void LoadTree()
	{
        this._currentList  = new List<ItemGroupBE>();
        _itemGroup = new ItemGroupBE();
        _itemGroup.Id = 0;
        _itemGroup.Description = Language.Translate(4142);  
        htreeview1.NodeIconVisible = false;
        htreeview1.IsCheckBoxTree = false;
        htreeview1.Editable = false;
        HTreeNode node1 = new HTreeNode(Language.Translate(4142));
        htreeview1.Nodes.Add(node1);
        // The link between a node and its group is node.GetHashCode(). Lookups in row activation
        // and GetIdFromNode rely on each HTreeNode keeping a stable hash that is distinct from the
        // others.
        _itemGroup.TreeHash = node1.GetHashCode();
        _currentList.Add(_itemGroup);
        htreeview1.expandNode(node1);
        HTreeNode myNode;
        
        // GetTreeList(-1) returns the top-level groups; each is cloned before TreeHash is written,
        // so the objects returned by the business layer are not modified.
        _dtItems = _itemGroupControl.GetTreeList(-1);

        if (_dtItems != null)
        {          
            for (int i = 0; i < _dtItems.Count; i++)
            {
                ItemGroupBE group = _dtItems[i].Clone();
                myNode = new HTreeNode(group.Description);
                group.TreeHash = myNode.GetHashCode();
                _currentList.Add(group);
                node1.Nodes.Add(myNode);
                LoadTreeAppendGroups(myNode, group);
            }
        }

        // Every level is expanded after loading, so the full hierarchy is visible at once.
        if (htreeview1.Nodes.Count > 0)
            this.htreeview1.ExpandAll();
    }

    /// <summary>
    /// Depth-first recursion that asks the business layer for the children of each group by its Id,
    /// issuing one query per group. A cycle in parent links would recurse without end.
    /// </summary>
    private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
    {
       
        List<ItemGroupBE> dtAppend =
                    _itemGroupControl.GetTreeList(parentGroup.Id);
        if (dtAppend != null && dtAppend.Count > 0)
        {
            HTreeNode myAppendNode = new HTreeNode();

            for (int row = 0; row < dtAppend.Count; row++)
            {
                ItemGroupBE group = dtAppend[row].Clone();
                myAppendNode = new HTreeNode(group.Description);
                group.TreeHash = myAppendNode.GetHashCode();
                _currentList.Add(group);
                parentNode.Nodes.Add(myAppendNode);
                LoadTreeAppendGroups(myAppendNode, group);
            }
        }
    }
	
	//LISTA EM ÁRVORE
	protected void OnHtreeview1RowActivated(object o, Gtk.RowActivatedArgs args)
	{		
		// Finds the activated node's group in _currentList by hash. The placeholder root (Id 0) is
		// ignored, and an Id of int.MaxValue uses the in-memory entry instead of reading storage,
		// since Save never stores that Id.
		if (htreeview1.SelectedNodes[0] != null)
		{
			int selectedHash = htreeview1.SelectedNodes[0].GetHashCode();

			for (int i = 0; i < _currentList.Count; i++)
			{
				if (_currentList[i].TreeHash ==
					selectedHash)
				{
					if (_currentList[i].Id == 0)
					{
						return;
					}

					if (_currentList[i].Id == int.MaxValue)
					{
						_itemGroup = _currentList[i];
					}else{
						// Other groups are re-read from the provider, so the form shows stored
						// values rather than the cloned tree copy.
						_itemGroup = _itemGroupProvider.Get(_currentList[i].Id);
					}
			
					txtGroupId.Text = _itemGroup.Id.ToString();

					txtDescription.Text = _itemGroup.Description;
					
					// N2 always shows two decimals, so 5 becomes "5.00" (the decimal separator
					// follows the current culture).
					txtCommission.Text = _itemGroup.Commission.ToString("N2");

					txtDocumentsPrintingOrder.Text = _itemGroup.DocumentsPrintingOrder.ToString();
					
					this.chkVisibleAUTOFAMIX.Active = _itemGroup.VisibleOnFAMIX;
					this.chkVisibleAUTOPLU.Active = _itemGroup.VisibleOnAUTOPLU;
					this.chkVisibleDELIVERY.Active = _itemGroup.VisibleOnDELIVERY;
					this.chkVisibleMOBILE.Active = _itemGroup.VisibleOnMobile;
					this.chkVisibleAvailableOnline.Active = _itemGroup.AvailableOnline;
					this.chkVisibileOnDigitalMenu.Active = _itemGroup.OnDigitalMenu;

                    // The reverse of the cast in Save: the enum's numeric value is used as the
                    // combo index.
                    _cmbTaxFreeCategory.Active = (int)_itemGroup.TaxFreeClassification;

					ItemGroupComplementProvider complementProvider = new ItemGroupComplementProvider();

					dataGridItemComplements.ModifyList(complementProvider.GetAllForGroupId(_itemGroup.Id));

                    CheckShowComplementsToggle();

					if(_itemgroupSettings != null)
					{
                        // Display settings are keyed by group Id. If none are stored, the group
                        // editor is reset to defaults with the description as its text.
                        _itemGroupDisplaySettings = new ItemGroupDisplaySettings(_itemGroup.Id);
                        var isLoaded = new ConfigProvider().Get(_itemGroupDisplaySettings);
						if(isLoaded)
						{
							_itemgroupSettings.SetDisplaySettings (_itemGroupDisplaySettings);
						}else{
							_itemgroupSettings.SetDisplaySettings (typeof(ItemGroupDisplaySettings), _itemGroup.Description);
						}
					
						if(_itemSettings != null)
						{
							// Item styling lives inside the group's settings; when absent, the
							// item editor is reset to defaults.
							if (_itemGroupDisplaySettings.ItemDisplaySettings != null)
							{
								_itemSettings.SetDisplaySettings(_itemGroupDisplaySettings.ItemDisplaySettings);
							}else{
								_itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), null);
							}
						}	
					}
					
					// Extra config is keyed by the group Id as a string. When nothing is stored,
					// the terminal selector is reset rather than keeping the previous group's
					// choices.
					var itemGroupExtraConfigData = new ItemGroupExtraConfigData(_itemGroup.Id.ToString ());
					var isLoadedExtraConfig = new ExtraConfigDataProvider().Get (itemGroupExtraConfigData);

					if (isLoadedExtraConfig) 
					{
						_itemGroup.ExtraConfigData = itemGroupExtraConfigData;
						
						if(_itemGroup.ExtraConfigData != null)
						{
							_terminalSelectionWT.SetSelectedIds(_itemGroup.ExtraConfigData.TerminalIdList);
						}
					} 
					else 
					{
						_terminalSelectionWT.Reset();
					}
				}
			}
		}
	}

    /// <summary>
    /// Sets the toggle to ON only if every cached item in GlobalListItemBE with this GroupId has
    /// ShowComplements. All() is true for an empty sequence, so a group without items shows ON.
    /// </summary>
    private void CheckShowComplementsToggle()
    {
        this.btnShowComplements.ToggleValue =
            GlobalVars.GlobalListItemBE.Where(item => item.GroupId == _itemGroup.Id).All(item => item.ShowComplements);
        if (this.btnShowComplements.ToggleValue)
            this.btnShowComplements.Label = Language.Translate(352) + " (ON)";
        else
            this.btnShowComplements.Label = Language.Translate(352) + " (OFF)";
    }
	
	/// <summary>
	/// Validates the form, then updates the stored group or inserts a new one. The parent is the
	/// group of the selected tree node, or 0 when nothing is selected or the root is selected. If
	/// the selected node is the group being edited (for example group 5 selected while editing 5),
	/// an existing group keeps its stored parent and a new one gets parent 0.
	/// </summary>
	protected void OnButtonSaveClicked(XDctrButtonWT sender)
	{
		int groupId = 0;
		
		int parentGroupId = 0;
		
		if(htreeview1.SelectedNode == null)
		{
			parentGroupId = 0;
		}
		else
		{
			parentGroupId = GetIdFromNode(htreeview1.SelectedNode);
		}
		
		try
		{
			// Empty, non-numeric or out-of-range text all become 0, which the next check rejects.
			groupId = Convert.ToInt32(txtGroupId.Text);
		}
		catch (Exception)
		{
			groupId = 0;
		}
		
		if (groupId <= 0)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4144));
			return;
		}
		
		if (txtDescription.Text.Trim() == "")
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4145));
			return;
		}
		// The length limit of 30 is checked on the untrimmed text, so surrounding spaces count
		// toward it.
		if(txtDescription.Text.Length > 30)
		{
            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(47080,Language.Translate(4153),30.ToString()));
			return;
			
		}
		// The provider decides whether this Id and parent combination is allowed before anything
		// is written.
		if (_itemGroupProvider.CheckIfItemGroupIsPossible(groupId, parentGroupId) == false)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4146));
			return;
		}
		
		// An invalid printing order is replaced by "0" so the Convert.ToInt32 calls below do not
		// throw.
		if (!txtDocumentsPrintingOrder.IsValid)
		{
			txtDocumentsPrintingOrder.Text = "0";
		}

		// Get returning null is what selects the insert branch below.
		_itemGroup = _itemGroupProvider.Get(groupId);

		if (_itemGroup != null)
		{
			if (groupId == parentGroupId)
			{
				parentGroupId = GetIdParent(groupId);
			}
			
			_itemGroup.IdParent = parentGroupId;

			_itemGroup.Description = txtDescription.Text.Trim();

			_itemGroup.DocumentsPrintingOrder = Convert.ToInt32(txtDocumentsPrintingOrder.Text);

			// Order printing is kept equal to document printing order; the form has no separate
			// field for it.
			_itemGroup.OrdersPrintingOrder = _itemGroup.DocumentsPrintingOrder;			
			
			_itemGroup.VisibleOnFAMIX = this.chkVisibleAUTOFAMIX.Active;
			_itemGroup.VisibleOnMobile = this.chkVisibleMOBILE.Active;
			_itemGroup.VisibleOnAUTOPLU = this.chkVisibleAUTOPLU.Active;
			_itemGroup.VisibleOnDELIVERY = this.chkVisibleDELIVERY.Active;
			_itemGroup.AvailableOnline = this.chkVisibleAvailableOnline.Active;
			_itemGroup.OnDigitalMenu = this.chkVisibileOnDigitalMenu.Active;
			_itemGroup.Commission = txtCommission.GetDecimal();
            _itemGroup.TaxFreeClassification = (TaxFreeClassification)this._cmbTaxFreeCategory.Active;

            _itemGroupProvider.Save(_itemGroup, false);			
			
			// Extra config is written only if the terminal selection changed, and any exception
			// from it is discarded so the group save still completes.
			if(_terminalSelectionWT.HasChanges)
			{
				try 
				{
					_itemGroup.ExtraConfigData = new ItemGroupExtraConfigData (_itemGroup.Id.ToString(), _terminalSelectionWT.GetSelectedIds ());
					new ExtraConfigDataProvider().Save(_itemGroup.ExtraConfigData);
				} 
				catch
				{
				}
			}

            // The cached entry is replaced at the same index so GlobalListItemGroups keeps its
            // order.
            ItemGroupBE ItemGroupToUpdate = _itemGroup;
            ItemGroupBE cachedItemGroup = GlobalVars.GlobalListItemGroups.Find(x => x.Id == ItemGroupToUpdate.Id);
			if (cachedItemGroup != null)
			{
                var listIndex = GlobalVars.GlobalListItemGroups.IndexOf(cachedItemGroup);
				GlobalVars.GlobalListItemGroups[listIndex] = ItemGroupToUpdate;
			}

			DataOperationsManager.OnUpdate(_itemGroup);
		}
		else
		{
			_itemGroup = new ItemGroupBE();
            _itemGroup.Id = groupId;
			
			if (groupId == parentGroupId)
			{
				parentGroupId = 0;
			}
			
			_itemGroup.IdParent = parentGroupId;

			_itemGroup.Description = txtDescription.Text;

			_itemGroup.DocumentsPrintingOrder = Convert.ToInt32(txtDocumentsPrintingOrder.Text);
			_itemGroup.Commission = txtCommission.GetDecimal();

			_itemGroup.OrdersPrintingOrder = _itemGroup.DocumentsPrintingOrder;
			
			_itemGroup.VisibleOnFAMIX = this.chkVisibleAUTOFAMIX.Active;				
			_itemGroup.VisibleOnAUTOPLU = this.chkVisibleAUTOPLU.Active;
			_itemGroup.VisibleOnDELIVERY = this.chkVisibleDELIVERY.Active;
			_itemGroup.VisibleOnMobile = this.chkVisibleMOBILE.Active;
			_itemGroup.OnDigitalMenu = this.chkVisibileOnDigitalMenu.Active;
			_itemGroup.AvailableOnline = this.chkVisibleAvailableOnline.Active;
            _itemGroup.TaxFreeClassification = (TaxFreeClassification)this._cmbTaxFreeCategory.Active;

            // A group with Id int.MaxValue is never saved, cached or announced; the form still
            // resets below.
            if(_itemGroup.Id != int.MaxValue)
            {
    			_itemGroupProvider.Save(_itemGroup, true);
				
				if(_terminalSelectionWT.HasChanges)
				{
					try 
					{
						_itemGroup.ExtraConfigData = new ItemGroupExtraConfigData (_itemGroup.Id.ToString(), _terminalSelectionWT.GetSelectedIds ());
						new ExtraConfigDataProvider().Save(_itemGroup.ExtraConfigData, false);
					} 
					catch
					{
					}
				}
					
                GlobalVars.GlobalListItemGroups.Add(_itemGroup);

                DataOperationsManager.OnCreate(_itemGroup);
            }
		}
		
		// Display settings are written only when either editor reports a change.
		if(this._itemgroupSettings != null && this._itemSettings != null)
		{
			if(this._itemgroupSettings.SettingsHasChanged || this._itemSettings.SettingsHasChanged)
			{
				bool isNew = true;
				
				var configProvider = new ConfigProvider();
				// Whether the settings row already exists is decided by looking up what
				// _itemGroupDisplaySettings currently holds (the last activated group, the Id
				// prepared by New, or a default object) before it is rebuilt for _itemGroup.Id.
				if(_itemGroupDisplaySettings == null)
				{
					_itemGroupDisplaySettings = new ItemGroupDisplaySettings();
				}
				var result = configProvider.Get(_itemGroupDisplaySettings);
				
				if(result == true)
				{
					isNew = false;
				}
				
				_itemGroupDisplaySettings = new ItemGroupDisplaySettings(_itemGroup.Id)
				{
					Text = this._itemgroupSettings.GetDisplaySetting().Text,
					Font = this._itemgroupSettings.GetDisplaySetting().Font,
					FontColor = this._itemgroupSettings.GetDisplaySetting().FontColor,
					FontPosition = this._itemgroupSettings.GetDisplaySetting().FontPosition,
					ImagePath = _itemgroupSettings.GetDisplaySetting().ImagePath,
					ImagePosition = _itemgroupSettings.GetDisplaySetting().ImagePosition,
					BackgroudImagePath = _itemgroupSettings.GetDisplaySetting().BackgroudImagePath
				};

				// The item editor's settings are stored nested inside the group settings, matching
				// how row activation reads them back.
				_itemGroupDisplaySettings.ItemDisplaySettings = _itemSettings.GetDisplaySetting();

				var success = configProvider.Save(_itemGroupDisplaySettings, isNew);
				
				// The global dictionary receives a clone, so later edits to
				// _itemGroupDisplaySettings do not change the cached copy.
				if(success == true)
				{
					if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey (_itemGroup.Id)) {
						GlobalVars.GlobalItemGroupDisplaySettings[_itemGroup.Id] = _itemGroupDisplaySettings.Clone();
					} else {
						GlobalVars.GlobalItemGroupDisplaySettings.Add(_itemGroup.Id, _itemGroupDisplaySettings.Clone());
					}
				}			
			}
		}
        // When opened from the points configuration editor, the saved Id is recorded and the
        // window closes without refreshing this form.
        if (this.parentWindow.Name.ToUpper() == "XREST.POINTSCONFIGEDITUI")
        {
            this.CurrentItemGroupId = _itemGroup.Id;
            Destroy();
            return;
        }

		// Otherwise the tree is rebuilt and the form reset for the next entry. Here
		// AvailableOnline and OnDigitalMenu default to unchecked, while the constructor checks
		// them.
		htreeview1.Nodes.Clear();
		
		LoadTree();
		
		txtGroupId.Text = _itemGroupProvider.GetNextSugestedId().ToString();
		
		txtDescription.Text = "";

		txtCommission.Text = "0.00";
		
		this.chkVisibleAUTOFAMIX.Active = true;
		this.chkVisibleAUTOPLU.Active = true;
		this.chkVisibleDELIVERY.Active = true;
		this.chkVisibleMOBILE.Active = true;
		this.chkVisibleAvailableOnline.Active = false;
		this.chkVisibileOnDigitalMenu.Active = false;

        this._cmbTaxFreeCategory.Active = 0;

        if (this._itemgroupSettings != null)
        {
            int result = 0;

            // The suggested Id is parsed so the settings object is ready for the next new group; a
            // non-numeric suggestion leaves the previous object in place.
            if (Int32.TryParse(this.txtGroupId.Text, out result))
            {
                this._itemGroupDisplaySettings = new ItemGroupDisplaySettings(result);
            }

            this._itemgroupSettings.SetDisplaySettings(typeof(ItemGroupDisplaySettings), null);
            if (this._itemSettings != null)
                this._itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), null);
        }

		_terminalSelectionWT.Reset();
	}
	
	/// <summary>
	/// Returns the stored parent of a group, or 0 when the group does not exist.
	/// </summary>
	private int GetIdParent(int groupId)
	{
		ItemGroupBE tempGroup = _itemGroupProvider.Get(groupId);
		if(tempGroup != null)
		{
			return tempGroup.IdParent;
		}
		return 0;
	}
	
	/// <summary>
	/// Linear scan of _currentList by node hash. It returns 0 both for the placeholder root and for
	/// a node with no match, so callers cannot tell those cases apart.
	/// </summary>
	private int GetIdFromNode(HTreeNode node)
	{
		for (int i = 0; i < _currentList.Count; i++)
		{
			if (_currentList[i].TreeHash ==
				node.GetHashCode())
			{
				return _currentList[i].Id;
			}
		}
		return 0;
	}	
	
	/// <summary>
	/// Clears the form for a new group: suggested Id, empty description, zero commission and
	/// printing order, default visibility flags, tax-free index 0, reset style editors and terminal
	/// selector. The complements grid and toggle are refreshed for the fresh object's Id.
	/// </summary>
	protected void OnButtonNewClicked(XDctrButtonWT sender)
	{
		_itemGroup = new ItemGroupBE();
		
		txtGroupId.Text = _itemGroupProvider.GetNextSugestedId().ToString();
		
		txtDescription.Text = "";

		txtCommission.Text = "0.00";
		
		txtDocumentsPrintingOrder.Text = "0";

		this.chkVisibleAUTOFAMIX.Active = true;
		this.chkVisibleAUTOPLU.Active = true;
		this.chkVisibleDELIVERY.Active = true;
		this.chkVisibleMOBILE.Active = true;
		this.chkVisibleAvailableOnline.Active = false;
		this.chkVisibileOnDigitalMenu.Active = false;
		
		this._cmbTaxFreeCategory.Active = 0;

        if (this._itemgroupSettings != null)
        {
            int result = 0;

            if (Int32.TryParse(this.txtGroupId.Text, out result))
            {
                this._itemGroupDisplaySettings = new ItemGroupDisplaySettings(result);
            }

            this._itemgroupSettings.SetDisplaySettings(typeof(ItemGroupDisplaySettings), null);
            if (this._itemSettings != null)
                this._itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), null);
        }

		_terminalSelectionWT.Reset();
		
		if (txtDescription.CanFocus)
		{
			txtDescription.GrabFocus();
		}
		
		var itemGroupComplementProvider = new ItemGroupComplementProvider();
		
		dataGridItemComplements.ModifyList(itemGroupComplementProvider.GetAllForGroupId(_itemGroup.Id));

        CheckShowComplementsToggle();
	}
	
	protected void OnButtonDeleteClicked(XDctrButtonWT sender)
	{
		 //apaga o grupo somente se não tiver grupos dependentes e se não houver nenhum item com o grupo (isso é verificado dentro do método de exclusão)

		if (htreeview1.SelectedNode != null)
		{
			// Only a leaf node can be deleted; a node with children shows a notice instead.
			if (htreeview1.SelectedNode.Nodes.Count == 0)
			{
                var anotherNodeItemGroup = _itemGroupProvider.Get(GetIdFromNode(htreeview1.SelectedNode));
				ItemGroupBE tempGroup = anotherNodeItemGroup;
				
				// A node whose Id is int.MaxValue is not read from storage; a stub with just that
				// Id is deleted instead.
				if(GetIdFromNode(htreeview1.SelectedNode) == int.MaxValue)
				{
					tempGroup = new ItemGroupBE(){Id = GetIdFromNode(htreeview1.SelectedNode)};
				}
	
				// Both the pre-check and a failed Delete show the same notice and leave the tree
				// untouched.
				if (_itemGroupProvider.CanDeleteItemGroup(tempGroup.Id) == false)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4147));
					return;
				}
				
				if (_itemGroupProvider.Delete(tempGroup) == false)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4147));
					return;
				}else{
					// Stored display settings are deleted only if _itemGroupDisplaySettings is
					// set, which happens after a row activation, New or a reset after Save. The
					// global dictionary entry is dropped only when that delete succeeds.
					if(_itemgroupSettings != null && _itemGroupDisplaySettings != null)
					{
						var configProvider = new ConfigProvider();
						var result = configProvider.Delete(new ItemGroupDisplaySettings(tempGroup.Id));
						
						if(result)
						{
							if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey (tempGroup.Id)) {
								GlobalVars.GlobalItemGroupDisplaySettings.Remove(tempGroup.Id);
							}
						}
					}
                    ItemGroupBE itemGroupToDelete = tempGroup;
                    ItemGroupBE cachedItemGroup =
                        GlobalVars.GlobalListItemGroups.Find(x => x.Id == itemGroupToDelete.Id);
					// The deleted group is removed from the global cache by Id, and OnDelete is
					// then raised for it.
					if (cachedItemGroup != null)
					{
                        var listIndex = GlobalVars.GlobalListItemGroups.IndexOf(cachedItemGroup);
						GlobalVars.GlobalListItemGroups.RemoveAt(listIndex);
					}
				    DataOperationsManager.OnDelete(tempGroup);
				}
				// After a successful delete the tree is rebuilt, which also resets _itemGroup to
				// the placeholder root.
				htreeview1.Nodes.Clear();
				LoadTree();
			}else{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4148));
				return;
			}
		}
	}
	
	/// <summary>
	/// Clears CurrentItemGroupId so a caller sees 0 after a plain close, then runs the same
	/// teardown as closing the window.
	/// </summary>
	protected void OnButtonCloseClicked(XDctrButtonWT sender)
	{
        CurrentItemGroupId = 0;
        OnDeleteEvent(this, null);
	}
	
	#region kEYBORD
	/// <summary>
	/// Runs on every focus-in of the wired fields. The keyboard button is disabled first and
	/// re-enabled only when the sender's exact runtime type is Entry, TextView or FormatedEntryWT
	/// and it has focus; GetType() equality does not match subclasses.
	/// </summary>
	protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
	{
        this.keyboardButton.Sensitive = false;
		if (sender.GetType() == typeof(Entry))
		{
			if(((Entry)sender).IsFocus)
			{
				this.currentFocusedObject = sender as Entry;
				this.keyboardButton.Sensitive = true;
			}
		}
		if(sender.GetType() == typeof(TextView))
		{
			if(((TextView)sender).IsFocus)
			{
				this.currentFocusedObject = sender as TextView;
				this.keyboardButton.Sensitive = true;
			}
		}
		if(sender.GetType() == typeof(FormatedEntryWT))
		{
			if(((FormatedEntryWT)sender).IsFocus)
			{
				this.currentFocusedObject = sender as FormatedEntryWT;
				this.keyboardButton.Sensitive = true;
			}
		}
	}
	/// <summary>
	/// Entries named "XDctrNumbersEntry" get the numeric keyboard, and the result is written back
	/// as decimal text. Other entries get the text keyboard, which edits the entry passed by ref. A
	/// TextView also gets the text keyboard, made modal.
	/// </summary>
	protected void OpenKeyboard(XDctrButtonWT sender)
	{
		if(currentFocusedObject != null)
		{
			if (currentFocusedObject.GetType() == typeof(Entry))
			{
				Entry entry = currentFocusedObject as Entry;
				if(entry.Name.ToString().Equals("XDctrNumbersEntry"))
				{
					XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
					decimal value = (decimal)numericKeyboard.Run();
					entry.Text = value.ToString(); 
				}
				else
				{
				    Entry en = currentFocusedObject as Entry;
				    new KeyboardWT(this, ref en, false, true);
					this.ShowAll();
				}
			}else if(currentFocusedObject.GetType() == typeof(TextView))
			{
				TextView txtv = currentFocusedObject as TextView;
				
				var keyboard = new KeyboardWT(this, ref txtv, false, true);
			    keyboard.Modal = true;
			}
		}
	}
	#endregion	


	/// <summary>
	/// Opens the translations editor for the typed group Id, using the same parsing and positivity
	/// check as Save. A group that is not yet stored does nothing, so translations need a saved
	/// group.
	/// </summary>
	private void BtTranslations_Clicked(XDctrButtonWT button)
	{
		int groupId = 0;
		
		try
		{
			groupId = Convert.ToInt32(txtGroupId.Text);
		}
		catch (Exception)
		{
			groupId = 0;
		}
		
		if (groupId <= 0)
		{
			MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4144));
			return;
		}
		
		var itemGroup = _itemGroupProvider.Get(groupId);
		
		if(itemGroup != null)
		{
            var model = new ItemDescriptionViewModel();
            model.Load(itemGroup.Id.ToString(), ExtraDescriptionType.Family);
            model.Type = ExtraDescriptionType.Family;
			new ItemDescriptionUI(model);
		}
	}
	
	/// <summary>
	/// Moves the single style frame into whichever settings tab is shown, since a widget can have
	/// only one parent and must be removed before being packed elsewhere. On the complements page
	/// it stays where it was. ShowAll makes the moved frame visible.
	/// </summary>
	private void OnSwitchPage(object o, int page)
	{
		if(page == 0)
		{
			this._vboxItemSettings.Remove(this._frameStyle);
			this._vboxItemGroupSettings.PackStart(this._frameStyle, false, false, 0);
		}
		if(page == 1)
		{
			this._vboxItemGroupSettings.Remove(this._frameStyle);
			this._vboxItemSettings.PackStart(this._frameStyle, false, false, 0);
		}

		this.ShowAll ();
	}

	/// <summary>
	/// After a Yes confirmation, captures the current style into _itemGroupDisplaySettings and
	/// writes it to every group from GetAll, recursing into children.
	/// </summary>
	private void OnButtonCopyToAllClicked(XDctrButtonWT sender)
	{
		if(MessageDispatcher.Show(Language.Translate(46235), this.Title, MessageButton.YesNo) != MessageResult.Yes)
			return;

		this._itemGroupDisplaySettings = GetCurrentStyle();

		var items = _itemGroupProvider.GetAll();

		ReplicateStyle(items, this._itemGroupDisplaySettings, true);
	}

	/// <summary>
	/// Snapshots the current style into the clipboard field and enables Paste.
	/// </summary>
	private void OnButtonCopyClicked(XDctrButtonWT sender)
	{
		this._tempItemGroupDisplaySettings = GetCurrentStyle();

		this._btnStylePaste.Sensitive = true;
	}

	/// <summary>
	/// Pastes the clipboard style onto the current persisted group. The Yes/No prompt about also
	/// styling descendants only appears when the group has direct children in _currentList, because
	/// &amp;&amp; stops at the first false.
	/// </summary>
	private void OnButtonPasteClicked(XDctrButtonWT sender)
	{
		if(this._itemGroup.Id == 0)
			return;
		
		var configProvider = new ConfigProvider();

		var hasChildren = _currentList.Where(x => x.IdParent == this._itemGroup.Id).ToList().Any()
					      && MessageDispatcher.Show(Language.Translate(46236), this.Title, MessageButton.YesNo) == MessageResult.Yes;
		
		ReplicateStyle(this._itemGroup, this._tempItemGroupDisplaySettings, hasChildren);

		// ReplicateStyle has changed the clipboard object's ItemGroupId, Text and ImagePath to
		// those of the last group written, and the editors are refreshed with that state.
		this._itemgroupSettings.SetDisplaySettings(this._tempItemGroupDisplaySettings);
		this._itemSettings.SetDisplaySettings(this._tempItemGroupDisplaySettings.ItemDisplaySettings);
	}

	/// <summary>
	/// Copies font, font colour, font position, background image and image position from both
	/// editors. Text and ImagePath are left out, so each target keeps its own description text and
	/// image when ReplicateStyle writes it.
	/// </summary>
	private ItemGroupDisplaySettings GetCurrentStyle()
	{
        return new ItemGroupDisplaySettings()
        {
            Font = _itemgroupSettings.GetDisplaySetting().Font,
            FontColor = _itemgroupSettings.GetDisplaySetting().FontColor,
            FontPosition = _itemgroupSettings.GetDisplaySetting().FontPosition,
            BackgroudImagePath = _itemgroupSettings.GetDisplaySetting().BackgroudImagePath,
            ImagePosition = _itemgroupSettings.GetDisplaySetting().ImagePosition,
            ItemDisplaySettings = new DisplaySettings()
            {
                Font = _itemSettings.GetDisplaySetting().Font,
                FontColor = _itemSettings.GetDisplaySetting().FontColor,
                FontPosition = _itemSettings.GetDisplaySetting().FontPosition,
                BackgroudImagePath = _itemSettings.GetDisplaySetting().BackgroudImagePath,
                ImagePosition = _itemSettings.GetDisplaySetting().ImagePosition
            }
        };            
	}

	/// <summary>
	/// Writes one style object to each group in the list and, when applyToChilds is set, to its
	/// direct children in _currentList, recursively. The same style instance is changed for each
	/// group, so callers see the last group's values afterwards.
	/// </summary>
	private void ReplicateStyle(List<ItemGroupBE> items, ItemGroupDisplaySettings style, bool applyToChilds)
	{
		var configProvider = new ConfigProvider();

		foreach(var item in items)
		{
			if (item.Id == 0)
                continue;

			style.ItemGroupId = item.Id;
			style.Text = item.Description;

            // A clone with ImagePath cleared is looked up in storage. If a row exists, isNew is
            // false and the stored image path is kept (a group whose stored image is "a.png" stays
            // "a.png"); if not, the row is inserted with no image.
            var tempStyle = style.Clone();
            tempStyle.ImagePath = null;
			var isNew = !configProvider.Get(tempStyle);
			style.ImagePath = tempStyle.ImagePath;

			var success = configProvider.Save(style, isNew);

			// The cache receives a clone, since the style instance is changed again for the next
			// group.
			if (success)
			{
				if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(item.Id))
				{
					GlobalVars.GlobalItemGroupDisplaySettings[item.Id] = style.Clone();
				}
				else
				{
					GlobalVars.GlobalItemGroupDisplaySettings.Add(item.Id, style.Clone());
				}
			}

			var childs = this._currentList.Where(x => x.IdParent == item.Id).ToList();

			// The non-short-circuit & evaluates both sides; for these two bools the result is the
			// same as &&.
			if (childs.Any() & applyToChilds)
			{
				ReplicateStyle(childs, style, applyToChilds);
			}
		}
	}
	
	/// <summary>
	/// Single-group form of ReplicateStyle, used by Paste.
	/// </summary>
	private void ReplicateStyle(ItemGroupBE item, ItemGroupDisplaySettings style, bool applyToChilds)
	{
		this.ReplicateStyle(new List<ItemGroupBE>(){ item } , style, applyToChilds);
	}
}
}
