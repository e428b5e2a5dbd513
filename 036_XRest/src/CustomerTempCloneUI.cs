/*
 * Shows a modal, borderless dialog where the user enters a customer's VAT number, name, address,
 * postal code, city, state and country, then makes the result the main window's current customer.
 * BuildWindow creates every widget on a fixed container and wires the handlers. Typing a VAT
 * number fills fields from the in-memory entity list, and an optional web button fills them from
 * an online VAT lookup. OnButtonOkClicked clones the current global customer and copies the form
 * into the clone. It then either updates an existing derived record with the same base key and
 * VAT, or saves a new record under a numbered key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Action = System.Action;
using Math = System.Math;

namespace XRest
{
	public class CustomerTempCloneUI : Gtk.Window
    {
        private Entity _customer = null;

        private Entity _customerUpdate = null;

        private global::Gtk.Fixed fxMain;

		private global::Gtk.Label label1;

		private global::Gtk.Label labelVat;

		private global::Gtk.Entry entryName;

		private XDctrButtonWT evtName;

		private global::Gtk.Entry entryVat;

		private XDctrButtonWT evtVat;

        //ADDRESS
        private global::Gtk.Entry entryAddress;

        private XDctrButtonWT evtAddress;
        
        private global::Gtk.Entry entryPostalCode;

        private XDctrButtonWT evtPostalCode;

        private global::Gtk.Entry entryCity;

        private XDctrButtonWT evtCity;

        private global::Gtk.Entry entryState;

        private XDctrButtonWT evtState;

		private global::Gtk.Entry txtPhone;

        private XDctrButtonWT evtPhone;

		private global::Gtk.ComboBox entryComboCountry;

        private global::Gtk.ComboBoxEntry entryTaxItems;
        
        /// <summary>
        /// Holds only the most recently opened on-screen keyboard. Each edit button replaces it
        /// with a new keyboard bound by ref to that button's own entry.
        /// </summary>
        private KeyboardWT qwertyKeyboard;

		private XDctrButtonWT buttonOk;

        private XDctrButtonWT buttonWeb;

		private XDctrButtonWT buttonCancel;

		private Gtk.Window _parent = null;
		
        private XConfigBE _xconfig = null;

        /// <summary>
        /// The window size is requested in unscaled pixels, while fxMain requests ViewUtils-scaled
        /// sizes for the same 700 by 500 area.
        /// </summary>
        private int formWidth = 700;		// Width of the form
        
        private int formHeight = 500;		// Height of the form

		private bool _isCustomerTemp = false;

        public delegate void FinishEventHandler(Entity customer);
        public event FinishEventHandler editionDoneEvent;

        

        public CustomerTempCloneUI(Gtk.Window parentWindow)
            : base(Gtk.WindowType.Toplevel)
        {
            // _parent must be stored before BuildWindow runs, because BuildWindow reads it to set
            // TransientFor, which keeps the dialog above its caller and centred on it.
            _parent = parentWindow;
            BuildWindow();
        }

        // Build the form of the window
        private void BuildWindow()
        {
            this.TransientFor = _parent;
            this.Modal = true;
            this.Name = "XRest.EditItemsTaxesTaskUI";
            this.Title = "Editar Tarefa";
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.Decorated = false;
            this.BorderWidth = ((uint)(3));
            this.Resizable = false;
            this.AllowGrow = false;
            this.WidthRequest = this.formWidth;
            this.HeightRequest = this.formHeight;
            this._customer = new Entity();

            this.fxMain = new global::Gtk.Fixed();
            this.fxMain.WidthRequest = ViewUtils.scale(700);
            this.fxMain.HeightRequest = ViewUtils.scaleHeight(500);
            this.Add(this.fxMain);
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fxMain, ViewUtils.scale(700), ViewUtils.scaleHeight(500));

            // label1 is reused for every heading. Each Put keeps the earlier label inside fxMain,
            // so in the end the field refers only to the last heading created.
            this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(103);
            this.fxMain.Put(this.label1, ViewUtils.scale(25), ViewUtils.scaleHeight(25));

            this.entryName = new global::Gtk.Entry();
            this.entryName.WidthRequest = ViewUtils.scale(400);
            this.entryName.HeightRequest = ViewUtils.scaleHeight(30);
            this.entryName.IsEditable = true;
            this.entryName.Sensitive = true;
			this.entryName.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entryName.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            this.fxMain.Put(this.entryName, ViewUtils.scale(25), ViewUtils.scaleHeight(50));

            // Each entry gets a companion button placed to its right that opens an on-screen
            // keyboard writing into that entry. The same pattern repeats for VAT, address, postal
            // code, city and state.
            this.evtName = new XDctrButtonWT(ButtonType.Normal4);
            this.evtName.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryName, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtName, ViewUtils.scale(425 + 10), ViewUtils.scaleHeight(57 - 10));

			this.labelVat = new global::Gtk.Label();
			SkinUtilsUI.Font.SetLabelFont(this.labelVat, true, SkinUtilsUI.Font.FontSize.H2);
			this.labelVat.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(2513);
			this.fxMain.Put(this.labelVat, ViewUtils.scale(25), ViewUtils.scaleHeight(90));

			this.entryVat = new global::Gtk.Entry();
			this.entryVat.WidthRequest = ViewUtils.scale(200);
			this.entryVat.HeightRequest = ViewUtils.scaleHeight(30);
			this.entryVat.IsEditable = true;
			this.entryVat.Sensitive = true;
			this.entryVat.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entryVat.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
			// Changed fires on every edit, including each keystroke and any text set by the
			// keyboard, so the lookup in OnEntryVatChanged runs repeatedly while the VAT number is
			// typed.
			this.entryVat.Changed += OnEntryVatChanged;
			this.fxMain.Put(this.entryVat, ViewUtils.scale(25), ViewUtils.scaleHeight(120));

            this.evtVat = new XDctrButtonWT(ButtonType.Normal4);
            this.evtVat.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryVat, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtVat, ViewUtils.scale(235), ViewUtils.scaleHeight(127 - 10));

			// The online lookup button is created only when the terminal configuration enables
			// OnlineVat. Otherwise buttonWeb stays null and nothing is placed at that spot.
			if(IniFile.TerminalConfiguration.OnlineVat)
			{
				this.buttonWeb = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls+ "world.png", ViewUtils.scale(35), ViewUtils.scaleHeight(35)));
				this.buttonWeb.Clicked += (XDctrButtonWT a) =>
				{
                    string name = "";
				    string address = "";
				    string postalCode = "";
				    string state = "";
				    
				    // The lookup runs only when the trimmed name entry is blank, so it never
				    // overwrites a typed name. When a name is present, the same "no data" message
				    // is shown instead.
				    if(entryName.Text.Trim() == "" && IniFile.TerminalConfiguration.OnlineVat)
				    {	
				    	try
				    	{
				    		// The country code passed to the lookup is fixed to "PT", whatever
				    		// country is selected in the combo.
				    		VATCheck eu = new VATCheck("PT", entryVat.Text);
						    bool gotClient = eu.getData();
						    Console.WriteLine("Got client? " + gotClient);
					    	if (gotClient)
					    	{
					    		name = eu.Name;
							    // The returned address is split on newlines. The first line
							    // becomes the address, and the last line is read as a postal code
							    // followed by a place name. Example: "Rua A 1\n1000-001 Lisboa"
							    // gives address "Rua A 1", postal code "1000-001" and state
							    // "Lisboa ", because each remaining token is appended with a
							    // trailing space.
							    string[] addressPostalCode = eu.Address.Split('\n');
							    address = addressPostalCode[0];

							    string[] postalAndCity = addressPostalCode[addressPostalCode.Length - 1].Split(' ');

							    postalCode = postalAndCity[0];
							    string strState = "";
							    for (int i = 1; i < postalAndCity.Length; i++)
							    {
								    strState += postalAndCity[i] + " ";
							    }
							    state = strState;
					    		entryName.Text = name;
								// The place name goes into entryState, not entryCity. These
								// entries are created later in BuildWindow, but the handler runs
								// only on click, after they exist.
								entryState.Text = state;
								entryAddress.Text = address;
								entryPostalCode.Text = postalCode;
					    	}
					    	else
					    	{
					    		MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foi possivel obter dados sobre este NIF");
					    	}
				    	}
				    	catch (Exception e)
				   	 	{
					    	// A lookup exception is only logged. The form keeps its current values
					    	// and no message is shown.
					    	Log.Write(e);
				    	}
				    }
				    else
				    {
				    	MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foi possivel obter dados sobre este NIF");
				    }
				};
				this.fxMain.Put(this.buttonWeb, ViewUtils.scale(285), ViewUtils.scaleHeight(117));
			}

			this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(4302);
            this.fxMain.Put(this.label1, ViewUtils.scale(25), ViewUtils.scaleHeight(160));
			
			this.entryAddress = new global::Gtk.Entry();
			this.entryAddress.WidthRequest = ViewUtils.scale(500);
			this.entryAddress.HeightRequest = ViewUtils.scaleHeight(30);
			this.entryAddress.IsEditable = true;
			this.entryAddress.Sensitive = true;
			this.entryAddress.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entryAddress.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
			this.fxMain.Put(this.entryAddress, ViewUtils.scale(25), ViewUtils.scaleHeight(190));

            this.evtAddress = new XDctrButtonWT(ButtonType.Normal4);
            this.evtAddress.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryAddress, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtAddress, ViewUtils.scale(535), ViewUtils.scaleHeight(197 - 10));

            this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(104);
            this.fxMain.Put(this.label1, ViewUtils.scale(25), ViewUtils.scaleHeight(230));
			
			this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(4304);
            this.fxMain.Put(this.label1, ViewUtils.scale(235), ViewUtils.scaleHeight(230));

			this.entryPostalCode = new global::Gtk.Entry();
			this.entryPostalCode.WidthRequest = ViewUtils.scale(160);
			this.entryPostalCode.HeightRequest = ViewUtils.scaleHeight(30);
			this.entryPostalCode.IsEditable = true;
			this.entryPostalCode.Sensitive = true;
			this.entryPostalCode.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entryPostalCode.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
			this.fxMain.Put(this.entryPostalCode, ViewUtils.scale(25), ViewUtils.scaleHeight(260));

            this.evtPostalCode = new XDctrButtonWT(ButtonType.Normal4);
            this.evtPostalCode.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryPostalCode, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtPostalCode, ViewUtils.scale(200), ViewUtils.scaleHeight(267 - 10));
			
            this.entryCity = new global::Gtk.Entry();
            this.entryCity.WidthRequest = ViewUtils.scale(290);
            this.entryCity.HeightRequest = ViewUtils.scaleHeight(30);
            this.entryCity.IsEditable = true;
            this.entryCity.Sensitive = true;
            this.entryCity.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            this.entryCity.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            this.fxMain.Put(this.entryCity, ViewUtils.scale(25), ViewUtils.scaleHeight(330));

            this.evtCity = new XDctrButtonWT(ButtonType.Normal4);
            this.evtCity.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryCity, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtCity, ViewUtils.scale(335), ViewUtils.scaleHeight(337 - 10));

            this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(4260);
            this.fxMain.Put(this.label1, ViewUtils.scale(25), ViewUtils.scaleHeight(300));

            this.entryState = new global::Gtk.Entry();
            this.entryState.WidthRequest = ViewUtils.scale(300);
            this.entryState.HeightRequest = ViewUtils.scaleHeight(30);
            this.entryState.IsEditable = true;
            this.entryState.Sensitive = true;
            this.entryState.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            this.entryState.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
            this.fxMain.Put(this.entryState, ViewUtils.scale(245), ViewUtils.scaleHeight(260));

            this.evtState = new XDctrButtonWT(ButtonType.Normal4);
            this.evtState.Clicked += (XDctrButtonWT a) =>
            {
                qwertyKeyboard = new KeyboardWT(this, ref this.entryState, false, true);
                qwertyKeyboard.Modal = true;
            };
            this.fxMain.Put(this.evtState, ViewUtils.scale(545), ViewUtils.scaleHeight(267 - 10));

			this.label1 = new global::Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(this.label1, true, SkinUtilsUI.Font.FontSize.H2);
            this.label1.LabelProp = global::RalnoRa.Utils.Localization.Language.Translate(4261);
            this.fxMain.Put(this.label1, ViewUtils.scale(25), ViewUtils.scaleHeight(365));

			// Country names are taken in the dictionary's enumeration order. The selected index is
			// later mapped back to a code with Keys.ElementAtOrDefault, which relies on Keys and
			// Values enumerating in the same order. With no selection (index -1),
			// ElementAtOrDefault yields null.
			string[] countriesNames = new string[Localization.GetISO31661Alpha2().Count];
            int p = 0;
            foreach (KeyValuePair<string, string> c in Localization.GetISO31661Alpha2())
            {
                countriesNames[p] = c.Value;
                p++;
            }

			this.entryComboCountry = new Gtk.ComboBox(countriesNames);
			this.entryComboCountry.WidthRequest = ViewUtils.scale(300);
			this.entryComboCountry.HeightRequest = ViewUtils.scaleHeight(30);
			this.entryComboCountry.Sensitive = true;
			this.entryComboCountry.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			this.entryComboCountry.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(14)));
			this.fxMain.Put(this.entryComboCountry, ViewUtils.scale(25), ViewUtils.scaleHeight(390));

			// Preselects the combo by index, so GetCountryPosition must count positions in the
			// same order as the list built above.
			this.entryComboCountry.Active = Localization.GetCountryPosition();

			this.buttonOk = new XDctrButtonWT(ButtonType.Ok);
			this.buttonOk.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(40));
			this.buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonOkClicked);
			this.fxMain.Put(this.buttonOk, ViewUtils.scale(560), ViewUtils.scaleHeight(430));

			this.buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
			this.buttonCancel.SetSizeRequest(ViewUtils.scale(130), ViewUtils.scaleHeight(40));
			this.buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCancelClicked);
			this.fxMain.Put(this.buttonCancel, ViewUtils.scale(420), ViewUtils.scaleHeight(430));

            // If loading the configuration throws, the exception is swallowed and _xconfig stays
            // null.
            try
            {
                XConfigMemoryHelper controller = new XConfigMemoryHelper();
                _xconfig = controller.Get(IniFile.ConfigID);
            }
            catch (Exception)
            {
            }

			// ShowAll is needed because the widgets are created hidden and would not appear
			// otherwise.
			this.ShowAll();
        }

		/// <summary>
		/// Copies name, address, city, state and postal code from the first in-memory entity whose
		/// VAT equals the entry text exactly. Country, discount and all other data are left
		/// unchanged. Blank text is ignored, and when nothing matches the form is left untouched.
		/// </summary>
		void OnEntryVatChanged(object sender, EventArgs e)
		{
			if(string.IsNullOrEmpty(this.entryVat.Text)) return;
			Entity _e = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.Vat == this.entryVat.Text);

			if(_e != null)
			{
				this.entryName.Text = _e.Name;
				this.entryAddress.Text = _e.Address;
				this.entryCity.Text = _e.City;
				this.entryState.Text = _e.State;
				this.entryPostalCode.Text = _e.PostalCode;


			}
		}

        // Cancel button Event
        private void OnButtonCancelClicked(XDctrButtonWT button)
        {
            // Closes without saving anything and without changing the current customer.
            this.Destroy();
        }

        /// <summary>
        /// Validates the VAT number, then either reuses a derived customer record matching the
        /// current customer's base key and VAT, or creates a new one. In both cases that record
        /// becomes the main window's customer.
        /// </summary>
        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            EntityProvider pd = new EntityProvider();

			// A VAT number is required. The dialog stays open so the user can correct it.
			if(String.IsNullOrEmpty(entryVat.Text))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Localization.Language.Translate(43919));
				return;
			}

			// The VAT number is checked against the ISO code of the selected country. An invalid
			// number is still accepted if the user answers Yes.
			if(!FunctionValidation.ValidateVat(entryVat.Text, Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(this.entryComboCountry.Active)))
			{
				MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this,
					Constant.ApplicationName, Localization.Language.Translate(43920));

				if(response == MessageDG.MessageResponse.No)
				{
					return;
				}
			}

			Entity temp = null;

			if(GlobalVars.GlobalCustomer != null)
			{
				// Cloning leaves the global customer unchanged while the copy receives the form's
				// values. The copy also carries fields the form does not show, such as Discount,
				// which is compared and copied below.
				temp = GlobalVars.GlobalCustomer.Clone();
			}
			else
			{
				temp = new Entity();
			}

			// Keys built by this method have the form "counter_KEY", so an underscore marks the
			// current customer as one of those derived records. Deriving from it again is refused
			// and the dialog closes.
			if(temp.KeyId.Contains("_"))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Localization.Language.Translate(43921));
				this.Destroy();
				return;
			}
			
			temp.Vat = entryVat.Text;
			temp.Name = entryName.Text;
			temp.Address = entryAddress.Text;
			temp.City = entryCity.Text;
			temp.State = entryState.Text;
			temp.PostalCode = entryPostalCode.Text;
			temp.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(this.entryComboCountry.Active);

			// Looks for an earlier derived record of the same base customer with the same VAT: its
			// key must end with "_" plus the uppercased base key. A different VAT therefore leads
			// to a new record rather than an update.
			Entity customer = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId.EndsWith("_" + temp.KeyId.ToUpper()) && o.Vat == temp.Vat);

			if(customer != null)
			{
				// Writes only when a shown field or the discount differs. Choosing an unchanged
				// record just selects it, with no save.
				if(customer.Name != entryName.Text || customer.Address != entryAddress.Text || customer.City != entryCity.Text ||
					customer.State != entryState.Text || customer.PostalCode != entryPostalCode.Text ||
					customer.Country != Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(this.entryComboCountry.Active) ||
				   customer.Discount != temp.Discount)
				{
					customer.Name = entryName.Text;
					customer.Address = entryAddress.Text;
					customer.City = entryCity.Text;
					customer.State = entryState.Text;
					customer.PostalCode = entryPostalCode.Text;
					customer.Country = Localization.GetISO31661Alpha2().Keys.ElementAtOrDefault(this.entryComboCountry.Active);
					customer.Discount = temp.Discount;
					
					// Saves with the second argument false, unlike the true used when creating a
					// record below. It then signals an update and refreshes the in-memory copy.
					pd.Save(customer, false);
					
					DataOperationsManager.OnUpdate(customer);
					GlobalVars.AddEntityToMemory(customer);
				}
				
				MainWindow.SetCustomer(customer);

				this.Destroy();
				return;
			}

			// Finds the smallest positive counter whose key is not yet in memory. Example: base
			// key "c12", with "1_C12" and "2_C12" already present, gives counter 3 and key
			// "3_C12". Only the in-memory list is checked, not the database.
			string tempKeyId = "{0}_{1}";
			int counter = 0;
			bool exit = false;
			while(!exit)
			{
				counter++;

				if(GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == String.Format(tempKeyId, counter, temp.KeyId.ToUpper()))
				   == null)
				{
					exit = true;
				}
			}

			// The base key is uppercased here, matching the EndsWith test used to find existing
			// derived records.
			temp.KeyId = String.Format(tempKeyId, counter, temp.KeyId.ToUpper());

            try
            {
				// The record is persisted first, then added to memory, announced as created and
				// selected. If any step throws, the error is logged and shown, and the dialog
				// stays open so the user can retry.
				pd.Save(temp, true);

				GlobalVars.AddEntityToMemory(temp);

				DataOperationsManager.OnCreate(temp);
				
				MainWindow.SetCustomer(temp);
				
				this.Destroy();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                MessageDG.ShowError(this, Constant.ApplicationName, Localization.Language.Translate(43922));
            }
        }
    }
}
