/*
 * Adds eco-tax complement rows, item-supplier grid editing and validation, margin reference
 * properties, entity-list menus with barcode search, view-opening commands, and tax checks for
 * profit-taxed and returnable-package items to the item view model. EcoTaxes and ItemSupplierData
 * load from _presenter by _item.KeyId on first read and are cached in their fields, so assigning
 * null forces a reload on the next read. The grid helpers step through the column sets built by
 * FillEcoTaxesColumns and GetItemSupplierColumns. Supplier validation reads _selectedItemSupplier
 * and _itemSupplierData, the same state the grid edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;

using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Entities.Entity;

namespace RalnoRa.GC.Core.ViewModel
{
	public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, RalnoRa.Framework.ISubscriber, IExtendableScriptEnabled
	{
		public bool IsFactsheetAttachment
		{
			get { return _isFactsheetAttachment; }
			set { _isFactsheetAttachment = value; }
		}

		/// <summary>
		/// Compares ignoring case against the current item's key, so "abc" matches "ABC". itemKeyId
		/// must not be null, because Equals is called on it.
		/// </summary>
		public bool ValidateIfItemMain(string itemKeyId)
		{
			if (itemKeyId.Equals(_item.KeyId, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;

			}
			else
			{
				return false;
			}
		}

		#region EcoTax

		public bool ValidationSetEcoTax { get; set; }

		public ObservableCollection<ItemComplementBE> EcoTaxes
		{
			get
			{
				// Loads once; later reads return the cached collection until the setter replaces
				// it, and setting null triggers a fresh load.
				if (_ecoTaxes is null)
				{
					_ecoTaxes = _presenter.GetAllEcoTaxes(_item.KeyId);
				}
				return _ecoTaxes;
			}

			set
			{
				_ecoTaxes = value;
			}
		}
		public ObservableCollection<Column> EcoTaxesColumns => _ecoTaxesColumns;

		public ItemComplementBE SelectedEcoTax
		{
			get { return _selectedEcoTax; }
			set { _selectedEcoTax = value; }
		}

		/// <summary>
		/// Builds the four eco-tax grid columns in display order. GetNextEditableColumnEcoTaxes
		/// walks this order, so reordering here changes tab navigation. CalculationType is rendered
		/// through an enum template over EcoTaxCalculationType.
		/// </summary>
		ObservableCollection<Column> FillEcoTaxesColumns()
		{
			var columns = new ObservableCollection<Column>()
			{
				new Column(nameof(ItemComplementBE.ComplementKeyId), Language.Translate(30864), true, (CellTemplateAttribute)null, 0, true, true),
				new Column(nameof(ItemComplementBE.DescriptionHolder), Language.Translate(31072), false, (CellTemplateAttribute)null, 0, true, true),
				new Column(nameof(ItemComplementBE.Quantity), Language.Translate(31657), true, (CellTemplateAttribute)null, 0, true, true),
				new Column(nameof(ItemComplementBE.CalculationType), Language.Translate(39993), true, new EnumObjectCellTemplateAttribute(typeof(EcoTaxCalculationType)), 0, true, true)
			};

			return columns;
		}

		/// <summary>
		/// Opens an entity search through ItemEcoTaxPresenter seeded with searchString. Returns
		/// true only when an eco tax came back; otherwise ecoTax is null.
		/// </summary>
		public bool FindEcoTax(out ItemEcoTax ecoTax, string searchString)
		{
			var itemEcoTaxPresenter = new ItemEcoTaxPresenter();
			ecoTax = Search.FindEntity<ItemEcoTax>(itemEcoTaxPresenter, null, searchString, false, false, false);
			return ecoTax != null;
		}

		/// <summary>
		/// Matches ignoring case but returns the key as stored in the global list. For example,
		/// "et01" matches "ET01" and outputs "ET01". On no match the out value is empty and the
		/// result is false.
		/// </summary>
		public bool ExistEcoTax(string idEcoTax, out string ecoTaxKeyId)
		{
			ecoTaxKeyId = string.Empty;
			var ecoTax = GlobalVars.GlobalListItemEcoTax.FirstOrDefault(x => x.KeyId.Equals(idEcoTax, StringComparison.InvariantCultureIgnoreCase));
			if (ecoTax != null)
			{
				ecoTaxKeyId = ecoTax.KeyId;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Duplicate check for the selected eco-tax row, which must not be null while EcoTaxes has
		/// rows. If the selected row already has a key, a match counts only when that key differs
		/// from idItem, so re-entering a row's own key is not a duplicate. Example: selected row is
		/// "A" and rows are A and B; idItem "A" gives false, idItem "B" gives true. If the selected
		/// row has no key, any row with idItem counts.
		/// </summary>
		public bool AlreadyExistEcoTax(string idItem)
		{
			foreach (var x in EcoTaxes)
			{
				if (!string.IsNullOrEmpty(_selectedEcoTax.ComplementKeyId))
				{
					if (string.IsNullOrEmpty(x.ComplementKeyId))
						continue;

					if (x.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase) && !_selectedEcoTax.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
					{
						return true;
					}
					continue;
				}

				if (!string.IsNullOrEmpty(x.ComplementKeyId) && x.ComplementKeyId.Equals(idItem, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Fills the selected row from the global eco-tax entry and resets Quantity to zero.
		/// SingleOrDefault throws if more than one global entry matches ignoring case. Returns
		/// false with nothing changed when no row is selected or no entry matches.
		/// </summary>
		public bool SetSelectedEcoTax(string ecoTaxKeyId)
		{
			if(_selectedEcoTax != null)
            {
				var ecoTax = GlobalVars.GlobalListItemEcoTax.SingleOrDefault(x => x.KeyId.Equals(ecoTaxKeyId, StringComparison.InvariantCultureIgnoreCase));

				if (ecoTax != null)
				{
					_selectedEcoTax.ItemKeyId = _item.KeyId;
					_selectedEcoTax.ComplementKeyId = ecoTax.KeyId;
					_selectedEcoTax.Quantity = decimal.Zero;
					_selectedEcoTax.ComplementType = ComplementType.EcoTax;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// With an empty name, returns the first column whose ReadOnly flag is set. Otherwise it
		/// returns the first such column after the named one, with no wrap-around. The result is
		/// null when the named column is last or not found, and also for a null name, since no
		/// FieldName equals null.
		/// </summary>
		public Column GetNextEditableColumnEcoTaxes(string FieldName)
		{ 
			if (FieldName == "")
			{
				foreach (var column in _ecoTaxesColumns)
				{
					if (column.ReadOnly)
						return column;
				}
				return null;
			}
			bool getNextEnabled = false; 
		
			foreach (var column in _ecoTaxesColumns)
			{
				if (column.FieldName.Equals(FieldName, StringComparison.InvariantCultureIgnoreCase))
				{
					getNextEnabled = true;
				}
				else if (getNextEnabled && column.ReadOnly)
				{
					return column;
				}
			}
			return null;
		}
		#endregion EcoTax

		#region Suppliers
		/// <summary>
		/// Takes the columns ItemSupplier exposes for lists, then locks the last-purchase and
		/// document fields. This keeps GetNextEditableColumnItemSupplier from ever landing on them.
		/// </summary>
		private void GetItemSupplierColumns()
		{
			_itemSupplierColumns = typeof(ItemSupplier).GetColumns(BrowsableFlagTypes.InLists);
			foreach (var item in _itemSupplierColumns)
			{
				switch (item.FieldName)
				{
					case nameof(ItemSupplier.LastQuantity):
					case nameof(ItemSupplier.LastNetAmount):
					case nameof(ItemSupplier.LastDocNumber):
					case nameof(ItemSupplier.LastDocType):
					case nameof(ItemSupplier.LastDocSeries):
					case nameof(ItemSupplier.DocumentHolder):
						item.Editable = false;
						item.ReadOnly = true;
						break;
					default:
						break;
				}
			}
		}

		public bool ValidationSetItemSupplier { get; set; }

		public ItemSupplier SelectedItemSupplier
		{
			get { return _selectedItemSupplier; }
			set
			{
				_selectedItemSupplier = value;
				this.RaisePropertyChanged(nameof(SelectedItemSupplier));
			}
		}

		public ObservableCollection<Column> ItemSupplierColumns => _itemSupplierColumns;

		/// <summary>
		/// Loaded once from the presenter. The setter raises a change notification so a bound grid
		/// rebinds to the new collection.
		/// </summary>
		public ObservableCollection<ItemSupplier> ItemSupplierData
		{
			get
			{
				if (_itemSupplierData == null)
				{
					_itemSupplierData = _presenter.GetItemSupplierData(_item.KeyId);
				}

				return _itemSupplierData;
			}

			set
			{
				_itemSupplierData = value;
				this.RaisePropertyChanged(nameof(ItemSupplierData));
			}
		}

		/// <summary>
		/// Navigation only considers columns that are Editable, Visible and not ReadOnly. Example:
		/// with editable A, B, C, passing "B" gives C, and passing "C" gives index 3, which equals
		/// Count, so the result is null. A name outside that filtered list, such as a locked
		/// column, also yields null.
		/// </summary>
		public Column GetNextEditableColumnItemSupplier(string fieldName)
		{
			Column nextColumn = null;

			if (string.IsNullOrEmpty(fieldName))
			{
				nextColumn = _itemSupplierColumns.FirstOrDefault(x => x.Editable && x.Visible && !x.ReadOnly);
			}
			else
			{
				List<Column> editableColumns = new List<Column>(_itemSupplierColumns.Where(x => x.Editable && x.Visible && !x.ReadOnly));
				Column currentColumn = editableColumns.FirstOrDefault(x => x.FieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
				if (currentColumn != null)
				{
					int actualColumnIndex = editableColumns.IndexOf(currentColumn);
					var nextColumnIndex = actualColumnIndex + 1;
					if (nextColumnIndex < editableColumns.Count)
					{
						nextColumn = editableColumns[nextColumnIndex];
					}
				}
			}

			return nextColumn;
		}

		/// <summary>
		/// Picks the parent entity used to scope the supplier search. It uses the selected row's
		/// SupplierId when that is set. Otherwise it uses param.ExtraData as an entity key. If
		/// SupplierId is set but unknown, the parent stays null and ExtraData is not consulted.
		/// Returns the chosen entity's KeyId, or an empty string when param is null or nothing is
		/// picked.
		/// </summary>
		public string FindEntity(CommandParameter param)
		{
			var itemsupplier = string.Empty;
			if (param != null)
			{
				Entity parentEntity = null;
				if (_selectedItemSupplier != null)
				{
					if (!string.IsNullOrEmpty(_selectedItemSupplier.SupplierId))
					{
						if (GlobalVars.GlobalDictionaryEntities.ContainsKey(_selectedItemSupplier.SupplierId))
						{
							parentEntity = GlobalVars.GlobalDictionaryEntities[_selectedItemSupplier.SupplierId];
						}
					}
					else if (param.ExtraData != null)
					{
						string entityKeyId = param.ExtraData as string;
						if (entityKeyId != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(entityKeyId))
						{
							parentEntity = GlobalVars.GlobalDictionaryEntities[entityKeyId];
						}
					}
				}
				else if (param.ExtraData != null)
				{
					string entityKeyId = param.ExtraData as string;
					if (entityKeyId != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(entityKeyId))
					{
						parentEntity = GlobalVars.GlobalDictionaryEntities[entityKeyId];
					}
				}

				// parentEntity may still be null here, in which case the search runs without a
				// parent.
				var response = Search.FindEntity<Entity>(new EntityPresenter(1), parentEntity, false, false);
				if (response != null)
				{
					itemsupplier = response.KeyId;
				}
			}

			return itemsupplier;
		}
		/// <summary>
		/// Merges every row's result so all errors are gathered and shown in one message rather
		/// than stopping at the first bad row. An empty list is valid.
		/// </summary>
		public bool ValidateItemSuppliers()
		{
			FunctionResponse response = new FunctionResponse(true);

			foreach (var itemSupplier in ItemSupplierData)
			{
				response.Merge(ValidateSelectedItemSupplier(itemSupplier));
			}

			if (!response.Success)
			{
				response.ShowErrorMessage(true, false);
				return false;
			}

			return true;
		}
		/// <summary>
		/// A null row or a missing ItemId fails without a message. A missing SupplierId adds one.
		/// The duplicate test counts rows with the same item, supplier (ignoring case) and
		/// AttributeKey, and fails above one because the row itself is in the list. For example,
		/// two rows I1/S1 with equal AttributeKey give a count of 2. The entity lookup runs only if
		/// everything passed so far.
		/// </summary>
		private FunctionResponse ValidateSelectedItemSupplier(ItemSupplier selectedItemSupplier)
		{
			FunctionResponse response = new FunctionResponse(true);

			if (selectedItemSupplier == null)
			{
				response.Success = false;
				return response;
			}

			if (string.IsNullOrEmpty(selectedItemSupplier.ItemId))
			{
				response.Success = false;
			}
			else if (string.IsNullOrEmpty(selectedItemSupplier.SupplierId))
			{
				response.Success = false;
				response.ErrorList.Add(Language.Translate(32363));
			}

			if (_itemSupplierData != null)
			{
				if (_itemSupplierData.Count > 0)
				{
					if (_itemSupplierData.Where(x => x.ItemId.Equals(selectedItemSupplier.ItemId, StringComparison.InvariantCultureIgnoreCase) && x.SupplierId.Equals(selectedItemSupplier.SupplierId, StringComparison.InvariantCultureIgnoreCase) && x.AttributeKey == selectedItemSupplier.AttributeKey).ToList().Count > 1)
					{
						response.Success = false;
						response.ErrorList.Add(Language.Translate(40244));
					}
				}
			}

			if (response.Success)
			{
				if (GlobalVars.GlobalDictionaryEntities.ContainsKey(selectedItemSupplier.SupplierId))
				{
					var e = GlobalVars.GlobalDictionaryEntities[selectedItemSupplier.SupplierId];

					if (!e.IsSuplier)
					{
						// A non-supplier entity is still accepted when its key is "0".
						if (e.KeyId != "0")
						{
							response.Success = false;
							response.ErrorList.Add(Language.Translate(39730));
						}
					}
				}
				else
				{
					response.Success = false;
					response.ErrorList.Add(Language.Translate(39731));
				}
			}

			return response;
		}

		public FunctionResponse ValidateSelectedItemSupplier()
		{
			return ValidateSelectedItemSupplier(_selectedItemSupplier);
		}

		/// <summary>
		/// Returns an empty string when the value is acceptable, otherwise a translated message.
		/// There are separate errors for no selected row and for a null value. Editing NetPrice
		/// recalculates RetailPrice and the reverse, so valid price edits also change the other
		/// field on the selected row.
		/// </summary>
		public string ValidateItemSupplierValue(string fieldName, object value)
		{
			var errorMessage = string.Empty;

			if (_selectedItemSupplier != null)
			{
				if (value != null)
				{
					switch (fieldName)
					{
						case nameof(ItemSupplier.SupplierId):
							if (string.IsNullOrEmpty((string)value))
							{
								errorMessage = Language.Translate(32363);
							}
							else if (_itemSupplierData != null)
							{
								// Supplier comparisons here use case-sensitive Equals. A supplier
								// already in the list is rejected only if it is not the selected
								// row's current supplier, so keeping the same supplier passes.
								if (_itemSupplierData.FirstOrDefault(x => x.SupplierId.Equals((string)value)) != null && _selectedItemSupplier.SupplierId.Equals((string)value) == false)
								{
									errorMessage = Language.Translate(32364);
								}
								else
								{
									var entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId.Equals((string)value));
									if (entity == null)
									{
										errorMessage = Language.Translate(32365);
									}
									else if (!entity.IsSuplier)
									{
										errorMessage = Language.Translate(32366);
									}
								}

							}
							break;

						case nameof(ItemSupplier.SupplierItemId):
							if (string.IsNullOrEmpty((string)value))
							{
								errorMessage = Language.Translate(32367);
							}
							break;

						case nameof(ItemSupplier.NetPrice):
							decimal netPrice = StringUtils.StringToDecimal(value);
							if (netPrice < decimal.Zero)
							{
								errorMessage = Language.Translate(32368);
							}
							else
							{
								_selectedItemSupplier.RetailPrice = this.CalculateTaxIncludedPrice(netPrice);
							}
							break;

						case nameof(ItemSupplier.RetailPrice):
							decimal taxIncludedPrice = StringUtils.StringToDecimal(value);
							if (taxIncludedPrice < decimal.Zero)
							{
								errorMessage = Language.Translate(32368);
							}
							else
							{
								_selectedItemSupplier.NetPrice = this.CalculateNetPrice(taxIncludedPrice);
							}
							break;

						case nameof(ItemSupplier.Discount1):
							decimal discount1 = StringUtils.StringToDecimal(value);
							// Discounts are accepted within 0 to 100 inclusive, so 100 passes and
							// 100.01 fails. Discount2 and Discount3 follow the same rule.
							if (discount1 < decimal.Zero || discount1 > 100)
							{
								errorMessage = Language.Translate(32368);
							}
							break;

						case nameof(ItemSupplier.Discount2):
							decimal discount2 = StringUtils.StringToDecimal(value);
							if (discount2 < decimal.Zero || discount2 > 100)
							{
								errorMessage = Language.Translate(32368);
							}
							break;

						case nameof(ItemSupplier.Discount3):
							decimal discount3 = StringUtils.StringToDecimal(value);
							if (discount3 < decimal.Zero || discount3 > 100)
							{
								errorMessage = Language.Translate(32368);
							}
							break;

						case nameof(ItemSupplier.MinOrder):
							if (StringUtils.StringToDecimal(value) < decimal.Zero)
							{
								errorMessage = Language.Translate(32368);
							}
							break;

						default:
							break;
					}
				}
				else
				{
					errorMessage = Language.Translate(32369);
				}
			}
			else
			{
				errorMessage = Language.Translate(32370);
			}

			return errorMessage;
		}
		#endregion Suppliers


		#region Item Features (EntityModelBC)
		/// <summary>
		/// Reads 0 when no item is loaded. The setter discards the value in that case but still
		/// raises the notification. ItemMarginRef2 to ItemMarginRef5 follow the same pattern.
		/// </summary>
		public decimal ItemMarginRef1
		{
			get
			{
				return _item?.MarginRef1 ?? 0.0M;
			}

			set
			{
				if (_item != null)
					_item.MarginRef1 = value;
				this.RaisePropertyChanged(nameof(ItemMarginRef1));
			}

		}

		public decimal ItemMarginRef2
		{
			get
			{
				return _item?.MarginRef2 ?? 0.0M;
			}

			set
			{
				if (_item != null)
					_item.MarginRef2 = value;
				this.RaisePropertyChanged(nameof(ItemMarginRef2));
			}

		}

		public decimal ItemMarginRef3
		{
			get
			{
				return _item?.MarginRef3 ?? 0.0M;
			}

			set
			{
				if (_item != null)
					_item.MarginRef3 = value;
				this.RaisePropertyChanged(nameof(ItemMarginRef3));

			}

		}

		public decimal ItemMarginRef4
		{
			get
			{
				return _item?.MarginRef4 ?? 0.0M;
			}

			set
			{
				if (_item != null)
					_item.MarginRef4 = value;
				this.RaisePropertyChanged(nameof(ItemMarginRef4));
			}

		}

		public decimal ItemMarginRef5
		{
			get
			{
				return _item?.MarginRef5 ?? 0.0M;
			}

			set
			{
				if (_item != null)
					_item.MarginRef5 = value;
				this.RaisePropertyChanged(nameof(ItemMarginRef5));
			}

		}
		#endregion Item Features (EntityModelBC)

		#region DelegateCommands
		/// <summary>The price scheduling screen's button and check (ItemViewModel.Scheduling.cs, with that screen).</summary>
		partial void AddPricesSchedulingMenu(SplitMenuButton itemSchedules);

		partial void CheckPricesScheduling(CommandParameter param, ref bool openView);

		/// <summary>
		/// CheckPricesScheduling may clear openView. If it has no implementation, the call is
		/// dropped and openView stays true. The print-labels branch does not touch openView, so for
		/// that type the generic branch below also runs unless scheduling cleared it.
		/// </summary>
		public void ShowView(CommandParameter param)
		{
			bool openView = true;
			CheckPricesScheduling(param, ref openView);
			if (param.Parameter1.Equals(typeof(PrintLabelsViewModel)))
			{
				ViewFactory vf = RalnoRa.Framework.Services.ViewFactoryService.GetService(param.Parameter1);
				if (vf != null)
				{
					PrintLabelsViewModel plvm = null;
					if (string.IsNullOrEmpty(param.Action))
					{
						plvm = new PrintLabelsViewModel();
					}
					else if (param.Action == "editCurrentItem" && !this._isnew)
					{
						plvm = new PrintLabelsViewModel(new List<ItemBE>() { this._item });
					}
					else
					{
						plvm = new PrintLabelsViewModel();
					}
					// An existing view is brought forward instead of creating a second one, unless
					// the view model allows multiple instances.
					if (plvm.AllowMultipleInstances || !vf.ViewManager.ViewExists(plvm.ViewId))
					{
						vf.CreateOrAppendView(plvm).Show();
					}
					else
					{
						vf.ViewManager.ShowView(plvm.ViewId);
					}
				}
			}

			if (openView)
			{
				ViewFactory vf = RalnoRa.Framework.Services.ViewFactoryService.GetService(param.Parameter1);
				if (vf != null)
				{
					// Parameter1 must be a ViewModelBase type with a parameterless constructor, or
					// creation or the cast throws.
					ViewModelBase vm = (ViewModelBase)Activator.CreateInstance(param.Parameter1);
					if (vm.AllowMultipleInstances || !vf.ViewManager.ViewExists(vm.ViewId))
					{
						vf.CreateOrAppendView(vm).Show();
					}
					else
					{
						vf.ViewManager.ShowView(vm.ViewId);
					}
				}
			}
		}

		/// <summary>
		/// When active protection has expired it shows a warning and opens nothing. Otherwise it
		/// raises the static handler only if something subscribed to it.
		/// </summary>
		public void ShowItemPriceChangesSetupView(CommandParameter param)
		{
			if (SolroMex.IsActiveProtectionExpired)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage());
			}
			else
			{
				if (MainWindowViewModel.ShowItemPriceChangesSetupView != null)
					MainWindowViewModel.ShowItemPriceChangesSetupView(this, EventArgs.Empty);
			}
		}
		#endregion



		#region ItemBE EntityList

		#region EntityListMenus
		/// <summary>
		/// The base menu is fetched on every read. The search and "others" groups are added to it
		/// only on the first read, guarded by _entityListExtraMenuSet. The barcode button binds to
		/// ItemBarcodeSearch and runs BarcodeSearch.
		/// </summary>
		public override MenuGroups EntityListExtraMenu
		{
			get
			{
				_baseentityListExtraMenu = base.EntityListExtraMenu;

				if (_baseentityListExtraMenu is null) _baseentityListExtraMenu = new MenuGroups();

				if (_entityListExtraMenuSet == false)
				{
					var searchMenuGroup = new MenuGroup("SearchGroup", Language.Translate(40182));
					searchMenuGroup.Items.Add(CreateSearchMenuButton("barcodeSearch", Language.Translate(42263), "barcodeSearch", "16x16/barcode.png", "32x32/barcode.png", 0, new BindingOperation(this, nameof(ItemBarcodeSearch)), new System.Action<CommandParameter>(BarcodeSearch), "Indique CB"));
					_baseentityListExtraMenu.Items.Add(searchMenuGroup);

					_entityListExtraMenuSet = true;
					var OthersMenuGroup = new MenuGroup("OthersGroup", Language.Translate(32371));
					OthersMenuGroup.Items.Add(this.CreateMenuButton("ItemPriceChangesSetup", Language.Translate(32372), "", "16x16/money-update.png", "32x32/money-update.png", ShowItemPriceChangesSetupView));
					OthersMenuGroup.Items.Add(this.CreateMenuButton("PrintLabels", Language.Translate(32373), new CommandParameter(typeof(PrintLabelsViewModel)), "16x16/barcode-print.png", "32x32/barcode-print.png", ShowView));

					SplitMenuButton ItemSchedules = new SplitMenuButton("ItemSchedules", Language.Translate(39726));
					ItemSchedules.CommandID = "ItemSchedules";
					ItemSchedules.SmallIcon = RalnoRa.Resources.ResourceManager.GetImage(@"16x16/calendar.png");
					ItemSchedules.Icon = RalnoRa.Resources.ResourceManager.GetImage(@"32x32/calendar.png");
					// Registers the split button's own command with no action, so only its
					// sub-items do work. AddPricesSchedulingMenu may add entries before the
					// tax-change schedule entry.
					CommandBroker.RegisterViewCommand(this.ViewId, new DelegateCommand<CommandParameter>("ItemSchedules", null));
					AddPricesSchedulingMenu(ItemSchedules);
					ItemSchedules.Items.Add(this.CreateMenuButton("ItemTaxChangeSchedule", Language.Translate(39728), new CommandParameter(typeof(ItemTaxChangeScheduleViewModel)), "16x16/taxes.png", "32x32/calendar.png  ", ShowView));

					OthersMenuGroup.Items.Add(ItemSchedules);
					OthersMenuGroup.Items.Add(this.CreateMenuButton("ItemTaxChange", Language.Translate(39729), new CommandParameter(typeof(ItemTaxChangeViewModel)), "16x16/taxes.png", "32x32/taxes.png  ", ShowView));

					_baseentityListExtraMenu.Items.Add(OthersMenuGroup);
				}			

				return _baseentityListExtraMenu;
			}
		}
		#endregion EntityListMenus
		/// <summary>
		/// First treats the typed text as an item key. If that fails, it parses it as a barcode and
		/// uses the parsed ItemKeyId. An unparsable code and an unknown key both show the same
		/// warning. A found item is opened through the item entity list's "edit" command with the
		/// item in ExtraData.
		/// </summary>
		private void BarcodeSearch(CommandParameter obj)
		{
			if (!string.IsNullOrEmpty(_itemBarcodeSearch))
			{
				ItemBE item = null;
				if(GlobalVars.GlobalDictionaryItems.ContainsKey(_itemBarcodeSearch))
				{
					item = GlobalVars.GlobalDictionaryItems[_itemBarcodeSearch];
				}
				else
				{
					var itembarcode = BarcodeGenerator.ParseBarcode(_itemBarcodeSearch);
					if (itembarcode is null)
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42264), Language.Translate(42265));
					}
					else if (!GlobalVars.GlobalDictionaryItems.ContainsKey(itembarcode.ItemKeyId))
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(42264), Language.Translate(42265));
					}
					else
					{
						item = GlobalVars.GlobalDictionaryItems[itembarcode.ItemKeyId];
					}
				}

				if(item != null)
				{
					string id = typeof(ItemBE).Name + "." + "EntityList";
					var dc = RalnoRa.Framework.CommandBroker.Command("edit", id);
					if (dc != null)
						dc.Execute(new CommandParameter("edit") { ExtraData = item });
				}
			}
			// Cleared on every path, including empty input and failures, so the box is ready for
			// the next scan.
			ItemBarcodeSearch = string.Empty;
		}

		public string ItemBarcodeSearch
		{
			get { return _itemBarcodeSearch; }
			set
			{
				_itemBarcodeSearch = value;
				this.RaisePropertyChanged("ItemBarcodeSearch");
			}
		}

		/// <summary>
		/// Método para forçar a atualização das listas de ItemUnits
		/// -- Devido ao binding do Grid com a Lista de ItemUnits da BE, após a operação de alteração da referência principal da UM, 
		///		o comportamento do combo das alternativas ficava fora do esperado.
		/// </summary>
		public void UpdateListItemUnit()
		{

			this.RaisePropertyChanged(nameof(ItemUnits));
			this.RaisePropertyChanged(nameof(CapacityItemUnits));
		}

		#endregion ItemBE EntityList

		/// <summary>
		/// property that indicates if it is possible to select a tax and a tax code from fields,
		/// which are both valid for the account
		/// </summary>
		public bool TaxesEnabled
		{
			// False only for comment items. _item must be loaded, because it is dereferenced
			// without a check.
			get { return this._item.ItemType != (int)RalnoRa.Utils.ItemType.comment; }
		}

		public override bool AllowEntityModel
		{
			get { return true; }
		}



		#region TaxOverProfit

		/// <summary>
		/// Bind Methods
		/// </summary>
		public bool TaxOverProfit
		{ 
			get => _item.TaxOverProfit;
			set => _item.TaxOverProfit = value;
		}

		/// <summary>
		/// The lookup runs first, then three checks in order: the used-goods setting must be above
		/// zero, the tax must exist, and the rate must be zero with exemption M12, M13, M14 or M15.
		/// Each failure resets TaxOverProfit, raises a notification and warns.
		/// nameof(_item.TaxOverProfit) yields "TaxOverProfit", which is this view model's property
		/// name. The success path sets the flag without raising a notification.
		/// </summary>
		public bool VerifyIfCanChangeTaxOverProfit()
		{
			//Verificar se Taxa IVA Selecionada tem isençao - Situação em que somente o montante de lucro é taxado
			var tax = this._presenter.GetTax(this.Tax, GlobalVars.GlobalXConfigBE.RegionId);

			//Verificar se a configuração de Iva sobre lucro de bens usados está ativa
			if (GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxUsedGoods <= 0)
            {
				_item.TaxOverProfit = false;
				this.RaisePropertyChanged(nameof(_item.TaxOverProfit));

				MessageDispatcher.ViewMessage(Language.Translate(32290), Language.Translate(39321), Language.Translate(37097), delegateTaxUseGoodsConfiguration, ViewMessageImage.Warning);
				return false;
			
			}

			//Não existe Tax definida em global vars
			if (tax is null)
			{
				_item.TaxOverProfit = false;
				this.RaisePropertyChanged(nameof(_item.TaxOverProfit));

				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(45670));
				return false;
			}

			if (tax.Tax == 0)
			{
				if (tax.ExemptionKeyId == "M12"
					|| tax.ExemptionKeyId == "M13"
					|| tax.ExemptionKeyId == "M14"
					|| tax.ExemptionKeyId == "M15")
				{
					_item.TaxOverProfit = true;
					return true;
				}
			}

			_item.TaxOverProfit = false;
			this.RaisePropertyChanged(nameof(_item.TaxOverProfit));
			MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(37810));
			return false;
		}

		/// <summary>
		/// Método para verificar se a taxa iva selecionada é compativel com os items com o tipo "Embalagem Retornável"
		/// </summary>
		private bool VerifyReturnablePackageTax()
		{
			// Items other than returnable packages always pass. Returnable packages need a found
			// tax with zero rate, exemption M99 and code NS; otherwise, including when no tax is
			// found, a warning is shown and the result is false.
			if(this._item.ItemType != (int)RalnoRa.Utils.ItemType.ReturnablePackage)
            {
				return true;
            }

			var tax = this._presenter.GetTax(this.Tax, GlobalVars.GlobalXConfigBE.RegionId);
			if (tax != null && tax.Tax == 0 && tax.ExemptionKeyId == "M99" && tax.TaxCode == "NS")
			{
				return true;
			}

			MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(42266));
			return false;
		}
		#endregion TaxOverProfit
	}
}
