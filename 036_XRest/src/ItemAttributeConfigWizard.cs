/*
 * Lets the user choose which item attributes apply to an item and which of their values to use.
 * Each attribute already on the item becomes an ItemAttributeGridControl. The combo offers clones
 * of the cached attributes whose ids are not yet chosen, and adding or removing a control moves
 * the attribute between the chosen list and the combo. OK collects the attribute from each control
 * and refuses while any of them has no values; the caller reads GetSelectedAttributes after an
 * Accept response.
 */
using System;
using System.Collections.Generic;
using Gtk;
using static RalnoRa.Utils.Localization;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace XRest
{
	/// <summary>
	/// Wizard para configuracion de atributos de un producto
	/// </summary>
	public class ItemAttributeConfigWizard : CommonFormUI
	{
		private VBox _vboxAttributes;
		private ComboBox _cmbAttributes;
		/// <summary>
		/// Before OK, this reflects the additions and removals made in the wizard; OK replaces it
		/// with the attributes read from the controls.
		/// </summary>
		public List<ItemAttribute> GetSelectedAttributes { get { return _selectedAttributes; } }

		private ItemBE _item;

		List<ItemAttribute> _availableAttributes;
		List<ItemAttribute> _selectedAttributes;

		public ItemAttributeConfigWizard(Gtk.Window parent, ItemBE item)
			: base(parent, 600, 660, Language.Translate(39484), Language.Translate(39484))
		{
			Initialize(FormType.OkCancelForm, true);

			_item = item;
			if (item.AttributeInfo != null && item.AttributeInfo.Attributes != null)
			{
				// The list is copied, so adding or removing attributes here leaves the item's own
				// list unchanged, although the attribute objects are shared.
				_selectedAttributes = new List<ItemAttribute>(item.AttributeInfo.Attributes);
			}
			else
			{
				_selectedAttributes = new List<ItemAttribute>();
			}
			MyBuild();
			RefreshAvailableAttributes();
		}

		private void MyBuild()
		{
			VBox mainVBox = new VBox();

			ScrolledWindow _newMenuScroll = new ScrolledWindow();
			_newMenuScroll.Name = "ScroolBarLarge";
			Viewport port = new Viewport();
			_newMenuScroll.Add(port);
			_vboxAttributes = new VBox();
			port.Add(_vboxAttributes);
			mainVBox.PackStart(_newMenuScroll);

			foreach (ItemAttribute ia in _selectedAttributes)
			{
				ItemAttributeGridControl iagc = new ItemAttributeGridControl(ia, ia.Values.ToList());
				iagc.ItemAttributeRemoved += ItemAttributeGrid_ItemAttributeRemoved;
				_vboxAttributes.PackStart(iagc, false, false, 1);
			}

			// el ultimo
			_cmbAttributes = ComboBox.NewText();
			_cmbAttributes.WidthRequest = ViewUtils.scale(150);
			XDctrButtonWT _attributedefineButton = new XDctrButtonWT(ButtonType.New);
			_attributedefineButton.Text = Language.Translate(40537);
			_attributedefineButton.Clicked += _attributedefineButton_Clicked;
			HBox _tmpHbox = new HBox();
			_tmpHbox.PackStart(_cmbAttributes, false, false, 1);
			_tmpHbox.PackStart(_attributedefineButton, false, false, 1);
			mainVBox.PackEnd(_tmpHbox, false, false, 5);
			
			Content.Add(mainVBox);
			ShowAll();
		}

		private void ItemAttributeGrid_ItemAttributeRemoved(ItemAttributeGridControl sender, ItemAttribute itemAttribute)
		{
			sender.ItemAttributeRemoved -= ItemAttributeGrid_ItemAttributeRemoved;
			_vboxAttributes.Remove(sender);
			_selectedAttributes.Remove(itemAttribute);
			RefreshAvailableAttributes();
		}

		void _attributedefineButton_Clicked(XDctrButtonWT button)
		{
			if (_cmbAttributes.Active >= 0)
			{
				// Combo rows are appended in the order of _availableAttributes, so the active
				// index selects the matching attribute.
				ItemAttribute ia = _availableAttributes[_cmbAttributes.Active];
				ItemAttributeGridControl iagc = new ItemAttributeGridControl(ia, null);
				iagc.ItemAttributeRemoved += ItemAttributeGrid_ItemAttributeRemoved;
				_vboxAttributes.PackStart(iagc, false, false, 1);
				_selectedAttributes.Add(ia);
				RefreshAvailableAttributes();
			}
		}

		private void RefreshAvailableAttributes()
		{
			if (GlobalVars.GlobalDicItemAttribute != null)
			{
				// StockControl and AskPrice are set on the cached objects themselves before each
				// one is cloned, so the wizard works on copies.
				List<ItemAttribute> _tmpAvailableList = GlobalVars.GlobalDicItemAttribute.Values.Select(o => { o.StockControl = true; o.AskPrice = true; return o.Clone(); }).ToList();
				// Ids already chosen are filtered out, so each attribute can be added only once.
				HashSet<int> excludedIDs = new HashSet<int>(_selectedAttributes.Select(o => o.Id));
				_availableAttributes = _tmpAvailableList.Where(p => !excludedIDs.Contains(p.Id)).ToList();
			}
			else {
				_availableAttributes = new List<ItemAttribute>();
			}

			// Clear also drops the cell renderer, so the renderer and the model are rebuilt on
			// each refresh.
			_cmbAttributes.Clear();
			CellRendererText cell = new CellRendererText();
			_cmbAttributes.PackStart(cell, false);
			_cmbAttributes.AddAttribute(cell, "text", 0);
			ListStore store = new ListStore(typeof(string));
			_cmbAttributes.Model = store;
			foreach (ItemAttribute ia in _availableAttributes)
			{
				store.AppendValues(ia.Name);
			}
			if (_availableAttributes.Count > 0)
			{
				_cmbAttributes.Active = 0;
			}
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			Respond(ResponseType.Cancel);
			Destroy();
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			List<ItemAttribute> result = new List<ItemAttribute>();
			string error = string.Empty;
			// Reads attributes from the controls in display order; the first one with no values
			// stops the loop, and its name goes into the message.
			foreach (ItemAttributeGridControl ia in _vboxAttributes.AllChildren)
			{
				if (ia.GetSelectedItemAttribute.Values.Count == 0)
				{
					error = Language.Translate(42501, ia.GetSelectedItemAttribute.Name);
					break;
				}
				else
				{
					result.Add(ia.GetSelectedItemAttribute);
				}
			}
			if (string.IsNullOrEmpty(error))
			{
				_selectedAttributes = result;
				Respond(ResponseType.Accept);
				Destroy();
			}
			else
			{
				MessageDG.ShowExclamation(this, Language.Translate(63), error);
			}
		}
	}
}
