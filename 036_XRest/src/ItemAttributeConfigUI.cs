/*
 * Provides a window for editing item attributes stored through ItemAttributeProvider, each with a
 * name, a barcode digit count from 1 to 3 and a list of values that have an id, text and tag. The
 * attribute being edited lives in _selectedItemAttribute and is replaced by the id spin button, by
 * activating a grid row or by the New button. Before each replacement, CheckPendingChanges
 * compares a hash taken at load time with the current state and offers to save. Value edits change
 * the attribute's Values collection in memory and only reach storage when Save writes the whole
 * attribute. After a successful save, Save updates GlobalVars.GlobalDicItemAttribute, reloads the
 * grid and starts a new record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Gtk;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ItemAttributeConfigUI : CommonFormUI
	{
		#region Members

		/// <summary>
		/// True only after GenerateNew; it is passed to the provider's Save and it stops the Delete
		/// button from acting on a record that has never been stored.
		/// </summary>
		bool _isNew;
		/// <summary>
		/// Hash of _selectedItemAttribute taken when it was loaded or created, kept as the baseline
		/// that CheckPendingChanges compares against a fresh hash.
		/// </summary>
		string _modelHash;
		/// <summary>
		/// Attribute shown in the form; name and digit edits are copied into it only by Save, while
		/// value edits change its Values collection directly.
		/// </summary>
		ItemAttribute _selectedItemAttribute;
		private List<ItemAttribute> _itemAttributeList;
		/// <summary>
		/// Value shown in the value row: either a fresh instance from GenerateItemValueNew that is
		/// not yet in the list, or the same instance held in Values, in which case edits to it
		/// change the list entry itself.
		/// </summary>
		ItemAttributeValue _selectedItemAttributeValue;

		SpinButton _spId;
		EntryXD _txtDescription;
		ComboBoxXD _cmbNumberOfDigits;
		DataGridList<ItemAttribute> _grid;
		DataGridList<ItemAttributeValue> _valuesGrid;
		SpinButton _spValueId;
		EntryXD _txtValueDescription;
		EntryXD _txtValueTag;

		int _labelWidth = ViewUtils.scale(110);
		int _txtWidth = ViewUtils.scale(180);
		Gtk.Window _parentWindow;
		#endregion Members

		#region Constructors

		/// <summary>
		/// GenerateNew has to run after MyBuild, because RaiseProperties writes into the controls
		/// that MyBuild creates.
		/// </summary>
		public ItemAttributeConfigUI(Gtk.Window parent)
			: base(parent, 800, 600, Language.Translate(39484), Language.Translate(39484))
		{
			_parentWindow = parent;
			Initialize(FormType.DbObjectForm, true);

			MyBuild();
			GenerateNew();
			RefreshGrid();

			DeleteEvent += OnDeleteEvent;
		}

		#endregion Constructors
		#region Methods

		private void MyBuild()
		{
			HBox mainHbox = new HBox();
			VBox dataVbox = new VBox();
			HBox tmpHbox = new HBox();

			Label label = new Label(Language.Translate(39492) + ":");
			label.Xalign = 0;
			label.WidthRequest = _labelWidth;
			SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// Typing an id and pressing Enter or leaving the field loads that attribute from
			// storage, or starts a new one when none exists.
			_spId = new SpinButton(1, 999999999, 1);
			_spId.Value = 1;
			_spId.ValueChanged += SpId_Changed;
			_spId.IsEditable = true;
			_spId.KeyReleaseEvent += _spId_KeyReleaseEvent;
			_spId.FocusOutEvent += _spId_FocusOutEvent;

			Label label2 = new Label(Language.Translate(39493) + ":");
			label2.WidthRequest = _labelWidth;
			label2.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(label2, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			_txtDescription = GetNewEntryText(string.Empty, 180, 100, true);

			Label label3 = new Label(Language.Translate(40538) + ":");
			label3.Xalign = 0;
			label3.WidthRequest = _labelWidth;
			SkinUtilsUI.Font.SetLabelFont(label3, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			// The entry index is the digit count minus one (index 0 is 1 digit, index 2 is 3
			// digits); Save adds 1 and RaiseProperties subtracts 1 to convert.
			_cmbNumberOfDigits = GetNewComboXD(180, new[] { "1", "2", "3" });
			_cmbNumberOfDigits.Active = 0;

			tmpHbox.PackStart(label, false, false, 5);
			tmpHbox.PackStart(_spId, false, false, 5);
			dataVbox.PackStart(tmpHbox, false, false, 5);

			tmpHbox = new HBox();
			tmpHbox.PackStart(label2, false, false, 5);
			tmpHbox.PackStart(_txtDescription, false, false, 5);
			dataVbox.PackStart(tmpHbox, false, false, 5);

			tmpHbox = new HBox();
			tmpHbox.PackStart(label3, false, false, 5);
			tmpHbox.PackStart(_cmbNumberOfDigits, false, false, 5);
			dataVbox.PackStart(tmpHbox, false, false, 5);

			Label label4 = new Label(Language.Translate(39492));
			label4.Xalign = 0;
			label4.WidthRequest = _labelWidth;
			Label label5 = new Label(Language.Translate(39466));
			label5.Xalign = 0;
			label5.WidthRequest = _labelWidth;
			Label label6 = new Label(Language.Translate(39467));
			label6.Xalign = 0;
			label6.WidthRequest = _labelWidth;

			Label[] labels = new Label[3] { label4, label5, label6 };
			SkinUtilsUI.Font.SetLabelsFont(labels, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

			_spValueId = new SpinButton(1, 999999999, 1);
			_spValueId.Value = 1;
			_spValueId.ValueChanged += SpValueId_Changed;
			_spValueId.IsEditable = true;
			_spValueId.KeyReleaseEvent += _spValueId_KeyReleaseEvent;
			_spValueId.FocusOutEvent += _spValueId_FocusOutEvent;
			_txtValueDescription = GetNewEntryText(string.Empty, 120, 100, true);
			_txtValueTag = GetNewEntryText(string.Empty, 120, 100, true);

			XDctrButtonWT _addItemValue = new XDctrButtonWT(ButtonType.New);
			_addItemValue.Text = string.Empty;
			_addItemValue.HeightRequest = ViewUtils.scaleHeight(30);
			_addItemValue.Clicked += _addItemValue_Clicked;

			XDctrButtonWT _removeItemValue = new XDctrButtonWT(ButtonType.Delete);
			_removeItemValue.Text = string.Empty;
			_removeItemValue.HeightRequest = ViewUtils.scaleHeight(30);
			_removeItemValue.Clicked += _removeItemValue_Clicked;

			HBox _hboxValueGridLabels = new HBox();
			_hboxValueGridLabels.PackStart(label4, false, false, 5);
			_hboxValueGridLabels.PackStart(label5, false, false, 5);
			_hboxValueGridLabels.PackStart(label6, false, false, 5);
			dataVbox.PackStart(_hboxValueGridLabels, false, false, 5);

			HBox _hboxValueGridControls = new HBox();
			_hboxValueGridControls.PackStart(_spValueId, false, false, 5);
			_hboxValueGridControls.PackStart(_txtValueDescription, false, false, 5);
			_hboxValueGridControls.PackStart(_txtValueTag, false, false, 5);
			_hboxValueGridControls.PackEnd(_addItemValue, false, false, 5);
			_hboxValueGridControls.PackEnd(_removeItemValue, false, false, 5);
			dataVbox.PackStart(_hboxValueGridControls, false, false, 5);

			// Each column string joins a translated header with the entity property it shows (Id,
			// Value, Tag) and an alignment, and the value column also carries a width of 150.
			string[] _columnsValues = new string[3] { Language.Translate(4294) + ",Id,left", Language.Translate(39466) + ",Value,left,150", Language.Translate(39467) + ",Tag,left" };
			_valuesGrid = new DataGridList<ItemAttributeValue>(new List<ItemAttributeValue>(), _columnsValues);
			_valuesGrid.SetDataGridLines(TreeViewGridLines.Both);
			_valuesGrid.SetSortableAndReordenable(true, true);
			_valuesGrid.SetColumnsResizable(true);
			_valuesGrid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			_valuesGrid.RowActivated += _valuesGrid_RowActivated;
			dataVbox.PackStart(_valuesGrid, true, true, 5);

			string[] _columns = new string[] { Language.Translate(4294) + ",Id,left", Language.Translate(38492) + ",Name,left,150", Language.Translate(40540) + ",BarcodeDigits,right" };
			_grid = new DataGridList<ItemAttribute>(new List<ItemAttribute>(), _columns);
			_grid.SetDataGridLines(TreeViewGridLines.Both);
			_grid.SetSortableAndReordenable(true, true);
			_grid.SetColumnsResizable(true);
			_grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			_grid.RowActivated += _grid_RowActivated;

			// Editing controls keep their natural width on the left, and the attribute grid fills
			// the remaining space.
			mainHbox.PackStart(dataVbox, false, false, 5);
			mainHbox.PackStart(_grid, true, true, 5);

			Content.Add(mainHbox);

			ShowAll();
		}

		/// <summary>
		/// Commits the value row to the selected attribute and needs a non-empty value text. A
		/// value not yet in the list is added; a value already in the list is updated in place and
		/// keeps its id. Order is always set equal to Id.
		/// </summary>
		void _addItemValue_Clicked(XDctrButtonWT button)
		{
			if (_selectedItemAttribute != null && !string.IsNullOrEmpty(_txtValueDescription.Text))
			{

				// GenerateItemValueNew always leaves a value instance behind, so this branch runs
				// only if the field was cleared some other way; the new value takes its id from
				// the spin button.
				if (_selectedItemAttributeValue == null)
				{
					_selectedItemAttributeValue = new ItemAttributeValue();
					_selectedItemAttributeValue.Id = (int)_spValueId.Value;
					_selectedItemAttributeValue.Value = _txtValueDescription.Text;
					_selectedItemAttributeValue.Tag = _txtValueTag.Text;
					_selectedItemAttributeValue.ItemAttributeId = _selectedItemAttribute.Id;
					_selectedItemAttributeValue.Order = _selectedItemAttributeValue.Id;
				}
				else
				{
					_selectedItemAttributeValue.Value = _txtValueDescription.Text;
					_selectedItemAttributeValue.Tag = _txtValueTag.Text;
					_selectedItemAttributeValue.ItemAttributeId = _selectedItemAttribute.Id;
					_selectedItemAttributeValue.Order = _selectedItemAttributeValue.Id;
				}

				if (_selectedItemAttribute.Values == null)
				{
					_selectedItemAttribute.Values = new ObservableCollection<ItemAttributeValue>();
				}

				// Entries are matched by id, so updating a value that is already listed adds
				// nothing. Only a value whose id is not yet present is appended; for example, with
				// ids 1 and 2 listed, the blank value 3 gets added.
				ItemAttributeValue found = _selectedItemAttribute.Values.FirstOrDefault(x => x.Id == _selectedItemAttributeValue.Id);
				if (found == null)
				{
					_selectedItemAttribute.Values.Add(_selectedItemAttributeValue);
				}

				// The grid is reloaded from a copy of the collection, and the row then resets to a
				// blank value with the next free id.
				_valuesGrid.ModifyList(_selectedItemAttribute.Values.ToList());
				GenerateItemValueNew();
			}
		}
		/// <summary>
		/// Removes the shown value from the list by reference. A blank value that was never added
		/// is not in the list, so nothing changes. A non-empty value text is required.
		/// </summary>
		void _removeItemValue_Clicked(XDctrButtonWT button)
		{
			if (_selectedItemAttribute != null && _selectedItemAttributeValue != null && !string.IsNullOrEmpty(_txtValueDescription.Text))
			{
				_selectedItemAttribute.Values.Remove(_selectedItemAttributeValue);
				GenerateItemValueNew();
				_valuesGrid.ModifyList(_selectedItemAttribute.Values.ToList());
			}
		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			// Also reached from the Exit button with null arguments; the arguments are not read.
			Destroy();
		}

		private void _valuesGrid_RowActivated(object o, RowActivatedArgs args)
		{
			// The activated row's list entry becomes the edited value, so a later Add click
			// updates that entry in place instead of appending.
			_selectedItemAttributeValue = _valuesGrid.GetSelectedDocument();

			RaiseValuesProperties();
		}

		private void _grid_RowActivated(object o, RowActivatedArgs args)
		{
			// Unsaved edits to the current attribute are offered for saving before it is replaced.
			// The row is read first, as a save refreshes the grid and loses its selection.
			ItemAttribute selected = _grid.GetSelectedDocument();
			CheckPendingChanges();

			_isNew = false;
			_selectedItemAttribute = selected;
			// The hash of the grid's instance becomes the new baseline for CheckPendingChanges.
			_modelHash = Utils.ComputeHash(_selectedItemAttribute);

			_valuesGrid.ModifyList(_selectedItemAttribute.Values.ToList());
			GenerateItemValueNew();
			RaiseProperties();
		}
		/// <summary>
		/// Typing the id of an existing value loads that value for editing. Any other id is dropped
		/// and the row resets to a blank value with the next free id; for example, with ids 1 and 2
		/// listed and 7 typed, the row shows 3.
		/// </summary>
		private void SpValueId_Changed(object sender, EventArgs e)
		{
			if (_spValueId.Value > 0 && _selectedItemAttribute != null && _selectedItemAttribute.Values != null)
			{
				int valeue = (int)_spValueId.Value;
				_selectedItemAttributeValue = _selectedItemAttribute.Values.FirstOrDefault(x => x.Id == valeue);
				if (_selectedItemAttributeValue == null)
				{
					GenerateItemValueNew();
				}
				else
				{
					RaiseValuesProperties();
				}
			}
		}
		/// <summary>
		/// Offers to save pending edits and then loads the attribute with the typed id from
		/// storage. When no attribute has that id, GenerateNew starts a fresh record, and its id
		/// comes from GetNextFreeId instead of the typed id.
		/// </summary>
		private void SpId_Changed(object sender, EventArgs e)
		{
			if (_spId.Value > 0)
			{
				int requestedId = (int)_spId.Value;
				CheckPendingChanges();

				ItemAttributeProvider p = new ItemAttributeProvider();

				_selectedItemAttribute = p.Get(requestedId);
				// The hash and _isNew are set before the null check; on the not-found path,
				// GenerateNew overwrites both.
				_modelHash = Utils.ComputeHash(_selectedItemAttribute);
				_isNew = false;
				if (_selectedItemAttribute == null)
				{
					GenerateNew();

				}
				else
				{
					RaiseProperties();
				}
			}
		}

		/// <summary>
		/// The change handler runs only when the typed id differs from the value being shown, so
		/// leaving the field with the same id does not reset the row.
		/// </summary>
		private void _spValueId_FocusOutEvent(object o, FocusOutEventArgs args)
		{
			if (_spValueId.Value != _selectedItemAttributeValue.Id)
			{
				SpValueId_Changed(o, null);
			}
		}

		private void _spValueId_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
			{
				if (_spValueId.Value != _selectedItemAttributeValue.Id)
				{
					SpValueId_Changed(o, null);
				}
			}
		}

		/// <summary>
		/// A reload happens only when the typed id differs from the loaded attribute's id, so
		/// confirming the same id keeps any unsaved edits in the form.
		/// </summary>
		private void _spId_FocusOutEvent(object o, FocusOutEventArgs args)
		{
			if (_spId.Value != _selectedItemAttribute.Id)
			{
				SpId_Changed(o, null);
			}
		}

		private void _spId_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.KP_Enter || args.Event.Key == Gdk.Key.Return)
			{
				if (_spId.Value != _selectedItemAttribute.Id)
				{
					SpId_Changed(o, null);
				}
			}
		}

		public override void FormButtonNew_Clicked(XDctrButtonWT button)
		{
			GenerateNew();
		}

		public override void FormButtonSave_Clicked(XDctrButtonWT button)
		{
			Save();
		}

		/// <summary>
		/// Runs before every replacement of the selected attribute and on exit. For a new record
		/// with BarcodeDigits 2 shown at combo index 1, 1 + 1 equals 2 and there is no prompt;
		/// choosing index 0 would trigger the prompt.
		/// </summary>
		private void CheckPendingChanges()
		{
			// Any difference from the stored hash, including a changed value list, or an edited
			// name or digits field, counts as a pending change. Answering No keeps the in-memory
			// edits unsaved and they are discarded when the selection changes.
			if (_modelHash != Utils.ComputeHash(_selectedItemAttribute)
				|| (_selectedItemAttribute != null
					&& (_txtDescription.Text != (_selectedItemAttribute.Name ?? string.Empty)
						|| _cmbNumberOfDigits.Active + 1 != _selectedItemAttribute.BarcodeDigits)))
			{
				if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(42497)) == MessageDG.MessageResponse.Yes)
				{
					Save();
				}
			}
		}

		/// <summary>
		/// Copies the name and digit fields into the attribute before validating, so those edits
		/// stay in the in-memory object even when validation or the provider fails. It saves
		/// through a cloned database connection; a false result and an exception each produce their
		/// own error message.
		/// </summary>
		public void Save()
		{
			_selectedItemAttribute.Name = _txtDescription.Text;
			_selectedItemAttribute.BarcodeDigits = _cmbNumberOfDigits.Active + 1;

			string error = string.Empty;
			if (Validate(out error))
			{
				try
				{
					if (new ItemAttributeProvider(Db.CurrentDatabase.Clone()).Save(_selectedItemAttribute, _isNew))
					{
						// The shared attribute cache is updated or added under the attribute's id,
						// so other forms reading GlobalDicItemAttribute see the saved object.
						if (GlobalVars.GlobalDicItemAttribute.ContainsKey(_selectedItemAttribute.Id))
						{
							GlobalVars.GlobalDicItemAttribute[_selectedItemAttribute.Id] = _selectedItemAttribute;
						}
						else {
							GlobalVars.GlobalDicItemAttribute.Add(_selectedItemAttribute.Id, _selectedItemAttribute);
						}

						TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ItemAttributes);
						RefreshGrid();
						// After a successful save the form always moves on to a blank new
						// attribute, not the one just saved.
						GenerateNew();
					}
					else {
						MessageDG.ShowError(this, Language.Translate(63), Language.Translate(32469));
					}
				}
				catch (Exception ex)
				{
					MessageDG.ShowError(this, string.Empty, ex.Message);
				}

			}
			else
			{
				MessageDG.ShowExclamation(this, "", error);
			}
		}

		/// <summary>
		/// Deletes only a stored record (_isNew false) and only when the provider's CanEditDelete
		/// allows it. On success, the cache entry is removed, the grid is reloaded and a blank
		/// record starts.
		/// </summary>
		public override void FormButtonDelete_Clicked(XDctrButtonWT button)
		{
			if (_selectedItemAttribute != null && !_isNew)
			{
				ItemAttributeProvider p = new ItemAttributeProvider(Db.CurrentDatabase.Clone());
				if (p.CanEditDelete(_selectedItemAttribute.Id))
				{
					if (p.Delete(_selectedItemAttribute))
					{
						if (GlobalVars.GlobalDicItemAttribute.ContainsKey(_selectedItemAttribute.Id))
						{
							GlobalVars.GlobalDicItemAttribute.Remove(_selectedItemAttribute.Id);
						}
						RefreshGrid();
						GenerateNew();
					}
					else
					{
						MessageDG.ShowError(this, Language.Translate(63), Language.Translate(42498));
					}
				}
				else
				{
					MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(42499));
				}

			}
		}

		/// <summary>
		/// Pending edits are offered for saving before the window is destroyed.
		/// </summary>
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			CheckPendingChanges();
			OnDeleteEvent(this, null);
		}


		/// <summary>
		/// The next value id is the highest existing id plus one, or 1 for an empty list; for
		/// example, ids 1 and 4 give 5. The new value joins the list only when Add is clicked.
		/// </summary>
		private void GenerateItemValueNew()
		{
			int maxId = 1;
			if (_selectedItemAttribute != null && _selectedItemAttribute.Values != null && _selectedItemAttribute.Values.Count > 0)
			{
				maxId = _selectedItemAttribute.Values.Max(x => x.Id) + 1;
			}

			_selectedItemAttributeValue = new ItemAttributeValue()
			{
				Id = maxId
			};
			RaiseValuesProperties();

		}
		/// <summary>
		/// A new attribute takes the provider's next free id and defaults to 2 barcode digits. Its
		/// hash is taken at once as the baseline, so an untouched new record raises no save prompt.
		/// </summary>
		private void GenerateNew()
		{
			ItemAttributeProvider p = new ItemAttributeProvider();
			_selectedItemAttribute = new ItemAttribute()
			{
				Id = p.GetNextFreeId(),
				BarcodeDigits = 2
			};
			_modelHash = Utils.ComputeHash(_selectedItemAttribute);
			_isNew = true;
			GenerateItemValueNew();
			RaiseProperties();
		}

		private void RefreshGrid()
		{
			try
			{
				// Load failures are only logged, and the grid keeps the rows it already had.
				_itemAttributeList = new ItemAttributeProvider().GetAll();
				_grid.ModifyList(_itemAttributeList);
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
		}

		private void RaiseValuesProperties()
		{
			if (_selectedItemAttributeValue != null)
			{
				_spValueId.Value = _selectedItemAttributeValue.Id;
				_txtValueDescription.Text = _selectedItemAttributeValue.Value ?? string.Empty;
				_txtValueTag.Text = _selectedItemAttributeValue.Tag ?? string.Empty;
			}
			else { 
				_spValueId.Value = 1;
				_txtValueDescription.Text = string.Empty;
				_txtValueTag.Text = string.Empty;
			}
		}
		private void RaiseProperties()
		{
			if (_selectedItemAttribute != null)
			{
				_txtDescription.Text = _selectedItemAttribute.Name ?? string.Empty;
				// BarcodeDigits from 1 to 3 becomes combo index 0 to 2.
				_cmbNumberOfDigits.Active = _selectedItemAttribute.BarcodeDigits - 1;
				_spId.Value = _selectedItemAttribute.Id;
				if (_selectedItemAttribute.Values != null)
				{
					_valuesGrid.ModifyList(_selectedItemAttribute.Values.ToList());
				}
				else {
					_valuesGrid.ModifyList(new List<ItemAttributeValue>());
				}
			}
			else
			{
				_spId.Value = new SerialNumberTypeProvider().GetNextFreeId();
				_txtDescription.Text = string.Empty;
				_cmbNumberOfDigits.Active = 0;
				_valuesGrid.ModifyList(new List<ItemAttributeValue>());
			}
		}

		/// <summary>
		/// Collects every failed rule as one translated line each instead of stopping at the first.
		/// The id must be positive, the name must be non-empty and at least one value must be
		/// present.
		/// </summary>
		private bool Validate(out string error)
		{
			string _error = string.Empty;

			if (_selectedItemAttribute.Id <= 0)
			{
				_error += Language.Translate(4214) + "\n";
			}
			if (string.IsNullOrEmpty(_selectedItemAttribute.Name))
			{
				_error += Language.Translate(39565) + "\n";
			}
			if (_selectedItemAttribute.Values == null || _selectedItemAttribute.Values.Count == 0)
			{
				_error += Language.Translate(42500) + "\n";
			}

			error = _error;

			return string.IsNullOrEmpty(_error);
		}

		#endregion Methods

	}
}
