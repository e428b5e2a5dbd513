/*
 * Runs a modal editor for tax groups, where each group ties together a tax code, a tax type, a
 * region and a tax. The constructor clones the current database for five providers, loads the
 * lists, builds the grid and widgets, then fills the combos and clears the selection. Each combo's
 * Active index is used directly as an index into its matching list. Changing the code, type or
 * region combo rebuilds a filter and reloads the grid. Activating a row pushes its keys into the
 * combos, and Save reads the indices back into the entity. Closing reloads global tax data and
 * notifies terminals before the window is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gtk;
using Gdk;
using Cairo;

using Autofac;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using XRest;

namespace XRest {
	public class XConfigTaxGroupUI : Gtk.Window {
		
		// Current selected entry
		private object currentFocusedObject = null;
	
		// Parent window
		private	Gtk.Window _parentWindow = null;
		
		// Main Containers
		private	Gtk.Fixed fix;
		private	Gtk.VBox mainVBox;
		private Gtk.HBox mainHBox;
		
		private XDctrButtonWT buttonType;
		private Gtk.ComboBox comboTypes;

		private XDctrButtonWT buttonCode;
		private Gtk.ComboBox comboCodes;

		private XDctrButtonWT buttonRegion;
		private Gtk.ComboBox comboRegions;

		private XDctrButtonWT buttonTax;
		private Gtk.ComboBox comboTaxes;

		private	HBox hbox2;
		private XDctrButtonWT keyboardButton;
		private XDctrButtonWT buttonNew;
		private	Gtk.Fixed fixed4;
		private XDctrButtonWT buttonDelete;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT	buttonSave;

		private VSeparator vsep;

		/// <summary>
		/// Attributes
		/// </summary>
		private DataGridList<XConfigTaxGroupBE> gridList;

		//Lists
		private List<XConfigTaxTypeBE> _listTypes = null;
		/// <summary>
		/// Each list is kept in the same order as the rows of its combo, so LoadGrid,
		/// OnRowActivated and UpdateCurrentGroup use a combo's Active index directly on the list; a
		/// list and its combo must be reloaded together to keep that match.
		/// </summary>
		private List<XConfigTaxCodeBE> _listCodes = null;
		private List<XConfigRegionBE> _listRegions = null;
		private List<XConfigTaxesBE> _listTaxes = null;
		private List<XConfigTaxGroupBE> _listGroups = null;

		//Entitee
		private XConfigTaxGroupBE _currentGroup = null;

		//Provider
		readonly TaxGroupProvider _taxGroupProvider;
        /// <summary>
        /// All five providers are built on the same cloned database in the constructor.
        /// </summary>
        readonly TaxCodeProvider _taxCodeProvider;
        readonly TaxTypeProvider _taxTypeProvider;
        readonly TaxProvider _taxProvider;
        readonly TaxRegionProvider _taxRegionProvider;


		/// <summary>
		/// The order matters: the lists must load before the grid is built from the groups, and the
		/// grid must exist before MyBuild packs it and hooks its row event. The combos exist only
		/// after MyBuild, so LoadCombos and CleanUp come last.
		/// </summary>
		public XConfigTaxGroupUI (Gtk.Window parent) : base (Gtk.WindowType.Toplevel)
		{
			// Set the common database
			var db = Db.CurrentDatabase.Clone();

            //Instance each provider;
            _taxGroupProvider = new TaxGroupProvider(db);
            _taxCodeProvider = new TaxCodeProvider(db);
            _taxTypeProvider = new TaxTypeProvider(db);
            _taxProvider = new TaxProvider(db);
            _taxRegionProvider = new TaxRegionProvider(db);

			// Set the parent
			_parentWindow = parent;

			TransientFor = _parentWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			//Load lists;
			LoadLists();

			// Each title joins a translated header with the entity property to show and an
			// alignment; all but the last also give a width.
			string[] titles = { Language.Translate(14264) + ",TaxCodeDescriptionHolder,left,100", Language.Translate(322) + ",TaxTypeKeyId,left,50",
				Language.Translate(14265) + ",RegionDescriptionHolder,left,180", Language.Translate(14266) + ",TaxFullDescriptionHolder,left" };
			gridList = new DataGridList<XConfigTaxGroupBE>(_listGroups, titles);
			
			gridList.SetScrollBarPolicy (PolicyType.Automatic, PolicyType.Automatic);
			
			MyBuild ();

			//Load Combos and cleanup;
			LoadCombos();
			CleanUp();
		}
		
		/// <summary>
		/// Builds the widget tree: a left column of four label buttons, each paired with a combo;
		/// the grid on the right behind a separator; and a bottom row of action buttons.
		/// </summary>
		public void MyBuild ()
		{
			int defaultWidth 	= ViewUtils.scale(800);
			int defaultHeight 	= ViewUtils.scaleHeight(600);

			Name = "XRest.XConfigRegionUI";

			Title = string.Format(Language.Translate(14267));

			// MyBuild runs after the constructor, so this replaces the Dialog hint set there.
			TypeHint = Gdk.WindowTypeHint.Utility;
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			Modal = true;
			Decorated = false;
			BorderWidth = 3;
			Resizable = false;
			AllowGrow = false;
			
			TransientFor = _parentWindow;
			
			this.WidthRequest = defaultWidth;
			this.HeightRequest = defaultHeight;

			DeleteEvent += new Gtk.DeleteEventHandler (OnDeleteEvent);

			// Build the interface
			fix = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, defaultWidth, defaultHeight);
			this.Add(fix);
			
			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = (defaultHeight-5);
			mainVBox.WidthRequest = (defaultWidth-5);
			
			mainHBox = new HBox();
			mainHBox.Spacing = 6;
			
			VBox buttons = new VBox();
			buttons.Spacing = 6;
			
			var hboxCode = new HBox();

			buttonCode = new XDctrButtonWT( ButtonType.Special );
			buttonCode.Text = Language.Translate(14264);
			buttonCode.WidthRequest = ViewUtils.scale(100);
			buttonCode.HeightRequest = 40;
			buttonCode.WidthRequest = 170;
			hboxCode.PackStart( buttonCode, false, false, 0);

			// The combo starts with no rows; LoadComboCodes fills it later. Its Changed handler
			// refilters the grid, as do the handlers of the type and region combos.
			comboCodes = ComboBox.NewText();
			comboCodes.Sensitive = true;
			comboCodes.WidthRequest = 150;
			comboCodes.Active = 0;
			comboCodes.Changed += OnComboBoxChanged;
			hboxCode.PackStart(comboCodes, false, false, 6);

			buttons.PackStart( hboxCode, false, false, 6 );

			var hboxType = new HBox();

			buttonType = new XDctrButtonWT( ButtonType.Special );
			buttonType.Text = Language.Translate(322);
			buttonType.WidthRequest = ViewUtils.scale(100);
			buttonType.HeightRequest = 40;
			buttonType.WidthRequest = 170;
			hboxType.PackStart( buttonType, false, false, 0);

			comboTypes = ComboBox.NewText();
			comboTypes.Sensitive = true;
			comboTypes.WidthRequest = 150;
			comboTypes.Active = 0;
			comboTypes.Changed += OnComboTypesChanged;
			hboxType.PackStart(comboTypes, false, false, 6);

			buttons.PackStart( hboxType, false, false, 6 );

			var hboxRegions = new HBox();

			buttonRegion = new XDctrButtonWT( ButtonType.Special );
			buttonRegion.Text = Language.Translate(14265);
			buttonRegion.WidthRequest = ViewUtils.scale(100);
			buttonRegion.HeightRequest = 40;
			buttonRegion.WidthRequest = 170;
			hboxRegions.PackStart( buttonRegion, false, false, 0);

			comboRegions = ComboBox.NewText();
			comboRegions.Sensitive = true;
			comboRegions.WidthRequest = 150;
			comboRegions.Active = 0;
			comboRegions.Changed += OnComboRegionsChanged;
			hboxRegions.PackStart(comboRegions, false, false, 6);

			buttons.PackStart( hboxRegions, false, false, 6 );

			var hboxTax = new HBox();

			buttonTax = new XDctrButtonWT( ButtonType.Special );
			buttonTax.Text = Language.Translate(14266);
			buttonTax.WidthRequest = ViewUtils.scale(100);
			buttonTax.HeightRequest = 40;
			buttonTax.WidthRequest = 170;
			hboxTax.PackStart( buttonTax, false, false, 0);

			comboTaxes = ComboBox.NewText();
			comboTaxes.Sensitive = true;
			comboTaxes.WidthRequest = 150;
			comboTaxes.Active = 0;
			comboTaxes.Changed += OnComboTaxesChanged;
			hboxTax.PackStart(comboTaxes, false, false, 6);

			buttons.PackStart( hboxTax, false, false, 6 );

			var emptyHboxForFill = new HBox();

			// The expanding filler takes the spare height, which keeps the four selector rows
			// together at the top.
			Fixed emptyFixedForFill = new Fixed();
			emptyHboxForFill.PackStart(emptyFixedForFill,true,true, 0);

			//Add empty hbox to the button ( to fill ) this is for spacing issues
			buttons.PackStart( emptyHboxForFill, true, true, 6 );
			
			hbox2 = new Gtk.HBox ();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;
			hbox2.WidthRequest = ViewUtils.scale(defaultWidth - 20);

			this.keyboardButton = new XDctrButtonWT (ButtonType.Keyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.keyboardButton.Clicked += OpenKeyboard;
			hbox2.Add (this.keyboardButton);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hbox2[this.keyboardButton]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;

			this.buttonNew = new XDctrButtonWT (ButtonType.Create);
			this.buttonNew.HeightRequest = 40;
			this.buttonNew.CanFocus = true;
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Text = Language.Translate (32);
			this.buttonNew.Clicked += OnButtonNewClick;
			hbox2.Add (this.buttonNew);
			Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonNew]));
			w9.Position = 1;
			w9.Expand = false;
			w9.Fill = false;

			// Added without explicit packing values, this spacer keeps the Add defaults of expand
			// and fill. It takes the spare width and pushes Delete, Close and Save to the right,
			// away from the keyboard and New buttons.
			this.fixed4 = new Gtk.Fixed ();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			hbox2.Add (this.fixed4);
			Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.hbox2[this.fixed4]));
			w10.Position = 2;

			this.buttonDelete = new XDctrButtonWT (ButtonType.Delete);
			this.buttonDelete.HeightRequest = 40;
			// Delete stays disabled until a grid row is activated, because it acts on
			// _currentGroup.
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.CanFocus = true;
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Clicked += OnButtonDeleteClicked;
			hbox2.Add (this.buttonDelete);
			Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonDelete]));
			w11.Position = 3;
			w11.Expand = false;
			w11.Fill = false;

			this.buttonClose = new XDctrButtonWT (ButtonType.Exit);
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Clicked += OnButtonCloseClicked;
			hbox2.Add (this.buttonClose);
			Gtk.Box.BoxChild w12 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonClose]));
			w12.Position = 4;
			w12.Expand = false;
			w12.Fill = false;

			this.buttonSave = new XDctrButtonWT (ButtonType.Save);
			this.buttonSave.HeightRequest = 40;
			this.buttonSave.CanFocus = true;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Clicked += OnButtonSaveClicked;
			hbox2.Add (this.buttonSave);
			Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.hbox2[this.buttonSave]));
			w13.Position = 5;
			w13.Expand = false;
			w13.Fill = false;
			
			vsep = new VSeparator();
			
			gridList.RowActivated += OnRowActivated;
			gridList.SetDataGridLines(TreeViewGridLines.Both);
			
			mainHBox.PackStart(buttons, false, false, 0);
			mainHBox.PackStart(vsep, false, false, 0);
			mainHBox.PackStart(gridList, true, true, 0);

			mainVBox.PackStart(mainHBox, true, true, 0);
			mainVBox.PackStart(hbox2, false, true, 0);

			fix.Put (mainVBox, 0, 0);

			// Each label button opens the editor for its own list; see the handlers below.
			buttonType.Clicked +=OnButtonTypeClicked;
			buttonCode.Clicked +=OnButtonCodeClicked;
			buttonRegion.Clicked +=OnButtonRegionClicked;
			buttonTax.Clicked +=OnButtonTaxClicked;

			// Show all the widgets into the container
			this.ShowAll ();

		}
		
		/// <summary>
		/// Copies the activated group's keys into the selector combos. SingleOrDefault throws if
		/// two list entries share the key. Setting Active to a different index emits Changed, so
		/// each of these assignments reloads the grid with the new filter. LoadComboTaxes then
		/// rebuilds the tax list and combo from the available taxes.
		/// </summary>
		private void OnRowActivated (object o, Gtk.RowActivatedArgs args)
		{
			if (gridList.SelectedRow < 0)
			{
				return;
			}
			
			var taxGroup = gridList.GetSelectedDocument();
			if (taxGroup == null)
			{
				return;
			}

			_currentGroup = taxGroup;

			buttonDelete.Sensitive = true;

			var type = _listTypes.SingleOrDefault(a => a.KeyId == taxGroup.TaxTypeKeyId);
			if (type != null)
            {
				comboTypes.Active = _listTypes.IndexOf(type);
            }

			var code = _listCodes.SingleOrDefault(a => a.Id == taxGroup.TaxCodeId);
			if (code != null)
			{
				comboCodes.Active = _listCodes.IndexOf(code);
			}

			var region = _listRegions.SingleOrDefault(a => a.Id == taxGroup.RegionId);
			if (region != null)
			{
				comboRegions.Active = _listRegions.IndexOf(region);
			}

			LoadComboTaxes();

		}

		private void OnComboTaxesChanged (object sender, EventArgs e)
        {
		}
		/// <summary>
		/// The region, code and type handlers all rebuild the grid from the current selections, so
		/// any change reloads the grid, including CleanUp's reset to -1.
		/// </summary>
		private void OnComboRegionsChanged(object sender, EventArgs e)
		{
            LoadGrid();
        }

        private void OnComboBoxChanged(object sender, EventArgs e)
        {
            LoadGrid();
        }
        private void OnComboTypesChanged(object sender, EventArgs e)
		{
			LoadGrid();
		}

		/// <summary>
		/// Runs the type editor modally. It then reloads the type list and combo, since the editor
		/// may have added, changed or removed types, and refreshes the grid.
		/// </summary>
		protected void OnButtonTypeClicked(XDctrButtonWT button)
        {
			var ui = new XConfigTaxTypeUI(this);
			ui.Modal = true;
			ui.Run();
			LoadComboTypes();
			LoadGrid();
		}
		protected void OnButtonTaxClicked(XDctrButtonWT button)
        {
			// The tax editor can change taxes, so the global tax data is reloaded as well as this
			// window's tax combo.
			var ui = new XConfigTaxesUI(this);
			ui.Modal = true;
			ui.Run();
			RalnoRa.Utils.GlobalVars.LoadTaxes();
			LoadComboTaxes();
			LoadGrid();
		}
		protected void OnButtonRegionClicked(XDctrButtonWT button)
        {
			var ui = new XConfigRegionUI(this);
			ui.Modal = true;
			ui.Run();
			LoadComboRegions();
			LoadGrid();
		}
		protected void OnButtonCodeClicked(XDctrButtonWT button)
        {
			var ui = new XConfigTaxCodeUI(this);
			ui.Modal = true;
			ui.Run();
			LoadComboCodes();
			LoadGrid();
		}

        /// <summary>
        /// Only the selection is cleared. With _currentGroup null and every combo at -1, the next
        /// Save starts from a fresh entity.
        /// </summary>
        protected void OnButtonNewClick (XDctrButtonWT button)
		{
			CleanUp();
			LoadGrid();
		}

		protected void OnButtonSaveClicked (XDctrButtonWT button)
		{
			// All four combos must have a selection, because UpdateCurrentGroup indexes the lists
			// with their Active values.
			if (!ValidateComboSelection(comboTypes, 14259)) return;
			if (!ValidateComboSelection(comboCodes, 14260)) return;
			if (!ValidateComboSelection(comboRegions, 14261)) return;
			if (!ValidateComboSelection(comboTaxes, 14262)) return;

			// Check if the region exists
			var id = _currentGroup != null ? _currentGroup.Id : 0;
			// The Id is 0 when no row was activated. The stored group is read again so its other
			// fields come from the provider; if nothing comes back, a new entity is used. The
			// isNew test below is decided by the Id of whichever entity results here.
			_currentGroup = _taxGroupProvider.Get(id) ?? new XConfigTaxGroupBE();


			// Overwrites the four keys from the combos, whether the entity was loaded or newly
			// created.
			UpdateCurrentGroup();

			try
			{
				var isNew = (_currentGroup.Id == 0);
				_taxGroupProvider.Save(_currentGroup, isNew);
			}
			catch (Exception ex)
			{
				// On failure the provider's message is shown and the selections stay as they were,
				// so the user can adjust them and save again.
				MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
				return;
			}

			// Each combo reset in CleanUp fires its Changed handler, which reloads the grid.
			CleanUp();
		}

		/// <summary>
		/// Returns false and shows the translated message when the combo has no selection, that is,
		/// when Active is -1.
		/// </summary>
		private bool ValidateComboSelection(ComboBox comboBox, int messageId)
		{
			if (comboBox.Active < 0)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(messageId));
				return false;
			}
			return true;
		}

        /// <summary>
        /// Precondition: all four combos have a selection and each list matches its combo row for
        /// row; otherwise the indexing throws. For example, if comboRegions.Active is 2, RegionId
        /// is taken from the third region in _listRegions.
        /// </summary>
        private void UpdateCurrentGroup()
        {
			_currentGroup.TaxCodeId = _listCodes[comboCodes.Active].Id;
			_currentGroup.TaxTypeKeyId = _listTypes[comboTypes.Active].KeyId;
			_currentGroup.RegionId = _listRegions[comboRegions.Active].Id;
			_currentGroup.TaxId = _listTaxes[comboTaxes.Active].Id;
		}

        /// <summary>
        /// With no activated group, the button is disabled and nothing is deleted. Otherwise the
        /// user must confirm first.
        /// </summary>
        protected void OnButtonDeleteClicked (XDctrButtonWT button)
		{
			if (_currentGroup == null)
			{
				buttonDelete.Sensitive = false;
				return;
			}
			
			if (MessageDG.ShowQuestionYesNo (this, Constant.ApplicationName, Language.Translate(14258)) == MessageDG.MessageResponse.No)
			{
				return;
			}
			try
			{
				_taxGroupProvider.Delete(_currentGroup);
			}
			catch
			{
				// A failed delete only shows a message. The cleanup and reloads below still run,
				// so the view reflects whatever the provider now holds.
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14257));
			}
			CleanUp();
			LoadGrid();
			// The combos are reloaded too, since their lists come from the same providers.
			LoadCombos();
		}
		
		protected void OnButtonCloseClicked (XDctrButtonWT button)
		{
			// Reuses the delete-event path with null arguments, which OnDeleteEvent never reads.
			OnDeleteEvent(this, null);
		}

		protected void OnDeleteEvent (object o, Gtk.DeleteEventArgs args)
		{
			// Reloading global tax data and notifying terminals here means the changes are passed
			// on whether the window closes through this button or through the window manager.
			RalnoRa.Utils.GlobalVars.LoadTaxes();
            TerminalProvider provider = new TerminalProvider();
            provider.NotifyTerminals_Configuration();
			Destroy();
		}

		// Clean all fields
		public void CleanUp()
		{
			// The tax combo is reset first, and its handler does nothing. Each of the other three
			// resets fires LoadGrid with the selections that remain at that moment.
			comboTaxes.Active = -1;
			comboCodes.Active = -1;
			comboRegions.Active = -1;
			comboTypes.Active = -1;
			_currentGroup = null;
			buttonDelete.Sensitive = false;
			LoadComboTaxes();
		}

		/// <summary>
		/// Before the combos exist, only _listGroups is used, to build the grid. The other lists
		/// are fetched again by LoadCombos, and LoadComboTaxes replaces the full tax list with the
		/// available taxes.
		/// </summary>
		public void LoadLists()
        {
			_listTypes = _taxTypeProvider.GetAll();
			_listCodes = _taxCodeProvider.GetAll();
			_listRegions = _taxRegionProvider.GetAll();
			_listTaxes = _taxProvider.GetAll();
			_listGroups = _taxGroupProvider.GetAll();
		}
		public void LoadCombos()
		{
			LoadComboTypes();
			LoadComboCodes();
			LoadComboRegions();
			LoadComboTaxes();
		}
		/// <summary>
		/// Every combo loader follows the same steps. Clear removes the old cell renderers, a new
		/// text renderer is bound to column 0, and a fresh single-string ListStore is created. Row
		/// i is then labelled from list entry i; for example, KeyId "VAT" with Description
		/// "Standard" shows as "VAT-Standard".
		/// </summary>
		public void LoadComboTypes()
        {
			_listTypes = _taxTypeProvider.GetAll();

			comboTypes.Clear();
			CellRendererText cell = new CellRendererText();
			comboTypes.PackStart(cell, false);
			comboTypes.AddAttribute(cell, "text", 0);
			ListStore cellList = new ListStore(typeof(string));
			comboTypes.Model = cellList;
			for (int i = 0; i < _listTypes.Count; i++)
			{
				cellList.AppendValues(_listTypes[i].KeyId + "-" + _listTypes[i].Description);
			}
		}
		public void LoadComboCodes()
        {
			_listCodes = _taxCodeProvider.GetAll();

			comboCodes.Clear();
			CellRendererText cell = new CellRendererText();
			comboCodes.PackStart(cell, false);
			comboCodes.AddAttribute(cell, "text", 0);
			ListStore cellList = new ListStore(typeof(string));
			comboCodes.Model = cellList;
			for (int i = 0; i < _listCodes.Count; i++)
			{
				// Codes are labelled by their numeric Id, while types and regions use KeyId.
				cellList.AppendValues(_listCodes[i].Id.ToString() + "-" + _listCodes[i].Description);
			}
		}
		public void LoadComboRegions()
        {
			_listRegions = _taxRegionProvider.GetAll();

			comboRegions.Clear();
			CellRendererText cell = new CellRendererText();
			comboRegions.PackStart(cell, false);
			comboRegions.AddAttribute(cell, "text", 0);
			ListStore cellList = new ListStore(typeof(string));
			comboRegions.Model = cellList;
			for (int i = 0; i < _listRegions.Count; i++)
			{
				cellList.AppendValues(_listRegions[i].KeyId + "-" + _listRegions[i].Description);
			}
		}
		public void LoadComboTaxes()
		{
            // This takes the available taxes rather than all taxes, so the combo offers that
            // subset, and comboTaxes indices refer to this list.
            _listTaxes = _taxProvider.GetAvailableTaxes();

            comboTaxes.Clear();
			CellRendererText cell = new CellRendererText();
			comboTaxes.PackStart(cell, false);
			comboTaxes.AddAttribute(cell, "text", 0);
			ListStore cellList = new ListStore(typeof(string));
			comboTaxes.Model = cellList;
			for (int i = 0; i < _listTaxes.Count; i++)
			{
				cellList.AppendValues(_listTaxes[i].Id.ToString() + "-" + _listTaxes[i].Description);
			}
		}

		/// <summary>
		/// Builds the filter text from the combos that have a selection, joining the conditions
		/// with "and". For example, code Id 3 and type "VAT" with no region give " TaxCodeId = 3
		/// and  TaxTypeKeyId = 'VAT' ".
		/// </summary>
		public void LoadGrid()
		{
			var param = "";

			if (comboCodes.Active >= 0 )
            {
				param += " TaxCodeId = " + _listCodes[comboCodes.Active].Id.ToString() + " ";
            }
			if (comboTypes.Active >= 0 && _listTypes != null && _listTypes.Count > 0)
			{
				if (param != "")
				{
					param = param + " and ";
				}
				var keyId = _listTypes[comboTypes.Active].KeyId;
				// The type key is text, so it is quoted and any single quote inside it is doubled:
				// A'B becomes 'A''B'. Code and region Ids are numbers and go in unquoted.
				param += " TaxTypeKeyId = '" + (keyId == null ? null : keyId.Replace("'", "''")) + "' ";
			}
			if (comboRegions.Active >= 0 )
			{
				if (param != "")
				{
					param = param + " and ";
				}
				param += " RegionId = " + _listRegions[comboRegions.Active].Id.ToString() + " ";
			}

			_listGroups = new List<XConfigTaxGroupBE>();
			
			_listGroups = _taxGroupProvider.GetAll(param);
			// The grid shows the newly fetched list in place of the old one.
			gridList.ModifyList(_listGroups);
			
		}
		
		/// <summary>
		/// The keyboard button is disabled first and re-enabled only when the sender is a focused
		/// EntryXD, TextView or FormatedEntryWT. That sender is then remembered for OpenKeyboard.
		/// The exact-type comparison means subclasses of these widgets are not matched.
		/// </summary>
		protected void ActivateKeyboard (object sender, Gtk.FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			// validating if the current focused object is EntryXD or TextView
			if (sender.GetType() == typeof(EntryXD) && ((EntryXD)sender).IsFocus)
			{
				this.currentFocusedObject = sender;

				// if was selected, then it should activate the keyboard button
				keyboardButton.Sensitive = true;
			}

			if (sender.GetType() == typeof(Gtk.TextView) && ((Gtk.TextView)sender).IsFocus)
			{
				this.currentFocusedObject = sender;

				keyboardButton.Sensitive = true;
			}
			
			if (sender.GetType() == typeof(FormatedEntryWT) && ((FormatedEntryWT)sender).IsFocus)
			{
				this.currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Does nothing until a focused widget has been remembered. A text-format EntryXD gets the
		/// on-screen keyboard, which is passed the entry by reference; any other EntryXD format
		/// gets the numeric keyboard.
		/// </summary>
		protected void OpenKeyboard (XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD object_ = ((EntryXD)currentFocusedObject);
					if (object_.Format == EntryXD.FormatType.Text)
					{
						EntryXD entryFocus = currentFocusedObject as EntryXD;
						new KeyboardWT(this, ref entryFocus, false);
						this.ShowAll();
					}
					else
					{
						XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "");
						// The numeric keyboard's Run result is cast to decimal, and its string
						// form replaces the entry's text.
						decimal amount = (decimal)numericKeyboard.Run();
						object_.Text = amount.ToString();
					}
				}
				
				else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
				{
					Gtk.TextView entryFocus = ((Gtk.TextView)currentFocusedObject);
					// A remembered TextView gets the on-screen keyboard in its modal form.
					new KeyboardWT(this, ref entryFocus, false, true).Modal = true;
				}
			}
		}

	}
}
