/*
 * Runs a Gtk dialog for keeping tax records. A grid lists every record from TaxProvider next to an
 * edit form with id, description, rate and document description. For the client country codes 351
 * and 244 the form also shows tax code, tax type and exemption reason combos. A record is loaded
 * into the form by activating a grid row or by typing an id and pressing Return. Save and Delete
 * write through TaxProvider, then clear the form, reload the grid and suggest the next id.
 * reloadFlag records that a write happened, so closing the dialog notifies the terminals.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Gdk;
using Gtk;
using Newtonsoft.Json.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
namespace XRest
{
	/// <summary>
	/// Dialog that destroys itself on close; its owner is passed to the constructor and set as the
	/// transient parent.
	/// </summary>
	public class XConfigTaxesUI : Dialog
	{
		private Fixed fix;
		private VBox vbox3;

		private HBox hbox5;

		private VBox vbox4;

		private HBox hbox6;

		private Label labelId;

		/// <summary>
		/// Numeric-only id input; its inner CurrentEntry is what receives focus, so focus handlers
		/// attach to that.
		/// </summary>
		private XDctrNumbersWT txtId;

		private HBox hbox7;

		private Label labelDescription;

		private Entry txtDescription;

		private Fixed fixed4;

		private HBox hbox8;

		/// <summary>
		/// Row that MyBuild adds empty at position 3 of the form; the constructor fills it with the
		/// exemption label and combo only for the two country codes.
		/// </summary>
		private HBox hbox88;

		private Label labelTax;

		/// <summary>
		/// Numeric input for the rate, formatted as a decimal; Save accepts 0 to 100 inclusive.
		/// </summary>
		private XDctrNumbersWT txtTax;

		private Fixed fixed5;

		private HBox hbox9;

		private Label labelDocumentDescription;

		private Fixed fixed6;

		private Fixed fixed7;

		private global::Gtk.ScrolledWindow GtkScrolledWindow;

		private TextView txtDocDescription;

		private VSeparator vseparator2;

		private HBox hbox3;

		private XDctrButtonWT keyboardButton;

		private XDctrButtonWT buttonNew;

		private Fixed fixed2;

		private XDctrButtonWT buttonDelete;

		private XDctrButtonWT buttonClose;

		private XDctrButtonWT buttonSave;

		private Gtk.ComboBox cbxTaxCode;

		private Gtk.ComboBox cbxTaxType;

		private Gtk.ComboBox cbxTaxExemptionReason;

		private Gtk.Window parentWindow;

		/// <summary>
		/// Set after any successful save or delete; OnDeleteEvent reads it to decide whether
		/// terminals must be told about the configuration change.
		/// </summary>
		private bool reloadFlag;

		/// <summary>
		/// Grid bound to _listTaxes; its column set depends on the client country code, and
		/// ReloadList replaces its contents after each write.
		/// </summary>
		private DataGridList<RalnoRa.Entities.XConfigTaxesBE> gridTaxes;

		private TaxProvider _taxProvider;

		/// <summary>
		/// Snapshot of all records from TaxProvider; it is refetched rather than edited in place.
		/// </summary>
		private List<RalnoRa.Entities.XConfigTaxesBE> _listTaxes;

		/// <summary>
		/// Record the form is working on; reassigned on each load, save and delete, and replaced
		/// with an empty instance when a lookup fails.
		/// </summary>
		private XConfigTaxesBE _tax;

		/// <summary>
		/// Last widget that gained focus with a type the keyboard button supports; OpenKeyboard
		/// decides which on-screen keyboard to show from its runtime type.
		/// </summary>
		private object currentFocusedObject;

		/// <summary>
		/// Tax code choices, in combo order; a record's code is shown by finding its index here, so
		/// the order must match the combo items.
		/// </summary>
		private List<string> _taxCodes;

		/// <summary>
		/// Tax type choices; index 0 is "IVA" and index 1 is "NS", and Save relies on that order
		/// when it picks the type.
		/// </summary>
		private List<string> _taxTypes;

		/// <summary>
		/// Order matters here: MyBuild must create the labels and buttons before Translate rewrites
		/// them. The three combos must exist before CleanUp runs, because CleanUp resets each of
		/// them.
		/// </summary>
		public XConfigTaxesUI(Gtk.Window parent)
		{
			_taxProvider = new TaxProvider();
			List<string> obj;
			// Country code 244 gets four codes; every other code gets six, including "INT" and
			// "RED".
			if (SolroMex.ClientCountryCode != 244)
			{
				obj = new List<string>();
				obj.Add("NOR");
				obj.Add("INT");
				obj.Add("RED");
				obj.Add("ISE");
				obj.Add("OUT");
				obj.Add("NS");
			}
			else
			{
				obj = new List<string>();
				obj.Add("NOR");
				obj.Add("ISE");
				obj.Add("OUT");
				obj.Add("NS");
			}
			_taxCodes = obj;
			_taxTypes = new List<string>
			{
				"IVA",
				"NS"
			};
			parentWindow = parent;
			base.TransientFor = parent;
			base.TypeHint = WindowTypeHint.Dialog;
			// Builds the static layout; the grid and the country-specific combos are added further
			// down.
			MyBuild();
			base.DeleteEvent += OnDeleteEvent;
			Translate();
			reloadFlag = false;
			_listTaxes = new List<XConfigTaxesBE>();
			_listTaxes = _taxProvider.GetAll();
			// The combos are created for every country, but they are packed into the layout only
			// in the branch below. Save and CleanUp still read and reset them when they are not
			// shown.
			cbxTaxCode = new Gtk.ComboBox(_taxCodes.ToArray());
			cbxTaxType = new Gtk.ComboBox(_taxTypes.ToArray());
			cbxTaxExemptionReason = new Gtk.ComboBox(new TaxProvider().GetTaxExemptions(true).ToArray());
			cbxTaxExemptionReason.SetSizeRequest(210, 25);
			// Takes the exemption text from its fifth character on as the document description;
			// for an entry like "K1 reason", Substring(4) drops the first four characters. A null
			// or shorter text compares as false and clears the description.
			cbxTaxExemptionReason.Changed += delegate(object a, EventArgs b)
			{
				if (cbxTaxExemptionReason.ActiveText?.Length >= 4)
				{
					txtDocDescription.Buffer.Text = cbxTaxExemptionReason.ActiveText.Substring(4);
				}
				else
				{
					txtDocDescription.Buffer.Text = "";
				}
			};
			// Resetting the exemption combo to index 0 fires Changed if the selection actually
			// moves, and that can write the first entry's text into the document description.
			CleanUp();
			txtId.Text = Convert.ToString(_taxProvider.GetNextSugestedId());

			// The same two codes also turn on the zero-rate and document-description checks in
			// Save.
			if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244)
			{
				// Each column spec is "header,Property,alignment", with an optional width as a
				// fourth field, as in the TaxType column.
				gridTaxes = new DataGridList<XConfigTaxesBE>(_listTaxes, Language.Translate(4294) + ",Id,left", (Language.Translate(4295) + ",Description,left"), (Language.Translate(4296) + ",Tax,right"), (Language.Translate(31659) + ",TaxCode,left"), (Language.Translate(44366) + ",TaxType,left,80"));

				Gtk.Label gtkLabeTaxCode = new Gtk.Label(Language.Translate(31659) + ": ");
				gtkLabeTaxCode.Name = "labelTaxCode";
				SkinUtilsUI.Font.SetLabelFont(gtkLabeTaxCode);
				SkinUtilsUI.Font.SetLabelFontColor(gtkLabeTaxCode);
				// Appended after the rate input and its spacer, so the code combo shares the rate
				// row.
				hbox8.Add(gtkLabeTaxCode);
				cbxTaxCode.SetSizeRequest(100, 25);
				hbox8.Add(cbxTaxCode);
				cbxTaxCode.Active = 0;

				Gtk.Label gtkLabeTaxType = new Gtk.Label(Language.Translate(41988) + ": ");
				gtkLabeTaxType.Name = "labelTaxType";
				SkinUtilsUI.Font.SetLabelFont(gtkLabeTaxType);
				SkinUtilsUI.Font.SetLabelFontColor(gtkLabeTaxType);
				// Placed on the id row, after the id input.
				hbox6.Add(gtkLabeTaxType);
				cbxTaxType.SetSizeRequest(100, 25);
				hbox6.Add(cbxTaxType);
				cbxTaxType.Active = 0;

				Gtk.Label gtkLabeTaxExeptionReason = new Gtk.Label(Language.Translate(44367) + ": ");
				gtkLabeTaxExeptionReason.Name = "labelTaxExeptionReason";
				gtkLabeTaxExeptionReason.WidthRequest = 100;
				gtkLabeTaxExeptionReason.Xalign = 0f;
				SkinUtilsUI.Font.SetLabelFont(gtkLabeTaxExeptionReason);
				SkinUtilsUI.Font.SetLabelFontColor(gtkLabeTaxExeptionReason);
				// Packed without expand or fill so the combo keeps its 210x25 request.
				hbox88.PackStart(gtkLabeTaxExeptionReason, false, false, 0);
				hbox88.PackStart(cbxTaxExemptionReason, false, false, 0);
				cbxTaxExemptionReason.Active = 0;
			}
			else
			{
				// Other countries get only the id, description and rate columns, and the three
				// combos stay out of the layout.
				gridTaxes = new DataGridList<XConfigTaxesBE>(_listTaxes, Language.Translate(4294) + ",Id,left", (Language.Translate(4295) + ",Description,left"), (Language.Translate(4296) + ",Tax,right"));
			}
			gridTaxes.RowActivated += OnRowActivated;
			gridTaxes.WidthRequest = ViewUtils.scale(350);
			gridTaxes.SetColumnsResizable(true);
			gridTaxes.SetSortableAndReordenable(true, true);
			gridTaxes.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			gridTaxes.ShowAll();
			hbox5.PackStart(gridTaxes, false, false, 0);
			// Disabled until a supported text widget gains focus; ActivateKeyboard turns it on.
			keyboardButton.Sensitive = false;
			keyboardButton.Clicked += OpenKeyboard;
			// The number widgets are hooked through CurrentEntry because that inner entry is what
			// takes focus.
			txtId.CurrentEntry.FocusInEvent += ActivateKeyboard;
			txtDocDescription.FocusInEvent += ActivateKeyboard;
			txtDescription.FocusInEvent += ActivateKeyboard;
			txtTax.CurrentEntry.FocusInEvent += ActivateKeyboard;
			ShowAll();
		}

		/// <summary>
		/// Creates the widget tree: a fixed container sized to the scaled 750x300 dialog holds
		/// vbox3. vbox3 holds hbox5, the form column plus a separator, and the constructor packs
		/// the grid after them. Below that is hbox3, the button row. Button click handlers are
		/// wired last.
		/// </summary>
		private void MyBuild()
		{
			base.Name = "XRest.XConfigTaxes";
			base.Title = Language.Translate(4293);
			base.TypeHint = WindowTypeHint.Dialog;
			base.WindowPosition = WindowPosition.CenterAlways;
			base.BorderWidth = 3u;
			base.Decorated = false;
			base.WidthRequest = ViewUtils.scale(750);
			base.HeightRequest = ViewUtils.scaleHeight(300);
			// The dialog can't be resized larger than its requested size.
			base.AllowGrow = false;
			fix = new global::Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(750), ViewUtils.scaleHeight(300));
			base.VBox.Add(fix);
			vbox3 = new global::Gtk.VBox();
			vbox3.Name = "vbox3";
			vbox3.BorderWidth = 10u;
			vbox3.Spacing = 6;
			hbox5 = new global::Gtk.HBox();
			hbox5.Name = "hbox5";
			hbox5.Spacing = 6;
			vbox4 = new global::Gtk.VBox();
			vbox4.Name = "vbox4";
			vbox4.Spacing = 6;
			hbox6 = new global::Gtk.HBox();
			hbox6.Name = "hbox6";
			hbox6.Spacing = 6;
			labelId = new global::Gtk.Label();
			labelId.WidthRequest = 100;
			labelId.Name = "labelId";
			labelId.Xalign = 0f;
			// Translate replaces this text for any language other than PT.
			labelId.LabelProp = string.Format(Language.Translate(4294) + ":");
			SkinUtilsUI.Font.SetLabelFont(labelId);
			SkinUtilsUI.Font.SetLabelFontColor(labelId);
			hbox6.Add(labelId);
			global::Gtk.Box.BoxChild w14 = (global::Gtk.Box.BoxChild)hbox6[labelId];
			w14.Position = 0;
			w14.Expand = false;
			w14.Fill = false;
			txtId = new XDctrNumbersWT();
			txtId.WidthRequest = 50;
			txtId.Events = Gdk.EventMask.ButtonPressMask;
			txtId.Name = "txtId";
			// Zero is passed through to the widget as its character limit for the id.
			txtId.MaxCharacters = 0;
			txtId.ShowValidationsIcon = false;
			txtId.FontSize = 0;
			txtId.Desabled = false;
			txtId.AceptNull = false;
			txtId.AceptNegativeSignal = false;
			txtId.Height = 0;
			txtId.Width = 0;
			hbox6.Add(txtId);
			global::Gtk.Box.BoxChild w15 = (global::Gtk.Box.BoxChild)hbox6[txtId];
			w15.Position = 1;
			vbox4.Add(hbox6);
			global::Gtk.Box.BoxChild w16 = (global::Gtk.Box.BoxChild)vbox4[hbox6];
			w16.Position = 0;
			w16.Expand = false;
			w16.Fill = false;
			hbox7 = new global::Gtk.HBox();
			hbox7.Name = "hbox7";
			hbox7.Spacing = 6;
			labelDescription = new global::Gtk.Label();
			labelDescription.WidthRequest = 100;
			labelDescription.Name = "labelDescription";
			labelDescription.Xalign = 0f;
			labelDescription.LabelProp = string.Format(Language.Translate(70) + ":");
			SkinUtilsUI.Font.SetLabelFont(labelDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelDescription);
			hbox7.Add(labelDescription);
			global::Gtk.Box.BoxChild w17 = (global::Gtk.Box.BoxChild)hbox7[labelDescription];
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			txtDescription = new global::Gtk.Entry();
			txtDescription.CanFocus = true;
			txtDescription.Name = "txtDescription";
			txtDescription.IsEditable = true;
			txtDescription.InvisibleChar = '●';
			// Descriptions are cut at 30 characters as they are typed.
			txtDescription.MaxLength = 30;
			hbox7.Add(txtDescription);
			global::Gtk.Box.BoxChild w18 = (global::Gtk.Box.BoxChild)hbox7[txtDescription];
			w18.Position = 1;
			fixed4 = new global::Gtk.Fixed();
			fixed4.Name = "fixed4";
			fixed4.HasWindow = false;
			hbox7.Add(fixed4);
			global::Gtk.Box.BoxChild w19 = (global::Gtk.Box.BoxChild)hbox7[fixed4];
			w19.Position = 2;
			vbox4.Add(hbox7);
			global::Gtk.Box.BoxChild w20 = (global::Gtk.Box.BoxChild)vbox4[hbox7];
			w20.Position = 1;
			w20.Expand = false;
			w20.Fill = false;
			hbox8 = new global::Gtk.HBox();
			hbox8.Name = "hbox8";
			hbox8.Spacing = 6;
			labelTax = new global::Gtk.Label();
			labelTax.WidthRequest = 100;
			labelTax.Name = "labelTax";
			labelTax.Xalign = 0f;
			labelTax.LabelProp = Language.Translate(4296) + ":";
			SkinUtilsUI.Font.SetLabelFont(labelTax);
			SkinUtilsUI.Font.SetLabelFontColor(labelTax);
			hbox8.Add(labelTax);
			global::Gtk.Box.BoxChild w21 = (global::Gtk.Box.BoxChild)hbox8[labelTax];
			w21.Position = 0;
			w21.Expand = false;
			w21.Fill = false;
			txtTax = new XDctrNumbersWT();
			txtTax.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			txtTax.MaxCharacters = 9;
			txtTax.WidthRequest = 90;
			txtTax.Events = Gdk.EventMask.ButtonPressMask;
			txtTax.Name = "txtTax";
			txtTax.MaxCharacters = 0;
			txtTax.ShowValidationsIcon = false;
			txtTax.FontSize = 0;
			txtTax.Desabled = false;
			txtTax.AceptNull = false;
			txtTax.AceptNegativeSignal = false;
			txtTax.Height = 0;
			txtTax.Width = 0;
			hbox8.Add(txtTax);
			global::Gtk.Box.BoxChild w22 = (global::Gtk.Box.BoxChild)hbox8[txtTax];
			w22.Position = 1;
			fixed5 = new global::Gtk.Fixed();
			fixed5.Name = "fixed5";
			fixed5.HasWindow = false;
			hbox8.Add(fixed5);
			global::Gtk.Box.BoxChild w23 = (global::Gtk.Box.BoxChild)hbox8[fixed5];
			w23.Position = 2;
			vbox4.Add(hbox8);
			global::Gtk.Box.BoxChild w24 = (global::Gtk.Box.BoxChild)vbox4[hbox8];
			w24.Position = 2;
			w24.Expand = false;
			w24.Fill = false;
			// Left empty here; the constructor packs the exemption reason widgets into it for the
			// two country codes.
			hbox88 = new global::Gtk.HBox();
			hbox88.Name = "hbox8";
			hbox88.Spacing = 6;
			vbox4.Add(hbox88);
			global::Gtk.Box.BoxChild w24_1 = (global::Gtk.Box.BoxChild)vbox4[hbox88];
			w24_1.Position = 3;
			w24_1.Expand = false;
			w24_1.Fill = false;
			hbox9 = new global::Gtk.HBox();
			hbox9.Name = "hbox9";
			hbox9.Spacing = 6;
			labelDocumentDescription = new global::Gtk.Label();
			labelDocumentDescription.WidthRequest = 100;
			labelDocumentDescription.Name = "labelDocumentDescription";
			labelDocumentDescription.Xalign = 0f;
			labelDocumentDescription.LabelProp = Language.Translate(10484) + ":";
			SkinUtilsUI.Font.SetLabelFont(labelDocumentDescription);
			SkinUtilsUI.Font.SetLabelFontColor(labelDocumentDescription);
			hbox9.Add(labelDocumentDescription);
			global::Gtk.Box.BoxChild w25 = (global::Gtk.Box.BoxChild)hbox9[labelDocumentDescription];
			w25.Position = 0;
			fixed6 = new global::Gtk.Fixed();
			fixed6.Name = "fixed6";
			fixed6.HasWindow = false;
			hbox9.Add(fixed6);
			global::Gtk.Box.BoxChild w26 = (global::Gtk.Box.BoxChild)hbox9[fixed6];
			w26.Position = 1;
			fixed7 = new global::Gtk.Fixed();
			fixed7.Name = "fixed7";
			fixed7.HasWindow = false;
			hbox9.Add(fixed7);
			global::Gtk.Box.BoxChild w27 = (global::Gtk.Box.BoxChild)hbox9[fixed7];
			w27.Position = 2;
			vbox4.Add(hbox9);
			global::Gtk.Box.BoxChild w28 = (global::Gtk.Box.BoxChild)vbox4[hbox9];
			w28.Position = 4;
			w28.Expand = false;
			w28.Fill = false;
			// The document description is a multi-line TextView inside a scrolled window, read
			// through its Buffer.
			GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			GtkScrolledWindow.Name = "GtkScrolledWindow";
			GtkScrolledWindow.ShadowType = ShadowType.In;
			txtDocDescription = new global::Gtk.TextView();
			txtDocDescription.CanFocus = true;
			txtDocDescription.Name = "txtDocDescription";
			GtkScrolledWindow.Add(txtDocDescription);
			vbox4.Add(GtkScrolledWindow);
			global::Gtk.Box.BoxChild w30 = (global::Gtk.Box.BoxChild)vbox4[GtkScrolledWindow];
			w30.Position = 5;
			hbox5.Add(vbox4);
			global::Gtk.Box.BoxChild w31 = (global::Gtk.Box.BoxChild)hbox5[vbox4];
			w31.Position = 0;
			vseparator2 = new global::Gtk.VSeparator();
			vseparator2.Name = "vseparator2";
			hbox5.Add(vseparator2);
			global::Gtk.Box.BoxChild w32 = (global::Gtk.Box.BoxChild)hbox5[vseparator2];
			w32.Position = 1;
			w32.Expand = false;
			w32.Fill = false;
			vbox3.Add(hbox5);
			global::Gtk.Box.BoxChild w33 = (global::Gtk.Box.BoxChild)vbox3[hbox5];
			w33.Position = 0;
			hbox3 = new global::Gtk.HBox();
			hbox3.Name = "hbox3";
			hbox3.Spacing = 6;
			keyboardButton = new XDctrButtonWT(ButtonType.keyboard);
			keyboardButton.Name = "keyboardButton";
			global::Gtk.Alignment alignment = new global::Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			global::Gtk.HBox hbox = new global::Gtk.HBox();
			hbox.Spacing = 2;
			global::Gtk.Image image = new global::Gtk.Image();
			hbox.Add(image);
			global::Gtk.Label label = new global::Gtk.Label();
			hbox.Add(label);
			alignment.Add(hbox);
			hbox3.Add(keyboardButton);
			global::Gtk.Box.BoxChild w39 = (global::Gtk.Box.BoxChild)hbox3[keyboardButton];
			w39.Position = 0;
			w39.Expand = false;
			w39.Fill = false;
			buttonNew = new XDctrButtonWT(ButtonType.New);
			buttonNew.Name = "buttonNew";
			global::Gtk.Alignment alignment1 = new global::Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			global::Gtk.HBox hbox1 = new global::Gtk.HBox();
			hbox1.Spacing = 2;
			global::Gtk.Image image1 = new global::Gtk.Image();
			image1.Pixbuf = base.RenderIcon("gtk-file", IconSize.Menu, "");
			hbox1.Add(image1);
			global::Gtk.Label label1 = new global::Gtk.Label();
			label1.LabelProp = Language.Translate(30945);
			label1.UseUnderline = true;
			hbox1.Add(label1);
			alignment1.Add(hbox1);
			hbox3.Add(buttonNew);
			global::Gtk.Box.BoxChild w48 = (global::Gtk.Box.BoxChild)hbox3[buttonNew];
			w48.Position = 1;
			w48.Expand = false;
			w48.Fill = false;
			fixed2 = new global::Gtk.Fixed();
			fixed2.Name = "fixed2";
			fixed2.HasWindow = false;
			hbox3.Add(fixed2);
			global::Gtk.Box.BoxChild w49 = (global::Gtk.Box.BoxChild)hbox3[fixed2];
			w49.Position = 2;
			buttonDelete = new XDctrButtonWT(ButtonType.Delete);
			// Starts disabled; it is enabled only once a stored record has been loaded into the
			// form.
			buttonDelete.Sensitive = false;
			buttonDelete.Name = "buttonDelete";
			global::Gtk.Alignment alignment2 = new global::Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			global::Gtk.HBox hbox2 = new global::Gtk.HBox();
			hbox2.Spacing = 2;
			global::Gtk.Image image2 = new global::Gtk.Image();
			image2.Pixbuf = base.RenderIcon("gtk-delete", IconSize.Menu, "");
			hbox2.Add(image2);
			global::Gtk.Label label2 = new global::Gtk.Label();
			label2.LabelProp = Language.Translate(30947);
			label2.UseUnderline = true;
			hbox2.Add(label2);
			alignment2.Add(hbox2);
			hbox3.Add(buttonDelete);
			global::Gtk.Box.BoxChild w57 = (global::Gtk.Box.BoxChild)hbox3[buttonDelete];
			w57.Position = 3;
			w57.Expand = false;
			w57.Fill = false;
			buttonClose = new XDctrButtonWT(ButtonType.exit);
			buttonClose.Name = "buttonClose";
			global::Gtk.Alignment alignment3 = new global::Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			global::Gtk.HBox hboxClose = new global::Gtk.HBox();
			hboxClose.Spacing = 2;
			global::Gtk.Image image3 = new global::Gtk.Image();
			hboxClose.Add(image3);
			global::Gtk.Label label3 = new global::Gtk.Label();
			label3.LabelProp = Language.Translate(25);
			label3.UseUnderline = true;
			hboxClose.Add(label3);
			alignment3.Add(hboxClose);
			hbox3.Add(buttonClose);
			global::Gtk.Box.BoxChild w65 = (global::Gtk.Box.BoxChild)hbox3[buttonClose];
			w65.Position = 4;
			w65.Expand = false;
			w65.Fill = false;
			buttonSave = new XDctrButtonWT(ButtonType.save);
			buttonSave.Name = "buttonSave";
			global::Gtk.Alignment alignment4 = new global::Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			global::Gtk.HBox hbox4 = new global::Gtk.HBox();
			hbox4.Spacing = 2;
			global::Gtk.Image image4 = new global::Gtk.Image();
			image4.Pixbuf = base.RenderIcon("gtk-save", IconSize.Menu, "");
			hbox4.Add(image4);
			global::Gtk.Label label4 = new global::Gtk.Label();
			label4.LabelProp = Language.Translate(31);
			label4.UseUnderline = true;
			hbox4.Add(label4);
			alignment4.Add(hbox4);
			hbox3.Add(buttonSave);
			global::Gtk.Box.BoxChild w74 = (global::Gtk.Box.BoxChild)hbox3[buttonSave];
			w74.Position = 5;
			w74.Expand = false;
			w74.Fill = false;
			vbox3.Add(hbox3);
			global::Gtk.Box.BoxChild w75 = (global::Gtk.Box.BoxChild)vbox3[hbox3];
			w75.Position = 1;
			w75.Expand = false;
			w75.Fill = false;
			// Slightly smaller than the scaled 750x300 container, which keeps the content inside
			// the dialog border.
			vbox3.SetSizeRequest(ViewUtils.scale(740), ViewUtils.scaleHeight(295));
			fix.Put(vbox3, 0, 0);
			if (base.Child != null)
			{
				base.Child.ShowAll();
			}
			Show();
			// Handlers are attached after the dialog is shown, so construction itself triggers
			// none of them.
			buttonNew.Clicked += OnButtonNewClicked;
			buttonDelete.Clicked += OnButtonDeleteClicked;
			buttonClose.Clicked += OnButtonCloseClicked;
			buttonSave.Clicked += OnButtonSaveClicked;
		}

		public void Translate()
		{
			// Compares the trimmed, upper-cased language code; for PT the texts set in MyBuild
			// stay in place.
			if (IniFile.Lang.ToUpper().Trim() != "PT")
			{
				base.Title = Language.Translate(10485);
				labelId.LabelProp = Language.Translate(4294) + " :";
				labelDescription.LabelProp = Language.Translate(4295) + " :";
				labelTax.LabelProp = Language.Translate(4296) + " :";
				labelDocumentDescription.LabelProp = Language.Translate(10484) + ":";
				// These translation ids differ from the ones MyBuild uses for the same widgets.
				buttonNew.Text = Language.Translate(32);
				buttonClose.Text = Language.Translate(25);
				buttonSave.Text = Language.Translate(31);
				buttonDelete.Text = Language.Translate(28);
			}
		}

		/// <summary>
		/// Fills the form from the grid's selected item. An empty selection or any exception resets
		/// the form to a blank record, but txtId keeps its current text.
		/// </summary>
		private void OnRowActivated(object o, RowActivatedArgs args)
		{
			try
			{
				_tax = gridTaxes.GetSelectedDocument();
				if (_tax == null)
				{
					_tax = new XConfigTaxesBE();
					CleanUp();
					return;
				}
				txtId.Text = _tax.Id.ToString();
				txtDescription.Text = _tax.Description.ToString();
				// The rate is shown with two decimals, so a stored 23 appears as 23.00 in the
				// current culture's format.
				txtTax.Text = _tax.Tax.ToString("0.00");
				// The exemption is selected before the document description is written. If the
				// combo's Changed handler rewrites the description, the stored text then replaces
				// it.
				SetCurrentExemptionKeyId(_tax.ExemptionKeyId);
				txtDocDescription.Buffer.Text = _tax.DocumentDescription.ToString();
				if (!string.IsNullOrEmpty(_tax.TaxCode))
				{
					// IndexOf returns -1 for a code not in the current country's list, which
					// leaves the combo with no active item. An empty code selects the first entry.
					cbxTaxCode.Active = _taxCodes.IndexOf(_tax.TaxCode);
				}
				else
				{
					cbxTaxCode.Active = 0;
				}
				// Same lookup as the code: an unknown type leaves no active item, and an empty one
				// selects "IVA".
				if (!string.IsNullOrEmpty(_tax.TaxType))
				{
					cbxTaxType.Active = _taxTypes.IndexOf(_tax.TaxType);
				}
				else
				{
					cbxTaxType.Active = 0;
				}
				// Only a loaded record can be deleted.
				buttonDelete.Sensitive = true;
			}
			catch (Exception)
			{
				_tax = new XConfigTaxesBE();
				CleanUp();
			}
		}

		/// <summary>
		/// Also reached from the Close button with null args, which this handler never reads.
		/// Terminals are notified once, at close, however many writes happened.
		/// </summary>
		private void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			if (reloadFlag)
			{
				new TerminalProvider().NotifyTerminals_Configuration();
			}
			Destroy();
		}

		/// <summary>
		/// Normaliza o formulario
		/// </summary>
		public void CleanUp()
		{
			// txtId is left alone; each caller sets or keeps the id itself.
			txtDescription.Text = "";
			txtTax.Text = "";
			txtDocDescription.Buffer.Text = "";
			cbxTaxCode.Active = 0;
			cbxTaxType.Active = 0;
			cbxTaxExemptionReason.Active = 0;
			buttonDelete.Sensitive = false;
		}

		/// <summary>
		/// Looks up the id typed in txtId when Return is released; other keys are ignored.
		/// </summary>
		protected void OnTxtIdKeyReleaseEvent(object o, KeyReleaseEventArgs args)
		{
			if (args.Event.Key != Gdk.Key.Return)
			{
				return;
			}
			// The form and _tax are reset before the lookup, so an invalid id leaves a blank form
			// behind.
			CleanUp();
			_tax = new XConfigTaxesBE();
			if (txtId.Text == "")
			{
				return;
			}
			try
			{
				// Non-numeric text throws here and ends in the catch, which shows the same message
				// as a zero or negative id.
				int id = Convert.ToInt32(txtId.Text.Trim());
				if (id <= 0)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10481));
					return;
				}
				// A found record is shown with Delete enabled. When no record is found, a blank
				// record carrying this id is prepared and focus moves to the description so a new
				// tax can be entered.
				_tax = _taxProvider.Get(id);
				if (_tax != null)
				{
					buttonDelete.Sensitive = true;
					txtId.Text = _tax.Id.ToString();
					if (_tax.Description != null)
					{
						txtDescription.Text = _tax.Description.ToString();
					}
					else
					{
						txtDescription.Text = "";
					}
					txtTax.Text = _tax.Tax.ToString("0.00");
					SetCurrentExemptionKeyId(_tax.ExemptionKeyId);
					if (_tax.DocumentDescription != null)
					{
						txtDocDescription.Buffer.Text = _tax.DocumentDescription.ToString();
					}
					else
					{
						txtDocDescription.Buffer.Text = "";
					}
					// An empty code leaves the combo at index 0, where CleanUp put it.
					if (!string.IsNullOrEmpty(_tax.TaxCode))
					{
						cbxTaxCode.Active = _taxCodes.IndexOf(_tax.TaxCode);
					}
					if (!string.IsNullOrEmpty(_tax.TaxType))
					{
						cbxTaxType.Active = _taxTypes.IndexOf(_tax.TaxType);
					}
				}
				else
				{
					_tax = new XConfigTaxesBE();
					_tax.Id = id;
					txtDescription.GrabFocus();
				}
			}
			catch (Exception)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10481));
			}
		}

		/// <summary>
		/// Fetches a fresh list and hands it to the grid; call it after every write so the grid
		/// matches storage.
		/// </summary>
		public void ReloadList()
		{
			_listTaxes = new List<XConfigTaxesBE>();
			_listTaxes = _taxProvider.GetAll();
			gridTaxes.ModifyList(_listTaxes);
		}

		/// <summary>
		/// Returns the first space-separated token of the chosen exemption, for example "K1" from
		/// "K1 reason". Text with no space, or an empty selection, gives an empty string.
		/// </summary>
		public string GetCurrentExemptionKeyId()
		{
			if (!string.IsNullOrEmpty(cbxTaxExemptionReason.ActiveText))
			{
				string[] split = cbxTaxExemptionReason.ActiveText.Split(' ');
				if (split != null && split.Length > 1)
				{
					return split[0];
				}
			}
			return "";
		}

		/// <summary>
		/// Scans column 0 of the combo model and selects the first entry that starts with the key.
		/// This is a prefix match, so "K1" would also select an earlier-listed "K10 ..." entry. An
		/// empty key, or no match, selects index 0.
		/// </summary>
		public void SetCurrentExemptionKeyId(string exemption)
		{
			if (!string.IsNullOrEmpty(exemption))
			{
				TreeIter iter;
				cbxTaxExemptionReason.Model.GetIterFirst(out iter);
				do
				{
					GLib.Value value = default(GLib.Value);
					cbxTaxExemptionReason.Model.GetValue(iter, 0, ref value);
					if ((value.Val as string).StartsWith(exemption))
					{
						cbxTaxExemptionReason.SetActiveIter(iter);
						return;
					}
				}
				while (cbxTaxExemptionReason.Model.IterNext(ref iter));
			}
			cbxTaxExemptionReason.Active = 0;
		}

		/// <summary>
		/// Any edit of the id clears the rest of the form, so fields from one record are not left
		/// beside another id.
		/// </summary>
		protected void OnTxtIdChanged(object sender, EventArgs e)
		{
			CleanUp();
		}

		/// <summary>
		/// Blanks the form and proposes the next free id from the provider, ready for a new entry.
		/// </summary>
		protected void OnButtonNewClicked(XDctrButtonWT sender)
		{
			CleanUp();
			txtId.Text = Convert.ToString(_taxProvider.GetNextSugestedId());
			if (txtDescription.CanFocus)
			{
				txtDescription.GrabFocus();
			}
		}

		/// <summary>
		/// Checks run in this order: description required, an empty rate becomes 0, then the id
		/// must be a positive integer. After these come the country-specific rate checks, the code
		/// and type rules, and the 0 to 100 range. Each failure shows a message and stops before
		/// anything is written.
		/// </summary>
		protected void OnButtonSaveClicked(XDctrButtonWT sender)
		{
			int id = 0;
			if (txtDescription.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10480));
				return;
			}
			if (string.IsNullOrEmpty(txtTax.Text))
			{
				txtTax.Text = "0";
			}
			try
			{
				id = Convert.ToInt32(txtId.Text.Trim());
				if (id <= 0)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10481));
					return;
				}
			}
			catch (Exception)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10481));
				return;
			}
			// For the two country codes, a zero rate needs a document description. A rate of 0
			// with an empty description stops here.
			if ((SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) && StringUtils.StringToDecimalIgnoreErrors(txtTax.Text.Trim(), 0m) == 0m && string.IsNullOrEmpty(txtDocDescription.Buffer.Text.Trim()))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44368));
				return;
			}
			// And a positive rate must not have one: a rate of 23 with any description text stops
			// here.
			if ((SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) && StringUtils.StringToDecimalIgnoreErrors(txtTax.Text.Trim(), 0m) > 0m && !string.IsNullOrEmpty(txtDocDescription.Buffer.Text.Trim()))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44369));
				return;
			}
			_tax = _taxProvider.Get(id);
			// The record is built fresh from the form fields; InsertOrUpdate receives only what
			// the form holds.
			_tax = new XConfigTaxesBE();
			_tax.Id = id;
			_tax.Description = txtDescription.Text.Trim();
			// The tax type follows the code: code "NS" selects type index 1 ("NS"), any other code
			// selects index 0 ("IVA"). Whatever type the user picked is overwritten.
			if (cbxTaxCode.ActiveText == "NS")
			{
				cbxTaxType.Active = 1;
			}
			else
			{
				cbxTaxType.Active = 0;
			}
			// For the two country codes, the type and the code must both be "NS" or neither.
			if (cbxTaxType.ActiveText == "NS" && cbxTaxCode.ActiveText != "NS" && (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "Para regime de Isenção deverá colocar no Código de Taxa 'NS' ");
				return;
			}
			if (cbxTaxType.ActiveText != "NS" && cbxTaxCode.ActiveText == "NS" && (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "Para regime de Isenção deverá colocar no Regime de Imposto 'NS' ");
				return;
			}
			_tax.TaxCode = cbxTaxCode.ActiveText;
			_tax.TaxType = cbxTaxType.ActiveText;
			try
			{
				// StringToDecimal can throw on unparsable text; that ends in the same range
				// message as a value outside 0 to 100.
				_tax.Tax = StringUtils.StringToDecimal(txtTax.Text.Trim());
				if (_tax.Tax < 0m || _tax.Tax > 100m)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10482));
					return;
				}
			}
			catch (Exception)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10482));
				return;
			}
			_tax.DocumentDescription = txtDocDescription.Buffer.Text.Trim();
			// Only the key token of the exemption is stored; the text after it is kept separately
			// through DocumentDescription.
			_tax.ExemptionKeyId = GetCurrentExemptionKeyId();
			// A successful write marks reloadFlag, then leaves the form blank with the grid
			// refreshed and a new suggested id.
			_taxProvider.InsertOrUpdate(_tax);
			reloadFlag = true;
			CleanUp();
			ReloadList();
			txtId.Text = Convert.ToString(_taxProvider.GetNextSugestedId());
			if (txtId.CanFocus)
			{
				txtId.GrabFocus();
			}
		}

		protected void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			OnDeleteEvent(this, null);
		}

		/// <summary>
		/// Asks for confirmation first; answering No returns before anything is cleared.
		/// </summary>
		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), Language.Translate(326)) == MessageDG.MessageResponse.No)
			{
				return;
			}
			try
			{
				_tax = new XConfigTaxesBE();
				// The record is read again by id, so the delete acts on stored data, not on the
				// form. An id with no record does nothing.
				_tax.Id = Convert.ToInt32(txtId.Text);
				_tax = _taxProvider.Get(_tax.Id);
				if (_tax != null)
				{
					// The provider decides whether the tax may be removed; a refusal shows a
					// message and leaves reloadFlag unchanged.
					if (_taxProvider.CanDelete(_tax))
					{
						_taxProvider.Delete(_tax);
						reloadFlag = true;
					}
					else
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(38935));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(10483));
			}
			finally
			{
				// Runs after every confirmed attempt, including failures, so the form and grid end
				// in the same reset state as after a save.
				CleanUp();
				ReloadList();
				txtId.Text = Convert.ToString(_taxProvider.GetNextSugestedId());
				if (txtId.CanFocus)
				{
					txtId.GrabFocus();
				}
			}
		}

		/// <summary>
		/// Turns the keyboard button off and then back on only for a focused widget of one of three
		/// exact runtime types. GetType equality means subclasses of these types do not match.
		/// currentFocusedObject keeps its previous value when nothing matches.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}

		/// <summary>
		/// Chooses the keyboard from the remembered widget. An Entry named "XDctrNumbersEntry" gets
		/// the numeric pad, and the result is written back as text. Other entries and text views
		/// get the full keyboard.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Entry))
				{
					Entry entry = currentFocusedObject as Entry;
					if (entry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						// Run's result is cast to decimal before being written back, so the entry
						// receives its decimal string form.
						decimal result = (decimal)new XDctrNumericKeyboardWT(this, "").Run();
						entry.Text = result.ToString();
						return;
					}
					Entry txtEntry = currentFocusedObject as Entry;
					new KeyboardWT(this, ref txtEntry);
					ShowAll();
				}
				else if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView txtTextView = currentFocusedObject as TextView;
					// For a TextView the keyboard is made modal once created; the Entry branch
					// above calls ShowAll instead.
					new KeyboardWT(this, ref txtTextView).Modal = true;
				}
			}
		}
	}
}
