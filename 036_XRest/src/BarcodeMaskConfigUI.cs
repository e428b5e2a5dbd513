/*
 * Lists the stored barcode masks in a grid, loads the chosen one into the side panel, and saves or
 * deletes it through ConfigProvider. Mask type index 7, added to the combo only when the
 * GenericsCode module is licensed, shows extra controls for a prefix, an item key length, a check
 * digit and a table of item attributes. For that type a second record, an ItemAttributeBarcodeMask
 * with the same Id, is kept in the shared ItemAttributeBarcodeMasks object and saved before the
 * mask itself. The handlers share currentMask, _currentGCMask and selectedAttributes.
 * LoadCurrentMaskToUI fills the controls, RefresMaskCode rebuilds the mask text for type 7, and
 * ClearUI resets the panel.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using Gtk;
	using UI = Gtk.Builder.ObjectAttribute;
	using RalnoRa.Entities;
	using RalnoRa.Data;
	using static RalnoRa.Utils.Localization;
	using RalnoRa.Utils;
	using RalnoRa.License;

	public class BarcodeMaskConfigUI : CommonFormUI
	{
		#region Vars
		private VBox mainVBox;
		private HBox controlHBox;
		private VBox controlVBox;
		private DataGridList<BarcodeMaskBE> maskDataGridList;
		private EntryXD entryMaskId;
		private EntryXD entryMaskName;
		private EntryXD entryOrderMask;
		private EntryXD entryMask;
		private ComboBoxXD comboMaksTypes;
		private ComboBoxXD comboAttributes;
		private EntryXD entryMaskCodePrefix;
		private CheckButton cbUseCheckDigit;
		private EntryXD entryMaskItemCodeLength;
		private XDctrListView attributesList;
		private CheckButton cbActiveMask;
		private CheckButton cbExplicitValue;
		private HBox itemAttributeBox;
		private HBox maskCodePrefixBox;
		private HBox maskItemCodeLengthBox;

		/// <summary>
		/// Mask being edited. ClearUI sets it to null; a grid selection or a matching id typed into
		/// entryMaskId sets it.
		/// </summary>
		private BarcodeMaskBE currentMask;
		List<BarcodeMaskBE> barcodeMaskList;
		private List<ItemAttribute> _itemAttributes;
		/// <summary>
		/// Attribute rows picked for a type 7 mask, keyed on Id. Row order decides which letter
		/// each attribute gets in RefresMaskCode.
		/// </summary>
		private DataTable selectedAttributes;
		/// <summary>
		/// When GlobalVars.ItemAttributeMaskManager exists, this is that same object, so edits to
		/// its list are visible through the global before they are saved.
		/// </summary>
		private ItemAttributeBarcodeMasks _barcodeMasksConfig;
		/// <summary>
		/// Attribute record paired with currentMask by Id. The id entry's Changed handler resets it
		/// to null.
		/// </summary>
		private ItemAttributeBarcodeMask _currentGCMask;
		private ConfigProvider _configProvider = new ConfigProvider();
		/// <summary>
		/// Static so the constructor can pass the size to the base constructor.
		/// </summary>
		private static int windowHeight = 700;
		private static int windowWidth = 690;
		#endregion Vars

		public BarcodeMaskConfigUI(Window parentWindow): base(parentWindow, windowWidth, windowHeight, Language.Translate(309), Language.Translate(309))
		{
			currentMask = null;
			barcodeMaskList = new List<BarcodeMaskBE>();
			// Snapshot of the global attributes. Both the attribute combo and the Id lookups in
			// LoadCurrentMaskToUI use it, and an empty list blocks type 7 in
			// RefreshAttributesUIObjects.
			_itemAttributes = GlobalVars.GlobalDicItemAttribute.Values.ToList();

			if (GlobalVars.ItemAttributeMaskManager != null)
			{
				if (GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks != null)
				{
					foreach (var barcodeMask in GlobalVars.ItemAttributeMaskManager.ListBarcodeMasks)
						barcodeMask.FillListAttributes();
				}
				_barcodeMasksConfig = GlobalVars.ItemAttributeMaskManager;
			}
			else
				_barcodeMasksConfig = new ItemAttributeBarcodeMasks();
			
			Initialize(CommonFormUI.FormType.DbObjectForm, true);

			// == UI ==
			MyBuild();

			// Must run before ClearUI, because ClearUI asks GetLastId for the next id from
			// barcodeMaskList.
			LoadMasks();

			ClearUI();
			// ShowAll makes every widget visible, including the ones ClearUI hid.
			ShowAll();
			// With the type combo at -1 after ClearUI, this hides the type 7 widgets again,
			// including the attribute box and list that ClearUI leaves alone.
			RefreshAttributesUIObjects();
		}
		
		private void MyBuild()
		{
			// Master VBox
			mainVBox = new VBox(false, 6);
			mainVBox.BorderWidth = 0;
			Content.PackStart(mainVBox, true, true, 0);

			controlHBox = new HBox(false, 6);
			mainVBox.PackStart(controlHBox, true, true, 0);

			// Each entry joins a column caption, a BarcodeMaskBE field name and an alignment with
			// commas.
			string[] masksColumns = new string[] {Language.Translate(4251) + ",MaskId,left",
				Language.Translate(310) +",MaskOrder,right" ,
				Language.Translate(311) +",Mask,left" ,
 				Language.Translate(117) +",MaskTypeCaption,left" ,
 				Language.Translate(312)+",ActiveString,left"};
			// Starts empty; LoadMasks fills it.
			maskDataGridList = new DataGridList<BarcodeMaskBE>(new List<BarcodeMaskBE>(), masksColumns);
 			maskDataGridList.TreeView.CursorChanged += OnMaskDataGridListCursorChange;
			maskDataGridList.Sw.HscrollbarPolicy = PolicyType.Automatic;
			controlHBox.PackStart(maskDataGridList, true, true, 0);

			controlVBox=new VBox(false, 6);
			controlHBox.PackEnd(controlVBox, true, true, 0);

			//checkboxes
			cbActiveMask = GetNewCheckBox(Language.Translate(312), -1, true);
			controlVBox.PackStart(cbActiveMask, false, false, 0);

			cbExplicitValue = GetNewCheckBox(Language.Translate(43411), -1, true);
			controlVBox.PackStart(cbExplicitValue, false, false, 0);

			HBox controlHBox1 = new HBox(false, 6);
			controlVBox.PackStart(controlHBox1, false, false, 0);
			controlHBox1.PackStart(GetNewLabel(Language.Translate(4251), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryMaskId = GetNewEntryInt(0);
			// Runs on every change to the id text, including the ones made in code by ClearUI and
			// LoadCurrentMaskToUI. It drops the attribute record and blanks every other field
			// while keeping the id.
			entryMaskId.Changed += (sender, e) => { _currentGCMask = null; ClearUI(true); };
			entryMaskId.KeyPressEvent += OnEntryMaskIdKeyPress;
			controlHBox1.PackStart(entryMaskId, true, true, 0);

			HBox controlHBox2 = new HBox(false, 6);
			controlVBox.PackStart(controlHBox2, false, false, 0);
			controlHBox2.PackStart(GetNewLabel(Language.Translate(103), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryMaskName = GetNewEntryText("", -1,255, true);
			controlHBox2.PackStart(entryMaskName, true, true, 0);

			HBox controlHBox3 = new HBox(false, 6);
			controlVBox.PackStart(controlHBox3, false, false, 0);
			controlHBox3.PackStart(GetNewLabel(Language.Translate(310), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryOrderMask = GetNewEntryInt(0);
			controlHBox3.PackStart(entryOrderMask, true, true, 0);

			HBox controlHBox4 = new HBox(false, 6);
			controlVBox.PackStart(controlHBox4, false, false, 0);
			controlHBox4.PackStart(GetNewLabel(Language.Translate(311), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryMask = new EntryXD();
			controlHBox4.PackStart(entryMask, true, true, 0);

			HBox controlHBox5 = new HBox(false, 6);
			controlVBox.PackStart(controlHBox5, false, false, 0);
			controlHBox5.PackStart(GetNewLabel(Language.Translate(117), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			// Caption order must match the MaskTypes values, because save casts the combo index to
			// MaskTypes and load converts it back. Index 7 exists only with the licensed module.
			List<string> masksTypes = new List<string>() { Language.Translate(118) , Language.Translate(1054), Language.Translate(20039), Language.Translate(1008), Language.Translate(100), Language.Translate(1058), Language.Translate(2109)};
			if (SolroMex.IsModuleActive(LicenseModules.GenericsCode))
				masksTypes.Add(Language.Translate(39473));
			comboMaksTypes = new ComboBoxXD(masksTypes.ToArray());
			comboMaksTypes.HasEntry = false;
			comboMaksTypes.Changed += ComboMaksTypesChanged;
			controlHBox5.PackStart(comboMaksTypes, true, true, 0);

			maskCodePrefixBox = new HBox(false, 6);
			controlVBox.PackStart(maskCodePrefixBox, false, false, 0);
			maskCodePrefixBox.PackStart(GetNewLabel(Language.Translate(32157), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryMaskCodePrefix = GetNewEntryText("", -1, 255, true);
			// Prefix, key length and check digit all rebuild the preview through RefresMaskCode.
			entryMaskCodePrefix.Changed += (o, e) => RefresMaskCode();
			maskCodePrefixBox.PackStart(entryMaskCodePrefix, true, true, 0);

			maskItemCodeLengthBox = new HBox(false, 6);
			controlVBox.PackStart(maskItemCodeLengthBox, false, false, 0);
			maskItemCodeLengthBox.PackStart(GetNewLabel(Language.Translate(41359), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			entryMaskItemCodeLength = GetNewEntryInt(0);
			entryMaskItemCodeLength.Changed += (object o, EventArgs e) => RefresMaskCode();
			maskItemCodeLengthBox.PackStart(entryMaskItemCodeLength, true, true, 0);

			cbUseCheckDigit = GetNewCheckBox(Language.Translate(41360), -1, true);
			cbUseCheckDigit.Toggled += (object o, EventArgs e) => RefresMaskCode();
			controlVBox.PackStart(cbUseCheckDigit, false, false, 0);

			itemAttributeBox = new HBox(false, 6);
			controlVBox.PackStart(itemAttributeBox, false, false, 0);
			itemAttributeBox.PackStart(GetNewLabel(Language.Translate(39473), 110, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
			// Each node carries the ItemAttribute itself in Content[1], which
			// AddAttributeButton_Clicked reads back.
			comboAttributes = GetNewComboXD(-1, _itemAttributes.Select(x => new Node(x.Id, 0, new object[] { x.Name, x })).ToList());
             comboAttributes.HasEntry = false;
			itemAttributeBox.PackStart(comboAttributes, true, true, 0);
			var addAttributeButton = GetNewButton("", 28, 28, ButtonType.Add);
			addAttributeButton.Clicked += AddAttributeButton_Clicked;
			itemAttributeBox.PackStart(addAttributeButton, false, false, 0);

			selectedAttributes = new DataTable();
			selectedAttributes.Columns.Add("Id", typeof(int));
			selectedAttributes.Columns.Add(Language.Translate(103), typeof(string));
			// Third column holds the digit count that RefresMaskCode uses as the repeat count for
			// that attribute's letter.
			selectedAttributes.Columns.Add(Language.Translate(41372) + " " + Language.Translate(41373), typeof(int));
			// The Id primary key lets LoadDataRow update a row that already exists instead of
			// adding a second one.
			selectedAttributes.PrimaryKey = new DataColumn[] { selectedAttributes.Columns[0] };
			attributesList = new XDctrListView(selectedAttributes);
			controlVBox.PackStart(attributesList, true, true, 0);
		}
        
		#region Utils 

		/// <summary>
		/// Row i of selectedAttributes is drawn with _listChar[i], so the first attribute gets 'B',
		/// the second 'C', and so on. 'A' is used for the item key.
		/// </summary>
		private List<char> _listChar = new List<char> {'B','C','D', 'E', 'F', 'G', 'H','I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q','R', 'S', 'T', 'U', 'V', 'W', 'X','Y', 'Z' };

		/// <summary>
		/// Only acts for type 7: it builds the mask from the prefix, 'A' once per item-key digit,
		/// each attribute's letter repeated by its digit count, and a trailing 'X' for the check
		/// digit. Example: prefix "20", length 5, one attribute with 2 digits and the check digit
		/// on gives "20AAAAABBX".
		/// </summary>
		private void RefresMaskCode()
		{
			if (comboMaksTypes.Active == 7)
			{
				entryMask.Text = entryMaskCodePrefix.Text;
				if (!string.IsNullOrEmpty(entryMaskItemCodeLength.Text))
				{
					// Skipped when the length text is empty; ClearUI sets it to "0", which adds
					// nothing.
					entryMask.Text += new string('A', Convert.ToInt32(entryMaskItemCodeLength.GetInteger()));
				}
				for (var i = 0; i < selectedAttributes.Rows.Count; i++)
				{
					var row = selectedAttributes.Rows[i];
					if (row != null)
						entryMask.Text += new string(_listChar[i], row.Field<int>(2)); ;
				}

				if (cbUseCheckDigit.Active)
				{
					entryMask.Text += "X";
				}
			}
		}
		#endregion Utils

		#region Events 

		private void ComboMaksTypesChanged(object sender, EventArgs e)
		{
			// A reset to -1, or choosing index 0, leaves visibility as it was.
			if (comboMaksTypes.Active > 0)
			{
				RefreshAttributesUIObjects();
			}
		}

		protected void OnEntryMaskIdKeyPress(object o, KeyPressEventArgs args)
		{
			try
			{
				// SingleOrDefault throws if two masks share an id; the catch logs that case. No
				// match leaves the panel untouched.
				var mascara = barcodeMaskList.SingleOrDefault(x => x.MaskId == entryMaskId.GetInteger());
				if (mascara != null)
				{
					currentMask = mascara;
					LoadCurrentMaskToUI();
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		/// <summary>
		/// Reloads the global mask list so the main window picks up saved or deleted masks before
		/// this form is destroyed.
		/// </summary>
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			//refreshing the list of masks on screen
			MainWindow.LoadGlobalBarcodeMasksList();

			Destroy();
			Dispose();

		}

		public override void FormButtonDelete_Clicked(XDctrButtonWT button)
		{
			try
			{
				// DeleteMasks removes the record from the provider and from the attribute config.
				// The next lines then drop it from the local list by id and refresh the grid.
				DeleteMasks();
				barcodeMaskList.RemoveAll(x => x.MaskId == currentMask.MaskId);
				maskDataGridList.ModifyList(barcodeMaskList);
				ClearUI();
				RefreshAttributesUIObjects();
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		public override void FormButtonSave_Clicked(XDctrButtonWT button)
		{
			try
			{
				// Saving is refused when name, mask, prefix and type are all empty together, or when no type is chosen.
				// A mask with any one of them filled and a type chosen gets through.
				if (MaskAppearsEmpty() || comboMaksTypes.Active < 0)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(46062));
					return;
				}

                // For type 7 with the check digit on, a non-empty prefix must give a GetInteger
                // value of zero or more. Otherwise the save stops with a message.
                if (comboMaksTypes.Active == 7 && cbUseCheckDigit.Active && !string.IsNullOrWhiteSpace(entryMaskCodePrefix.Text) && entryMaskCodePrefix.GetInteger() < 0)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(309), Language.Translate(43413));
                    return;
                }

				// Read once, because it keys both the attribute record and the BarcodeMaskBE
				// written below.
				var currentMaskId = entryMaskId.GetInteger();

				// If is a generic code
				if (comboMaksTypes.Active == 7)
				{
					// If has the instance
					if (_currentGCMask != null)
					{
						_currentGCMask.Description = entryMaskName.Text;
						_currentGCMask.Prefix = entryMaskCodePrefix.Text;
						_currentGCMask.ItemKeyLength = entryMaskItemCodeLength.GetInteger();
						_currentGCMask.UseCheckDigit = cbUseCheckDigit.Active;
						_currentGCMask.IdAttributes = selectedAttributes.AsEnumerable().Select(x => Convert.ToInt32(x["Id"])).ToList();
					}
					else
					{
						//	Create instance and add to list
						_currentGCMask = new ItemAttributeBarcodeMask();
						_currentGCMask.Id = currentMaskId;
						_currentGCMask.Description = entryMaskName.Text;
						_currentGCMask.Prefix = entryMaskCodePrefix.Text;
						_currentGCMask.ItemKeyLength = entryMaskItemCodeLength.GetInteger();
						_currentGCMask.UseCheckDigit = cbUseCheckDigit.Active;
						_currentGCMask.IdAttributes = selectedAttributes.AsEnumerable().Select(x => Convert.ToInt32(x["Id"])).ToList();

						_barcodeMasksConfig.ListBarcodeMasks.Add(_currentGCMask);
					}
				}
				// if previusly exists must be removed
				else if (_currentGCMask != null)
				{
					_barcodeMasksConfig.ListBarcodeMasks.Remove(_currentGCMask);
				}

				// Save File ItemAttributeBarcodeMasks
				if (!_configProvider.Save(_barcodeMasksConfig))
				{
					MessageDG.ShowError(title: Language.Translate(32275), message: Language.Translate(42137));
					return;
				}


				//Set The values

				currentMask = new BarcodeMaskBE();
				currentMask.MaskId = currentMaskId;
				_configProvider.Get(currentMask);

			
				currentMask.MaskName = entryMaskName.Text;
				currentMask.MaskOrder = entryOrderMask.GetInteger();
				currentMask.Mask = entryMask.Text;

				currentMask.Active = cbActiveMask.Active;
				currentMask.ExplicitValue = cbExplicitValue.Active;

				// Works because the combo captions follow the MaskTypes order.
				currentMask.MaskType = (MaskTypes)comboMaksTypes.Active;

				currentMask.Prefix = entryMaskCodePrefix.Text;
				currentMask.VariableLength = entryMaskItemCodeLength.GetInteger();
				currentMask.UseCheckDigit = cbUseCheckDigit.Active;

				// After saving, the grid reloads and ClearUI moves the id to the next free number.
				SaveMasks();
				LoadMasks();
				ClearUI();
				RefreshAttributesUIObjects();
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		/// <summary>
		/// True only when all four are empty together; a name alone is enough to make it false.
		/// </summary>
		private bool MaskAppearsEmpty()
		{
			return String.IsNullOrEmpty(entryMaskName.Text) &&
				   String.IsNullOrEmpty(entryMask.Text) &&
				   String.IsNullOrEmpty(entryMaskCodePrefix.Text) &&
				   comboMaksTypes.Active == -1;
		}

		public override void FormButtonNew_Clicked(XDctrButtonWT button)
		{
			ClearUI();
			RefreshAttributesUIObjects();
		}

		protected void OnMaskDataGridListCursorChange(object sender, EventArgs e)
		{
			// A negative SelectedRow means nothing is selected.
			if (maskDataGridList.SelectedRow < 0)
			{
				return;
			}

			var tmpMask = maskDataGridList.GetSelectedDocument();

			if (tmpMask == null) { return; }
			try
			{
				// Uses the list's own instance with the same MaskId, not the grid's object.
				currentMask = barcodeMaskList.SingleOrDefault(x => x.MaskId == tmpMask.MaskId);

				LoadCurrentMaskToUI();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		private void AddAttributeButton_Clicked(XDctrButtonWT button)
		{
			try
			{
				// If no attribute is chosen, ActiveNode is assumed to fail here, and the exception
				// is logged. LoadDataRow keyed on Id updates a row that already
				// exists instead of adding a duplicate.
				var selectedAttribute = comboAttributes.ActiveNode.Content[1] as ItemAttribute;

				selectedAttributes.LoadDataRow(
				new object[] {
					selectedAttribute.Id,
					selectedAttribute.Name.ToString(),
					selectedAttribute.BarcodeDigits }, true);

				attributesList.ModifyDataTable(selectedAttributes);
				RefresMaskCode();
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		#endregion Events

		#region Action 
		/// <summary>
		/// Loads the current mask to user interface.
		/// </summary>
		private void LoadCurrentMaskToUI()
		{
			// Must come first: setting the id fires its Changed handler, which runs ClearUI(true)
			// and blanks the other fields that the following lines then refill.
			entryMaskId.Text = currentMask.MaskId.ToString();
			entryMaskName.Text = currentMask.MaskName;
			entryOrderMask.Text = currentMask.MaskOrder.ToString();
			entryMask.Text = currentMask.Mask;
			cbActiveMask.Active = currentMask.Active;
			cbExplicitValue.Active = currentMask.ExplicitValue;
			// Also fires ComboMaksTypesChanged for indexes above 0.
			comboMaksTypes.Active = Convert.ToInt32(currentMask.MaskType);

			//GenericsCode load
			if (currentMask.MaskType == MaskTypes.GenericsCode)
			{
				entryMaskCodePrefix.Text = currentMask.Prefix;
				entryMaskItemCodeLength.Text = currentMask.VariableLength.ToString();
				cbUseCheckDigit.Active = currentMask.UseCheckDigit;
				// Pairs the attribute record by Id; without a match, the attribute table stays as
				// ClearUI(true) left it, empty.
				_currentGCMask = _barcodeMasksConfig.ListBarcodeMasks.FirstOrDefault(item => item.Id == currentMask.MaskId);

				if (_currentGCMask != null)
				{
					selectedAttributes.Clear();
					foreach (var attributeId in _currentGCMask.IdAttributes)
					{
						// First throws if a stored attribute Id is no longer among the global
						// attributes. Both callers catch and log this, so the load stops partway.
						var selectedAttribute = _itemAttributes.First(x => x.Id == attributeId);
						selectedAttributes.LoadDataRow(new object[] {
											selectedAttribute.Id,
											selectedAttribute.Name.ToString(),
											selectedAttribute.BarcodeDigits
					}, true);
					}
					attributesList.ModifyDataTable(selectedAttributes);
				}
			}
			RefreshAttributesUIObjects();
			// For type 7 this overwrites the stored Mask text with one rebuilt from the loaded
			// prefix, length, attributes and check digit.
			RefresMaskCode();
		}

		/// <summary>
		/// Loads the masks.
		/// </summary>
		private void LoadMasks()
		{
			// A null result is replaced with an empty list so GetLastId, the lookups and the grid
			// still work.
			barcodeMaskList = _configProvider.GetAll<BarcodeMaskBE>();
			if (barcodeMaskList == null)
				barcodeMaskList = new List<BarcodeMaskBE>();
			maskDataGridList.ModifyList(barcodeMaskList);
		}

		private void DeleteMasks()
		{
			try
			{
				_configProvider.Delete(currentMask);
				_barcodeMasksConfig.ListBarcodeMasks.Remove(_currentGCMask);
				_configProvider.Save(_barcodeMasksConfig);
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		private void SaveMasks()
		{
			try
			{
				// The result of Get on a clone decides between update and insert.
				if (_configProvider.Get(currentMask.Clone()))
					_configProvider.Save(currentMask, isNew: false);
				else
					_configProvider.Save(currentMask, isNew: true);
			}
			catch (Exception e)
			{
                Console.WriteLine(e);
				Log.Write(e);
			}
		}

		/// <summary>
		/// Clears the user interface.
		/// </summary>
		private void ClearUI(bool onlyUi = false)
		{
			// onlyUi keeps the id, currentMask and _currentGCMask; the id entry's Changed handler
			// uses that mode. The full reset also moves the id to the next free number.
			if (!onlyUi)
			{
				_currentGCMask = null;
				currentMask = null;
				// Setting the id fires its Changed handler, which runs ClearUI(true) inside this
				// call; the rest of this method then resets the same fields again.
				entryMaskId.Text = GetLastId().ToString();
				entryMaskName.GrabFocus();
				Focus = entryMaskName;
			}
			entryMask.Text = "";
			entryMaskName.Text = "";
			entryOrderMask.Text = "";
			cbActiveMask.Active = true;
			cbExplicitValue.Active = false;
			comboMaksTypes.Active = -1;
			cbUseCheckDigit.Active = false;
			entryMaskCodePrefix.Text = "";
			entryMaskItemCodeLength.Text = "0";
			selectedAttributes.Clear();
			attributesList.ModifyDataTable(selectedAttributes);
			// Hides only the prefix, length and check digit controls; RefreshAttributesUIObjects
			// also handles the attribute box and list.
			maskItemCodeLengthBox.Visible = false;
			maskCodePrefixBox.Visible = false;
			cbUseCheckDigit.Visible = false;
		}

		private void RefreshAttributesUIObjects()
		{
			// Type 7 shows its controls only when at least one item attribute exists. Otherwise
			// the type is reset to -1 and a message is shown; the -1 change is ignored by
			// ComboMaksTypesChanged.
			if (comboMaksTypes.Active == 7)
			{
				if (_itemAttributes.Count > 0)
				{
					itemAttributeBox.Visible = true;
					attributesList.Visible = true;
					maskItemCodeLengthBox.Visible = true;
					maskCodePrefixBox.Visible = true;
					cbUseCheckDigit.Visible = true;
					//Desabilita o texto do combo caso seja barcode mask
					entryMask.IsEditable = false;
				}
				else
				{
					//Caso não tenha nenhum atributo ele retorna para o padrao de mascaras antes de apresentar a mensagem pro usuario
					comboMaksTypes.Active = -1;
					MessageDG.ShowExclamation(this, Language.Translate(42152), Language.Translate(43415));
				}
			}
			else
			{
				itemAttributeBox.Visible = false;
				attributesList.Visible = false;
				maskItemCodeLengthBox.Visible = false;
				maskCodePrefixBox.Visible = false;
				cbUseCheckDigit.Visible = false;
				entryMask.IsEditable = true;
			}
		}

		/// <summary>
		/// Returns the next free id, not the last one: the highest MaskId plus one, or 1 for an
		/// empty list. Example: ids 1 and 4 give 5.
		/// </summary>
		private int GetLastId()
		{
			return barcodeMaskList.Count > 0? barcodeMaskList.Max(x => x.MaskId) + 1 : 1;
		}
		#endregion Action
	}
}
