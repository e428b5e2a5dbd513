/*
 * A modal, undecorated Gtk dialog edits a load place and an unload place, each with description,
 * city, postal code, country, date and hour, plus the carrier description held in txtMatricula.
 * The constructor calls MyBuild, which builds a two-column form and ends with LoadData. LoadData
 * fills the widgets from GlobalVars, or from the DocumentHeaderBE when one was passed. Each place
 * is kept as one string of four fields, each followed by ';', and LoadData only splits back a
 * string that yields exactly five parts. On OK the values go back to GlobalVars when there is no
 * header; with a header they go into an SQL UPDATE after a yes/no confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Utils;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	/// <summary>
	/// Callers run this dialog and read its response: Accept only after the OK handler finishes
	/// without an exception, and Cancel from the cancel button.
	/// </summary>
	public class LoadUnloadPlaceChangeUI : Gtk.Dialog
	{
		EntryXD txtMatricula;
		EntryXD txtLoadPlace;
		EntryXD txtLoadPlaceCity;
		EntryXD txtLoadPlacePostalcode;
		Gtk.ComboBox cbxLoadcountry;
		EntryXD txtUnloadPlace;
		EntryXD txtUnLoadPlaceCity;
		EntryXD txtUnLoadPlacePostalcode;
		Gtk.ComboBox cbxUnLoadcountry;
		XDctrDateCalendarWT calLoadDate;
		Gtk.ComboBoxEntry cmbLoadHour;
		XDctrDateCalendarWT calUnLoadDate;
		Gtk.ComboBoxEntry cmbUnLoadHour;
		/// <summary>
		/// Filled once in MyBuild. Its values are the items shown in both country combos, and its
		/// keys are what the OK handler writes into a place string in global mode, found by a
		/// reverse lookup on the shown text.
		/// </summary>
		Dictionary<string, string> countryDic;

		XDctrButtonWT _okButton, _cancelButton, _loadSearchButton, _unLoadSearchButton, _keyboardButton;

		/// <summary>
		/// Holds the last widget that ActivateKeyboard accepted, and OpenKeyboard targets it. It is
		/// not cleared when a widget of another type takes focus, so it can point to an earlier
		/// entry.
		/// </summary>
		object currentFocusedObject;

		/// <summary>
		/// Null selects global mode in LoadData and HandleOkButtonClicked. Otherwise this is the
		/// header whose saved load and unload fields are shown and then updated in the database.
		/// </summary>
		DocumentHeaderBE _currentDocumentHeader;

		/// <summary>
		/// This constructor is for global mode: the header field stays null, so LoadData reads from
		/// GlobalVars and OK writes back to them.
		/// </summary>
		public LoadUnloadPlaceChangeUI(Gtk.Window parent)
		{
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Modal = true;
			TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			Decorated = false;
			DeleteEvent += HandleDeleteEvent;

			MyBuild();
		}

		public LoadUnloadPlaceChangeUI(Gtk.Window parent, DocumentHeaderBE currentDocumentHeader)
		{
			Parent = parent;
			Decorated = false;
			Modal = true;
			TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			// The header must be stored before MyBuild runs, because MyBuild ends with LoadData,
			// which picks its data source by checking whether this field is null.
			this._currentDocumentHeader = currentDocumentHeader;
			MyBuild();

			DeleteEvent += HandleDeleteEvent;
		}

		/// <summary>
		/// The cancel handler also calls this directly with null arguments, which works because
		/// neither argument is read.
		/// </summary>
		protected void HandleDeleteEvent(object o, Gtk.DeleteEventArgs args)
		{
			Destroy();
		}

		/// <summary>
		/// The layout is a title, then a row with the load column and the unload column split by a
		/// separator, then the button row. The field rows are added to both columns later in this
		/// method.
		/// </summary>
		void MyBuild()
		{
			SetSizeRequest(
				ViewUtils.scale(780),
				ViewUtils.scaleHeight(450)
				);
			// The background colour covers the full scaled 780x450 area, and mainVBox is later put
			// at its origin with the same size.
			Gtk.Fixed F = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(F,
				ViewUtils.scale(780),
				ViewUtils.scaleHeight(450)
			);

			// VBox
			Gtk.VBox mainVBox = new Gtk.VBox(false, 6);
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.SetSizeRequest(
				ViewUtils.scale(780),
				ViewUtils.scaleHeight(450)
				);

			Gtk.Label titleLabel = new Gtk.Label(Language.Translate(5054));
			SkinUtilsUI.Font.SetLabelFont(titleLabel, false, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(titleLabel, false, false, 6);

			Gtk.HBox loadTitleHBox = new Gtk.HBox();
			Gtk.VBox loadVbox = new Gtk.VBox();
			// With Homogeneous set, every child gets the same height. The load column has six
			// children (heading plus five rows), and the unload column gets an empty label at the
			// end so it also has six and its rows line up.
			loadVbox.Homogeneous = true;

			Gtk.VBox unloadVbox = new Gtk.VBox();
			unloadVbox.Homogeneous = true;

			// localidade de carga
			Gtk.HBox loadLabelHBox = new Gtk.HBox();
			Gtk.Label loadLabel = new Gtk.Label(Language.Translate(14216));
			SkinUtilsUI.Font.SetLabelFont(loadLabel, false, SkinUtilsUI.Font.FontSize.H2);

			loadLabelHBox.Add(loadLabel);

			// localidade de descarga
			Gtk.HBox unloadLabelHBox = new Gtk.HBox();
			Gtk.Label unloadLabel = new Gtk.Label(Language.Translate(14217));
			SkinUtilsUI.Font.SetLabelFont(unloadLabel, false, SkinUtilsUI.Font.FontSize.H2);
			unloadLabelHBox.Add(unloadLabel);

			loadVbox.PackStart(loadLabelHBox, false, false, 6);
			unloadVbox.PackStart(unloadLabelHBox, false, false, 6);


			loadTitleHBox.PackStart(loadVbox, true, true, 6);
			loadTitleHBox.PackStart(new Gtk.VSeparator(), false, false, 0);
			loadTitleHBox.PackStart(unloadVbox, true, true, 6);

			// The field rows are packed into loadVbox and unloadVbox further down, after this row
			// is already in mainVBox. They still appear above the buttons, because buttonsHbox is
			// packed after this row.
			mainVBox.PackStart(loadTitleHBox, false, false, 6);

			// buttons
			Gtk.HBox buttonsHbox = new Gtk.HBox();
			buttonsHbox.Spacing = ViewUtils.scaleHeight(6);

			_okButton = new XDctrButtonWT(ButtonType.MenuReceiveB);
			_okButton.HeightRequest = 45;
			_okButton.Clicked += HandleOkButtonClicked;

			_cancelButton = new XDctrButtonWT(ButtonType.MenuCancelA);
			_cancelButton.HeightRequest = 45;
			_cancelButton.Clicked += HandleCancelButtonClicked;

			_keyboardButton = new XDctrButtonWT(ButtonType.MenuKeyboardA);
			_keyboardButton.HeightRequest = 45;
			_keyboardButton.Clicked += OpenKeyboard;

			// PackEnd puts OK at the far right with cancel to its left, while the keyboard button
			// sits at the left through PackStart.
			buttonsHbox.PackEnd(_okButton, false, false, 6);
			buttonsHbox.PackEnd(_cancelButton, false, false, 6);
			buttonsHbox.PackStart(_keyboardButton, false, false, 6);

			mainVBox.PackStart(buttonsHbox, false, false, 6);

			// loadPlace
			Gtk.HBox loadPlaceHbox = new Gtk.HBox();
			// label
			Gtk.Label txtLoadPlaceLabel = new Gtk.Label(Language.Translate(4302));
			SkinUtilsUI.Font.SetLabelFont(txtLoadPlaceLabel);
			txtLoadPlaceLabel.Xalign = 0;
			txtLoadPlaceLabel.WidthRequest = ViewUtils.scale(80);
			// textBox
			txtLoadPlace = new EntryXD();
			txtLoadPlace.HasFrame = true;
			txtLoadPlace.FontSize = ViewUtils.scaleHeight(15);
			txtLoadPlace.HeightRequest = ViewUtils.scaleHeight(35);
			// Every EntryXD gets this focus handler, so focusing any field enables the keyboard
			// button and makes that field its target.
			txtLoadPlace.FocusInEvent += ActivateKeyboard;

			loadPlaceHbox.PackStart(txtLoadPlaceLabel, false, false, 6);
			loadPlaceHbox.PackStart(txtLoadPlace, true, true, 6);

			// Localidade de carga
			Gtk.HBox txtLoadPlaceCityHbox = new Gtk.HBox();
			// label
			Gtk.Label txtLoadPlaceCityLabel = new Gtk.Label(Language.Translate(4305));
			SkinUtilsUI.Font.SetLabelFont(txtLoadPlaceCityLabel);
			txtLoadPlaceCityLabel.Xalign = 0;
			txtLoadPlaceCityLabel.WidthRequest = ViewUtils.scale(80);
			// textBox
			txtLoadPlaceCity = new EntryXD();
			txtLoadPlaceCity.HasFrame = true;
			txtLoadPlaceCity.FontSize = ViewUtils.scaleHeight(15);
			txtLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(35);
			txtLoadPlaceCity.FocusInEvent += ActivateKeyboard;

			//button
			_loadSearchButton = new XDctrButtonWT(ButtonType.MenuSearchA);
			_loadSearchButton.HeightRequest = 25;
			_loadSearchButton.Clicked += HandleLoadSearchClicked;

			txtLoadPlaceCityHbox.PackStart(txtLoadPlaceCityLabel, false, false, 6);
			txtLoadPlaceCityHbox.PackStart(txtLoadPlaceCity, true, true, 6);
			txtLoadPlaceCityHbox.PackStart(_loadSearchButton, false, false, 6);

			// código postal e país de carga
			Gtk.HBox postalCodeHbox = new Gtk.HBox();
			// label
			Gtk.Label txtPostalCode = new Gtk.Label(Language.Translate(4303));
			SkinUtilsUI.Font.SetLabelFont(txtPostalCode);
			txtPostalCode.Xalign = 0;
			txtPostalCode.WidthRequest = ViewUtils.scale(80);
			// postalCode
			txtLoadPlacePostalcode = new EntryXD();
			txtLoadPlacePostalcode.HasFrame = true;
			txtLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight(15);
			txtLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight(35);
			txtLoadPlacePostalcode.WidthRequest = ViewUtils.scale(100);
			txtLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

			// country
			cbxLoadcountry = new Gtk.ComboBox();
			countryDic = Localization.GetISO31661Alpha2();

			// The values are copied in dictionary enumeration order, so combo item i is the i-th
			// entry. The same array feeds both country combos, and the Active indexes from
			// Localization are used as positions in this order.
			string[] aa = new string[countryDic.Count];
			int i = 0;
			foreach (var pair in countryDic)
			{
				aa[i] = pair.Value;
				i++;
			}
			cbxLoadcountry = new Gtk.ComboBox(aa);
			// The default country comes from Localization until LoadData or a search picks another
			// one.
			cbxLoadcountry.Active = Localization.GetCountryPosition();
			cbxLoadcountry.WidthRequest = ViewUtils.scale(150);

			postalCodeHbox.PackStart(txtPostalCode, false, false, 6);
			postalCodeHbox.PackStart(txtLoadPlacePostalcode, false, false, 6);
			postalCodeHbox.PackStart(cbxLoadcountry, false, false, 6);

			// date
			Gtk.HBox txtDateHbox = new Gtk.HBox();
			// label
			Gtk.Label txtDateLabel = new Gtk.Label(Language.Translate(10151));
			SkinUtilsUI.Font.SetLabelFont(txtDateLabel);
			txtDateLabel.WidthRequest = ViewUtils.scale(80);
			txtDateLabel.Xalign = 0;

			//date selector
			calLoadDate = new XDctrDateCalendarWT();
			// Today is the default date, which LoadData replaces when a stored date exists.
			calLoadDate.Value = DateTime.Now;
			//time selector
			cmbLoadHour = new Gtk.ComboBoxEntry(ReportInfoBO.HourRange);
			cmbLoadHour.WidthRequest = ViewUtils.scale(100);
			// This picks the first hour at or after the current time. DateTime.TryParse gives a
			// time-only string today's date, so at 14:10 with "14:00" and "14:30" in the list,
			// "14:30" is chosen. A failed parse leaves DateTime.MinValue, which is never at or
			// after now. If no entry is later than now, the default selection stays.
			for (var k = 0; k < ReportInfoBO.HourRange.Length; k++)
			{
				DateTime.TryParse(ReportInfoBO.HourRange[k], out var selectedHour);
				if (selectedHour >= System.DateTime.Now)
				{
					cmbLoadHour.Active = k;
					break;
				}
			}

			txtDateHbox.PackStart(txtDateLabel, false, false, 6);
			txtDateHbox.PackStart(calLoadDate, false, false, 6);
			txtDateHbox.PackStart(cmbLoadHour, false, false, 6);

			// matrícula
			Gtk.HBox registrationHbox = new Gtk.HBox();
			// label
			Gtk.Label registration = new Gtk.Label(Language.Translate(14345));
			SkinUtilsUI.Font.SetLabelFont(registration);
			registration.Xalign = 0;
			registration.WidthRequest = ViewUtils.scale(80);
			// textBox
			txtMatricula = new EntryXD();
			txtMatricula.HasFrame = true;
			txtMatricula.FontSize = ViewUtils.scaleHeight(15);
			txtMatricula.HeightRequest = ViewUtils.scaleHeight(35);
			txtMatricula.FocusInEvent += ActivateKeyboard;

			registrationHbox.PackStart(registration, false, false, 6);
			registrationHbox.PackStart(txtMatricula, false, false, 6);


			loadVbox.PackStart(loadPlaceHbox, false, false, 6);
			loadVbox.PackStart(txtLoadPlaceCityHbox, false, false, 6);
			loadVbox.PackStart(postalCodeHbox, false, false, 6);
			loadVbox.PackStart(txtDateHbox, false, false, 6);
			loadVbox.PackStart(registrationHbox, false, false, 6);

			// unload
			// unloadPlace
			Gtk.HBox unLoadPlaceHbox = new Gtk.HBox();
			// label
			Gtk.Label txtUnLoadPlaceLabel = new Gtk.Label(Language.Translate(4302));
			SkinUtilsUI.Font.SetLabelFont(txtUnLoadPlaceLabel);
			txtUnLoadPlaceLabel.Xalign = 0;
			txtUnLoadPlaceLabel.WidthRequest = ViewUtils.scale(80);
			// textBox
			txtUnloadPlace = new EntryXD();
			txtUnloadPlace.HasFrame = true;
			txtUnloadPlace.FontSize = ViewUtils.scaleHeight(15);
			txtUnloadPlace.HeightRequest = ViewUtils.scaleHeight(35);
			txtUnloadPlace.FocusInEvent += ActivateKeyboard;

			unLoadPlaceHbox.PackStart(txtUnLoadPlaceLabel, false, false, 6);
			unLoadPlaceHbox.PackStart(txtUnloadPlace, true, true, 6);

			// Localidade de descarga
			Gtk.HBox txtUnLoadPlaceCityHbox = new Gtk.HBox();
			// label
			Gtk.Label txtUnLoadPlaceCityLabel = new Gtk.Label(Language.Translate(4305));
			SkinUtilsUI.Font.SetLabelFont(txtUnLoadPlaceCityLabel);
			txtUnLoadPlaceCityLabel.Xalign = 0;
			txtUnLoadPlaceCityLabel.WidthRequest = ViewUtils.scale(80);
			// textBox
			txtUnLoadPlaceCity = new EntryXD();
			txtUnLoadPlaceCity.HasFrame = true;
			txtUnLoadPlaceCity.FontSize = ViewUtils.scaleHeight(15);
			txtUnLoadPlaceCity.HeightRequest = ViewUtils.scaleHeight(35);
			txtUnLoadPlaceCity.FocusInEvent += ActivateKeyboard;

			//button
			_unLoadSearchButton = new XDctrButtonWT(ButtonType.MenuSearchA);
			_unLoadSearchButton.HeightRequest = 25;
			_unLoadSearchButton.Clicked += HandleUnloadSearchClicked;

			txtUnLoadPlaceCityHbox.PackStart(txtUnLoadPlaceCityLabel, false, false, 6);
			txtUnLoadPlaceCityHbox.PackStart(txtUnLoadPlaceCity, true, true, 6);
			txtUnLoadPlaceCityHbox.PackStart(_unLoadSearchButton, false, false, 6);

			// código postal e país de descarga
			Gtk.HBox UnpostalCodeHbox = new Gtk.HBox();
			// label
			Gtk.Label txtUnLoadPostalCode = new Gtk.Label(Language.Translate(4303));
			SkinUtilsUI.Font.SetLabelFont(txtUnLoadPostalCode);
			txtUnLoadPostalCode.Xalign = 0;
			txtUnLoadPostalCode.WidthRequest = ViewUtils.scale(80);
			// postalCode
			txtUnLoadPlacePostalcode = new EntryXD();
			txtUnLoadPlacePostalcode.HasFrame = true;
			txtUnLoadPlacePostalcode.WidthRequest = ViewUtils.scale(100);
			txtUnLoadPlacePostalcode.FontSize = ViewUtils.scaleHeight(15);
			txtUnLoadPlacePostalcode.HeightRequest = ViewUtils.scaleHeight(35);
			txtUnLoadPlacePostalcode.FocusInEvent += ActivateKeyboard;

			// Uncountry
			cbxUnLoadcountry = new Gtk.ComboBox();
			cbxUnLoadcountry = new Gtk.ComboBox(aa);
			cbxUnLoadcountry.Active = Localization.GetCountryPosition();
			cbxUnLoadcountry.WidthRequest = ViewUtils.scale(150);

			UnpostalCodeHbox.PackStart(txtUnLoadPostalCode, false, false, 6);
			UnpostalCodeHbox.PackStart(txtUnLoadPlacePostalcode, false, false, 6);
			UnpostalCodeHbox.PackStart(cbxUnLoadcountry, false, false, 6);

			// date
			Gtk.HBox UntxtDateHbox = new Gtk.HBox();
			// label
			Gtk.Label UntxtDateLabel = new Gtk.Label(Language.Translate(10151));
			SkinUtilsUI.Font.SetLabelFont(UntxtDateLabel);
			UntxtDateLabel.WidthRequest = ViewUtils.scale(80);
			UntxtDateLabel.Xalign = 0;

			//date selector
			calUnLoadDate = new XDctrDateCalendarWT();
			calUnLoadDate.Value = DateTime.Now;
			//time selector
			cmbUnLoadHour = new Gtk.ComboBoxEntry(ReportInfoBO.HourRange);
			// Index 47 of HourRange is the default unload hour. LoadData can replace it with a
			// stored time.
			cmbUnLoadHour.Active = 47;
			cmbUnLoadHour.WidthRequest = ViewUtils.scale(100);

			UntxtDateHbox.PackStart(UntxtDateLabel, false, false, 6);
			UntxtDateHbox.PackStart(calUnLoadDate, false, false, 6);
			UntxtDateHbox.PackStart(cmbUnLoadHour, false, false, 6);

			unloadVbox.PackStart(unLoadPlaceHbox, false, false, 6);
			unloadVbox.PackStart(txtUnLoadPlaceCityHbox, false, false, 6);
			unloadVbox.PackStart(UnpostalCodeHbox, false, false, 6);
			unloadVbox.PackStart(UntxtDateHbox, false, false, 6);

			// Final label
			unloadVbox.PackStart(new Gtk.Label(), false, false, 6);

			F.Put(mainVBox, 0, 0);
			VBox.Add(F);

			// LoadData writes into the widgets, so it runs only after all of them exist. ShowAll
			// follows, so the first display already holds the loaded values.
			LoadData();

			ShowAll();
		}

		/// <summary>
		/// Any exception is logged and the widgets not yet filled keep their MyBuild defaults. For
		/// example, a null description string makes Split throw.
		/// </summary>
		void LoadData()
		{
			try
			{
				if (_currentDocumentHeader == null)
				{
					// DateTime.MinValue is treated as never set, and then the date and hour keep
					// their MyBuild defaults.
					if (GlobalVars.LoadPlaceDate > DateTime.MinValue)
					{
						calLoadDate.Value = GlobalVars.LoadPlaceDate.Date;
						//time selector
						for (int i = 0; i < ReportInfoBO.HourRange.Length; i++)
						{
							if (ReportInfoBO.HourRange[i] == GlobalVars.LoadPlaceDate.ToString("HH:mm"))
							{
								cmbLoadHour.Active = i;
							}
						}
					}

					txtMatricula.Text = string.IsNullOrEmpty(GlobalVars.CarrierDescription) ? "" : GlobalVars.CarrierDescription;


					// The OK handler ends each field with ';', so "Dock 3;Porto;4000-001;PT;"
					// splits into five parts and the last one is empty. Any other count leaves the
					// four place widgets unchanged.
					var loadPlaceObject = GlobalVars.LoadPlaceDescription.Split(';');
					if (loadPlaceObject.Length == 5)
					{
						txtLoadPlace.Text = loadPlaceObject[0];
						txtLoadPlaceCity.Text = loadPlaceObject[1];
						txtLoadPlacePostalcode.Text = loadPlaceObject[2];
						// GetCountryIndex turns the stored country code into a combo position.
						cbxLoadcountry.Active = Localization.GetCountryIndex(loadPlaceObject[3]);
					}

					if (GlobalVars.UnloadPlaceDate > DateTime.MinValue)
					{
						calUnLoadDate.Value = GlobalVars.UnloadPlaceDate.Date;
						//time selector
						for (int i = 0; i < ReportInfoBO.HourRange.Length; i++)
						{
							if (ReportInfoBO.HourRange[i] == GlobalVars.UnloadPlaceDate.ToString("HH:mm"))
							{
								cmbUnLoadHour.Active = i;
							}
						}
					}
					var unloadPlaceObject = GlobalVars.UnloadPlaceDescription.Split(';');
					if (unloadPlaceObject.Length == 5)
					{
						txtUnloadPlace.Text = unloadPlaceObject[0];
						txtUnLoadPlaceCity.Text = unloadPlaceObject[1];
						txtUnLoadPlacePostalcode.Text = unloadPlaceObject[2];
						cbxUnLoadcountry.Active = Localization.GetCountryIndex(unloadPlaceObject[3]);
					}
				}
				else
				{
					// In header mode the dates are applied as they are, without the MinValue check
					// used in global mode.
					calLoadDate.Value = _currentDocumentHeader.LoadPlaceDate.Date;
					//time selector
					for (int i = 0; i < ReportInfoBO.HourRange.Length; i++)
					{
						if (ReportInfoBO.HourRange[i] == _currentDocumentHeader.LoadPlaceDate.ToString("HH:mm"))
						{
							cmbLoadHour.Active = i;
						}
					}

					txtMatricula.Text = string.IsNullOrEmpty(_currentDocumentHeader.CarrierDescription) ? "" : _currentDocumentHeader.CarrierDescription;

					var loadPlaceObject = _currentDocumentHeader.LoadPlaceDescription.Split(';');
					if (loadPlaceObject.Length == 5)
					{
						txtLoadPlace.Text = loadPlaceObject[0];
						txtLoadPlaceCity.Text = loadPlaceObject[1];
						txtLoadPlacePostalcode.Text = loadPlaceObject[2];
						cbxLoadcountry.Active = Localization.GetCountryIndex(loadPlaceObject[3]);
					}

					calUnLoadDate.Value = _currentDocumentHeader.UnloadPlaceDate.Date;
					//time selector
					for (int i = 0; i < ReportInfoBO.HourRange.Length; i++)
					{
						if (ReportInfoBO.HourRange[i] == _currentDocumentHeader.UnloadPlaceDate.ToString("HH:mm"))
						{
							cmbUnLoadHour.Active = i;
						}
					}

					var unloadPlaceObject = _currentDocumentHeader.UnloadPlaceDescription.Split(';');
					if (unloadPlaceObject.Length == 5)
					{
						txtUnloadPlace.Text = unloadPlaceObject[0];
						txtUnLoadPlaceCity.Text = unloadPlaceObject[1];
						txtUnLoadPlacePostalcode.Text = unloadPlaceObject[2];
						cbxUnLoadcountry.Active = Localization.GetCountryIndex(unloadPlaceObject[3]);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Each click loads the whole address list and runs the modal search. Only Accept with a
		/// non-null item overwrites the load description, city, postal code and country; otherwise
		/// the typed values stay.
		/// </summary>
		protected void HandleLoadSearchClicked(XDctrButtonWT button)
		{
			List<LoadUnloadPlaceBE> addressList = new LoadUnloadAddressProvider().GetAll();

			QuickListSearchUI<LoadUnloadPlaceBE> searchWin = new QuickListSearchUI<LoadUnloadPlaceBE>(this, addressList, QuickSearchTypes.LoadUnloadPlaces);
			int result = searchWin.Run();
			if (result == (int)Gtk.ResponseType.Accept)
			{
				LoadUnloadPlaceBE selectedAdress = searchWin.GetSelectedItem();
				if (selectedAdress != null)
				{
					txtLoadPlace.Text = selectedAdress.Description;
					txtLoadPlaceCity.Text = selectedAdress.City;
					txtLoadPlacePostalcode.Text = selectedAdress.PostalCode;
					cbxLoadcountry.Active = Localization.GetCountryIndex(selectedAdress.Country);
				}
			}
		}

		/// <summary>
		/// This works the same way as the load search, but fills the four unload fields.
		/// </summary>
		protected void HandleUnloadSearchClicked(XDctrButtonWT button)
		{
			List<LoadUnloadPlaceBE> addressList = new LoadUnloadAddressProvider().GetAll();

			QuickListSearchUI<LoadUnloadPlaceBE> searchWin = new QuickListSearchUI<LoadUnloadPlaceBE>(this, addressList, QuickSearchTypes.LoadUnloadPlaces);

			int result = searchWin.Run();
			if (result == (int)Gtk.ResponseType.Accept)
			{
				LoadUnloadPlaceBE selectedAdress = searchWin.GetSelectedItem();
				if (selectedAdress != null)
				{
					txtUnloadPlace.Text = selectedAdress.Description;
					txtUnLoadPlaceCity.Text = selectedAdress.City;
					txtUnLoadPlacePostalcode.Text = selectedAdress.PostalCode;
					cbxUnLoadcountry.Active = Localization.GetCountryIndex(selectedAdress.Country);
				}
			}
		}

		/// <summary>
		/// Each backslash and each single quote is doubled so the value can sit inside a quoted SQL
		/// literal: d'Ouro becomes d''Ouro and a\b becomes a\\b. Null is returned as null, and
		/// string.Replace with a null replacement removes the placeholder, leaving ''.
		/// </summary>
		static string EscapeSqlValue(string value)
		{
			return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
		}

		/// <summary>
		/// Both modes build the two date-times and the two place strings the same way. An exception
		/// is logged, and because Respond and Destroy are then skipped, the dialog stays open.
		/// </summary>
		protected void HandleOkButtonClicked(XDctrButtonWT button)
		{
			try
			{
				if (_currentDocumentHeader == null)
				{
					// "09:30" gives hour 9 and minute 30, and empty text gives the current hour
					// and minute. Typed text without ':' or with non-digits throws and is caught
					// below. The seconds always come from the clock.
					int hour = string.IsNullOrEmpty(cmbLoadHour.ActiveText) ? DateTime.Now.Hour : Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[0]);
					int minute = string.IsNullOrEmpty(cmbLoadHour.ActiveText) ? DateTime.Now.Minute : Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[1]);

					GlobalVars.LoadPlaceDate = new DateTime(calLoadDate.Value.Year, calLoadDate.Value.Month, calLoadDate.Value.Day, hour, minute, DateTime.Now.Second);

					hour = string.IsNullOrEmpty(cmbUnLoadHour.ActiveText) ? DateTime.Now.Hour : Convert.ToInt32(cmbUnLoadHour.ActiveText.Split(':')[0]);
					minute = string.IsNullOrEmpty(cmbUnLoadHour.ActiveText) ? DateTime.Now.Minute : Convert.ToInt32(cmbUnLoadHour.ActiveText.Split(':')[1]);
					GlobalVars.UnloadPlaceDate = new DateTime(calUnLoadDate.Value.Year, calUnLoadDate.Value.Month, calUnLoadDate.Value.Day, hour, minute, DateTime.Now.Second);

					// This is a reverse lookup by the shown country name. No match gives the
					// default pair, whose Key is null, so "PT" is written. The trailing ';' makes
					// the five-part split that LoadData expects.
					string key = countryDic.FirstOrDefault(p => p.Value == cbxLoadcountry.ActiveText).Key;
					GlobalVars.LoadPlaceDescription = txtLoadPlace.Text + ";" +
						txtLoadPlaceCity.Text + ";" +
						txtLoadPlacePostalcode.Text + ";" +
						(string.IsNullOrEmpty(key) ? "PT" : key) + ";";

					string unKey = countryDic.FirstOrDefault(p => p.Value == cbxUnLoadcountry.ActiveText).Key;
					GlobalVars.UnloadPlaceDescription = txtUnloadPlace.Text + ";" +
						txtUnLoadPlaceCity.Text + ";" +
						txtUnLoadPlacePostalcode.Text + ";" +
						(string.IsNullOrEmpty(unKey) ? "PT" : unKey) + ";";

					GlobalVars.CarrierDescription = txtMatricula.Text;
				}
				else
				{
					int hour = string.IsNullOrEmpty(cmbLoadHour.ActiveText) ? DateTime.Now.Hour : Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[0]);
					int minute = string.IsNullOrEmpty(cmbLoadHour.ActiveText) ? DateTime.Now.Minute : Convert.ToInt32(cmbLoadHour.ActiveText.Split(':')[1]);
					var loadPlaceDate = new DateTime(calLoadDate.Value.Year, calLoadDate.Value.Month, calLoadDate.Value.Day, hour, minute, DateTime.Now.Second);

					hour = string.IsNullOrEmpty(cmbUnLoadHour.ActiveText) ? DateTime.Now.Hour : Convert.ToInt32(cmbUnLoadHour.ActiveText.Split(':')[0]);
					minute = string.IsNullOrEmpty(cmbUnLoadHour.ActiveText) ? DateTime.Now.Minute : Convert.ToInt32(cmbUnLoadHour.ActiveText.Split(':')[1]);
					var unLoadPlaceDate = new DateTime(calUnLoadDate.Value.Year, calUnLoadDate.Value.Month, calUnLoadDate.Value.Day, hour, minute, DateTime.Now.Second);

					// Header mode gets the code from the combo position through Localization
					// instead of the reverse lookup, and it also falls back to "PT" when the code
					// is null or empty.
					var key = Localization.GetCountryCode(cbxLoadcountry.Active);
					var loadPlaceDescription = txtLoadPlace.Text + ";" +
						txtLoadPlaceCity.Text + ";" +
						txtLoadPlacePostalcode.Text + ";" +
						(string.IsNullOrEmpty(key) ? "PT" : key) + ";";

					var unKey = Localization.GetCountryCode(cbxUnLoadcountry.Active);
					var unLoadPlaceDescription = txtUnloadPlace.Text + ";" +
						txtUnLoadPlaceCity.Text + ";" +
						txtUnLoadPlacePostalcode.Text + ";" +
						(string.IsNullOrEmpty(unKey) ? "PT" : unKey) + ";";

					var CarrierDescription = txtMatricula.Text;

					// The placeholders are replaced one at a time. Text values pass through
					// EscapeSqlValue, dates are formatted as yyyy-MM-dd HH:mm:ss, and the three
					// WHERE values come from the header's numbers through ToString.
					string sql = @"UPDATE <<TABLE>>
                                   SET CarrierDescription = '<<CARRIERDESCRIPTION>>',
                                       LoadPlaceDescription = '<<LOADPLACEDESCRIPTION>>',
                                       UnloadPlaceDescription = '<<UNLOADPLACEDESCRIPTION>>',
                                       LoadPlaceDate = '<<LOADPLACEDATE>>',
                                       UnloadPlaceDate = '<<UNLOADPLACEDATE>>'
                                 WHERE Number = <<NUMBER>> 
                                       AND
                                       SerieId = <<SERIEID>> 
                                       AND
                                       DocumentTypeId = <<DOCUMENTTYPEID>>;";

					sql = sql.Replace("<<CARRIERDESCRIPTION>>", EscapeSqlValue(CarrierDescription));
					sql = sql.Replace("<<LOADPLACEDESCRIPTION>>", EscapeSqlValue(loadPlaceDescription));
					sql = sql.Replace("<<UNLOADPLACEDESCRIPTION>>", EscapeSqlValue(unLoadPlaceDescription));
					sql = sql.Replace("<<LOADPLACEDATE>>", loadPlaceDate.ToString("yyyy-MM-dd HH:mm:ss"));
					sql = sql.Replace("<<UNLOADPLACEDATE>>", unLoadPlaceDate.ToString("yyyy-MM-dd HH:mm:ss"));
					sql = sql.Replace("<<NUMBER>>", _currentDocumentHeader.Number.ToString());
					sql = sql.Replace("<<SERIEID>>", _currentDocumentHeader.SerieId.ToString());
					sql = sql.Replace("<<DOCUMENTTYPEID>>", _currentDocumentHeader.DocumentTypeId.ToString());

					// A header marked Deleted is updated in DocHeadersCanceled and any other
					// header in DocumentsHeaders.
					if (_currentDocumentHeader.Deleted)
					{
						sql = sql.Replace("<<TABLE>>", "DocHeadersCanceled");
					}
					else
					{
						sql = sql.Replace("<<TABLE>>", "DocumentsHeaders");
					}

					// Answering No returns without Respond, so nothing is written and the dialog
					// stays open with the edits in place.
					if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, @"Irá alterar os dados de carga/descarga do documento. Pretende continuar?")
						== MessageDG.MessageResponse.Yes)
					{
						Db.CurrentDatabase.ExecuteCommand(sql);
					}
					else
					{
						return;
					}
				}
				// Respond comes before Destroy so the caller running the dialog receives Accept.
				// Global mode reaches this line right after writing GlobalVars.
				Respond(Gtk.ResponseType.Accept);

				Destroy();
			}
			catch(Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Nothing is written to GlobalVars or the database. The Cancel response is sent first,
		/// then the window is destroyed.
		/// </summary>
		protected void HandleCancelButtonClicked(XDctrButtonWT button)
		{
			Respond(Gtk.ResponseType.Cancel);

			HandleDeleteEvent(null, null);
		}

		/// <summary>
		/// The keyboard button is disabled first and re-enabled only when the sender has focus and
		/// its exact runtime type is one of the four listed. The GetType() comparison means
		/// subclasses of those types do not match. Every entry in this dialog is an EntryXD, which
		/// the last check covers.
		/// </summary>
		protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
		{
			_keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
			{
				currentFocusedObject = sender;
				_keyboardButton.Sensitive = true;
			}

			if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				currentFocusedObject = sender;
				_keyboardButton.Sensitive = true;
			}

			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				_keyboardButton.Sensitive = true;
			}

			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				_keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Only an EntryXD target opens the keyboard: it is passed by ref as a Gtk.Entry, with this
		/// dialog as parent. If no entry has had focus yet, nothing happens.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					Gtk.Entry c = currentFocusedObject as Gtk.Entry;
					KeyboardWT teclado = new KeyboardWT(this, ref c, false, true);
				}
			}
		}
	}
}
