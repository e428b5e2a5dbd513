/*
 * Edits the general configuration record in a full-screen settings window. The constructor calls
 * MyBuild to create and lay out the widgets and wire their events. It then copies values into them
 * from an XConfigBE loaded by XConfigMemoryHelper, from GDPR settings and from several GlobalVars
 * lists. OnButtonSaveClicked reverses that mapping and checks a few combinations. It then stores
 * the record together with the GDPR, payment, inbox and e-invoicing settings, refreshes the
 * GlobalVars copies and closes the window. Many combos hold a placeholder at index 0, so the list
 * item at position i sits at combo index i+1 on both load and save. Country code, licence modules,
 * database type and program type decide which widgets are packed, and the record itself is written
 * only by Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;

using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using XRest.UI_Forms;
using RalnoRa.Plugins;

namespace XRest{
	/// <summary>
	/// Undecorated top-level window that acts as a dialog over its parent, sized to a scaled
	/// 1024x768. Its state lives in _xconfig, the working copy that the widgets are loaded from and
	/// saved into. Most GlobalVars copies are refreshed at the end of a successful save, but
	/// service tax, salesman line, currency and service taxes id are set while the save is still
	/// running.
	/// </summary>
	public class XConfigUI : Gtk.Window{
		/// <summary>
		/// Working copy read by Get(IniFile.ConfigID). Two sub-dialogs receive it by ref.
		/// XConfigMemoryHelper.Save writes it, and GlobalVars.GlobalXConfigBE then receives a clone
		/// of it.
		/// </summary>
		private RalnoRa.Entities.XConfigBE _xconfig;
		/// <summary>
		/// Filled by ConfigProvider.Get in the constructor. Save copies chkRGPDActive into Active,
		/// and GlobalVars.GDPR is replaced only when ConfigProvider.Save of this object returns
		/// true.
		/// </summary>
		private GDPRSettings _GDPRSettings;
		/// <summary>
		/// Price table headers in the same order as the comboICPriceLine entries, so the combo
		/// index is an index into this list on both load and save. When the list is null the combo
		/// stays empty and save keeps the stored ICPriceLine.
		/// </summary>
		private List<PriceTable> _priceTableList;
		/// <summary>
		/// Field initializers run before the constructor body, so this list exists when MyBuild
		/// reorders it. ToList gives a separate list, so swapping entries here leaves AllShops
		/// untouched. The field is null when AllShops is null, and each combo index equals its list
		/// index.
		/// </summary>
		private readonly List<IOnlineShopClient> OnlineShopClients = RalnoRa.Entities.OnlineShop.AllShops?.Select(concrete => concrete.Value).ToList();
		/// <summary>
		/// Created in MyBuild only when the app is not a demo, the OnlineShopIntegration module is
		/// active and the client list is non-empty. The constructor and save repeat that test
		/// before they touch it.
		/// </summary>
		private Gtk.ComboBox cbOnlineShop;
		private RalnoRa.Data.XConfigMemoryHelper _XConfigMemoryHelper;

		/// <summary>
		/// The last focused widget whose exact runtime type ActivateKeyboard accepts; OpenKeyboard
		/// reads it. The field keeps its old value when focus moves to a widget of another type.
		/// </summary>
		private object currentFocusedObject;
		//Gets the user that is logged in to the system
		private UserBE _currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
		//List of ItemContractDocTypes
		private List<XConfigDocumentsTypesBE> listItemContractDocsTypes;

		/// <summary>
		/// MyBuild must run first because every later step uses the widgets it creates. MyBuild
		/// also wires the region, AO regime, sync type and auto-close handlers, and these fire
		/// while values are loaded below. For that reason the load sets each widget that drives
		/// another before it sets the widget being driven.
		/// </summary>
		public XConfigUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel) {
			this.parentForm = parent;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			this.MyBuild();

			//Events
			this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
			// The settings buttons open separate configuration windows; none of these handlers
			// calls the main save.
			buttonEmailServiceConfig.Clicked += HandleButton1709handleClicked;
			buttonWebServicesAT.Clicked += HandleWebServiceClicked;
			btContaPlusConfig.Clicked += HandleContaPlusClicked;
			btAutoUpdateConfig.Clicked += HandleAUConfig;
			buttonItemPriceTablePriorities.Clicked += OnButtonItemPriceTablePrioritiesClicked;
			buttonTaxFree.Clicked += ButtonTaxFree_Clicked;
			btnFeAgt.Clicked += ButtonElectronicInvoicing_Clicked;

			// Opens a file chooser whose choice lands in emailDayCloseScriptEntry; the path is
			// stored only when Save runs.
			emailDayCloseScriptButton.Clicked += OnButtonEmailDayCloseScriptClicked;
			
			// cbMBReference exists only when MyBuild found the MBReferenceService module active.
			// Because the handler is wired before the load, selecting the stored service below
			// runs cbMBReference_Changed and sets the button's sensitivity.
			if(cbMBReference != null) {
				cbMBReference.Changed += cbMBReference_Changed;
				btMBReference.Clicked += btMBReference_Clicked;
			}


			// An exception anywhere in the load is logged, and the remaining assignments are
			// skipped. The window still opens: widgets that were not reached keep their MyBuild
			// defaults, and the keyboard wiring after this block still runs.
			try {
				_XConfigMemoryHelper = new RalnoRa.Data.XConfigMemoryHelper();
				_xconfig = _XConfigMemoryHelper.Get(IniFile.ConfigID);
				_GDPRSettings = new GDPRSettings();
				new ConfigProvider().Get(_GDPRSettings);

				// Rebuilds the date from its year, month and day parts and parses it back, so the
				// time of day is dropped before the value reaches the date widget.
				// Convert.ToDateTime parses with the current culture.
				txtSessionDate.Value = System.Convert.ToDateTime(_xconfig.SessionDate.Year.ToString() + "-" + _xconfig.SessionDate.Month.ToString() + "-" + _xconfig.SessionDate.Day.ToString());
				txtOrderCounter.Text = _xconfig.OrderCounter.ToString();
				txtShiftCounter.Text = _xconfig.Shift.ToString();
				// Shown checked only when cashier close at day end is on and auto close is off.
				// With auto close on it is also disabled, matching what OnChkAutoCloseToggled
				// does.
				chkCashier.Active = _xconfig.CloseDayCashier && !_xconfig.AutoCloseSession;
				chkCashier.Sensitive = !_xconfig.AutoCloseSession;
				chkSendMail.Active = _xconfig.CloseDaySendEmail;
				chkResetOrderCounter.Active = _xconfig.ResetOrderCounter;

				chkMonday.Active = _xconfig.ClosedMondays;
				chkTuesday.Active = _xconfig.ClosedTuesdays;
				chkWednesday.Active = _xconfig.ClosedWednesdays;
				chkThursday.Active = _xconfig.ClosedThursdays;
				chkFriday.Active = _xconfig.ClosedFridays;
				chkSaturday.Active = _xconfig.ClosedSaturdays;
				chkSunday.Active = _xconfig.ClosedSundays;
				chkRGPDActive.Active = _GDPRSettings.Active;

				chkCustomerFieldsRequired.Active = _xconfig.CustomerFields;
				chkUserPasswordRequired.Active = _xconfig.UserPasswordRequired;
				chkChangeCustomerData.Active = _xconfig.ChangeCustomerData;

				chkSerieCardsOnly.Active = _xconfig.SerieCardsOnly;

				// A value of 0 means unset and is shown as an empty field. Save turns an empty or
				// non-numeric field back into 0 through TryParse, so 0 and "" round-trip.
				if(_xconfig.CloakIni == 0) {
					txtCloakRoomIni.Text = "";
				} else {
					txtCloakRoomIni.Text = _xconfig.CloakIni.ToString();
				}
				if(_xconfig.CloakEnd == 0) {
					txtCloakRoomEnd.Text = "";
				} else {
					txtCloakRoomEnd.Text = _xconfig.CloakEnd.ToString();
				}
				chkCancelRequestByBar.Active = _xconfig.CancelRequestByBar;

				// Two-decimal format using the current culture's separator. For example, 10 shows
				// as "10.00" or "10,00"; save reads the text back with
				// StringUtils.StringToDecimal.
				entryServiceTax.Text = _xconfig.ServiceTxtTax.ToString("0.00");
				chkSalesManLine.Active = _xconfig.SalesManLine;

				txtPrefixCode.Text = _xconfig.CardPrefix;
				txtSuffixCode.Text = _xconfig.ItemPrefix;

				chkTransactionHistory.Active = _xconfig.TransactionHistory;
				chkCustomerLineDiscount.Active = _xconfig.CustomerLineDiscount;
				chkHoldingTax.Active = _xconfig.HoldingTax;
				chkExclusiveBoards.Active = _xconfig.ExclusiveBoards;
				chkLockAfterSCONTA.Active = _xconfig.LockAfterSCONTA;
				chkPrintFreePass.Active = _xconfig.PrintFreePass;
				chbAllowCardReactivationOnDiscoP.Active = _xconfig.OtherConfigurations.AllowCardReactivationOnDiscoP;

				// Uses the same two-decimal format as the service tax. The box holding this entry
				// is packed only when CanUseSuggestedTip is set, but save reads the entry in every
				// case.
				entrySuggestedTip.Text = _xconfig.OtherConfigurations.SuggestedTipPercent.ToString("0.00");

				// Linear search for the stored document type Id. The combo index is index+1
				// because entry 0 is the placeholder added in MyBuild: a match at list[2] gives
				// Active 3. haveDoc is needed because when nothing matches, the loop leaves index
				// at Count.
				bool haveDoc = false;
				int index = 0;
				if(GlobalVars.GlobalListXConfigDocumentsTypes != null) {
					for(index = 0; index < GlobalVars.GlobalListXConfigDocumentsTypes.Count; index++) {
						if(_xconfig.ICDocumentTypeId == GlobalVars.GlobalListXConfigDocumentsTypes[index].Id) {
							haveDoc = true;
							break;
						}
					}
				}
				if(haveDoc) {
					comboICDocumentType.Active = index + 1;
				} else {
					comboICDocumentType.Active = 0;
				}
				// Resets the flag and the index and repeats the same placeholder-offset search for
				// the default payment type; no match selects the placeholder, and save then stores
				// 0.
				haveDoc = false;
				index = 0;
				if(GlobalVars.GlobalListPaymentType != null) {
					for(index = 0; index < GlobalVars.GlobalListPaymentType.Count; index++) {
						if(_xconfig.ICPaymentTypeId == GlobalVars.GlobalListPaymentType[index].Id) {
							haveDoc = true;
							break;
						}
					}
				}
				if(haveDoc) {
					comboICDefaultPaymentType.Active = index + 1;
				} else {
					comboICDefaultPaymentType.Active = 0;
				}
				
				// These two values come from global config objects rather than _xconfig, and save
				// writes them through ConfigProvider separately.
				chkPaymentConfig.Active = GlobalVars.GlobalPaymentConfigBE.AccumulateValue;
				chkPrintByFiles.Active = _xconfig.PrintByFiles;
				chkInboxConfig.Active = GlobalVars.GlobalInboxConfigBE.ActivateInbox;
				chkQRcodePrinting.Active = _xconfig.OtherConfigurations.PrintQRCode;
				chkManualMovementsCashier.Active = _xconfig.ManualMovementsCashier;
				chkPosUsesPermissionGroups.Active = _xconfig.OtherConfigurations.PosUsesPermissionGroups;
				chkAllowSalesWithEcotax.Active = _xconfig.OtherConfigurations.AllowSalesWithEcoTax;
				// Setting Active to true fires OnChkAutoCloseToggled, which was wired at the end
				// of MyBuild and runs only when the value changes. That handler can show a message
				// and clear the box when a business account uses daily sessions, so the branch
				// below reads the checkbox after the handler has run.
				chkAutoClose.Active = _xconfig.AutoCloseSession;
				if(chkAutoClose.Active) {
					comboBoxAutoCloseTime.Sensitive = true;
					comboBoxAutoCloseTime2.Sensitive = true;
					// The hour and minute combos list 00..23 and 00..59, so each index equals its
					// value: a stored 22:30 selects hour index 22 and minute index 30.
					comboBoxAutoCloseTime.Active = _xconfig.AutoCloseTime.Hour;
					comboBoxAutoCloseTime2.Active = _xconfig.AutoCloseTime.Minute;
				} else {
					comboBoxAutoCloseTime.Sensitive = false;
					// -1 leaves no selection. Save refuses this state while auto close is checked.
					comboBoxAutoCloseTime.Active = -1;
					comboBoxAutoCloseTime2.Sensitive = false;
					comboBoxAutoCloseTime2.Active = -1;
				}
				// The taxes feed cboxServiceTaxesId in the order GetAll returns them.
				var taxesList = new RalnoRa.Data.TaxProvider().GetAll();


				if(taxesList != null) {
					foreach(var tax in taxesList) { 
						// Produces text such as "ID2: Desc (23,00)". The tax is formatted with two
						// decimals and any dot is replaced by a comma.
						cboxServiceTaxesId.AppendText("ID" + tax.Id.ToString() + ": " + tax.Description + " (" + (tax.Tax).ToString("0.00").Replace(".", ",") + ")");
					}
					// The mapping goes by position, not by tax Id. A ServiceTxTaxesId of 3 selects
					// index 2, the third tax returned by GetAll. Save adds 1 back, so no selection
					// (-1) is stored as 0.
					cboxServiceTaxesId.Active = _xconfig.ServiceTxTaxesId - 1;
				} else {
					cboxServiceTaxesId.Active = -1;
				}

				chkDeliveryServiceTax.Active = _xconfig.DeliveryServiceTax;
				chkServiceTaxAfterDiscount.Active = _xconfig.ServiceTaxAfterDiscount;
				chkUsingServiceTax.Active = _xconfig.UsingServiceTax;
				chkServiceTaxType.Active = _xconfig.ServiceTaxType;

				// 1 selects the normal rule and 2 the restricted rule; any other stored value
				// selects the product rule. Save writes 3 for the product rule, so an unexpected
				// stored value becomes 3 after the next save.
				if(_xconfig.ServiceTaxRule == 1) {
					rdbServiceRuleNormal.Active = true;
				} else if(_xconfig.ServiceTaxRule == 2) {
					rdbServiceRuleRestrict.Active = true;
				} else {
					rdbServiceRuleProduct.Active = true;
				}

				//Currency
				cbxCurrency.AppendText(GlobalVars.GlobalCurrency.Description);
				// cbxCurrency holds only the entry appended above, so index 0 is its sole choice.
				cbxCurrency.Active = 0;
				// Entry 0 of cbxSecoundCurrency is the placeholder appended in MyBuild, so list
				// item i sits at combo index i+1: a match at i=0 selects 1. With no match the
				// placeholder stays selected, and save then stores 0.
				for(int i = 0; i < GlobalVars.GlobalCurrencyList.Count; i++) {
					cbxSecoundCurrency.AppendText(GlobalVars.GlobalCurrencyList[i].Description);
					if(_xconfig.SecoundDefaultCurrency == GlobalVars.GlobalCurrencyList[i].Id) {
						cbxSecoundCurrency.Active = i + 1;
					}
				}

				// The combo order equals GlobalListRegions order. CmbTaxRegion_Changed and save
				// both index the list directly with cmbTaxRegion.Active. Each entry reads "[KeyId]
				// Description (CountryDescriptionHolder)".
				for(int i = 0; i < GlobalVars.GlobalListRegions.Count; i++) {
					cmbTaxRegion.AppendText("[" + GlobalVars.GlobalListRegions[i].KeyId + "] " + GlobalVars.GlobalListRegions[i].Description + " (" + GlobalVars.GlobalListRegions[i].CountryDescriptionHolder + ")");
				}

				// FindIndex returns -1 when no header matches ICPriceLine. That leaves nothing
				// selected, and save then keeps the stored ICPriceLine.
				_priceTableList = new RalnoRa.Business.PriceTableManager().GetAllPriceTableHeadersList(false);
				if(_priceTableList != null) {
					for(int i = 0; i < _priceTableList.Count; i++) {
						comboICPriceLine.AppendText(_priceTableList[i].Description);
					}
					comboICPriceLine.Active = _priceTableList.FindIndex(x => x.Id == _xconfig.ICPriceLine);
				}

				// Setting cmbTaxRegion.Active fires CmbTaxRegion_Changed, which moves
				// cmbTaxCountryRegion to match the region KeyId. A RegionId of 0 or less, or an Id
				// not in the list, selects the first region.
				if(_xconfig.RegionId <= 0) {
					cmbTaxRegion.Active = 0;
				} else {
					XConfigRegionBE selectedRegion = GlobalVars.GlobalListRegions.SingleOrDefault(o => o.Id == _xconfig.RegionId);
					if(selectedRegion != null) {
						cmbTaxRegion.Active = GlobalVars.GlobalListRegions.IndexOf(selectedRegion);
						if(cmbTaxRegion.Active < 0) {
							cmbTaxRegion.Active = 0;
						}
					} else {
						cmbTaxRegion.Active = 0;
					}
				}

				// Runs after the region so that the stored TaxCountryRegion overrides whatever
				// CmbTaxRegion_Changed chose. The indices match the fixed item order in MyBuild
				// and the save switch. An unknown code selects 0 and is saved back as "PT".
				switch(_xconfig.TaxCountryRegion) {
					case "PT":
						cmbTaxCountryRegion.Active = 0;
						break;

					case "PT-MA":
						cmbTaxCountryRegion.Active = 1;
						break;

					case "PT-AC":
						cmbTaxCountryRegion.Active = 2;
						break;

					default:
						cmbTaxCountryRegion.Active = 0;
						break;
				}

				// Setting Active fires CmbAOTaxRegime_Changed, which writes a default into
				// txtDedutibleTax. The next statement then overwrites it, so this order keeps the
				// stored deductible value.
				cmbAOTaxRegime.Active = (int)_xconfig.OtherConfigurations.AOTaxRegime;

				txtDedutibleTax.Text = _xconfig.OtherConfigurations.DeductibleTax.ToString();

				chkAOIncludeYearInDocIdentifier.Active = _xconfig.OtherConfigurations.AO_IncludeYearInDocIdentifiers;

				// false maps to index 0 and true to index 1, matching the two fixed items in
				// MyBuild; save tests Active == 1.
				cbCashVatRegime.Active = _xconfig.CashVatRegime ? 1 : 0;
				
				//MB Reference Service
				if(cbMBReference != null && !String.IsNullOrEmpty(_xconfig.OtherConfigurations.MBReferenceServiceId) && GlobalVars.GlobalListMBReferenceService != null && GlobalVars.GlobalListMBReferenceService.Count > 0) {
					// Looks up the stored service by ServiceId; +1 skips the "Nenhum" entry at
					// index 0. A service that is not found leaves index 0 selected, and save then
					// clears the Id.
					var service = GlobalVars.GlobalListMBReferenceService.FirstOrDefault(x => x.ServiceId == _xconfig.OtherConfigurations.MBReferenceServiceId);
					if(service != null) {
						cbMBReference.Active = GlobalVars.GlobalListMBReferenceService.IndexOf(service) + 1;
					}
				}
				
				// Same condition MyBuild used to create cbOnlineShop. There is no placeholder
				// offset here. When no client matches, the Dummy entry that MyBuild moved to index
				// 0 stays selected.
				if(!SolroMex.IsDemo && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.OnlineShopIntegration) && OnlineShopClients != null && OnlineShopClients.Any()) {
					var service = OnlineShopClients.FirstOrDefault(x => x.ServiceId == _xconfig.OtherConfigurations.OnlineShopId);
					if(service != null) {
						cbOnlineShop.Active = OnlineShopClients.IndexOf(service);
					}
				}
				
				// Fires OnComboBoxSyncTypeChanged, which enables the IP and port options only for
				// sync type 0.
				comboSyncType.Active = _xconfig.OtherConfigurations.SyncType;
				// Selects the row equal to the stored IP, or the first row when the IP is empty or
				// absent.
				SetCurrentIp(_xconfig.OtherConfigurations.DefaultNetworkIP);
				entrySyncPort.Text = _xconfig.OtherConfigurations.DefaultNetworkPort.ToString();
				// Casts the enum to an index; comboConfigPriorities has two entries, and save
				// casts the index back.
				comboConfigPriorities.Active = (int)_xconfig.OtherConfigurations.ConfigPriority;
				chkCalculateItemAveragePriceByComposition.Active = _xconfig.OtherConfigurations.CalculateItemAveragePriceByComposition;


				// The combo exists only with ContractsPlugin. -1 leaves nothing selected when the
				// filtered list is null or lacks the stored KeyId.
				if(ItemContractDocumentsType != null) {
					ItemContractDocumentsType.Active = listItemContractDocsTypes != null ? listItemContractDocsTypes.FindIndex(x => x.KeyId == _xconfig.OtherConfigurations.ItemContractDocumentType) : - 1;
				}

				// Read from GlobalVars.GlobalXConfigBE rather than _xconfig, while save writes it
				// into _xconfig.
				emailDayCloseScriptEntry.Text = GlobalVars.GlobalXConfigBE.OtherConfigurations.EmailDayCloseScriptFilePath;

			} catch(Exception ex) {
				Log.Write(ex);
			}
			//Events to make that the respective keyboard gets activated

			keyboardButton.Sensitive = false;
			keyboardButton.Clicked += OpenKeyboard;
			// The composite widgets expose their inner entries (CurrentEntry, EntryDay and so on).
			// Focus lands on those inner entries, so the hooks are attached there.
			txtOrderCounter.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtPrefixCode.FocusInEvent += ActivateKeyboard;
			txtSessionDate.EntryDay.FocusInEvent += ActivateKeyboard;
			txtSessionDate.EntryMonth.FocusInEvent += ActivateKeyboard;
			txtSessionDate.EntryYear.FocusInEvent += ActivateKeyboard;
			txtShiftCounter.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtSuffixCode.FocusInEvent += ActivateKeyboard;
			entryServiceTax.FocusInEvent += ActivateKeyboard;
			entrySuggestedTip.FocusInEvent += ActivateKeyboard;
			txtCloakRoomIni.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtCloakRoomEnd.CurrentEntry.FocusInEvent += ActivateKeyboard;
			entrySyncPort.FocusInEvent += ActivateKeyboard;
			emailDayCloseScriptEntry.FocusInEvent += ActivateKeyboard;
			//Fullscreen mode if configured
			if(IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN") {
				this.Fullscreen();
			}
		}

		#region Callbacks

		/// <summary>
		/// Combo index 0 is "Nenhum", so the chosen service is list[Active - 1]. The bounds test
		/// keeps that index in range, and only a service reporting NeedsConfiguration opens its
		/// dialog.
		/// </summary>
		void btMBReference_Clicked(XDctrButtonWT button) {
			if(cbMBReference.Active > 0 && cbMBReference.Active <= GlobalVars.GlobalListMBReferenceService.Count && GlobalVars.GlobalListMBReferenceService[cbMBReference.Active - 1].NeedsConfiguration) {
				GlobalVars.GlobalListMBReferenceService[cbMBReference.Active - 1].ShowConfiguration(this);
			}
		}

		/// <summary>
		/// Applies the same index rule as btMBReference_Clicked to decide the button's sensitivity.
		/// The sender test limits this to cbMBReference.
		/// </summary>
		void cbMBReference_Changed(object sender, EventArgs e) {
			if(sender != null && sender == cbMBReference) {
				if(cbMBReference.Active > 0 && cbMBReference.Active <= GlobalVars.GlobalListMBReferenceService.Count && GlobalVars.GlobalListMBReferenceService[cbMBReference.Active - 1].NeedsConfiguration) {
					btMBReference.Sensitive = true;
				} else {
					btMBReference.Sensitive = false;
				}
			}
		}

		void HandleAUConfig(XDctrButtonWT button){
			// Passes _xconfig by ref, so any object the dialog assigns replaces the window's
			// working copy. Changes reach storage only through Save.
			new AutoUpdateConfigurationUI(this, ref _xconfig);
		}
		
		void HandleWebServiceClicked(XDctrButtonWT button) {
			// Same by-ref sharing of _xconfig as the auto-update dialog.
			new ATWebServiceConfigurationUI(this, ref _xconfig);
		}

		void HandleContaPlusClicked(XDctrButtonWT button){
			// Unlike the two dialogs above, this one receives no reference to _xconfig.
			new ContaPlusGeneralConfigUI(this);
		}

		private Gtk.Fixed fix;		
		private Gtk.VBox vbox5;
		private Gtk.HBox hbox2;
		private Gtk.VBox vbox2;
		private NotebookXD notebook1;
		private Gtk.VBox vbox10;
		private Gtk.HBox hbox3;
		private Gtk.Label labelWorkingDate;
		private XDctrDateWT txtSessionDate;
		private Gtk.HBox hbox21;
		private Gtk.HBox hbox22;
		private Gtk.Label labelTaxCountryRegion;
		/// <summary>
		/// Its Changed handler, wired in MyBuild, keeps cmbTaxCountryRegion in step with the chosen
		/// region.
		/// </summary>
		private Gtk.ComboBox cmbTaxRegion;
		/// <summary>
		/// Three fixed items; indices 0, 1 and 2 map to "PT", "PT-MA" and "PT-AC" on load and save.
		/// </summary>
		private Gtk.ComboBox cmbTaxCountryRegion;
		private Gtk.ComboBox cmbAOTaxRegime;
		private Gtk.CheckButton chkAOIncludeYearInDocIdentifier;
		private EntryXD txtDedutibleTax;
		private NotebookXD notebook2;
		private Gtk.VBox vbox3;
		private Gtk.HBox hbox6;
		private Gtk.Label labelOrders;
		private XDctrNumbersWT txtOrderCounter;
		private Gtk.HBox hbox7;
		private Gtk.Label labelShift;
		private XDctrNumbersWT txtShiftCounter;
		private NotebookXD notebook3;
		private Gtk.HBox hbox10;
		private Gtk.VBox vbox4;
		private NotebookXD notebook4;
		private Gtk.HBox hbox11;
		private Gtk.VBox vbox8;
		private Gtk.CheckButton chkRGPDActive;
		private Gtk.CheckButton chkCustomerFieldsRequired;
		private Gtk.CheckButton chkChangeCustomerData;
		private Gtk.CheckButton chkUserPasswordRequired;
		private Gtk.CheckButton chkSalesManLine;
		private Gtk.HBox hbox9;
		private Gtk.Label labelCardPrefix;
		private Gtk.Entry txtPrefixCode;
		private Gtk.HBox hbox13;
		private Gtk.Label labelCardSuffix;
		private Gtk.Entry txtSuffixCode;
		private Gtk.CheckButton chkTransactionHistory;
		private Gtk.CheckButton chkCustomerLineDiscount;
		private Gtk.VBox vbox6;
		private NotebookXD notebook5;
		private Gtk.VBox vbox7;
		private Gtk.CheckButton chkCashier;
		private Gtk.HBox hbox1;
		private Gtk.CheckButton chkAutoClose;
		/// <summary>
		/// Hour picker. The item index equals the hour, and -1 means no time chosen.
		/// </summary>
		private ComboBoxXD comboBoxAutoCloseTime;
		private ComboBoxXD comboBoxAutoCloseTime2;
		private Gtk.CheckButton chkSendMail;
		private Gtk.CheckButton chkResetOrderCounter;
		private Gtk.HBox hbox14;
		private XDctrButtonWT buttonEmailServiceConfig;
		private Gtk.Entry emailDayCloseScriptEntry;
		private XDctrButtonWT emailDayCloseScriptButton;
		private NotebookXD notebook6;
		private Gtk.Table table2;
		private Gtk.CheckButton chkFriday;
		private Gtk.CheckButton chkMonday;
		private Gtk.CheckButton chkSaturday;
		private Gtk.CheckButton chkSunday;
		private Gtk.CheckButton chkThursday;
		private Gtk.CheckButton chkTuesday;
		private Gtk.CheckButton chkWednesday;
		private NotebookXD notebook7;
		private Gtk.HBox hbox15;
		private Gtk.VBox vbox9;
		private Gtk.HBox hbox16;
		private Gtk.Label lbServiceTax;
		private Gtk.Entry entryServiceTax;
		private EntryXD entrySuggestedTip;
		private NotebookXD notebook8;
		private Gtk.VBox vbox1;
		private Gtk.CheckButton chkSerieCardsOnly;
		private Gtk.CheckButton chbAllowCardReactivationOnDiscoP;
		private Gtk.HBox hbox17;
		private Gtk.Label lblCloakRoomIni;
		private XDctrNumbersWT txtCloakRoomIni;
		private Gtk.Label lblCloakRoomEnd;
		private XDctrNumbersWT txtCloakRoomEnd;
		private Gtk.CheckButton chkCancelRequestByBar;
		private Gtk.HBox hbox26;
		private XDctrButtonWT keyboardButton;
		private Gtk.Fixed fixed3;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonSave;
		private Gtk.CheckButton chkHoldingTax;
		private Gtk.CheckButton chkExclusiveBoards;
		private Gtk.CheckButton chkLockAfterSCONTA;
		private XDctrButtonWT buttonAirMenuConfig;
		private XDctrButtonWT buttonDralanoConfig;
		private XDctrButtonWT buttonItemPriceTablePriorities;
		private XDctrButtonWT buttonTaxFree;
		private Gtk.Label lbCurrency;
		private Gtk.ComboBox cbxCurrency;
		private Gtk.Label lbSecoundCurrency;
		/// <summary>
		/// Entry 0 is a placeholder meaning no second currency.
		/// </summary>
		private Gtk.ComboBox cbxSecoundCurrency;
		private Gtk.Window parentForm;
		private XDctrButtonWT buttonWebServicesAT;

		private XDctrButtonWT btAutoUpdateConfig;
		private XDctrButtonWT btContaPlusConfig;
		private XDctrButtonWT btnFeAgt;

		private Gtk.Label lbCashVatRegime;
		private Gtk.ComboBox cbCashVatRegime;
		/// <summary>
		/// Index + 1 is what save stores as ServiceTxTaxesId.
		/// </summary>
		private Gtk.ComboBox cboxServiceTaxesId;
		private Gtk.CheckButton chkUsingServiceTax;
		private Gtk.CheckButton chkServiceTaxType;
		private Gtk.CheckButton chkDeliveryServiceTax;
		private Gtk.CheckButton chkServiceTaxAfterDiscount;
		/// <summary>
		/// The other two rule radios join this button's group, so exactly one of the three is
		/// active.
		/// </summary>
		private Gtk.RadioButton rdbServiceRuleNormal;
		private Gtk.RadioButton rdbServiceRuleRestrict;
		private Gtk.RadioButton rdbServiceRuleProduct;

		//Sync
		private NotebookXD notebookOtherconfigs;
		private NotebookXD notebookSync;
		private Gtk.VBox vboxSync;
		private Gtk.Label labelSyncType;
		private Gtk.ComboBox comboSyncType;
		private Gtk.VBox vboxSyncOptions;
		private Gtk.Label labelSyncIP;
		/// <summary>
		/// Its model holds the strings from NetworkSyncUtils.GetNetworkIPList. Save stores
		/// ActiveText.
		/// </summary>
		private Gtk.ComboBox comboSyncIP;
		private Gtk.Label labelSyncPort;
		private EntryXD entrySyncPort;

		//E-Invoicing
		private NotebookXD notebookEInvoicing;
		private Gtk.VBox vboxEInvoicing;
		private Gtk.CheckButton chkEInvoicingSendEmail;
		private Gtk.CheckButton chkEInvoicingSendSMS;

		//Other Configurations
		private Gtk.CheckButton chkPaymentConfig;
		private Gtk.CheckButton chkPrintByFiles;
		private Gtk.CheckButton chkCalculateItemAveragePriceByComposition;
		private Gtk.CheckButton chkManualMovementsCashier;
		private Gtk.CheckButton chkInboxConfig;
		private Gtk.CheckButton chkQRcodePrinting;
		private Gtk.CheckButton chkPrintFreePass;
		private Gtk.CheckButton chkPosUsesPermissionGroups;
		private Gtk.CheckButton chkAllowSalesWithEcotax;
		
		//Internal Consumption:
		private NotebookXD notebookInternalConsumption;
		private Gtk.Label labelICDocumentType;
		private Gtk.ComboBox comboICDocumentType;
		private Gtk.Label labelICPriceLine;
		/// <summary>
		/// No placeholder entry; its index points straight into _priceTableList.
		/// </summary>
		private Gtk.ComboBox comboICPriceLine;
		private Gtk.Label labelICDefaultPaymentType;
		private Gtk.ComboBox comboICDefaultPaymentType;
		
		//Config Priorities
		private Gtk.Label labelConfigPriorities;
		private Gtk.ComboBox comboConfigPriorities;
		
		//ContractsConfiguration
		private Gtk.ComboBox ItemContractDocumentsType;
		
		protected void OnButtonAirMenuConfigClicked(XDctrButtonWT button) {
			// Opened non-modally; this window does not wait for it.
			XConfigAirMenuUI airMenu = new XConfigAirMenuUI(this);
			airMenu.ShowAll();
		}

		protected void OnButtonDralanoConfigClicked(XDctrButtonWT button) {
			DralanoConfigUI dralano = new DralanoConfigUI(this);
			dralano.ShowAll();
		}

		#region MB Reference Service
		/// <summary>
		/// Created only when the MBReferenceService module is active. Other code tests it for null
		/// before use.
		/// </summary>
		private Gtk.ComboBox cbMBReference;
		private XDctrButtonWT btMBReference;
		#endregion

		/// <summary>
		/// Builds the widget tree: a fixed background, then vbox5 holding a scrolled hbox2 and a
		/// bottom button bar. hbox2 has a left column (vbox2: general, counters, options, internal
		/// consumption) and a right column (vbox6: day close, closed days, service tax, restaurant
		/// options, other configurations, sync, e-invoicing). Country, module, database and program
		/// checks decide what is packed. Most widgets are created regardless, so load and save can
		/// read them even when hidden. The method ends by showing the tree and wiring the remaining
		/// handlers.
		/// </summary>
		private void MyBuild() {
			this.Name = "XRest.XConfigGeneralDG";
			this.Title = string.Format(Language.Translate(1009));
			this.Resizable = false;
			this.AllowGrow = false;
			this.Decorated = false;

			// ViewUtils scales the 1024x768 design size to the current screen.
			this.WidthRequest = ViewUtils.scale(1024);
			this.HeightRequest = ViewUtils.scaleHeight(768);

			//fixed
			fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			this.Add(fix);

			//vbox5
			vbox5 = new Gtk.VBox();
			vbox5.Name = "vbox5";
			vbox5.Spacing = 6;
			vbox5.BorderWidth = ((uint)(6));
			vbox5.WidthRequest = ViewUtils.scale(1024);
			vbox5.HeightRequest = ViewUtils.scaleHeight(768);
			// The second assignment, 15, is the border width in effect.
			vbox5.BorderWidth = ((uint)(15));

			//hbox2
			hbox2 = new Gtk.HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;

			//vbox2
			vbox2 = new Gtk.VBox();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;

			//notebook1
			notebook1 = new NotebookXD();
			notebook1.Name = "notebook1";

			//vbox10
			Gtk.HBox mainHBox1 = new HBox(false, 6);
			vbox10 = new Gtk.VBox();
			vbox10.Name = "vbox10";
			vbox10.Spacing = 6;
			// mainHBox1 becomes the content of notebook1's tab further down.
			mainHBox1.PackStart(vbox10, true, true, 0);

			//hbox3
			hbox3 = new Gtk.HBox();
			hbox3.Name = "hbox3";
			hbox3.Spacing = 6;
			//labelWorkingDate
			this.labelWorkingDate = new Gtk.Label();
			this.labelWorkingDate.WidthRequest = 140;
			this.labelWorkingDate.Name = "labelWorkingDate";
			this.labelWorkingDate.Xalign = 0F;
			this.labelWorkingDate.LabelProp = string.Format(Language.Translate(4002));
			this.hbox3.Add(this.labelWorkingDate);
			// Packing properties are set through the BoxChild after Add. Expand and Fill false
			// keep the label at its requested width.
			Gtk.Box.BoxChild w588 = ((Gtk.Box.BoxChild)(this.hbox3[this.labelWorkingDate]));
			w588.Position = 0;
			w588.Expand = false;
			w588.Fill = false;

			//txtSessionDate
			this.txtSessionDate = new XDctrDateWT();
			this.hbox3.Add(this.txtSessionDate);
			Gtk.Box.BoxChild w589 = ((Gtk.Box.BoxChild)(this.hbox3[this.txtSessionDate]));
			w589.Position = 1;
			w589.Expand = true;
			w589.Fill = true;
			vbox10.Add(hbox3);
			Gtk.Box.BoxChild hbox3Child = (Gtk.Box.BoxChild)vbox10[hbox3];
			hbox3Child.Position = 0;
			hbox3Child.Expand = true;
			hbox3Child.Fill = true;

//Tax Country Region
			this.hbox21 = new Gtk.HBox();
			this.hbox21.Name = "hbox21";
			this.hbox21.Spacing = 6;

			this.labelTaxCountryRegion = new Gtk.Label();
			this.labelTaxCountryRegion.WidthRequest = 140;
			this.labelTaxCountryRegion.Name = "labelTaxCountryRegion";
			this.labelTaxCountryRegion.Xalign = 0F;
			this.labelTaxCountryRegion.LabelProp = string.Format(RalnoRa.Utils.Localization.Language.Translate(12329));
			this.hbox21.PackStart(this.labelTaxCountryRegion, false, false, 0);

			this.cmbTaxRegion = Gtk.ComboBox.NewText();
			this.cmbTaxRegion.WidthRequest = 150;
			this.cmbTaxRegion.Name = "TaxCountryRegionCmbEntry";
            // Wired before the constructor loads values, so restoring RegionId also updates
            // cmbTaxCountryRegion.
            cmbTaxRegion.Changed += CmbTaxRegion_Changed;
            this.hbox21.PackStart(this.cmbTaxRegion, false, false, 0);
			vbox10.PackStart(this.hbox21, true, true, 0);
			Gtk.Label label = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(40534));
			label.Xalign = 0F;
			label.WidthRequest = 140;
			// The order of these three items is the index mapping used by the constructor switch,
			// the save switch and CmbTaxRegion_Changed.
			this.cmbTaxCountryRegion = new Gtk.ComboBox(new string[] {
				"[PT] Continente",  "[PT-MA] Madeira", "[PT-AC] Açores" });
			this.cmbTaxCountryRegion.WidthRequest = 150;
			Gtk.HBox hbox = new Gtk.HBox();
			hbox.Spacing = 6;
			hbox.PackStart(label, false, false, 0);
			hbox.PackStart(this.cmbTaxCountryRegion, false, false, 0);

			// Packed only for Portugal, but always created, so save still writes TaxCountryRegion
			// from it for other countries.
			if(RalnoRa.Utils.SolroMex.ClientCountryCode == (int)CountryCode.Portugal) {
				this.vbox10.PackStart(hbox, true, true, 0);
			}

			Gtk.Label lbAOTaxRegime = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(41988));
			lbAOTaxRegime.WidthRequest = 140;
			lbAOTaxRegime.Xalign = 0;
			lbAOTaxRegime.Name = "lbAOTaxRegime";

			cmbAOTaxRegime = Gtk.ComboBox.NewText();
			cmbAOTaxRegime.WidthRequest = 104;
			// Names are appended in Enum.GetValues order. Load and save convert between the enum
			// and the index with plain casts, so each name's combo position must equal its
			// underlying value.
			RalnoRa.Utils.EnumTypeConverter enumConverter = new RalnoRa.Utils.EnumTypeConverter(typeof(RalnoRa.Utils.AOTaxRegime));
			foreach (RalnoRa.Utils.AOTaxRegime reg in Enum.GetValues(typeof(RalnoRa.Utils.AOTaxRegime))) {
				this.cmbAOTaxRegime.AppendText(enumConverter.GetDisplayName(reg));
			}
			// Picking a regime prefills txtDedutibleTax through CmbAOTaxRegime_Changed.
			cmbAOTaxRegime.Changed += CmbAOTaxRegime_Changed;

			txtDedutibleTax = new EntryXD();
			txtDedutibleTax.HasFrame = true;
			txtDedutibleTax.Format = EntryXD.FormatType.Decimal;
			txtDedutibleTax.WidthRequest = 40;
			HBox regimeAndValue = new HBox();
			regimeAndValue.Spacing = 6;
			regimeAndValue.PackStart(lbAOTaxRegime, false, false, 0);
			regimeAndValue.PackStart(cmbAOTaxRegime, false, false, 0);
			regimeAndValue.PackStart(txtDedutibleTax, false, false, 0);
			chkAOIncludeYearInDocIdentifier = new CheckButton(RalnoRa.Utils.Localization.Language.Translate(41989));

			// The AO regime row and the year checkbox are shown only for Angola. Save reads both
			// in every case.
			if(RalnoRa.Utils.SolroMex.ClientCountryCode == (int)CountryCode.Angola) {
				this.vbox10.PackStart (regimeAndValue, true, true,0);
				this.vbox10.PackStart (chkAOIncludeYearInDocIdentifier, true, true, 0);
			}
			// Wraps mainHBox1 in a tab titled by translation 4001.
			notebook1.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(4001), null, mainHBox1);
			this.vbox2.Add(notebook1);
			Gtk.Box.BoxChild w499 = ((Gtk.Box.BoxChild)(this.vbox2[notebook1]));
			w499.Position = 0;
			w499.Expand = false;
			w499.Fill = false;

			this.hbox22 = new Gtk.HBox();
			this.hbox22.Name = "hbox22";
			this.hbox22.Spacing = 6;

			//lbCurrency
			this.lbCurrency = new Gtk.Label();
			this.lbCurrency.WidthRequest = 140;
			this.lbCurrency.Name = "lbCurrency";
			this.lbCurrency.Xalign = 0F;
			this.lbCurrency.LabelProp = Language.Translate(14011);
			this.hbox22.PackStart(this.lbCurrency, false, false, 0);

			//cbxCurrency
			this.cbxCurrency = Gtk.ComboBox.NewText();
			this.cbxCurrency.WidthRequest = 150;
			this.cbxCurrency.HeightRequest = 25;
			this.cbxCurrency.Name = "cbxCurrency";
			this.hbox22.PackStart(this.cbxCurrency, false, false, 0);
			vbox10.PackStart(this.hbox22, true, true, 0);


			Gtk.HBox hboxSecoundCurrency = new Gtk.HBox();
			hboxSecoundCurrency.Spacing = (6);
			this.lbSecoundCurrency = new Gtk.Label(Language.Translate(15058));
			this.lbSecoundCurrency.WidthRequest = 140;
			this.lbSecoundCurrency.Xalign = 0F;
			this.cbxSecoundCurrency = Gtk.ComboBox.NewText();
			this.cbxSecoundCurrency.WidthRequest = 150;
			this.cbxSecoundCurrency.HeightRequest = 25;
			// Placeholder at index 0, so currency list items start at combo index 1.
			this.cbxSecoundCurrency.AppendText(Language.Translate(12333));
			this.cbxSecoundCurrency.Active = 0;

			hboxSecoundCurrency.PackStart(this.lbSecoundCurrency, false, false, 0);
			hboxSecoundCurrency.PackStart(this.cbxSecoundCurrency, false, false, 0);
			vbox10.PackStart(hboxSecoundCurrency, true, true, 0);

//Cash VAT Regime
			Gtk.HBox hboxCashVatRegime = new Gtk.HBox();
			hboxCashVatRegime.Spacing = (6);
			this.lbCashVatRegime = new Gtk.Label(Language.Translate(14211));
			this.lbCashVatRegime.WidthRequest = 140;
			this.lbCashVatRegime.Name = "labelCashVatRegime";
			this.lbCashVatRegime.Xalign = 0F;
			// Two fixed items; index 1 means CashVatRegime is true.
			this.cbCashVatRegime = new Gtk.ComboBox(new string[]{Language.Translate(20279), Language.Translate(20280)});
			this.cbCashVatRegime.WidthRequest = 150;
			this.cbCashVatRegime.HeightRequest = 25;
			this.cbCashVatRegime.Active = 0;

			hboxCashVatRegime.PackStart(this.lbCashVatRegime, false, false, 0);
			hboxCashVatRegime.PackStart(this.cbCashVatRegime, false, false, 0);
			// Packed only for Portugal. The combo is still saved for every country.
			if(RalnoRa.Utils.SolroMex.ClientCountryCode == (int)CountryCode.Portugal) {
				vbox10.PackStart(hboxCashVatRegime, true, true, 0);
			}

			if(RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.MBReferenceService)) {
				Gtk.HBox mbHBox = new Gtk.HBox();
				mbHBox.Spacing = (6);
				Gtk.Label lbMBReference = new Gtk.Label(RalnoRa.Utils.Localization.Language.Translate(40077));
				lbMBReference.WidthRequest = 140;
				lbMBReference.Name = "labelMBReference";
				lbMBReference.Xalign = 0F;
				if(RalnoRa.Utils.GlobalVars.GlobalListMBReferenceService != null && RalnoRa.Utils.GlobalVars.GlobalListMBReferenceService.Count > 0) {
					// One slot larger than the service list, because "Nenhum" takes index 0 and
					// service i goes to slot i+1.
					string[] serviceNames = new string[RalnoRa.Utils.GlobalVars.GlobalListMBReferenceService.Count + 1];
					serviceNames[0] = "Nenhum";
					for(int i = 0; i < RalnoRa.Utils.GlobalVars.GlobalListMBReferenceService.Count; i++) {
						serviceNames[i + 1] = RalnoRa.Utils.GlobalVars.GlobalListMBReferenceService[i].Description;
					}
					cbMBReference = new Gtk.ComboBox(serviceNames);
				} else {
					// With no services loaded, the combo offers only "Nenhum".
					cbMBReference = new Gtk.ComboBox(new string[] { "Nenhum" });
				}
				cbMBReference.WidthRequest = 150;
				cbMBReference.HeightRequest = 25;
				cbMBReference.Active = 0;
				btMBReference = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora, (int)(23), (int)(23));
				// Active is 0 here, so the first test is true and the button starts disabled;
				// cbMBReference_Changed enables it later when a service needing configuration is
				// chosen.
				if(cbMBReference.Active < 1 || cbMBReference.Active > GlobalVars.GlobalListMBReferenceService.Count || !GlobalVars.GlobalListMBReferenceService[cbMBReference.Active - 1].NeedsConfiguration) {
					btMBReference.Sensitive = false;
				}
				mbHBox.PackStart(lbMBReference, false, false, 0);
				mbHBox.PackStart(cbMBReference, false, false, 0);
				mbHBox.PackStart(btMBReference, false, false, 0);
				vbox10.PackStart(mbHBox, true, true, 0);
			}

			Gtk.HBox onlineShop = new Gtk.HBox();
			onlineShop.Spacing = (6);
			Gtk.Label lbOnlineShop = new Gtk.Label(Language.Translate(41990));
			lbOnlineShop.WidthRequest = 140;
			lbOnlineShop.Name = "lbOnlineShop";
			lbOnlineShop.Xalign = 0F;
			if(!SolroMex.IsDemo && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.OnlineShopIntegration)
				&& OnlineShopClients != null && OnlineShopClients.Any()) {
				// Swaps the "Dummy" client with the first one so that it becomes the default
				// Active 0. For example, Dummy at index 2 trades places with index 0. The
				// reordered list is the one the load and save indices refer to.
				var dummy = OnlineShopClients.FindIndex(x => x.ServiceId == "Dummy");
				var idummy = OnlineShopClients[dummy];
				OnlineShopClients[dummy] = OnlineShopClients[0];
				OnlineShopClients[0] = idummy;

				string[] onlineShopsName = new string[OnlineShopClients.Count];
				for(int i = 0; i < OnlineShopClients.Count; i++) {
					onlineShopsName[i] = OnlineShopClients[i].Description;
				}
				// Entry order follows the reordered OnlineShopClients, so the combo index is the
				// list index.
				cbOnlineShop = new Gtk.ComboBox(onlineShopsName);
				cbOnlineShop.WidthRequest = 150;
				cbOnlineShop.HeightRequest = 25;
				cbOnlineShop.Active = 0;

				onlineShop.PackStart(lbOnlineShop, false, false, 0);
				onlineShop.PackStart(cbOnlineShop, false, false, 0);
				vbox10.PackStart(onlineShop, true, true, 0);
			}
			//notebook2
			this.notebook2 = new NotebookXD();
			this.notebook2.Name = "notebook2";

			//vbox3
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			
			//hbox6
			this.hbox6 = new Gtk.HBox();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			//labelOrders
			this.labelOrders = new Gtk.Label();
			this.labelOrders.WidthRequest = 60;
			this.labelOrders.Name = "labelOrders";
			this.labelOrders.Xalign = 0F;
			this.labelOrders.LabelProp = string.Format(Language.Translate(4006) + ":");
			this.hbox6.Add(this.labelOrders);
			Gtk.Box.BoxChild w570 = ((Gtk.Box.BoxChild)(this.hbox6[this.labelOrders]));
			w570.Position = 0;
			w570.Expand = false;
			w570.Fill = false;

			//txtOrderCounter
			this.txtOrderCounter = new XDctrNumbersWT();
			this.hbox6.Add(this.txtOrderCounter);
			Gtk.Box.BoxChild w571 = ((Gtk.Box.BoxChild)(this.hbox6[this.txtOrderCounter]));
			w571.Position = 1;
			w571.Expand = true;
			w571.Fill = true;
			this.vbox3.Add(this.hbox6);
			Gtk.Box.BoxChild w572 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox6]));
			w572.Position = 0;
			w572.Expand = false;
			w572.Fill = false;

			//hbox7
			this.hbox7 = new Gtk.HBox();
			this.hbox7.Name = "hbox7";
			this.hbox7.Spacing = 6;
			//labelShift
			this.labelShift = new Gtk.Label();
			this.labelShift.WidthRequest = 60;
			this.labelShift.Name = "labelShift";
			this.labelShift.Xalign = 0F;
			this.labelShift.LabelProp = string.Format(Language.Translate(4007) + ":");
			this.hbox7.Add(this.labelShift);
			Gtk.Box.BoxChild w573 = ((Gtk.Box.BoxChild)(this.hbox7[this.labelShift]));
			w573.Position = 0;
			w573.Expand = false;
			w573.Fill = false;

			//txtShiftCounter
			this.txtShiftCounter = new XDctrNumbersWT();
			this.hbox7.PackStart(this.txtShiftCounter, false, false, 0);
			Gtk.Box.BoxChild w574 = ((Gtk.Box.BoxChild)(this.hbox7[this.txtShiftCounter]));
			w574.Position = 1;
			this.vbox3.Add(this.hbox7);
			Gtk.Box.BoxChild w575 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox7]));
			w575.Position = 1;
			w575.Expand = false;
			w575.Fill = false;

			// Tab holding the order and shift counters.
			this.notebook2.AddNewTab(Language.Translate(4003), null, this.vbox3);
			this.vbox2.Add(this.notebook2);
			Gtk.Box.BoxChild w506 = ((Gtk.Box.BoxChild)(this.vbox2[this.notebook2]));
			w506.Position = 1;
			w506.Expand = false;
			w506.Fill = false;

			//notebook4
			this.notebook4 = new NotebookXD();
			this.notebook4.Name = "notebook4";

			//hbox11
			hbox11 = new Gtk.HBox();
			this.hbox11.Name = "hbox11";
			this.hbox11.Spacing = 6;

			//vbox8
			vbox8 = new Gtk.VBox();
			vbox8.Name = "vbox8";
			vbox8.Spacing = 6;

			//chkRGPDActive
			this.chkRGPDActive = new Gtk.CheckButton(RalnoRa.Utils.Localization.Language.Translate(40560));
			// Shown only when the GDPR module is active and the current user holds the
			// "GDPRConfig" permission. The checkbox is created regardless and saved from its
			// state.
			if(SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.GDPR) && _currentUser.CheckActionPermission("GDPRConfig")){
				this.vbox8.PackStart(this.chkRGPDActive, false, false, 0);
			}

			this.chkCustomerFieldsRequired = new Gtk.CheckButton();
			this.chkCustomerFieldsRequired.CanFocus = true;
			this.chkCustomerFieldsRequired.Name = "chkCustomerFieldsRequired";
			this.chkCustomerFieldsRequired.Label = Language.Translate(370);
			// A build-time default; the constructor's load overwrites it.
			this.chkCustomerFieldsRequired.Active = true;
			this.chkCustomerFieldsRequired.DrawIndicator = true;
			this.chkCustomerFieldsRequired.UseUnderline = true;
			vbox8.PackStart(this.chkCustomerFieldsRequired, false, false, 0);

			this.chkChangeCustomerData = new Gtk.CheckButton();
			this.chkChangeCustomerData.CanFocus = true;
			this.chkChangeCustomerData.Name = "chkChangeCustomerData";
			this.chkChangeCustomerData.Label = Language.Translate(4024);
			this.chkChangeCustomerData.DrawIndicator = true;
			this.chkChangeCustomerData.UseUnderline = true;
			this.chkChangeCustomerData.Active = false;
			vbox8.PackStart(this.chkChangeCustomerData, false, false, 0);

			//chkPassword
			this.chkUserPasswordRequired = new Gtk.CheckButton();
			this.chkUserPasswordRequired.CanFocus = true;
			this.chkUserPasswordRequired.Name = "chkUserPasswordRequired";
			this.chkUserPasswordRequired.Label = Language.Translate(4011);
			this.chkUserPasswordRequired.DrawIndicator = true;
			this.chkUserPasswordRequired.UseUnderline = true;
			vbox8.PackStart(this.chkUserPasswordRequired, false, false, 0);
			//chkSalesManLine
			this.chkSalesManLine = new Gtk.CheckButton();
			this.chkSalesManLine.CanFocus = true;
			this.chkSalesManLine.Name = "chkSalesManLine";
			this.chkSalesManLine.Label = Language.Translate(5039);
			this.chkSalesManLine.DrawIndicator = true;
			this.chkSalesManLine.UseUnderline = true;
			vbox8.PackStart(this.chkSalesManLine, false, false, 0);

			//hbox9
			this.hbox9 = new Gtk.HBox();
			this.hbox9.Name = "hbox9";
			//labelCardPrefix
			this.labelCardPrefix = new Gtk.Label();
			this.labelCardPrefix.Name = "labelCardPrefix";
			this.labelCardPrefix.LabelProp = Language.Translate(6015) + " :";
			this.labelCardPrefix.Xalign = 0F;
			this.hbox9.PackStart(this.labelCardPrefix, false, false, 5);

			//txtPrefixCode
			this.txtPrefixCode = new Gtk.Entry();
			this.txtPrefixCode.CanFocus = true;
			this.txtPrefixCode.Name = "txtPrefixCode";
			this.txtPrefixCode.IsEditable = true;
			this.txtPrefixCode.InvisibleChar = '?';
			this.txtPrefixCode.Xalign = 0F;
			// PackEnd pushes the entry to the right edge of its row, away from the label.
			this.hbox9.PackEnd(this.txtPrefixCode, false, true, 5);
			this.vbox8.PackStart(this.hbox9, false, false, 0);

			//hbox13
			this.hbox13 = new Gtk.HBox();
			this.hbox13.Name = "hbox13";
			//labelCardSuffix
			this.labelCardSuffix = new Gtk.Label();
			this.labelCardSuffix.Name = "labelCardSuffix";
			this.labelCardSuffix.LabelProp = Language.Translate(6016) + " :";
			this.labelCardSuffix.Xalign = 0F;
			this.hbox13.PackStart(this.labelCardSuffix, false, false, 5);

			//txtSuffixCode
			this.txtSuffixCode = new Gtk.Entry();
			this.txtSuffixCode.CanFocus = true;
			this.txtSuffixCode.Name = "txtSuffixCode";
			this.txtSuffixCode.IsEditable = true;
			this.txtSuffixCode.InvisibleChar = '?';
			this.txtSuffixCode.Xalign = 0F;
			this.hbox13.PackEnd(this.txtSuffixCode, false, false, 5);
			this.vbox8.PackStart(this.hbox13, false, false, 0);

			Gtk.HBox suggestedTipBox = new HBox(){ Name = "suggestedTipBox" };
			Gtk.Label lbSuggestedTip = new Gtk.Label() { Name = "lbSuggestedTip", LabelProp = "Gratificação sugerida (%) :", Xalign = 0F };
			suggestedTipBox.PackStart(lbSuggestedTip, false, false, 5);
			this.entrySuggestedTip = new EntryXD();
			this.entrySuggestedTip.HasFrame = true;
			this.entrySuggestedTip.Format = EntryXD.FormatType.Decimal;
			this.entrySuggestedTip.CanFocus = true;
			this.entrySuggestedTip.Name = "entrySuggestedTip";
			this.entrySuggestedTip.IsEditable = true;
			this.entrySuggestedTip.InvisibleChar = '?';
			suggestedTipBox.PackEnd(this.entrySuggestedTip, false, false, 5);
			// Packed with PackEnd, so it sits at the bottom of vbox8 below the other PackEnd
			// items.
			if (GlobalVars.CanUseSuggestedTip) {
				this.vbox8.PackEnd(suggestedTipBox, false, false, 0);
			}

			//chkTransactionHistory
			this.chkTransactionHistory = new Gtk.CheckButton();
			this.chkTransactionHistory.CanFocus = true;
			this.chkTransactionHistory.Name = "chkTransactionHistory";
			this.chkTransactionHistory.Label = Language.Translate(371);
			this.chkTransactionHistory.DrawIndicator = true;
			this.chkTransactionHistory.UseUnderline = true;
			this.vbox8.PackStart(this.chkTransactionHistory, false, false, 0);

			//chkCustomerLineDiscount
			this.chkCustomerLineDiscount = new Gtk.CheckButton();
			this.chkCustomerLineDiscount.CanFocus = true;
			this.chkCustomerLineDiscount.Name = "chkCustomerLineDiscount";
			this.chkCustomerLineDiscount.Label = Language.Translate(12306);
			this.chkCustomerLineDiscount.DrawIndicator = true;
			this.chkCustomerLineDiscount.UseUnderline = true;
			this.vbox8.PackStart(this.chkCustomerLineDiscount, false, false, 0);

			//chkHoldingTax
			this.chkHoldingTax = new Gtk.CheckButton();
			this.chkHoldingTax.CanFocus = true;
			this.chkHoldingTax.Name = "chkHoldingTax";
			this.chkHoldingTax.Label = Language.Translate(13563);
			this.chkHoldingTax.DrawIndicator = true;
			this.chkHoldingTax.UseUnderline = true;
			this.vbox8.PackStart(this.chkHoldingTax, false, false, 0);

			//chkExclusiveBoards
			this.chkExclusiveBoards = new Gtk.CheckButton();
			this.chkExclusiveBoards.CanFocus = true;
			this.chkExclusiveBoards.Name = "chkExclusiveBoards";
			this.chkExclusiveBoards.Label = Language.Translate(372);
			this.chkExclusiveBoards.DrawIndicator = true;
			this.chkExclusiveBoards.UseUnderline = true;
			this.vbox8.PackStart(this.chkExclusiveBoards, false, false, 0);

			//chkLockAfterSCONTA
			this.chkLockAfterSCONTA = new Gtk.CheckButton();
			this.chkLockAfterSCONTA.CanFocus = true;
			this.chkLockAfterSCONTA.Name = "chkLockAfterSCONTA";
			this.chkLockAfterSCONTA.Label = Language.Translate(373);
			this.chkLockAfterSCONTA.DrawIndicator = true;
			this.chkLockAfterSCONTA.UseUnderline = true;
			this.vbox8.PackStart(this.chkLockAfterSCONTA, false, false, 0);

			// Later PackEnd calls sit above earlier ones. Reading upward from the bottom, the
			// order is the suggested tip box (when shown), chkPaymentConfig,
			// chkPosUsesPermissionGroups, chkAllowSalesWithEcotax, and so on in packing order.
			this.chkPaymentConfig = new Gtk.CheckButton();
			this.chkPaymentConfig.Label = Language.Translate(14411);
			this.vbox8.PackEnd(this.chkPaymentConfig, false, false, 0);

			this.chkPosUsesPermissionGroups = new Gtk.CheckButton();
			this.chkPosUsesPermissionGroups.Label = Language.Translate(39178);
			this.vbox8.PackEnd(this.chkPosUsesPermissionGroups, false, false, 0);

			this.chkAllowSalesWithEcotax = new Gtk.CheckButton();
			this.chkAllowSalesWithEcotax.Label = Language.Translate(39199);
			this.vbox8.PackEnd(this.chkAllowSalesWithEcotax, false, false, 0);

			this.chkPrintByFiles = new Gtk.CheckButton();
			this.chkPrintByFiles.Label = Language.Translate(15068);
			// Shown only with a MySQL database. Otherwise the loaded value is saved back
			// unchanged.
			if(RalnoRa.Utils.IniFile.DbType == DbTypes.MYSQL) {
				this.vbox8.PackEnd(this.chkPrintByFiles, false, false, 0);
			}

			this.chkCalculateItemAveragePriceByComposition = new Gtk.CheckButton();
			this.chkCalculateItemAveragePriceByComposition.Label = Language.Translate(38611);
			if(RalnoRa.Utils.IniFile.DbType == DbTypes.MYSQL) {
				this.vbox8.PackEnd(this.chkCalculateItemAveragePriceByComposition, false, false, 0);
			}

			// Index 0 or 1 becomes ConfigPriorities through a cast on save.
			this.comboConfigPriorities = Gtk.ComboBox.NewText();
			this.comboConfigPriorities.AppendText(Language.Translate(38524));
			this.comboConfigPriorities.AppendText(Language.Translate(38525));
			this.vbox8.PackEnd(this.comboConfigPriorities, false, false, 0);

			// Packed after its combo with PackEnd, so the label appears directly above the combo.
			this.labelConfigPriorities = new Gtk.Label();
			this.labelConfigPriorities.Xalign = 0F;
			this.labelConfigPriorities.LabelProp = Language.Translate(38523);
			this.vbox8.PackEnd(this.labelConfigPriorities, false, false, 0);

			this.chkQRcodePrinting = new Gtk.CheckButton();
			this.chkQRcodePrinting.Label = Language.Translate(40766);
			this.vbox8.PackEnd(this.chkQRcodePrinting, false, false, 0);

			this.chkInboxConfig = new Gtk.CheckButton();
			this.chkInboxConfig.Label = Language.Translate(14416);
			this.vbox8.PackEnd(this.chkInboxConfig, false, false, 0);

			this.chkManualMovementsCashier = new Gtk.CheckButton();
			this.chkManualMovementsCashier.Label = Language.Translate(14462);
			this.vbox8.PackEnd(this.chkManualMovementsCashier, false, false, 0);

			this.hbox11.Add(vbox8);
			Gtk.Box.BoxChild w665 = ((Gtk.Box.BoxChild)(this.hbox11[this.vbox8]));
			w665.Position = 0;

			// The tab titled by translation 4009 collects the general option checkboxes of vbox8.
			this.notebook4.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(4009), null, this.hbox11);
			this.vbox2.Add(this.notebook4);
			Gtk.Box.BoxChild w554 = ((Gtk.Box.BoxChild)(this.vbox2[this.notebook4]));
			w554.Position = 3;
			w554.Expand = false;
			w554.Fill = false;

			this.hbox2.Add(this.vbox2);
			Gtk.Box.BoxChild w555 = ((Gtk.Box.BoxChild)(this.hbox2[this.vbox2]));
			w555.Position = 0;
			w555.Expand = false;
			w555.Fill = false;

			//notebookInternalConsumption
			notebookInternalConsumption = new NotebookXD();
			notebookInternalConsumption.Name = "notebookInternalConsumption";
			//vboxIC
			Gtk.VBox vboxIC = new Gtk.VBox();
			vboxIC.Name = "vboxIC";
			//hboxICDocumentType
			Gtk.HBox hboxICDocumentType = new Gtk.HBox();
			//labelICDocumentType
			labelICDocumentType = new Gtk.Label(Language.Translate(5041));
			labelICDocumentType.Xalign = 0;
			labelICDocumentType.WidthRequest = 80;
			hboxICDocumentType.PackStart(labelICDocumentType);
			//comboICDocumentType
			comboICDocumentType = Gtk.ComboBox.NewText();
			comboICDocumentType.Name = "comboICDocumentType";
			comboICDocumentType.WidthRequest = 120;
			// Placeholder at index 0; document type i is at combo index i+1, as in the constructor
			// and save.
			comboICDocumentType.AppendText("(" + Language.Translate(12333) + ")");
			if(GlobalVars.GlobalListXConfigDocumentsTypes != null) {
				foreach(XConfigDocumentsTypesBE docType in GlobalVars.GlobalListXConfigDocumentsTypes) {
					comboICDocumentType.AppendText(docType.KeyId + "-" + docType.Description);
				}
			}
			hboxICDocumentType.PackStart(comboICDocumentType);
			vboxIC.PackStart(hboxICDocumentType, false, false, 5);
			//hboxICDefaultPaymentType
			Gtk.HBox hboxICDefaultPaymentType = new Gtk.HBox();
			//labelICDefaultPaymentType
			labelICDefaultPaymentType = new Gtk.Label(Language.Translate(10306));
			labelICDefaultPaymentType.Xalign = 0;
			labelICDefaultPaymentType.WidthRequest = 80;
			hboxICDefaultPaymentType.PackStart(labelICDefaultPaymentType);
			//comboICDefaultPaymentType
			comboICDefaultPaymentType = Gtk.ComboBox.NewText();
			comboICDefaultPaymentType.Name = "comboICDefaultPaymentType";
			comboICDefaultPaymentType.WidthRequest = 120;
			// Same placeholder rule for payment types.
			comboICDefaultPaymentType.AppendText("(" + Language.Translate(12333) + ")");
			if(GlobalVars.GlobalListPaymentType != null) {
				foreach(PaymentTypeBE paytype in GlobalVars.GlobalListPaymentType) {
					comboICDefaultPaymentType.AppendText(paytype.Description);
				}
			}
			hboxICDefaultPaymentType.PackStart(comboICDefaultPaymentType);
			vboxIC.PackStart(hboxICDefaultPaymentType, false, false, 5);
			//hboxICPriceLine
			Gtk.HBox hboxICPriceLine = new Gtk.HBox();
			//labelICPriceLine
			labelICPriceLine = new Gtk.Label(Language.Translate(362));
			labelICPriceLine.Xalign = 0;
			labelICPriceLine.WidthRequest = 80;
			hboxICPriceLine.PackStart(labelICPriceLine);
			//comboICPriceLine
			comboICPriceLine = Gtk.ComboBox.NewText();
			comboICPriceLine.Name = "comboICPriceLine";
			comboICPriceLine.WidthRequest = 120;
			hboxICPriceLine.PackStart(comboICPriceLine);
			vboxIC.PackStart(hboxICPriceLine, false, false, 5);
			//ADD Hbox
			notebookInternalConsumption.AddNewTab(Language.Translate(14430), null, vboxIC);


			// Adds a second tab for contract document types only when the ContractsPlugin module
			// is active.
			if(RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ContractsPlugin)) {
				VBox vboxContractConfig = new VBox();
				HBox hboxDocumentsType = new HBox();

				// Keeps document types whose Nature equals translation 35308, with StockBehaviour
				// 0, an outgoing StockFlow, and zero checking-account flow, cashier flow and
				// entity type.
				listItemContractDocsTypes = GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.Nature == Language.Translate(35308) && x.StockBehaviour == 0 && x.StockFlow == (int)StockFlow.outgoing && x.CheckingAccountFlow == 0 && x.CashierFlow == 0 && x.EntityType == 0).ToList();
				var docsIDs = new string[listItemContractDocsTypes.Count];
				for (int i = 0; i < listItemContractDocsTypes.Count; i++) {
					docsIDs[i] = listItemContractDocsTypes[i].KeyId;
                }
				// Lists KeyIds only. Save stores ActiveText, so the KeyId is the stored value.
				ItemContractDocumentsType = new ComboBox(docsIDs);

				//labelContractDocsType
				hboxDocumentsType.PackStart(new Label(Language.Translate(40527)), false, false, 3);
				hboxDocumentsType.PackStart(ItemContractDocumentsType, false, true, 3);

				vboxContractConfig.PackStart(hboxDocumentsType, false, true, 3);

				notebookInternalConsumption.AddNewTab(Language.Translate(40526), null, vboxContractConfig);
			}


			// The internal consumption notebook is the last block in the left column.
			this.vbox2.Add(notebookInternalConsumption);

			//vbox6
			this.vbox6 = new Gtk.VBox();
			this.vbox6.Name = "vbox6";
			this.vbox6.Spacing = 6;

			this.notebook5 = new NotebookXD();
			this.notebook5.Name = "notebook5";

			//vbox7
			this.vbox7 = new Gtk.VBox();
			this.vbox7.Name = "vbox7";
			this.vbox7.Spacing = 6;

			//chkCashier
			this.chkCashier = new Gtk.CheckButton();
			this.chkCashier.CanFocus = true;
			this.chkCashier.Name = "chkCashier";
			this.chkCashier.Label = Language.Translate(4013);
			this.chkCashier.DrawIndicator = true;
			this.chkCashier.UseUnderline = true;
			this.vbox7.Add(this.chkCashier);
			Gtk.Box.BoxChild w601 = ((Gtk.Box.BoxChild)(this.vbox7[this.chkCashier]));
			w601.Position = 0;
			w601.Expand = false;
			w601.Fill = false;
			//hbox1
			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// hbox1 pairs the auto-close checkbox with its time pickers on one row.
			this.vbox7.PackStart(this.hbox1, false, false, 0);

			//chkAutoClose
			this.chkAutoClose = new Gtk.CheckButton();
			this.chkAutoClose.CanFocus = true;
			this.chkAutoClose.Name = "chkAutoClose";
			this.chkAutoClose.Label = Language.Translate(5000);
			this.chkAutoClose.DrawIndicator = true;
			this.chkAutoClose.UseUnderline = true;
			this.hbox1.PackStart(this.chkAutoClose, false, false, 0);

			//HBox
			Gtk.HBox hboxAutoCloseTime = new Gtk.HBox();
			//Populate combobox
			string[] hours = new string[24];
			string[] minutes = new string[60];

			for(int i = 0; i < 24; i++){
				hours[i] = i.ToString("00");
			}
			for(int i = 0; i < 60; i++){
				minutes[i] = i.ToString("00");
			}

			//ComboBoxTime
			this.comboBoxAutoCloseTime = new ComboBoxXD(hours);
			this.comboBoxAutoCloseTime.WidthRequest = 80;
			this.comboBoxAutoCloseTime.Name = "comboBoxAutoCloseTime";
			hboxAutoCloseTime.PackStart(this.comboBoxAutoCloseTime, false, false, 0);

			this.comboBoxAutoCloseTime2 = new ComboBoxXD(minutes);
			this.comboBoxAutoCloseTime2.WidthRequest = 80;
			this.comboBoxAutoCloseTime2.Name = "comboBoxAutoCloseTime2";
			hboxAutoCloseTime.PackStart(this.comboBoxAutoCloseTime2, false, false, 0);

			// An expanding filler that keeps the two time combos packed together at the start of
			// their box.
			Fixed f1 = new Gtk.Fixed();
			hboxAutoCloseTime.PackStart(f1, true, true, 0);

			this.hbox1.PackEnd(hboxAutoCloseTime, false, false, 6);


			//chkResetOrderCounter
			this.chkResetOrderCounter = new Gtk.CheckButton();
			this.chkResetOrderCounter.Label = Language.Translate(13555);
			this.chkResetOrderCounter.Name = "chkResetOrderCounter";
			// Added with Add, so it gets default packing after hbox1.
			this.vbox7.Add(this.chkResetOrderCounter);
			
			//hbox14
			this.hbox14 = new Gtk.HBox();
			this.hbox14.Name = "hbox14";
			this.hbox14.Spacing = 6;
			//chkSendMail
			this.chkSendMail = new Gtk.CheckButton();
			this.chkSendMail.CanFocus = true;
			this.chkSendMail.Name = "chkSendMail";
			this.chkSendMail.Label = Language.Translate(46045);
			this.chkSendMail.DrawIndicator = true;
			this.chkSendMail.UseUnderline = true;
			this.hbox14.PackStart(this.chkSendMail, false, false, 0);
			//buttonEmailServiceConfig
			this.buttonEmailServiceConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			this.buttonEmailServiceConfig.Text = Language.Translate(375);
			this.buttonEmailServiceConfig.Image = null;
			this.buttonEmailServiceConfig.HeightRequest = 25;
			this.hbox14.PackEnd(this.buttonEmailServiceConfig, false, true, 0);
			//Add Hbox
			this.vbox7.Add(this.hbox14);
			Gtk.Box.BoxChild w604 = ((Gtk.Box.BoxChild)(this.vbox7[this.hbox14]));
			w604.Position = 5;
			w604.Expand = false;
			w604.Fill = false;
			
			//emailDayCloseHBox
			var emailDayCloseHBox = new HBox() { Name = "emailDayCloseHBox", Spacing = 6, BorderWidth = 3 };
			var emailDayCloseLabel = new Label() { WidthRequest = 150, Name = "emailDayCloseLabel", Xalign = 0F, LabelProp = "Script email Fecho de Dia:" };
			emailDayCloseHBox.PackStart(emailDayCloseLabel, false, false, 0);
			
			emailDayCloseScriptEntry = new Entry() { CanFocus = true, Name = "txtExternalApplication", IsEditable = true, InvisibleChar = '●' };
			emailDayCloseHBox.PackStart(emailDayCloseScriptEntry, true, true, 0);
			
			// Its click runs OnButtonEmailDayCloseScriptClicked.
			emailDayCloseScriptButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Folder);
			emailDayCloseHBox.PackStart(emailDayCloseScriptButton, false, false, 0);
			
			vbox7.PackStart(emailDayCloseHBox, false, false, 0);
			
			// The tab titled by translation 4012 groups day-close options, mail and the script
			// path.
			this.notebook5.AddNewTab(Language.Translate(4012), null, this.vbox7);
			this.vbox6.Add(this.notebook5);
			Gtk.Box.BoxChild w602 = ((Gtk.Box.BoxChild)(this.vbox6[this.notebook5]));
			w602.Position = 0;
			w602.Expand = false;
			w602.Fill = false;

			//notebook6
			this.notebook6 = new NotebookXD();
			this.notebook6.Name = "notebook6";

			//table2
			this.table2 = new Gtk.Table(((uint)(3)), ((uint)(3)), false);
			this.table2.Name = "table2";
			this.table2.RowSpacing = ((uint)(6));
			this.table2.ColumnSpacing = ((uint)(6));

			//chkFriday
			this.chkFriday = new Gtk.CheckButton();
			this.chkFriday.CanFocus = true;
			this.chkFriday.Name = "chkFriday";
			this.chkFriday.Label = Language.Translate(4021);
			this.chkFriday.DrawIndicator = true;
			this.chkFriday.UseUnderline = true;
			this.table2.Add(this.chkFriday);
			Gtk.Table.TableChild w612 = ((Gtk.Table.TableChild)(this.table2[this.chkFriday]));
			w612.TopAttach = ((uint)(1));
			w612.BottomAttach = ((uint)(2));
			w612.LeftAttach = ((uint)(1));
			w612.RightAttach = ((uint)(2));
			w612.XOptions = Gtk.AttachOptions.Fill;
			w612.YOptions = Gtk.AttachOptions.Fill;

			//chkMonday
			this.chkMonday = new Gtk.CheckButton();
			this.chkMonday.CanFocus = true;
			this.chkMonday.Name = "chkMonday";
			this.chkMonday.Label = Language.Translate(4017);
			// A build-time default that the load overwrites.
			this.chkMonday.Active = true;
			this.chkMonday.DrawIndicator = true;
			this.chkMonday.UseUnderline = true;
			this.table2.Add(this.chkMonday);
			Gtk.Table.TableChild w613 = ((Gtk.Table.TableChild)(this.table2[this.chkMonday]));
			w613.YOptions = Gtk.AttachOptions.Fill;

			//chkSaturday
			this.chkSaturday = new Gtk.CheckButton();
			this.chkSaturday.CanFocus = true;
			this.chkSaturday.Name = "chkSaturday";
			this.chkSaturday.Label = Language.Translate(4022);
			this.chkSaturday.DrawIndicator = true;
			this.chkSaturday.UseUnderline = true;
			this.table2.Add(this.chkSaturday);
			Gtk.Table.TableChild w614 = ((Gtk.Table.TableChild)(this.table2[this.chkSaturday]));
			w614.TopAttach = ((uint)(2));
			w614.BottomAttach = ((uint)(3));
			w614.LeftAttach = ((uint)(1));
			w614.RightAttach = ((uint)(2));
			w614.XOptions = Gtk.AttachOptions.Fill;
			w614.YOptions = Gtk.AttachOptions.Fill;

			//chkSunday
			this.chkSunday = new Gtk.CheckButton();
			this.chkSunday.CanFocus = true;
			this.chkSunday.Name = "chkSunday";
			this.chkSunday.Label = Language.Translate(4023);
			this.chkSunday.DrawIndicator = true;
			this.chkSunday.UseUnderline = true;
			this.table2.Add(this.chkSunday);
			Gtk.Table.TableChild w615 = ((Gtk.Table.TableChild)(this.table2[this.chkSunday]));
			w615.LeftAttach = ((uint)(2));
			w615.RightAttach = ((uint)(3));
			w615.YOptions = Gtk.AttachOptions.Fill;

			//chkThursday
			this.chkThursday = new Gtk.CheckButton();
			this.chkThursday.CanFocus = true;
			this.chkThursday.Name = "chkThursday";
			this.chkThursday.Label = Language.Translate(4020);
			this.chkThursday.DrawIndicator = true;
			this.chkThursday.UseUnderline = true;
			this.table2.Add(this.chkThursday);
			Gtk.Table.TableChild w616 = ((Gtk.Table.TableChild)(this.table2[this.chkThursday]));
			w616.LeftAttach = ((uint)(1));
			w616.RightAttach = ((uint)(2));
			w616.YOptions = Gtk.AttachOptions.Fill;

			//chkTuesday
			this.chkTuesday = new Gtk.CheckButton();
			this.chkTuesday.CanFocus = true;
			this.chkTuesday.Name = "chkTuesday";
			this.chkTuesday.Label = Language.Translate(4018);
			this.chkTuesday.DrawIndicator = true;
			this.chkTuesday.UseUnderline = true;
			this.table2.Add(this.chkTuesday);
			Gtk.Table.TableChild w617 = ((Gtk.Table.TableChild)(this.table2[this.chkTuesday]));
			w617.TopAttach = ((uint)(1));
			w617.BottomAttach = ((uint)(2));
			w617.YOptions = Gtk.AttachOptions.Fill;

			//chkWednesday
			this.chkWednesday = new Gtk.CheckButton();
			this.chkWednesday.CanFocus = true;
			this.chkWednesday.Name = "chkWednesday";
			this.chkWednesday.Label = Language.Translate(4019);
			this.chkWednesday.DrawIndicator = true;
			this.chkWednesday.UseUnderline = true;
			this.table2.Add(this.chkWednesday);
			Gtk.Table.TableChild w618 = ((Gtk.Table.TableChild)(this.table2[this.chkWednesday]));
			w618.TopAttach = ((uint)(2));
			w618.BottomAttach = ((uint)(3));
			w618.YOptions = Gtk.AttachOptions.Fill;
			// Closed-days tab. Save refuses to store all seven days checked.
			this.notebook6.AddNewTab(Language.Translate(4016), null, this.table2);
			this.vbox6.Add(this.notebook6);
			Gtk.Box.BoxChild w619 = ((Gtk.Box.BoxChild)(this.vbox6[this.notebook6]));
			w619.Position = 1;
			w619.Expand = false;
			w619.Fill = false;
			
			//notebook7
			this.notebook7 = new NotebookXD();
			this.notebook7.Name = "notebook7";

			//hbox15
			this.hbox15 = new Gtk.HBox();
			this.hbox15.Name = "hbox15";
			this.hbox15.Spacing = 6;

			//vbox9
			this.vbox9 = new Gtk.VBox();
			this.vbox9.Name = "vbox9";
			this.vbox9.Spacing = 6;

			//hbox16
			this.hbox16 = new Gtk.HBox();
			this.hbox16.Name = "hbox16";
			this.hbox16.Spacing = 6;
			//lbServiceTax
			this.lbServiceTax = new Gtk.Label();
			this.lbServiceTax.Name = "lbServiceTax";
			this.lbServiceTax.LabelProp = Language.Translate(10201);
			this.hbox16.Add(this.lbServiceTax);
			Gtk.Box.BoxChild w625 = ((Gtk.Box.BoxChild)(this.hbox16[this.lbServiceTax]));
			w625.Position = 0;
			w625.Expand = false;
			w625.Fill = false;
			//entryServiceTax
			this.entryServiceTax = new Gtk.Entry();
			this.entryServiceTax.Xalign = 1F;
			this.entryServiceTax.WidthRequest = 50;
			this.entryServiceTax.CanFocus = true;
			this.entryServiceTax.Name = "entryServiceTax";
			this.entryServiceTax.IsEditable = true;
			this.entryServiceTax.InvisibleChar = '?';
			this.hbox16.Add(this.entryServiceTax);
			Gtk.Box.BoxChild w626 = ((Gtk.Box.BoxChild)(this.hbox16[this.entryServiceTax]));
			w626.Position = 1;
			w626.Expand = false;
			//cboxServiceTaxesID
			this.cboxServiceTaxesId = Gtk.ComboBox.NewText();
			this.cboxServiceTaxesId.WidthRequest = 200;
			this.cboxServiceTaxesId.Name = "cboxServiceTaxesId";
			this.hbox16.Add(this.cboxServiceTaxesId);
			Gtk.Box.BoxChild w630 = ((Gtk.Box.BoxChild)(this.hbox16[this.cboxServiceTaxesId]));
			w630.Position = 2;
			w630.Expand = false;
			this.vbox9.Add(this.hbox16);
			Gtk.Box.BoxChild w627 = ((Gtk.Box.BoxChild)(this.vbox9[this.hbox16]));
			w627.Position = 0;
			w627.Expand = false;
			w627.Fill = false;
			//chkUsingServiceTax
			this.chkUsingServiceTax = new Gtk.CheckButton();

			this.chkUsingServiceTax = new Gtk.CheckButton();
			this.chkUsingServiceTax.CanFocus = true;
			this.chkUsingServiceTax.Name = "chkUsingServiceTax";
			this.chkUsingServiceTax.Label = Language.Translate(20100);
			this.chkUsingServiceTax.DrawIndicator = true;
			this.chkUsingServiceTax.UseUnderline = true;
			this.vbox9.Add(this.chkUsingServiceTax);
			//chkServiceTaxType
			this.chkServiceTaxType = new Gtk.CheckButton();
			this.chkServiceTaxType = new Gtk.CheckButton();
			this.chkServiceTaxType.CanFocus = true;
			this.chkServiceTaxType.Name = "chkServiceTaxType";
			this.chkServiceTaxType.Label = Language.Translate(20101);
			this.chkServiceTaxType.DrawIndicator = true;
			this.chkServiceTaxType.UseUnderline = true;
			this.vbox9.Add(this.chkServiceTaxType);
			//chkDeliveryServiceTax
			this.chkDeliveryServiceTax = new Gtk.CheckButton();
			this.chkDeliveryServiceTax = new Gtk.CheckButton();
			this.chkDeliveryServiceTax.CanFocus = true;
			this.chkDeliveryServiceTax.Name = "chkDeliveryServiceTax";
			this.chkDeliveryServiceTax.Label = Language.Translate(378);
			this.chkDeliveryServiceTax.DrawIndicator = true;
			this.chkDeliveryServiceTax.UseUnderline = true;
			this.vbox9.Add(this.chkDeliveryServiceTax);

            //chkCalculateServiceTaxByTotalIncome
            this.chkServiceTaxAfterDiscount = new Gtk.CheckButton();
            this.chkServiceTaxAfterDiscount.CanFocus = true;
			this.chkServiceTaxAfterDiscount.Name = "chkCalculateServiceTaxByTotalIncome";
			this.chkServiceTaxAfterDiscount.Label = Language.Translate(14418);
			this.chkServiceTaxAfterDiscount.DrawIndicator = true;
			this.chkServiceTaxAfterDiscount.UseUnderline = true;
			this.vbox9.Add(this.chkServiceTaxAfterDiscount);


            
			//rdbServiceRuleNormal
			this.rdbServiceRuleNormal = new Gtk.RadioButton(null, "");
			this.rdbServiceRuleNormal.CanFocus = true;
			this.rdbServiceRuleNormal.Name = "rdbServiceRuleNormal";
			this.rdbServiceRuleNormal.Label = Language.Translate(20102);
			this.rdbServiceRuleNormal.DrawIndicator = true;
			this.rdbServiceRuleNormal.UseUnderline = true;
			this.vbox9.Add(this.rdbServiceRuleNormal);
			//rdbServiceRuleRestrict
			this.rdbServiceRuleRestrict = new Gtk.RadioButton(rdbServiceRuleNormal);
			this.rdbServiceRuleRestrict.CanFocus = true;
			this.rdbServiceRuleRestrict.Name = "rdbServiceRuleRestrict";
			this.rdbServiceRuleRestrict.Label = Language.Translate(20103);
			this.rdbServiceRuleRestrict.DrawIndicator = true;
			this.rdbServiceRuleRestrict.UseUnderline = true;
			this.vbox9.Add(this.rdbServiceRuleRestrict);
			//rdbServiceRuleProduct
			this.rdbServiceRuleProduct = new Gtk.RadioButton(rdbServiceRuleNormal);
			this.rdbServiceRuleProduct.CanFocus = true;
			this.rdbServiceRuleProduct.Name = "rdbServiceRuleProduct";
			this.rdbServiceRuleProduct.Label = Language.Translate(20104);
			this.rdbServiceRuleProduct.DrawIndicator = true;
			this.rdbServiceRuleProduct.UseUnderline = true;
			this.vbox9.Add(this.rdbServiceRuleProduct);
			Gtk.Box.BoxChild w628 = ((Gtk.Box.BoxChild)(this.vbox9[this.entryServiceTax]));
			w628.Position = 1;
			w628.Expand = false;

			this.hbox15.Add(this.vbox9);
			Gtk.Box.BoxChild w629 = ((Gtk.Box.BoxChild)(this.hbox15[this.vbox9]));
			w629.Position = 0;

			// The service tax tab is added only for Brasil; notebook7 itself is packed in every
			// case.
			if(SolroMex.ClientCountryCode == (int)CountryCode.Brasil) {
				this.notebook7.AddNewTab(Language.Translate(13500), null, this.hbox15);
			}
			this.vbox6.Add(this.notebook7);
			Gtk.Box.BoxChild w633 = ((Gtk.Box.BoxChild)(this.vbox6[this.notebook7]));
			w633.Position = 2;
			w633.Expand = false;
			w633.Fill = false;

			this.notebook8 = new NotebookXD();
			this.notebook8.Name = "notebook8";

			//vbox1
			this.vbox1 = new Gtk.VBox();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;

			//chkSerieCardsOnly
			this.chkSerieCardsOnly = new Gtk.CheckButton();
			this.chkSerieCardsOnly.CanFocus = true;
			this.chkSerieCardsOnly.Name = "chkSerieCardsOnly";
			this.chkSerieCardsOnly.Label = Language.Translate(12309);
			this.chkSerieCardsOnly.DrawIndicator = true;
			this.chkSerieCardsOnly.UseUnderline = true;
			this.vbox1.Add(this.chkSerieCardsOnly);
			Gtk.Box.BoxChild w676 = ((Gtk.Box.BoxChild)(this.vbox1[this.chkSerieCardsOnly]));
			w676.Position = 2;
			w676.Expand = false;
			w676.Fill = false;

			//chkCancelRequestByBar
			this.chkCancelRequestByBar = new Gtk.CheckButton();
			this.chkCancelRequestByBar.CanFocus = true;
			this.chkCancelRequestByBar.Name = "chkCancelRequestByBar";
			this.chkCancelRequestByBar.Label = Language.Translate(14169);
			this.chkCancelRequestByBar.DrawIndicator = true;
			this.chkCancelRequestByBar.UseUnderline = true;
			this.vbox1.Add(this.chkCancelRequestByBar);
			Gtk.Box.BoxChild w677 = ((Gtk.Box.BoxChild)(this.vbox1[this.chkCancelRequestByBar]));
			w677.Position = 3;
			w677.Expand = false;
			w677.Fill = false;

			//chkPrintFreePass
			this.chkPrintFreePass = new Gtk.CheckButton();
			this.chkPrintFreePass.CanFocus = true;
			this.chkPrintFreePass.Name = "chkPrintFreePass";
			this.chkPrintFreePass.Label = Language.Translate(20164);
			this.chkPrintFreePass.DrawIndicator = true;
			this.chkPrintFreePass.UseUnderline = true;
			this.vbox1.Add(this.chkPrintFreePass);
			Gtk.Box.BoxChild w678 = ((Gtk.Box.BoxChild)(this.vbox1[this.chkPrintFreePass]));
			w678.Position = 4;
			w678.Expand = false;
			w678.Fill = false;

			//hbox17
			this.hbox17 = new Gtk.HBox();
			this.hbox17.Name = "hbox17";
			this.hbox17.Spacing = 6;

			//lblCloakRoomIni
			this.lblCloakRoomIni = new Gtk.Label();
			this.lblCloakRoomIni.Name = "lblCloakRoomIni";
			this.lblCloakRoomIni.LabelProp = Language.Translate(376);
			this.hbox17.Add(this.lblCloakRoomIni);
			Gtk.Box.BoxChild w679 = ((Gtk.Box.BoxChild)(this.hbox17[this.lblCloakRoomIni]));
			w679.Position = 0;
			w679.Expand = false;
			w679.Fill = false;

			//txtCloakRoomIni
			this.txtCloakRoomIni = new XDctrNumbersWT();
			this.hbox17.Add(this.txtCloakRoomIni);
			Gtk.Box.BoxChild w680 = ((Gtk.Box.BoxChild)(this.hbox17[this.txtCloakRoomIni]));
			w680.Position = 1;
			w680.Expand = true;
			w680.Fill = true;

			//lblCloakRoomEnd
			this.lblCloakRoomEnd = new Gtk.Label();
			this.lblCloakRoomEnd.Name = "lblCloakRoomEnd";
			this.lblCloakRoomEnd.LabelProp = Language.Translate(5072);
			this.hbox17.Add(this.lblCloakRoomEnd);
			Gtk.Box.BoxChild w681 = ((Gtk.Box.BoxChild)(this.hbox17[this.lblCloakRoomEnd]));
			w681.Position = 2;
			w681.Expand = false;
			w681.Fill = false;

			//txtCloakRoomEnd
			this.txtCloakRoomEnd = new XDctrNumbersWT();
			this.hbox17.Add(this.txtCloakRoomEnd);
			Gtk.Box.BoxChild w682 = ((Gtk.Box.BoxChild)(this.hbox17[this.txtCloakRoomEnd]));
			w682.Position = 3;
			w682.Expand = true;
			w682.Fill = true;
			this.vbox1.Add(this.hbox17);
			Gtk.Box.BoxChild w683 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox17]));
			w683.Position = 4;
			w683.Expand = false;
			w683.Fill = false;

			// Allow reactivation option
			this.chbAllowCardReactivationOnDiscoP = new Gtk.CheckButton();
			this.chbAllowCardReactivationOnDiscoP.CanFocus = true;
			this.chbAllowCardReactivationOnDiscoP.Name = "chbAllowCardReactivationOnDiscoP";
			// The label is literal text rather than a translation.
			this.chbAllowCardReactivationOnDiscoP.Label = "Permitir que o terminal de porta Ative cartões após serem pagos.";
			this.chbAllowCardReactivationOnDiscoP.DrawIndicator = true;
			this.chbAllowCardReactivationOnDiscoP.UseUnderline = true;
			this.vbox1.Add(this.chbAllowCardReactivationOnDiscoP);
			Gtk.Box.BoxChild w6831 = ((Gtk.Box.BoxChild)(this.vbox1[this.chbAllowCardReactivationOnDiscoP]));
			w6831.Position = 5;
			w6831.Expand = false;
			w6831.Fill = false;


			this.notebook8.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(1075), null, this.vbox1);
			// Restaurant-specific options are packed only for the Restaurant program. Their values
			// are saved regardless.
			if (SolroMex.XDProgram == RalnoRa.License.XDProg.Restaurant) {
				this.vbox6.Add(this.notebook8);
			}
			Gtk.Box.BoxChild w684 = ((Gtk.Box.BoxChild)(this.vbox6[this.notebook8]));
			w684.Position = 3;
			w684.Expand = false;
			w684.Fill = false;

			this.hbox2.Add(this.vbox6);
			Gtk.Box.BoxChild w685 = ((Gtk.Box.BoxChild)(this.hbox2[this.vbox6]));
			w685.Position = 2;
			w685.Expand = false;
			w685.Fill = false;

//OTHER CONIFIGURATIONS
			notebookOtherconfigs = new NotebookXD();
			
			// Other configurations tab with two button columns: vboxAssociates and
			// vboxExternalLinks.
			Gtk.HBox hboxServices = new Gtk.HBox(false, 6);
			notebookOtherconfigs.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(1014), null, hboxServices);

			Gtk.VBox vboxAssociates = new Gtk.VBox(false, 6);
			hboxServices.PackStart(vboxAssociates, true, true, 0);

			//buttonAirMenuConfig
			buttonAirMenuConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.AirMenu);
			buttonAirMenuConfig.Text = "AirMenu";
			vboxAssociates.PackStart(buttonAirMenuConfig, false, false, 0);
			// && binds tighter than ||, so the button is disabled when the program is not
			// Restaurant on the Pro line, or whenever active protection has expired.
			if(SolroMex.XDProgram != RalnoRa.License.XDProg.Restaurant && SolroMex.XDProgramLine == RalnoRa.License.XDProgLine.Pro || SolroMex.IsActiveProtectionExpired) {
				buttonAirMenuConfig.Sensitive = false;
			}

			//button CodeBarMask

			XDctrButtonWT buttonBarCodeMask = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonBarCodeMask.Text = Language.Translate(379);
			buttonBarCodeMask.Sensitive = true;
			// Refuses to open the barcode mask editor while either the prefix or the suffix field
			// holds text. The test reads the current fields, not the saved values.
			buttonBarCodeMask.Clicked += (a) => {
				if (!string.IsNullOrEmpty(txtPrefixCode.Text) || ! string.IsNullOrEmpty(txtSuffixCode.Text)) {
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(377));
				} else {
					new BarcodeMaskConfigUI(this);
				}
			};
			vboxAssociates.PackStart (buttonBarCodeMask, false, false, 0);

			if(SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Maxima)) {
				// Removing before adding keeps at most one subscription of this instance's handler
				// on the shared event, even if this code runs again.
				GlobalVars.RubyMaximaConfigRequest -= Global_RequestRubyMaximaConfig;
				GlobalVars.RubyMaximaConfigRequest += Global_RequestRubyMaximaConfig;
				XDctrButtonWT btnMaximaConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
				btnMaximaConfig.Text = Language.Translate(45724);
				// Disabled once active protection has expired.
				btnMaximaConfig.Sensitive = !SolroMex.IsActiveProtectionExpired;
				btnMaximaConfig.Clicked += (a) => {
					var view = new ConfigGenericScalesUI(this);
					view.ShowAll();
				};
				vboxAssociates.PackStart(btnMaximaConfig, false, false, 0);
			}

			XDctrButtonWT buttonSMSConfigurations = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonSMSConfigurations.Text = Language.Translate(40720);
			// Sensitive and packed only for Portugal.
			buttonSMSConfigurations.Sensitive = SolroMex.ClientCountryCode == (int)CountryCode.Portugal;
			buttonSMSConfigurations.Clicked += (a) => {
				var view = new QuameVelConfigUI(this);
				view.ShowAll();
			};
			if(SolroMex.ClientCountryCode == (int)CountryCode.Portugal) {
				vboxAssociates.PackStart(buttonSMSConfigurations, false, false, 0);
			}

			XDctrButtonWT buttonAdvancedSettings = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonAdvancedSettings.Text = Language.Translate(44586);
			buttonAdvancedSettings.Clicked += AdvancedSettingsButton_Clicked;
			vboxAssociates.PackStart(buttonAdvancedSettings, false, false, 0);

			XDctrButtonWT buttonSAFE = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonSAFE.Text = "SAFE";
			// Packed only for Portugal with the ElectronicInvoicing module.
			buttonSAFE.Clicked += (s) => { new SafeConfigUi(this); };
			if(SolroMex.ClientCountryCode == (int)CountryCode.Portugal && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ElectronicInvoicing)) {
				vboxAssociates.PackStart(buttonSAFE, false, false, 0);
			}

			Gtk.VBox vboxExternalLinks = new Gtk.VBox(false, 6);
			hboxServices.PackStart(vboxExternalLinks, true, true, 0);
			buttonDralanoConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonDralanoConfig.Text = "Ambrósio";
			buttonDralanoConfig.Sensitive = true;
			vboxExternalLinks.PackStart(buttonDralanoConfig, false, false, 0);

			buttonWebServicesAT = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonWebServicesAT.Name = "buttonWebServicesAT";
			buttonWebServicesAT.Text = RalnoRa.Utils.Localization.Language.Translate(43175);
			// Disabled when ValidateFunctionActiveProtection fails.
			if(!RalnoRa.Utils.FunctionValidation.ValidateFunctionActiveProtection()) {
				buttonWebServicesAT.Sensitive = false;
			}
			if(SolroMex.ClientCountryCode == (int)CountryCode.Portugal) {
				vboxExternalLinks.PackStart(buttonWebServicesAT, false, false, 0);
			}

			btAutoUpdateConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			btAutoUpdateConfig.Text = Language.Translate(14454);
			vboxExternalLinks.PackStart(btAutoUpdateConfig, false, false, 0);

			//button contaplus
			btContaPlusConfig = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			btContaPlusConfig.Text = "ContaPlus";
			if(SolroMex.ClientCountryCode == (int)CountryCode.Espanha) {
				vboxExternalLinks.PackStart(btContaPlusConfig, false, false, 0);
			}

			//ItemPriceTablePriority button
			buttonItemPriceTablePriorities = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonItemPriceTablePriorities.Text = Language.Translate(40327);
			vboxExternalLinks.PackStart(buttonItemPriceTablePriorities, false, false, 0);
			// The same check disables the whole right-hand column, including buttons added after
			// this point.
			if(!RalnoRa.Utils.FunctionValidation.ValidateFunctionActiveProtection()) {
				vboxExternalLinks.Sensitive = false;
			}

			buttonTaxFree = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			buttonTaxFree.Text = "Tax Free";
			// Always packed, but clickable only with the TaxFree module.
			if(!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TaxFree)) {
				buttonTaxFree.Sensitive = false;
			}

			vboxExternalLinks.PackStart(buttonTaxFree, false, false, 0);

			btnFeAgt = new XDctrButtonWT(RalnoRa.Utils.ButtonType.ConfigurarImpressora);
			btnFeAgt.Text = Language.Translate(40104);
			// Packed only for Angola. Its handler opens AgtElectronicInvoicingConfigUI.
			if (SolroMex.ClientCountryCode == (int)CountryCode.Angola) { vboxExternalLinks.PackStart(btnFeAgt, false, false, 0); }

			this.vbox6.Add(notebookOtherconfigs);
			Gtk.Box.BoxChild w686 = ((Gtk.Box.BoxChild)(this.vbox6[this.notebookOtherconfigs]));
			w686.Position = 4;
			w686.Expand = false;
			w686.Fill = false;

			// Moves vbox6 to position 3 in hbox2.
			Gtk.Box.BoxChild w5545 = ((Gtk.Box.BoxChild)(this.hbox2[this.vbox6]));
			w5545.Position = 3;
			w5545.Expand = false;
			w5545.Fill = false;

			//SYNC
			notebookSync = new NotebookXD();
			vboxSync = new VBox(false, 6);

			//SyncType
			Gtk.HBox hboxSyncType = new Gtk.HBox();
			labelSyncType = new Gtk.Label(Language.Translate(14263));
			labelSyncType.WidthRequest = 80;
			labelSyncType.Xalign = 0;
			hboxSyncType.PackStart(labelSyncType, false, false, 6);

			comboSyncType = Gtk.ComboBox.NewText();
			comboSyncType.WidthRequest = 150;
			comboSyncType.AppendText(Language.Translate(31953));
			comboSyncType.AppendText(Language.Translate(4038));
			comboSyncType.Changed += OnComboBoxSyncTypeChanged;
			hboxSyncType.PackStart(comboSyncType, false, true, 6);
			vboxSync.PackStart(hboxSyncType, false, false, 6);

			//vboxSyncoptions
			vboxSyncOptions = new VBox(false, 6);
			vboxSync.PackStart(vboxSyncOptions, true, true, 6);

			Gtk.HBox hboxSyncIP = new Gtk.HBox();
			labelSyncIP = new Gtk.Label(Language.Translate(35555));
			labelSyncIP.WidthRequest = 80;
			labelSyncIP.Xalign = 0;
			hboxSyncIP.PackStart(labelSyncIP, false, false, 6);

			// The combo offers only the IPs returned here, and SetCurrentIp searches this model.
			var allIps = NetworkSyncUtils.GetNetworkIPList();
			comboSyncIP = new ComboBox(allIps.ToArray());
			comboSyncIP.WidthRequest = 150;
			hboxSyncIP.PackStart(comboSyncIP, false, true, 6);
			vboxSyncOptions.PackStart(hboxSyncIP, false, false, 6);

			Gtk.HBox hboxSyncPort = new Gtk.HBox();
			labelSyncPort = new Gtk.Label(Language.Translate(4031));
			labelSyncPort.WidthRequest = 80;
			labelSyncPort.Xalign = 0;
			hboxSyncPort.PackStart(labelSyncPort, false, false, 6);

			entrySyncPort = new EntryXD();
			// Integer-only input without a minus sign. Save reads it with GetInteger.
			entrySyncPort.Format = EntryXD.FormatType.Integer;
			entrySyncPort.AcceptsNegativeSignal = false;
			entrySyncPort.WidthRequest = 150;
			hboxSyncPort.PackStart(entrySyncPort, false, false, 6);
			vboxSyncOptions.PackStart(hboxSyncPort, false, true, 6);

			notebookSync.AddNewTab(Language.Translate(20354), null, vboxSync);

			// The sync tab is shown for every database type except SQLite.
			if(IniFile.DbType != DbTypes.SQLITE) {
				vbox6.PackStart(notebookSync, false, false, 6);
			}

			// E-Invoicing
			notebookEInvoicing = new NotebookXD();
			vboxEInvoicing = new VBox(false, 6);

			chkEInvoicingSendEmail = new Gtk.CheckButton(Language.Translate(40152));
			// Initial states come from the global e-invoicing config, not from _xconfig.
			chkEInvoicingSendEmail.Active = GlobalVars.GlobalEInvoicingConfig.SendEmail;
			vboxEInvoicing.PackStart(chkEInvoicingSendEmail, false, false, 5);

			chkEInvoicingSendSMS = new Gtk.CheckButton(Language.Translate(40153));
			chkEInvoicingSendSMS.Active = GlobalVars.GlobalEInvoicingConfig.SendSMS;
			vboxEInvoicing.PackStart(chkEInvoicingSendSMS, false, false, 5);

			notebookEInvoicing.AddNewTab(Language.Translate(40104), null, vboxEInvoicing);

			// Packed only with the ElectronicInvoicing module. That is also the only case in which
			// save requires one of the two boxes to be checked.
			if(SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ElectronicInvoicing)) {
				vbox6.PackStart(notebookEInvoicing, false, false, 6);
			}
			// Wraps hbox2 in a scrolled viewport so content taller than the window can scroll,
			// with the button bar kept outside it.
			var scroolbar = new ScrolledWindow();
			scroolbar.Name = "ScroolBarLarge";
			scroolbar.ShadowType = Gtk.ShadowType.None;
			var vp = new Viewport();
			scroolbar.Add(vp);
			vp.Add(hbox2);
			vbox5.Add(scroolbar);
			Gtk.Box.BoxChild w_x = ((Gtk.Box.BoxChild)(this.vbox5[scroolbar]));
			w_x.Position = 0;
			w_x.Expand = true;
			w_x.Fill = true;

			//hbox26
			this.hbox26 = new Gtk.HBox();
			this.hbox26.Name = "hbox26";
			this.hbox26.Spacing = 6;

			//keyboardButton
			this.keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			this.keyboardButton.Name = "keyboardButton";
			Gtk.Alignment w687 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w688 = new Gtk.HBox();
			w688.Spacing = 2;
			Gtk.Image w689 = new Gtk.Image();
			w688.Add(w689);
			Gtk.Label w691 = new Gtk.Label();
			w688.Add(w691);
			w687.Add(w688);
			this.hbox26.Add(this.keyboardButton);
			Gtk.Box.BoxChild w692 = ((Gtk.Box.BoxChild)(this.hbox26[this.keyboardButton]));
			w692.Position = 0;
			w692.Expand = false;
			w692.Fill = false;

			//fixed3
			this.fixed3 = new Gtk.Fixed();
			this.fixed3.Name = "fixed3";
			this.fixed3.HasWindow = false;
			this.hbox26.Add(this.fixed3);
			Gtk.Box.BoxChild w693 = ((Gtk.Box.BoxChild)(this.hbox26[this.fixed3]));
			w693.Position = 1;

			//buttonClose
			this.buttonClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
			this.buttonClose.Name = "buttonClose";
			Gtk.Alignment w694 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w695 = new Gtk.HBox();
			w695.Spacing = 2;
			Gtk.Image w696 = new Gtk.Image();
			w695.Add(w696);
			Gtk.Label w698 = new Gtk.Label();
			w698.LabelProp = Language.Translate(25);
			w698.UseUnderline = true;
			w695.Add(w698);
			w694.Add(w695);
			this.hbox26.Add(this.buttonClose);
			Gtk.Box.BoxChild w699 = ((Gtk.Box.BoxChild)(this.hbox26[this.buttonClose]));
			w699.Position = 2;
			w699.Expand = false;
			w699.Fill = false;

			//buttonSave
			this.buttonSave = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
			this.buttonSave.Name = "buttonSave";
			Gtk.Alignment w700 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w701 = new Gtk.HBox();
			w701.Spacing = 2;
			Gtk.Image w702 = new Gtk.Image();
			w702.Pixbuf = this.RenderIcon("gtk-save", Gtk.IconSize.Menu, "");
			w701.Add(w702);
			Gtk.Label w704 = new Gtk.Label();
			w704.LabelProp = Language.Translate(2022);
			w704.UseUnderline = true;
			w701.Add(w704);
			w700.Add(w701);
			this.hbox26.Add(this.buttonSave);
			Gtk.Box.BoxChild w705 = ((Gtk.Box.BoxChild)(this.hbox26[this.buttonSave]));
			w705.Position = 3;
			w705.Expand = false;
			w705.Fill = false;

			this.vbox5.Add(this.hbox26);
			Gtk.Box.BoxChild w706 = ((Gtk.Box.BoxChild)(this.vbox5[this.hbox26]));
			w706.Position = 1;
			w706.Expand = false;
			w706.Fill = false;

			// vbox5 is placed at the origin of the fixed background, filling the scaled window
			// size.
			this.fix.Put(this.vbox5, 0, 0);
			// Shows the whole tree. Widgets skipped by the country or module checks are not in the
			// tree and stay hidden.
			if ((this.Child != null)) {
				this.Child.ShowAll();
			}
			this.Show();

			// Toggled is wired only now, after the build, so it fires during the constructor's
			// load and on later user clicks.
			this.buttonAirMenuConfig.Clicked += this.OnButtonAirMenuConfigClicked;
			this.buttonDralanoConfig.Clicked += this.OnButtonDralanoConfigClicked;
			this.chkAutoClose.Toggled += new System.EventHandler(this.OnChkAutoCloseToggled);
			this.buttonClose.Clicked += this.OnButtonCloseClicked;
			this.buttonSave.Clicked += this.OnButtonSaveClicked;
		}

		/// <summary>
		/// Answers a scale configuration request with a dialog, and Run blocks until that dialog
		/// closes.
		/// </summary>
		void Global_RequestRubyMaximaConfig(object sender, RalnoRa.Scales.RubyMaximaConfigEventArgs e) {
			var canaisView = new MaximaConfigUI(this, e.Settings, e.GenericScaleSettings);
			canaisView.ShowAll();
			if(canaisView.Run() == (int) -5) { //Se saiu por clicar no botão de confirmar as alterações ele retorna -5
				e.Settings = canaisView.ScalesConfiguration;
				e.Handled = true;
			} else {
				// Any other response returns a fresh ScaleConfiguration and marks the request as
				// not handled.
				e.Settings = new ScaleConfiguration();
				e.Handled = false;
			}
		}

		/// <summary>
		/// Shows the AdvancedFlags editor on a copy of the current flags. On confirmation it stores
		/// the flags and saves immediately, without waiting for the main Save button.
		/// </summary>
		void AdvancedSettingsButton_Clicked(XDctrButtonWT button) {
			var flagView = new XRest.UI_Forms.GenericFlagsUI();
			var flags = _xconfig.OtherConfigurations.AdvancedFlags;
			var provider = new ConfigProvider();
			if (flagView.DisplayFlagsSettings<AdvancedFlags>(typeof(AdvancedFlags), ref flags)) {
				_xconfig.OtherConfigurations.AdvancedFlags = flags;
				// Saves GlobalVars.GlobalXConfigBE.OtherConfigurations, passing false as the
				// second argument.
				provider.Save(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations, false);
			}
		}


        private void CmbTaxRegion_Changed(object sender, EventArgs e)
        {
            // Indexes GlobalListRegions with the combo position. KeyId "AC" selects index 2 and
            // "MA" selects index 1; every other region selects index 0.
            switch(RalnoRa.Utils.GlobalVars.GlobalListRegions[(sender as ComboBox).Active].KeyId){
				case "AC":
					cmbTaxCountryRegion.Active = 2;
					break;
				case "MA":
					cmbTaxCountryRegion.Active = 1;
					break;
				default:
					cmbTaxCountryRegion.Active = 0;
                    break;
            }
        }

		protected void CmbAOTaxRegime_Changed(object sender, EventArgs e)
        {
            // Prefills the deductible rate per regime index: 0 gives "0", 1 gives "4", 2 gives
            // "14" and 3 gives "7". Other indices leave the text unchanged, and the user can still
            // edit it.
            switch (cmbAOTaxRegime.Active){
				case 0: 
					txtDedutibleTax.Text = "0";
					break;
				case 1:
					txtDedutibleTax.Text = "4";
					break;
				case 2:
					txtDedutibleTax.Text = "14";
					break;
				case 3:
					txtDedutibleTax.Text = "7";
					break;
			}
        }

		protected void OnComboBoxSyncTypeChanged(object sender, EventArgs e) {
			// Only sync type 0 keeps the IP and port options editable.
			if(comboSyncType.Active != 0) {
				vboxSyncOptions.Sensitive = false;
			} else {
				vboxSyncOptions.Sensitive = true;
			}
		}
		
		private void HandleButton1709handleClicked(XDctrButtonWT sender)
		{
			// Opens the general email settings with entity id "0", modal to this window.
			var dg = new EmailConfigurationUsageUI(this, RalnoRa.Utils.EmailEntityType.General, "0");
			dg.Modal = true;
			dg.ShowAll();
		}

		private void OnDeleteEvent(object o, Gtk.DeleteEventArgs args) {
            // Close, the window's delete event and a successful save all end here.
            this.Destroy();
		}
	
		/// <summary>
		/// Copies widget values back into _xconfig and related settings. It returns early and keeps
		/// the window open when all days are closed, when auto close lacks a time, when the Angola
		/// regime is invalid, or when e-invoicing has neither channel. Any exception is logged and
		/// reported with a generic error, and the window stays open.
		/// </summary>
		protected void OnButtonSaveClicked(XDctrButtonWT sender) {

			//Autoclose and CloseDayCashier can't be both on
			if(chkAutoClose.Active) {
				_xconfig.CloseDayCashier = false;
			}

			// Refuses to store a week with every day closed, before anything is written.
			if(chkMonday.Active && chkTuesday.Active && chkWednesday.Active && chkThursday.Active && chkFriday.Active && chkSaturday.Active && chkSunday.Active) {
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4117));
				return;
			}

			try {

				// These three values are reset on every save, regardless of the widgets.
				_xconfig.OrdersById = false;
				_xconfig.InvoiceCounter = 0;
				_xconfig.SubTotalCounter = 0;

				// An empty field stores 0. Non-numeric text makes Convert throw, which ends in the
				// catch block's error message.
				if(txtOrderCounter.Text.Trim() == "") {
					_xconfig.OrderCounter = 0;
				} else {
					_xconfig.OrderCounter = System.Convert.ToInt32(txtOrderCounter.Text.Trim());
				}

				// An invalid shift entry falls back to 1.
				if(txtShiftCounter.IsValid) {
					_xconfig.Shift = System.Convert.ToInt32(txtShiftCounter.Text);
				} else {
					_xconfig.Shift = 1;
				}

                _xconfig.ClosedMondays = chkMonday.Active;
                _xconfig.ClosedTuesdays = chkTuesday.Active;
                _xconfig.ClosedWednesdays = chkWednesday.Active;
                _xconfig.ClosedThursdays = chkThursday.Active;
                _xconfig.ClosedFridays = chkFriday.Active;
                _xconfig.ClosedSaturdays = chkSaturday.Active;
                _xconfig.ClosedSundays = chkSunday.Active;
                _xconfig.CloseDayCashier = chkCashier.Active;
                _xconfig.CloseDaySendEmail = chkSendMail.Active;
                _xconfig.ResetOrderCounter = chkResetOrderCounter.Active;
                _xconfig.HoldingTax = chkHoldingTax.Active;
                _xconfig.ExclusiveBoards = chkExclusiveBoards.Active;
                _xconfig.LockAfterSCONTA = chkLockAfterSCONTA.Active;
                // The session date comes straight from the date widget, and UpdateSessionDateView
                // shows it below.
                _xconfig.SessionDate = txtSessionDate.Value;
				if(comboICDocumentType.Active > 0) {
					// Subtracts 1 for the placeholder: Active 3 stores the Id of list[2]. Active 0
					// stores 0.
					_xconfig.ICDocumentTypeId = GlobalVars.GlobalListXConfigDocumentsTypes[comboICDocumentType.Active - 1].Id;
				} else {
					_xconfig.ICDocumentTypeId = 0;
				}
				if(comboICDefaultPaymentType.Active > 0) {
					_xconfig.ICPaymentTypeId = GlobalVars.GlobalListPaymentType[comboICDefaultPaymentType.Active - 1].Id;
				} else {
					_xconfig.ICPaymentTypeId = 0;
				}
				// With no selection the stored ICPriceLine is kept.
				if(comboICPriceLine.Active >= 0) {
					_xconfig.ICPriceLine = _priceTableList[comboICPriceLine.Active].Id;
				}
				_xconfig.ManualMovementsCashier = chkManualMovementsCashier.Active;

				_xconfig.PrintByFiles = chkPrintByFiles.Active;

				// For each settings object, Save receives false when Get read existing settings
				// and true when it did not.
				ConfigProvider configProvider = new ConfigProvider();
				if(configProvider.Get(GlobalVars.GlobalPaymentConfigBE)) {
					GlobalVars.GlobalPaymentConfigBE.AccumulateValue = chkPaymentConfig.Active;
					configProvider.Save(GlobalVars.GlobalPaymentConfigBE, false);
				} else {
					GlobalVars.GlobalPaymentConfigBE.AccumulateValue = chkPaymentConfig.Active;
					configProvider.Save(GlobalVars.GlobalPaymentConfigBE, true);
				}

				if(configProvider.Get(GlobalVars.GlobalInboxConfigBE)) {
					GlobalVars.GlobalInboxConfigBE.ActivateInbox = chkInboxConfig.Active;
					configProvider.Save(GlobalVars.GlobalInboxConfigBE, false);
				} else {
					GlobalVars.GlobalInboxConfigBE.ActivateInbox = chkInboxConfig.Active;
					configProvider.Save(GlobalVars.GlobalInboxConfigBE, true);
				}

				_xconfig.OtherConfigurations.PrintQRCode = chkQRcodePrinting.Active;

				// Enables or disables the main window's message timer to match the inbox setting.
				MainWindow.SetTimerMessageEnable(chkInboxConfig.Active);

                // When exclusive boards are off, clears ExclusiveTerminal on every row of
                // XConfigSaleZonesAreaObjects at once.
                if (_xconfig.ExclusiveBoards == false)
                {
                    RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand("update XConfigSaleZonesAreaObjects set ExclusiveTerminal = 0;");
                }

                // Refreshes the date label of the item selection area before the rest of the save
                // runs.
                UpdateSessionDateView(_xconfig.SessionDate);
				
				// When auto close is off, this time stays at midnight on the fixed base date and
				// is stored as such.
				DateTime autocloseTime = new DateTime(1900, 1, 1, 0, 0, 0);
				if (chkAutoClose.Active) {
					// Auto close needs both an hour and a minute. An unset combo reports -1, and
					// the save stops with a message.
					if (comboBoxAutoCloseTime.Active < 0 || comboBoxAutoCloseTime2.Active < 0) {
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4118));
						return;
					}
				}


				if(chkAutoClose.Active) {
					_xconfig.AutoCloseSession = true;
					// The indices are the hour and minute themselves: 22 and 30 give 22:30 on the
					// fixed base date.
					autocloseTime = new DateTime(1900,1,1,comboBoxAutoCloseTime.Active,comboBoxAutoCloseTime2.Active,0);
					_xconfig.AutoCloseTime = autocloseTime;
				} else {
					_xconfig.AutoCloseSession = false;
					_xconfig.AutoCloseTime = autocloseTime;
				}

				_GDPRSettings.Active = chkRGPDActive.Active;
				_xconfig.CustomerFields = chkCustomerFieldsRequired.Active;
				_xconfig.UserPasswordRequired = chkUserPasswordRequired.Active;
				_xconfig.ChangeCustomerData = chkChangeCustomerData.Active;

				// Also updates GlobalServiceTax immediately, before the record is written.
				_xconfig.ServiceTxtTax = StringUtils.StringToDecimal(entryServiceTax.Text);
				GlobalVars.GlobalServiceTax = _xconfig.ServiceTxtTax;
				_xconfig.SalesManLine = chkSalesManLine.Active;
				RalnoRa.Utils.GlobalVars.SalesManLine = chkSalesManLine.Active;

				_xconfig.TransactionHistory = chkTransactionHistory.Active;
				_xconfig.CustomerLineDiscount = chkCustomerLineDiscount.Active;
				_xconfig.OrdersById = false;

				_xconfig.SerieCardsOnly = chkSerieCardsOnly.Active;

				// TryParse keeps empty or non-numeric text from throwing and stores 0 instead.
				int tempNumberVar = 0;
				if(!Int32.TryParse(txtCloakRoomIni.Text, out tempNumberVar)) {
					_xconfig.CloakIni = 0;
				} else {
					_xconfig.CloakIni = tempNumberVar;
				}
				if(!Int32.TryParse(txtCloakRoomEnd.Text, out tempNumberVar)) {
					_xconfig.CloakEnd = 0;
				} else {
					_xconfig.CloakEnd = tempNumberVar;
				}

				if(chkCancelRequestByBar.Active) {
					_xconfig.CancelRequestByBar = true;
				} else {
					_xconfig.CancelRequestByBar = false;
				}

				_xconfig.CardPrefix = txtPrefixCode.Text;
				_xconfig.ItemPrefix = txtSuffixCode.Text;

				// cbxCurrency holds a single entry, so Active is 0 here. The thrown message is
				// caught below, logged and replaced by the generic error.
				if (cbxCurrency.Active >= 0) {
					_xconfig.DefaultCurrency = GlobalVars.GlobalCurrencyList[cbxCurrency.Active].Id;
					GlobalVars.GlobalCurrency = GlobalVars.GlobalCurrencyList[cbxCurrency.Active];
				} else {
					throw new Exception(Language.Translate(14010));
				}
				// Subtracts 1 for the placeholder. Index 0 stores 0, meaning no second currency.
				if(cbxSecoundCurrency.Active > 0) {
					_xconfig.SecoundDefaultCurrency = GlobalVars.GlobalCurrencyList[cbxSecoundCurrency.Active - 1].Id;
				} else {
					_xconfig.SecoundDefaultCurrency = 0;
				}
				// The combo position indexes GlobalListRegions directly, as it did on load.
				_xconfig.RegionId = GlobalVars.GlobalListRegions[cmbTaxRegion.Active].Id;
				// The inverse of the constructor's mapping; an unselected combo also stores "PT".
				switch(cmbTaxCountryRegion.Active){
					case 0:
						_xconfig.TaxCountryRegion = "PT";
						break;
					case 1:
						_xconfig.TaxCountryRegion = "PT-MA";
						break;
					case 2:
						_xconfig.TaxCountryRegion = "PT-AC";
						break;
					default:
						_xconfig.TaxCountryRegion = "PT";
						break;
				}

				_xconfig.CashVatRegime = cbCashVatRegime.Active == 1;
				// Position-based again: index 2 stores 3, and no selection stores 0.
				_xconfig.ServiceTxTaxesId = cboxServiceTaxesId.Active + 1;
				GlobalVars.GlobalServiceTaxesId = cboxServiceTaxesId.Active + 1;
				_xconfig.DeliveryServiceTax = chkDeliveryServiceTax.Active;
				GlobalVars.GlobalDeliveryServiceTax = chkDeliveryServiceTax.Active;
				_xconfig.ServiceTaxAfterDiscount = chkServiceTaxAfterDiscount.Active;
				_xconfig.UsingServiceTax = chkUsingServiceTax.Active;
				_xconfig.ServiceTaxType = chkServiceTaxType.Active;

				// The radio group guarantees that one branch applies; product is stored as 3.
				if(rdbServiceRuleNormal.Active) {
					_xconfig.ServiceTaxRule = 1;
				} else if(rdbServiceRuleRestrict.Active) {
					_xconfig.ServiceTaxRule = 2;
				} else {
					_xconfig.ServiceTaxRule = 3;
				}

				//Others
				if(chkPrintFreePass.Active) {
					_xconfig.PrintFreePass = true;
				} else {
					_xconfig.PrintFreePass = false;
				}

				_xconfig.OtherConfigurations.AllowCardReactivationOnDiscoP = chbAllowCardReactivationOnDiscoP.Active;

				// Stores the regime only when one is selected.
				if(cmbAOTaxRegime.Active >= 0) {
					_xconfig.OtherConfigurations.AOTaxRegime = (RalnoRa.Utils.AOTaxRegime)cmbAOTaxRegime.Active;
				}

                // Blocks saving for Angola while the transitional regime is chosen. The message
                // text is literal.
                if (SolroMex.ClientCountryCode == (int)CountryCode.Angola && _xconfig.OtherConfigurations.AOTaxRegime == AOTaxRegime.RegimeTransitorio){
					MessageDG.ShowExclamation(this, Constant.ApplicationName, "O regime transitório já não é válido de acordo com a legislação atual. Deve escolher o regime correto");
                    return;
                }

                // Accepts only values from 0 to 100. For example, 120 is ignored and the previous
                // value kept.
                if (txtDedutibleTax.GetDecimal() >= 0 && txtDedutibleTax.GetDecimal() <= 100)
                {
                    _xconfig.OtherConfigurations.DeductibleTax = txtDedutibleTax.GetDecimal();
                }

				_xconfig.OtherConfigurations.AO_IncludeYearInDocIdentifiers = chkAOIncludeYearInDocIdentifier.Active;
				_xconfig.OtherConfigurations.PosUsesPermissionGroups = chkPosUsesPermissionGroups.Active;
				_xconfig.OtherConfigurations.AllowSalesWithEcoTax = chkAllowSalesWithEcotax.Active;

				// The IP comes from the combo text, so it is null when nothing is selected.
				_xconfig.OtherConfigurations.DefaultNetworkPort = entrySyncPort.GetInteger();
				_xconfig.OtherConfigurations.DefaultNetworkIP = comboSyncIP.ActiveText;
				_xconfig.OtherConfigurations.SyncType = comboSyncType.Active;
				_xconfig.OtherConfigurations.ConfigPriority = (ConfigPriorities)comboConfigPriorities.Active;
				_xconfig.OtherConfigurations.CalculateItemAveragePriceByComposition = chkCalculateItemAveragePriceByComposition.Active;

				// Read even when the suggested tip box is hidden.
				_xconfig.OtherConfigurations.SuggestedTipPercent = StringUtils.StringToDecimal(entrySuggestedTip.Text);
			
				// With the ElectronicInvoicing module active, at least one of email or SMS must
				// stay checked.
				if(SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ElectronicInvoicing) && !chkEInvoicingSendEmail.Active && !chkEInvoicingSendSMS.Active) {
					MessageDG.ShowExclamation(this, Language.Translate(40104), Language.Translate(43181));
					return;
				}
				GlobalVars.GlobalEInvoicingConfig.SendEmail = chkEInvoicingSendEmail.Active;
				GlobalVars.GlobalEInvoicingConfig.SendSMS = chkEInvoicingSendSMS.Active;
				// The e-invoicing config is stored before the main record is written.
				configProvider.Save(GlobalVars.GlobalEInvoicingConfig);

				if(ItemContractDocumentsType != null) {
					// An empty or missing selection stores string.Empty.
					_xconfig.OtherConfigurations.ItemContractDocumentType = !String.IsNullOrEmpty(ItemContractDocumentsType.ActiveText) ? ItemContractDocumentsType.ActiveText : string.Empty;
				}

				if(cbMBReference != null) {

					bool anyMBReferenceServiceSelected = false;
					// The index rule matches the one used elsewhere. A service is stored only when
					// it reports IsValid; otherwise the Id is cleared below.
					if(GlobalVars.GlobalListMBReferenceService != null && GlobalVars.GlobalListMBReferenceService.Count > 0 && cbMBReference.Active > 0 && cbMBReference.Active <= GlobalVars.GlobalListMBReferenceService.Count) {
						IMBReferenceService selectedService = GlobalVars.GlobalListMBReferenceService[cbMBReference.Active - 1];
						if(selectedService != null && selectedService.IsValid) {
							_xconfig.OtherConfigurations.MBReferenceServiceId = selectedService.ServiceId;
							anyMBReferenceServiceSelected = true;
						}
					}
					if(!anyMBReferenceServiceSelected) {
						_xconfig.OtherConfigurations.MBReferenceServiceId = String.Empty;
					}
				}

				// Sync type 0 stops the configuration check timer, and any other type starts it.
				if(_xconfig.OtherConfigurations.SyncType == 0) {
					MainWindow.timerConfigCheck.Enabled = false;
				} else {
					MainWindow.timerConfigCheck.Enabled = true;
				}


				// Repeats the condition under which cbOnlineShop was created, so the combo exists
				// inside this branch.
				bool selectedOnlineShop = false;
				if(!SolroMex.IsDemo && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.OnlineShopIntegration)
					&& OnlineShopClients != null && OnlineShopClients.Any()) {
					var selectedClient = OnlineShopClients[cbOnlineShop.Active];
					if(selectedClient != null) {
						_xconfig.OtherConfigurations.OnlineShopId = selectedClient.ServiceId;
						selectedOnlineShop = true;
					}
				}
				// "Dummy" is stored whenever no shop was chosen.
				if(!selectedOnlineShop) {
					_xconfig.OtherConfigurations.OnlineShopId = "Dummy";
				}

				// Sets the current shop to the one whose ServiceId matches, or null for "Dummy", a
				// missing Id or no shop list.
				if(RalnoRa.Entities.OnlineShop.AllShops != null && _xconfig.OtherConfigurations.OnlineShopId != null && _xconfig.OtherConfigurations.OnlineShopId != "Dummy") {
					RalnoRa.Entities.OnlineShop.Current = RalnoRa.Entities.OnlineShop.AllShops.FirstOrDefault(current => current.Value.ServiceId == _xconfig.OtherConfigurations.OnlineShopId)?.Value;
				} else {
					RalnoRa.Entities.OnlineShop.Current = null;
				}

				// Stores an empty string when the entry or its text is null.
				_xconfig.OtherConfigurations.EmailDayCloseScriptFilePath = emailDayCloseScriptEntry?.Text ?? "";

				// The main record is written here, after all earlier checks have passed.
				_XConfigMemoryHelper.Save(_xconfig, false);
				// GlobalVars.GDPR is replaced and the user actions reloaded only when the GDPR
				// save succeeds.
				if(new ConfigProvider().Save(_GDPRSettings)) {
					GlobalVars.GDPR = _GDPRSettings;
					GlobalVars.LoadXDPosUserActions();
				}

				// Pushes the saved values into the globals the rest of the program reads.
				GlobalVars.SessionDate = _xconfig.SessionDate;
				GlobalVars.GlobalCardPrefix = _xconfig.CardPrefix;
				GlobalVars.GlobalItemPrefix = _xconfig.ItemPrefix;
				GlobalVars.GlobalTransactionHistory = _xconfig.TransactionHistory;
				GlobalVars.GlobalSerieCardsOnly = _xconfig.SerieCardsOnly;
				GlobalVars.GlobalCustomerLineDiscount = _xconfig.CustomerLineDiscount;
				GlobalVars.GlobalCalculateServiceTax = _xconfig.UsingServiceTax; 
				// The global receives a clone, so later edits to _xconfig go to a different
				// object.
				GlobalVars.GlobalXConfigBE = _xconfig.Clone();

				// A successful save closes the window.
				this.OnDeleteEvent(this, null);
			} catch(Exception ex) {
				Log.Write(ex);
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(4121));
			}
		}

		/// <summary>
		/// Closes without saving. Changes made by sub-dialogs that save on their own are already
		/// stored.
		/// </summary>
		protected void OnButtonCloseClicked(XDctrButtonWT sender) {
			this.OnDeleteEvent(this, null);
		}

		protected void OnChkAutoCloseToggled(object sender, EventArgs e) {
			// Refuses auto close while any business account uses daily sessions. Clearing Active
			// fires this handler again, which runs the else branch.
			if(GlobalVars.GlobalListBusinessAccount.FindAll(x => x.DailySession).Any() && chkAutoClose.Active){
				MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46359));
				chkAutoClose.Active = false;
			}
			// Auto close and cashier close are exclusive. Enabling auto close clears and locks
			// chkCashier, and disabling it unlocks the box without checking it.
			if(chkAutoClose.Active){
				comboBoxAutoCloseTime.Sensitive = true;
				comboBoxAutoCloseTime2.Sensitive = true;
				chkCashier.Active = false;
				chkCashier.Sensitive = false;
			}else{
				comboBoxAutoCloseTime.Sensitive = false;
				comboBoxAutoCloseTime2.Sensitive = false;
				chkCashier.Sensitive = true;
			}
		}

		#endregion
		#region KeyBoard 
		protected void ActivateKeyboard(object sender, FocusInEventArgs args) {
			
			// Disables the button first, so focus on an unsupported widget leaves it off.
			this.keyboardButton.Sensitive = false;
			// The GetType comparisons match only these exact types, not subclasses.
			if(sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus){
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
			if(sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus){
				this.currentFocusedObject = sender;

				this.keyboardButton.Sensitive = true;
			}
			if(sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus){
				this.currentFocusedObject = sender;
				this.keyboardButton.Sensitive = true;
			}
		}
		/// <summary>
		/// Abre o teclado virtual ao clicar no botao
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender){

			// Only Gtk.Entry and Gtk.TextView targets are handled here.
			if(currentFocusedObject != null){
				if(currentFocusedObject.GetType() == typeof(Gtk.Entry)){
					Gtk.Entry entry = currentFocusedObject as Gtk.Entry;
                    
					// Entries named "XDctrNumbersEntry", the inner entries of the numeric widgets,
					// get the numeric keypad; any other entry gets the full keyboard.
					if(entry.Name.ToString().Equals("XDctrNumbersEntry")){
						var scaleValuePickerWindow = new XDctrNumericKeyboardWT(this, "", false, "");
						// The value returned by Run is converted to decimal and written into the
						// entry as text.
						decimal res = (decimal)scaleValuePickerWindow.Run();
						entry.Text = res.ToString();
					}else{
						// Passes the entry by ref to the keyboard window, then shows this window
						// again.
						new KeyboardWT(this, ref entry, false, true);
                        this.ShowAll();
					}

				}else if(currentFocusedObject.GetType() == typeof(Gtk.TextView)){
					// Opens a modal keyboard for the focused text view.
					Gtk.TextView view = currentFocusedObject as Gtk.TextView;
					var keyboard = new KeyboardWT(this, ref view, false, true);
					keyboard.Modal = true;
				}
			}
		}
		#endregion
		#region SessionDate
		/// <summary>
		/// Muda a data de sessão na area de seleção de artigos
		/// </summary>
		protected void UpdateSessionDateView(DateTime sessionDate) {
			// Rewrites the item selection area's date label. It gives up quietly when the terminal
			// has no default document type and logs any exception.
			int currentSeriesId = 0;
			try {
				if(IniFile.TerminalConfiguration.DefaultDocumentTypeId < 1) {
					return;
				}
				currentSeriesId = IniFile.TerminalConfiguration.DefaultSerieId;
				// The terminal's default series is replaced by the per-document-type series, when
				// one is set to a value other than 0.
				if(IniFile.TerminalConfiguration.DicDocDefaultsConfig.ContainsKey(IniFile.TerminalConfiguration.DefaultDocumentTypeId)) {
					DocDefaultsConfig value = IniFile.TerminalConfiguration.DicDocDefaultsConfig[IniFile.TerminalConfiguration.DefaultDocumentTypeId];
					if(value.SerieId != 0) {
						currentSeriesId = value.SerieId;
					}
				}

				// Queued on the GTK main loop. The label reads "dd-MM-yyyy [series / document type
				// KeyId]", with the KeyId taken from GlobalSelectedDocumentTypeId.
				Gtk.Application.Invoke((a, b) => {
					ItemsSelectionWT.GetInstance().labelWorkingDate.Text = sessionDate.ToString("dd-MM-yyyy") + " [" + currentSeriesId.ToString() + " / " + Function.GetDocumentTypeKeyIdById(GlobalVars.GlobalSelectedDocumentTypeId) + "]";
				});
			} catch(Exception ex) {
				Log.Write(ex);
			}
		}

		#endregion


		/// <summary>
		/// Walks the IP combo's rows and selects the one whose text equals ip. An empty ip, or no
		/// match, selects row 0.
		/// </summary>
		public void SetCurrentIp(string ip){
			if(!String.IsNullOrEmpty(ip)){
				TreeIter iter;
				comboSyncIP.Model.GetIterFirst(out iter);
				do{
					GLib.Value val = new GLib.Value();
					// Column 0 of each row holds the IP text.
					comboSyncIP.Model.GetValue(iter, 0, ref val);
					if((val.Val as string).Equals(ip)){
						comboSyncIP.SetActiveIter(iter);
						return;
					}
				}while(comboSyncIP.Model.IterNext(ref iter));
			}
			comboSyncIP.Active = 0;
		}

		/// <summary>
		/// Lets the priorities dialog edit clones, so a cancel leaves _xconfig untouched. On an Ok
		/// response the list is cleared and refilled with fresh clones; the change is stored only
		/// by Save.
		/// </summary>
		private void OnButtonItemPriceTablePrioritiesClicked(XDctrButtonWT button) {
			List<PriceTablePriorities> tempList = new List<PriceTablePriorities>();
			foreach(var item in _xconfig.OtherConfigurations.PriceTablePrioritiesList) {
				tempList.Add(item.Clone());
			}

			var manager = new PriceTablePrioritiesManager(tempList, Function.GetSessionDateTime(this._xconfig));
			var view = new ItemPriceTablePriorityUI(this, manager);
			// The copy-back runs when the dialog is destroyed, checking the response it recorded.
			view.Destroyed += (a, b) => {
				if(view.Response == MessageDG.MessageResponse.Ok) {
					_xconfig.OtherConfigurations.PriceTablePrioritiesList.Clear();
					foreach(var item in tempList) {
						_xconfig.OtherConfigurations.PriceTablePrioritiesList.Add(item.Clone());
					}
				}
			};
			view.ShowAll();
		}

		private void ButtonTaxFree_Clicked(XDctrButtonWT button) {
			new TaxFreeConfigUI(this);
		}

		private void ButtonElectronicInvoicing_Clicked(XDctrButtonWT button) {
			new UI_Forms.AgtElectronicInvoicingConfigUI(this);
		}

		private void OnButtonEmailDayCloseScriptClicked(XDctrButtonWT sender) {
			// Modal chooser over this window that allows only one file.
			FileChooserDialog chooser = new FileChooserDialog("Selecionar Script", null, FileChooserAction.Open);
			chooser.Modal = true;
			chooser.TransientFor = this;

			chooser.TypeHint = Gdk.WindowTypeHint.Dialog;
			chooser.SelectMultiple = false;
			chooser.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
			chooser.AddButton(Gtk.Stock.Open, Gtk.ResponseType.Ok);
			FileFilter csFilter = new FileFilter();
			// Only files matching *.cs are offered.
			csFilter.AddPattern("*.cs");
			chooser.Filter = csFilter;
			// Only an Ok response writes the path. The dialog is destroyed in every case.
			if (chooser.Run() == (int)Gtk.ResponseType.Ok) {
				emailDayCloseScriptEntry.Text = chooser.Filename.ToString();
			}
			chooser.Destroy();
		}

	}
}
