using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// The pizza building rule of one pizza item (PizzaConfig with its PizzaConfigItem rows), as
	/// PizzaSelectionUI applies it: how many flavours, how the price is worked out (SellingRules 1
	/// dearest flavour, 2 average, 3 sum or one chosen flavour), the minimum price, the free items
	/// and ingredients, the observations' group and price line, and the flavours, borders and extras
	/// that may be chosen with their prices. Flavours are added one by one or a whole family at a
	/// price line (PizzaItemGroupUI). OK stores the rule and replaces its items.
	/// </summary>
	public class XConfigPizzaUI : CommonFormUI
	{
		private readonly string _pizzaKeyId;
		private PizzaConfigBE _config;
		private List<PizzaConfigItemBE> _items;

		private EntryXD _entryNumberItems;
		private EntryXD _entryMaximumItems;
		private EntryXD _entryMinimumPrice;
		private ComboBoxXD _comboSellingRules;
		private CheckButton _checkPayBorder;
		private CheckButton _checkFree;
		private CheckButton _checkCloseAfterFlavor;
		private EntryXD _entryNumberFreeItems;
		private EntryXD _entryNumberFreeIngredients;
		private EntryXD _entryGroupIdForObservations;
		private EntryXD _entryPvpForObservations;
		private ComboBoxXD _comboType;
		private EntryXD _entryPrice;
		private DataGridList<PizzaConfigItemBE> _grid;

		public XConfigPizzaUI(Window parent, string pizzaKeyId) : base(parent, 800, 700, "XConfigPizzaUI", "Pizza " + pizzaKeyId)
		{
			_pizzaKeyId = pizzaKeyId;
			_config = PizzaConfigBO.GetInstance().DbSelect(pizzaKeyId) ?? new PizzaConfigBE { ItemKeyId = pizzaKeyId, NumberItems = 1, SellingRules = 1, TabletTerminals = "" };
			_items = _config.ListConfigItems ?? new List<PizzaConfigItemBE>();

			Initialize(FormType.OkCancelForm);
			Build();
			ShowAll();
		}

		private void Build()
		{
			HBox Row(params Widget[] widgets)
			{
				var row = new HBox(false, 6);
				foreach (var widget in widgets)
					row.PackStart(widget, false, false, 0);
				Content.PackStart(row, false, false, 2);
				return row;
			}

			_entryNumberItems = GetNewEntryInt(_config.NumberItems, false, 60);
			_entryMaximumItems = GetNewEntryInt(_config.MaximumItems, false, 60);
			Row(GetNewLabel("Nº de sabores", 180), _entryNumberItems, GetNewLabel("Máx. de ingredientes", 180), _entryMaximumItems);

			_comboSellingRules = GetNewComboXD(250, "Sabor mais caro", "Média dos sabores", "Soma ou sabor escolhido");
			_comboSellingRules.Active = Math.Max(0, Math.Min(2, _config.SellingRules - 1));
			_entryMinimumPrice = GetNewEntryDecimal(_config.MinimumPrice, false, 80);
			Row(GetNewLabel("Regra de preço", 180), _comboSellingRules, GetNewLabel("Preço mínimo", 120), _entryMinimumPrice);

			_entryNumberFreeItems = GetNewEntryInt(_config.NumberFreeItems, false, 60);
			_entryNumberFreeIngredients = GetNewEntryInt(_config.NumberFreeIngredients, false, 60);
			Row(GetNewLabel("Bordas grátis", 180), _entryNumberFreeItems, GetNewLabel("Ingredientes grátis", 180), _entryNumberFreeIngredients);

			_entryGroupIdForObservations = GetNewEntryInt(_config.GroupIdForObservations, false, 60);
			_entryPvpForObservations = GetNewEntryInt(_config.PvpForObservations, false, 60);
			Row(GetNewLabel(Language.Translate(72) + " (obs.)", 180), _entryGroupIdForObservations, GetNewLabel("Linha de preço (obs.)", 180), _entryPvpForObservations);

			_checkPayBorder = GetNewCheckBox("Paga borda", 160, true, _config.PayBorder);
			_checkFree = GetNewCheckBox("Grátis", 120, true, _config.Free);
			_checkCloseAfterFlavor = GetNewCheckBox("Fechar após os sabores", 250, true, _config.CloseAfterFlavor);
			Row(_checkPayBorder, _checkFree, _checkCloseAfterFlavor);

			_comboType = GetNewComboXD(150, Enum.GetNames(typeof(PizzaConfigType)));
			_comboType.Active = 0;
			_entryPrice = GetNewEntryDecimal(0, false, 80);
			var buttonAddItem = GetNewButton(Language.Translate(14043), -1, ButtonType.Add);
			buttonAddItem.Clicked += AddItemClicked;
			var buttonAddGroup = GetNewButton(Language.Translate(72), -1, ButtonType.Add);
			buttonAddGroup.Clicked += AddGroupClicked;
			var buttonRemove = GetNewButton("", -1, ButtonType.Remove);
			buttonRemove.Clicked += RemoveClicked;
			Row(_comboType, GetNewLabel(Language.Translate(61), 60), _entryPrice, buttonAddItem, buttonAddGroup, buttonRemove);

			_grid = new DataGridList<PizzaConfigItemBE>(_items, "Tipo,Type,left", "Artigo,ItemKeyId,left", "Descrição,ItemDescription,left", "Preço,Price,right");
			Content.PackStart(_grid, true, true, 2);
		}

		private void AddConfigItem(ItemBE item, decimal price)
		{
			int type = _comboType.Active + (int)PizzaConfigType.Flavor;
			if (item == null || _items.Any(x => x.ItemKeyId == item.KeyId && x.Type == type))
				return;
			_items.Add(new PizzaConfigItemBE { ItemKeyId = item.KeyId, ItemDescription = item.Description, Description = item.Description, Price = price, Type = type });
			_grid.ModifyList(_items);
		}

		private void AddItemClicked(XDctrButtonWT button)
		{
			var search = new QuickListSearchUI<ItemBE>(this, GlobalVars.GlobalListItemBE.Where(x => !x.Discontinued && x.KeyId != _pizzaKeyId).ToList(), QuickSearchTypes.Items);
			AddConfigItem(search.GetSelectedItem(), _entryPrice.GetDecimal());
		}

		/// <summary>
		/// Every item of the chosen family, at the price of the chosen price line (1 to 5).
		/// </summary>
		private void AddGroupClicked(XDctrButtonWT button)
		{
			var groupUi = new PizzaItemGroupUI(Language.Translate(72), this, DialogFlags.Modal);
			if ((ResponseType)groupUi.Run() == ResponseType.Accept && groupUi.GroupId > 0)
			{
				foreach (var item in GlobalVars.GlobalListItemBE.Where(x => x.GroupId == groupUi.GroupId && !x.Discontinued && x.KeyId != _pizzaKeyId))
				{
					decimal[] prices = { item.RetailPrice1, item.RetailPrice2, item.RetailPrice3, item.RetailPrice4, item.RetailPrice5 };
					AddConfigItem(item, prices[Math.Max(1, Math.Min(5, (int)groupUi.Price)) - 1]);
				}
			}
			groupUi.Destroy();
		}

		private void RemoveClicked(XDctrButtonWT button)
		{
			var selected = _grid.GetSelectedDocument();
			if (selected != null)
			{
				_items.Remove(selected);
				_grid.ModifyList(_items);
			}
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			try
			{
				_config.NumberItems = _entryNumberItems.GetInteger();
				_config.MaximumItems = _entryMaximumItems.GetInteger();
				_config.SellingRules = _comboSellingRules.Active + 1;
				_config.MinimumPrice = _entryMinimumPrice.GetDecimal();
				_config.NumberFreeItems = _entryNumberFreeItems.GetInteger();
				_config.NumberFreeIngredients = _entryNumberFreeIngredients.GetInteger();
				_config.GroupIdForObservations = _entryGroupIdForObservations.GetInteger();
				_config.PvpForObservations = _entryPvpForObservations.GetInteger();
				_config.PayBorder = _checkPayBorder.Active;
				_config.Free = _checkFree.Active;
				_config.CloseAfterFlavor = _checkCloseAfterFlavor.Active;

				var configBO = PizzaConfigBO.GetInstance();
				if (_config.Id == 0)
				{
					// The rule's id is given by the database.
					configBO.DbInsert(_config);
					_config.Id = configBO.DbSelect(_pizzaKeyId)?.Id ?? 0;
				}
				else
				{
					configBO.DbUpdate(_config);
					foreach (var old in PizzaConfigItemBO.GetInstance().DbSelectAll(_config.Id))
						PizzaConfigItemBO.GetInstance().DbDelete(old);
				}

				foreach (var item in _items)
				{
					item.PizzaConfigId = _config.Id;
					PizzaConfigItemBO.GetInstance().DbInsert(item);
				}
				_config.ListConfigItems = _items;
				Destroy();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
			}
		}
	}
}
