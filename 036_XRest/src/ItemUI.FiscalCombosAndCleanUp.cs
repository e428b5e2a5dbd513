/*
 * Builds and fills the Brazilian fiscal widgets of the item editor window. It copies an item's
 * stored Brazilian tax data into those widgets and resets the whole form to defaults for a new
 * item. Fiscal combos made here hold a default text row at position 0, so a list index is shifted
 * by one when selected, and a "not found" result of -1 falls back to that default row.
 * PopulateBrazilFiscalFields reads _currentItem and the lists behind the combos, so those must be
 * loaded first. OnDeleteEvent closes the window through a background worker, optionally reloading
 * the global item caches before destroying the window on the GTK thread.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Gdk;
	using Gtk;
	using NLog;
	using RalnoRa;
	using RalnoRa.Business;
	using RalnoRa.Business.Brazil;
	using RalnoRa.Business.Brazil.FiscalTables;
	using RalnoRa.Entities;
	using RalnoRa.Entities.Brazil;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;
	using XRest.LR_Business;

	public partial class ItemUI : Gtk.Window
	{
		/// <summary>
		/// Builds two rows, CST and tax classification, each a fixed-width label plus a combo
		/// holding only the default row; the combos go into fields so later code can fill and
		/// select them.
		/// </summary>
		private VBox CreateIsTaxIdentificationContent()
		{
			var container = new VBox();
			var hcontainer1 = new HBox();
			var hcontainer2 = new HBox();

			var labelIsCst = CreateBrazilFiscalLabel("CST:");
			_cmbIsCstCode = CreateBrazilFiscalComboBox();
			hcontainer1.PackStart(labelIsCst, false, false, 3);
			hcontainer1.PackStart(_cmbIsCstCode, false, false, 3);

			var labelIsClassification = CreateBrazilFiscalLabel("Classificação Tributária:");
			_cmbIsClassificationCode = CreateBrazilFiscalComboBox();
			hcontainer2.PackStart(labelIsClassification, false, false, 3);
			hcontainer2.PackStart(_cmbIsClassificationCode, false, false, 3);

			container.PackStart(hcontainer1, false, false, 3);
			container.PackStart(hcontainer2, false, false, 3);

			return container;
		}

		/// <summary>
		/// Creates _entryIsFederalTaxRate through CreateIsTaxRateContent, so this must run before
		/// PopulateBrazilFiscalFields or CleanUpBrazilFields write to that entry;
		/// _vboxFiscalBrazilIsTab must already exist.
		/// </summary>
		private void CreateIsTaxRateFrame()
		{
			var frame = new Frame("Alíquotas")
			{
				WidthRequest = ViewUtils.scale(BrazilFiscalFrameWidth)
			};
			var vboxTaxRateGeral = CreateIsTaxRateContent();
			frame.Add(vboxTaxRateGeral);

			var hbox = new HBox();
			// Packing the frame into an HBox without expand or fill keeps it at its requested
			// scaled width instead of stretching across the tab.
			hbox.PackStart(frame, false, false, 0);

			_vboxFiscalBrazilIsTab.PackStart(hbox, false, false, 0);
		}

		private VBox CreateIsTaxRateContent()
		{
			var container = new VBox();
			var hcontainer = new HBox();

			var labelFederalTax = CreateBrazilFiscalLabel("Alíq. Federal IS (%):");
			_entryIsFederalTaxRate = new Entry();

			hcontainer.PackStart(labelFederalTax, false, false, 3);
			hcontainer.PackStart(_entryIsFederalTaxRate, false, false, 3);

			container.PackStart(hcontainer, false, false, 3);
			return container;
		}

		private ComboBox CreateBrazilFiscalComboBox()
		{
			ComboBox comboBox = new ComboBox
			{
				WidthRequest = ViewUtils.scale(BrazilFiscalComboBoxWidth)
			};
			// The single string column is the model every fiscal combo shares;
			// PopulateBrazilFiscalComboBox and ResetBrazilFiscalComboBox cast Model back to
			// ListStore, which only holds for combos made here.
			ListStore store = new ListStore(typeof(String));
			comboBox.Model = store;
			store.AppendValues(BrazilFiscalDefaultComboBoxText);
			// A text renderer for column 0 is added only when the combo has no cells yet, so the
			// text shows without a duplicate renderer.
			if (comboBox.Cells == null || comboBox.Cells.Length <= 0)
			{
				CellRendererText cell = new CellRendererText();
				comboBox.PackStart(cell, false);
				comboBox.AddAttribute(cell, "text", 0);
			}
			return comboBox;
		}

		private Label CreateBrazilFiscalLabel(string labelText)
		{
			Label label = new Label(labelText);
			// Xalign 0 left-aligns the text inside the scaled fixed width, so labels in stacked
			// rows line up.
			label.Xalign = 0f;
			label.WidthRequest = ViewUtils.scale(BrazilFiscalLabelWidth);
			return label;
		}

		private void PopulateIbsCbsCstCodeComboBox()
		{
			// Keeps only non-null entries of type IbsCbs; on a null or empty result the method
			// returns early, leaving _ibsCbsCstCodeList and the combo as they were.
			var items = _fiscalTaxesBrazilList?
				.FindAll(f => f != null && f.Type == FiscalTaxType.IbsCbs);

			if (items == null || !items.Any())
				return;

			// Combo row i+1 now corresponds to _ibsCbsCstCodeList[i], the mapping
			// SetIbsCbsCstCodeInComboBox relies on.
			_ibsCbsCstCodeList = items;
			var itemsNames = _ibsCbsCstCodeList.Select(o => o.FullDescription);
			PopulateBrazilFiscalComboBox(_cmbIbsCbsCstCode, itemsNames);
		}

		private void PopulateIbsCbsClassificationCodeComboBox(int cstCode)
		{
			// An unknown CST leaves the combo untouched. Known ones are appended after existing
			// rows, so the combo needs ResetIbsCbsClassificationCodeComboBox first or rows from an
			// earlier CST remain.
			if (!IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var items))
				return;

			var itemsNames = items.Select(item => item.FullDescription);
			PopulateBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, itemsNames);
		}

		private void SetIbsCbsClassificationCodeInComboBox(int cstCode, int classificationCode)
		{
			// TryGetValue leaves _classifications null for a missing CST; the null-conditional and
			// ?? turn that into -1, which selects the default row.
			IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var _classifications);
			// The index is only meaningful if the classification combo was filled for the same
			// CST, since rows follow that CST's list order.
			var classificationIndex = _classifications?.FindIndex(c => c.ClassificationCode == classificationCode) ?? -1;
			SetBrazilFiscalComboBoxActive(_cmbIbsCbsClassificationCode, classificationIndex);
		}

		private void SetIbsCbsCstCodeInComboBox(int cstCode)
		{
			// Example: a CST code found at list index 2 selects combo row 3, because row 0 is the
			// default text.
			int cstIndex = _ibsCbsCstCodeList
				.FindIndex(x => x.Code == cstCode);
			SetBrazilFiscalComboBoxActive(_cmbIbsCbsCstCode, cstIndex);
		}

		private void ResetIbsCbsClassificationCodeComboBox()
		{
			ResetBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, BrazilFiscalDefaultComboBoxText);
		}

		private void PopulateBrazilFiscalComboBox(ComboBox comboBox, IEnumerable<string> items)
		{
			var store = (ListStore)comboBox.Model;
			// Appends after whatever rows already exist, normally just the default row, without
			// clearing the store.
			foreach (var item in items)
			{
				store.AppendValues(item);
			}
		}

		private void SetBrazilFiscalComboBoxActive(ComboBox comboBox, int index)
		{
			// Maps list positions to rows: -1 selects row 0, index 0 selects row 1, index 4
			// selects row 5.
			comboBox.Active = index == -1 ? 0 : index + 1;
		}

		private void ResetBrazilFiscalComboBox(ComboBox comboBox, string defaultText)
		{
			// GTK's Clear removes the combo's cell renderers, which is why the renderer check
			// below finds none and adds a fresh one.
			comboBox.Clear();
			var store = (ListStore)comboBox.Model;
			store.Clear();
			store.AppendValues(defaultText);
			if (comboBox.Cells == null || comboBox.Cells.Length <= 0)
			{
				CellRendererText cell = new CellRendererText();
				comboBox.PackStart(cell, false);
				comboBox.AddAttribute(cell, "text", 0);
			}
			// Ends with only the default row, selected.
			comboBox.Active = 0;
		}

		private bool ValidateBrazilFiscalConfig()
		{
			// Empty text or "0" means no benefit code and passes; any other text under 8
			// characters, such as "1234567", shows the warning and returns false, while 8 or more
			// passes.
			if (!string.IsNullOrEmpty(txtBenefCode.Text)
				&& txtBenefCode.Text != ""
				&& txtBenefCode.Text != "0"
				&& txtBenefCode.Text.Length < 8)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "O código de benefício fiscal deve ter 8 caracteres, pelo menos.");
				return false;
			}

			return true;
		}

		private int GetNcmRegionFromRadioButtons()
		{
			// Radios map to 0–3 in this order; with none active the result is 0, the same as
			// national.
			if (radioNcmNational.Active)
				return 0;
			if (radioNcmImported.Active)
				return 1;
			if (radioNcmState.Active)
				return 2;
			if (radioNcmMunicipal.Active)
				return 3;
			return 0;
		}

		/// <summary>
		/// Unlike the NCM region, this returns -1 when none of the three freight radios is active,
		/// so no selection can be told apart from mode 0.
		/// </summary>
		private int GetShippingModFromRadioButtons()
		{
			if (radioModFrete0.Active)
				return 0;
			if (radioModFrete1.Active)
				return 1;
			if (radioModFrete2.Active)
				return 2;
			return -1;
		}

		private void PopulateBrazilFiscalFields()
		{
			var item = _currentItem;
			// Without stored Brazilian taxes, a set is built from the item and kept on it, so
			// every read below goes through item.TaxesBrazil.
			if (item.TaxesBrazil is null)
				item.TaxesBrazil = ItemTaxesBrazil.FromItem(_currentItem);

			// An NCM code of 0 shows as an empty entry rather than "0".
			entryNcmCode.Text = _currentItem.TaxesBrazil.NcmCode == 0 ? string.Empty : _currentItem.TaxesBrazil.NcmCode.ToString();
			// Row 0 stands for ISS code 0; other codes select their GetServiceTaxes index plus
			// one. A code missing from that list gives -1 + 1 = 0, so it also lands on row 0.
			cmbISSCode.Active = _currentItem.TaxesBrazil.ISSCode == 0 ? 0 : NFSeManager.GetServiceTaxes().FindIndex(x => x.Code == _currentItem.TaxesBrazil.ISSCode) + 1;
			// A zero ISS rate shows empty; otherwise two decimals are shown, for example 5 becomes
			// 5.00 with the culture's separator.
			entryISSTax.Text = _currentItem.TaxesBrazil.ISSTax == 0M ? string.Empty : _currentItem.TaxesBrazil.ISSTax.ToString("0.00");
			holdISS.Active = _currentItem.TaxesBrazil.HoldISS;

			SetCestCodeOnCombo(_currentItem.TaxesBrazil.CestCode);

			// Uses the same 0–3 mapping GetNcmRegionFromRadioButtons reads back.
			radioNcmNational.Active = _currentItem.TaxesBrazil.NcmRegion == 0;
			radioNcmImported.Active = _currentItem.TaxesBrazil.NcmRegion == 1;
			radioNcmState.Active = _currentItem.TaxesBrazil.NcmRegion == 2;
			radioNcmMunicipal.Active = _currentItem.TaxesBrazil.NcmRegion == 3;

			txtICMS.Text = _currentItem.TaxesBrazil.IcmsTax.ToString();
			txtFCP.Text = _currentItem.TaxesBrazil.FcpTax.ToString();
			txtFCPST.Text = _currentItem.TaxesBrazil.FcpSTTax.ToString();
			txtRedBC.Text = _currentItem.TaxesBrazil.RedBCTax.ToString();
			txtMVASTT.Text = _currentItem.TaxesBrazil.MVASTTax.ToString();
			txtRedBCST.Text = _currentItem.TaxesBrazil.RedBCSTTax.ToString();
			txtICMSST.Text = _currentItem.TaxesBrazil.ICMSSTTax.ToString();
			txtDif.Text = _currentItem.TaxesBrazil.DifTax.ToString();
			txtCredSN.Text = _currentItem.TaxesBrazil.CredSNTax.ToString();
			txtST.Text = _currentItem.TaxesBrazil.STTax.ToString();
			// PIS
			txtInPis.Text = _currentItem.TaxesBrazil.PisInTax.ToString();
			txtOutPis.Text = _currentItem.TaxesBrazil.PisOutTax.ToString();
			// COFINS
			txtInCofins.Text = _currentItem.TaxesBrazil.CofinsInTax.ToString();
			txtOutCofins.Text = _currentItem.TaxesBrazil.CofinsOutTax.ToString();

			txtBenefCode.Text = _currentItem.TaxesBrazil.BenefCode;

			// CFOP
			_entryCfopCode.Text = _currentItem.TaxesBrazil.Cfop.ToString();

			// These combos take FindIndex without a +1 offset, so their lists line up with rows
			// from 0; an Id not found gives -1, which leaves the combo with no active row.
			cmbICMS.Active = _icmsList.FindIndex(x => x.Id == _currentItem.TaxesBrazil.IcmsCode);
			cmbInPis.Active = _pisEList.FindIndex(x => x.Id == _currentItem.TaxesBrazil.PisInCode);
			cmbOutPis.Active = _pisSList.FindIndex(x => x.Id == _currentItem.TaxesBrazil.PisOutCode);
			cmbInCofins.Active = _cofinsEList.FindIndex(x => x.Id == _currentItem.TaxesBrazil.CofinsInCode);
			cmbOutCofins.Active = _cofinsSList.FindIndex(x => x.Id == _currentItem.TaxesBrazil.CofinsOutCode);

			// Both lookups use the stored CST code directly, not the CST combo's current
			// selection.
			SetIbsCbsCstCodeInComboBox(_currentItem.TaxesBrazil.IbsCbsCstCode);
			SetIbsCbsClassificationCodeInComboBox(_currentItem.TaxesBrazil.IbsCbsCstCode, _currentItem.TaxesBrazil.IbsCbsClassificationCode);
			// Same 0–2 mapping GetShippingModFromRadioButtons reads back.
			radioModFrete0.Active = _currentItem.TaxesBrazil.ShippingMod == 0;
			radioModFrete1.Active = _currentItem.TaxesBrazil.ShippingMod == 1;
			radioModFrete2.Active = _currentItem.TaxesBrazil.ShippingMod == 2;

			_entryIbsStateTaxRate.Text = _currentItem.TaxesBrazil.IbsStateRate.ToString();
			_entryIbsMunicipalTaxRate.Text = _currentItem.TaxesBrazil.IbsMunicipalityRate.ToString();
			_entryCbsFederalTaxRate.Text = _currentItem.TaxesBrazil.CbsFederalRate.ToString();
			_entryIsFederalTaxRate.Text = _currentItem.TaxesBrazil.IsFederalRate.ToString();

			// Runs CmbICMS_Changed with null arguments after every field is set, so whatever it
			// derives from the ICMS selection is recomputed for the loaded item.
			CmbICMS_Changed(null, null);
		}

		private void AddFracionatedEntry()
		{
			// The row is built once and reused by the handler below, which adds or removes this
			// same HBox.
			HBox hboxfracionated = new HBox();
			Label lblFractionated = new Label(Language.Translate(43475));
			txtMaxQuantityFractionated.WidthRequest = 50;
			txtMaxQuantityFractionated.Xalign = 1f;
			hboxfracionated.PackStart(lblFractionated, false, false, 3);
			hboxfracionated.PackStart(txtMaxQuantityFractionated, false, false, 3);

			// Each call subscribes another handler with its own row, so calling this more than
			// once would pack several rows.
			cmbItemType.Changed += (sender, e) =>
			{
				// Compares the combo's displayed text with a translation, so the match depends on
				// LoadItemTypes producing text that equals Language.Translate(32161).
				if (((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(32161)))
				{
					hbox5.PackEnd(hboxfracionated);
					hboxfracionated.ShowAll();
					// An empty maximum quantity gets 2 so the shown field starts with a value.
					if (string.IsNullOrEmpty(txtMaxQuantityFractionated.Text))
						txtMaxQuantityFractionated.Text = "2";
				}
				else
				{
					hbox5.Remove(hboxfracionated);
				}
			};
		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			// The serial port mapper is torn down and the spinner shown before the possibly slow
			// cache reload starts.
			SerialPortMapper.Destroy();
			ShowSpin();

			var bw = new System.ComponentModel.BackgroundWorker();

			bw.DoWork += (a, b) =>
			{
				// Only when reloadFlag is set are the four global item and barcode collections
				// emptied and reloaded through LoadListItemBE, with a generation-0 collection in
				// between.
				if (reloadFlag)
				{
					GlobalVars.GlobalListItemBE.Clear();
					GlobalVars.GlobalDictionaryItems.Clear();
					GlobalVars.GlobalListItemBarcodeBE.Clear();
					GlobalVars.GlobalDictionaryItemBarcodes.Clear();
					System.GC.Collect(0);
					GlobalVars.LoadListItemBE();
				}
			};

			bw.RunWorkerCompleted += (a, b) =>
			{
				// RunWorkerCompleted is not assumed to be on the GTK thread, so the spinner and
				// window are destroyed through Application.Invoke, which runs on the main loop.
				Application.Invoke((c, d) =>
				{
					DestroySpin();
					this.Destroy();
				});
			};

			bw.RunWorkerAsync();
		}

		public void CleanUp()
		{
			_duplicateSourceKeyId = "";
			txtBarcode.Text = "";
			txtDescription.Text = "";
			checkButtonDiscontinued.Active = false;
			checkButtonRequiresQuantity.Active = false;
			// Service tax defaults to checked only when the client country code is 55.
			chkServiceTax.Active = SolroMex.ClientCountryCode == 55;
			checkButtonQuantityFromBalance.Active = false;
			btnShowComplements.ToggleValue = false;
			btnShowComplements.Label = Language.Translate(352) + " (OFF)";
			// Row 0 exists only when the list has entries; an empty list gives -1, meaning no
			// selection.
			if (_taxList.Count > 0) cmbTax.Active = 0;
			else cmbTax.Active = -1;
			_tree.Active = -1;
			// Both unit combos share _unitList, so one count decides both.
			if (_unitList.Count > 0) { cmbUnitOfSale.Active = 0; cmbCapacityUnit.Active = 0; }
			else { cmbUnitOfSale.Active = -1; cmbCapacityUnit.Active = -1; }
			cmbItemType.Active = 0;
			cmbBarcodeType.Active = 0;
			comboShowStockWarning.Active = 0;
			comboAllowNegativeStock.Active = 0;
			txtRetailPrice1.Text = "0.00";
			txtRetailPrice2.Text = "0.00";
			txtRetailPrice3.Text = "0.00";
			txtRetailPrice4.Text = "0.00";
			txtRetailPrice5.Text = "0.00";
			txtPurchasePrice.Text = "0.00";
			txtPurchasePriceNoTax.Text = "0.00";
			txtPrice1.Text = "0.00";
			txtPrice2.Text = "0.00";
			txtPrice3.Text = "0.00";
			txtPrice4.Text = "0.00";
			txtPrice5.Text = "0.00";
			txtPrintOrder.Text = "";
			txtProductionPrinter.Text = "";
			chkReplacementItem.Active = false;
			checkButtonGroup.Active = true;
			checkButtonGroupOnAccount.Active = true;
			chkGroupOnOrders.Active = false;
			chkPrintLocalPrinter.Active = false;
			chkFollowItem.Active = false;
			chkFollowItem.Sensitive = false;
			checkbutton1.Active = false;
			checkbutton2.Active = false;
			checkbutton3.Active = false;
			checkbutton4.Active = false;
			checkbutton5.Active = false;
			checkbutton6.Active = false;
			checkbutton7.Active = false;
			checkbutton8.Active = false;
			checkbutton9.Active = false;
			checkbutton10.Active = false;
			checkbutton11.Active = false;
			checkbutton12.Active = false;
			checkbutton13.Active = false;
			checkbutton14.Active = false;
			checkbutton15.Active = false;
			checkbutton16.Active = false;
			checkbutton17.Active = false;
			checkbutton18.Active = false;
			checkbutton19.Active = false;
			checkbutton20.Active = false;
			txtCalories.Text = "";
			txtProteins.Text = "";
			txtFats.Text = "";
			txtCarbonHydrates.Text = "";
			txtPreparationTime.Text = "";
			txtKerbWeight.Text = "";
			txtImage.Text = "";
			txtVideo.Text = "";
			txtShortName1.Text = "";
			txtShortName2.Text = "";
			txtShortName3.Text = "";
			txtShortName4.Text = "";
			txtShortName5.Text = "";
			checkBoxAvailability1.Active = false;
			checkBoxAvailability2.Active = false;
			checkBoxAvailability3.Active = false;
			chkStockControl.Active = FlagSettingsManager.HasFlag(AdvancedFlags.StockControl);
			comboStockType.Active = 0;
			txtStock.Text = "";
			txtWarningStock.Text = "";
			txtRepositionStock.Text = "";
			txtStockLocation.Text = "";
			txtReplacementItem.Text = "";
			cmbWarehouses.Active = -1;
			txtSaleComission.Text = "";
			txtMaxComission.Text = "";
			txtObs.Buffer.Text = "";
			if (imageItem.Pixbuf != null)
			{
				imageItem.Pixbuf = null;
			}
			checkButtonAskingPrice.Active = true;
			chkNotMinConsumption.Active = false;
			chkIsResource.Active = false;
			ClearExtraFilds();
			// Grids get new empty lists instead of being cleared in place.
			dataGridItemComplements.ModifyList(new List<ItemBE>());
			dataGridItemEcoTax.ModifyList(new List<ItemComplementBE>());
			dataGridItemComposition.ModifyList(new List<ItemCompositionBE>());
			dataGridItemDosages.ModifyList(new List<ItemBE>());
			dataGridItemRations.ModifyList(new List<ItemBE>());
			_entryItemCompositionKeyId.Text = "";
			_entryItemCompositionDescription.Text = "";
			_entryItemCompositionQuantity.Text = "";
			entryCapacity.Text = "0.00";
			txtPercentageMargin1.Text = "0.00";
			txtPercentageMargin2.Text = "0.00";
			txtPercentageMargin3.Text = "0.00";
			txtPercentageMargin4.Text = "0.00";
			txtPercentageMargin5.Text = "0.00";
			// Brazilian widgets exist only for Brazil installs, so their reset is guarded.
			if (GlobalVars.GlobalIsBrazil)
			{
				CleanUpBrazilFields();
			}
			txtMaxQuantityFractionated.Text = "";
			comboVisibleOnFamiX.Active = 0;
			comboVisibleOnAutoPLU.Active = 0;
			comboVisibleOnDelivery.Active = 0;
			comboVisibleOnFamiN.Active = 0;
			comboVisibleOnMobile.Active = 0;
			comboVisibleOnOnlineShop.Active = 0;
			comboVisibleOnDigitalMenu.Active = 0;
			cmbAlternativeTax.Active = 0;
			_cmbBatch.Active = 0;
			_cmbSerialNumber.Active = 0;
			txtPLU.Text = "";
			_addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf("16x16.favorite.png");
			_itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), null);
			_serialNumberStockGridList.ModifyList(new List<RalnoRa.Entities.ItemSerialNumberStock>());
			_batchStockGridList.ModifyList(new List<RalnoRa.Entities.ItemBatchStock>());
			// Attribute data is reloaded last, after every widget has its default.
			LoadItemAttributes();
			LoadItemAttributesPrices();
		}

		private void CleanUpBrazilFields()
		{
			entryNcmCode.Text = "";
			comboCest.Clear();
			// The CEST frame is hidden along with clearing its combo.
			frameCest.Visible = false;
			txtICMS.Text = "0.00";
			txtFCP.Text = "0.00";
			txtFCPST.Text = "0.00";
			txtRedBC.Text = "0.00";
			txtMVASTT.Text = "0.00";
			txtRedBCST.Text = "0.00";
			txtICMSST.Text = "0.00";
			txtDif.Text = "0.00";
			txtCredSN.Text = "0.00";
			txtST.Text = "0.00";
			// PIS
			txtInPis.Text = "0.00";
			txtOutPis.Text = "0.00";
			// COFINS
			txtInCofins.Text = "0.00";
			txtOutCofins.Text = "0.00";

			txtBenefCode.Text = "";

			_entryIbsStateTaxRate.Text = "0.00";
			_entryIbsMunicipalTaxRate.Text = "0.00";
			_entryCbsFederalTaxRate.Text = "0.00";
			_entryIsFederalTaxRate.Text = "0.00";

			cmbICMS.Active = 0;
			cmbInPis.Active = 0;
			cmbOutPis.Active = 0;
			cmbInCofins.Active = 0;
			cmbOutCofins.Active = 0;

			// Row 0 here is the default text row CreateBrazilFiscalComboBox adds; the
			// classification combo is not emptied of rows already appended.
			_cmbIbsCbsCstCode.Active = 0;
			_cmbIbsCbsClassificationCode.Active = 0;
			_cmbIsCstCode.Active = 0;
			_cmbIsClassificationCode.Active = 0;

			// A new item starts with CFOP 5102 instead of an empty field.
			_entryCfopCode.Text = "5102";

			cmbISSCode.Active = 0;
			entryISSTax.Text = "";
			// ISS code, rate and hold flag reset together, matching how PopulateBrazilFiscalFields
			// shows a zero ISS code as row 0 and empty rate.
			holdISS.Active = false;
		}

		public void LoadTaxes()
		{
			_taxList = _taxCodeProvider.GetAll();
			// Entries read "Id-Description", for example Id 3 with description VAT gives "3-VAT";
			// _taxList order matches combo rows, which CleanUp relies on when choosing row 0.
			cmbTax.ModifyList(_taxList.Select(x => x.Id + "-" + x.Description).ToArray());
		}

		public void LoadBarcodeTypes()
		{
			cmbBarcodeType.ModifyList(GlobalVars.GlobalListItemBarcodeTypeBE.Select(x => x.Description).ToArray());
		}

		public void LoadUnits()
		{
			// LoadUnits and LoadCapacityUnits both overwrite _unitList from _unitControl, so the
			// field holds whichever ran last.
			_unitList = _unitControl.GetAll();
			cmbUnitOfSale.ModifyList(_unitList.Select(x => x.Description).ToArray());
		}

		public void LoadCapacityUnits()
		{
			_unitList = _unitControl.GetAll();
			cmbCapacityUnit.ModifyList(_unitList.Select(x => x.Description).ToArray());
		}

		public void LoadWarehouses()
		{
			var warehouseProvider = new RalnoRa.Data.WarehouseProvider();
			_warehouseList = warehouseProvider.GetList(true);
			// Entries are appended to whatever the combo already holds and row 0 is then selected;
			// _warehouseList[i] matches row i only if the combo started empty.
			for (int i = 0; i < _warehouseList.Count; i++)
			{
				cmbWarehouses.AppendText(_warehouseList[i].Description);
			}
			cmbWarehouses.Active = 0;
		}

		public void LoadItemTypes()
		{
			// The item type combo's rows feed the text check in AddFracionatedEntry's handler.
			cmbItemType.ModifyList(ItemTypeHelper.GetItemTypeNodes());
		}
	}
}
