/*
 * Handles part of the item editing window. It copies the Brazilian fiscal fields from the form
 * into the current item and its Brazil tax record, loads an item when a key id is entered, and
 * deletes items. It also manages the complement, family, eco tax, dosage and ration links held by
 * ItemComplementProvider. Each link handler builds ItemComplementBE rows with the current item's
 * KeyId as ItemKeyId and the chosen item's KeyId as ComplementKeyId. It saves or deletes them
 * through the provider, then reloads the matching grid from the provider. Some handlers also keep
 * shared caches in GlobalVars and the local lists (_listItemEcoTax, _listItemDosages,
 * _listItemRations) in step with the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using ZedGraph;
using RalnoRa.Data;

namespace XRest
{
	public partial class ItemUI : Gtk.Window
	{
		/// <summary>
		/// Returns false and leaves the item untouched when validation fails. Otherwise it writes
		/// every fiscal field and returns true. Most values go both to the item itself and to its
		/// TaxesBrazil record. If the item has no TaxesBrazil record, one is created first, keyed
		/// by the item's KeyId, so the writes below never hit a null record.
		/// </summary>
		private bool SaveBrazilFiscalSettings()
		{
			if(!ValidateBrazilFiscalConfig())
			{
				return false;
			}

			if(_currentItem.TaxesBrazil == null)
			{
				_currentItem.TaxesBrazil = new ItemTaxesBrazil(_currentItem.KeyId);
			}

			// Each assignment parses the same entry text separately, so the item and its tax
			// record always receive the same value.
			_currentItem.NcmCode = entryNcmCode.Text.StringToIntIgnoreErrors();
			_currentItem.TaxesBrazil.NcmCode = entryNcmCode.Text.StringToIntIgnoreErrors();

			_currentItem.CestCode = GetCestCodeFromCombo();
			_currentItem.TaxesBrazil.CestCode = GetCestCodeFromCombo();

			_currentItem.NcmRegion = GetNcmRegionFromRadioButtons();
			_currentItem.TaxesBrazil.NcmRegion = GetNcmRegionFromRadioButtons();

			// A blank CFOP entry stores 5102 in both places. Any other text goes through
			// Convert.ToInt32, which throws a FormatException if the text is not an integer.
			_currentItem.Cfop = string.IsNullOrWhiteSpace(_entryCfopCode.Text) ? 5102 : Convert.ToInt32(_entryCfopCode.Text);
			_currentItem.TaxesBrazil.Cfop = string.IsNullOrWhiteSpace(_entryCfopCode.Text) ? 5102 : Convert.ToInt32(_entryCfopCode.Text);

			_currentItem.IcmsTax = txtICMS.Text.StringToDecimal();
			_currentItem.PisInTax = txtInPis.Text.StringToDecimal();
			_currentItem.PisOutTax = txtOutPis.Text.StringToDecimal();
			_currentItem.CofinsInTax = txtInCofins.Text.StringToDecimal();
			_currentItem.CofinsOutTax = txtOutCofins.Text.StringToDecimal();

			_currentItem.TaxesBrazil.IcmsTax = txtICMS.Text.StringToDecimal();
			_currentItem.TaxesBrazil.PisInTax = txtInPis.Text.StringToDecimal();
			_currentItem.TaxesBrazil.PisOutTax = txtOutPis.Text.StringToDecimal();
			_currentItem.TaxesBrazil.CofinsInTax = txtInCofins.Text.StringToDecimal();
			_currentItem.TaxesBrazil.CofinsOutTax = txtOutCofins.Text.StringToDecimal();

			// From here down to the ISS fields, the rates are stored only on TaxesBrazil, not on
			// the item itself.
			_currentItem.TaxesBrazil.FcpTax = txtFCP.Text.StringToDecimal();
			_currentItem.TaxesBrazil.FcpSTTax = txtFCPST.Text.StringToDecimal();
			_currentItem.TaxesBrazil.RedBCTax = txtRedBC.Text.StringToDecimal();
			_currentItem.TaxesBrazil.RedBCSTTax = txtRedBCST.Text.StringToDecimal();
			_currentItem.TaxesBrazil.MVASTTax = txtMVASTT.Text.StringToDecimal();
			_currentItem.TaxesBrazil.ICMSSTTax = txtICMSST.Text.StringToDecimal();
			_currentItem.TaxesBrazil.DifTax = txtDif.Text.StringToDecimal();
			_currentItem.TaxesBrazil.CredSNTax = txtCredSN.Text.StringToDecimal();
			_currentItem.TaxesBrazil.STTax = txtST.Text.StringToDecimal();

			_currentItem.TaxesBrazil.BenefCode = txtBenefCode.Text;

			// Index 0 of the ISS combo means no service tax, which stores code 0 and a zero rate.
			// Any other index is offset by one into GetServiceTaxes(). For example, Active 3 reads
			// entry 2 for both the code and the rate.
			_currentItem.TaxesBrazil.ISSCode = cmbISSCode.Active != 0
				? RalnoRa.Business.Brazil.NFSeManager.GetServiceTaxes()[cmbISSCode.Active - 1].Code
				: 0;

			_currentItem.TaxesBrazil.ISSTax = cmbISSCode.Active != 0
				? RalnoRa.Business.Brazil.NFSeManager.GetServiceTaxes()[cmbISSCode.Active - 1].Value
				: decimal.Zero;

			_currentItem.TaxesBrazil.HoldISS = holdISS.Active;

			_currentItem.TaxesBrazil.IbsStateRate = _entryIbsStateTaxRate.Text.StringToDecimal();
			_currentItem.TaxesBrazil.IbsMunicipalityRate = _entryIbsMunicipalTaxRate.Text.StringToDecimal();
			_currentItem.TaxesBrazil.CbsFederalRate = _entryCbsFederalTaxRate.Text.StringToDecimal();
			_currentItem.TaxesBrazil.IsFederalRate = _entryIsFederalTaxRate.Text.StringToDecimal();

			// Active is -1 when nothing is selected. In that case the existing code is kept, not
			// cleared. These combos map their index straight to the list position, with no
			// placeholder row, unlike the ISS and IBS/CBS combos.
			if(cmbICMS.Active > -1) { _currentItem.IcmsCode = _icmsList[cmbICMS.Active].Id; }
			if(cmbInPis.Active > -1) { _currentItem.PisInCode = _pisEList[cmbInPis.Active].Id; }
			if(cmbOutPis.Active > -1) { _currentItem.PisOutCode = _pisSList[cmbOutPis.Active].Id; }
			if(cmbInCofins.Active > -1) { _currentItem.CofinsInCode = _cofinsEList[cmbInCofins.Active].Id; }
			if(cmbOutCofins.Active > -1) { _currentItem.CofinsOutCode = _cofinsSList[cmbOutCofins.Active].Id; }

			if(cmbICMS.Active > -1) { _currentItem.TaxesBrazil.IcmsCode = _icmsList[cmbICMS.Active].Id; }
			if(cmbInPis.Active > -1) { _currentItem.TaxesBrazil.PisInCode = _pisEList[cmbInPis.Active].Id; }
			if(cmbOutPis.Active > -1) { _currentItem.TaxesBrazil.PisOutCode = _pisSList[cmbOutPis.Active].Id; }
			if(cmbInCofins.Active > -1) { _currentItem.TaxesBrazil.CofinsInCode = _cofinsEList[cmbInCofins.Active].Id; }
			if(cmbOutCofins.Active > -1) { _currentItem.TaxesBrazil.CofinsOutCode = _cofinsSList[cmbOutCofins.Active].Id; }

			// Index 0 is a placeholder and stores -1. Any other index reads the CST list at
			// Active-1.
			_currentItem.TaxesBrazil.IbsCbsCstCode = _cmbIbsCbsCstCode.Active > 0
				? _ibsCbsCstCodeList[_cmbIbsCbsCstCode.Active - 1].Code
				: -1;

			// This line must follow the CST assignment, because it uses the CST just stored as the
			// dictionary key. If the CST is -1 or has no entry in the dictionary, or the
			// placeholder is selected, it stores 0. For example, classification Active 2 under a
			// known CST reads items[1] of that CST's list.
			_currentItem.TaxesBrazil.IbsCbsClassificationCode = _cmbIbsCbsClassificationCode.Active > 0
				&& RalnoRa.Business.Brazil.FiscalTables.IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue((int)_currentItem.TaxesBrazil.IbsCbsCstCode, out List<IbsCbsTaxClassification> items)
				? items[(int)_cmbIbsCbsClassificationCode.Active-1].ClassificationCode
				: 0;

			_currentItem.TaxesBrazil.ShippingMod = GetShippingModFromRadioButtons();

			return true;
		}

		/// <summary>
		/// Any key release that passes the guard leaves duplicate mode. Only Return or keypad Enter
		/// then loads the item for the typed key id.
		/// </summary>
		protected void OnTxtKeyIdKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if(!CanPopulateNewItem())
			{
				return;
			}

			ResetDuplicateItemChanges();
			Gdk.Key key = args.Event.Key;

			if(key == Gdk.Key.Return ||
			   key == Gdk.Key.KP_Enter)
			{
				PopulateItemInformation();
			}
		}

		/// <summary>
		/// Losing focus loads the item unless the typed text already equals the loaded item's
		/// KeyId. When the item or its KeyId is null, the comparison yields null, not true, so
		/// loading goes ahead.
		/// </summary>
		private void OnTxtKeyIdFocusOutEvent(object o, FocusOutEventArgs args)
		{
			if(!CanPopulateNewItem())
			{
				return;
			}

			ResetDuplicateItemChanges();

			bool? keyIdComparisonWithTxtKeyId = _currentItem?.KeyId?.Equals(txtKeyId.Text);
			if(keyIdComparisonWithTxtKeyId is true)
			{
				return;
			}

			PopulateItemInformation();
		}

		/// <summary>
		/// Loading is allowed outside duplicate mode. In duplicate mode it is allowed only when the
		/// typed key id is one of the reserved ones. The non-short-circuit | evaluates both
		/// operands, but the reserved lookup has already run anyway.
		/// </summary>
		private bool CanPopulateNewItem()
		{
			bool isCurrentItemKeyIdReserved = ItemBE.Reserved.ReservedItems.Contains(txtKeyId.Text);
			return !_duplicateFlag | isCurrentItemKeyIdReserved;
		}

		/// <summary>
		/// Clears the flag before subscribing again. A second call then returns early, so
		/// OnTxtKeyIdChanged is attached only once per exit from duplicate mode.
		/// </summary>
		private void ResetDuplicateItemChanges()
		{
			if(!_duplicateFlag)
			{
				return;
			}

			_duplicateFlag = false;
			txtKeyId.Changed += OnTxtKeyIdChanged;
		}

		/// <summary>
		/// Refuses to delete an item that is in use, then asks for confirmation. After a successful
		/// delete it removes the item's pizza and contract links and its display settings. The
		/// global display-settings entry is dropped only if the config delete succeeds. The form is
		/// then cleared and replaced by an empty ItemBE. The local item list is reloaded whether
		/// the delete succeeded or failed, but not when the user answers No.
		/// </summary>
		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			if(_itemControl.ItemInUse(_currentItem.KeyId))
			{
				MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(14236));
				return;
			}

			if(MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(4204) + " " + _currentItem.KeyId + "?") == MessageDG.MessageResponse.Yes)
			{
				if(_itemControl.Delete(_currentItem))
				{
					DataOperationsManager.OnDelete(_currentItem);
					DeletePizzaItem(_currentItem);
					DeleteContractItem(_currentItem);

					if(_itemDisplaySettings != null)
					{
						ConfigProvider provider = new ConfigProvider();
						if(provider.Delete(_itemDisplaySettings))
						{
							if(GlobalVars.GlobalItemDisplaySettings.ContainsKey(_currentItem.KeyId))
							{
								GlobalVars.GlobalItemDisplaySettings.Remove(_currentItem.KeyId);
							}
						}
					}

					reloadFlag = true;
					CleanUp();
					_currentItem = new ItemBE();
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(4205));
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4206));
				}

				ReloadLocalItemList();
			}
		}

		/// <summary>
		/// A null list from the provider is reported as an error (355), while an empty list means
		/// nothing is available (354). Each selected item is saved as a COMPLEMENT. The grid is
		/// reloaded from the provider after every save. The global cache is appended to only if it
		/// has already been loaded.
		/// </summary>
		protected void OnButtonAddComplementClicked(XDctrButtonWT sender)
		{
			if(_currentItem == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(353));
				return;
			}

			var itemComplementBusiness = new ItemComplementProvider();
			List<ItemBE> availableItems = itemComplementBusiness.GetAvailableItemComplements(_currentItem);

			if(availableItems != null)
			{
				if(availableItems.Count > 0)
				{
					var search = new QuickListSearchUI<ItemBE>(
						this,
						availableItems,
						QuickSearchTypes.ItemsMultiSelect,
						800,
						600);

					foreach(ItemBE item in search.GetSelectedListItems())
					{
						if(item != null)
						{
							var itemComplement = new ItemComplementBE();
							itemComplement.ItemKeyId = _currentItem.KeyId;
							itemComplement.ComplementKeyId = item.KeyId;
							itemComplement.ComplementType = ComplementType.COMPLEMENT;

							itemComplementBusiness.Save(itemComplement);
							dataGridItemComplements.ModifyList(itemComplementBusiness.GetAllComplements(_currentItem, false, ComplementType.COMPLEMENT));
							if(GlobalVars.GlobalListItemsComplements != null)
							{
								GlobalVars.GlobalListItemsComplements.Add(itemComplement);
							}
						}
					}
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(354));
					return;
				}
			}
			else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(355));
			}
		}

		/// <summary>
		/// After a group is picked, every available item in that group is linked as a complement,
		/// with no further selection. Cancelling the group search changes nothing.
		/// </summary>
		private void OnButtonAddFamilyClicked(XDctrButtonWT sender)
		{
			if(_currentItem == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(353));
				return;
			}

			var quickSearch = new QuickListSearchUI<ItemGroupBE>(
				parentWindow,
				GlobalVars.GlobalListItemGroups,
				QuickSearchTypes.ItemGroups,
				800,
				600);

			ItemGroupBE result = quickSearch.GetSelectedItem();
			if(result == null)
			{
				return;
			}

			var itemComplementBusiness = new ItemComplementProvider();
			List<ItemBE> availableFamilyItems = itemComplementBusiness.GetAvailableItemComplementsFromGroup(_currentItem, result);

			if(availableFamilyItems != null)
			{
				foreach(ItemBE item in availableFamilyItems)
				{
					if(item != null)
					{
						var itemComplement = new ItemComplementBE();
						itemComplement.ItemKeyId = _currentItem.KeyId;
						itemComplement.ComplementKeyId = item.KeyId;
						itemComplement.ComplementType = ComplementType.COMPLEMENT;

						itemComplementBusiness.Save(itemComplement);
						dataGridItemComplements.ModifyList(itemComplementBusiness.GetAllComplements(_currentItem, false, ComplementType.COMPLEMENT));
						if(GlobalVars.GlobalListItemsComplements != null)
						{
							GlobalVars.GlobalListItemsComplements.Add(itemComplement);
						}
					}
				}
			}
			else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(355));
			}
		}

		/// <summary>
		/// The row to delete is identified by the item and complement keys, with the type passed to
		/// Delete separately. The global cache removal matches only the key pair, so cached entries
		/// of any ComplementType with that pair are removed.
		/// </summary>
		protected void OnButtonRemoveComplementClicked(XDctrButtonWT sender)
		{
			ItemBE item = dataGridItemComplements.GetSelectedDocument();
			var itemComplement = new ItemComplementBE();

			if(item == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
				return;
			}

			var itemComplementBusiness = new ItemComplementProvider();

			itemComplement.ItemKeyId = _currentItem.KeyId;
			itemComplement.ComplementKeyId = item.KeyId;

			itemComplementBusiness.Delete(itemComplement, ComplementType.COMPLEMENT);
			dataGridItemComplements.ModifyList(itemComplementBusiness.GetAllComplements(_currentItem, false, ComplementType.COMPLEMENT));
			if(GlobalVars.GlobalListItemsComplements != null)
			{
				GlobalVars.GlobalListItemsComplements.RemoveAll(x => x.ComplementKeyId == itemComplement.ComplementKeyId && x.ItemKeyId == itemComplement.ItemKeyId);
			}
		}

		/// <summary>
		/// Copies the complement setup of another already-configured item onto the current item. A
		/// null candidate list reports error 357 and an empty one reports 358. Nothing changes if
		/// the search is cancelled.
		/// </summary>
		protected void OnButtonCopyComplementClicked(XDctrButtonWT sender)
		{
			var itemComplementProvider = new ItemComplementProvider();
			List<ItemBE> availableBaseItems = itemComplementProvider.GetAvailableConfiguredItemComplements(_currentItem);

			if(availableBaseItems == null)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(357));
				return;
			}

			if(availableBaseItems.Count == 0)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(358));
				return;
			}

			var search = new QuickListSearchUI<ItemBE>(
				this,
				availableBaseItems,
				QuickSearchTypes.Items,
				800,
				600);

			ItemBE selectedItem = search.GetSelectedItem();
			if(selectedItem != null)
			{
				itemComplementProvider.ItemComplementCopy(selectedItem.KeyId, _currentItem.KeyId);
				dataGridItemComplements.ModifyList(itemComplementProvider.GetAllComplements(_currentItem, false, ComplementType.COMPLEMENT));
			}
		}

		/// <summary>
		/// Requires a loaded item with a non-empty KeyId and a loaded global eco tax list. Each
		/// selected eco tax is saved as an ECO link. _listItemEcoTax and the grid are refreshed
		/// only when Save returns true.
		/// </summary>
		protected void OnButtonAddEcoTaxClicked(XDctrButtonWT sender)
		{
			if(_currentItem is null || string.IsNullOrEmpty(_currentItem.KeyId))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(353));
				return;
			}

			if(GlobalVars.GlobalListItemEcoTax == null)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(355));
				return;
			}

			// Candidates are the global eco taxes not already linked. For example, if the global
			// taxes are A, B and C and _listItemEcoTax holds B, the search offers A and C.
			var availableItems = new List<ItemBE>();

			// Retrieve all eco tax items not already in the _listItemEcoTax
			foreach(ItemBE eco in GlobalVars.GlobalListItemEcoTax.Select(x => x.ToItem()).ToList())
			{
				bool exists = _listItemEcoTax.Exists(x => x.ComplementKeyId == eco.KeyId);
				if(!exists)
				{
					availableItems.Add(eco);
				}
			}

			if(availableItems.Count <= 0)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(354));
				return;
			}

			var search = new QuickListSearchUI<ItemBE>(
				this,
				availableItems,
				QuickSearchTypes.ItemsMultiSelect,
				800,
				600);

			foreach(ItemBE item in search.GetSelectedListItems())
			{
				if(item != null)
				{
					var itemComplement = new ItemComplementBE();
					itemComplement.ItemKeyId = _currentItem.KeyId;
					itemComplement.ComplementKeyId = item.KeyId;
					itemComplement.ComplementType = ComplementType.ECO;

					var bc = new ItemComplementProvider();

					if(bc.Save(itemComplement))
					{
						// Fetch the updated eco tax list
						_listItemEcoTax = bc.GetAll(_currentItem.KeyId, ComplementType.ECO);

						// Update the data grid
						dataGridItemEcoTax.ModifyList(_listItemEcoTax);
					}
				}
			}
		}

		/// <summary>
		/// Deletes the selected eco tax link. The list and grid are reloaded only if the provider
		/// reports success.
		/// </summary>
		protected void OnButtonRemoveEcoTaxClicked(XDctrButtonWT sender)
		{
			ItemComplementBE item = dataGridItemEcoTax.GetSelectedDocument();

			if(item == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
				return;
			}

			var itemComplement = new ItemComplementProvider();

			if(itemComplement.Delete(item, ComplementType.ECO))
			{
				// Reload the list
				_listItemEcoTax = itemComplement.GetAll(_currentItem.KeyId, ComplementType.ECO);
				dataGridItemEcoTax.ModifyList(_listItemEcoTax);
			}
		}

		/// <summary>
		/// Asks for a quantity and a calculation type, then stores them on the selected link.
		/// Cancelling the request leaves the link unchanged. Any failure is written to the console
		/// and shown in a message instead of propagating.
		/// </summary>
		protected void OnButtonEditEcoTaxClicked(XDctrButtonWT sender)
		{
			ItemComplementBE item = dataGridItemEcoTax.GetSelectedDocument();

			if(item == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
				return;
			}

			// One option is built for every calculation type. CalculateByQuantity (by amount) is preselected and the
			// quantity starts at zero.
			List<Tuple<EcoTaxCalculationType, string>> options = new List<Tuple<EcoTaxCalculationType, string>>();
			foreach(EcoTaxCalculationType enumValue in Enum.GetValues(typeof(EcoTaxCalculationType)))
			{
				options.Add(new Tuple<EcoTaxCalculationType, string>(enumValue, enumValue.GetEnumDisplayName()));
			}

			RequestItem<decimal> requestQuantity = new RequestItem<decimal>(Language.Translate(4296), decimal.Zero) { CaptionPosition = RalnoRa.Utils.LabelPosition.None };
			RequestItemOptions<Tuple<EcoTaxCalculationType, string>> requestCalculation = new RequestItemOptions<Tuple<EcoTaxCalculationType, string>>(
				Language.Translate(43494), new Tuple<EcoTaxCalculationType, string>(EcoTaxCalculationType.CalculateByQuantity, EcoTaxCalculationType.CalculateByQuantity.GetEnumDisplayName()), options,
				"Item2",
				"") { CaptionPosition = LabelPosition.None };

			if(MessageDispatcher.RequestData(Language.Translate(43495), requestQuantity, requestCalculation))
			{
				try
				{
					var itemComplement = new ItemComplementProvider();

					item.Quantity = requestQuantity.Value;
					item.CalculationType = requestCalculation.Value.Item1;
					// Deleting first and then saving the edited object replaces the stored row
					// with the new quantity and calculation type.
					itemComplement.Delete(item, ComplementType.ECO);
					itemComplement.Save(item);

					dataGridItemEcoTax.ModifyList(itemComplement.GetAll(_currentItem.KeyId, ComplementType.ECO));
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex);
					MessageDispatcher.ViewMessage(Language.Translate(43496), Language.Translate(43497));
				}
			}
		}

		/// <summary>
		/// Offers only product, meal, service and input items, and takes a single selection.
		/// Picking the current item itself is ignored. A failed save shows warning 39959, but the
		/// dosage grid is still reloaded, so it shows what was actually stored.
		/// </summary>
		protected void OnButtonAddDosageClicked(XDctrButtonWT sender)
		{
			if(_currentItem == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(353));
				return;
			}

			if(GlobalVars.GlobalListItemBE != null)
			{
				if(GlobalVars.GlobalListItemBE.Count > 0)
				{
					List<ItemBE> filteredGlobalListItemBE = GlobalVars.GlobalListItemBE.Where(x => x.ItemType == (int)ItemType.PRODUTO || x.ItemType == (int)ItemType.REFEICAO || x.ItemType == (int)ItemType.SERVICOS || x.ItemType == (int)ItemType.INSUMO).ToList();
					var search = new QuickListSearchUI<ItemBE>(
						this,
						filteredGlobalListItemBE,
						QuickSearchTypes.Items,
						800,
						600);

					ItemBE result = search.GetSelectedItem();

					if(result != null && result.KeyId != _currentItem.KeyId)
					{
						var itemComplementBusiness = new ItemComplementProvider();

						var itemComplement = new ItemComplementBE();
						itemComplement.ItemKeyId = _currentItem.KeyId;
						itemComplement.ComplementKeyId = result.KeyId;
						itemComplement.ComplementType = ComplementType.DOSAGE;

						try
						{
							itemComplementBusiness.Save(itemComplement);
						}
						catch(Exception)
						{
							MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39959));
						}

						dataGridItemDosages.ModifyList(itemComplementBusiness.GetAllComplements(_currentItem, false, ComplementType.DOSAGE));
					}
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(354));
					return;
				}
			}
			else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(355));
			}
		}

		/// <summary>
		/// Removes the selected dosage link. When the reloaded grid is empty, ShowComplements is
		/// switched off and the item is saved again.
		/// </summary>
		protected void OnButtonRemoveDosageClicked(XDctrButtonWT sender)
		{
			ItemBE item = dataGridItemDosages.GetSelectedDocument();
			var itemComplement = new ItemComplementBE();

			if(item == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(356));
				return;
			}

			var itemComplementBusiness = new ItemComplementProvider();

			itemComplement.ItemKeyId = _currentItem.KeyId;
			itemComplement.ComplementKeyId = item.KeyId;

			itemComplementBusiness.Delete(itemComplement, ComplementType.DOSAGE);

			_listItemDosages = itemComplementBusiness.GetAllComplements(_currentItem, false, RalnoRa.Utils.ComplementType.DOSAGE);
			dataGridItemDosages.ModifyList(_listItemDosages);
			if(dataGridItemDosages.DocumentList.Count == 0)
			{
				_currentItem.ShowComplements = false;
				_itemControl.Save(_currentItem, false);
			}
		}

		protected void OnButtonNewDosageClicked(XDctrButtonWT sender)
		{
			DuplicateWindow(this);
		}

		/// <summary>
		/// Links several selected items as rations, skipping the current item itself. Before each
		/// cache add, any cached RATION entry for the same pair is removed, so the cache holds one
		/// entry per pair. Any exception during a save or the cache update is logged and the loop
		/// moves on to the next item. A single warning is shown at the end if any item failed.
		/// </summary>
		protected void OnButtonAddRationClicked(XDctrButtonWT sender)
		{
			if(_currentItem == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(353));
				return;
			}

			if(GlobalVars.GlobalListItemBE != null)
			{
				if(GlobalVars.GlobalListItemBE.Count > 0)
				{
					List<ItemBE> filteredGlobalListItemBE = GlobalVars.GlobalListItemBE.Where(x => x.ItemType == (int)ItemType.PRODUTO || x.ItemType == (int)ItemType.REFEICAO || x.ItemType == (int)ItemType.SERVICOS || x.ItemType == (int)ItemType.INSUMO).ToList();
					var search = new QuickListSearchUI<ItemBE>(
						this,
						filteredGlobalListItemBE,
						QuickSearchTypes.ItemsMultiSelect,
						800,
						600);

					var itemComplementBusiness = new ItemComplementProvider();
					List<ItemBE> selectedDisplayItems = search.GetSelectedListItems();
					bool exceptionFlag = false;
					if(selectedDisplayItems != null)
					{
						foreach(ItemBE item in selectedDisplayItems)
						{
							if(item != null && item.KeyId != _currentItem.KeyId)
							{
								var itemComplement = new ItemComplementBE();
								itemComplement.ItemKeyId = _currentItem.KeyId;
								itemComplement.ComplementKeyId = item.KeyId;
								itemComplement.ComplementType = RalnoRa.Utils.ComplementType.RATION;
								try
								{
									itemComplementBusiness.Save(itemComplement);
									GlobalVars.GlobalListItemsComplements.RemoveAll(x => (x.ItemKeyId == itemComplement.ItemKeyId && x.ComplementKeyId == itemComplement.ComplementKeyId && x.ComplementType == RalnoRa.Utils.ComplementType.RATION));
									GlobalVars.GlobalListItemsComplements.Add(itemComplement);
								}
								catch(Exception exception)
								{
									Log.Write(exception);
									exceptionFlag = true;
								}
							}
						}
					}

					if(exceptionFlag)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(9));
					}

					// Reloaded after the loop whatever failed, so the rations grid and
					// _listItemRations reflect the stored rows.
					_listItemRations = itemComplementBusiness.GetAllComplements(_currentItem, false, ComplementType.RATION);
					dataGridItemRations.ModifyList(_listItemRations);
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(354));
				}
			}
			else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(355));
			}
		}
	}
}
