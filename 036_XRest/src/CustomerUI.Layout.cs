/*
 * Builds the whole customer editing window in code: a borderless, fixed-size GTK window whose
 * content is a Fixed container holding one VBox, with a scrolled main notebook on top and a button
 * bar at the bottom. MyBuild fills notebook1 with four tabs in turn: the customer record itself
 * (columns of single-tab notebooks), contacts, extra addresses and CRM history. Nearly every
 * customer field is paired with a SensitiveDataWT marker and recorded in
 * _sensitiveEntityDataDictionary. Contact fields go into _sensitiveCustomerContactDataDictionary
 * under "ContactList." keys. Offline mode disables data buttons, and most click handlers are wired
 * last, once every button exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using System.Xml.XPath;
using RalnoRa.Data;
using HollyLibrary;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;

namespace XRest
{
	public partial class CustomerUI : Gtk.Window
	{		
		
		/// <summary>
		/// Builds the widget tree and must run before the window is shown. It calls Add and Count
		/// directly on the two sensitive-data dictionaries, _priceTableList and
		/// GlobalVars.GlobalListRegions, so these must already exist. It also reads emailMaxTries
		/// and _defaultDeliveryRegionID as already set. The same string keys are added on every
		/// call, so a second call would try to add them again. hb1, configurationsVBox,
		/// coordinatesBt and the local ImgPhone are reused as scratch variables, so afterwards they
		/// refer to the last widget built with them.
		/// </summary>
		private void MyBuild ()
		{
			// hb1 starts as the top row of the first tab: the picture column, then the number and
			// search column. Below, it is packed into customersVBox and pointed at a new HBox, a
			// pattern repeated for most rows. Reassigning the field does not detach the earlier
			// row, which stays owned by its parent box.
			hb1 = new HBox();
            
			// The Name string differs from the class name, so code that finds this window by Name
			// must use this exact string. The title comes from the translation table.
			this.Name = "XRest.CustomerDG";
			this.Title = String.Format(Language.Translate(4282));

			// With Resizable, AllowGrow and Decorated all false, the window has no border and a
			// size set only by the requests below. All content must fit the scaled 1024 by 768
			// area or scroll inside ScroolBarLarge.
			this.Resizable = false;
			this.AllowGrow = false;
			this.Decorated = false;
			// The layout is designed for 1024 by 768. ViewUtils.scale and scaleHeight convert
			// those design pixels for the current screen, and the same pair of calls sizes the
			// background and customersMainVBox, so the three stay equal.
			this.WidthRequest = ViewUtils.scale(1024);
			this.HeightRequest = ViewUtils.scaleHeight(768);
			
			fix = new Fixed ();
			
			// The background is painted on the Fixed container at the same scaled size before that
			// container is added to the window. customersMainVBox is put on it at 0,0 at the end
			// of MyBuild.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			this.Add (fix);

			customersMainVBox= new VBox ();					
			customersMainVBox.Name = "vbox2";
			// BorderWidth 10 leaves a margin inside the box. The scrolled notebook and the button
			// bar sit 10 pixels in from each edge, while the box itself matches the window size.
			customersMainVBox.BorderWidth = 10;
			customersMainVBox.WidthRequest = ViewUtils.scale(1024);
			customersMainVBox.HeightRequest = ViewUtils.scaleHeight(768);
			
			// A Notebook cannot scroll on its own, so the main notebook is wrapped in a Viewport
			// inside this ScrolledWindow. Tabs taller than the window then scroll instead of
			// pushing the button bar off screen.
			ScroolBarLarge = new ScrolledWindow ();
			ScroolBarLarge.CanFocus = true;
			ScroolBarLarge.Name = "ScroolBarLarge";
			ScroolBarLarge.ShadowType = ShadowType.None;
			Viewport viewport1 = new Viewport ();
			viewport1.ShadowType = ShadowType.None;
			
			//NOTEBOOK GERAL
            notebook1 = new NotebookXD();
			notebook1.Name = "notebook1";
			// OnNotebook1SwitchPage is attached before any tab exists. Any page switch that
			// happens while tabs are added later in MyBuild therefore already reaches it.
			notebook1.SwitchPage += OnNotebook1SwitchPage;
			viewport1.Add (notebook1);
			ScroolBarLarge.Add (viewport1);
			
			// customerMainHBox becomes the first tab of notebook1 and holds the columns of the
			// customer record. vbox6 holds personal data and address, vbox5 holds credit, other
			// information and social media, and vbox7 holds configuration, card, documents and
			// sensitive-data notebooks.
			customerMainHBox = new HBox();
			customerMainHBox.Name = "hbox2";
			//------------------------------------
			vbox6 = new VBox ();
			vbox6.Name = "vbox6";
			//------------------------------------
			notebook6 = new NotebookXD();
			notebook6.Name = "notebook6";
			//------------------------------------

			notebookAddress = new NotebookXD();
			notebookAddress.Name = "notebookAddress";

			// Each NotebookXD in the customer tab receives exactly one tab in this method, so its
			// tab label acts as the heading of one group of rows.
			notebookSocialMedia = new NotebookXD();
			notebookSocialMedia.Name = "notebookSocialMedia";

			
			hbox3 = new HBox ();
			hbox3.Name = "hbox3";
			
			customersVBox = new VBox ();
			customersVBox.Name = "vbox3";
			// Spacing 5 separates the rows of the left column. Most rows below are an HBox with a
			// label, a SensitiveDataWT marker and a field, in that order.
			customersVBox.Spacing = 5;

			VBox vbox41 = new VBox();
			// The photo is fixed at 100 by 100. The Pixbuf constructor's last argument, false,
			// turns off aspect preservation, so default.png is scaled to exactly that size even
			// when the image is not square.
			_photo = new Gtk.Image();
            _photo.WidthRequest = 100;
            _photo.HeightRequest = 100;
			// The default picture is loaded only when the file exists. Otherwise _photo stays
			// empty and the form still builds.
			if (System.IO.File.Exists (Constant.PathImageUsers + "default.png"))
			{
				_photo.Pixbuf = new Pixbuf(Constant.PathImageUsers + "default.png", 100, 100, false);
			}
            vbox41.PackStart(_photo, false, false, 0);
            XDctrButtonWT btLoad = new XDctrButtonWT(ButtonType.DelegateProcess);
            btLoad.WidthRequest = 122;
            // The height of many buttons, entries and combos in this method comes from
            // emailMaxTries, so changing that field changes row height across the form.
            btLoad.HeightRequest = emailMaxTries;
            btLoad.Name = "btLoad";
            btLoad.Text = Language.Translate(4313) + ":";
            // LoadPhoto is wired here at creation, unlike the main buttons, whose handlers are
            // attached at the end of MyBuild.
            btLoad.Clicked += LoadPhoto;
            vbox41.PackStart(btLoad, false, false, 0);

            // The marker is packed before the photo column, to its left. _photo is then registered
            // under the Picture key together with that marker.
            SensitiveDataWT sensitiveDataPicture = new SensitiveDataWT();
            hb1.PackStart(sensitiveDataPicture, false, false, 0);
			hb1.PackStart(vbox41, false, false, 0);

			// Each registration pairs a marker widget (Item1) with the widgets that show or act on
			// that field (Item2). The key is usually the Entity property name produced by nameof.
			// The keys added in this method are all distinct, and any lookup must use the same
			// string.
			_sensitiveEntityDataDictionary.Add(nameof(Entity.Picture), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPicture, new List<Widget>() { _photo }));

			VBox vbox4 = new VBox();

			HBox hboxNumber = new HBox();
			labelNumber = new Label ();
			labelNumber.Text = Language.Translate(4255) + ":";
				
			// vbox4 stacks the number label, then the row with the previous and next arrows around
			// the number entry and the search button. The entity-type filter is packed at its end.
			vbox4.PackStart (labelNumber, false, false, 0);
			leftSwitch = new XDctrButtonWT();
            if (System.IO.File.Exists(Constant.PathImageReports + "leftarrow.png"))
			{
				// The arrow images are requested at 35 wide and emailMaxTries high, with aspect
				// preservation off. A missing file leaves the button with no image and with empty
				// text.
				leftSwitch.Image = new Pixbuf(Constant.PathImageReports + "leftarrow.png", 35, emailMaxTries, false);
			}
			leftSwitch.Text = "";

			hboxNumber.PackStart (leftSwitch, false, false, 0);
			entryNumber = new EntryXD();
			entryNumber.WidthRequest = 100;
			entryNumber.HeightRequest = emailMaxTries;
			entryNumber.CanFocus = true;
			entryNumber.Name = "entryNumero";
			entryNumber.IsEditable = true;
			// Xalign 1.0 right-aligns the number inside the entry.
			entryNumber.Xalign = 1.0f;
			hboxNumber.PackStart (entryNumber, true , false, 0);
			
			rightSwitch = new XDctrButtonWT();
			if (System.IO.File.Exists (Constant.PathImageReports + "rightarrow.png")) {
				rightSwitch.Image = new Pixbuf (Constant.PathImageReports + "rightarrow.png", 35, emailMaxTries, false);
			}
			rightSwitch.Text = "";
					
			hboxNumber.PackStart (rightSwitch, false, false, 0);

			
			// btSearch has an empty text and the SearchProcess look. Its Clicked handler is
			// attached at the end of MyBuild together with the other main buttons.
			btSearch = new XDctrButtonWT(ButtonType.SearchProcess);
			btSearch.HeightRequest = emailMaxTries;
			btSearch.Name = "btSearch";

			btSearch.Text = "";
			hboxNumber.PackStart (btSearch,false, false,0);
			vbox4.PackStart (hboxNumber,false, false, 0);
			
			////FILTRO POR ENTIDADES
			HBox entityFilter = new HBox();
			cbEntitiesTypes = new Gtk.ComboBox();
			cbEntitiesTypes.HeightRequest = emailMaxTries;
			// The entity-type filter combo is created empty and insensitive. It is registered
			// under the EntityType key, which nameof produces from the type itself rather than
			// from an Entity member.
			cbEntitiesTypes.Sensitive = false;
			SensitiveDataWT sensitiveDataEntityTypes = new SensitiveDataWT();
			entityFilter.PackStart(sensitiveDataEntityTypes, false, false, 0);
			entityFilter.PackStart(cbEntitiesTypes, true, true, 0);
			// PackEnd places the filter row at the bottom of vbox4, below the number row, however
			// many PackStart children come before it.
			vbox4.PackEnd(entityFilter, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(EntityType), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataEntityTypes, new List<Widget>() { cbEntitiesTypes }));
		
			
			hb1.PackStart (vbox4, false, false, 0);

			// The first row is packed into customersVBox. hb1 is then pointed at a fresh HBox for
			// the entity-types row.
			customersVBox.PackStart (hb1, false, false, 0);
			hb1 = new HBox();
			Label labelEntityTypes = new Label(Language.Translate(32233) + ":");
			labelEntityTypes.WidthRequest = 122;
			labelEntityTypes.Xalign = 0;
			entryEntityTypes = new EntryXD();
			entryEntityTypes.HasFrame = true;
			// entryEntityTypes is read-only; types are changed through the edit button wired to
			// AddEntityTypes_Clicked.
			entryEntityTypes.IsEditable = false;
			SensitiveDataWT sensitiveDataEntityType = new SensitiveDataWT();
			XDctrButtonWT addEntityType = new XDctrButtonWT();
			addEntityType.Image = ResourceManagerUtil.GetPixbuf("16x16.white_edit.png");
			addEntityType.HeightRequest = 23;
			addEntityType.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(AddEntityTypes_Clicked);

			hb1.PackStart (labelEntityTypes, false, false, 0);
			hb1.PackStart(sensitiveDataEntityType, false, false, 0);
			hb1.PackStart (entryEntityTypes,true,true,0);
			hb1.PackStart(addEntityType, false, false, 0);
			_sensitiveEntityDataDictionary.Add(nameof(Entity.Types), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataEntityType, new List<Widget>() { entryEntityTypes }));

			customersVBox.PackStart (hb1, false, false, 0);

			//NOME 1
			hb1 = new HBox ();
			labelName = new Label ();
			// The row labels in this column request width 122 with Xalign 0, so every field starts
			// at the same x position down the tab, left-aligned text beside it.
			labelName.WidthRequest = 122;
			labelName.Name = "labelNome";
			labelName.Xalign = 0;
			labelName.LabelProp = string.Format (Language.Translate(30817) + ":");
            SensitiveDataWT sensitiveDataName = new SensitiveDataWT();
            entryName = new EntryXD ();
			entryName.HasFrame = true;	
			// MaxLength 100 stops the entry from accepting more than 100 characters for the name.
			entryName.MaxLength = 100;
			hb1.PackStart (labelName, false,false,0);
            hb1.PackStart(sensitiveDataName, false, true, 0);
			hb1.PackStart (entryName,true,true,0);

            // nameof(Name) resolves to the string "Name", the same key as Entity.Name would
            // give. It is kept as written because it must match the lookup key.
            _sensitiveEntityDataDictionary.Add(nameof(Name), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataName, new List<Widget>() { entryName }));

			customersVBox.PackStart (hb1, false, false, 0);

			//DATA NASCIMENTO
			hb1 = new HBox ();
			labelBirthDate = new Label ();
			labelBirthDate.WidthRequest = 122;
			labelBirthDate.Name = "labelDataNascimento";
			labelBirthDate.Xalign = 0;
			labelBirthDate.LabelProp = string.Format (Language.Translate(4309) + ":");
            SensitiveDataWT sensitiveDataBirthDate = new SensitiveDataWT();
            comboBirthDate = new HDateEdit ();
			comboBirthDate.DateTimeFormatType = DateTimeFormatTypeEnum.CustomFormat;
			// The CustomFormat yyyy-MM-dd, combined with the starting date of 1980-01-01, shows
			// "1980-01-01" until a customer's own date is loaded into the widget.
			comboBirthDate.CustomFormat = "yyyy-MM-dd";
			comboBirthDate.CurrentDate = new  DateTime (1980,1,1);
			
			hb1.PackStart (labelBirthDate, false,false,0);
            hb1.PackStart(sensitiveDataBirthDate, false, false, 0);
			hb1.PackStart (comboBirthDate,true,true,0);
            _sensitiveEntityDataDictionary.Add(nameof(Entity.DateOfBirth), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataBirthDate, new List<Widget>() { comboBirthDate }));
            customersVBox.PackStart (hb1, false, false, 0);

			hbNif = new HBox ();
			labelNif = new Gtk.Label ();
			labelNif.WidthRequest = 122;
			labelNif.Name = "labelNif";
			labelNif.Xalign = 0;
			// For any client country other than CountryCode.Brasil, the tax-number label comes
			// from the translation table; for Brasil it is the fixed text "CPF:". The same
			// entryNif holds the value in both cases.
			if(SolroMex.ClientCountryCode != (int)CountryCode.Brasil)
			{
				labelNif.LabelProp = string.Format (Language.Translate(4308) + ":");
			}
			else
			{
                labelNif.LabelProp = "CPF:";
			}
			
            SensitiveDataWT sensitiveDataVat = new SensitiveDataWT();
            entryNif = new EntryXD();
			entryNif.HasFrame = true;
			hbNif.PackStart (labelNif, false, false, 0);
            hbNif.PackStart(sensitiveDataVat, false, false, 0);
			hbNif.PackStart (entryNif, true, true, 0);

			// The edit-icon button calls LoadBrazilData_Clicked and the world-icon button calls
			// LoadPortugalData_Clicked. Both are packed whatever the client country is.
			loadBrazilDataButton = new XDctrButtonWT ();
			loadBrazilDataButton.Image = ResourceManagerUtil.GetPixbuf ("16x16.white_edit.png");
			loadBrazilDataButton.HeightRequest = 23;
			loadBrazilDataButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(LoadBrazilData_Clicked);
			hbNif.PackStart (loadBrazilDataButton, false, false, 0);

			loadPortugalDataButton = new XDctrButtonWT ();
			// world.png is loaded at 16 by 16 without the File.Exists check used for the arrows.
			// The file must therefore be present under Constant.PathImageControls when the window
			// is built.
			loadPortugalDataButton.Image = new Gdk.Pixbuf (Constant.PathImageControls + "world.png",16,16);
			loadPortugalDataButton.HeightRequest = 23;
			loadPortugalDataButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (LoadPortugalData_Clicked);
			hbNif.PackStart (loadPortugalDataButton, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Vat), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataVat, new List<Widget>() { entryNif }));
			
			customersVBox.PackStart (hbNif, false, false, 0);

			hb1 = new HBox ();
            lbIdentificationNumber = new Label(Language.Translate(14298) + ":");
            lbIdentificationNumber.WidthRequest = 122;
            lbIdentificationNumber.Xalign = 0f;

            SensitiveDataWT sensitiveDataIdentificationNumber = new SensitiveDataWT();
            entryIdentificationNumber = new EntryXD();
            entryIdentificationNumber.HasFrame = true;
            hb1.PackStart(lbIdentificationNumber, false, false, 0);
            hb1.PackStart(sensitiveDataIdentificationNumber, false, false, 0);
            hb1.PackStart(entryIdentificationNumber, true, true, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.IdentificationNumber), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataIdentificationNumber, new List<Widget>() { entryIdentificationNumber }));
            customersVBox.PackStart(hb1, false, false, 0);

            HBox hboxGenderNIF = new HBox();
            lblGender = new Label(Language.Translate(14130) + ":");
			lblGender.WidthRequest = 122;
			lblGender.Xalign = 0;

            SensitiveDataWT sensitiveDataSex = new SensitiveDataWT();
            // The gender combo holds two translated items. Active 0 selects the first one, so a
            // new customer starts on it.
            cmbGender = new ComboBox(new[] { Language.Translate(30241), Language.Translate(30242) });
			cmbGender.Active = 0;
			hboxGenderNIF.PackStart(lblGender, false, false, 0);
            hboxGenderNIF.PackStart(sensitiveDataSex, false, false, 0);
            hboxGenderNIF.PackStart(cmbGender, true, true, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.Gender), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataSex, new List<Widget>() { cmbGender }));
            customersVBox.PackStart(hboxGenderNIF, false, false, 0);
			
			
			hbIdentificationNumberInd = new HBox();
			labelIdentificationNumberInd = new Label ();
			labelIdentificationNumberInd.WidthRequest = 122;
			labelIdentificationNumberInd.Name = "labelMunicipalCode";
			labelIdentificationNumberInd.Xalign = 0;
			labelIdentificationNumberInd.LabelProp = "Indicador da IE:";
			
            SensitiveDataWT sensitiveDataIdentificationNumberIndicator = new SensitiveDataWT();
            // Each IdentificationNumberInd tuple becomes the text "<Item1> - <Item2>"; a tuple (1,
            // "abc") reads "1 - abc". Combo indices follow the order of that list, and Active 0
            // selects its first entry.
            cbIdentificationNumberInd = new Gtk.ComboBox(BrazilFiscalConfigBE.IdentificationNumberInd.Select(x => x.Item1.ToString() + " - " + x.Item2).ToArray());
			cbIdentificationNumberInd.Name = "cbIdentificationNumberInd";
			cbIdentificationNumberInd.Active = 0;
            hbIdentificationNumberInd.PackStart(labelIdentificationNumberInd, false, false, 0);
            hbIdentificationNumberInd.PackStart(cbIdentificationNumberInd, true, true, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.IdentificationNumberInd), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataIdentificationNumberIndicator, new List<Widget>() { cbIdentificationNumberInd }));
            customersVBox.PackStart(hbIdentificationNumberInd, false, false, 0);

			//TELEMOVEL 1
			hb1 = new HBox ();
			labelMobilePhone1 = new Label ();
			labelMobilePhone1.WidthRequest = 122;
			labelMobilePhone1.Name = "labelTelemovel1";
			labelMobilePhone1.Xalign = 0;
			labelMobilePhone1.LabelProp = string.Format (Language.Translate(4266) + " 1:");

            SensitiveDataWT sensitiveDataMobilePhone1 = new SensitiveDataWT();
            entryMobilePhone1 = new EntryXD ();
			entryMobilePhone1.HasFrame = true;
			entryMobilePhone1.Name = "entryMobilePhone1";
			// This call button and the others below, including the contact mobile ones, share
			// ImgPhone_ButtonClickEvent. They differ by Name: MobilePhone1, MobilePhone2,
			// ContactPhone and CustomerContactMobilePhone1 to 3.
			XDctrButtonWT ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "MobilePhone1";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			
			hb1.PackStart (labelMobilePhone1, false, false, 0);
            hb1.PackStart(sensitiveDataMobilePhone1, false, false, 0);
			hb1.PackStart (entryMobilePhone1,true,true,0);
			hb1.PackStart (ImgPhone, false, false, 1);

			// A row with an action button registers both widgets, so the entry and its call button
			// are grouped under one key.
			_sensitiveEntityDataDictionary.Add(nameof(Entity.MobilePhone1), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataMobilePhone1, new List<Widget>() { entryMobilePhone1, ImgPhone }));

			customersVBox.PackStart (hb1, false, false, 0);

			//TELEMOVEL 2
			hb1 = new HBox ();
			labelMobilePhone2 = new Label ();
			labelMobilePhone2.WidthRequest = 122;
			labelMobilePhone2.Name = "labelTelemovel2";
			labelMobilePhone2.Xalign = 0;
			labelMobilePhone2.LabelProp = string.Format (Language.Translate(4266) + " 2:");

            SensitiveDataWT sensitiveDataMobilePhone2 = new SensitiveDataWT();
            entryMobilePhone2 = new EntryXD ();
			entryMobilePhone2.HasFrame = true;
			entryMobilePhone2.Name = "entryMobilePhone2";
			// ImgPhone is a local reused for each call button. Once a button is packed and
			// registered, reassigning the variable does not affect it.
			ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "MobilePhone2";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			
			hb1.PackStart (labelMobilePhone2, false, false, 0);
            hb1.PackStart(sensitiveDataMobilePhone2, false, false, 0);
			hb1.PackStart (entryMobilePhone2,true,true,0);
			hb1.PackStart (ImgPhone, false, false, 1);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.MobilePhone2), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataMobilePhone2, new List<Widget>() { entryMobilePhone2, ImgPhone }));

			customersVBox.PackStart (hb1, false, false, 0);

			//EMAIL 1
			hb1 = new HBox ();
			labelEmail1 = new Label ();
			labelEmail1.WidthRequest = 122;
			labelEmail1.Name = "labelEmail1";
			labelEmail1.Xalign = 0;
			labelEmail1.LabelProp = string.Format (Language.Translate(4267) + " 1:");

            SensitiveDataWT sensitiveDataEmail1 = new SensitiveDataWT();
            entryEmail1 = new EntryXD ();
			entryEmail1.HasFrame = true;	
			
			hb1.PackStart (labelEmail1, false, false, 0);
            hb1.PackStart(sensitiveDataEmail1, false, false, 0);
			hb1.PackStart (entryEmail1, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Email1), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataEmail1, new List<Widget>() { entryEmail1 }));

			customersVBox.PackStart (hb1, false, false, 0);

			//EMAIL 2
			hb1 = new HBox ();
			labelEmail2 = new Label ();
			labelEmail2.WidthRequest = 122;
			labelEmail2.Name = "labelEmail2";
			labelEmail2.Xalign = 0;
			labelEmail2.LabelProp = Language.Translate(4267) + " 2:";

            SensitiveDataWT sensitiveDataEmail2 = new SensitiveDataWT();
            entryEmail2 = new EntryXD ();
			entryEmail2.HasFrame = true;	
			
			hb1.PackStart (labelEmail2, false, false, 0);
            hb1.PackStart(sensitiveDataEmail2, false, false, 0);
			hb1.PackStart (entryEmail2, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Email2), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataEmail2, new List<Widget>() { entryEmail2 }));

			customersVBox.PackStart (hb1, false, false, 0);

			//TELEFONE 1
			hb1 = new HBox ();
			labelPhone1 = new Label ();
			labelPhone1.WidthRequest = 122;
			labelPhone1.Name = "labelTelefone1";
			labelPhone1.Xalign = 0;
			labelPhone1.LabelProp = string.Format (Language.Translate(4264) + " 1:");

            SensitiveDataWT sensitiveDataPhone1 = new SensitiveDataWT();
            entryPhone1 = new EntryXD ();
			entryPhone1.HasFrame = true;
			entryPhone1.Name = "entryPhone1";
			
			hb1.PackStart (labelPhone1, false, false, 0);
            hb1.PackStart(sensitiveDataPhone1, false, false, 0);
			hb1.PackStart (entryPhone1, true, true, 0);
			// Here the row is packed before its dictionary entry is added. The two steps do not
			// depend on each other, so their order is free.
			customersVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Phone1), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPhone1, new List<Widget>() { entryPhone1 }));

			//TELEFONE 2
			hb1 = new HBox ();
			labelPhone2 = new Label ();
			labelPhone2.WidthRequest = 122;
			labelPhone2.Name = "labelTelefone2";
			labelPhone2.Xalign = 0;
			labelPhone2.LabelProp = string.Format (Language.Translate(4264) + " 2:");

            SensitiveDataWT sensitiveDataPhone2 = new SensitiveDataWT();
            entryPhone2 = new EntryXD ();
			entryPhone2.HasFrame = true;
			entryPhone2.Name = "entryPhone2";
			
			hb1.PackStart (labelPhone2, false, false, 0);
            hb1.PackStart(sensitiveDataPhone2, false, false, 0);
			hb1.PackStart (entryPhone2, true, true, 0);
			customersVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Phone2), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPhone2, new List<Widget>() { entryPhone2 }));

			//FAX 1
			hb1 = new HBox ();
			labelFax1 = new Label ();
			labelFax1.WidthRequest = 122;
			labelFax1.Name = "labelFax1";
			labelFax1.Xalign = 0;
			labelFax1.LabelProp = string.Format (Language.Translate(4265) + " 1:");

            SensitiveDataWT sensitiveDataFax1 = new SensitiveDataWT();
            entryFax1 = new EntryXD ();				
			entryFax1.HasFrame = true;
			
			hb1.PackStart (labelFax1, false, false, 0);
            hb1.PackStart(sensitiveDataFax1, false, false, 0);
			hb1.PackStart (entryFax1,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Fax1), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataFax1, new List<Widget>() { entryFax1 }));

			customersVBox.PackStart (hb1, false, false, 0);

			//FAX 2
			hb1 = new HBox ();
			labelFax2 = new Label ();
			labelFax2.WidthRequest = 122;
			labelFax2.Name = "labelFax2";
			labelFax2.Xalign = 0;
			labelFax2.LabelProp = string.Format (Language.Translate(4265) + " 2:");

            SensitiveDataWT sensitiveDataFax2 = new SensitiveDataWT();
            entryFax2 = new EntryXD ();
			entryFax2.HasFrame = true;
			hb1.PackStart (labelFax2, false, false, 0);
            hb1.PackStart(sensitiveDataFax2, false, false, 0);
			hb1.PackStart (entryFax2,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Fax2), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataFax2, new List<Widget>() { entryFax2 }));

			customersVBox.PackStart (hb1, false, false, 0);

			//CREATION DATE
			hb1 = new HBox ();
			labelCreationDate = new Label ();
			labelCreationDate.WidthRequest = 122;
			labelCreationDate.Name = "labelCreationDate";
			labelCreationDate.Xalign = 0;
			labelCreationDate.LabelProp = string.Format (Language.Translate(8656) + ":");

            SensitiveDataWT sensitiveDataCreationDate = new SensitiveDataWT();
            // The creation date uses an XDctrDateCalendarWT set to the current time, not an
            // HDateEdit like the birth date. ChangeMinValueToNow is turned off on it.
            comboCreationDate = new XDctrDateCalendarWT();
			comboCreationDate.ChangeMinValueToNow = false;
			comboCreationDate.Value = DateTime.Now;

			hb1.PackStart (labelCreationDate, false,false,0);
            hb1.PackStart(sensitiveDataCreationDate, false, false, 0);
			hb1.PackStart (comboCreationDate,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.CreationDate), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCreationDate, new List<Widget>() { comboCreationDate }));

			customersVBox.PackStart (hb1, false, false, 0);

			// Colocar dentro props no mainHBox
			hbox3.PackStart (customersVBox, true, true, 0);
					
			// hbox3 wraps customersVBox so the personal data fills the single tab of notebook6.
			// That notebook is the first child of vbox6, and the address notebook is packed under
			// it later.
			notebook6.AddNewTab (Language.Translate(4254), null, hbox3);
			vbox6.PackStart (notebook6);
			// fim do notebook6
			//-----------------------------------
			
			hbox5 = new HBox();
			hbox5.Name = "hbox5";
			
			addressVBox = new VBox ();
			addressVBox.Name = "vboxaddress";
			addressVBox.Spacing = 5;
			
			//CODIGO POSTAL
			hb1 = new HBox ();
			labelPostalCode = new Label ();
			labelPostalCode.WidthRequest = 122;
			labelPostalCode.Name = "labelCPostal";
			labelPostalCode.Xalign = 0;
			labelPostalCode.LabelProp = string.Format (Language.Translate(104) + ":");

            SensitiveDataWT sensitiveDataPostalCode = new SensitiveDataWT();
            entryPostalCode = new EntryXD ();
			entryPostalCode.HasFrame = true;

			// GeneratePostalCodeButton receives the entry to read and the method that fills the
			// address widgets. The main address passes BindCustomerAddresWidgets, and the
			// extra-address tab calls the same generator with BindExtraAddressWidgets.
			btnPostalCode = GeneratePostalCodeButton (BindCustomerAddresWidgets, entryPostalCode);

			hb1.PackStart (labelPostalCode, false,false,0);
            hb1.PackStart(sensitiveDataPostalCode, false, false, 0);
			hb1.PackStart (entryPostalCode,true,true,0);
			hb1.PackStart (btnPostalCode, false, false, 5);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.PostalCode), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPostalCode, new List<Widget>() { entryPostalCode }));

			addressVBox.PackStart (hb1, false, false, 0);

			//MORADA
			hb1 = new HBox ();
			labelAddress = new Label ();
			labelAddress.WidthRequest = 122;
			labelAddress.Name = "labelMorada";
			labelAddress.Xalign = 0;
			labelAddress.LabelProp = string.Format (Language.Translate(2504) + ":");

            SensitiveDataWT sensitiveDataAddress = new SensitiveDataWT();
            entryAddress = new EntryXD ();
			entryAddress.HasFrame = true;	
			entryAddress.Name = "textviewMorada";
			
			hb1.PackStart (labelAddress, false, false, 0);
            hb1.PackStart(sensitiveDataAddress, false, false, 0);
			hb1.PackStart (entryAddress, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Address), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataAddress, new List<Widget>() { entryAddress }));

			addressVBox.PackStart (hb1, false, false, 0);


			hb1 = new HBox();
			Label lblAddress2 = new Label();
			// The second address line has an empty label whose width request stands in for the
			// label column, so entryAddress2 lines up under entryAddress.
			lblAddress2.WidthRequest = ViewUtils.scaleHeight(122);

			entryAddress2 = new EntryXD();
			entryAddress2.HasFrame = true;
			entryAddress2.Name = "entryAddress2";

			hb1.PackStart(lblAddress2, false, false, 0);
			hb1.PackStart(entryAddress2, true , true, 0);
			addressVBox.PackStart(hb1, false, false, 0);

			//numero porta
			hb1 = new HBox ();
			labelPortNumber = new Label ();
			labelPortNumber.WidthRequest = 122;
			labelPortNumber.Name = "labelNumeroPorta";
			labelPortNumber.Xalign = 0;
			labelPortNumber.LabelProp = string.Format (Language.Translate(40091) + ":");

            SensitiveDataWT sensitiveDataPortNumber = new SensitiveDataWT();
            entryPortNumber = new EntryXD ();
			entryPortNumber.HasFrame = true;
			
			hb1.PackStart (labelPortNumber, false, false, 0);
            hb1.PackStart(sensitiveDataPortNumber, false, false, 0);
			hb1.PackStart (entryPortNumber,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.PortNumber), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPortNumber, new List<Widget>() { entryPortNumber }));

			addressVBox.PackStart (hb1, false, false, 0);

			//COMPLEMENTO
			hb1 = new HBox ();
			labelComplement = new Label ();
			labelComplement.WidthRequest = 122;
			labelComplement.Name = "labelComplement";
			labelComplement.Xalign = 0;
			labelComplement.LabelProp = string.Format (Language.Translate(4193) + ":");

            SensitiveDataWT sensitiveDataComplement = new SensitiveDataWT();
            entryComplement = new EntryXD ();
			entryComplement.HasFrame = true;
			
			hb1.PackStart (labelComplement, false, false, 0);
            hb1.PackStart(sensitiveDataComplement, false, false, 0);
			hb1.PackStart (entryComplement,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Complement), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataComplement, new List<Widget>() { entryComplement }));

			addressVBox.PackStart (hb1, false, false, 0);

			//PAIS
			hb1 = new HBox ();
			labelCountry = new Label ();
			labelCountry.WidthRequest = 122;
			labelCountry.Name = "labelPais";
			labelCountry.Xalign = 0;
			labelCountry.LabelProp = string.Format (Language.Translate(4306) + ":");

            SensitiveDataWT sensitiveDataCountry = new SensitiveDataWT();
            // cbCountry is a text combo created empty. HandlerCountryChanged is attached before
            // items exist. Appending items does not change the active row, so the handler runs
            // when a selection is made.
            cbCountry = ComboBox.NewText ();
			cbCountry.Changed += HandlerCountryChanged;
			cbCountry.Name = "cbCountry";
			
			hb1.PackStart (labelCountry, false, false, 0);
            hb1.PackStart(sensitiveDataCountry, false, false, 0);
			hb1.PackStart (cbCountry,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Country), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCountry, new List<Widget>() { cbCountry }));

			addressVBox.PackStart (hb1, false, false, 0);
			

			customerMainHBox.Add(vbox7);

			configurationsVBox = new VBox();
			configurationsVBox.Name = "vbox7";
			configurationsVBox.Spacing = 5;

			//LOCALIDADE
			hbState = new HBox ();
			labelState = new Label ();
			labelState.WidthRequest = 122;
			labelState.Name = "labelLocalidade";
			labelState.Xalign = 0;
			labelState.LabelProp = string.Format (Language.Translate(30819) + ":");

            SensitiveDataWT sensitiveDataState = new SensitiveDataWT();
            entryState = new EntryXD ();
			entryState.HasFrame = true;	
			
			hbState.PackStart (labelState, false, false, 0);
            hbState.PackStart(sensitiveDataState, false, false, 0);
			hbState.PackStart (entryState, true, true, 0);

            // The state combo lists the second element of each UFCodes key, in that collection's
            // key order, beside the free-text entryState. Only entryState is listed under the
            // State key.
            cbState = new ComboBox(BrazilFiscalConfigBE.UFCodes.Keys.Select(x => x.Item2).ToArray());
            cbState.Name = "cbState";
            cbState.Changed += HandlerStateChanged;
            hbState.PackStart(cbState, true, true, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.State), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataState, new List<Widget>() { entryState }));
            addressVBox.PackStart (hbState, false, false, 0);

            //COD MUNICIPIO
            hbMunicipalCode = new HBox ();
			labelMunicipalCode = new Label ();
			labelMunicipalCode.WidthRequest = 122;
			labelMunicipalCode.Name = "labelMunicipalCode";
			labelMunicipalCode.Xalign = 0;
			labelMunicipalCode.LabelProp = Language.Translate(46488);

            SensitiveDataWT sensitiveDataMunicipalCode = new SensitiveDataWT();
            SensitiveDataWT sensitiveDataCity = new SensitiveDataWT();
            // cbMunicipalCode starts with the same state names as cbState. It calls
            // HandlerCityChanged and shares its row with entryCity.
            cbMunicipalCode = new ComboBox(BrazilFiscalConfigBE.UFCodes.Keys.Select(x => x.Item2).ToArray());
			cbMunicipalCode.Name = "cbMunicipalCode";
			cbMunicipalCode.Changed += HandlerCityChanged;
			entryCity = new EntryXD ();
			entryCity.HasFrame = true;
			
			hbMunicipalCode.PackStart (labelMunicipalCode, false,false,0);
			hbMunicipalCode.PackStart (entryCity,true,true,0);
            hbMunicipalCode.PackStart(cbMunicipalCode, true, true, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.MunicipalCode), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataMunicipalCode, new List<Widget>() { cbMunicipalCode }));
            // nameof(entryCity) yields the literal key "entryCity", not an Entity property
            // name.
            _sensitiveEntityDataDictionary.Add(nameof(entryCity), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCity, new List<Widget>() { entryCity }));

			addressVBox.PackStart (hbMunicipalCode, false, false, 0);

			// Outside Brazil the municipal combo is hidden, so only entryCity shows. A later
			// ShowAll over the window would make a hidden widget visible again.
			if (!GlobalVars.GlobalIsBrazil) {
				cbMunicipalCode.Hide ();
			}

			// Bairro
			hb1 = new HBox ();
			labelNeighborhood = new Label ();
			labelNeighborhood.WidthRequest = 122;
			labelNeighborhood.Name = "labelNeighborhood";
			labelNeighborhood.Xalign = 0;
			labelNeighborhood.LabelProp = string.Format (Language.Translate(46058) + ":");

            SensitiveDataWT sensitiveDataNeighborhood = new SensitiveDataWT();
            entryNeighborhood = new EntryXD ();
			entryNeighborhood.Name = "Neighborhood";
			entryNeighborhood.HasFrame = true;	
			
			hb1.PackStart (labelNeighborhood, false, false, 0);
            hb1.PackStart(sensitiveDataNeighborhood, false, false, 0);
			hb1.PackStart (entryNeighborhood, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Neighborhood), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataNeighborhood, new List<Widget>() { entryNeighborhood }));

			addressVBox.PackStart (hb1, false, false, 0);

			// Referência
			hb1 = new HBox ();
			labelReference = new Label ();
			labelReference.WidthRequest = 122;
			labelReference.Name = "labelReference";
			labelReference.Xalign = 0;
			labelReference.LabelProp = string.Format (Language.Translate(14181) + ":");

            SensitiveDataWT sensitiveDataReference = new SensitiveDataWT();
            entryReference = new EntryXD ();
			entryReference.HasFrame = true;	
			
			hb1.PackStart (labelReference, false, false, 0);
            hb1.PackStart(sensitiveDataReference, false, false, 0);
			hb1.PackStart (entryReference, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Reference), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataReference, new List<Widget>() { entryReference }));

			addressVBox.PackStart (hb1, false, false, 0);

			// Latitude e Longitude
			hb1 = new HBox ();
			labelLatitude = new Label ();
			labelLatitude.WidthRequest = 122;
			labelLatitude.Name = "labelLatitude";
			labelLatitude.Xalign = 0;
			labelLatitude.LabelProp = string.Format (Language.Translate(30482));
            SensitiveDataWT sensitiveDataLatitude = new SensitiveDataWT();

            entryLatitude = new EntryXD ();
			entryLatitude.HasFrame = true;	

			// The latitude and longitude rows each get their own world-icon button. It is packed
			// with expand true, so it shares the row width with the entry instead of keeping its
			// natural size.
			coordinatesBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			coordinatesBt.HeightRequest = 23;
			
			hb1.PackStart (labelLatitude, false, false, 0);
            hb1.PackStart(sensitiveDataLatitude, false, false, 0);
			hb1.PackStart (entryLatitude, true, true, 0);
			hb1.PackStart (coordinatesBt, true, true, 0);

			addressVBox.PackStart (hb1, false, false, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.Latitude), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLatitude, new List<Widget>() { entryLatitude, coordinatesBt }));

            hb1 = new HBox ();
			labelLongitude = new Label ();
			labelLongitude.WidthRequest = 122;
			labelLongitude.Name = "labelLongitude";
			labelLongitude.Xalign = 0;
			labelLongitude.LabelProp = string.Format (Language.Translate(30483));

            SensitiveDataWT sensitiveDataLongitude = new SensitiveDataWT();
            entryLongitude = new EntryXD ();
			entryLongitude.HasFrame = true;

            // coordinatesBt is reassigned here, so after MyBuild the field refers to the longitude
            // row's button. The latitude button stays reachable through its row and its dictionary
            // list.
            coordinatesBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			coordinatesBt.HeightRequest = 23;
			
			hb1.PackStart (labelLongitude, false, false, 0);
            hb1.PackStart(sensitiveDataLongitude, false, false, 0);
			hb1.PackStart (entryLongitude, true, true, 0);
			hb1.PackStart (coordinatesBt, true, true, 0);

			addressVBox.PackStart (hb1, false, false, 0);

            _sensitiveEntityDataDictionary.Add(nameof(Entity.Longitude), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLongitude, new List<Widget>() { entryLongitude, coordinatesBt }));

			hb1 = new HBox ();
			labelDeliveryTax = new Label ();
			labelDeliveryTax.WidthRequest = 122;
			labelDeliveryTax.Name = "labelDeliveryTax";
			labelDeliveryTax.Xalign = 0;
			labelDeliveryTax.LabelProp = string.Format (Language.Translate(363) + ":");

            SensitiveDataWT sensitiveDataDeliveryTax = new SensitiveDataWT();
            entryDeliveryTax = new EntryXD ();
			entryDeliveryTax.HasFrame = true;
			
			hb1.PackStart (labelDeliveryTax, false, false, 0);
			
			
			// LoadComboRegions supplies the item texts, and the active index is then looked up in
			// _comboRegions. The two must list regions in the same order for the selected text to
			// match _defaultDeliveryRegionID.
			cbComboRegion = new ComboBox(LoadComboRegions());
			cbComboRegion.SetSizeRequest (ViewUtils.scale (250), ViewUtils.scaleHeight (emailMaxTries));
			// Example: with regions whose Ids are 4, 7 and 9 and a default of 7, the index is 1.
			// When no Id matches, IndexOf receives the default value; for a list of objects it
			// returns -1, leaving the combo with no selection.
			cbComboRegion.Active = _comboRegions.IndexOf (_comboRegions.FirstOrDefault (x => x.Id == _defaultDeliveryRegionID));
			
			hb1.PackStart (cbComboRegion, false, false, 0);
			
			
			// addRegionBt has empty text and the DelegateProcess look, and calls
			// OnAddRegionClicked.
			XDctrButtonWT addRegionBt = new XDctrButtonWT (ButtonType.DelegateProcess);
			addRegionBt.HeightRequest = ViewUtils.scaleHeight (emailMaxTries);
			addRegionBt.Text = "";
			addRegionBt.Clicked += OnAddRegionClicked;
			hb1.PackStart (addRegionBt, false, false, 0);

            // The key here is the literal "labelDeliveryTax", which nameof produces from the label
            // field.
            _sensitiveEntityDataDictionary.Add(nameof(labelDeliveryTax), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataDeliveryTax, new List<Widget>() { entryDeliveryTax }));
            
			addressVBox.PackStart(hb1, false, false, 0);

			notebookAddress.AddNewTab(Language.Translate(45238), null, addressVBox);
			
			vbox6.PackStart(notebookAddress, false, false, 0);
			
			customerMainHBox.Add(vbox6);
			
			vbox5 = new VBox ();
			vbox5.Name = "vbox5";
			

			notebook7 = new NotebookXD();
			notebook7.Name = "notebook7";
			
			hbox4 = new HBox ();
			hbox4.Name = "hbox4";
			
			// pos counts the rows placed into creditLimitOptionsVbox, so the alert row, the type
			// row and the amount row land at successive positions.
			var pos = 0;
			// OPÇÕES DE LIMITE DE CRÉDITO
			var creditLimitOptionsVbox = new VBox();
			creditLimitOptionsVbox.Name = nameof(creditLimitOptionsVbox);
			creditLimitOptionsVbox.Spacing = 5;

			// ALERTA DE LIMITE DE CRÉDITO
			HBox hbAlertCredit = new HBox();
			Label labelLimitAlert = new Label(Language.Translate(30476));
			labelLimitAlert.Name = "labelLimitAlert";
			labelLimitAlert.WidthRequest = 110;
			labelLimitAlert.Xalign = 0;
			_entryLimitAlert = new EntryXD();
			_entryLimitAlert.HasFrame = true;
            SensitiveDataWT sensitiveDataLimitAlert = new SensitiveDataWT();
            hbAlertCredit.PackStart(labelLimitAlert, false, false, 0);
            hbAlertCredit.PackStart(sensitiveDataLimitAlert, false, false, 0);
			hbAlertCredit.PackStart(_entryLimitAlert, true, true, 0);

			// List<Widget>(1) only sets the initial capacity; the list still holds the one entry
			// given.
			_sensitiveEntityDataDictionary.Add(nameof(Entity.AlertCredit), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLimitAlert, new List<Widget>(1) { _entryLimitAlert }));
			creditLimitOptionsVbox.Add(hbAlertCredit);
			// PackChildAtPosition adds the row to the container at position pos and advances pos. The same ref
			// counter keeps the rows in insertion order.
			PackChildAtPosition(creditLimitOptionsVbox, hbAlertCredit, ref pos);

			// TIPOS DE LIMITE DE CRÉDITO
			HBox hbCreditLimitTpes = new HBox();
			Label creditLimitTypesLabel = new Label(Language.Translate(31282) + ":");
			creditLimitTypesLabel.Name = nameof(creditLimitTypesLabel);
			creditLimitTypesLabel.WidthRequest = 110;
			creditLimitTypesLabel.Xalign = 0f;
			// The type combo lists the display names of CreditLimitTypes in the order
			// GetEnumDisplayNames returns them. No Active is set, and OnCbCreditLimitTypesChanged
			// is attached before any selection, so the user's first choice reaches it.
			_cbCreditLimitTypes = new ComboBox(RalnoRa.Utils.EnumExtensions.GetEnumDisplayNames(typeof(CreditLimitTypes)).ToArray());
			_cbCreditLimitTypes.Changed += OnCbCreditLimitTypesChanged;
            SensitiveDataWT sensitiveCrediLimitTypes = new SensitiveDataWT();
            hbCreditLimitTpes.PackStart(creditLimitTypesLabel, false, false, 0);
            hbCreditLimitTpes.PackStart(sensitiveCrediLimitTypes, false, false, 0);
			hbCreditLimitTpes.PackStart(_cbCreditLimitTypes, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.LimitCreditType), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveCrediLimitTypes, new List<Widget>(1) { _cbCreditLimitTypes }));
			creditLimitOptionsVbox.Add(hbCreditLimitTpes);
			PackChildAtPosition(creditLimitOptionsVbox, hbCreditLimitTpes, ref pos);

			// LIMITE DE CRÉDITO
			HBox hbLimitCredit = new HBox();
			Label labelLimitCredito = new Label(Language.Translate(31960));
			labelLimitCredito.Name = "labelLimitCredit";
			_entryLimitCredit = new EntryXD();
			_entryLimitCredit.HasFrame = true;
			_entryLimitCredit.WidthRequest = 136;
            SensitiveDataWT sensitiveDataLimitCredit = new SensitiveDataWT();
            hbLimitCredit.PackStart(labelLimitCredito, false, false, 0);
            hbLimitCredit.PackStart(sensitiveDataLimitCredit, false, false, 0);
			// A padding of 8 around the amount entry and around the days label separates the
			// credit amount from the days-limit entry that shares this row.
			hbLimitCredit.PackStart(_entryLimitCredit, false, false, 8);
			
			_sensitiveEntityDataDictionary.Add(nameof(Entity.LimitCredit), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLimitCredit, new List<Widget>(1) { _entryLimitCredit }));

			// Limite de crédito em dias
			Label labelDaysLimit = new Label(Language.Translate(33741));
			labelDaysLimit.Name = "labelDaysLimit";
			_entryDaysLimit = new EntryXD();
			_entryDaysLimit.HasFrame = true;
			_entryDaysLimit.WidthRequest = 64;

			hbLimitCredit.PackStart(labelDaysLimit, false, false, 8);
			hbLimitCredit.PackStart(_entryDaysLimit, false, false, 0);
			creditLimitOptionsVbox.Add(hbLimitCredit);
			PackChildAtPosition(creditLimitOptionsVbox, hbLimitCredit, ref pos);

			var creditLimitOptionsHBox = new HBox();
			creditLimitOptionsHBox.Name = nameof(creditLimitOptionsHBox);
			var creditLimitOptionsNotebookPos = 0;
			// The options box is placed into an HBox at position 0 using its own counter. That
			// HBox becomes the content of crediLimitOptionsNotebook's single tab.
			PackChildAtPosition(creditLimitOptionsHBox, creditLimitOptionsVbox, ref creditLimitOptionsNotebookPos);
			var crediLimitOptionsNotebook = new NotebookXD();
			crediLimitOptionsNotebook.Name = "crediLimitOptionsNotebook";
			crediLimitOptionsNotebook.AddNewTab(Language.Translate(46776), null, creditLimitOptionsHBox);
			
			vbox5.PackStart(crediLimitOptionsNotebook, false, false, 8);
			// MoveChildToPosition puts the credit notebook first in vbox5. notebook7 and
			// notebookSocialMedia are moved to positions 1 and 2 further down, so from top to
			// bottom the order is credit, other information, social media.
			MoveChildToPosition(vbox5, crediLimitOptionsNotebook, 0);
			// DisableCreditLimitTypesOptions runs after all three credit rows and their fields
			// exist, and it has to stay after their creation.
			DisableCreditLimitTypesOptions();


			//Outras informacoes
			var otherInformationNotebookPos = 0;

			// otherInformationVBox collects the rows of the other-information tab. The first rows
			// are placed with PackChildAtPosition and a running counter; the insurance, resource
			// and inactive rows are appended with PackStart after them.
			otherInformationVBox = new VBox();
			otherInformationVBox.Name = "vbox6";
			otherInformationVBox.Spacing = 5;

			// IBAN
			hb1 = new HBox ();
			labelNib = new Label ();
			labelNib.WidthRequest = 110;
			labelNib.Name = "labelNib";
			labelNib.Xalign = 0;
			labelNib.LabelProp = string.Format (Language.Translate(4268) + ":");
			// MaxWidthChars 21 caps how wide the IBAN label asks to be, alongside its 110 width
			// request.
			labelNib.MaxWidthChars = 21;
            SensitiveDataWT sensitiveDataNib = new SensitiveDataWT();
            entryNib = new EntryXD ();
			entryNib.HasFrame = true;

			hb1.PackStart (labelNib, false, false, 0);
            hb1.PackStart(sensitiveDataNib, false, false, 0);
			hb1.PackStart (entryNib, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.BankIBAN), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataNib, new List<Widget>() { entryNib }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//LAST PURCHASE

			hb1 = new HBox ();
			labelLastPurchase = new Label ();
			labelLastPurchase.WidthRequest = 110;
			labelLastPurchase.Name = "labelUltimaCompra";
			labelLastPurchase.Xalign = 0;
			labelLastPurchase.LabelProp = string.Format (Language.Translate(31167) + ":");

            SensitiveDataWT sensitiveDataLastPurchase = new SensitiveDataWT();
            entryLastPurchase = new EntryXD ();
			entryLastPurchase.HasFrame = true;

			hb1.PackStart (labelLastPurchase, false, false, 0);
            hb1.PackStart(sensitiveDataLastPurchase, false, false, 0);
			hb1.PackStart (entryLastPurchase,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.LastPurchase), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLastPurchase, new List<Widget>() { entryLastPurchase }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//BALANCE
			hb1 = new HBox ();
			labelBalance = new Label ();
			labelBalance.WidthRequest = 110;
			labelBalance.Name = "labelSaldo";
			labelBalance.Xalign = 0;
			labelBalance.LabelProp = string.Format (Language.Translate(31284) + ":");

            SensitiveDataWT sensitiveDataBalance = new SensitiveDataWT();
            entryBalance = new EntryXD ();
			entryBalance.HasFrame = true;

			hb1.PackStart (labelBalance, false, false, 0);
            hb1.PackStart(sensitiveDataBalance, false, false, 0);
			hb1.PackStart (entryBalance,true,true,0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Balance), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataBalance, new List<Widget>() { entryBalance }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//POINTS
			hb1 = new HBox ();
			labelPoints = new Label ();
			labelPoints.WidthRequest = 110;
			labelPoints.Name = "labelPoints";
			labelPoints.Xalign = 0;
			labelPoints.LabelProp = string.Format (Language.Translate(33701));

            SensitiveDataWT sensitiveDataPoints = new SensitiveDataWT();
            entryPoints = new EntryXD ();
			entryPoints.HasFrame = true;

			hb1.PackStart (labelPoints, false, false, 0);
            hb1.PackStart(sensitiveDataPoints, false, false, 0);
			hb1.PackStart (entryPoints,true,true,0);

			// Points is registered under the literal string "Points" rather than a nameof
			// expression.
			_sensitiveEntityDataDictionary.Add("Points", new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPoints, new List<Widget>() { entryPoints }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//DISCOUNT
			hb1 = new HBox ();
			labelDiscount = new Label ();
			labelDiscount.WidthRequest = 110;
			labelDiscount.Name = "labelDesconto";
			labelDiscount.Xalign = 0;
			labelDiscount.LabelProp = string.Format (Language.Translate(34667) + ":");

            SensitiveDataWT sensitiveDataDiscount = new SensitiveDataWT();
            entryDiscount = new EntryXD ();
			entryDiscount.HasFrame = true;

			hb1.PackStart (labelDiscount, false, false, 0);
            hb1.PackStart(sensitiveDataDiscount, false, false, 0);
			hb1.PackStart (entryDiscount, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Discount), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataDiscount, new List<Widget>() { entryDiscount }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//PASSWORD
			hb1 = new HBox ();
			labelPassword = new Label ();
			labelPassword.WidthRequest = 110;
			labelPassword.Name = "labelPassword";
			labelPassword.Xalign = 0;
			labelPassword.LabelProp = string.Format (Language.Translate(35931) + ":");

            SensitiveDataWT sensitiveDataPassword = new SensitiveDataWT();
            entryPassword = new EntryXD ();
			entryPassword.CanFocus = true;
			entryPassword.Name = "entryPassword";
			entryPassword.IsEditable = true;
			// Visibility false masks the typed password, drawing the InvisibleChar dot for each
			// character.
			entryPassword.Visibility = false;
			entryPassword.InvisibleChar = '●';
			entryPassword.HasFrame = true;

			hb1.PackStart (labelPassword, false, false, 0);
            hb1.PackStart(sensitiveDataPassword, false, false, 0);
			hb1.PackStart (entryPassword, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Password), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPassword, new List<Widget>() { entryPassword }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//OBS
			hb1 = new HBox ();
			labelObservations = new Label ();
			labelObservations.WidthRequest = 110;
			labelObservations.HeightRequest = 80;
			labelObservations.Name = "labelObservaçoes";
			labelObservations.Xalign = 0;
			labelObservations.LabelProp = string.Format (Language.Translate(36118));

			// Observations use a TextView inside a scrolled window with a 40-pixel height request,
			// while the label asks for 80. AcceptsTab false lets Tab move focus instead of
			// inserting a tab character.
			GtkScrolledWindow1 = new ScrolledWindow ();
			GtkScrolledWindow1.HeightRequest = 40;
			GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			GtkScrolledWindow1.ShadowType = ShadowType.In;
            SensitiveDataWT sensitiveDataObs = new SensitiveDataWT();
            textViewObservations = new TextView ();
			textViewObservations.CanFocus = true;
			textViewObservations.Name = "textviewObservacoes";
			textViewObservations.AcceptsTab = false;
			GtkScrolledWindow1.Add (textViewObservations);

			hb1.PackStart (labelObservations, false, false, 0);
            hb1.PackStart(sensitiveDataObs, false, false, 0);
			hb1.PackStart (GtkScrolledWindow1, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Obs), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataObs, new List<Widget>() { textViewObservations }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//CONTACT NAME
			hb1 = new HBox ();
			labelContactName = new Label ();
			labelContactName.WidthRequest = 110;
			labelContactName.Name = "labelContactoNome";
			labelContactName.Xalign = 0;
			labelContactName.LabelProp = Language.Translate(4275) + ":"; //"Contacto Nome"

            SensitiveDataWT sensitiveDataContactName = new SensitiveDataWT();
            entryContactName = new EntryXD ();
			entryContactName.HasFrame = true;	
			
			hb1.PackStart (labelContactName, false, false, 0);
            hb1.PackStart(sensitiveDataContactName, false, false, 0);
			hb1.PackStart (entryContactName, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.ContactName), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataContactName, new List<Widget>() { entryContactName }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//CONTACT PHONE
			hb1 = new HBox ();
			labelContactPhone = new Label ();
			labelContactPhone.WidthRequest = 110;
			labelContactPhone.Name = "labelContactoTelefone";
			labelContactPhone.Xalign = 0;
			labelContactPhone.LabelProp = Language.Translate(4276) + ":"; //"Contacto Telefone"

            SensitiveDataWT sensitiveDataContactPhone = new SensitiveDataWT();
            entryContactPhone = new EntryXD ();
			entryContactPhone.HasFrame = true;	
			entryContactPhone.Name = "entryContactPhone";
			ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "ContactPhone";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");	
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			
			hb1.PackStart (labelContactPhone, false, false, 0);
            hb1.PackStart(sensitiveDataContactPhone, false, false, 0);
			hb1.PackStart (entryContactPhone, true, true, 0);
			hb1.PackStart (ImgPhone, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.ContactPhone), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataContactPhone, new List<Widget>() { entryContactPhone, ImgPhone }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//CONTACT EMAIL
			hb1 = new HBox ();
			labelContactEmail = new Label ();
			labelContactEmail.WidthRequest = 110;
			labelContactEmail.Name = "labelContactoEmail";
			labelContactEmail.Xalign = 0;
			labelContactEmail.LabelProp = string.Format (Language.Translate(39414) + ":"); //"Contacto Email"

            SensitiveDataWT sensitiveDataContactEmail = new SensitiveDataWT();
            entryContactEmail = new EntryXD ();
			entryContactEmail.HasFrame = true;

			// The contact email, web site and social-media rows each carry a world-icon button
			// loaded at a scaled 15 by 15. The button is registered with its entry under the same
			// key.
			contactEmailBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			contactEmailBt.HeightRequest = 23;
			
			hb1.PackStart (labelContactEmail, false, false, 0);
            hb1.PackStart(sensitiveDataContactEmail, false, false, 0);
			hb1.PackStart (entryContactEmail, true, true, 0);
			hb1.PackStart (contactEmailBt, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.ContactEmail), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataContactEmail, new List<Widget>() { entryContactEmail, contactEmailBt }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//WEB SITE
			hb1 = new HBox ();
			labelWebSite = new Label ();
			labelWebSite.WidthRequest = 110;
			labelWebSite.Name = "labelWebSite";
			labelWebSite.Xalign = 0;
			labelWebSite.LabelProp = string.Format (Language.Translate(14163) + ":"); //"Site"

            SensitiveDataWT sensitiveDataWebSite = new SensitiveDataWT();
            entryWebSite = new EntryXD ();
			entryWebSite.CanFocus = true;
			entryWebSite.Name = "entryWebSite";
			entryWebSite.IsEditable = true;
			entryWebSite.Visibility = true;
			entryWebSite.HasFrame = true;
			webSiteBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			webSiteBt.HeightRequest = 23;
			
			hb1.PackStart (labelWebSite, false, false, 0);
            hb1.PackStart(sensitiveDataWebSite, false, false, 0);
			hb1.PackStart (entryWebSite, true, true, 0);
			hb1.PackStart (webSiteBt, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.WebSite), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataWebSite, new List<Widget>() { entryWebSite, webSiteBt }));

			PackChildAtPosition(otherInformationVBox, hb1, ref otherInformationNotebookPos);

			//Insurance
			HBox hbInsurance = new HBox();
			labelInsurance = new Label();
			labelInsurance.LabelProp = Language.Translate(37281) + ":";
			labelInsurance.WidthRequest = 110;
			labelInsurance.Xalign = 0;

            SensitiveDataWT sensitiveDataInsurance = new SensitiveDataWT();
            entryInsurance = new EntryXD();
			entryInsurance.HasFrame = true;

			hbInsurance.PackStart(labelInsurance, false, false, 0);
            hbInsurance.PackStart(sensitiveDataInsurance, false, false, 0);
			hbInsurance.PackStart(entryInsurance, true, true, 0);
			// From here on, rows are appended with PackStart, so they follow the positioned rows
			// in otherInformationVBox.
			otherInformationVBox.PackStart(hbInsurance, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Insurance), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataInsurance, new List<Widget>() { entryInsurance }));

			//Is Room Resource
			HBox hbIsRoomResource = new HBox();

            SensitiveDataWT sensitiveDataSchedulerResource = new SensitiveDataWT();
            // The resource and inactive rows hold only a marker and a check button; the check
            // button's own label replaces the label column.
            chkIsResource = new CheckButton();
			chkIsResource.Label = Language.Translate(20439);
            hbIsRoomResource.PackStart(sensitiveDataSchedulerResource, false, false, 0);
			hbIsRoomResource.PackStart(chkIsResource, false, false, 0);
			otherInformationVBox.PackStart(hbIsRoomResource, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.IsSchedulerResource), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataSchedulerResource, new List<Widget>() { chkIsResource }));

			// Is active/Inactive
			HBox hbIsActive = new HBox();

            SensitiveDataWT sensitiveDataInactive = new SensitiveDataWT();
            chkInactive = new CheckButton();
			chkInactive.Label = Language.Translate(30975);
            hbIsActive.PackStart(sensitiveDataInactive, false, false, 0);
			hbIsActive.PackStart(chkInactive, false, false, 0);
			otherInformationVBox.PackStart(hbIsActive, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Inactive), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataInactive, new List<Widget>() { chkInactive }));

			//REDES SOCIAIS
			//FACE BOOK
			webSocialMedia = new VBox ();
			// Several boxes in this method share the Name "vbox7", and two buttons share
			// "btExtract", so a Name does not identify a single widget here.
			webSocialMedia.Name = "vbox7";
			webSocialMedia.Spacing = 5;
			
			hb1 = new HBox ();
			labelFaceBook = new Label ();
			labelFaceBook.WidthRequest = 110;
			labelFaceBook.Name = "labelFaceBook";
			labelFaceBook.Xalign = 0;
			labelFaceBook.LabelProp = string.Format (Language.Translate(30461)); //"FaceBook"

            SensitiveDataWT sensitiveDataFaceBook = new SensitiveDataWT();
            entryFaceBook = new EntryXD ();
			entryFaceBook.CanFocus = true;
			entryFaceBook.Name = "entryFaceBook";
			entryFaceBook.IsEditable = true;
			entryFaceBook.Visibility = true;
			entryFaceBook.HasFrame = true;
			facebookBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			facebookBt.HeightRequest = 23;
			
			hb1.PackStart (labelFaceBook, false, false, 0);
            hb1.PackStart(sensitiveDataFaceBook, false, false, 0);
			hb1.PackStart (entryFaceBook, true, true, 0);
			hb1.PackStart (facebookBt, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.FaceBook), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataFaceBook, new List<Widget>() { entryFaceBook, facebookBt }));

			// otherInformationNotebookPos is not reset for webSocialMedia. The social-media rows
			// therefore receive positions that continue from where the other-information rows left
			// the counter.
			PackChildAtPosition(webSocialMedia, hb1, ref otherInformationNotebookPos);


			//LINKEDIN
			hb1 = new HBox ();
			labelLinkedIn = new Label ();
			labelLinkedIn.WidthRequest = 110;
			labelLinkedIn.Name = "labelLinkedIn";
			labelLinkedIn.Xalign = 0;
			labelLinkedIn.LabelProp = string.Format (Language.Translate(30462)); //"LinkedIn"

            SensitiveDataWT sensitiveDataLinkedIn = new SensitiveDataWT();
            entryLinkedIn = new EntryXD ();
			entryLinkedIn.CanFocus = true;
			entryLinkedIn.Name = "entryLinkedIn";
			entryLinkedIn.IsEditable = true;
			entryLinkedIn.Visibility = true;
			entryLinkedIn.HasFrame = true;
			linkedInBt = new XDctrButtonWT(new Gdk.Pixbuf(Constant.PathImageControls + "world.png", ViewUtils.scale(15), ViewUtils.scaleHeight(15)));
			linkedInBt.HeightRequest = 23;
			
			hb1.PackStart (labelLinkedIn, false, false, 0);
            hb1.PackStart(sensitiveDataLinkedIn, false, false, 0);
			hb1.PackStart (entryLinkedIn, true, true, 0);
			hb1.PackStart (linkedInBt, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.LinkedIn), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataLinkedIn, new List<Widget>() { entryLinkedIn, linkedInBt }));

			// This row is added with Add and then again through PackChildAtPosition. A widget can have only one
			// parent, so the second add relies on PackChildAtPosition handling that.
			webSocialMedia.Add (hb1);

			PackChildAtPosition(webSocialMedia, hb1, ref otherInformationNotebookPos);
			//---
			
			//SKYPE
			hb1 = new HBox ();
			labelSkype = new Label ();
			labelSkype.WidthRequest = 110;
			labelSkype.Name = "labelSkype";
			labelSkype.Xalign = 0;
			labelSkype.LabelProp = string.Format (Language.Translate(30463)); //"Skype"

            SensitiveDataWT sensitiveDataSkype = new SensitiveDataWT();
            entrySkype = new EntryXD ();
			entrySkype.CanFocus = true;
			entrySkype.Name = "entrySkype";
			entrySkype.IsEditable = true;
			entrySkype.Visibility = true;
			entrySkype.HasFrame = true;
			
			hb1.PackStart (labelSkype, false, false, 0);
            hb1.PackStart(sensitiveDataSkype, false, false, 0);
			hb1.PackStart (entrySkype, true, true, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.Skype), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataSkype, new List<Widget>() { entrySkype }));

			PackChildAtPosition(webSocialMedia, hb1, ref otherInformationNotebookPos);
			
			//---
			var otherInformationNotebook =  hbox4;
			// A fresh counter starting at 0 places otherInformationVBox as the first child of
			// hbox4, which becomes the content of notebook7's tab.
			var otherInformationNotebookNextCount = 0;
			PackChildAtPosition(otherInformationNotebook, otherInformationVBox, ref otherInformationNotebookNextCount);
			notebook7.AddNewTab(Language.Translate(4044), null, hbox4);
			vbox5.PackStart (notebook7, false, false, 0);
			MoveChildToPosition(vbox5, notebook7, 1);
			notebookSocialMedia.AddNewTab (Language.Translate(45856), null, webSocialMedia);
			vbox5.PackStart (notebookSocialMedia, false, false, 0);
			MoveChildToPosition(vbox5, notebookSocialMedia, 2);

			customerMainHBox.Add (vbox5);
			// vbox5 is moved to index 1, making it the second child of customerMainHBox at this
			// point. vbox7, added further down, goes after it.
			MoveChildToPosition(customerMainHBox, vbox5, 1);

			// customerMainHBox becomes the first tab of notebook1 before vbox7 is built. Widgets
			// added to customerMainHBox afterwards still appear in this tab, because the tab holds
			// the box itself.
			notebook1.AddNewTab (Language.Translate(1057), null, customerMainHBox);

			
			//TAB -  CONFIGURACOES
			notebookExtra = new NotebookXD();
			notebookExtra.Name = "notebookExtra";
			
			vbox7 = new VBox ();
			vbox7.Name = "vbox7";
			
			// configurationsVBox is reused as the content box of each configuration notebook: it
			// is filled, handed to a tab, then replaced with a new VBox. The notebook keeps the
			// old box, so after MyBuild the field refers to the documents box.
			configurationsVBox = new VBox ();
			configurationsVBox.Name = "vbox7";
			configurationsVBox.Spacing = 5;

			//REGION
			hb2 = new HBox ();
			labelRegionId = new Label (Language.Translate(12329));
			labelRegionId.WidthRequest = 100;
			labelRegionId.Xalign = 0;

			cbxRegionId = ComboBox.NewText ();
			// Index 0 is the translated no-choice text, so region i of GlobalListRegions sits at
			// combo index i + 1. A region with KeyId 3, Description North and
			// CountryDescriptionHolder PT reads "[3] North (PT".
			cbxRegionId.AppendText (Language.Translate(12333));

			for (int i = 0; i < GlobalVars.GlobalListRegions.Count; i++) {
				cbxRegionId.AppendText ("[" + GlobalVars.GlobalListRegions [i].KeyId + "] " + GlobalVars.GlobalListRegions [i].Description + " (" + GlobalVars.GlobalListRegions [i].CountryDescriptionHolder);
			}
			// Active 0 starts the combo on the translated first entry rather than on a region.
			cbxRegionId.Active = 0;
			cbxRegionId.WidthRequest = 150;
            SensitiveDataWT sensitiveDataRegionId = new SensitiveDataWT();

            hb2.PackStart (labelRegionId, false, false, 5);
            hb2.PackStart(sensitiveDataRegionId, false, false, 5);
            hb2.PackStart (cbxRegionId, false, true, 5);

			configurationsVBox.PackStart (hb2, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.RegionId), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataRegionId, new List<Widget>() { cbxRegionId }));

			hb3 = new HBox ();
			labelPriceLine = new Label (Language.Translate(362));
			labelPriceLine.WidthRequest = 100;
			labelPriceLine.Xalign = 0f;

            SensitiveDataWT sensitiveDataPriceline = new SensitiveDataWT();
            cbxPriceLine = ComboBox.NewText ();
			cbxPriceLine.AppendText (Language.Translate(12333));
			// This follows the region combo's scheme: the translated entry takes index 0 and
			// _priceTableList[x] sits at index x + 1, so Active 2 means _priceTableList[1].
			for (int x =0; x < _priceTableList.Count; x++) {
				cbxPriceLine.AppendText (_priceTableList [x].Description);
			}
			cbxPriceLine.Active = 0;
			cbxPriceLine.WidthRequest = 150;

			hb3.PackStart (labelPriceLine, false, false, 5);
            hb3.PackStart(sensitiveDataPriceline, false, false, 5);
            hb3.PackStart (cbxPriceLine, false, true, 5);

			configurationsVBox.PackStart (hb3, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.PriceLine), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPriceline, new List<Widget>() { cbxPriceLine }));

			//DEFAULT PAYMENT TYPE
			hb1 = new HBox ();
			labelPaymentType = new Label (Language.Translate(14024));
			labelPaymentType.WidthRequest = 100;
			labelPaymentType.Xalign = 0;

            SensitiveDataWT sensitiveDataPaymentType = new SensitiveDataWT();
            // paymentModeList keeps the provider's list, so combo index i maps to
            // paymentModeList[i].
            paymentModeList = new PaymentModeProvider().GetAll();
            if (paymentModeList != null)
            {
                var itemDescRows = new string[paymentModeList.Count];
                for (var i = 0; i < paymentModeList.Count; i++)
                {
                    itemDescRows[i] = paymentModeList[i].Description;
                }
                cbxPaymentType = new ComboBox(itemDescRows);
            }
            else
            {
                // When GetAll returns null, the field becomes an empty list and the combo has no
                // items, so later code using paymentModeList sees Count 0 instead of null.
                paymentModeList = new List<PaymentModeBE>();
                cbxPaymentType = new ComboBox(new string[0]);
            }
			// Active 0 picks the first payment mode when the list has one.
			cbxPaymentType.Active = 0;
			
			cbxPaymentType.WidthRequest = 150;
			
			hb1.PackStart (labelPaymentType, false, false, 5);
            hb1.PackStart(sensitiveDataPaymentType, false, false, 5);
            hb1.PackStart (cbxPaymentType, false, true, 5);

			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.DefaultPaymentType), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataPaymentType, new List<Widget>() { cbxPaymentType }));

			//VENDEDOR
			hb1 = new HBox ();
			lbSalesMan = new Label (Language.Translate(14080));
			lbSalesMan.WidthRequest = 65;
			lbSalesMan.Xalign = 0;

            SensitiveDataWT sensitiveDataSalesman = new SensitiveDataWT();
            txSalesMan = new EntryXD ();

			// The salesman code entry accepts integers only, with no minus sign. It is
			// right-aligned in a 25-pixel request beside the name combo.
			txSalesMan.Format = EntryXD.FormatType.Integer;
			txSalesMan.AcceptsNegativeSignal = false;
			txSalesMan.HasFrame = true;
			txSalesMan.Xalign = 1f;
			txSalesMan.WidthRequest = 25;

			// When the employee list exists, combo index i maps to GlobalListEmployee[i];
			// otherwise the combo is created empty.
			if (GlobalVars.GlobalListEmployee != null)
			{
				var itemsDes = new string[GlobalVars.GlobalListEmployee.Count];
				for(int i=0; i < GlobalVars.GlobalListEmployee.Count; i++)
				{
					itemsDes[i] = GlobalVars.GlobalListEmployee [i].Name;
				}
				cbSalesMan = new ComboBox(itemsDes);
			}
			else
			{
				cbSalesMan = new ComboBox();
			}
			
			// No Active is set on cbSalesMan, so it starts with no selection.
			cbSalesMan.WidthRequest = 150;
			
			hb1.PackStart (lbSalesMan, false, false, 5);
			hb1.PackStart (txSalesMan, false, false, 5);
            hb1.PackStart(sensitiveDataSalesman, false, false, 5);
			hb1.PackStart (cbSalesMan, false, true, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			// The code entry and the name combo are registered together under SalesMan.
			_sensitiveEntityDataDictionary.Add(nameof(Entity.SalesMan), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataSalesman, new List<Widget>() { txSalesMan, cbSalesMan }));

			//TIPOS DE TAXA
			hb1 = new HBox ();
			// cmbTax is created with an empty item array and a 150-pixel width request.
			cmbTax = new ComboBox(new string[0]);
            SensitiveDataWT sensitiveDataTaxType = new SensitiveDataWT();
            lblTax = new Label (Language.Translate(363));
			lblTax.WidthRequest = 100;
			lblTax.Xalign = 0;
			cmbTax.WidthRequest = 150;
			
			hb1.PackStart (lblTax, false, false, 5);
            hb1.PackStart(sensitiveDataTaxType, false, false, 5);
			hb1.PackStart (cmbTax,  false, true, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.DeliveryTaxItemId), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataTaxType, new List<Widget>() { cmbTax }));

			//CUSTOMER AWITHHOLDING TAX TYPE

			hb1 = new HBox ();
			labelHoldingTaxType = new Label (Language.Translate(367));
			labelHoldingTaxType.WidthRequest = 100;
			labelHoldingTaxType.Xalign = 0;

            SensitiveDataWT sensitiveDataHoldingType = new SensitiveDataWT();
            List<string> items = new List<string>
				{
					Language.Translate(364),
					Language.Translate(365),
					Language.Translate(366)
				};
			// The Feap module adds a fourth item. Indices 0 to 2 are present whatever the license,
			// and index 3 only with that module; the same check below adds the broker row.
			if (SolroMex.IsModuleActive (RalnoRa.License.LicenseModules.Feap)) 
				items.Add (Language.Translate (45526));
			
			cbxHoldingTaxType = new ComboBox(items.ToArray());
				
			cbxHoldingTaxType.WidthRequest = 150;
			cbxHoldingTaxType.Active = 0;
			
			hb1.PackStart (labelHoldingTaxType, false, false, 5);
            hb1.PackStart(sensitiveDataHoldingType, false, false, 5);
			hb1.PackStart (cbxHoldingTaxType, false, true, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.HoldingTaxType), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataHoldingType, new List<Widget>() { cbxHoldingTaxType }));

			if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.Feap))
			{
				// FillFeapBrokers runs first, because the broker ComboBoxXD is constructed from
				// _feapBrokers.
				FillFeapBrokers();
				hb1 = new HBox();
				labelFeapBroker = new Label("Plataforma FE-AP");
				labelFeapBroker.WidthRequest = 100;
				labelFeapBroker.Xalign = 0;
				
				cbFeapBroker = new ComboBoxXD(_feapBrokers);
				cbFeapBroker.WidthRequest = 150;
				cbFeapBroker.Active = 0;
				cbFeapBroker.BorderWidth = 1;

				hb1.PackStart(labelFeapBroker, false, false, 5);
				hb1.PackStart(cbFeapBroker, false, true, 5);
				
				configurationsVBox.PackStart(hb1, false, false, 0);
			}

			hb1 = new HBox();
			labelCashRegime = new Label(Language.Translate(14211)); //"Regime de Caixa":
			labelCashRegime.WidthRequest = 150;
			labelCashRegime.Xalign = 0;

            SensitiveDataWT sensitiveDataCashRegime = new SensitiveDataWT();
            string[] itemsA = new[] { Language.Translate(20279), Language.Translate(20280) };
			cbxCashRegime = new ComboBox(itemsA);
			cbxCashRegime.WidthRequest = 100;
			cbxCashRegime.Active = 0;
			// HandleCashRegimeChanged is attached after Active 0 is set, so the default selection
			// made during construction does not call it.
			cbxCashRegime.Changed += HandleCashRegimeChanged;
			
			hb1.PackStart(labelCashRegime, false, false, 5);
            hb1.PackStart(sensitiveDataCashRegime, false, false, 5);
            hb1.PackStart(cbxCashRegime, false, true, 5);

			// The cash-regime row is packed only for CountryCode.Portugal. Its dictionary entry is
			// added whatever the country, so the combo exists at index 0 even when it is not
			// shown.
			if(SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
			{
				configurationsVBox.PackStart(hb1, false, false, 0);
			}
				
			_sensitiveEntityDataDictionary.Add(nameof(Entity.CashRegime), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCashRegime, new List<Widget>() { cbxCashRegime }));

			hb1 = new HBox ();
            SensitiveDataWT sensitiveDataHolding = new SensitiveDataWT();
            cbHoldingTax = new CheckButton(Language.Translate(14224));
			cbHoldingTax.WidthRequest = 100;
			
			entryHoldingTaxAmount = new EntryXD ();
			entryHoldingTaxAmount.WidthRequest = 150;
			// The holding-tax amount uses the Decimal format. The check button and the entry are
			// registered together under HoldingTaxAmount.
			entryHoldingTaxAmount.Format = EntryXD.FormatType.Decimal;
			entryHoldingTaxAmount.HasFrame = true;
			
			hb1.PackStart (cbHoldingTax, false, false, 5);
            hb1.PackStart(sensitiveDataHolding, false, false, 5);
			hb1.PackStart (entryHoldingTaxAmount, false, false, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.HoldingTaxAmount), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataHolding, new List<Widget>() { cbHoldingTax, entryHoldingTaxAmount }));

			//CUSTOMER CARRIER DESCRIPTION
			hb1 = new HBox ();
			lbCarrierDescription = new Label (Language.Translate(14154) + ":");
			lbCarrierDescription.WidthRequest = 100;
			lbCarrierDescription.Xalign = 0;

            SensitiveDataWT sensitiveDataCarrierDesc = new SensitiveDataWT();
            entryCarrierDescription = new EntryXD ();
			entryCarrierDescription.HasFrame = true;
			entryCarrierDescription.WidthRequest = 150;
			
			hb1.PackStart (lbCarrierDescription, false, false, 5);
            hb1.PackStart(sensitiveDataCarrierDesc, false, false, 5);
			hb1.PackStart (entryCarrierDescription , false, true, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.CarrierDescription), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCarrierDesc, new List<Widget>() { entryCarrierDescription }));

			// Change card number
			hb1 = new HBox();
			Label changeCardNumberLabel = new Label(Language.Translate(14064));
			changeCardNumberLabel.WidthRequest = 100;
			changeCardNumberLabel.Xalign = 0;
			// btChangeNumber starts insensitive when offline, and it is wired to
			// OnChangeNumberClicked at the end of MyBuild.
			btChangeNumber = new XDctrButtonWT(ButtonType.SearchProcess);
			btChangeNumber.HeightRequest = 25;

			hb1.PackStart(changeCardNumberLabel, false, false, 5);
			hb1.PackStart(btChangeNumber, false, false, 5);
			configurationsVBox.PackStart(hb1, false, false, 0);
			// notebookExtra takes the filled configurationsVBox inside vbox7. The field is then
			// pointed at a new box for the card tab.
			notebookExtra.AddNewTab(Language.Translate(2019), null, configurationsVBox);
            vbox7.PackStart (notebookExtra, false, false, 0);
			configurationsVBox = new VBox();
			configurationsVBox.Name = "vbox7";
			configurationsVBox.Spacing = 5;

			//TAB CARTAO DE CLIENTE
			notebookCard = new NotebookXD();
			notebookCard.Name = "notebookCard";
			//---
			hb1 = new HBox ();
			lbCustomerCardNumber = new Label (Language.Translate(12271) + ":");
			lbCustomerCardNumber.WidthRequest = 100;
			lbCustomerCardNumber.Xalign = 0;

            SensitiveDataWT sensitiveDataCardNumber = new SensitiveDataWT();
            entryCustomerCardNumber = new EntryXD ();
			// The card number entry takes integers, while entryCustomerCard in the next notebook
			// uses the Text format.
			entryCustomerCardNumber.Format = EntryXD.FormatType.Integer;
			entryCustomerCardNumber.HasFrame = true;
			entryCustomerCardNumber.WidthRequest = 150;

			hb1.PackStart(lbCustomerCardNumber, false, false, 5);
            hb1.PackStart(sensitiveDataCardNumber, false, false, 5);
            hb1.PackStart(entryCustomerCardNumber, false, false, 5);
						
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.CustomerCardNumber), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCardNumber, new List<Widget>() { entryCustomerCardNumber }));

			//-------------------
			hb1 = new HBox ();
			lbCustomerCardExpirationDate = new Label (Language.Translate(14150) + ":");
			lbCustomerCardExpirationDate.WidthRequest = 100;
			lbCustomerCardExpirationDate.Xalign = 0;
            
            SensitiveDataWT sensitiveDataCardExparitionDate = new SensitiveDataWT();
            entryCustomerCardExpirationDate = new EntryXD ();
			entryCustomerCardExpirationDate.WidthRequest = 100;
			entryCustomerCardExpirationDate.HasFrame = true;
			
			entryCardDaysLeft = new EntryXD();
			entryCardDaysLeft.WidthRequest = 40;
			entryCardDaysLeft.Xalign = 1f;
			entryCardDaysLeft.HasFrame = true;
			// entryCardDaysLeft is integer-formatted and right-aligned. It shares the row with the
			// expiration date and is registered with it under CustomerCardExpirationDate.
			entryCardDaysLeft.Format = EntryXD.FormatType.Integer;
			
			hb1.PackStart (lbCustomerCardExpirationDate, false, false, 5);
            hb1.PackStart(sensitiveDataCardExparitionDate, false, false, 5);

            hb1.PackStart (entryCustomerCardExpirationDate, false, false, 5);
			hb1.PackStart (entryCardDaysLeft, false, false, 5);
			
			configurationsVBox.PackStart (hb1, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.CustomerCardExpirationDate), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCardExparitionDate, new List<Widget>() { entryCustomerCardExpirationDate, entryCardDaysLeft }));

			//------------
			hb1 = new HBox ();
			lbCardBalance = new Label (Language.Translate(4271) + ":");
			lbCardBalance.WidthRequest = 110;
			lbCardBalance.Xalign = 0;

            SensitiveDataWT sensitiveDataCardBallance = new SensitiveDataWT();
            // The card balance is a plain Gtk.Entry rather than an EntryXD, right-aligned, and
            // registered under the literal key "CustomerCardBalance".
            entryCustomerCardBalance = new Entry();
			entryCustomerCardBalance.Xalign = 1.0f;

			entryCustomerCardBalance.WidthRequest = 150;
			
			hb1.PackStart(lbCardBalance, false, false, 5);
            hb1.PackStart(sensitiveDataCardBallance, false, false, 5);
            hb1.PackStart (entryCustomerCardBalance, false, true, 5);

			_sensitiveEntityDataDictionary.Add("CustomerCardBalance", new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCardBallance, new List<Widget>() { entryCustomerCardBalance }));

			notebookCard.AddNewTab (Language.Translate(14240), null, configurationsVBox);

            vbox7.PackStart (notebookCard, false, false, 0);

			notebook3 = new NotebookXD();
			notebook3.Name = "notebook3";
			
			vboxCustomerCard = new VBox ();
			vboxCustomerCard.Name = "vboxCustomerCard";
			
			hboxCustomerCard = new HBox ();
			labelCustomerCard = new Label (Language.Translate(12271) + ":");
			labelCustomerCard.Xalign = 0;
			labelCustomerCard.WidthRequest = 100;

			SensitiveDataWT sensitiveDataCustomerCard = new SensitiveDataWT();
			entryCustomerCard = new EntryXD ();
			entryCustomerCard.Format = EntryXD.FormatType.Text;
			entryCustomerCard.WidthRequest = 150;
			entryCustomerCard.HasFrame = true;
			
			
			hboxCustomerCard.PackStart( labelCustomerCard, false, false, 5);
            hboxCustomerCard.PackStart(sensitiveDataCustomerCard, false, false, 5);
            hboxCustomerCard.PackStart(entryCustomerCard, false, true, 5);
			
			vboxCustomerCard.PackStart (hboxCustomerCard, false, false, 0);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.CustomerCard), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataCustomerCard, new List<Widget>() { entryCustomerCard }));

			notebook3.AddNewTab (Language.Translate(14135), null, vboxCustomerCard);

			vbox7.PackStart (notebook3, false, false, 0);

            // By the end of MyBuild, vbox7 holds the configuration, card, customer-card and
            // documents notebooks, plus the sensitive-data notebook when that is enabled. It is
            // added here as the last child of customerMainHBox.
            customerMainHBox.Add(vbox7);
			configurationsVBox = new VBox ();
			configurationsVBox.Name = "vbox7";
			configurationsVBox.Spacing = 5;

			//NOTEBOOK DOCUMETNOS
			notebookDoc = new NotebookXD();
			notebookDoc.Name = "notebookDoc";
			//---
			SensitiveDataWT sensitiveDataAlertMessage = new SensitiveDataWT();
            hb1 = new HBox ();
			cbAlertMessage = new CheckButton ();
			cbAlertMessage.Label = Language.Translate(14017);
			hb1.PackStart(sensitiveDataAlertMessage, false, false, 5);
            hb1.PackStart (cbAlertMessage, false, false, 5);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.AlertMessage), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveDataAlertMessage, new List<Widget>() { cbAlertMessage }));
			configurationsVBox.PackStart (hb1, false, false, 0);
			//----
			SensitiveDataWT sensitiveforbidenDocuments = new SensitiveDataWT();
            hb1 = new HBox();
			cbForbiddenDocuments = new CheckButton ();
			cbForbiddenDocuments.Label = Language.Translate(14018);
			hb1.PackStart(sensitiveforbidenDocuments, false, false,6);
            hb1.PackStart (cbForbiddenDocuments, false, false, 6);

			_sensitiveEntityDataDictionary.Add(nameof(Entity.ForbiddenDocuments), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveforbidenDocuments, new List<Widget>() { cbForbiddenDocuments }));
			configurationsVBox.PackStart (hb1, false, false, 0);
			//---
			SensitiveDataWT sensitiveEInvoicing = new SensitiveDataWT();
            hb1 = new HBox ();
			cbEInvoicing = new CheckButton ();
			cbEInvoicing.Label = Language.Translate(40104);
			hb1.PackStart(sensitiveEInvoicing, false, false, 6);
            hb1.PackStart (cbEInvoicing, false, false, 6);
			// The e-invoicing option is packed only when that license module is active, while its
			// ElectronicInvoice entry is added in all cases.
			if (SolroMex.IsModuleActive (RalnoRa.License.LicenseModules.EInvoicing)) {
				configurationsVBox.PackStart (hb1, false, false, 0);
			}
			_sensitiveEntityDataDictionary.Add(nameof(Entity.ElectronicInvoice), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveEInvoicing, new List<Widget>() { cbEInvoicing }));

			//---
			SensitiveDataWT sensitiveSendNFe = new SensitiveDataWT();
            hbSendNFe = new HBox();
			cbSendNFe = new CheckButton();
			cbSendNFe.Label = "Enviar por NFe";
			hbSendNFe.PackStart(sensitiveSendNFe, false, false, 6);
            hbSendNFe.PackStart(cbSendNFe, false, false, 6);
			// The NFe row is packed only for CountryCode.Brasil. Its check button is registered
			// under the DocumentType key.
			if (SolroMex.ClientCountryCode == (int)CountryCode.Brasil)
			{
				configurationsVBox.PackStart(hbSendNFe, false, false, 0);
			}
			_sensitiveEntityDataDictionary.Add(nameof(Entity.DocumentType), new Tuple<SensitiveDataWT, List<Widget>>(sensitiveSendNFe, new List<Widget>() { cbSendNFe }));
			//---

			notebookDoc.AddNewTab(Language.Translate(14020), null, configurationsVBox);

			vbox7.PackStart (notebookDoc, false, false, 0);

			_gdprNotebook = new NotebookXD();
			_gdprVBox = new VBox();

			_gdprNotebook.AddNewTab(Language.Translate(39917), null, _gdprVBox);

			// The sensitive-data notebook is packed only when GDPR is active and the SensitiveData
			// module is licensed; the same pair of checks gates the configuration button in the
			// bottom bar.
			if ( GlobalVars.GDPR.Active && SolroMex.IsModuleActive(LicenseModules.SensitiveData))
			{
				vbox7.PackStart(_gdprNotebook, false, false, 0);
			}
						
			// The contacts tab stacks, from top to bottom: the grid area, a separator, the add,
			// remove and save buttons, another separator, the optional sensitive-data selector,
			// and two columns of contact fields.
			mainCustomerContactsVBox = new VBox();

			hboxGridContacts = new HBox();
			hboxGridContacts.Name = "hboxGridContacts";
			
			// hboxGridContacts is packed to expand, and hboxCustomerContacts is added with Add,
			// whose default packing also expands. The two therefore share any extra height, while
			// the separators and the button row keep their natural size.
			mainCustomerContactsVBox.PackStart(hboxGridContacts, true, true, 5);
						
			hseparator1 = new HSeparator();
			hseparator1.Name = "hseparator1";
			mainCustomerContactsVBox.PackStart(hseparator1, false, true, 5);
			
			hContactButtonbox2 = new HBox();
			hContactButtonbox2.Name = "hbuttonbox2";
			
			btAddContact = new XDctrButtonWT(ButtonType.DelegateProcess);
			btAddContact.Name = "btAddContact";
			hContactButtonbox2.PackStart(btAddContact, false, false, 5);
			
			btRemoveContact = new XDctrButtonWT(ButtonType.EliminateProcess);
			btRemoveContact.Name = "btRemoveContact";
			hContactButtonbox2.PackStart(btRemoveContact, false, false, 5);
			
			btSaveContact = new XDctrButtonWT(ButtonType.AcceptProcess);
			btSaveContact.Name = "btSaveContact";
			hContactButtonbox2.PackStart(btSaveContact, false, false, 5);

			mainCustomerContactsVBox.PackStart(hContactButtonbox2, false, false, 5);
			
			hseparator2 = new HSeparator();
			hseparator2.Name = "hseparator2";
			mainCustomerContactsVBox.PackStart(hseparator2, false, true, 5);
			
			hboxCustomerContacts = new HBox();
			hboxCustomerContacts.Name = "hboxContacts";
			//******************************************************************//
			customerContactsVBox = new VBox();
			customerContactsVBox.Name = "vbox18";
			
			hbox15 = new HBox();
			
			Label entityTypeLabel = new Label(Language.Translate(39951));
			entityTypeLabel.WidthRequest = 110;
			entityTypeLabel.Xalign = 0;

			_customerContactsSentitiveDataMultiSelection = new SensitiveDataMultiSelection(25);

			hbox15.PackStart(entityTypeLabel, false, false, 5);
			hbox15.PackStart(_customerContactsSentitiveDataMultiSelection, false, true, 5);

			// The selector row needs GDPR active, the SensitiveData module, and the
			// SensitiveData_Config permission. Because && stops at the first false operand,
			// _currentUser is read only when the first two hold.
			if (GlobalVars.GDPR.Active && SolroMex.IsModuleActive (LicenseModules.SensitiveData) && _currentUser.CheckActionPermission ("SensitiveData_Config")) 
			{
				mainCustomerContactsVBox.PackStart (hbox15, false, false, 5);
			}
			
			hbox15 = new HBox();
			labelCustomerContactTitle = new Label ();
			labelCustomerContactTitle.WidthRequest = 110;
			labelCustomerContactTitle.Name = "labelContactTitle";
			labelCustomerContactTitle.Xalign = 0;
			labelCustomerContactTitle.LabelProp = Language.Translate(12326); //"Contacto Titulo"
			entryCustomerContactTitle = new EntryXD ();
			entryCustomerContactTitle.CanFocus = true;
			entryCustomerContactTitle.Name = "entryContactTitle";
			entryCustomerContactTitle.IsEditable = true;
			entryCustomerContactTitle.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactTitle, false, false, 5);
			hbox15.PackStart (entryCustomerContactTitle,false, false, 5);

			// Contact fields are keyed "ContactList.<property>", for example "ContactList.Title".
			// They store the widget itself rather than a marker tuple.
			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Title), entryCustomerContactTitle);
			customerContactsVBox.PackStart(hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactName = new Label ();
			labelCustomerContactName.WidthRequest = 110;
			labelCustomerContactName.Name = "labelContactName";
			labelCustomerContactName.Xalign = 0;
			labelCustomerContactName.LabelProp = Language.Translate(103); //Contacto Nome
			entryCustomerContactName = new EntryXD ();
			entryCustomerContactName.CanFocus = true;
			entryCustomerContactName.Name = "entryContactName";
			entryCustomerContactName.IsEditable = true;
			entryCustomerContactName.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactName, false, false, 5);
			hbox15.PackStart (entryCustomerContactName, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Name), entryCustomerContactName);
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			
			labelCustomerContactPosition = new Label ();
			labelCustomerContactPosition.WidthRequest = 110;
			labelCustomerContactPosition.Name = "labelContactPosition";
			labelCustomerContactPosition.Xalign = 0;
			labelCustomerContactPosition.LabelProp = Language.Translate(12340);//"Contacto Cargo"
			entryCustomerContactPosition = new EntryXD ();
			entryCustomerContactPosition.CanFocus = true;
			entryCustomerContactPosition.Name = "entryContactPosition";
			entryCustomerContactPosition.IsEditable = true;
			entryCustomerContactPosition.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactPosition, false, false, 5);
			hbox15.PackStart (entryCustomerContactPosition, false, false, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Position), entryCustomerContactPosition);
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactTel1 = new Label ();
			labelCustomerContactTel1.Xalign = 0;
			labelCustomerContactTel1.WidthRequest = 110;
			labelCustomerContactTel1.Name = "labelContactTel1";
			labelCustomerContactTel1.LabelProp = Language.Translate(2503) + " 1";//"Contacto Telemovel 1"
			entryCustomerContactMobilePhone1 = new EntryXD ();
			entryCustomerContactMobilePhone1.CanFocus = true;
			entryCustomerContactMobilePhone1.Name = "entryCustomerContactMobilePhone1";
			entryCustomerContactMobilePhone1.IsEditable = true;
			entryCustomerContactMobilePhone1.HasFrame = true;
			ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "CustomerContactMobilePhone1";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");	
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			
			hbox15.PackStart (labelCustomerContactTel1, false, false, 5);
			hbox15.PackStart (entryCustomerContactMobilePhone1, false, false, 5);
			hbox15.PackStart (ImgPhone, false, false, 1);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.MobilePhone1), entryCustomerContactMobilePhone1);
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			// labelCustomerContactTel1 is reassigned for the second and third mobile rows, so the
			// field ends up referring to the third row's label.
			labelCustomerContactTel1 = new Label ();
			labelCustomerContactTel1.Xalign = 0;
			labelCustomerContactTel1.WidthRequest = 110;
			labelCustomerContactTel1.Name = "labelContactTel2";
			labelCustomerContactTel1.LabelProp = Language.Translate(2503) + " 2";//"Contacto Telemovel 2"
			entryCustomerContactMobilePhone2 = new EntryXD ();
			entryCustomerContactMobilePhone2.CanFocus = true;
			entryCustomerContactMobilePhone2.Name = "entryCustomerContactMobilePhone2";
			entryCustomerContactMobilePhone2.IsEditable = true;
			entryCustomerContactMobilePhone2.HasFrame = true;
			ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "CustomerContactMobilePhone2";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");	
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			hbox15.PackStart (labelCustomerContactTel1, false, false, 5);
			hbox15.PackStart (entryCustomerContactMobilePhone2, false, false, 5);
			hbox15.PackStart (ImgPhone, false, false, 1);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.MobilePhone2), entryCustomerContactMobilePhone2);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactTel1 = new Label ();
			labelCustomerContactTel1.Xalign = 0;
			labelCustomerContactTel1.WidthRequest = 110;
			labelCustomerContactTel1.Name = "labelContactTel3";
			labelCustomerContactTel1.LabelProp = Language.Translate(2503) + " 3";//"Contacto Telemovel 3"
			entryCustomerContactMobilePhone3 = new EntryXD ();
			entryCustomerContactMobilePhone3.CanFocus = true;
			entryCustomerContactMobilePhone3.Name = "entryCustomerContactMobilePhone3";
			entryCustomerContactMobilePhone3.IsEditable = true;
			entryCustomerContactMobilePhone3.HasFrame = true;
			ImgPhone = new XDctrButtonWT ();
			ImgPhone.Name = "CustomerContactMobilePhone3";
			ImgPhone.Image = ResourceManagerUtil.GetPixbuf ("16x16.phone_send.png");	
			ImgPhone.HeightRequest = 23;
			ImgPhone.Clicked += ImgPhone_ButtonClickEvent;
			
			hbox15.PackStart (labelCustomerContactTel1, false, false, 5);
			hbox15.PackStart (entryCustomerContactMobilePhone3, false, false, 5);
			hbox15.PackStart (ImgPhone, false, false, 1);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.MobilePhone3), entryCustomerContactMobilePhone3);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			// labelCustomerContactEmail is reused across the three email rows in the same way, so
			// it ends on the third row's label.
			labelCustomerContactEmail = new Label ();
			labelCustomerContactEmail.Xalign = 0;
			labelCustomerContactEmail.WidthRequest = 110;
			labelCustomerContactEmail.Name = "entryContactEmail1";
			labelCustomerContactEmail.LabelProp = Language.Translate(2510) + " 1"; // Contacto Email 1
			entryCustomerContactEmail1 = new EntryXD ();
			entryCustomerContactEmail1.CanFocus = true;
			entryCustomerContactEmail1.Name = "entryContactEmail1";
			entryCustomerContactEmail1.IsEditable = true;
			entryCustomerContactEmail1.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactEmail, false, false, 5);
			hbox15.PackStart (entryCustomerContactEmail1, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Email1), entryCustomerContactEmail1);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactEmail = new Label ();
			labelCustomerContactEmail.Xalign = 0;
			labelCustomerContactEmail.WidthRequest = 110;
			labelCustomerContactEmail.Name = "entryContactEmail2";
			labelCustomerContactEmail.LabelProp = Language.Translate(2510) + " 2"; //Contacto Email 2
			entryCustomerContactEmail2 = new EntryXD ();
			entryCustomerContactEmail2.CanFocus = true;
			entryCustomerContactEmail2.Name = "entryContactEmail2";
			entryCustomerContactEmail2.IsEditable = true;
			entryCustomerContactEmail2.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactEmail, false, false, 5);
			hbox15.PackStart (entryCustomerContactEmail2, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Email2), entryCustomerContactEmail2);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactEmail = new Label ();
			labelCustomerContactEmail.Xalign = 0;
			labelCustomerContactEmail.WidthRequest = 110;
			labelCustomerContactEmail.Name = "entryContactEmail3";
			labelCustomerContactEmail.LabelProp = Language.Translate(2510) + " 3"; //Contacto Email 3
			entryCustomerContactEmail3 = new EntryXD ();
			entryCustomerContactEmail3.CanFocus = true;
			entryCustomerContactEmail3.Name = "entryContactEmail3";
			entryCustomerContactEmail3.IsEditable = true;
			entryCustomerContactEmail3.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactEmail, false, false, 5);
			hbox15.PackStart (entryCustomerContactEmail3, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Email3), entryCustomerContactEmail3);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			// The first column of contact fields is added to hboxCustomerContacts, and
			// customerContactsVBox is then replaced for the second column.
			hboxCustomerContacts.Add(customerContactsVBox);
			
			customerContactsVBox = new VBox();
			customerContactsVBox.Name = "vbox18";
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactFacebook = new Label ();
			labelCustomerContactFacebook.Xalign = 0;
			labelCustomerContactFacebook.WidthRequest = 110;
			labelCustomerContactFacebook.Name = "labelFacebook";
			labelCustomerContactFacebook.LabelProp = "Facebook"; //Contacto Facebook
			entryCustomerContactFacebook = new EntryXD ();
			entryCustomerContactFacebook.CanFocus = true;
			entryCustomerContactFacebook.Name = "entryFacebook";
			entryCustomerContactFacebook.IsEditable = true;
			entryCustomerContactFacebook.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactFacebook, false, false, 5);
			hbox15.PackStart (entryCustomerContactFacebook, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.FaceBook), entryCustomerContactFacebook);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactLinkedIn = new Label ();
			labelCustomerContactLinkedIn.Xalign = 0;
			labelCustomerContactLinkedIn.WidthRequest = 110;
			labelCustomerContactLinkedIn.Name = "labelLinkedIn";
			labelCustomerContactLinkedIn.LabelProp = "LinkedIn"; //Contacto LinkedIn
			entryContactContactLinkedIn = new EntryXD ();
			entryContactContactLinkedIn.CanFocus = true;
			entryContactContactLinkedIn.Name = "entryLinkedIn";
			entryContactContactLinkedIn.IsEditable = true;
			entryContactContactLinkedIn.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactLinkedIn, false, false, 5);
			hbox15.PackStart (entryContactContactLinkedIn, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.LinkedIn), entryContactContactLinkedIn);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactSkype = new Label ();
			labelCustomerContactSkype.Xalign = 0;
			labelCustomerContactSkype.WidthRequest = 110;
			labelCustomerContactSkype.Name = "labelSkype";
			labelCustomerContactSkype.LabelProp = "Skype"; //Contacto Skype
			entryCustomerContactSkype = new EntryXD ();
			entryCustomerContactSkype.CanFocus = true;
			entryCustomerContactSkype.Name = "entrySkype";
			entryCustomerContactSkype.IsEditable = true;
			entryCustomerContactSkype.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactSkype, false, false, 5);
			hbox15.PackStart (entryCustomerContactSkype, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Skype), entryCustomerContactSkype);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactGender = new Label ();
			labelCustomerContactGender.Xalign = 0;
			labelCustomerContactGender.WidthRequest = 110;
			labelCustomerContactGender.Name = "labelContactSex";
			labelCustomerContactGender.LabelProp = Language.Translate(6000); //Contacto Sexo
			cbCustomerContactGender = new ComboBox(new [] { Language.Translate(30241), Language.Translate(30242) });
			cbCustomerContactGender.Active = 0;
			
			hbox15.PackStart (labelCustomerContactGender, false, false, 5);
			hbox15.PackStart (cbCustomerContactGender, true, true, 5);

			// Gender is keyed "ContactList.Sex" and birth date "ContactList.BirthDate". These are
			// literal strings rather than nameof, so any reader of the dictionary must use the
			// same text.
			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + "Sex", cbCustomerContactGender);

			labelCustomerContactBirthDate = new Label ();
			labelCustomerContactBirthDate.Name = "labelContactBirthDate";
			labelCustomerContactBirthDate.Xalign = 0;
			labelCustomerContactBirthDate.LabelProp = Language.Translate(4263); //"Contacto Data Nascimento",
			comboCustomerContactBirthDate = new HDateEdit ();
			// The birth-date label and picker both expand, sharing this row with the gender combo.
			hbox15.PackStart (labelCustomerContactBirthDate,true,true, 5);
			hbox15.PackStart (comboCustomerContactBirthDate,true,true, 5);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + "BirthDate", comboCustomerContactBirthDate);

			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactAddress = new Label ();
			labelCustomerContactAddress.WidthRequest = 110;
			labelCustomerContactAddress.Xalign = 0;
			labelCustomerContactAddress.Name = "labelContactAddress";
			labelCustomerContactAddress.LabelProp = Language.Translate(2504); //Contacto Morada
			entryCustomerContactAddress = new EntryXD ();
			entryCustomerContactAddress.CanFocus = true;
			entryCustomerContactAddress.Name = "entryContactAddress";
			entryCustomerContactAddress.IsEditable = true;
			entryCustomerContactAddress.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactAddress, false, false, 5);
			hbox15.PackStart (entryCustomerContactAddress, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Address), entryCustomerContactAddress);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactPostalCode = new Label ();
			labelCustomerContactPostalCode.WidthRequest = 110;
			labelCustomerContactPostalCode.Xalign = 0;
			labelCustomerContactPostalCode.Name = "labelContactPostalCode";
			labelCustomerContactPostalCode.Xalign = 0;
			labelCustomerContactPostalCode.LabelProp = Language.Translate(4258);//"Contacto Codigo Postal"
			entryCustomerContactPostalCode = new EntryXD ();
			entryCustomerContactPostalCode.CanFocus = true;
			entryCustomerContactPostalCode.Name = "entryContactPostalCode";
			entryCustomerContactPostalCode.IsEditable = true;
			entryCustomerContactPostalCode.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactPostalCode, false, false, 5);
			hbox15.PackStart (entryCustomerContactPostalCode, false, false, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.PostalCode), entryCustomerContactPostalCode);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactState = new Label ();
			labelCustomerContactState.WidthRequest = 110;
			labelCustomerContactState.Xalign = 0;
			labelCustomerContactState.Name = "labelContactState";
			labelCustomerContactState.Xalign = 0;
			labelCustomerContactState.LabelProp = Language.Translate(4259); //"Contacto Localidade"
			entryCustomerContactState = new EntryXD ();
			entryCustomerContactState.CanFocus = true;
			entryCustomerContactState.Name = "entryContactState";
			entryCustomerContactState.IsEditable = true;
			entryCustomerContactState.HasFrame = true;
			
			hbox15.PackStart (labelCustomerContactState, false, false, 5);
			hbox15.PackStart (entryCustomerContactState, false, false, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.State), entryCustomerContactState);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hbox15 = new HBox();
			hbox15.Name = "hbox15";
			labelCustomerContactObs = new Label ();
			labelCustomerContactObs.WidthRequest = 110;
			labelCustomerContactObs.Name = "labelContactObs";
			labelCustomerContactObs.Xalign = 0;
			labelCustomerContactObs.LabelProp = Language.Translate(12238); //Contacto OBS
			GtkScrolledWindow2 = new ScrolledWindow ();
			GtkScrolledWindow2.Name = "GtkScrolledWindow2";
			GtkScrolledWindow2.ShadowType = ShadowType.In;
			textviewCustomerContactObs = new TextView ();
			textviewCustomerContactObs.CanFocus = true;
			textviewCustomerContactObs.Name = "textviewContactObs";
			textviewCustomerContactObs.AcceptsTab = false;
			GtkScrolledWindow2.Add (textviewCustomerContactObs);
			
			hbox15.PackStart (labelCustomerContactObs, false, false, 5);
			hbox15.PackStart (GtkScrolledWindow2, true, true, 5);

			_sensitiveCustomerContactDataDictionary.Add("ContactList" + "." + nameof(EntityContactsBE.Obs), textviewCustomerContactObs);
			
			customerContactsVBox.PackStart (hbox15, false, false, 5);
			
			hboxCustomerContacts.Add(customerContactsVBox);
			
			mainCustomerContactsVBox.Add(hboxCustomerContacts);
			
			notebook1.AddNewTab(Language.Translate(6009), null, mainCustomerContactsVBox);
			
			
			////// aqui está a tab Entity Address

			
			
			mainEntityAddressVBox = new VBox();

			// The entity-address tab repeats the contacts layout: grid, separator, add, remove and
			// save buttons, separator, then two columns of fields.
			hboxGridEntityAddress = new HBox();
			hboxGridEntityAddress.Name = "hboxGridEntityAddress";
			
			mainEntityAddressVBox.PackStart(hboxGridEntityAddress,true, true, 5);
			
			hseparator7 = new HSeparator();
			hseparator7.Name = "hseparator7";
			mainEntityAddressVBox.PackStart(hseparator7, false, true, 5);
			
			hEntityAddressButtonbox2 = new HBox();
			hEntityAddressButtonbox2.Name = "hEntityAddressButtonbox2";
			
			btAddEntityAddress = new XDctrButtonWT(ButtonType.DelegateProcess);
			btAddEntityAddress.Name = "btAddEntityAddress";
			hEntityAddressButtonbox2.PackStart(btAddEntityAddress, false, false, 5);
			
			btRemoveEntityAddress= new XDctrButtonWT(ButtonType.EliminateProcess);
			btRemoveEntityAddress.Name = "btRemoveEntityAddress";
			hEntityAddressButtonbox2.PackStart(btRemoveEntityAddress, false, false, 5);
			
			btSaveEntityAddress= new XDctrButtonWT(ButtonType.AcceptProcess);
			btSaveEntityAddress.Name = "btSaveEntityAddress";
			hEntityAddressButtonbox2.PackStart(btSaveEntityAddress, false, false, 5);

			mainEntityAddressVBox.PackStart(hEntityAddressButtonbox2, false, false, 5);
			
			hseparator8 = new HSeparator();
			hseparator8.Name = "hseparator8";
			mainEntityAddressVBox.PackStart(hseparator8, false, true, 5);
			
			hboxEntityAddresses = new HBox();
			hboxEntityAddresses.Name = "hboxEntityAddresses";
			//******************************************************************//
			entityAddressesVBox = new VBox();
			entityAddressesVBox.Name = "entityAddressesVBox";
			
			// PhraseSize is the scaled width shared by the country, state and city widgets of this
			// tab.
			int PhraseSize = ViewUtils.scaleHeight (300);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressPostalCode = new Label ();
			labelEntityAddressPostalCode.Xalign = 0;
			labelEntityAddressPostalCode.WidthRequest = 110;
			labelEntityAddressPostalCode.Name = "labelEntityAddressPostalCode";
			labelEntityAddressPostalCode.LabelProp = Language.Translate(104) + ":";//"Contato Código Postal"
			entryEntityAddressPostalCode = new EntryXD ();
			entryEntityAddressPostalCode.CanFocus = true;
			entryEntityAddressPostalCode.Name = "entryEntityAddressPostalCode";
			entryEntityAddressPostalCode.IsEditable = true;
			entryEntityAddressPostalCode.HasFrame = true;

			// This postal-code button fills the extra-address widgets through
			// BindExtraAddressWidgets, separately from the main address binder.
			btnEntityAddressPostalCode = GeneratePostalCodeButton (BindExtraAddressWidgets, entryEntityAddressPostalCode);
			
			hbox16.PackStart (labelEntityAddressPostalCode, false, false, 5);
			hbox16.PackStart (entryEntityAddressPostalCode, false, false, 5);
			hbox16.PackStart (btnEntityAddressPostalCode, false, false, 0);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddress1 = new Label ();
			labelEntityAddress1.WidthRequest = 110;
			labelEntityAddress1.Name = "labelEntityAddress1";
			labelEntityAddress1.Xalign = 0;
			labelEntityAddress1.LabelProp = Language.Translate(33265);//"Contato Morada"
			entryEntityAddress1 = new EntryXD ();
			entryEntityAddress1.CanFocus = true;
			entryEntityAddress1.Name = "entryEntityAddress1";
			entryEntityAddress1.IsEditable = true;
			entryEntityAddress1.HasFrame = true;
			
			hbox16.PackStart (labelEntityAddress1, false, false, 5);
			hbox16.PackStart (entryEntityAddress1, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			Label labelAddress2 = new Label ();
			labelAddress2.WidthRequest = ViewUtils.scaleHeight(120);
			entryEntityAddress2 = new EntryXD ();
			entryEntityAddress2.CanFocus = true;
			entryEntityAddress2.Name = "entryAddressType2";
			entryEntityAddress2.IsEditable = true;
			entryEntityAddress2.HasFrame = true;
			hbox16.PackStart(labelAddress2, false, false, 0);
			hbox16.PackStart (entryEntityAddress2, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressPortNumber = new Label ();
			labelEntityAddressPortNumber.Xalign = 0;
			labelEntityAddressPortNumber.WidthRequest = 110;
			labelEntityAddressPortNumber.Name = "labelEntityAddressPortNumber";
			labelEntityAddressPortNumber.LabelProp = Language.Translate(40091) + ":";//"Contacto Porta"
			entryEntityAddressPortNumber = new EntryXD ();
			entryEntityAddressPortNumber.CanFocus = true;
			// The extra address's port number uses the Decimal format, while the main address port
			// entry sets no format.
			entryEntityAddressPortNumber.Format = EntryXD.FormatType.Decimal;
			entryEntityAddressPortNumber.Name = "entryEntityAddressPortNumber";
			entryEntityAddressPortNumber.IsEditable = true;
			entryEntityAddressPortNumber.HasFrame = true;
			
			hbox16.PackStart (labelEntityAddressPortNumber, false, false, 5);
			hbox16.PackStart (entryEntityAddressPortNumber, false, false, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressComplement = new Label ();
			labelEntityAddressComplement.Xalign = 0;
			labelEntityAddressComplement.WidthRequest = 110;
			labelEntityAddressComplement.Name = "labelEntityAddressComplement";
			labelEntityAddressComplement.LabelProp = Language.Translate(30171) + ":";//"Contato Complemento"
			entryEntityAddressComplement = new EntryXD ();
			entryEntityAddressComplement.CanFocus = true;
			entryEntityAddressComplement.Name = "entryEntityAddressComplement";
			entryEntityAddressComplement.IsEditable = true;
			entryEntityAddressComplement.HasFrame = true;
			
			hbox16.PackStart (labelEntityAddressComplement, false, false, 5);
			hbox16.PackStart (entryEntityAddressComplement, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressCountry = new Label ();
			labelEntityAddressCountry.Xalign = 0;
			labelEntityAddressCountry.WidthRequest = 110;
			labelEntityAddressCountry.Name = "labelEntityAddressCountry";
			labelEntityAddressCountry.LabelProp = Language.Translate(33268);//"Contato  País"
			cbEntityAddressCountry = ComboBox.NewText ();
			cbEntityAddressCountry.Name = "cbEntityAddressCountry";
			cbEntityAddressCountry.Changed += HandlerEntityAddressCountryChanged;
			cbEntityAddressCountry.WidthRequest = PhraseSize;
			
			hbox16.PackStart (labelEntityAddressCountry, false, false, 5);
			hbox16.PackStart (cbEntityAddressCountry, false, false, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hboxEntityAddressState = new HBox ();
			hboxEntityAddressState.Name = nameof(hboxEntityAddressState);
			labelEntityAddressState = new Label ();
			labelEntityAddressState.WidthRequest = 110;
			labelEntityAddressState.Name = "labelEntityAddressState";
			labelEntityAddressState.Xalign = 0;
			labelEntityAddressState.LabelProp = string.Format(Language.Translate(31197));		//"Contato Estado"
			// The state combo starts with the same UFCodes names as the main address state combo,
			// and it calls HandlerEntityAddressStateChanged.
			cbEntityAddressState = new ComboBox(BrazilFiscalConfigBE.UFCodes.Keys.Select(x=>x.Item2).ToArray());
			cbEntityAddressState.Name = nameof(cbEntityAddressState);
			cbEntityAddressState.Changed += HandlerEntityAddressStateChanged;
			cbEntityAddressState.WidthRequest = PhraseSize;
			hboxEntityAddressState.PackStart (labelEntityAddressState, false, false, 5);
			hboxEntityAddressState.PackStart (cbEntityAddressState, false, false, 5);

			entryEntityAddressState = new EntryXD ();
			entryEntityAddressState.CanFocus = true;
			entryEntityAddressState.Name = "entryEntityAddressState";
			entryEntityAddressState.WidthRequest = PhraseSize;
			entryEntityAddressState.IsEditable = true;
			entryEntityAddressState.HasFrame = true;
			entityAddressesVBox.PackStart (hboxEntityAddressState, false, false, 5);
			
			hboxEntityAddressCity = new HBox();
			hboxEntityAddressCity.Name = nameof(hboxEntityAddressCity);
			labelEntityAddressCity = new Label ();
			labelEntityAddressCity.Xalign = 0;
			labelEntityAddressCity.WidthRequest = 110;
			labelEntityAddressCity.Name = "labelEntityAddressCity";
			labelEntityAddressCity.LabelProp = Language.Translate(30451);//"Contato Localidade"
			// The city combo is created empty, with Active -1, and insensitive.
			// OnChangeCbEntityAddressCity is attached after those settings, so building the combo
			// does not invoke the handler.
			cbEntityAddressCity = new ComboBox();
			cbEntityAddressCity.WidthRequest = ViewUtils.scaleHeight(PhraseSize);
			cbEntityAddressCity.Active = -1;
			cbEntityAddressCity.Sensitive = false;
			cbEntityAddressCity.Name = "cbEntityAddressCity";
			cbEntityAddressCity.Changed += OnChangeCbEntityAddressCity;
			entryEntityAddressCity = new EntryXD ();
			entryEntityAddressCity.CanFocus = true;
			entryEntityAddressCity.Name = "entryEntityAddressCity";
			entryEntityAddressCity.WidthRequest = PhraseSize;
			entryEntityAddressCity.IsEditable = true;
			entryEntityAddressCity.HasFrame = true;
			hboxEntityAddressCity.PackStart (labelEntityAddressCity, false, false, 5);
			hboxEntityAddressCity.PackStart (cbEntityAddressCity, false, false, 5);
			entityAddressesVBox.PackStart (hboxEntityAddressCity, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressNeighborhood = new Label ();
			labelEntityAddressNeighborhood.Xalign = 0;
			labelEntityAddressNeighborhood.WidthRequest = 110;
			labelEntityAddressNeighborhood.Name = "labelEntityAddressNeighborhood";
			labelEntityAddressNeighborhood.LabelProp = Language.Translate(46058) + ":";//"Bairro"
			entryEntityAddressNeighborhood = new EntryXD ();
			entryEntityAddressNeighborhood.CanFocus = true;
			entryEntityAddressNeighborhood.Name = "entryEntityAddressNeighborhood";
			entryEntityAddressNeighborhood.IsEditable = true;
			entryEntityAddressNeighborhood.HasFrame = true;
			
			hbox16.PackStart (labelEntityAddressNeighborhood, false, false, 5);
			hbox16.PackStart (entryEntityAddressNeighborhood, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressReference = new Label ();
			labelEntityAddressReference.Xalign = 0;
			labelEntityAddressReference.WidthRequest = 110;
			labelEntityAddressReference.Name = "labelEntityAddressReference";
			labelEntityAddressReference.LabelProp = Language.Translate(14181) + ":"; //"Contato Referencia"
			entryEntityAddressReference = new EntryXD ();
			entryEntityAddressReference.CanFocus = true;
			entryEntityAddressReference.Name = "entryEntityAddressReference";
			entryEntityAddressReference.IsEditable = true;
			entryEntityAddressReference.HasFrame = true;
			
			hbox16.PackStart (labelEntityAddressReference, false, false, 5);
			hbox16.PackStart (entryEntityAddressReference, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hboxEntityAddresses.Add(entityAddressesVBox);

			entityAddressesVBox = new VBox();
			entityAddressesVBox.Name = "entityAddressesVBox";
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressType = new Label ();
			labelEntityAddressType.WidthRequest = 110;
			labelEntityAddressType.Name = "labelEntityAddressType";
			labelEntityAddressType.Xalign = 0;
			labelEntityAddressType.LabelProp = Language.Translate(33264);//"Contato Tipo Morada"
			addressesTypesFromEntityAddress = new AddressTypeProvider().GetAll();
			// Combo index i corresponds to element i of addressesTypesFromEntityAddress, since the
			// texts are taken from that list in order.
			cbEntityAddressType = new ComboBox(addressesTypesFromEntityAddress.Select(x => x.Description).ToArray());

			btAddEntityAddressType = new XDctrButtonWT (ButtonType.DelegateProcess);
			btAddEntityAddressType.HeightRequest = ViewUtils.scaleHeight(emailMaxTries);
			btAddEntityAddressType.Text = "";
			btAddEntityAddressType.Clicked += OnbtAddEntityAddressTypeClicked;
			
			hbox16.PackStart (labelEntityAddressType, false, false, 5);
			hbox16.PackStart (cbEntityAddressType, true, true, 5);

			hbox16.PackStart (btAddEntityAddressType,  false, false, 5);
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressDeliveryRegion = new Label ();
			labelEntityAddressDeliveryRegion.Xalign = 0;
			labelEntityAddressDeliveryRegion.WidthRequest = 110;
			labelEntityAddressDeliveryRegion.Name = "labelEntityAddressDeliveryRegion";
			labelEntityAddressDeliveryRegion.LabelProp = Language.Translate(363) + ":";//"Contato Região Entrega"
			// The delivery-region combo uses the same LoadComboRegions texts as the customer tab
			// but starts with no selection.
			cbEntityAddressDeliveryRegion = new ComboBox(LoadComboRegions());
			cbEntityAddressDeliveryRegion.Active = -1;
			cbEntityAddressDeliveryRegion.Name = "cbEntityAddressDeliveryRegion";
			
			btAddEntityAddressDeliveryRegion = new XDctrButtonWT (ButtonType.DelegateProcess);
			btAddEntityAddressDeliveryRegion.HeightRequest = ViewUtils.scaleHeight(emailMaxTries);
			btAddEntityAddressDeliveryRegion.Text = "";
			btAddEntityAddressDeliveryRegion.Clicked += OnbtAddEntityAddressDeliveryRegionClicked;
			
			hbox16.PackStart (labelEntityAddressDeliveryRegion, false, false, 5);
			hbox16.PackStart (cbEntityAddressDeliveryRegion, true, true, 5);
			
			hbox16.PackStart (btAddEntityAddressDeliveryRegion, false, false, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hbox16 = new HBox();
			hbox16.Name = "hbox16";
			labelEntityAddressCoordinates = new Label ();
			labelEntityAddressCoordinates.Xalign = 0;
			labelEntityAddressCoordinates.WidthRequest = 110;
			labelEntityAddressCoordinates.Name = "labelEntityAddressCoordinates";
			labelEntityAddressCoordinates.LabelProp = Language.Translate(31507);//"Contato Gps"
			entryEntityAddressLatitude = new EntryXD ();
			entryEntityAddressLatitude.CanFocus = true;
			entryEntityAddressLatitude.Name = "entryEntityAddressLatitude";
			entryEntityAddressLatitude.IsEditable = true;
			entryEntityAddressLatitude.HasFrame = true;
			// Latitude and longitude entries share one row and use the Decimal format.
			entryEntityAddressLatitude.Format = EntryXD.FormatType.Decimal;
			entryEntityAddressLongitude = new EntryXD ();
			entryEntityAddressLongitude.CanFocus = true;
			entryEntityAddressLongitude.Name = "entryEntityAddressLongitude";
			entryEntityAddressLongitude.IsEditable = true;
			entryEntityAddressLongitude.HasFrame = true;
			entryEntityAddressLongitude.Format = EntryXD.FormatType.Decimal;
			
			hbox16.PackStart (labelEntityAddressCoordinates, false, false, 5);
			hbox16.PackStart (entryEntityAddressLatitude, true, true, 5);
			hbox16.PackStart (entryEntityAddressLongitude, true, true, 5);
			
			entityAddressesVBox.PackStart (hbox16, false, false, 5);

			hbox16 = new HBox();
			hbox16.Name = "hbox16";

			checkButtonEntityAddressDefaultShipmentAddress = new CheckButton();
			checkButtonEntityAddressDefaultShipmentAddress.Label = Language.Translate(40763);
			// Padding 125 shifts the default-shipment check button right, so it sits in the field
			// column rather than under the labels.
			hbox16.PackStart (checkButtonEntityAddressDefaultShipmentAddress, false, false, 125);

			entityAddressesVBox.PackStart (hbox16, false, false, 5);
			
			hboxEntityAddresses.Add(entityAddressesVBox);
			
			mainEntityAddressVBox.Add(hboxEntityAddresses);
			
			notebook1.AddNewTab(Language.Translate(33134), null, mainEntityAddressVBox);
			
			
			
			/////////aqui começa CRM
			
			mainCRMVBox = new VBox ();
			// The CRM tab stacks the history grid area, a separator, the add, remove and save
			// buttons, a separator, and vboxHistory with task, date, user and observation rows.
			// Both the grid area and vboxHistory expand.
			vboxHistory = new VBox ();
			
			hboxGridHistory = new HBox ();
			hboxGridHistory.Name = "hboxGridHistory";
			
			mainCRMVBox.PackStart (hboxGridHistory,true, true, 5);
			
			hseparator5 = new HSeparator ();
			hseparator5.Name = "hseparator5";
			mainCRMVBox.PackStart (hseparator5, false, false, 5);
			
			crmButtonHBox = new HBox ();
			
			btAddHistory = new XDctrButtonWT(ButtonType.DelegateProcess);
			btAddHistory.Name = "btAddHistory";
			crmButtonHBox.PackStart (btAddHistory, false, false, 5);
			
			// btRemoveHistory uses EliminateWithMessage, unlike the contact and address remove
			// buttons, which use EliminateProcess.
			btRemoveHistory = new XDctrButtonWT(ButtonType.EliminateWithMessage);
			btRemoveHistory.Name = "btRemoveHistory";
			crmButtonHBox.PackStart (btRemoveHistory, false, false, 5);
			
			btSaveHistory = new XDctrButtonWT(ButtonType.AcceptProcess);
			btSaveHistory.Name = "btSaveHistory";
			crmButtonHBox.PackStart (btSaveHistory, false, false, 5);
			
			mainCRMVBox.PackStart (crmButtonHBox, false, false, 5);
			
			hseparator6 = new HSeparator ();
			hseparator6.Name = "hseparator6";
			mainCRMVBox.PackStart (hseparator6, false, false, 5);
			
			HBox hboxCRM;
			
			hboxCRM = new HBox ();
			labelHistoryTask = new Label ();
			labelHistoryTask.WidthRequest = 110;
			labelHistoryTask.Name = "labelHistoryTask";
			labelHistoryTask.Xalign = 0;
			labelHistoryTask.LabelProp = string.Format (Language.Translate(6003)); //"Contato Tarefas"
			hboxCRM.PackStart (labelHistoryTask, false, false, 5);
			
			// The task and user combos are text combos created empty here.
			comboHistoryTask = ComboBox.NewText ();
			comboHistoryTask.WidthRequest = 110;
			comboHistoryTask.Name = "comboHistoryTask";
			hboxCRM.PackStart (comboHistoryTask, false, false, 5);
			
			btAddTask = new XDctrButtonWT(ButtonType.DelegateProcess);
			btAddTask.HeightRequest = 25;
			btAddTask.Text = Language.Translate(14083); //Adicionar Task
			hboxCRM.PackStart (btAddTask, false, false, 5);
			
			vboxHistory.PackStart (hboxCRM, false, false, 5);
			
			hboxCRM = new HBox ();
			labelHistoryDate = new Label ();
			labelHistoryDate.WidthRequest = 110;
			labelHistoryDate.Name = "labelHistoryDate";
			labelHistoryDate.Xalign = 0;
			labelHistoryDate.LabelProp = string.Format (Language.Translate(10151)); //"Contato Data"
			hboxCRM.PackStart (labelHistoryDate, false, false, 5);
			
			entryHistoryDate = new EntryXD ();
			entryHistoryDate.WidthRequest = 110;
			entryHistoryDate.CanFocus = true;
			entryHistoryDate.Name = "entryHistoryDate";
			// The history date entry is read-only and sits beside CalendarHistory, which starts at
			// the current time.
			entryHistoryDate.IsEditable = false;
			hboxCRM.PackStart (entryHistoryDate, false, false, 5);
			
			CalendarHistory = new XDctrDateCalendarWT ();
			CalendarHistory.Value = DateTime.Now;
			
			hboxCRM.PackStart (CalendarHistory, false, false, 5);
			
			vboxHistory.PackStart (hboxCRM, false, false, 5);
			
			hboxCRM = new HBox ();
			labelHistoryUser = new Label ();
			labelHistoryUser.WidthRequest = 110;
			labelHistoryUser.Name = "labelHistoryUser";
			labelHistoryUser.Xalign = 0;
			labelHistoryUser.LabelProp = string.Format (Language.Translate(6006)); //"Contato Utilizador
			hboxCRM.PackStart (labelHistoryUser, false, false, 5);
			
			comboHistoryUser = ComboBox.NewText ();
			comboHistoryUser.WidthRequest = 110;
			comboHistoryUser.Name = "comboHistoryUser";
			hboxCRM.PackStart (comboHistoryUser, false, false, 5);
			
			vboxHistory.PackStart (hboxCRM, false, false, 5);

			hboxCRM = new HBox ();
			labelHistoryObs = new Label ();
			labelHistoryObs.WidthRequest = 110;
			labelHistoryObs.HeightRequest = 100;
			labelHistoryObs.Name = "labelHistoryObs";
			labelHistoryObs.Xalign = 0;
			labelHistoryObs.LabelProp = string.Format (Language.Translate(827)); //"Contato OBS"
			hboxCRM.PackStart (labelHistoryObs, false, false, 5);
			GtkScrolledWindow3 = new ScrolledWindow ();
			GtkScrolledWindow3.Name = "GtkScrolledWindow3";
			GtkScrolledWindow3.ShadowType = ShadowType.In;
			textviewHistoryObs = new TextView ();
			textviewHistoryObs.HeightRequest = 100;
			textviewHistoryObs.CanFocus = true;
			textviewHistoryObs.Name = "textviewHistoryObs";
			GtkScrolledWindow3.Add (textviewHistoryObs);
			
			hboxCRM.PackStart (GtkScrolledWindow3, true, true, 5);
			
			vboxHistory.PackStart (hboxCRM, false, false, 5);

			mainCRMVBox.PackStart (vboxHistory,  true, true, 0);

			// CRM history becomes the fourth and last tab of notebook1, after customer data,
			// contacts and addresses.
			notebook1.AddNewTab(Language.Translate(30024),null, mainCRMVBox);

			// The bottom bar packs the optional tool buttons from the left, and Save, Close and
			// Delete from the right.
			mainButttonBox = new HBox ();
			mainButttonBox.Name = "hbox20";
			
			//BUTTONS Export/Import
			keyboardButton = new XDctrButtonWT (ButtonType.ChooseKeyboard);
			// The keyboard button starts insensitive; OpenKeyboard is attached to it right after
			// packing.
			keyboardButton.Sensitive = false;
			
			mainButttonBox.PackStart (keyboardButton, false, false, 5);
			
			keyboardButton.Clicked += OpenKeyboard;
			
			exportButton = new XDctrButtonWT ();
			
			if (System.IO.File.Exists (Constant.PathImageControls + "print.png"))
			{
				// print.png is loaded at 32 by 32 with aspect preservation on (last argument
				// true). The button itself requests 45 by 45.
				exportButton.Image = new Pixbuf (Constant.PathImageControls + "print.png", 32, 32, true);
			}
			exportButton.Text = "";
			
			exportButton.SetSizeRequest (45, 45);
			exportButton.Clicked += HandlerExports;
			mainButttonBox.PackStart (exportButton, false, false, 5);

			btExtract = new XDctrButtonWT (ButtonType.ExtractFileFromSystem);
			btExtract.Name = "btExtract";
			btExtract.Text = Language.Translate(14056); //Extrair ficheiro
			mainButttonBox.PackStart (btExtract, false, false, 5);

			btQeroSubscriberClient = new XDctrButtonWT (ButtonType.ActivateProcess);
			btQeroSubscriberClient.Name = "btExtract";
			btQeroSubscriberClient.Text = "Ativar Qero";
			
			// btQeroSubscriberClient is created on every build but packed only when
			// GlobalVars.IsQeroActive is true.
			if(GlobalVars.IsQeroActive)
				mainButttonBox.PackStart (btQeroSubscriberClient, false, false, 5);
			
			if ( GlobalVars.GDPR.Active && SolroMex.IsModuleActive(LicenseModules.SensitiveData))
			{
				XDctrButtonWT configSensitiveData = new XDctrButtonWT();
				configSensitiveData = new XDctrButtonWT();
				configSensitiveData.Image = ResourceManagerUtil.GetPixbuf("32x32.protection-customer.png");
				configSensitiveData.Text = Language.Translate(39939);
				mainButttonBox.PackStart(configSensitiveData, false, false, 5);
				configSensitiveData.Clicked += SensitivedataConfig_Clicked;
			}
			
			btSave = new XDctrButtonWT(ButtonType.AcceptProcess);
			btSave.Name = "btSave";
			// PackEnd places the first widget packed at the far right: btSave is rightmost,
			// btClose sits to its left, and btDelete is left of both.
			mainButttonBox.PackEnd (btSave, false, false, 5);
			
			btClose = new XDctrButtonWT(ButtonType.CloseProcess);
			btClose.Name = "btClose";
			mainButttonBox.PackEnd (btClose, false, false, 5);
			
			btDelete = new XDctrButtonWT(ButtonType.EliminateProcess);
			btDelete.Name = "btDelete";
			mainButttonBox.PackEnd (btDelete, false, false, 5);

			// ScroolBarLarge expands to take the height left after the button bar, which is packed
			// at the end with its natural size.
			customersMainVBox.PackStart (ScroolBarLarge, true, true, 5);
			customersMainVBox.PackEnd (mainButttonBox, false, false, 5);
			
			fix.Put (customersMainVBox, 0, 0);

			// When GlobalVars.IsOffline is true, these ten buttons start insensitive. The other
			// buttons keep their sensitivity.
			btAddContact.Sensitive = !GlobalVars.IsOffline;
			btRemoveContact.Sensitive = !GlobalVars.IsOffline;
			btSaveContact.Sensitive = !GlobalVars.IsOffline;
			btAddTask.Sensitive = !GlobalVars.IsOffline;
			btAddHistory.Sensitive = !GlobalVars.IsOffline;
			btRemoveHistory.Sensitive = !GlobalVars.IsOffline;
			btSaveHistory.Sensitive = !GlobalVars.IsOffline;
			btDelete.Sensitive = !GlobalVars.IsOffline;
			btSave.Sensitive = !GlobalVars.IsOffline;
			btChangeNumber.Sensitive = !GlobalVars.IsOffline;
			
			// Main-button handlers are attached last, once every button field above has been
			// created. Attaching one before its field is assigned would throw a
			// NullReferenceException.
			btSearch.Clicked += OnBtSearchClicked;
			btAddContact.Clicked += OnBtAddContactClicked;
			btRemoveContact.Clicked += OnBtRemoveContactClicked;
			btSaveContact.Clicked += OnBtSaveContactClicked;
			btSaveEntityAddress.Clicked += OnBtSaveEntityAddressClicked;
			btAddEntityAddress.Clicked += OnBtAddEntityAddressClicked;
			btRemoveEntityAddress.Clicked += OnBtRemoveEntityAddressClicked;
			btAddTask.Clicked += OnBtAddTaskClicked;
			btAddHistory.Clicked += OnBtAddHistoryClicked;
			btRemoveHistory.Clicked += OnBtRemoveHistoryClicked;
			btSaveHistory.Clicked += OnBtSaveHistoryClicked;
			btDelete.Clicked += OnBtDeleteClicked;
			btClose.Clicked += OnBtCloseClicked;
			btSave.Clicked += OnBtSaveClicked;
			btChangeNumber.Clicked += OnChangeNumberClicked;
		}
	}
}
