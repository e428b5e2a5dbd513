/*
 * Manages the customer dialog's numbering, address, credit-limit, delivery-region and contact
 * areas. New customer keys are built from the customer type's prefix, padding and starting number
 * by scanning the loaded entity list, with the entity provider as the fallback. The state and city
 * rows switch between free-text entries and combos filled from BrazilFiscalConfigBE.UFCodes:
 * HandlerCountryChanged repacks the hboxes, HandlerStateChanged refills the municipal combo, and
 * the Setup methods choose what to show for the current customer. Credit amounts are kept on the
 * customer in base currency and shown in the entries in the active currency. Contacts are loaded
 * into a grid that masks sensitive columns for users below the top sensitivity level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using EntityTypes = RalnoRa.Entities.EntityTypes;

namespace XRest
{
	public partial class CustomerUI
	{
		/// <summary>
		/// Turns editing on or off for the identity, address, contact, tax and notebook widgets
		/// together. It does nothing unless SolroMex.ClientCountryCode is 351, so for other values
		/// every widget keeps its current sensitivity.
		/// </summary>
		private void CustomerInfoControls(bool areSensitive)
		{
			if(SolroMex.ClientCountryCode != 351)
				return;
			
			entryName.Sensitive=areSensitive;
			entryAddress.Sensitive=areSensitive;
			entryAddress2.Sensitive=areSensitive;
			entryPortNumber.Sensitive=areSensitive;
			entryCity.Sensitive=areSensitive;
			entryPostalCode.Sensitive=areSensitive;
			entryState.Sensitive=areSensitive;
			entryNeighborhood.Sensitive=areSensitive;
			cbCountry.Sensitive=areSensitive;
			entryNif.Sensitive=areSensitive;
			entryIdentificationNumber.Sensitive=areSensitive;
			comboBirthDate.Sensitive=areSensitive;
			entryPhone1.Sensitive=areSensitive;
			entryPhone2.Sensitive=areSensitive;
			entryFax1.Sensitive=areSensitive;
			entryFax2.Sensitive=areSensitive;
			entryMobilePhone1.Sensitive=areSensitive;
			entryMobilePhone2.Sensitive=areSensitive;
			entryEmail1.Sensitive=areSensitive;
			entryEmail2.Sensitive=areSensitive;
			comboCreationDate.Sensitive=areSensitive;
			entryNib.Sensitive=areSensitive;
			entryContactName.Sensitive=areSensitive;
			entryContactPhone.Sensitive=areSensitive;
			entryContactEmail.Sensitive=areSensitive;
			entryWebSite.Sensitive=areSensitive;
			entryFaceBook.Sensitive = areSensitive;
			entryLinkedIn.Sensitive = areSensitive;
			entrySkype.Sensitive = areSensitive;
			cmbGender.Sensitive=areSensitive;
			entryLongitude.Sensitive=areSensitive;
			entryInsurance.Sensitive=areSensitive;
			entryLatitude.Sensitive=areSensitive;
			chkIsResource.Sensitive=areSensitive;
			chkInactive.Sensitive=areSensitive;
			cbxHoldingTaxType.Sensitive=areSensitive;
			cbHoldingTax.Sensitive=areSensitive;
			entryHoldingTaxAmount.Sensitive=areSensitive;
			btChangeNumber.Sensitive=areSensitive;
			notebookCard.Sensitive=areSensitive;
			notebookAddress.Sensitive=areSensitive;
			notebookSocialMedia.Sensitive=areSensitive;
			notebook3.Sensitive=areSensitive;
			notebookDoc.Sensitive=areSensitive;
			cbxCashRegime.Sensitive=areSensitive;
		}
		
        /// <summary>
        /// Builds the next customer key from the customer type settings. The provider's key is
        /// returned when the type is null, when UseConfig is off, or when anything inside throws,
        /// because the empty catch falls through to the final return.
        /// </summary>
        private string GetNextFreeCustomerId()
        {
            try
            {
                if (_customerType != null && _customerType.UseConfig)
                {
                    string keyId = "";
                    int current = 0;
                    int currentTemp = 0;

                    if (!string.IsNullOrWhiteSpace(_customerType.Prefix))
                        keyId += _customerType.Prefix;
                    
                    // The highest existing number is found by scanning every loaded entity.
                    // Without a prefix, only keys at least Padding long that parse as integers
                    // count, so shorter keys never raise the maximum.
                    foreach (Entity entity in GlobalVars.GlobalListEntity)
                    {
                        if (string.IsNullOrWhiteSpace(_customerType.Prefix))
                        {
                            if (entity.KeyId.Length >= _customerType.Padding)
                                if (int.TryParse(entity.KeyId, out currentTemp))
                                    if (current < currentTemp)
                                        current = currentTemp;
                        }
                        else
                        {
                            // With a prefix, only keys that start with it count, and the rest of
                            // the key must parse as an integer.
                            if (entity.KeyId.StartsWith(_customerType.Prefix))
                                if (int.TryParse(entity.KeyId.Replace(_customerType.Prefix, ""), out int currentTempInt))
                                {
                                    currentTemp = currentTempInt;
                                    if (current < currentTemp)
                                        current = currentTemp;
                                }
                        }
                    }
                    
                    // A maximum of 0, which includes the case where no key matched, restarts at
                    // StartingNumber; otherwise the new number is one above the highest. Example:
                    // prefix "C", Padding 4 and keys C0007 and C0012 give 12, then 13, formatted
                    // as C0013.
                    if (current == 0)
                        current = _customerType.StartingNumber;
                    else 
                        current++;
                    
                    // Padding is a minimum width, not a limit: 12345 with Padding 3 keeps all five
                    // digits, while 7 with Padding 3 becomes 007.
                    int numberSize = current.ToString().Length;
                    
                    if (numberSize < _customerType.Padding)
                        numberSize = _customerType.Padding;
                    
                    // The format string is assembled at runtime, e.g. "{0:0000}" for width 4, so
                    // string.Format zero-fills the number to that width.
                    var numberFormat = "{0:" + new String('0', numberSize) + "}";
                    keyId += string.Format(numberFormat, current);
                    
                    return keyId;
                }
            }
            catch{ }
            return _entityProvider.GetNextFreeCustomerId();
        }

        /// <summary>
        /// This uses key-matching rules like GetNextFreeCustomerId's, except that without a prefix
        /// the key length must equal Padding. On false, currentNumber is always 0.
        /// </summary>
        private bool GetActualCustomerNumber(string keyId, out int currentNumber)
        {
            if (string.IsNullOrWhiteSpace(_customerType.Prefix))
            {
                if (keyId.Length == _customerType.Padding)
                {
                    if (int.TryParse(keyId, out currentNumber))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (keyId.StartsWith(_customerType.Prefix))
                {
                    if (int.TryParse(keyId.Replace(_customerType.Prefix, ""), out currentNumber))
                    {
                        return true;
                    }
                }
            }
            currentNumber = 0;
            return false;
        }

        /// <summary>
        /// Formats a number the same way GetNextFreeCustomerId does, e.g. 5 with prefix "A" and
        /// Padding 3 gives "A005". When UseConfig is off, the plain number is returned without
        /// prefix or padding.
        /// </summary>
        private string GetCustomerFormattedNumber(int number)
        {
            if (_customerType.UseConfig)
            {
                int numberSize = number.ToString().Length;

                if (numberSize < _customerType.Padding)
                    numberSize = _customerType.Padding;

                var numberFormat = "{0:" + new String('0', numberSize) + "}";
                return (string.IsNullOrWhiteSpace(_customerType.Prefix) ? "" 
                    : _customerType.Prefix) + string.Format(numberFormat, number);
            }
            return number.ToString();
        }

		private void SetupCustomerAddressCityWidgets()
		{
			//custumer becomes not null when calling Fill, but there are calls
			//which use this method directly (HandlerBtCepClicked)...
			if (customer == null) return;

            // A positive municipal code takes precedence over free city text, so the combo is
            // shown and the entry is hidden.
            if (customer.MunicipalCode > 0)
            {
                // The municipal list is chosen by the state combo's current index, so cbState must
                // already show the customer's state. An index of -1 or past the end yields a
                // default pair with a null list. A code that isn't in the list also leaves the
                // combo at -1 through FindIndex.
                var mun = BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active).Value;
                if (mun != null)
                    cbMunicipalCode.Active = mun.FindIndex(x => x.Item1 == customer.MunicipalCode);
                else
                    cbMunicipalCode.Active = -1;
                
                cbMunicipalCode.Show();
                entryCity.Hide();
            }
            else if (!string.IsNullOrEmpty(customer.City))
            {
                entryCity.Text = customer.City;
                cbMunicipalCode.Active = -1;

                // When the city is free text, Brazil shows the entry next to the combo, so the
                // stored text stays visible while a municipality can still be picked. Other
                // countries get only the entry.
                if (IsBrasil(cbCountry.ActiveText))
                {
                    entryCity.Show();
                    cbMunicipalCode.Show();
                }
                else
                {
                    entryCity.Show();
                    cbMunicipalCode.Hide();
                }
            }
            else
            {
                // With no code and no city, both widgets are reset. Brazil then offers only the
                // combo.
                cbMunicipalCode.Active = -1;
                entryCity.Text = string.Empty;

                if (IsBrasil(cbCountry.ActiveText))
                {
                    cbMunicipalCode.Show();
                    entryCity.Hide();
                }
                else
                {
                    entryCity.Show();
                    cbMunicipalCode.Hide();
                }
            }
		}

		private void SetupCustomerAddressStateWidgets()
		{
			// The state index is the position of the first UFCodes key whose Item2 equals
			// customer.State. HandlerStateChanged maps this index back into UFCodes, so combo rows
			// and dictionary order must stay aligned.
			var ufTuple = BrazilFiscalConfigBE.UFCodes.Keys.ToList()
				.FindIndex(x => x.Item2 == customer.State);

			cbState.Active = ufTuple;

			if (cbState.Active == -1) // entry
			{
				// A state text that isn't among the listed codes goes into the entry. For Brazil
				// the combo is shown too, so a listed state can replace that text.
				if (!string.IsNullOrEmpty(customer.State))
				{
					entryState.Text = customer.State;
					if (IsBrasil(cbCountry.ActiveText))
					{
						cbState.Show();
						entryState.Show();
					}
					else
					{
						entryState.Show();
						cbState.Hide();
					}
				}
				else
				{
					if (IsBrasil(cbCountry.ActiveText))
					{
						cbState.Show();
						entryState.Hide();
					}
					else
					{
						entryState.Show();
						cbState.Hide();
					}
				}
			}
			else // combo
			{
				// A matched state needs only the combo in Brazil. Elsewhere the entry is shown
				// even though the combo index was set.
				if (IsBrasil(cbCountry.ActiveText))
				{
					cbState.Show();
					entryState.Hide();
				}
				else
				{
					entryState.Show();
					cbState.Hide();
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the state, city, NFe, Brazil data and identification-indicator rows whenever
		/// the country changes, choosing the layout with IsBrasil on the active text.
		/// </summary>
		private void HandlerCountryChanged(object sender, EventArgs e)
		{
			if (!IsBrasil(cbCountry.ActiveText))
			{
				// Outside Brazil both combos are cleared, the entries take their place, and the
				// Brazil-specific controls are removed.
				cbState.Active = -1;
                cbMunicipalCode.Active = -1;
				PackStartStateWidget(entryState);
                PackStartMunicipalCodeWidget(entryCity);
                RemoveWidgets(cbSendNFe, hbSendNFe);
                RemoveWidgets(loadBrazilDataButton, hbNif);
                RemoveIdentificationNumberInd();
            }
			else
			{
				// In Brazil, existing free text decides the layout. An empty entry leaves only the
				// combo; otherwise the entry and combo are packed side by side so the text stays
				// in view.
				if (string.IsNullOrEmpty(entryCity.Text))
				{
					PackStartMunicipalCodeWidget(cbMunicipalCode);
				}
				else
				{
					PackStartGroupedMunicipalCodeWidgets();
				}

				if (string.IsNullOrEmpty(entryState.Text))
				{
					PackStartStateWidget(cbState);
				}
				else
				{
					PackStartGroupedStateWidgets();
				}

                // The NFe send check box is packed only while NFeManager.IsActive.
                if (RalnoRa.Business.Brazil.NFeManager.IsActive)
                {
                    PackStartWidgets(cbSendNFe, hbSendNFe);
                }
                else
                {
                    RemoveWidgets(cbSendNFe, hbSendNFe);
                }

                PackStartWidgets(loadBrazilDataButton, hbNif);
                PackStartIdentificationNumberInd();
            }

            // The Portugal lookup button is decided after either branch. It depends on OnlineVat
            // in the terminal configuration and on the active text being exactly "Portugal".
            if (IniFile.TerminalConfiguration.OnlineVat && cbCountry.ActiveText == "Portugal")
            {
                PackStartWidgets(loadPortugalDataButton, hbNif);
            }
            else
            {
                RemoveWidgets(loadPortugalDataButton, hbNif);
            }
        }

        /// <summary>
        /// Packs entry or combo widget inside hbox hbState.
		/// Checks if the other state widget is inside the hbox and removes it before packing.
        /// </summary>
        /// <param name="widget"></param>
        /// <param name="widthRequest"></param>
        private void PackStartStateWidget(Gtk.Widget widget, int widthRequest = 122)
        {
            // Clearing both state widgets first leaves the hbox holding only the widget passed in.
            RemoveStateWidgets();
            // The requested width goes through ViewUtils.scaleHeight, so the default 122 is scaled
            // before it is applied.
            widget.WidthRequest = ViewUtils.scaleHeight(widthRequest);
            hbState.PackStart(widget, true, true, 0);
            widget.ShowAll();
        }

		private void PackStartMunicipalCodeWidget(Gtk.Widget widget, int widthRequest = 122)
		{
			// As on the state row, the candidates are cleared first. RemoveMunicipalCodeWidgets
			// takes entryCity out only when ClientCountryCode is 55.
			RemoveMunicipalCodeWidgets();
			widget.WidthRequest = ViewUtils.scaleHeight(widthRequest);
			hbMunicipalCode.PackStart(widget, true, true, 0);
			widget.ShowAll();
		}
        
		private void PackStartIdentificationNumberInd()
		{
			// Removing first keeps repeated calls from packing the label and combo twice. The
			// label keeps its natural width, and the combo expands into the rest of the row.
			RemoveIdentificationNumberInd();
			//Ind IE
			hbIdentificationNumberInd.PackStart(labelIdentificationNumberInd, false, false, 0);
			hbIdentificationNumberInd.PackStart(cbIdentificationNumberInd, true, true, 0);
        }

		
        /// <summary>
        /// Method created to reduce redundancy when need to Pack or Remove widgets saving 6 pixels from with when needed.
        /// </summary>
        /// <param name="widget"></param>
        /// <param name="hBox"></param>
		private void PackStartWidgets(Gtk.Widget widget, Gtk.HBox hBox)
		{
			// Removing before packing lets this be called on a widget that is already packed. The
			// widget is packed without expand or fill, with 6 pixels of padding.
			RemoveWidgets(widget, hBox);
			hBox.PackStart(widget, false, false, 6);
			widget.ShowAll();
		}


        /// <summary>
		/// Removes entry and combo (if both are visible and inside the hbox) from hbox to pack both entry and combo together in that hbox.
		/// Changes vital widgets width request so it does't need to resize all widget dialog after in HandlerCountryChanged().
		/// </summary>
        private void PackStartGroupedStateWidgets()
        {
			RemoveStateWidgets();
			entryState.WidthRequest = 0;   //This is the way we found to keep widget with from mistake - needs to make this way - we tried before doing in other ways and this is the one that worked
			cbState.WidthRequest = 0;  //This is the way we found to keep widget with from mistake - needs to make this way - we tried before doing in other ways and this is the one that worked
			// The entry is packed before the combo, and both expand to share the row equally.
			hbState.PackStart(entryState, true, true, 0);
			hbState.PackStart(cbState, true, true, 0);
			hbState.ShowAll();
        }

		/// <summary>
		/// Removes entry and combo (if both are visible and inside the hbox) from hbox to pack both entry and combo together in that hbox.
		/// Changes vital widgets width request so it does't need to resize all widget dialog after in HandlerCountryChanged().
		/// </summary>
		private void PackStartGroupedMunicipalCodeWidgets()
        {
			RemoveMunicipalCodeWidgets();
			entryCity.WidthRequest = 0;   //This is the way we found to keep widget with from mistake - needs to make this way - we tried before doing in other ways and this is the one that worked
			cbMunicipalCode.WidthRequest = 0;  //This is the way we found to keep widget with from mistake - needs to make this way - we tried before doing in other ways and this is the one that worked
			hbMunicipalCode.PackStart(entryCity, true, true, 0);
			hbMunicipalCode.PackStart(cbMunicipalCode, true, true, 0);
			hbMunicipalCode.ShowAll();
		}

		/// <summary>
		/// Checks if the widgets are inside the hbox and removes them if true.
		/// </summary>
		private void RemoveStateWidgets()
		{
			//Removes the widgets if inside hbox, to mantain the same position, inside hbox, after more removes and packs.
			if (WidgetIsInsideHbox(cbState, hbState))
			{
				hbState.Remove(cbState);
			}
			if (WidgetIsInsideHbox(entryState, hbState))
			{
				hbState.Remove(entryState);
			}
		}

		/// <summary>
		/// Checks if the widgets are inside the hbox and removes them if true.
		/// </summary>
		private void RemoveMunicipalCodeWidgets()
		{
			//Removes the widgets if inside hbox, to mantain the same position, inside hbox, after more removes and packs.
			if (WidgetIsInsideHbox(cbMunicipalCode, hbMunicipalCode))
			{
				hbMunicipalCode.Remove(cbMunicipalCode);
			}
            // entryCity is taken out of the municipal row only when ClientCountryCode is 55; for
            // other values it stays packed where it is.
            if (SolroMex.ClientCountryCode == 55 && WidgetIsInsideHbox(entryCity, hbMunicipalCode))
            {
                hbMunicipalCode.Remove(entryCity);
            }
		}
        
        private void RemoveIdentificationNumberInd()
        {
           hbIdentificationNumberInd.Remove(labelIdentificationNumberInd);
           hbIdentificationNumberInd.Remove(cbIdentificationNumberInd);
        }
        
		/// <summary>
		/// Checks if a widget is inside the hbox and removes it if true.
		/// </summary>
		/// <param name="widget"></param>
		/// <param name="hBox"></param>
		private void RemoveWidgets(Gtk.Widget widget, Gtk.HBox hBox)
		{
			//Removes the widgets if inside hbox, to mantain the same position, inside hbox, after more removes and packs.
			if (WidgetIsInsideHbox(widget, hBox))
			{
				hBox.Remove(widget);
			}
		}
		
		/// <summary>
		/// Picking a state discards any free state text and refills the municipal combo with that
		/// state's list. The list is located by the combo index in UFCodes order.
		/// </summary>
		private void HandlerStateChanged(object sender, EventArgs e)
		{
			//need this to reset the values from possible entry packed
			entryState.Text = string.Empty;
			entryState.Hide();

			//test getting list using combo active
			List<Tuple<int, string>> ufCodes = null;
			if (cbState.Active != -1)
            { 
				ufCodes = BrazilFiscalConfigBE.UFCodes.ElementAt(cbState.Active).Value;
			}

			// Both branches clear the municipal selection. With no state selected, the combo gets
			// an empty model, so no municipality from a previous state remains listed.
			if (ufCodes != null)
			{
				RaiseCbUfCodes(ufCodes);
				cbMunicipalCode.Active = -1;
			}
			else
			{
                RaiseCbUfCodes(new List<Tuple<int, string>>());
                cbMunicipalCode.Active = -1;
            }
		}
		
		/// <summary>
		/// Picking a municipality clears and hides the free city entry, so any stored city text is
		/// dropped.
		/// </summary>
		private void HandlerCityChanged(object sender, EventArgs e)
		{
            //need this to reset the values from possible entryCity packed
			entryCity.Text = string.Empty;
			entryCity.Hide();
		}

		/// <summary>
		/// Rebuilds the municipal combo from scratch. Clear drops the old cell renderers, and two
		/// text renderers then show column 0 (the int code) and column 1 (the name). A fresh
		/// ListStore replaces the model, and a null list gives an empty combo.
		/// </summary>
		private void RaiseCbUfCodes(System.Collections.Generic.List<Tuple<int, string>> mun)
		{
           cbMunicipalCode.Clear();

            Gtk.CellRendererText cellRendererText0 = new Gtk.CellRendererText();
            Gtk.CellRendererText cellRendererText1 = new Gtk.CellRendererText();

            cbMunicipalCode.PackStart(cellRendererText0, false);
            cbMunicipalCode.PackStart(cellRendererText1, false);

            cbMunicipalCode.AddAttribute(cellRendererText0, "text", 0);
            cbMunicipalCode.AddAttribute(cellRendererText1, "text", 1);

            Gtk.ListStore listStore = new Gtk.ListStore(typeof(int), typeof(string));
            cbMunicipalCode.Model = listStore;

			if (mun != null)
			{
				foreach (var item in mun)
				{
					listStore.AppendValues(item.Item1, item.Item2);
				}
			}

            cbMunicipalCode.ShowAll();
        }

		#region Customer Credit Options

		/// <summary>
		/// Rebuilds _comboRegions with a leading Id 0 entry, whose description comes from
		/// Language.Translate, followed by the global delivery regions. It returns their display
		/// labels in the same order.
		/// </summary>
		private string[] LoadComboRegions()
		{
			List<DeliveryRegionBE> tempListRegions = new List<DeliveryRegionBE>()
			{
				new DeliveryRegionBE()
				{
					Id          = 0,
					Description = Language.Translate(35397),
				}
			};

			tempListRegions.AddRange(GlobalVars.GlobalListDeliveryRegion);

			_comboRegions = new List<ComboRegionStruct>();

			foreach (var deliveryRegion in tempListRegions)
			{
				// Position is the index in tempListRegions, which matches the combo row because
				// labels are added in the same order. If Ids repeat, each duplicate gets the index
				// of the first match.
				_comboRegions.Add(new ComboRegionStruct()
				{
					Id          = deliveryRegion.Id,
					Description = deliveryRegion.Description,
					Value       = deliveryRegion.Value,
					Type        = deliveryRegion.Type,
					Position    = tempListRegions.FindIndex(x => x.Id == deliveryRegion.Id)
				});
			}

			return _comboRegions.Select(x =>
			{
				var tempString = new System.Text.StringBuilder();
				tempString.Append(x.Description);

				// Id 0 shows only its description. Other regions add " - " and the value: as
				// currency when Type is 0, otherwise as a whole-number percentage, e.g. Value 5
				// with Type 1 gives "Description - 5%".
				if (x.Id != 0)
				{
					tempString.Append(" - ");
					if (x.Type == 0) tempString.Append(x.Value.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(false, true)));
					else tempString.Append(x.Value.ToString("0") + "%");
				}

				return tempString.ToString();
			}
			).ToArray();
		}

		/// <summary>
		/// Maps a region Id to its combo row through Position. An empty list gives -1.
		/// </summary>
		private int GetComboRegionPosition(int id)
		{
			if (_comboRegions.Any())
			{
				return _comboRegions.Find(l => l.Id == id).Position;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Opens the region editor and, when it ends with Close, rebuilds the combo rows from the
		/// reloaded region list.
		/// </summary>
		private void OnAddRegionClicked(XDctrButtonWT button)
		{
			DeliveryRegionUI deliveryRegionUI = new DeliveryRegionUI("", this, Gtk.DialogFlags.DestroyWithParent);
			int dialogResult = deliveryRegionUI.Run();

			if (dialogResult == (int)Gtk.ResponseType.Close)
			{
				// The count is read before LoadComboRegions runs, so this removes as many rows as
				// the previous list had, each time from index 0.
				for (int i = 0; i < _comboRegions.Count; i++)
				{
					cbComboRegion.RemoveText(0);
				}

				LoadComboRegions();

				// Labels are built here with the same rules as in LoadComboRegions.
				for (int i = 0; i < _comboRegions.Count; i++)
				{
					if (_comboRegions[i].Id != 0)
					{
						cbComboRegion.AppendText(_comboRegions[i].Description + " - " + (_comboRegions[i].Type
							== 0 ? _comboRegions[i].Value.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(false,
								true)) : _comboRegions[i].Value.ToString("0") + "%"));
					}
					else
					{
						cbComboRegion.AppendText(_comboRegions[i].Description);
					}
				}

				cbComboRegion.ShowAll();

				// After the reload, the region with the highest Id is selected, provided any
				// region exists.
				if (GlobalVars.GlobalListDeliveryRegion.Count > 0)
				{
					cbComboRegion.Active =
						GetComboRegionPosition(GlobalVars.GlobalListDeliveryRegion.Max(l => l.Id));
				}
			}
		}

		/// <summary>
		/// Copies the customer's credit settings into the entries. Amounts are converted from base
		/// to the active currency and shown with two decimals, and a type missing from
		/// _creditLimitTypes leaves the combo at -1.
		/// </summary>
		private void RaiseCreditLimitOptionsWidgets()
		{
			_entryLimitCredit.Text = GetCustomerCreditLimit().ToString("0.00");
			_entryLimitAlert.Text = GetCustomerCreditAlert().ToString("0.00");
			_entryDaysLimit.Text = customer.LimitDays.ToString();
			_cbCreditLimitTypes.Active = _creditLimitTypes.FindIndex(c => c == customer.LimitCreditType);
		}

		/// <summary>
		/// Works in the opposite direction to RaiseCreditLimitOptionsWidgets: typed amounts are
		/// converted back to base currency before they are stored on the customer.
		/// </summary>
		private void RaiseCreditLimitOptionsCustomerProperties()
		{
			StringUtils.TryGetDecimal(_entryLimitCredit.Text, out var tempLimitCredit);
			StringUtils.TryGetDecimal(_entryLimitAlert.Text, out var tempLimitAlert);
			// A days entry that doesn't parse stores 0, since int.TryParse sets its out value to 0
			// on failure.
			int.TryParse(_entryDaysLimit.Text, out var tempLimitDays);

			customer.LimitCredit = GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(tempLimitCredit);
			customer.AlertCredit = GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(tempLimitAlert);
			customer.LimitDays = tempLimitDays;
			// A combo index of -1 stores the enum's default value through ElementAtOrDefault.
			customer.LimitCreditType =
				_creditLimitTypes.ElementAtOrDefault(_cbCreditLimitTypes.Active);

		}

		/// <summary>
		/// Enables the days entry, the amount entry or both, depending on the selected type. An
		/// unselected combo or any other type disables both, and the alert entry isn't affected.
		/// </summary>
		private void OnCbCreditLimitTypesChanged(object sender, EventArgs e)
		{
			var tempCreditLimitType =
				_creditLimitTypes.ElementAtOrDefault(_cbCreditLimitTypes.Active);

			(_entryDaysLimit.Sensitive, _entryLimitCredit.Sensitive)
				= tempCreditLimitType switch
			{
				CreditLimitTypes.DueDays => (true, false),
				CreditLimitTypes.Amount => (false, true),
				CreditLimitTypes.AmountAndDueDays or CreditLimitTypes.AmountOrDueDays => (true, true),
				_ => (false, false)
			};

			_entryDaysLimit.ShowAll();
			_entryLimitCredit.ShowAll();
		}

		private decimal GetCustomerCreditLimit()
		{
			if (customer == null)
				return decimal.Zero;

			return GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(customer.LimitCredit);
		}

		private decimal GetCustomerCreditAlert()
		{
			if (customer == null)
				return decimal.Zero;

			return GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(customer.AlertCredit);
		}

		private void DisableCreditLimitTypesOptions()
		{
			// The enum value none is cast to an int and used as a row index, so this relies on
			// none's value matching its position in _creditLimitTypes.
			_cbCreditLimitTypes.Active = (int)CreditLimitTypes.none;
			_entryDaysLimit.Sensitive = false;
			_entryLimitCredit.Sensitive = false;
		}
		private FunctionResponse ValidateCreditLimitOptionsForm()
		{
			var tempLimitType = _creditLimitTypes
				.ElementAtOrDefault(_cbCreditLimitTypes.Active);

			// The amounts are validated as typed, without currency conversion. Text that doesn't
			// parse becomes 0.
			decimal.TryParse(_entryLimitCredit.Text, out var tempLimitCredit);
			decimal.TryParse(_entryLimitAlert.Text, out var tempLimitAlert);
			int.TryParse(_entryDaysLimit.Text, out var tempLimitDays);

			// A temporary Entity carries the form values, so EntityValidator can check them
			// without touching customer.
			var tempEntity = new Entity()
			{
				LimitCreditType = tempLimitType,
				AlertCredit = tempLimitAlert,
				LimitCredit = tempLimitCredit,
				LimitDays = tempLimitDays
			};

			return RalnoRa.Business.EntityValidator.ValidateCreditLimitOptions(tempEntity);
		}
		#endregion

        #region Customer Contacts

        /// <summary>
        /// Builds the contacts grid and loads the stored contacts for the key in entryNumber when
        /// it isn't empty. Any exception is only logged.
        /// </summary>
        void CreateCustomerContactGrid()
        {
            try
            {
                if (entryNumber.Text != "")
                    listOfCustomersContacts = new RalnoRa.Data.EntityContactsProvider().GetEntityContactsByEntityKeyId(entryNumber.Text);

                // Each column spec gives the header, the property name, the alignment and an
                // optional width; for example, Name gets 180.
                dataGridCustomers = new DataGridList<EntityContactsBE>(new List<EntityContactsBE>(), new string[]{
                    Language.Translate(12326) + ",Title,left",
                    Language.Translate(2501) + ",Name,left,180",
                    Language.Translate(12340) + ",Position,left",
                    Language.Translate(2503) + ",MobilePhone1,right",
                    Language.Translate(2503) + ",MobilePhone2,right",
                    Language.Translate(2510) + ",Email1,left",
                    Language.Translate(2510) + ",Email2,left"
                });

                dataGridCustomers.WidthRequest = 750;
                dataGridCustomers.HeightRequest = 200;

                dataGridCustomers.HeadersClickable = true;
                dataGridCustomers.SetSortableAndReordenable(true, true);
                dataGridCustomers.SetColumnsResizable(true);
                dataGridCustomers.SetTextMargin(emailMaxTries);
                dataGridCustomers.SetTextFont("Bold 10");

                // Masking is attached only when the current user's sensitivity level is below the
                // maximum, so users at the maximum see raw values.
                if ((int)RalnoRa.Framework.SensitiveDataManager.CurrentUserSensitiveDataLevel
                    != RalnoRa.Entities.SensitiveData.MaxUserSensitiveLevel)
                {
                    foreach (TableColumn col in dataGridCustomers.Columns)
                    {
                        col.OnCellRendererFunc += (Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
                             Gtk.TreeModel model, Gtk.TreeIter iter) =>
                            {
                                var treeData = model.GetPath(iter);
                                if (treeData?.Indices != null)
                                {
                                    var entityContact = dataGridCustomers.GetDocumentFromIndex(treeData.Indices[0]);
                                    string propertyName = col.SourceColumnName;

                                    // "holder" is removed case-insensitively from the column's
                                    // source name, so the sensitivity check uses the underlying
                                    // property name.
                                    if (StringUtils.Contains(propertyName, "holder", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        propertyName = Regex.Replace(propertyName, "holder", "", RegexOptions.IgnoreCase);
                                    }

                                    // A sensitive value is replaced by the same number of
                                    // asterisks, so its length stays visible.
                                    if (RalnoRa.Framework.SensitiveDataManager.IsPropertySensitiveData(typeof(EntityContactsBE), propertyName,
                                        entityContact, true))
                                    {
                                        ((Gtk.CellRendererText)cell).Text = new string('*', ((Gtk.CellRendererText)cell).Text.Length);
                                    }
                                }
                            };
                    }
                }

                // The list is handed to the grid after the renderer functions are attached, so the
                // masking applies to the rows it shows.
                dataGridCustomers.ModifyList(listOfCustomersContacts);

                dataGridCustomers.RowActivated += OnDataGridCustomerClick;

                // Activating a row fires OnDataGridCustomerClick and also clears the contact
                // entries through the tree view's own event.
                dataGridCustomers.TreeView.RowActivated += (a, b) =>
                {
                    CleanContactEntrys();
                };

                hboxGridContacts.Add(dataGridCustomers);
                hboxGridContacts.ShowAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Asks for yes/no confirmation, deletes the selected contact from storage, then removes it
        /// from the grid. The storage delete runs first, so if it throws the row stays and the
        /// error is logged and shown.
        /// </summary>
        protected void OnBtRemoveContactClicked(XDctrButtonWT sender)
        {
            try
            {
                if (dataGridCustomers.GetSelectedDocument() != null &&
                        MessageDG.ShowQuestionYesNo(
                                this, Constant.ApplicationName,
                                Language.Translate(6001) + "?") == MessageDG.MessageResponse.Yes)
                {
                    new RalnoRa.Data.EntityContactsProvider().Delete(dataGridCustomers.GetSelectedDocument());
                    dataGridCustomers.RemoveDocument();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
                MessageDG.ShowError(this, "", (string)ex.Message);
            }
        }

        /// <summary>
        /// The contact entries are enabled only once a customer is loaded.
        /// </summary>
        protected void OnBtAddContactClicked(XDctrButtonWT sender)
        {
            if (customer != null)
                EnableContactEntrys(true);
        }

        #endregion
	}
}
