/*
 * Builds the whole widget tree of the item editing window in one long pass: a borderless dialog
 * whose Fixed root holds a scrolled form above a bar of action buttons. MyBuild assigns every
 * widget field the rest of ItemUI reads and writes, packs them into nested boxes, tables and
 * NotebookXD tabs, and connects their events to ItemUI handler methods. Rows and tabs that depend
 * on a license module, program line, product or client country are created in every case and only
 * packed when the condition holds, so those fields are not null after MyBuild even when the widget
 * is off screen. The window is shown before the final block of handlers is connected, so changes
 * made while building do not reach those handlers.
 */
using System;
using RalnoRa;
using RalnoRa.GC.Reports;
using Gtk;
using Gdk;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.IO;
using RalnoRa.Entities;
using System.Web;
using System.ComponentModel;
using RalnoRa.License;

namespace XRest
{
	public partial class ItemUI: Gtk.Window
	{
		#region Private Methods

		/// <summary>
		/// Assigns every widget field, so it has to run before any code reads them. Inside it,
		/// order matters in two ways. A BoxChild or TableChild record can only be fetched after its
		/// widget has been added to that container. Handlers connected after Show at the end
		/// receive only changes made after construction. Fixed pixel sizes mostly bypass ViewUtils;
		/// only the window, vbox2, hbox3 and a few buttons are scaled.
		/// </summary>
		private void MyBuild()
		{
			this.Name = "XRest.ItemsDG";
			this.Title = Language.Translate(4149);
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = WindowPosition.CenterOnParent;
			// With Decorated off the window manager draws no title bar or close box, so the
			// window's actions are carried by the buttons in the bottom bar built near the end.
			this.Decorated = false;
			// Width goes through ViewUtils.scale and height through scaleHeight, so the nominal
			// 1024×768 layout follows the program's screen scaling. The Fixed background below and
			// vbox2 use the same pair of calls, so both cover exactly the window's requested area.
			this.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			// fix is the window's single direct child. Everything else ends up in vbox2, which is
			// put into fix at 0,0 at the very end of this method, after the whole tree is
			// complete.
			this.fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			this.Add(fix);
			// ScroolBarLarge scrolls the whole form. Its child chain is a Viewport wrapping hbox2,
			// so the form scrolls as one piece while the action bar, packed into vbox2 beside it,
			// stays outside the scrolled area.
			ScroolBarLarge = new Gtk.ScrolledWindow();
			ScroolBarLarge.CanFocus = true;
			ScroolBarLarge.Name = "ScroolBarLarge";
			// (Gtk.ShadowType)(1) is ShadowType.In and the viewport's 0 is ShadowType.None, so
			// only the outer scrolled area draws a sunken frame and the viewport adds no second
			// border.
			ScroolBarLarge.ShadowType = ((Gtk.ShadowType)(1));
			Gtk.Viewport w4 = new Gtk.Viewport();
			w4.ShadowType = ((Gtk.ShadowType)(0));
			// vbox2 is the top-level layout. The scrolled form is packed first with expand and
			// fill on; hbox42, the action bar, is packed at its end. Its size request matches the
			// window's scaled size, and a scaled border of 15 keeps the content off the edges.
			this.vbox2 = new global::Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			vbox2.HeightRequest =ViewUtils.scaleHeight(768);
			vbox2.WidthRequest=ViewUtils.scale(1024);
			this.vbox2.BorderWidth = ((uint)(ViewUtils.scaleHeight(15)));
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox2 = new global::Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2.Gtk.Box+BoxChild
			this.vbox3 = new global::Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.vbox3.BorderWidth = ((uint)(3));
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox3 = new global::Gtk.HBox();

			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			// hbox3 asks for a scaled width of 969. The start-packed key controls sit at the left,
			// the end-packed barcode controls sit at the right, and spare room falls between the
			// two groups.
			this.hbox3.WidthRequest = RalnoRa.Utils.ViewUtils.scale(969);
			// Container child hbox3.Gtk.Box+BoxChild
			this.labelId = new global::Gtk.Label();
			// The 90-pixel width is not passed through ViewUtils.scale. It lines this label up
			// with labelDescription, labelTax and labelGroup in the rows below, which also request
			// 90.
			this.labelId.WidthRequest = 90;
			this.labelId.Name = "labelId";
			this.labelId.Xalign = 0F;
			// string.Format with an empty argument array returns the translated text of key 30433
			// unchanged when it has no placeholders. The same idiom wraps many captions in this
			// method.
			this.labelId.LabelProp = string.Format(Language.Translate(30433), new object[0]);
			this.hbox3.Add(this.labelId);
		
			// The indexer hbox3[widget] returns the packing record of a child already in the box.
			// Position moves the child within the box's list, and Expand and Fill false keep it at
			// its natural size. The same pattern repeats for most widgets below.
			global::Gtk.Box.BoxChild w6 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.labelId]));
			w6.Position = 0;
			w6.Expand = false;
			w6.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.leftSwitch = new XDctrButtonWT();
			// The arrow image is loaded only when the file exists under Constant.PathImageReports.
			// Without it the button keeps no image and, since its Text is empty, shows nothing
			// inside. The Pixbuf constructor scales to 25×25 and does not preserve the aspect
			// ratio.
			if (System.IO.File.Exists (Constant.PathImageReports + "leftarrow.png")) {
				this.leftSwitch.Image = new Gdk.Pixbuf (Constant.PathImageReports + "leftarrow.png", 25, 25,false);
			}
			this.leftSwitch.Text = "";
			this.hbox3.Add(this.leftSwitch);

			// The left arrow at position 1 and the right arrow at position 3 flank txtKeyId at
			// position 2. HandlerLeftSwitch and HandlerRightSwitch are connected as the buttons
			// are created.
			this.leftSwitch.Clicked += HandlerLeftSwitch;
			global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.leftSwitch]));
			w7.Position = 1;
			w7.Expand = false;
			w7.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.txtKeyId = new global::Gtk.Entry();
			this.txtKeyId.WidthRequest = 120;
			this.txtKeyId.HeightRequest = 30;
			this.txtKeyId.CanFocus = true;
			this.txtKeyId.Name = "txtKeyId";
			this.txtKeyId.IsEditable = true;
			// InvisibleChar only takes effect when Visibility is turned off. It is set on several
			// plain text entries in this method, and it has no visible effect while they stay
			// visible.
			this.txtKeyId.InvisibleChar = '●';
			this.hbox3.Add(this.txtKeyId);

			global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.txtKeyId]));
			w8.Position = 2;
			w8.Expand = false;
			w8.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.rightSwitch = new XDctrButtonWT ();
			if (System.IO.File.Exists (Constant.PathImageReports + "rightarrow.png")) {
				this.rightSwitch.Image = new Gdk.Pixbuf (Constant.PathImageReports + "rightarrow.png", 25, 25,false);
			}
			this.rightSwitch.Text = "";
			this.hbox3.Add(this.rightSwitch);
			this.rightSwitch.Clicked += HandlerRightSwitch;
			global::Gtk.Box.BoxChild w9 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.rightSwitch]));
			w9.Position = 3;
			w9.Expand = false;
			w9.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.button322 = new XDctrButtonWT ((ButtonType)XDButtonType.Search);
			this.button322.Name = "button322";
			this.button322.Text = "";
			this.button322.HeightRequest = 30;

			// Container child button322.Gtk.Container+ContainerChild
			global::Gtk.Alignment w57321 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w573 = new global::Gtk.HBox ();
			w573.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w574 = new global::Gtk.Image ();
			w574.Pixbuf = base.RenderIcon ("gtk-find", global::Gtk.IconSize.Menu, "");
			w573.Add (w574);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w576 = new global::Gtk.Label ();
			w573.Add (w576);
			w57321.Add (w573);
			this.hbox3.Add (this.button322);
			global::Gtk.Box.BoxChild w10 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.button322]));
			w10.Position = 4;
			w10.Expand = false;
			w10.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.buttonSearchByBarCode = new XDctrButtonWT();
			this.buttonSearchByBarCode.Name = "buttonSearchByBarCode";
			this.buttonSearchByBarCode.Text = "";
			this.buttonSearchByBarCode.SetSizeRequest(30,30);
			// Unlike the arrow buttons, this image is looked up under Constant.PathStyle. The
			// handler is attached right away through the XDctrButtonClickedEventHandler delegate
			// type rather than at the end.
			if (System.IO.File.Exists (Constant.PathStyle + "barcodewithmagnifier.png")) {
				this.buttonSearchByBarCode.Image = new Gdk.Pixbuf (Constant.PathStyle + "barcodewithmagnifier.png", 25, 25,false);
			}
			this.buttonSearchByBarCode.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (this.OnButtonSearchByBarCodeClicked);

			// Container child buttonSearchByBarCode.Gtk.Container+ContainerChild
			this.hbox3.Add (this.buttonSearchByBarCode);
			global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.buttonSearchByBarCode]));
			w11.Position = 5;
			w11.Expand = false;
			w11.Fill = false;

			// The favourites icon comes from ResourceManagerUtil by resource name, so no file
			// existence check is made. This is the first widget packed at the end of hbox3, which
			// puts it at the right edge.
			_addToFavoritesButton = new XDctrButtonWT ();
			_addToFavoritesButton.Text = "";
			_addToFavoritesButton.SetSizeRequest (30, 30);
			_addToFavoritesButton.Image = ResourceManagerUtil.GetPixbuf ("16x16.favorite.png");
			_addToFavoritesButton.Clicked += AddToFavoritesButton_Clicked;
			// Position values in hbox3 reorder one child list shared by start- and end-packed
			// children. The final left-to-right order therefore depends on all the numbers
			// together, and changing one can move a widget relative to the other group.
			this.hbox3.PackEnd (_addToFavoritesButton);
			global::Gtk.Box.BoxChild wfavoritesButton = ((global::Gtk.Box.BoxChild)(this.hbox3 [_addToFavoritesButton]));
			wfavoritesButton.PackType = PackType.End;
			wfavoritesButton.Position = 5;
			wfavoritesButton.Expand = false;
			wfavoritesButton.Fill = false;

			// The tooltip is set after packing. The order does not matter to GTK, but it keeps the
			// visible button configuration in one place.
			_addToFavoritesButton.TooltipText = Language.Translate (38066);
			// Container child hbox3.Gtk.Box+BoxChild
			this.buttonGenEAN13 = new XDctrButtonWT ();
			this.buttonGenEAN13.Text = Language.Translate(14393);
			this.hbox3.PackEnd (this.buttonGenEAN13);
			global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.buttonGenEAN13]));
			// (Gtk.PackType)(1) is PackType.End, so this restates what PackEnd already chose. The
			// same cast recurs on the end-packed children below.
			w12.PackType = ((global::Gtk.PackType)(1));
			w12.Position = 2;
			w12.Expand = false;
			w12.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.buttonCodBarAlter = new XDctrButtonWT ();
			this.buttonCodBarAlter.Name = "buttonCodBarAlter";
			this.buttonCodBarAlter.Text = Language.Translate(4152);
            // The alternative-barcode button is packed when the program line is anything other
            // than Restrauration_Profissionais, or when the program is Depositos even on that
            // line. Otherwise the button still exists and gets its click handler at the end, but
            // it is not added to hbox3.
            if (SolroMex.XDProgramLine != XDProgLine.Restrauration_Profissionais || SolroMex.XDProgram == XDProg.Depositos)
            {
                this.hbox3.PackEnd(this.buttonCodBarAlter);
            }
			
			global::Gtk.Box.BoxChild w13 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.buttonCodBarAlter]));
			w13.PackType = ((global::Gtk.PackType)(1));
			w13.Position = 4;
			w13.Expand = false;
			w13.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.cmbBarcodeType = new global::XRest.ComboBoxXD ();
			// With HasEntry false the barcode type can only be picked from the list. No items are
			// loaded into it here.
			this.cmbBarcodeType.HasEntry = false;
			this.cmbBarcodeType.WidthRequest = 113;
			this.cmbBarcodeType.Name = "cmbBarcodeType";
			this.hbox3.PackEnd (this.cmbBarcodeType);
			global::Gtk.Box.BoxChild w14 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.cmbBarcodeType]));
			w14.PackType = ((global::Gtk.PackType)(1));
			w14.Position = 5;
			w14.Expand = false;
			w14.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.txtBarcode = new global::Gtk.Entry();
			this.txtBarcode.CanFocus = true;
			this.txtBarcode.Name = "txtBarcode";
			this.txtBarcode.IsEditable = true;
			this.txtBarcode.InvisibleChar = '●';
			// txtBarcode is end-packed without setting Expand or Fill to false. It keeps PackEnd's
			// defaults of true, so it can take extra width from hbox3 beside the fixed-size
			// barcode controls.
			this.hbox3.PackEnd (this.txtBarcode);
			global::Gtk.Box.BoxChild w15 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.txtBarcode]));
			w15.PackType = ((global::Gtk.PackType)(1));
			w15.Position = 6;
			// Container child hbox3.Gtk.Box+BoxChild
			this.labelBarcode = new global::Gtk.Label();
			this.labelBarcode.WidthRequest = 65;
			this.labelBarcode.Name = "labelBarcode";
			this.labelBarcode.Xalign = 0F;
			// The caption is translation 31341 with a colon appended. The 65-pixel width is
			// narrower than the 90 used by the left-hand labels.
			this.labelBarcode.LabelProp = string.Format(Language.Translate(31341) + ":", new object[0]);
			this.hbox3.PackEnd (this.labelBarcode);
			global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.labelBarcode]));
			w16.PackType = ((global::Gtk.PackType)(1));
			w16.Position = 7;
			w16.Expand = false;
			w16.Fill = false;
			// hbox3 becomes the first row of vbox3, and Expand and Fill false keep the row at its
			// natural height.
			this.vbox3.Add (this.hbox3);
			global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox3]));
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox6 = new global::Gtk.HBox();
			this.hbox6.Name = "hbox6";
			this.hbox6.Spacing = 6;
			// Container child hbox6.Gtk.Box+BoxChild
			this.labelDescription = new global::Gtk.Label();
			this.labelDescription.WidthRequest = 90;
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Xalign = 0F;
			this.labelDescription.LabelProp = string.Format(Language.Translate(32911) + ":", new object[0]);
			this.hbox6.PackStart (this.labelDescription, false, false, 0);
			global::Gtk.Box.BoxChild w18 = ((global::Gtk.Box.BoxChild)(this.hbox6 [this.labelDescription]));
			w18.Position = 0;
			w18.Expand = false;
			w18.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtDescription = new global::Gtk.Entry();
			this.txtDescription.WidthRequest = 250;
			this.txtDescription.CanFocus = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.IsEditable = true;
			this.txtDescription.InvisibleChar = '●';
			// txtDescription asks for 250 pixels but can grow, because its PackStart flags are
			// true. The record fetched next only re-states its position.
			this.hbox6.PackStart (this.txtDescription, true, true, 0);
			global::Gtk.Box.BoxChild w19 = ((global::Gtk.Box.BoxChild)(this.hbox6 [this.txtDescription]));
			w19.Position = 1;
			// Container child hbox6.Gtk.Box+BoxChild
			this.labelShortDescription = new global::Gtk.Label();
			this.labelShortDescription.WidthRequest = 87;
			this.labelShortDescription.Name = "labelShortDescription";
			this.labelShortDescription.Xalign = 0F;
			this.labelShortDescription.LabelProp = string.Format(Language.Translate(935) + ":", new object[0]);
			this.hbox6.PackStart (this.labelShortDescription, false, false, 5);
			global::Gtk.Box.BoxChild w20 = ((global::Gtk.Box.BoxChild)(this.hbox6 [this.labelShortDescription]));
			w20.Position = 2;
			w20.Expand = false;
			w20.Fill = false;
			// Container child hbox6.Gtk.Box+BoxChild
			this.txtShortName1 = new global::Gtk.Entry();
			// txtShortName1 holds the short name for the first language. Languages 2 to 5 get
			// their own entries, txtShortName2 to txtShortName5, in the language column of the DAD
			// tab.
			this.txtShortName1.WidthRequest = 200;
			this.txtShortName1.CanFocus = true;
			this.txtShortName1.Name = "txtShortName1";
			this.txtShortName1.IsEditable = true;
			this.txtShortName1.InvisibleChar = '●';
			this.hbox6.PackStart (this.txtShortName1, false, false, 5);
			global::Gtk.Box.BoxChild w21 = ((global::Gtk.Box.BoxChild)(this.hbox6 [this.txtShortName1]));
			w21.Position = 3;
			w21.Expand = false;
			w21.Fill = false;

			// The translations button is built with ButtonType.Language at 25×25 and handled by
			// BtTranslations_Clicked. PackEnd keeps it at the right edge of the description row.
			this.btTranslations = new XDctrButtonWT (ButtonType.Language, 25, 25);
			this.btTranslations.Text = "";
			this.btTranslations.Clicked += this.BtTranslations_Clicked;
			this.hbox6.PackEnd (this.btTranslations, false, false, 0);
			global::Gtk.Box.BoxChild wbtTranslations = ((global::Gtk.Box.BoxChild)(this.hbox6 [this.btTranslations]));
			wbtTranslations.PackType = ((global::Gtk.PackType)(1));
			wbtTranslations.Position = 4;
			wbtTranslations.Expand = false;
			wbtTranslations.Fill = false;

			this.vbox3.Add (this.hbox6);
			global::Gtk.Box.BoxChild w22 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox6]));
			w22.Position = 1;
			w22.Expand = false;
			w22.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox4 = new global::Gtk.HBox();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			// Container child hbox4.Gtk.Box+BoxChild
			this.labelTax = new global::Gtk.Label();
			this.labelTax.WidthRequest = 90;
			this.labelTax.Name = "labelTax";
			this.labelTax.Xalign = 0F;
			this.labelTax.LabelProp = string.Format(Language.Translate(14268) + ":", new object[0]);
			this.hbox4.PackStart (this.labelTax, false, false, 0);
			global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.labelTax]));
			w23.Position = 0;
			w23.Expand = false;
			w23.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.cmbTax = new global::XRest.ComboBoxXD ();
			this.cmbTax.HasEntry = false;
			this.cmbTax.WidthRequest = 175;
			this.cmbTax.Name = "cmbTax";
			this.hbox4.PackStart (this.cmbTax, false, false, 0);
			global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.cmbTax]));
			w24.Position = 1;
			w24.Expand = false;
			w24.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.labelUnitOfSale = new global::Gtk.Label();
			this.labelUnitOfSale.Name = "labelUnitOfSale";

            this.labelUnitOfSale.LabelProp = string.Format(Language.Translate(20192) + ":", new object[0]);
			this.hbox4.PackStart (this.labelUnitOfSale, false, false, 0);
			global::Gtk.Box.BoxChild w25 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.labelUnitOfSale]));
			w25.Position = 2;
			w25.Expand = false;
			w25.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.cmbUnitOfSale = new global::XRest.ComboBoxXD ();
			// HasEntry true makes cmbUnitOfSale an editable combo, so a unit can be typed as well
			// as picked. This differs from the other combos in this row.
			this.cmbUnitOfSale.HasEntry = true;
			this.cmbUnitOfSale.WidthRequest = 90;
			this.cmbUnitOfSale.Name = "cmbUnitOfSale";
			this.hbox4.PackStart (this.cmbUnitOfSale, false, false, 0);
			global::Gtk.Box.BoxChild w26 = ((global::Gtk.Box.BoxChild)(this.hbox4 [this.cmbUnitOfSale]));
			w26.Position = 3;
			w26.Expand = false;
			w26.Fill = false;

			/* Capacity */
			this.lbCapacity = new Label(Language.Translate(14291));
			this.hbox4.PackStart(this.lbCapacity, false, false, 0);

			// entryCapacity uses EntryXD's Decimal format with the minus sign refused.
			// cmbCapacityUnit beside it holds the unit and is left empty here.
			this.entryCapacity = new EntryXD();
			this.entryCapacity.WidthRequest = 80;
			this.entryCapacity.HasFrame = true;
			this.entryCapacity.AcceptsNegativeSignal = false;
			this.entryCapacity.Format = EntryXD.FormatType.Decimal;
			this.hbox4.PackStart(this.entryCapacity, false, false, 0);

			this.cmbCapacityUnit = new ComboBoxXD();
			this.cmbCapacityUnit.HasEntry = false;
			this.cmbCapacityUnit.WidthRequest = 90;
			this.cmbCapacityUnit.Name = "cmbCapacityUnit";
			this.hbox4.PackStart(this.cmbCapacityUnit, false, false, 0);

			this.lbAlternativeTax = new Gtk.Label(Language.Translate(40469));
			this.lbAlternativeTax.Xalign = 0;


            // The alternative tax label and combo are shown only for ClientCountryCode values
            // other than 55 and 34. Both widgets are created in every case, so cmbAlternativeTax
            // can still be read; off screen it stays at Active 0, the placeholder.
            if (SolroMex.ClientCountryCode != 55 && SolroMex.ClientCountryCode != 34)
            {
                this.hbox4.PackStart(this.lbAlternativeTax, false, false, 0);
            }


			// Entry 0 is a placeholder: translation 32258 in lower case inside parentheses.
			// Entries 1 to n come from GlobalListTaxes in list order as "Id - Description", so
			// index i above 0 maps to GlobalListTaxes[i - 1]. For example, a first tax with Id 3
			// and description Reduced appears at index 1 as "3 - Reduced". An empty tax list
			// leaves only the placeholder.
			var lstAlternativeTax = new List<string>() { "(" + Language.Translate(32258).ToLower() + ")"};
            lstAlternativeTax.AddRange(GlobalVars.GlobalListTaxes.Select(x => x.Id.ToString() + " - " + x.Description));

            this.cmbAlternativeTax = new ComboBoxXD(lstAlternativeTax.ToArray());
            this.cmbAlternativeTax.HasEntry = false;
            // Active 0 selects the placeholder, so no tax is chosen until the user or loading code
            // changes it.
            this.cmbAlternativeTax.Active = 0;
            
            if (SolroMex.ClientCountryCode != 55 && SolroMex.ClientCountryCode != 34)
            {
                // PackStart with expand false and fill true. The combo keeps its natural width
                // because nothing lets it expand.
                this.hbox4.PackStart(this.cmbAlternativeTax, false, true, 0);
            }

			this.vbox3.Add(this.hbox4);
			global::Gtk.Box.BoxChild w27 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox4]));
			w27.Position = 2;
			w27.Expand = false;
			w27.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox5 = new global::Gtk.HBox();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;

			this.labelGroup = new Label ();
			this.labelGroup.WidthRequest = 90;
			this.labelGroup.Name = "labelGroup";
			this.labelGroup.Xalign = 0F;
			this.labelGroup.LabelProp = string.Format(Language.Translate(32264) + ":", new object[0]);

			this.hbox5.Add (this.labelGroup);

			global::Gtk.Box.BoxChild w28 = ((global::Gtk.Box.BoxChild)(this.hbox5 [this.labelGroup]));
			w28.Position = 0;
			w28.Expand = false;
			w28.Fill = false;
			// Container child hbox5.Gtk.Box+BoxChild
			this._tree = new global::XRest.ComboBoxXD ();
			this._tree.HasEntry = false;

			// _tree is a ComboBoxXD with ExpandAll set, placed next to the group label. Its items
			// are not loaded here.
			this._tree.ExpandAll = true;

			this.hbox5.Add (this._tree);
			global::Gtk.Box.BoxChild w29 = ((global::Gtk.Box.BoxChild)(this.hbox5 [this._tree]));
			w29.Position = 1;
			// Container child hbox5.Gtk.Box+BoxChild
			var btnNewGroup = new XDctrButtonWT ((ButtonType)XDButtonType.New);
			btnNewGroup.Text = Language.Translate (4142);
			this.hbox5.Add (btnNewGroup);
			global::Gtk.Box.BoxChild wNewGroup = ((global::Gtk.Box.BoxChild)(this.hbox5 [btnNewGroup]));
			wNewGroup.Position = 2;
			wNewGroup.Expand = false;
			wNewGroup.Fill = false;
			btnNewGroup.Clicked += OnButtonNewGroupClicked;
			// Container child hbox5.Gtk.Box+BoxChild
			this.cmbItemType = new global::XRest.ComboBoxXD ();
			this.cmbItemType.HasEntry = false;
			this.cmbItemType.Name = "cmbItemType";
			this.hbox5.Add (this.cmbItemType);
			global::Gtk.Box.BoxChild w30 = ((global::Gtk.Box.BoxChild)(this.hbox5 [this.cmbItemType]));
			w30.PackType = ((global::Gtk.PackType)(1));
			// Expand and Fill are not cleared here, so cmbItemType keeps Add's default of true and
			// can widen when the row has room.
			w30.Position = 3;
			// Container child hbox5.Gtk.Box+BoxChild
			this.labelItemType = new global::Gtk.Label();
			this.labelItemType.Name = "labelItemType";
            this.labelItemType.LabelProp = string.Format(Language.Translate(31344) + ":", new object[0]);
			this.hbox5.Add (this.labelItemType);
			global::Gtk.Box.BoxChild w31 = ((global::Gtk.Box.BoxChild)(this.hbox5 [this.labelItemType]));
			w31.PackType = ((global::Gtk.PackType)(1));
			w31.Position = 4;
			w31.Expand = false;
			w31.Fill = false;
			this.vbox3.Add (this.hbox5);
			global::Gtk.Box.BoxChild w32 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox5]));
			w32.Position = 3;
			w32.Expand = false;
			w32.Fill = false;


			//lote e nº serie

            var lblBatch = new Label(Language.Translate(39519));
            lblBatch.Xalign = 0;
            lblBatch.WidthRequest=90;

            _cmbBatch = new ComboBoxXD();
			_cmbBatch.HasEntry = false;
			_cmbBatch.WidthRequest = 175;

            var lblSerialNumber = new Label(Language.Translate(39554));
            lblSerialNumber.Xalign = 0;

            _cmbSerialNumber = new ComboBoxXD();
            _cmbSerialNumber.HasEntry = false;
            _cmbSerialNumber.WidthRequest = 175;

            var batchSerialHBox = new HBox();
            batchSerialHBox.PackStart(lblBatch, false, false, 0);
            batchSerialHBox.PackStart(_cmbBatch, false, false, 5);
            batchSerialHBox.PackStart(lblSerialNumber, false, false, 0);
            batchSerialHBox.PackStart(_cmbSerialNumber, false, false, 5);

            // The row is added to vbox3 when either BatchAndExpirationDate or ProductionNumber
            // licensing is active. Both combos then show even if only one of the two modules is
            // on.
            if (SolroMex.IsModuleActive(LicenseModules.BatchAndExpirationDate) || SolroMex.IsModuleActive(LicenseModules.ProductionNumber))
            {
                this.vbox3.PackStart(batchSerialHBox, false, false, 5);
            }

			/* Item observations */

			this.notebook4 = new XRest.NotebookXD ();
			this.notebook4.Name = "notebook4";

			this.txtObs = new Gtk.TextView ();
			this.txtObs.CanFocus = true;
			this.txtObs.Name = "txtObs";

			// A null icon argument is passed; the tab shows only the translated caption with
			// txtObs as its page.
			this.notebook4.AddNewTab (Language.Translate (4173), null, txtObs);

			/* Item printing options */
			// Para o HBOX das propriedades de impressão do Item
			this.vbox12 = new Gtk.VBox();
			this.vbox12.Name = "vbox12";
			this.vbox12.Spacing = 6;

			this.hbox24 = new Gtk.HBox ();
			this.hbox24.Name = "hbox24";
			this.hbox24.Spacing = 6;

			Gtk.Label wLabel5 = new Gtk.Label ();
			wLabel5.Name = "labelPrintOrder";
			wLabel5.LabelProp = Language.Translate (15085);
			this.hbox24.Add (wLabel5);

			global::Gtk.Box.BoxChild wItemChild0 = ((global::Gtk.Box.BoxChild)(this.hbox24 [wLabel5]));
			wItemChild0.Position = 0;
			wItemChild0.Expand = false;
			wItemChild0.Fill = false;

			this.txtProductionPrinter = new XDctrNumbersWT ();
			this.txtProductionPrinter.WidthRequest = 36;
			// (Gdk.EventMask)(256) is ButtonPressMask, so the control receives button-press
			// events. The same mask is set on the other numeric and price controls below.
			this.txtProductionPrinter.Events = ((global::Gdk.EventMask)(256));
			this.txtProductionPrinter.Name = "txtPrintOrder";
			this.txtProductionPrinter.MaxCharacters = 0;
			this.txtProductionPrinter.ShowValidationsIcon = false;
			this.txtProductionPrinter.FontSize = 0;
			this.txtProductionPrinter.Desabled = false;
			this.txtProductionPrinter.AceptNull = false;
			this.txtProductionPrinter.AceptNegativeSignal = false;
			this.txtProductionPrinter.Height = 0;
			this.txtProductionPrinter.Width = 0;

			// The production printer control goes at position 1 of hbox24, right after its caption
			// label at position 0.
			this.hbox24.Add (this.txtProductionPrinter);
			global::Gtk.Box.BoxChild w33 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.txtProductionPrinter]));
			w33.Position = 1;
			w33.Expand = false;
			w33.Fill = false;

			this.labelPrintOrder = new global::Gtk.Label();
			this.labelPrintOrder.Name = "labelPrintOrder";

			this.labelPrintOrder.LabelProp = string.Format(Language.Translate(4164), new object[0]);

			this.hbox24.Add (this.labelPrintOrder);
			global::Gtk.Box.BoxChild w34 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.labelPrintOrder]));
			w34.Position = 2;
			w34.Expand = false;
			w34.Fill = false;

			// The print-order control follows labelPrintOrder at position 3. It is configured with
			// the same property values as the production printer control.
			this.txtPrintOrder = new XRest.XDctrNumbersWT ();
			this.txtPrintOrder.WidthRequest = 36;
			this.txtPrintOrder.Events = ((global::Gdk.EventMask)(256));
			this.txtPrintOrder.Name = "txtPrintOrder"; 
			this.txtPrintOrder.MaxCharacters = 0;
			this.txtPrintOrder.ShowValidationsIcon = false;
			this.txtPrintOrder.FontSize = 0;
			this.txtPrintOrder.Desabled = false;
			this.txtPrintOrder.AceptNull = false;
			this.txtPrintOrder.AceptNegativeSignal = false;
			this.txtPrintOrder.Height = 0;
			this.txtPrintOrder.Width = 0;

			this.hbox24.Add(this.txtPrintOrder);
			global::Gtk.Box.BoxChild w35 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.txtPrintOrder]));
			w35.Position = 3;
			w35.Expand = false;
			w35.Fill = false;

			// For chkReplacementItem only Expand is cleared. Fill stays at Add's default of true,
			// which has no visible effect when the child cannot expand.
			this.chkReplacementItem = new global::Gtk.CheckButton ();
			this.chkReplacementItem.CanFocus = true;
			this.chkReplacementItem.Name = "chkReplacementItem";
			this.chkReplacementItem.Label = Language.Translate (4165);
			this.chkReplacementItem.DrawIndicator = true;
			this.chkReplacementItem.UseUnderline = true;
			this.hbox24.Add (this.chkReplacementItem);
			global::Gtk.Box.BoxChild w36 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.chkReplacementItem]));
			w36.Position = 4;
			w36.Expand = false;

			this.chkGroupOnOrders = new global::Gtk.CheckButton ();
			this.chkGroupOnOrders.CanFocus = true;
			this.chkGroupOnOrders.Name = "chkGroupOnOrders";
			this.chkGroupOnOrders.Label = string.Format (Language.Translate (6011), new object [0]);
			// chkGroupOnOrders starts checked. An item loaded into the form has to set it
			// explicitly to end up unchecked.
			this.chkGroupOnOrders.Active = true;
			this.chkGroupOnOrders.DrawIndicator = true;
			this.chkGroupOnOrders.UseUnderline = true;
			this.hbox24.Add (this.chkGroupOnOrders);
			global::Gtk.Box.BoxChild w37 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.chkGroupOnOrders]));
			w37.Position = 5;
			w37.Expand = false;
			w37.Fill = false;

			this.chkPrintLocalPrinter = new global::Gtk.CheckButton ();
			this.chkPrintLocalPrinter.CanFocus = true;
			this.chkPrintLocalPrinter.Name = "chkPrintLocalPrinter";
			this.chkPrintLocalPrinter.Label = string.Format (Language.Translate (6021), new object [0]);
			this.chkPrintLocalPrinter.DrawIndicator = true;
			this.chkPrintLocalPrinter.UseUnderline = true;
			this.hbox24.Add (this.chkPrintLocalPrinter);

			global::Gtk.Box.BoxChild wChkPrintLocal = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.chkPrintLocalPrinter]));
			wChkPrintLocal.Position = 6;
			wChkPrintLocal.Expand = false;
			wChkPrintLocal.Fill = false;

			this.chkFollowItem = new global::Gtk.CheckButton ();
			this.chkFollowItem.CanFocus = true;
			this.chkFollowItem.Name = "chkFollowItem";
			this.chkFollowItem.Label = string.Format (Language.Translate (14303), new object [0]);
			this.chkFollowItem.DrawIndicator = true;
			this.chkFollowItem.UseUnderline = true;
			// chkFollowItem starts insensitive. It stays greyed out until something sets Sensitive
			// back to true.
			this.chkFollowItem.Sensitive = false;
			this.hbox24.Add (this.chkFollowItem);
			global::Gtk.Box.BoxChild w52 = ((global::Gtk.Box.BoxChild)(this.hbox24 [this.chkFollowItem]));
			w52.Position = 7;
			w52.Expand = false;
			w52.Fill = false;
			this.vbox12.Add (this.hbox24);
			global::Gtk.Box.BoxChild w53 = ((global::Gtk.Box.BoxChild)(this.vbox12 [this.hbox24]));
			w53.Position = 0;
			w53.Expand = false;
			w53.Fill = false;

			// Container child vbox12.Gtk.Box+BoxChild
			this.table2 = new global::Gtk.Table(((uint)(5)), ((uint)(4)), false);
			this.table2.Name = "table2";
			this.table2.RowSpacing = ((uint)(6));
			this.table2.ColumnSpacing = ((uint)(6));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton1 = new global::Gtk.CheckButton ();
			this.checkbutton1.CanFocus = true;
			this.checkbutton1.Name = "checkbutton1";
			this.checkbutton1.Label = string.Format (Language.Translate (4238) + " 1", new object [0]);
			this.checkbutton1.DrawIndicator = true;
			this.checkbutton1.UseUnderline = true;
			this.table2.Add (this.checkbutton1);
			global::Gtk.Table.TableChild w55 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton1]));
			// (Gtk.AttachOptions)(4) is AttachOptions.Fill. Setting only Fill vertically keeps the
			// rows from expanding, while the default XOptions still let the columns expand and
			// fill.
			w55.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton10 = new global::Gtk.CheckButton ();
			this.checkbutton10.CanFocus = true;
			this.checkbutton10.Name = "checkbutton10";
			this.checkbutton10.Label = string.Format (Language.Translate (4238) + " 10", new object [0]);
			this.checkbutton10.DrawIndicator = true;
			this.checkbutton10.UseUnderline = true;
			this.table2.Add (this.checkbutton10);
			global::Gtk.Table.TableChild w56 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton10]));
			// Printer 10: (10-1)/5 = 1 and (10-1)%5 = 4, so column 1 on the bottom row of the
			// five.
			w56.TopAttach = ((uint)(4));
			w56.BottomAttach = ((uint)(5));
			w56.LeftAttach = ((uint)(1));
			w56.RightAttach = ((uint)(2));
			w56.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton11 = new global::Gtk.CheckButton ();
			this.checkbutton11.CanFocus = true;
			this.checkbutton11.Name = "checkbutton11";
			this.checkbutton11.Label = string.Format (Language.Translate (4238) + " 11", new object [0]);
			this.checkbutton11.DrawIndicator = true;
			this.checkbutton11.UseUnderline = true;
			this.table2.Add (this.checkbutton11);
			global::Gtk.Table.TableChild w57 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton11]));
			// Printer 11 starts the third column: (11-1)/5 = 2 and the row stays 0, so only the
			// column attach values are set.
			w57.LeftAttach = ((uint)(2));
			w57.RightAttach = ((uint)(3));
			w57.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton12 = new global::Gtk.CheckButton ();
			this.checkbutton12.CanFocus = true;
			this.checkbutton12.Name = "checkbutton12";
			this.checkbutton12.Label = string.Format (Language.Translate (4238) + " 12", new object [0]);
			this.checkbutton12.DrawIndicator = true;
			this.checkbutton12.UseUnderline = true;
			this.table2.Add (this.checkbutton12);
			global::Gtk.Table.TableChild w58 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton12]));
			w58.TopAttach = ((uint)(1));
			w58.BottomAttach = ((uint)(2));
			w58.LeftAttach = ((uint)(2));
			w58.RightAttach = ((uint)(3));
			w58.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton13 = new global::Gtk.CheckButton ();
			this.checkbutton13.CanFocus = true;
			this.checkbutton13.Name = "checkbutton13";
			this.checkbutton13.Label = string.Format (Language.Translate (4238) + " 13", new object [0]);
			this.checkbutton13.DrawIndicator = true;
			this.checkbutton13.UseUnderline = true;
			this.table2.Add (this.checkbutton13);
			global::Gtk.Table.TableChild w59 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton13]));
			w59.TopAttach = ((uint)(2));
			w59.BottomAttach = ((uint)(3));
			w59.LeftAttach = ((uint)(2));
			w59.RightAttach = ((uint)(3));
			w59.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton14 = new global::Gtk.CheckButton ();
			this.checkbutton14.CanFocus = true;
			this.checkbutton14.Name = "checkbutton14";
			this.checkbutton14.Label = string.Format (Language.Translate (4238) + " 14", new object [0]);
			this.checkbutton14.DrawIndicator = true;
			this.checkbutton14.UseUnderline = true;
			this.table2.Add (this.checkbutton14);
			global::Gtk.Table.TableChild w60 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton14]));
			w60.TopAttach = ((uint)(3));
			w60.BottomAttach = ((uint)(4));
			w60.LeftAttach = ((uint)(2));
			w60.RightAttach = ((uint)(3));
			w60.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton15 = new global::Gtk.CheckButton ();
			this.checkbutton15.CanFocus = true;
			this.checkbutton15.Name = "checkbutton15";
			this.checkbutton15.Label = string.Format (Language.Translate (4238) + " 15", new object [0]);
			this.checkbutton15.DrawIndicator = true;
			this.checkbutton15.UseUnderline = true;
			this.table2.Add (this.checkbutton15);
			global::Gtk.Table.TableChild w61 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton15]));
			w61.TopAttach = ((uint)(4));
			w61.BottomAttach = ((uint)(5));
			w61.LeftAttach = ((uint)(2));
			w61.RightAttach = ((uint)(3));
			w61.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton16 = new global::Gtk.CheckButton ();
			this.checkbutton16.CanFocus = true;
			this.checkbutton16.Name = "checkbutton16";
			this.checkbutton16.Label = string.Format (Language.Translate (4238) + " 16", new object [0]);
			this.checkbutton16.DrawIndicator = true;
			this.checkbutton16.UseUnderline = true;
			this.table2.Add (this.checkbutton16);
			global::Gtk.Table.TableChild w62 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton16]));
			// Printer 16 opens the fourth column, at column 3, row 0.
			w62.LeftAttach = ((uint)(3));
			w62.RightAttach = ((uint)(4));
			w62.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton17 = new global::Gtk.CheckButton ();
			this.checkbutton17.CanFocus = true;
			this.checkbutton17.Name = "checkbutton17";
			this.checkbutton17.Label = string.Format (Language.Translate (4238) + " 17", new object [0]);
			this.checkbutton17.DrawIndicator = true;
			this.checkbutton17.UseUnderline = true;
			this.table2.Add (this.checkbutton17);
			global::Gtk.Table.TableChild w63 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton17]));
			w63.TopAttach = ((uint)(1));
			w63.BottomAttach = ((uint)(2));
			w63.LeftAttach = ((uint)(3));
			w63.RightAttach = ((uint)(4));
			w63.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton18 = new global::Gtk.CheckButton ();
			this.checkbutton18.CanFocus = true;
			this.checkbutton18.Name = "checkbutton18";
			this.checkbutton18.Label = string.Format (Language.Translate (4238) + " 18", new object [0]);
			this.checkbutton18.DrawIndicator = true;
			this.checkbutton18.UseUnderline = true;
			this.table2.Add (this.checkbutton18);
			global::Gtk.Table.TableChild w64 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton18]));
			w64.TopAttach = ((uint)(2));
			w64.BottomAttach = ((uint)(3));
			w64.LeftAttach = ((uint)(3));
			w64.RightAttach = ((uint)(4));
			w64.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton19 = new global::Gtk.CheckButton ();
			this.checkbutton19.CanFocus = true;
			this.checkbutton19.Name = "checkbutton19";
			this.checkbutton19.Label = string.Format (Language.Translate (4238) + " 19", new object [0]);
			this.checkbutton19.DrawIndicator = true;
			this.checkbutton19.UseUnderline = true;
			this.table2.Add (this.checkbutton19);
			global::Gtk.Table.TableChild w65 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton19]));
			w65.TopAttach = ((uint)(3));
			w65.BottomAttach = ((uint)(4));
			w65.LeftAttach = ((uint)(3));
			w65.RightAttach = ((uint)(4));
			w65.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton2 = new global::Gtk.CheckButton ();
			this.checkbutton2.CanFocus = true;
			this.checkbutton2.Name = "checkbutton2";
			this.checkbutton2.Label = string.Format (Language.Translate (4238) + " 2", new object [0]);
			this.checkbutton2.DrawIndicator = true;
			this.checkbutton2.UseUnderline = true;
			this.table2.Add (this.checkbutton2);
			global::Gtk.Table.TableChild w66 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton2]));
			// Printer 2 stays in column 0, so only the row attach values move it to row 1.
			w66.TopAttach = ((uint)(1));
			w66.BottomAttach = ((uint)(2));
			w66.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton20 = new global::Gtk.CheckButton ();
			this.checkbutton20.CanFocus = true;
			this.checkbutton20.Name = "checkbutton20";
			this.checkbutton20.Label = string.Format (Language.Translate (4238) + " 20", new object [0]);
			this.checkbutton20.DrawIndicator = true;
			this.checkbutton20.UseUnderline = true;
			this.table2.Add (this.checkbutton20);
			global::Gtk.Table.TableChild w67 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton20]));
			w67.TopAttach = ((uint)(4));
			w67.BottomAttach = ((uint)(5));
			w67.LeftAttach = ((uint)(3));
			w67.RightAttach = ((uint)(4));
			w67.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton3 = new global::Gtk.CheckButton ();
			this.checkbutton3.CanFocus = true;
			this.checkbutton3.Name = "checkbutton3";
			this.checkbutton3.Label = string.Format (Language.Translate (4238) + " 3", new object [0]);
			this.checkbutton3.DrawIndicator = true;
			this.checkbutton3.UseUnderline = true;
			this.table2.Add (this.checkbutton3);
			global::Gtk.Table.TableChild w68 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton3]));
			w68.TopAttach = ((uint)(2));
			w68.BottomAttach = ((uint)(3));
			w68.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton4 = new global::Gtk.CheckButton ();
			this.checkbutton4.CanFocus = true;
			this.checkbutton4.Name = "checkbutton4";
			this.checkbutton4.Label = string.Format (Language.Translate (4238) + " 4", new object [0]);
			this.checkbutton4.DrawIndicator = true;
			this.checkbutton4.UseUnderline = true;
			this.table2.Add (this.checkbutton4);
			global::Gtk.Table.TableChild w69 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton4]));
			w69.TopAttach = ((uint)(3));
			w69.BottomAttach = ((uint)(4));
			w69.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton5 = new global::Gtk.CheckButton ();
			this.checkbutton5.CanFocus = true;
			this.checkbutton5.Name = "checkbutton5";
			this.checkbutton5.Label = string.Format (Language.Translate (4238) + " 5", new object [0]);
			this.checkbutton5.DrawIndicator = true;
			this.checkbutton5.UseUnderline = true;
			this.table2.Add (this.checkbutton5);
			global::Gtk.Table.TableChild w70 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton5]));
			w70.TopAttach = ((uint)(4));
			w70.BottomAttach = ((uint)(5));
			w70.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton6 = new global::Gtk.CheckButton ();
			this.checkbutton6.CanFocus = true;
			this.checkbutton6.Name = "checkbutton6";
			this.checkbutton6.Label = string.Format (Language.Translate (4238) + " 6", new object [0]);
			this.checkbutton6.DrawIndicator = true;
			this.checkbutton6.UseUnderline = true;
			this.table2.Add (this.checkbutton6);
			global::Gtk.Table.TableChild w71 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton6]));
			// Printer 6 heads column 1: the row stays at 0 and only LeftAttach and RightAttach
			// change.
			w71.LeftAttach = ((uint)(1));
			w71.RightAttach = ((uint)(2));
			w71.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton7 = new global::Gtk.CheckButton ();
			this.checkbutton7.CanFocus = true;
			this.checkbutton7.Name = "checkbutton7";
			this.checkbutton7.Label = string.Format (Language.Translate (4238) + " 7", new object [0]);
			this.checkbutton7.DrawIndicator = true;
			this.checkbutton7.UseUnderline = true;
			this.table2.Add (this.checkbutton7);
			global::Gtk.Table.TableChild w72 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton7]));
			w72.TopAttach = ((uint)(1));
			w72.BottomAttach = ((uint)(2));
			w72.LeftAttach = ((uint)(1));
			w72.RightAttach = ((uint)(2));
			w72.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton8 = new global::Gtk.CheckButton ();
			this.checkbutton8.CanFocus = true;
			this.checkbutton8.Name = "checkbutton8";
			this.checkbutton8.Label = string.Format (Language.Translate (4238) + " 8", new object [0]);
			this.checkbutton8.DrawIndicator = true;
			this.checkbutton8.UseUnderline = true;
			this.table2.Add (this.checkbutton8);
			global::Gtk.Table.TableChild w73 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton8]));
			w73.TopAttach = ((uint)(2));
			w73.BottomAttach = ((uint)(3));
			w73.LeftAttach = ((uint)(1));
			w73.RightAttach = ((uint)(2));
			w73.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table2.Gtk.Table+TableChild
			this.checkbutton9 = new global::Gtk.CheckButton ();
			this.checkbutton9.CanFocus = true;
			this.checkbutton9.Name = "checkbutton9";
			this.checkbutton9.Label = string.Format (Language.Translate (4238) + " 9", new object [0]);
			this.checkbutton9.DrawIndicator = true;
			this.checkbutton9.UseUnderline = true;
			this.table2.Add (this.checkbutton9);

            // The select-all button is attached at rows 5 to 6, one past the five declared rows,
            // so Gtk.Table.Attach grows the table to six rows. The button sits in column 0 and
            // calls OnSetAllPrinterClicked.
            var buttonAllPrinter = new XRest.XDctrButtonWT ((Gdk.Pixbuf)null, Language.Translate (14175));
            buttonAllPrinter.SetSizeRequest(50, 30);
            buttonAllPrinter.Clicked += OnSetAllPrinterClicked;
            this.table2.Attach(buttonAllPrinter, 0, 1, 5, 6);

            var buttonUnselectAll = new XDctrButtonWT((Gdk.Pixbuf)null, Language.Translate(14176));

            buttonUnselectAll.SetSizeRequest(50, 30);
            buttonUnselectAll.Clicked += OnUnsetAllPrinterClicked;

            // The unselect-all button shares the new sixth row in column 1 and calls
            // OnUnsetAllPrinterClicked. Neither button is a field, so both are reached only
            // through their handlers.
            this.table2.Attach(buttonUnselectAll, 1, 2, 5, 6);
            // checkbutton9's record is fetched after the two buttons are attached. Its cell comes
            // only from its own attach values, column 1, row 3, so the order of these statements
            // does not change the layout.
            global::Gtk.Table.TableChild w74 = ((global::Gtk.Table.TableChild)(this.table2 [this.checkbutton9]));
			w74.TopAttach = ((uint)(3));
			w74.BottomAttach = ((uint)(4));
			w74.LeftAttach = ((uint)(1));
			w74.RightAttach = ((uint)(2));
			w74.YOptions = ((global::Gtk.AttachOptions)(4));
			this.vbox12.Add (this.table2);
			global::Gtk.Box.BoxChild w84 = ((global::Gtk.Box.BoxChild)(this.vbox12 [this.table2]));
			w84.Position = 1;
			w84.Expand = false;
			w84.Fill = false;

            // The printing tab is added for Depositos, for the POS product, or for any program
            // line other than Restrauration_Profissionais. Otherwise vbox12 and its check boxes
            // exist but are not in notebook4.
            if (SolroMex.XDProgram == XDProg.Depositos || SolroMex.XDProduct == XDProducts.POS || SolroMex.XDProgramLine != XDProgLine.Restrauration_Profissionais)
            {
                this.notebook4.AddNewTab (Language.Translate (4163), null, vbox12);
            }

			/* STOCK TAB */
			this.vbox5 = new Gtk.VBox ();
			this.vbox5.Name = "vbox5";
			this.vbox5.Spacing = 6;
			this.vbox5.BorderWidth = ((uint)(3));
			this.hbox21 = new Gtk.HBox ();
            this.hbox21.Spacing = 6;
           
			this.chkStockControl = new Gtk.CheckButton ();
			this.chkStockControl.CanFocus = true;
			this.chkStockControl.Name = "chkStockControl";
			this.chkStockControl.Label = Language.Translate (4178);
			// OnChkStockControlToggled is connected as the check box is created, so setting Active
			// from loading code raises it too.
			this.chkStockControl.Toggled += new EventHandler (this.OnChkStockControlToggled);
            // The check box is insensitive when SolroMex.IsActiveProtectionExpired is true, so
            // stock control cannot be switched from the form in that state.
            this.chkStockControl.Sensitive = !SolroMex.IsActiveProtectionExpired;
			this.hbox21.PackStart (this.chkStockControl, false, false, 6);
			this.vbox5.PackStart (this.hbox21, false, false, 0);
			this.hboxStockOptions = new Gtk.HBox ();
			this.hboxStockOptions.Spacing = 0;
			// hboxStockOptions starts insensitive, so the three stock columns are greyed out until
			// something enables the box.
			this.hboxStockOptions.Sensitive = false;
            this.hboxStockOptions.WidthRequest = 800;


            this.vboxStock1 = new VBox ();
			this.vboxStock1.Spacing = 6;
			this.vboxStock2 = new VBox ();
			this.vboxStock2.Spacing = 6;
			this.vboxStock3 = new VBox ();
			this.vboxStock3.Spacing = 6;
			this.hboxStockOptions.PackStart (this.vboxStock1, false, false,6);
			this.hboxStockOptions.PackStart (this.vboxStock2, false, false,6);
			this.hboxStockOptions.PackStart (this.vboxStock3, false, false,6);
			Gtk.HBox CurrentBoxATV37 = new Gtk.HBox ();
			this.labelExistantStock = new  Gtk.Label (Language.Translate (4179));
			this.labelExistantStock.Name = "labelExistantStock";
			this.labelExistantStock.WidthRequest = 120;
			this.labelExistantStock.Xalign = 0f;
			CurrentBoxATV37.PackStart (this.labelExistantStock, false, false, 0);
			this.txtStock = new XDctrNumbersWT ();
			this.txtStock.WidthRequest = 100;
			// CanFocus false keeps keyboard focus out of the current-stock field. It still accepts
			// decimal values with a minus sign.
			this.txtStock.CanFocus = false;
			this.txtStock.Name = "txtStock";
			this.txtStock.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtStock.AceptNegativeSignal = true;			

            // For ClientCountryCode 351 the current-stock field is also made insensitive, so its
            // value cannot be edited there.
            if (SolroMex.ClientCountryCode == 351)
            {
                this.txtStock.Sensitive = false;
            }
			CurrentBoxATV37.PackStart (this.txtStock, false, false, 0);
			this.vboxStock1.PackStart (CurrentBoxATV37, false, false, 0);
			Gtk.HBox CurrentBoxATV38 = new Gtk.HBox ();
			this.labelAllowNegativeStock = new Gtk.Label(Language.Translate(20382) + " :");
			this.labelAllowNegativeStock.Xalign = 0f;
			this.labelAllowNegativeStock.WidthRequest = 120;
			CurrentBoxATV38.PackStart (this.labelAllowNegativeStock, false, false, 0);
			// Items are appended as translations 20383, 20385 and 20384, in that order. So Active
			// 1 is the 20385 text and Active 2 the 20384 text, and code that reads or sets the
			// index has to follow this order, not the numeric order of the keys.
			this.comboAllowNegativeStock = Gtk.ComboBox.NewText ();
			this.comboAllowNegativeStock.WidthRequest = 100;
			this.comboAllowNegativeStock.AppendText (Language.Translate (20383));
			this.comboAllowNegativeStock.AppendText (Language.Translate (20385));
			this.comboAllowNegativeStock.AppendText (Language.Translate (20384));	
			CurrentBoxATV38.PackStart (this.comboAllowNegativeStock, false, false, 0);
			this.vboxStock1.PackStart (CurrentBoxATV38, false, false, 0);
			Gtk.HBox CurrentBoxATV39 = new Gtk.HBox ();
			Gtk.Label wLabel__g451 = new Gtk.Label (Language.Translate (20386) + " :");
			wLabel__g451.Name = "labelShowStockWarning";
			wLabel__g451.Xalign = 0f;
			wLabel__g451.WidthRequest = 120;
			CurrentBoxATV39.PackStart (wLabel__g451, false, false, 0);
			// The warning combo uses the same 20383 text at index 0, then 20387 and 20388.
			// OnComboShowStockWarningChanged receives each selection change.
			this.comboShowStockWarning = Gtk.ComboBox.NewText ();
			this.comboShowStockWarning.WidthRequest = 100;
			this.comboShowStockWarning.AppendText (Language.Translate (20383));
			this.comboShowStockWarning.AppendText (Language.Translate (20387));
			this.comboShowStockWarning.AppendText (Language.Translate (20388));
			this.comboShowStockWarning.Changed += new EventHandler (this.OnComboShowStockWarningChanged);
			CurrentBoxATV39.PackStart (this.comboShowStockWarning, false, false, 0);
			this.vboxStock1.PackStart (CurrentBoxATV39, false, false, 0);
			Gtk.HBox CurrentBoxATV40 = new Gtk.HBox ();
			this.labelWarningStock = new Gtk.Label (Language.Translate (20389));
			this.labelWarningStock.WidthRequest = 120;
			this.labelWarningStock.Name = "labelWarningStock";
			this.labelWarningStock.Xalign = 0f;
			CurrentBoxATV40.PackStart (this.labelWarningStock, false, false, 0);
			// The warning-level field accepts negative decimals, like txtStock, but unlike
			// txtStock it can take focus.
			this.txtWarningStock = new XDctrNumbersWT ();
			this.txtWarningStock.WidthRequest = 100;
			this.txtWarningStock.CanFocus = true;
			this.txtWarningStock.Name = "txtWarningStock";
			this.txtWarningStock.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtWarningStock.AceptNegativeSignal = true;			
			CurrentBoxATV40.PackStart (this.txtWarningStock, false, false, 0);
			this.vboxStock1.PackStart (CurrentBoxATV40, false, false, 0);
			Gtk.HBox CurrentBoxGetStockReposition = new Gtk.HBox ();
			this.labelRepositionStock = new Gtk.Label (Language.Translate (31999));
			this.labelRepositionStock.WidthRequest = 120;
			this.labelRepositionStock.Name = "labelRepositionStock";
			this.labelRepositionStock.Xalign = 0f;
			CurrentBoxGetStockReposition.PackStart (this.labelRepositionStock, false, false, 0);

			// The reposition-stock field has the same numeric settings as the warning field and
			// sits on its own row under label 31999.
			this.txtRepositionStock = new XDctrNumbersWT ();
			this.txtRepositionStock.WidthRequest = 100;
			this.txtRepositionStock.CanFocus = true;
			this.txtRepositionStock.Name = "txtWarningStock";
			this.txtRepositionStock.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtRepositionStock.AceptNegativeSignal = true;	
			CurrentBoxGetStockReposition.PackStart (this.txtRepositionStock, false, false, 0);
            this.vboxStock1.PackStart(CurrentBoxGetStockReposition, false, false, 0);
            
			Gtk.HBox CurrentBoxGetStockLocation = new Gtk.HBox ();
			this.labelStockLocation = new Gtk.Label (Language.Translate (34092));
			this.labelStockLocation.WidthRequest = 120;
			this.labelStockLocation.Name = "labelStockLocation";
			this.labelStockLocation.Xalign = 0f;
			CurrentBoxGetStockLocation.PackStart (this.labelStockLocation, false, false, 0);
			this.txtStockLocation = new Gtk.Entry ();
			this.txtStockLocation.WidthRequest = 100;
			this.txtStockLocation.CanFocus = true;
			this.txtStockLocation.Name = "txtStockLocation";
            // MaxLength 250 makes the entry refuse characters beyond the 250th, so a longer stock
            // location cannot be typed or pasted in.
            this.txtStockLocation.MaxLength = 250;
			CurrentBoxGetStockLocation.PackStart (this.txtStockLocation, false, false, 0);
			this.vboxStock1.PackStart (CurrentBoxGetStockLocation, false, false, 0);
			Gtk.HBox CurrentBoxATV41 = new Gtk.HBox ();
			this.labelStockType = new Gtk.Label(Language.Translate(20390) + " :");
			this.labelStockType.Xalign = 0f;
			this.labelStockType.WidthRequest = 120;
			CurrentBoxATV41.PackStart (this.labelStockType, false, false, 0);
			// Six stock types are listed. The sixth, translation 40755, is appended last, so the
			// first five keep indices 0 to 4.
			this.comboStockType = Gtk.ComboBox.NewText ();
			this.comboStockType.WidthRequest = 200;
			this.comboStockType.AppendText (Language.Translate (20392));
			this.comboStockType.AppendText (Language.Translate (20393));
			this.comboStockType.AppendText (Language.Translate (20394));
			this.comboStockType.AppendText (Language.Translate (20395));
			this.comboStockType.AppendText (Language.Translate (20396));
            this.comboStockType.AppendText(Language.Translate(40755));
			CurrentBoxATV41.PackStart (this.comboStockType, false, false, 0);
			this.vboxStock2.PackStart (CurrentBoxATV41, false, false, 0);
			Gtk.HBox CurrentBoxATV42 = new Gtk.HBox ();
			this.labelStockMovements = new Gtk.Label(Language.Translate(20397) + " :");
			this.labelStockMovements.WidthRequest = 120;
			this.labelStockMovements.Xalign = 0f;
			CurrentBoxATV42.PackStart (this.labelStockMovements, false, false, 0);
			// Both "see" buttons in this column subscribe to ButtonClicked, not to the Clicked
			// event used by the other XDctrButtonWT buttons in this method.
			this.buttonStockMovements = new XDctrButtonWT(ButtonType.See);
			this.buttonStockMovements.Text = Language.Translate(13507);
			this.buttonStockMovements.WidthRequest = 200;
			this.buttonStockMovements.ButtonClicked += OnButtonStockMovementsClicked;
			CurrentBoxATV42.PackStart (this.buttonStockMovements, false, false, 0);
			this.vboxStock2.PackStart (CurrentBoxATV42, false, false, 0);
			Gtk.HBox CurrentBoxATV43 = new Gtk.HBox ();
			this.labelStockByWarehouse = new Gtk.Label (Language.Translate (20398) + " :");
			this.labelStockByWarehouse.WidthRequest = 120;
			this.labelStockByWarehouse.Xalign = 0f; 
			CurrentBoxATV43.PackStart (this.labelStockByWarehouse, false, false, 0);
			this.buttonStockByWarehouse = new XDctrButtonWT(ButtonType.See);
			this.buttonStockByWarehouse.Text =Language.Translate(13507);
			this.buttonStockByWarehouse.WidthRequest = 200;
			this.buttonStockByWarehouse.ButtonClicked += OnButtonStockByWarehouseClicked;
			CurrentBoxATV43.PackStart (this.buttonStockByWarehouse, false, false, 0);
			this.vboxStock2.PackStart (CurrentBoxATV43, false, false, 0);


            var CurrentBoxRecalculateItemStock = new HBox ();
            // The label starts with empty text and keeps the 120-pixel column width, so the
            // recalculate button lines up with the labelled buttons above it.
            labelRecalculateItemStock = new Gtk.Label ("");
            labelRecalculateItemStock.WidthRequest = 120;
            labelRecalculateItemStock.Xalign = 0f; 
            CurrentBoxRecalculateItemStock.PackStart (labelRecalculateItemStock, false, false, 0);
            buttonRecalculateItemStock = new XDctrButtonWT(ButtonType.Update);
            buttonRecalculateItemStock.Text = Language.Translate(34083);
            buttonRecalculateItemStock.WidthRequest = 200;
            // OnButtonRecalculateStockClicked is connected through ButtonClicked, like the
            // movements and warehouse buttons.
            buttonRecalculateItemStock.ButtonClicked += OnButtonRecalculateStockClicked;
            CurrentBoxRecalculateItemStock.PackStart (buttonRecalculateItemStock, false, false, 0);
            this.vboxStock2.PackStart (CurrentBoxRecalculateItemStock, false, false, 0);

            Gtk.HBox CurrentBoxATV44 = new Gtk.HBox ();
			this.labelWarehouse = new Gtk.Label (Language.Translate (20399) + " :");
			this.labelWarehouse.WidthRequest = 120;
			this.labelWarehouse.Name = "labelWarehouse";
			this.labelWarehouse.Xalign = 0f;
			CurrentBoxATV44.PackStart (this.labelWarehouse, false, false, 0);
			// cmbWarehouses is a text combo with no entries yet. Warehouse names are expected to
			// be appended to it, and its Active index then refers to that appended order.
			this.cmbWarehouses = Gtk.ComboBox.NewText ();
			this.cmbWarehouses.WidthRequest = 100;
			this.cmbWarehouses.Name = "cmbWarehouses";
			CurrentBoxATV44.PackStart (this.cmbWarehouses, false, false, 0);
			this.vboxStock3.PackStart (CurrentBoxATV44, false, false, 0);
			Gtk.HBox CurrentBoxATV45 = new Gtk.HBox ();
			this.labelRepItem = new Gtk.Label (Language.Translate (20400)+ " :");
			this.labelRepItem.WidthRequest = 120;
			this.labelRepItem.Name = "labelRepItem";
			this.labelRepItem.Xalign = 0f;
			CurrentBoxATV45.PackStart (this.labelRepItem, false, false, 0);
			this.txtReplacementItem = new Gtk.Entry ();
			this.txtReplacementItem.WidthRequest = 100;
			this.txtReplacementItem.CanFocus = true;
			this.txtReplacementItem.Name = "txtReplacementItem";
			CurrentBoxATV45.PackStart (this.txtReplacementItem, false, false, 0);
			this.vboxStock3.PackStart (CurrentBoxATV45, false, false, 0);
			Gtk.HBox CurrentBoxATV46 = new Gtk.HBox ();
			this.labelSaleComission = new Gtk.Label (Language.Translate (20401) + " :");
			this.labelSaleComission.WidthRequest = 120;
			this.labelSaleComission.Name = "labelSaleComission";
			this.labelSaleComission.Xalign = 0f;
			CurrentBoxATV46.PackStart (this.labelSaleComission, false, false, 0);
			// The commission fields are XDctrNumbersWT controls left at the control's default
			// format, unlike the stock fields, which set Decimal explicitly.
			this.txtSaleComission = new XDctrNumbersWT ();
			this.txtSaleComission.WidthRequest = 100;
			this.txtSaleComission.CanFocus = true;
			this.txtSaleComission.Name = "txtSaleComission";
			CurrentBoxATV46.PackStart (this.txtSaleComission, false, false, 0);
			this.vboxStock3.PackStart (CurrentBoxATV46, false, false, 0);
			Gtk.HBox CurrentBoxATV47 = new Gtk.HBox ();
			this.labelMaxComission = new Gtk.Label (Language.Translate (20402) + " :");
			this.labelMaxComission.WidthRequest = 120;
			this.labelMaxComission.Name = "labelMaxComission";
			this.labelMaxComission.Xalign = 0f;
			CurrentBoxATV47.PackStart (this.labelMaxComission, false, false, 0);
			this.txtMaxComission = new XDctrNumbersWT ();
			this.txtMaxComission.WidthRequest = 100;
			this.txtMaxComission.CanFocus = true;
			this.txtMaxComission.Name = "txtMaxComission";
			CurrentBoxATV47.PackStart (this.txtMaxComission, false, false, 0);
			this.vboxStock3.PackStart (CurrentBoxATV47, false, false, 0);
			this.vbox5.PackStart (this.hboxStockOptions, false, false, 0);
			// vbox5 is shown here, before it goes into a notebook. The window-wide ShowAll at the
			// end reaches it again in any case.
			this.vbox5.ShowAll (); 

            // Stock Tab
            _stockNoteBook = new NotebookXD();
            // _stockNoteBook nests inside the stock tab of notebook4. Its first page is the
            // general stock page; the batch and serial-number pages follow when their modules are
            // active. StockNoteBook_SwitchPage receives the page changes.
            _stockNoteBook.SwitchPage += StockNoteBook_SwitchPage;
            _stockNoteBook.AddNewTab(Language.Translate(4177), null, vbox5);

            var batchStockHbox = new HBox();

            // Each column spec is a comma-separated caption, ItemBatchStock property name and
            // alignment. The grid starts with an empty list.
            this._batchStockGridList = new DataGridList<ItemBatchStock> (new List<ItemBatchStock> (), new string[] { 
				Language.Translate (39597) + ",BatchKeyId,LEFT",
				Language.Translate (39598) + ",AttributesHolder,LEFT",
				Language.Translate (32191) + ",WarehouseDescription,LEFT",
                Language.Translate (38667) + ",AvailableQuantity,RIGHT",
				Language.Translate (39604) + ",LastEntryDate,LEFT",
				Language.Translate (39605) + ",LastExitDate,LEFT"
			});

            // Columns can be sorted, reordered and resized by the user, so a column's on-screen
            // position may differ from its order in the spec array.
            this._batchStockGridList.SetSortableAndReordenable (true, true);
            this._batchStockGridList.SetColumnsResizable (true);
            

            this._batchStockBtTraceability = new XDctrButtonWT ();
            this._batchStockBtTraceability.Text =Language.Translate (39695);
            this._batchStockBtTraceability.HeightRequest = ViewUtils.scaleHeight (40);
            this._batchStockBtTraceability.Clicked += OnButtonItemBatchStockTraceabilityClicked;

            var batchButtonVbox = new VBox();
            // Packing the traceability button with expand true and fill false in its own VBox
            // centres it vertically beside the grid at its scaled 40-pixel height.
            batchButtonVbox.PackStart(this._batchStockBtTraceability, true, false, 5);

            batchStockHbox.PackStart(this._batchStockGridList, true, true, 0);
            batchStockHbox.PackStart(batchButtonVbox, false, false, 0);

            // The batch stock page is added only with the BatchAndExpirationDate module. Otherwise
            // the grid and button exist but are not shown.
            if(SolroMex.IsModuleActive(LicenseModules.BatchAndExpirationDate))
            {
                this._stockNoteBook.AddNewTab(Language.Translate(39628), null, batchStockHbox);
            }

            var serialNumberStockHBox = new HBox();

			// The serial-number grid lists warehouse first and adds the three identifier columns.
			// Its specs name ItemSerialNumberStock properties.
			this._serialNumberStockGridList = new DataGridList<ItemSerialNumberStock> (new List<ItemSerialNumberStock> (), new string[] { 
				Language.Translate (32191) + ",WarehouseDescription,LEFT",
				Language.Translate (39598) + ",AttributeHolder,LEFT",
				Language.Translate (39597) + ",BatchKeyId,LEFT",
                Language.Translate(38667) + ",AvailableQuantity,RIGHT",
				Language.Translate (39612) + ",SerialNumberTypeHolder,LEFT",
				Language.Translate (39609) + ",Identifier1,LEFT",
				Language.Translate (39610) + ",Identifier2,LEFT",
				Language.Translate (39611) + ",Identifier3,LEFT",
			});
			this._serialNumberStockGridList.SetSortableAndReordenable (true, true);
			this._serialNumberStockGridList.SetColumnsResizable (true);

            this._serialNumberStockBtTraceability = new XDctrButtonWT();
            this._serialNumberStockBtTraceability.Text = Language.Translate(39695);
            this._serialNumberStockBtTraceability.HeightRequest = ViewUtils.scaleHeight(40);
            this._serialNumberStockBtTraceability.Clicked += OnButtonItemSerialStockTraceabilityClicked;

            var serialNumberButtonVbox = new VBox();
            serialNumberButtonVbox.PackStart(this._serialNumberStockBtTraceability, true, false, 5);

            serialNumberStockHBox.PackStart(this._serialNumberStockGridList, true, true, 0);
            serialNumberStockHBox.PackStart(serialNumberButtonVbox, false, false, 0);

            // The serial-number page requires the ProductionNumber module. When both stock modules
            // are on, it comes after the batch page.
            if (SolroMex.IsModuleActive(LicenseModules.ProductionNumber))
            {
                this._stockNoteBook.AddNewTab(Language.Translate(39627), null, serialNumberStockHBox);
            }

            // The nested stock notebook becomes one tab of notebook4, captioned with key 4177, the
            // same key as its own first page.
            this.notebook4.AddNewTab(Language.Translate(4177), null, _stockNoteBook);

            if (GlobalVars.GlobalIsBrazil)
            {
                // The fiscal tab is built by InitializeFiscalBrazilTab, and only when
                // GlobalVars.GlobalIsBrazil is set. When called, it runs between the stock tab and
                // the DAD tab, so the tabs added after it shift by one index.
                InitializeFiscalBrazilTab();
            }

            /* DAD Tab */
            this.vbox11 = new Gtk.VBox();
			this.vbox11.Name = "vbox11";
			this.vbox11.Spacing = 6;
			this.hbox35 = new Gtk.HBox ();
			this.hbox35.Name = "hbox35";
			this.hbox35.Spacing = 6;
			this.hbox35.BorderWidth = ((uint)(3));
			// The nutrition row pairs four labels with four numeric controls for calories,
			// proteins, fats and carbohydrates. All four controls have the same settings and no
			// minus sign.
			this.labelCalories = new Gtk.Label ();
			this.labelCalories.WidthRequest = 70;
			this.labelCalories.Name = "labelCalories";
			this.labelCalories.Xalign = 0F;
			this.labelCalories.LabelProp = string.Format (Language.Translate (4167), new object [0]);
			this.hbox35.Add (this.labelCalories);
			global::Gtk.Box.BoxChild w75 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.labelCalories]));
			w75.Position = 0;
			w75.Expand = false;
			w75.Fill = false;
			this.txtCalories = new XRest.XDctrNumbersWT ();
			this.txtCalories.WidthRequest = 70;
			this.txtCalories.Events = ((global::Gdk.EventMask)(256));
			this.txtCalories.Name = "txtCalories";
			this.txtCalories.MaxCharacters = 0;
			this.txtCalories.ShowValidationsIcon = false;
			this.txtCalories.FontSize = 0;
			this.txtCalories.Desabled = false;
			this.txtCalories.AceptNull = false;
			this.txtCalories.AceptNegativeSignal = false;
			this.txtCalories.Height = 0;
			this.txtCalories.Width = 0;

			this.hbox35.Add (this.txtCalories);
			global::Gtk.Box.BoxChild w76 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.txtCalories]));
			w76.Position = 1;
			w76.Expand = false;
			w76.Fill = false;
			this.labelProteins = new Gtk.Label ();
			this.labelProteins.Name = "labelProteins";
			this.labelProteins.WidthRequest = 60;
			this.labelProteins.Xalign = 0F;
			this.labelProteins.LabelProp = string.Format (Language.Translate (4168), new object [0]);
			this.hbox35.Add (this.labelProteins);
			global::Gtk.Box.BoxChild w77 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.labelProteins]));
			w77.Position = 2;
			w77.Expand = false;
			w77.Fill = false;
			this.txtProteins = new XRest.XDctrNumbersWT ();
			this.txtProteins.WidthRequest = 70;
			this.txtProteins.Events = ((global::Gdk.EventMask)(256));
			this.txtProteins.Name = "txtProteins";
			this.txtProteins.MaxCharacters = 0;
			this.txtProteins.ShowValidationsIcon = false;
			this.txtProteins.FontSize = 0;
			this.txtProteins.Desabled = false;
			this.txtProteins.AceptNull = false;
			this.txtProteins.AceptNegativeSignal = false;
			this.txtProteins.Height = 0;
			this.txtProteins.Width = 0;

			this.hbox35.Add (this.txtProteins);
			global::Gtk.Box.BoxChild w78 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.txtProteins]));
			w78.Position = 3;
			w78.Expand = false;
			w78.Fill = false;
			this.labelFats = new Gtk.Label ();
			this.labelFats.Name = "labelFats";
			this.labelFats.WidthRequest = 60;
			this.labelFats.Xalign = 0F;
			this.labelFats.LabelProp = string.Format (Language.Translate (4169), new object [0]);
			this.hbox35.Add (this.labelFats);
			global::Gtk.Box.BoxChild w79 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.labelFats]));
			w79.Position = 4;
			w79.Expand = false;
			w79.Fill = false;
			this.txtFats = new XRest.XDctrNumbersWT ();
			this.txtFats.WidthRequest = 70;
			this.txtFats.Events = ((global::Gdk.EventMask)(256));
			this.txtFats.Name = "txtFats";
			this.txtFats.MaxCharacters = 0;
			this.txtFats.ShowValidationsIcon = false;
			this.txtFats.FontSize = 0;
			this.txtFats.Desabled = false;
			this.txtFats.AceptNull = false;
			this.txtFats.AceptNegativeSignal = false;
			this.txtFats.Height = 0;
			this.txtFats.Width = 0;

			this.hbox35.Add (this.txtFats);
			global::Gtk.Box.BoxChild w80 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.txtFats]));
			w80.Position = 5;
			w80.Expand = false;
			w80.Fill = false;
			this.labelCarbonHydrates = new Gtk.Label ();
			this.labelCarbonHydrates.Name = "labelCarbonHydrates";
			this.labelCarbonHydrates.WidthRequest = 80;
			this.labelCarbonHydrates.Xalign = 0F;
			this.labelCarbonHydrates.LabelProp = string.Format (Language.Translate (4170), new object [0]);
			this.hbox35.Add (this.labelCarbonHydrates);
			global::Gtk.Box.BoxChild w81 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.labelCarbonHydrates]));
			w81.Position = 6;
			w81.Expand = false;
			w81.Fill = false;
			this.txtCarbonHydrates = new XRest.XDctrNumbersWT ();
			this.txtCarbonHydrates.WidthRequest = 70;
			this.txtCarbonHydrates.Events = ((global::Gdk.EventMask)(256));
			this.txtCarbonHydrates.Name = "txtCarbonHydrates";
			this.txtCarbonHydrates.MaxCharacters = 0;
			this.txtCarbonHydrates.ShowValidationsIcon = false;
			this.txtCarbonHydrates.FontSize = 0;
			this.txtCarbonHydrates.Desabled = false;
			this.txtCarbonHydrates.AceptNull = false;
			this.txtCarbonHydrates.AceptNegativeSignal = false;
			this.txtCarbonHydrates.Height = 0;
			this.txtCarbonHydrates.Width = 0;

			this.hbox35.Add (this.txtCarbonHydrates);
			global::Gtk.Box.BoxChild w82 = ((global::Gtk.Box.BoxChild)(this.hbox35 [this.txtCarbonHydrates]));
			w82.Position = 7;
			w82.Expand = false;
			w82.Fill = false;
			this.vbox11.Add (this.hbox35);
			global::Gtk.Box.BoxChild w83 = ((global::Gtk.Box.BoxChild)(this.vbox11 [this.hbox35]));
			w83.Position = 0;
			w83.Expand = false;
			w83.Fill = false;

			// hboxPrep holds preparation time, weight and PLU. Each value uses the Decimal format
			// without a minus sign.
			this.hboxPrep = new Gtk.HBox ();
			this.hboxPrep.Name = "hboxPrep";
			this.hboxPrep.Spacing = 6;
			this.hboxPrep.BorderWidth = ((uint)(3));
			// Preparation time
			this.labelPreparationTime = new Gtk.Label ();
			this.labelPreparationTime.WidthRequest = 70;
			this.labelPreparationTime.Name = "labelPreparationTime";
			this.labelPreparationTime.Xalign = 0F;
			this.labelPreparationTime.LabelProp = string.Format (Language.Translate (359), new object [0]);
			this.hboxPrep.Add (this.labelPreparationTime);
			global::Gtk.Box.BoxChild w75321 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [this.labelPreparationTime]));
			w75321.Position = 0;
			w75321.Expand = false;
			w75321.Fill = false;

			// Preparation time
			this.txtPreparationTime = new XRest.XDctrNumbersWT ();
			this.txtPreparationTime.WidthRequest = 70;
			this.txtPreparationTime.Events = ((global::Gdk.EventMask)(256));
			this.txtPreparationTime.Name = "txtPreparationTime";
			this.txtPreparationTime.MaxCharacters = 0;
			this.txtPreparationTime.ShowValidationsIcon = false;
			this.txtPreparationTime.FontSize = 0;
			this.txtPreparationTime.Desabled = false;
			this.txtPreparationTime.AceptNull = false;
			this.txtPreparationTime.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtPreparationTime.AceptNegativeSignal = false;
			this.txtPreparationTime.Height = 0;
			this.txtPreparationTime.Width = 0;

			this.hboxPrep.Add (this.txtPreparationTime);
			global::Gtk.Box.BoxChild w7632 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [this.txtPreparationTime]));
			w7632.Position = 1;
			w7632.Expand = false;
			w7632.Fill = false;

			//Peso em KG
			this.labelKerbWeight = new Gtk.Label ();
			this.labelKerbWeight.WidthRequest = 60;
			this.labelKerbWeight.Name = "labelKerbWeight";
			this.labelKerbWeight.Xalign = 0F;
			this.labelKerbWeight.LabelProp = string.Format (Language.Translate (30716), new object [0]);
			this.hboxPrep.Add (this.labelKerbWeight);
			global::Gtk.Box.BoxChild w753217 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [this.labelKerbWeight]));
			w753217.Position = 2;
			w753217.Expand = false;
			w753217.Fill = false;

			//Peso em KG
			this.txtKerbWeight = new XRest.XDctrNumbersWT ();
			this.txtKerbWeight.WidthRequest = 70;
			this.txtKerbWeight.Events = ((global::Gdk.EventMask)(256));
			this.txtKerbWeight.Name = "txtKerbWeight";
			this.txtKerbWeight.MaxCharacters = 0;
			this.txtKerbWeight.ShowValidationsIcon = false;
			this.txtKerbWeight.FontSize = 0;
			this.txtKerbWeight.Desabled = false;
			this.txtKerbWeight.AceptNull = false;
			this.txtKerbWeight.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtKerbWeight.AceptNegativeSignal = false;
			this.txtKerbWeight.Height = 0;
			this.txtKerbWeight.Width = 0;

			this.hboxPrep.Add (this.txtKerbWeight);
			global::Gtk.Box.BoxChild w763214 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [this.txtKerbWeight]));
			// Position 4 is larger than the highest index among the four children added so far, so
			// GTK simply places the weight control last.
			w763214.Position = 4;
			w763214.Expand = false;
			w763214.Fill = false;

			this.vbox11.Add (this.hboxPrep);
			global::Gtk.Box.BoxChild w837 = ((global::Gtk.Box.BoxChild)(this.vbox11 [this.hboxPrep]));
			w837.Position = 1;
			w837.Expand = false;
			w837.Fill = false;


			//PLU
			Gtk.Label LabelPLU = new Gtk.Label ();
			LabelPLU.WidthRequest = 55;
			LabelPLU.Name = "labelKerbWeight";
			LabelPLU.WidthRequest = 60;
			LabelPLU.Xalign = 0F;
			LabelPLU.LabelProp = string.Format ("PLU:", new object [0]);
			this.hboxPrep.Add (LabelPLU);

			this.txtPLU = new XRest.XDctrNumbersWT ();
			this.txtPLU.WidthRequest = 70;
			this.txtPLU.Events = ((global::Gdk.EventMask)(256));
			this.txtPLU.Name = "txtPLU";
			this.txtPLU.MaxCharacters = 0;
			this.txtPLU.ShowValidationsIcon = false;
			this.txtPLU.FontSize = 0;
			this.txtPLU.Desabled = false;
			this.txtPLU.AceptNull = false;
			this.txtPLU.FormatationType = XDctrNumbersWT.FormatType.Decimal;
			this.txtPLU.AceptNegativeSignal = false;
			this.txtPLU.Height = 0;
			this.txtPLU.Width = 0;

			this.hboxPrep.Add (this.txtPLU);
			global::Gtk.Box.BoxChild CurrentChild77858 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [LabelPLU]));
			CurrentChild77858.Position = 5;
			CurrentChild77858.Expand = false;
			CurrentChild77858.Fill = false;
			global::Gtk.Box.BoxChild CurrentChild778584 = ((global::Gtk.Box.BoxChild)(this.hboxPrep [this.txtPLU]));
			CurrentChild778584.Position = 6;
			CurrentChild778584.Expand = false;
			CurrentChild778584.Fill = false;

			// The picture and video path rows go into this vertical box. It then sits beside
			// imageItem and is placed under the nutrition rows inside vbox11.
			Gtk.VBox CurrentVboxATLD372 = new Gtk.VBox ();
			this.hbox40 = new Gtk.HBox ();
			this.hbox40.Name = "hbox40";
			this.hbox40.Spacing = 6;
			this.hbox40.BorderWidth = ((uint)(3));
			this.labelPicture = new Gtk.Label ();
			this.labelPicture.WidthRequest = 70;
			this.labelPicture.Name = "labelPicture";
			this.labelPicture.Xalign = 0F;
			this.labelPicture.LabelProp = string.Format (Language.Translate (4171), new object [0]);
			this.hbox40.Add (this.labelPicture);
			global::Gtk.Box.BoxChild w763 = ((global::Gtk.Box.BoxChild)(this.hbox40 [this.labelPicture]));
			w763.Position = 0;
			w763.Expand = false;
			w763.Fill = false;
			this.txtImage = new global::Gtk.Entry ();
			this.txtImage.CanFocus = true;
			this.txtImage.Name = "txtImage";
			this.txtImage.IsEditable = true;
			this.txtImage.InvisibleChar = '●';
			this.hbox40.Add (this.txtImage);
			// Only the position is set for txtImage, so Expand and Fill keep Add's defaults. The
			// path entry stretches across hbox40 between its label and the search button.
			global::Gtk.Box.BoxChild w764 = ((global::Gtk.Box.BoxChild)(this.hbox40 [this.txtImage]));
			w764.Position = 1;
			// OnButtonSearchImageClicked is connected in the final handler block, after the window
			// is shown.
			this.buttonSearchImage = new XDctrButtonWT ((ButtonType)XDButtonType.Search);
			this.buttonSearchImage.Name = "buttonSearchImage";
			this.buttonSearchImage.Text = "";

            // Container child buttonSearchImage.Gtk.Container+ContainerChild
            global::Gtk.Alignment w57327 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w573227 = new global::Gtk.HBox ();
			w573227.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w574227 = new global::Gtk.Image ();
			w574227.Pixbuf = base.RenderIcon ("gtk-find", global::Gtk.IconSize.Menu, "");
			w573227.Add (w574227);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w57627 = new global::Gtk.Label ();
			w573227.Add (w57627);
			w57327.Add (w573227);
			this.hbox40.Add (this.buttonSearchImage);
			global::Gtk.Box.BoxChild w765 = ((global::Gtk.Box.BoxChild)(this.hbox40 [this.buttonSearchImage]));
			w765.Position = 2;
			w765.Expand = false;
			w765.Fill = false;

			CurrentVboxATLD372.PackStart (this.hbox40, false, false, 5);

			this.hbox41 = new Gtk.HBox ();
			this.hbox41.Name = "hbox41";
			this.hbox41.Spacing = 6;
			this.hbox41.BorderWidth = ((uint)(3));
			this.labelVideo = new Gtk.Label ();
			this.labelVideo.WidthRequest = 70;
			this.labelVideo.Name = "labelVideo";
			this.labelVideo.Xalign = 0F;
			this.labelVideo.LabelProp = string.Format (Language.Translate (30717), new object [0]);
			this.hbox41.Add (this.labelVideo);
			global::Gtk.Box.BoxChild w766 = ((global::Gtk.Box.BoxChild)(this.hbox41 [this.labelVideo]));
			w766.Position = 0;
			w766.Expand = false;
			w766.Fill = false;
			this.txtVideo = new global::Gtk.Entry ();
			this.txtVideo.CanFocus = true;
			this.txtVideo.Name = "txtVideo";
			this.txtVideo.IsEditable = true;
			this.txtVideo.InvisibleChar = '●';
			this.hbox41.Add (this.txtVideo);
			global::Gtk.Box.BoxChild w767 = ((global::Gtk.Box.BoxChild)(this.hbox41 [this.txtVideo]));
			// Like txtImage, txtVideo keeps Add's expand and fill defaults, so it stretches to
			// fill hbox41.
			w767.Position = 1;
			this.buttonSearchVideo = new XDctrButtonWT ((ButtonType)XDButtonType.Search);
			this.buttonSearchVideo.Name = "buttonSearchVideo";
			this.buttonSearchVideo.Text = "";

			// Container child buttonSearchVideo.Gtk.Container+ContainerChild
			global::Gtk.Alignment w57333 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w57332 = new global::Gtk.HBox ();
			w57332.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w5743 = new global::Gtk.Image ();
			w5743.Pixbuf = base.RenderIcon ("gtk-find", global::Gtk.IconSize.Menu, "");
			w57332.Add (w5743);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w577 = new global::Gtk.Label ();
			w57332.Add (w577);
			w57333.Add (w57332);
			this.hbox41.Add (this.buttonSearchVideo);
			global::Gtk.Box.BoxChild w768 = ((global::Gtk.Box.BoxChild)(this.hbox41 [this.buttonSearchVideo]));
			w768.Position = 2;
			w768.Expand = false;
			w768.Fill = false;
			// The video row is packed with fill true and expand false, while the picture row above
			// used false and false. Neither row takes extra height.
			CurrentVboxATLD372.PackStart (this.hbox41, false, true, 5);
			Gtk.HBox CurrentBoxATLD371 = new Gtk.HBox ();
			// CurrentBoxATLD371 puts the path column, which expands, beside imageItem, which keeps
			// its size.
			CurrentBoxATLD371.PackStart (CurrentVboxATLD372, true, true, 5);

			// CurrentBoxATLD37 is the DAD tab's page: vbox11 on the left, a vertical separator,
			// and vbox10 with the language and availability settings on the right.
			Gtk.HBox CurrentBoxATLD37 = new Gtk.HBox ();
			CurrentBoxATLD37.PackStart (this.vbox11, false, false, 5);

			// imageItem requests 120×120 and holds no picture yet. It shows empty until an image
			// is set on it.
			this.imageItem = new Gtk.Image ();
			this.imageItem.WidthRequest = 120;
			this.imageItem.HeightRequest = 120;
			this.imageItem.Name = "imageItem";
			CurrentBoxATLD371.PackStart (this.imageItem, false, false, 5);
			// The media block is packed into vbox11 below the nutrition and preparation rows.
			this.vbox11.PackStart (CurrentBoxATLD371, false, false, 5);
            CurrentBoxATLD37.PackStart (this.vbox11, false, false, 5);
            // vbox10 holds the short names for languages 2 to 5, then the availability check boxes
            // below a separator.
            this.vbox10 = new Gtk.VBox ();
			this.vbox10.Name = "vbox10";
			this.vbox10.Spacing = 6;
			this.vbox10.BorderWidth = ((uint)(6));
			this.hbox31 = new Gtk.HBox ();
			this.hbox31.Name = "hbox31";
			this.hbox31.Spacing = 6;
			this.labelLanguage2 = new Gtk.Label ();
			this.labelLanguage2.WidthRequest = 120;
			this.labelLanguage2.Name = "labelLanguage2";
			this.labelLanguage2.Xalign = 0F;
			// Each language row appends " N :" to translation 4036, so rows 2 to 5 share one
			// caption key. The short name for language 1 is txtShortName1 in the description row.
			this.labelLanguage2.LabelProp = string.Format (Language.Translate (4036) + " 2 :", new object [0]);
			this.hbox31.Add (this.labelLanguage2);
			global::Gtk.Box.BoxChild w769 = ((global::Gtk.Box.BoxChild)(this.hbox31 [this.labelLanguage2]));
			w769.Position = 0;
			w769.Expand = false;
			w769.Fill = false;
			// 187-pixel short-name entries for the extra languages. They are fields, so they can
			// be read and filled directly.
			this.txtShortName2 = new global::Gtk.Entry ();
			this.txtShortName2.WidthRequest = 187;
			this.txtShortName2.CanFocus = true;
			this.txtShortName2.Name = "txtShortName2";
			this.txtShortName2.IsEditable = true;
			this.txtShortName2.InvisibleChar = '●';
			this.hbox31.Add (this.txtShortName2);
			global::Gtk.Box.BoxChild w770 = ((global::Gtk.Box.BoxChild)(this.hbox31 [this.txtShortName2]));
			w770.Position = 1;
			w770.Expand = false;
			w770.Fill = false;
			this.vbox10.Add (this.hbox31);
			global::Gtk.Box.BoxChild w771 = ((global::Gtk.Box.BoxChild)(this.vbox10 [this.hbox31]));
			w771.Position = 0;
			w771.Expand = false;
			w771.Fill = false;
			this.hbox32 = new Gtk.HBox ();
			this.hbox32.Name = "hbox32";
			this.hbox32.Spacing = 6;
			this.labelLanguage3 = new Gtk.Label ();
			this.labelLanguage3.WidthRequest = 120;
			this.labelLanguage3.Name = "labelLanguage3";
			this.labelLanguage3.Xalign = 0F;
			this.labelLanguage3.LabelProp = string.Format (Language.Translate (4036) + " 3 :", new object [0]);
			this.hbox32.Add (this.labelLanguage3);
			global::Gtk.Box.BoxChild w772 = ((global::Gtk.Box.BoxChild)(this.hbox32 [this.labelLanguage3]));
			w772.Position = 0;
			w772.Expand = false;
			w772.Fill = false;
			this.txtShortName3 = new global::Gtk.Entry ();
			this.txtShortName3.WidthRequest = 187;
			this.txtShortName3.CanFocus = true;
			this.txtShortName3.Name = "txtShortName3";
			this.txtShortName3.IsEditable = true;
			this.txtShortName3.InvisibleChar = '●';
			this.hbox32.Add (this.txtShortName3);
			global::Gtk.Box.BoxChild w773 = ((global::Gtk.Box.BoxChild)(this.hbox32 [this.txtShortName3]));
			w773.Position = 1;
			w773.Expand = false;
			w773.Fill = false;
			this.vbox10.Add (this.hbox32);
			global::Gtk.Box.BoxChild w774 = ((global::Gtk.Box.BoxChild)(this.vbox10 [this.hbox32]));
			w774.Position = 1;
			w774.Expand = false;
			w774.Fill = false;
			this.hbox33 = new Gtk.HBox ();
			this.hbox33.Name = "hbox33";
			this.hbox33.Spacing = 6;
			this.labelLanguage4 = new Gtk.Label ();
			this.labelLanguage4.WidthRequest = 120;
			this.labelLanguage4.Name = "labelLanguage4";
			this.labelLanguage4.Xalign = 0F;
			this.labelLanguage4.LabelProp = string.Format (Language.Translate (4036) + " 4 :", new object [0]);
			this.hbox33.Add (this.labelLanguage4);
			global::Gtk.Box.BoxChild w775 = ((global::Gtk.Box.BoxChild)(this.hbox33 [this.labelLanguage4]));
			w775.Position = 0;
			w775.Expand = false;
			w775.Fill = false;
			this.txtShortName4 = new global::Gtk.Entry ();
			this.txtShortName4.WidthRequest = 187;
			this.txtShortName4.CanFocus = true;
			this.txtShortName4.Name = "txtShortName4";
			this.txtShortName4.IsEditable = true;
			this.txtShortName4.InvisibleChar = '●';
			this.hbox33.Add (this.txtShortName4);
			global::Gtk.Box.BoxChild w776 = ((global::Gtk.Box.BoxChild)(this.hbox33 [this.txtShortName4]));
			w776.Position = 1;
			w776.Expand = false;
			w776.Fill = false;
			this.vbox10.Add (this.hbox33);
			global::Gtk.Box.BoxChild w777 = ((global::Gtk.Box.BoxChild)(this.vbox10 [this.hbox33]));
			w777.Position = 2;
			w777.Expand = false;
			w777.Fill = false;
			this.hbox34 = new Gtk.HBox ();
			this.hbox34.Name = "hbox34";
			this.hbox34.Spacing = 6;
			this.labelLanguage5 = new Gtk.Label ();
			this.labelLanguage5.WidthRequest = 120;
			this.labelLanguage5.Name = "labelLanguage5";
			this.labelLanguage5.Xalign = 0F;
			this.labelLanguage5.LabelProp = string.Format (Language.Translate (4036) + " 5 :", new object [0]);
			this.hbox34.Add (this.labelLanguage5);
			global::Gtk.Box.BoxChild w778 = ((global::Gtk.Box.BoxChild)(this.hbox34 [this.labelLanguage5]));
			w778.Position = 0;
			w778.Expand = false;
			w778.Fill = false;
			this.txtShortName5 = new global::Gtk.Entry ();
			this.txtShortName5.WidthRequest = 187;
			this.txtShortName5.CanFocus = true;
			this.txtShortName5.Name = "txtShortName5";
			this.txtShortName5.IsEditable = true;
			this.txtShortName5.InvisibleChar = '●';
			this.hbox34.Add (this.txtShortName5);
			global::Gtk.Box.BoxChild w779 = ((global::Gtk.Box.BoxChild)(this.hbox34 [this.txtShortName5]));
			w779.Position = 1;
			w779.Expand = false;
			w779.Fill = false;
			this.vbox10.Add (this.hbox34);
			global::Gtk.Box.BoxChild w780 = ((global::Gtk.Box.BoxChild)(this.vbox10 [this.hbox34]));
			w780.Position = 3;
			w780.Expand = false;
			w780.Fill = false;

			//Item Availability
			this.vbox10.PackStart (new Gtk.HSeparator (), false, false, 5);
			var labelAvailability = new Gtk.Label (Language.Translate (40627));
			var availabilityHbox = new Gtk.HBox ();

			availabilityHbox.PackStart (labelAvailability, false, false, 0);

			this.vbox10.PackStart (availabilityHbox, false, false, 5);

			var itHbox1 = new Gtk.HBox ();

			// Each availability check box has its own HBox packed without expand or fill, so it
			// keeps its 150-pixel width instead of stretching across vbox10.
			this.checkBoxAvailability1 = new Gtk.CheckButton ();

			this.checkBoxAvailability1.Label = Language.Translate (10167);
			this.checkBoxAvailability1.WidthRequest = 150;
			itHbox1.PackStart (this.checkBoxAvailability1, false, false, 0);

			this.vbox10.PackStart (itHbox1, false, false, 0);

			var itHbox2 = new Gtk.HBox ();

			this.checkBoxAvailability2 = new Gtk.CheckButton ();
			this.checkBoxAvailability2.Label = Language.Translate (32097);
			this.checkBoxAvailability2.WidthRequest = 150;
			itHbox2.PackStart (this.checkBoxAvailability2, false, false, 0);

			this.vbox10.PackStart (itHbox2, false, false, 0);

			var itHbox3 = new Gtk.HBox ();

			this.checkBoxAvailability3 = new Gtk.CheckButton ();
			this.checkBoxAvailability3.Label = Language.Translate (4177);
			this.checkBoxAvailability3.WidthRequest = 150;
			itHbox3.PackStart (this.checkBoxAvailability3, false, false, 0);

			this.vbox10.PackStart (itHbox3, false, false, 0);

			// The separator is packed with expand and fill true, so it shares the row's spare
			// width with vbox10, which is packed the same way.
			CurrentBoxATLD37.PackStart (new Gtk.VSeparator (), true, true, 0);
			CurrentBoxATLD37.PackStart (this.vbox10, true, true, 5);

			// Link from DAD with a new tab
			this.notebook4.AddNewTab(Language.Translate(4166), null, CurrentBoxATLD37);

            // ButtonConfigWT receives this window and the ItemDisplaySettings type.
            // ActivateKeyboard is attached to its EntryText focus-in, the same handler used by the
            // composition and extra-field entries.
            this._itemSettings = new ButtonConfigWT ((Gtk.Window)this, typeof (ItemDisplaySettings));
            this._itemSettings.EntryText.FocusInEvent += new FocusInEventHandler (this.ActivateKeyboard); 
            var itDisplayChild = new Gtk.VBox();
            // expand true and fill false centre the settings control vertically on its tab page.
            itDisplayChild.PackStart(this._itemSettings, true, false, 5);
            this.notebook4.AddNewTab(Language.Translate(38392), null, itDisplayChild);


            //complementos
            this.hboxItemComplements = new Gtk.HBox (false, 6);
			this.dataGridItemComplements = new DataGridList<ItemBE> (new List<ItemBE> (), new string[]{ 
				Language.Translate (14264) + ",KeyId,left",
				Language.Translate (14282) + ",Description,left"
			});

			this.hboxItemComplements.PackStart (this.dataGridItemComplements);

			this.vboxItemComplements = new Gtk.VBox (false, 0);
			this.btnAddComplement = new XDctrButtonWT ((ButtonType)XDButtonType.Add);
			this.btnAddComplement.WidthRequest = 200;
			this.btnAddFamily = new XDctrButtonWT ((ButtonType)XDButtonType.Add);
			this.btnAddFamily.Text=Language.Translate (72);
			this.btnAddFamily.WidthRequest = 200;
			this.btnRemoveComplement = new XDctrButtonWT ((ButtonType)XDButtonType.Remove);
			this.btnRemoveComplement.WidthRequest = 200;
			this.btnCopyComplement = new XDctrButtonWT ((ButtonType)XDButtonType.Copy);
			this.btnCopyComplement.WidthRequest = 200;
			this.btnCopyComplement.Text = Language.Translate (20115);


            // btnShowComplements is a ButtonXD toggle that starts off with the " (OFF)" suffix.
            // Its border colour is taken from the loaded skin's mouse-out label background, and
            // its size is scaled.
            this.btnShowComplements = new XRest.ButtonXD ();
            this.btnShowComplements.Label = Language.Translate (352)+" (OFF)";
            this.btnShowComplements.ToggleValue = false;
            this.btnShowComplements.IsToggleButton = true;
            this.btnShowComplements.ClickEffectColors.Border = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
            this.btnShowComplements.ButtonBorder = ViewUtils.scaleHeight(2);
            this.btnShowComplements.HeightRequest = ViewUtils.scaleHeight(45);
            this.btnShowComplements.WidthRequest = ViewUtils.scale(200);

			// The five complement buttons start insensitive. They stay disabled until something
			// sets their Sensitive back to true.
			this.btnAddComplement.Sensitive = false;
			this.btnAddFamily.Sensitive = false;
			this.btnRemoveComplement.Sensitive = false;
			this.btnCopyComplement.Sensitive = false;
            this.btnShowComplements.Sensitive = false;
			this.btnAddComplement.Clicked += OnButtonAddComplementClicked;
			this.btnAddFamily.Clicked += OnButtonAddFamilyClicked;
			this.btnRemoveComplement.Clicked += OnButtonRemoveComplementClicked;
			this.btnCopyComplement.Clicked += OnButtonCopyComplementClicked;
            this.btnShowComplements.Clicked += this.OnButtonShowComplementsClicked;
			// A windowless Fixed packed with expand and fill true takes the remaining height, so
			// the buttons stay stacked at the top of the column. The eco-tax, dosage and ration
			// columns repeat this arrangement.
			var fComplementExpander = new Gtk.Fixed ();
			fComplementExpander.HasWindow = false;
			this.vboxItemComplements.PackStart (this.btnAddComplement, false, false, 0);
			this.vboxItemComplements.PackStart (this.btnAddFamily, false, false, 0);
			this.vboxItemComplements.PackStart (this.btnRemoveComplement, false, false, 0);
			this.vboxItemComplements.PackStart (this.btnCopyComplement, false, false, 0);
            this.vboxItemComplements.PackStart(this.btnShowComplements, false, false, 0);
            this.vboxItemComplements.PackStart (fComplementExpander, true, true, 0);

			this.hboxItemComplements.PackStart (this.vboxItemComplements, false, false, 0);
            this.notebook4.AddNewTab(Language.Translate(14395), null, hboxItemComplements);

			// Eco taxes
			this.hboxItemEcoTax = new Gtk.HBox (false, 6);
			// The eco-tax grid shows ItemComplementBE rows: complement key, description, quantity
			// and calculation type. The last two are right-aligned.
			this.dataGridItemEcoTax = new DataGridList<ItemComplementBE> (new List<ItemComplementBE> (), new string[]{ 
				Language.Translate (14264) + ",ComplementKeyId,left",
				Language.Translate (14282) + ",DescriptionHolder,left",
				Language.Translate (31657) + ",Quantity,right",
				Language.Translate (39993) + ",CalculationType,right"
			});

			this.hboxItemEcoTax.PackStart (this.dataGridItemEcoTax);

			this.vboxItemEcoTax = new Gtk.VBox (false, 0);
			this.btnAddEcoTax = new XDctrButtonWT ((ButtonType)XDButtonType.Add);
			this.btnAddEcoTax.WidthRequest = 200;
			this.btnAddEcoTax.Sensitive = false;
			this.btnAddEcoTax.Clicked += OnButtonAddEcoTaxClicked;
			this.btnRemoveEcoTax = new XDctrButtonWT ((ButtonType)XDButtonType.Remove);
			this.btnRemoveEcoTax.WidthRequest = 200;
			this.btnRemoveEcoTax.Sensitive = false;
			this.btnRemoveEcoTax.Clicked += OnButtonRemoveEcoTaxClicked;
			// The edit button uses ButtonType.Edit directly rather than a cast from XDButtonType.
			// Like add and remove, it starts insensitive.
			this.btnEditEcoTax = new XDctrButtonWT (ButtonType.Edit);
			this.btnEditEcoTax.WidthRequest = 200;
			this.btnEditEcoTax.Sensitive = false;
			this.btnEditEcoTax.Clicked += OnButtonEditEcoTaxClicked;
			var fEcoTaxExpander = new Gtk.Fixed ();
			fEcoTaxExpander.HasWindow = false;
			this.vboxItemEcoTax.PackStart (this.btnAddEcoTax, false, false, 0);
			this.vboxItemEcoTax.PackStart (this.btnRemoveEcoTax, false, false, 0);
			this.vboxItemEcoTax.PackStart (this.btnEditEcoTax, false, false, 0);
			this.vboxItemEcoTax.PackStart (fEcoTaxExpander, true, true, 0);

			this.hboxItemEcoTax.PackStart (this.vboxItemEcoTax, false, false, 0);

			this.notebook4.AddNewTab(Language.Translate(39200), null, hboxItemEcoTax);

			// Dosages
			this.hboxItemDosages = new Gtk.HBox (false, 6);
			// The dosages grid lists ItemBE rows with RetailPrice1Holder as a right-aligned third
			// column. The rations grid below uses the same three columns.
			this.dataGridItemDosages = new DataGridList<ItemBE> (new List<ItemBE> (), new string[]{ 
				Language.Translate (14264) + ",KeyId,left",
				Language.Translate (14282) + ",Description,left",
				Language.Translate (4161) + ",RetailPrice1Holder,right"
			});

			this.hboxItemDosages.PackStart (this.dataGridItemDosages);

			this.vboxItemDosages = new Gtk.VBox (false, 0);
			this.btnAddDosage = new XDctrButtonWT ((ButtonType)XDButtonType.Add);
			this.btnAddDosage.WidthRequest = 200;
			this.btnRemoveDosage = new XDctrButtonWT ((ButtonType)XDButtonType.Remove);
			this.btnRemoveDosage.WidthRequest = 200;
			this.btnNewDosage = new XDctrButtonWT ((ButtonType)XDButtonType.New);
			this.btnNewDosage.WidthRequest = 200;
			// Add, remove and new dosage start disabled, matching the complement and eco-tax
			// buttons.
			this.btnAddDosage.Sensitive = false;
			this.btnRemoveDosage.Sensitive = false;
			this.btnNewDosage.Sensitive = false;
			this.btnAddDosage.Clicked += OnButtonAddDosageClicked;
			this.btnRemoveDosage.Clicked += OnButtonRemoveDosageClicked;
			this.btnNewDosage.Clicked += OnButtonNewDosageClicked;
			var fDosageExpander = new Gtk.Fixed ();
			fDosageExpander.HasWindow = false;
			this.vboxItemDosages.PackStart (this.btnAddDosage, false, false, 0);
			this.vboxItemDosages.PackStart (this.btnRemoveDosage, false, false, 0);
			this.vboxItemDosages.PackStart (this.btnNewDosage, false, false, 0);
			this.vboxItemDosages.PackStart (fDosageExpander, true, true, 0);

			this.hboxItemDosages.PackStart (this.vboxItemDosages, false, false, 0);

            this.notebook4.AddNewTab(Language.Translate(20114), null, hboxItemDosages);

			// Rations
			this.hboxItemRations = new Gtk.HBox (false, 6);
			this.dataGridItemRations = new DataGridList<ItemBE> (new List<ItemBE> (), new string[]{ 
				Language.Translate (14264) + ",KeyId,left",
				Language.Translate (14282) + ",Description,left",
				Language.Translate (4161) + ",RetailPrice1Holder,right"
			});

			this.hboxItemRations.PackStart (this.dataGridItemRations);

			this.vboxItemRations = new Gtk.VBox (false, 0);
			this.btnAddRation = new XDctrButtonWT ((ButtonType)XDButtonType.Add);
			this.btnAddRation.WidthRequest = 200;
			this.btnRemoveRation = new XDctrButtonWT ((ButtonType)XDButtonType.Remove);
			this.btnRemoveRation.WidthRequest = 200;
			// The two ration buttons also start insensitive, and each has its own click handler.
			this.btnAddRation.Sensitive = false;
			this.btnRemoveRation.Sensitive = false;
			this.btnAddRation.Clicked += OnButtonAddRationClicked;
			this.btnRemoveRation.Clicked += OnButtonRemoveRationClicked;
			var fRationExpander = new Gtk.Fixed ();
			fRationExpander.HasWindow = false;
			this.vboxItemRations.PackStart (this.btnAddRation, false, false, 0);
			this.vboxItemRations.PackStart (this.btnRemoveRation, false, false, 0);
			this.vboxItemRations.PackStart (fRationExpander, true, true, 0);

			this.hboxItemRations.PackStart (this.vboxItemRations, false, false, 0);

			this.notebook4.AddNewTab(Language.Translate(20113), null, hboxItemRations);

            #region Composition Tab HBox

            this.hboxItemComposition = new HBox(false, 6);

            var vboxItemCompositionChildren = new VBox (false, 6);
			// In the composition grid each spec adds a fourth field, the column width: 100, 450,
			// 100 and 100. The grid's requested height is a scaled 120.
			this.dataGridItemComposition = new DataGridList<ItemCompositionBE>(
				new List<ItemCompositionBE>(),
				new string[]{ 
					Language.Translate(14181) + ",CompositionKeyId,left,100",
					Language.Translate(4252) + ",Description,left,450",
					Language.Translate(10302) + ",Quantity,right,100",
                    Language.Translate(39732) + ",CostPrice,right,100"
				}
			);

            this.dataGridItemComposition.HeightRequest = ViewUtils.scaleHeight(120);
            this.dataGridItemComposition.SetSortableAndReordenable (true, true);
            this.dataGridItemComposition.SetColumnsResizable (true);
			vboxItemCompositionChildren.PackStart (this.dataGridItemComposition);

			//Separator and text fields
			HBox hboxItemCompositionBtnAddDel = new HBox (false, 0);
			var hsItemComposition = new HSeparator ();
			hboxItemCompositionBtnAddDel.PackStart (hsItemComposition, true, true, 0);

			var hboxItemCompositionFields = new HBox (false, 0);
			// The captions reuse the grid's header keys 14181, 4252 and 10302 with matching
			// widths. The 40-wide invisible EventBox mirrors the 40-wide FTécnica button at the
			// end of the entry row, so the quantity caption lines up over its entry.
			this._labelItemCompositionKeyId = new Gtk.Label(Language.Translate(14181));
			this._labelItemCompositionKeyId.WidthRequest = 100;
			this._labelItemCompositionKeyId.Xalign = 0;
			this._labelItemCompositionDescription = new Gtk.Label(Language.Translate(4252));
			this._labelItemCompositionDescription.Xalign = 0;
			this._labelItemCompositionQuantity = new Gtk.Label(Language.Translate(10302));
			this._labelItemCompositionQuantity.WidthRequest = 100;
			this._labelItemCompositionQuantity.Xalign = 0;
			EventBox ebMarginItemComposition = new EventBox ();
			ebMarginItemComposition.VisibleWindow = false;
			ebMarginItemComposition.WidthRequest = 40;
			hboxItemCompositionFields.PackStart (this._labelItemCompositionKeyId, false, false, 6);
			hboxItemCompositionFields.PackStart (this._labelItemCompositionDescription, true, true, 6);
			hboxItemCompositionFields.PackStart (this._labelItemCompositionQuantity, false, false, 6);
			hboxItemCompositionFields.PackStart (ebMarginItemComposition, false, false, 6);

            var hboxItemCompositionFieldsValues = new HBox(false, 0);
            // The composition key entry. ActivateKeyboard runs on focus-in,
            // OnEntryItemCompositionKeyIdKeyRelease on each key release and
            // OnEntryItemCompositionKeyIdFocusOut when focus leaves.
            this._entryItemCompositionKeyId = new EntryXD();
			this._entryItemCompositionKeyId.HasFrame = true;

			this._entryItemCompositionKeyId.WidthRequest = 100;
			this._entryItemCompositionKeyId.FocusInEvent += new FocusInEventHandler (this.ActivateKeyboard);
			this._entryItemCompositionKeyId.KeyReleaseEvent += new KeyReleaseEventHandler (this.OnEntryItemCompositionKeyIdKeyRelease);
			this._entryItemCompositionKeyId.FocusOutEvent += new FocusOutEventHandler (this.OnEntryItemCompositionKeyIdFocusOut);

			this._entryItemCompositionDescription = new EntryXD();
			// IsEditable false means the description can only be filled by code, not typed.
			this._entryItemCompositionDescription.IsEditable = false;
			this._entryItemCompositionDescription.HasFrame = true;
			this._entryItemCompositionQuantity = new EntryXD();
			this._entryItemCompositionQuantity.HasFrame = true;
			this._entryItemCompositionQuantity.WidthRequest = 100;
			// Xalign 1 right-aligns the typed quantity. OnEntryItemCompositionQuantityKeyRelease
			// runs on each key release.
			this._entryItemCompositionQuantity.Xalign = 1;
			this._entryItemCompositionQuantity.FocusInEvent += new FocusInEventHandler (this.ActivateKeyboard);
			this._entryItemCompositionQuantity.KeyReleaseEvent += new KeyReleaseEventHandler (this.OnEntryItemCompositionQuantityKeyRelease);

			// The 40×40 search button sits between the key and description entries. It is a local
			// reached only through OnButtonSearchCompositionClicked.
			var btnSearchComposition = new XDctrButtonWT ((ButtonType)XDButtonType.Search);
			btnSearchComposition.SetSizeRequest(40, 40);
			btnSearchComposition.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler (OnButtonSearchCompositionClicked);

			// ButtonType.EuroIngredientsFtecnica gives this 40×40 button its look.
			// OnBtnOpenFTecnicaFacilitadorClicked handles it.
			this.btnOpenFTecnicaFacilitador = new XDctrButtonWT(ButtonType.EuroIngredientsFtecnica);
			this.btnOpenFTecnicaFacilitador.SetSizeRequest(40, 40);
			this.btnOpenFTecnicaFacilitador.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtnOpenFTecnicaFacilitadorClicked);

            hboxItemCompositionFieldsValues.PackStart (this._entryItemCompositionKeyId, false, false, 6);
			hboxItemCompositionFieldsValues.PackStart (btnSearchComposition, false, false, 6);
			hboxItemCompositionFieldsValues.PackStart (this._entryItemCompositionDescription, true, true, 6);
			hboxItemCompositionFieldsValues.PackStart (this._entryItemCompositionQuantity, false, false, 6);
			hboxItemCompositionFieldsValues.PackStart (this.btnOpenFTecnicaFacilitador, false, false, 6);

            vboxItemCompositionChildren.PackStart (hboxItemCompositionBtnAddDel, false, false, 0);
			vboxItemCompositionChildren.PackStart (hboxItemCompositionFields, false, false, 0);
			vboxItemCompositionChildren.PackStart (hboxItemCompositionFieldsValues, false, false, 0);

			this.hboxItemComposition.PackStart (vboxItemCompositionChildren, true, true, 0);

			this.vboxItemComposition = new Gtk.VBox (false, 0);
            // Unlike the complement, dosage and ration buttons, the composition add, remove and
            // print buttons are not set insensitive, so they start enabled.
            this.btnAddComposition = new XDctrButtonWT((ButtonType)XDButtonType.Add);
            this.btnRemoveComposition = new XDctrButtonWT((ButtonType)XDButtonType.Remove);
            this.btnPrintComposition = new XDctrButtonWT((ButtonType)XDButtonType.Printer);
            this.btnAddComposition.Clicked += OnButtonAddCompositionClicked;
			this.btnRemoveComposition.Clicked += OnButtonRemoveCompositionClicked;
            this.btnPrintComposition.Clicked += OnButtonPrintCompositionClicked;

            this.vboxItemComposition.PackStart (this.btnAddComposition, false, false, 0);
			this.vboxItemComposition.PackStart (this.btnRemoveComposition, false, false, 0);
            this.vboxItemComposition.PackStart(this.btnPrintComposition, false, false, 0);


            this.hboxItemComposition.PackStart (this.vboxItemComposition, false, false, 0);
			this.notebook4.AddNewTab (Language.Translate (14444), null, this.hboxItemComposition);
			#endregion

            #region Sub Items Tab

			// The attributes page: _hboxAttributes starts empty, with the cog button beside it
			// wired to _btAttributesManager_Click.
			HBox mainAttributesHbox = new HBox ();
			VBox attributeItemVbox = new VBox ();

			this._hboxAttributes = new HBox ();

			this._btAttributesManager = new XDctrButtonWT ((ButtonType)XDButtonType.ConfigurationCog);
            this._btAttributesManager.Text = Language.Translate (39711);
           
			this._btAttributesManager.Clicked += this._btAttributesManager_Click;
			 
            VBox manageAttributeVbox = new VBox ();
            manageAttributeVbox.PackStart(this._btAttributesManager, true, false, 5);
            attributeItemVbox.PackStart (this._hboxAttributes, false, true, 0);
			mainAttributesHbox.PackStart (attributeItemVbox,true,true,5);
			mainAttributesHbox.PackStart (manageAttributeVbox,false,false,5);



			HBox mainPricesAttributesHbox = new HBox ();
			VBox attributeItemValuesPriceVbox = new VBox ();

			// _hboxAttributesPrices also starts empty. Its cog button is handled by
			// _btAttributesPricesManager_Click.
			this._hboxAttributesPrices = new HBox ();

			this._btAttributesValuesPrices = new XDctrButtonWT ((ButtonType)XDButtonType.ConfigurationCog);
            this._btAttributesValuesPrices.Text = Language.Translate (40535);

			this._btAttributesValuesPrices.Clicked += this._btAttributesPricesManager_Click;

			VBox managePriceAttributeVbox = new VBox ();
			managePriceAttributeVbox.PackStart(this._btAttributesValuesPrices, true, false, 5);

			attributeItemValuesPriceVbox.PackStart (this._hboxAttributesPrices, true, true, 0);

			mainPricesAttributesHbox.PackStart (attributeItemValuesPriceVbox,true,true,5);
			mainPricesAttributesHbox.PackStart (managePriceAttributeVbox,false,false,5);



			// A nested notebook with the attributes page first and the attribute prices page
			// second. It joins notebook4 only with the AttributesAndValues module.
			var itemSubItemsNotebook = new NotebookXD ();
			itemSubItemsNotebook.AddNewTab (Language.Translate (39484), null, mainAttributesHbox);
			itemSubItemsNotebook.AddNewTab (Language.Translate (39712), null, mainPricesAttributesHbox);

            if (SolroMex.IsModuleActive(LicenseModules.AttributesAndValues))
            {
                this.notebook4.AddNewTab(Language.Translate(39484), null, itemSubItemsNotebook);
            }

			#endregion

			// notebook4 is moved to the end side of vbox3 at position 4. Its Expand and Fill keep
			// Add's defaults of true, so it takes the vertical space vbox3 has left.
			this.vbox3.Add (this.notebook4);
			Gtk.Box.BoxChild w100332 = ((Gtk.Box.BoxChild)(this.vbox3 [this.notebook4]));
			// End children stack upwards from the bottom in list order. notebook4 at position 4
			// therefore sits at the bottom, with hbox7 at position 5 just above it.
			w100332.PackType = ((global::Gtk.PackType)(1));
			w100332.Position = 4;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox7 = new global::Gtk.HBox();
			this.hbox7.Name = "hbox7";
			this.hbox7.Spacing = 6;
			// Container child hbox7.Gtk.Box+BoxChild
			this.notebook1 = new XRest.NotebookXD ();
			this.notebook1.Name = "notebook1";
			this.notebook1.BorderWidth = ((uint)(3));
          
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.table1 = new global::Gtk.Table(((uint)(6)), ((uint)(4)), false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = ((uint)(6));
			this.table1.ColumnSpacing = ((uint)(6));
			this.table1.BorderWidth = ((uint)(3));
			// Container child table1.Gtk.Table+TableChild
			this.labelPrice1 = new global::Gtk.Label();
			this.labelPrice1.WidthRequest = 90;
			this.labelPrice1.Name = "labelPrice1";
			this.labelPrice1.LabelProp = string.Format (Language.Translate (30685), new object [0]);
			this.table1.Add (this.labelPrice1);
			global::Gtk.Table.TableChild w83b = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPrice1]));
			// labelPrice1 sits at column 2, row 0, next to txtRetailPrice1. Only its YOptions are
			// set, so it keeps the default horizontal expansion.
			w83b.LeftAttach = ((uint)(2));
			w83b.RightAttach = ((uint)(3));
			w83b.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPrice2 = new global::Gtk.Label();
			this.labelPrice2.Name = "labelPrice2";
			this.labelPrice2.LabelProp = string.Format (Language.Translate (30686), new object [0]);
			this.table1.Add (this.labelPrice2);
			global::Gtk.Table.TableChild w84b = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPrice2]));
			w84b.TopAttach = ((uint)(1));
			w84b.BottomAttach = ((uint)(2));
			w84b.LeftAttach = ((uint)(2));
			w84b.RightAttach = ((uint)(3));
			// XOptions Fill alone stops these labels from expanding horizontally. The column width
			// then comes from the widest child.
			w84b.XOptions = ((global::Gtk.AttachOptions)(4));
			w84b.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPrice3 = new global::Gtk.Label();
			this.labelPrice3.Name = "labelPrice3";
			this.labelPrice3.LabelProp = string.Format (Language.Translate (30687), new object [0]);
			this.table1.Add (this.labelPrice3);
			global::Gtk.Table.TableChild w85 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPrice3]));
			w85.TopAttach = ((uint)(2));
			w85.BottomAttach = ((uint)(3));
			w85.LeftAttach = ((uint)(2));
			w85.RightAttach = ((uint)(3));
			w85.XOptions = ((global::Gtk.AttachOptions)(4));
			w85.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPrice4 = new global::Gtk.Label();
			this.labelPrice4.Name = "labelPrice4";
			this.labelPrice4.LabelProp = string.Format (Language.Translate (30688), new object [0]);
			this.table1.Add (this.labelPrice4);
			global::Gtk.Table.TableChild w86 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPrice4]));
			w86.TopAttach = ((uint)(3));
			w86.BottomAttach = ((uint)(4));
			w86.LeftAttach = ((uint)(2));
			w86.RightAttach = ((uint)(3));
			w86.XOptions = ((global::Gtk.AttachOptions)(4));
			w86.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPrice5 = new global::Gtk.Label();
			this.labelPrice5.Name = "labelPrice5";
			this.labelPrice5.LabelProp = string.Format (Language.Translate (30689), new object [0]);
			this.table1.Add (this.labelPrice5);
			global::Gtk.Table.TableChild w87 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPrice5]));
			w87.TopAttach = ((uint)(4));
			w87.BottomAttach = ((uint)(5));
			w87.LeftAttach = ((uint)(2));
			w87.RightAttach = ((uint)(3));
			w87.XOptions = ((global::Gtk.AttachOptions)(4));
			w87.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPurchasePrice = new global::Gtk.Label();
			this.labelPurchasePrice.WidthRequest = 70;
			this.labelPurchasePrice.Name = "labelPurchasePrice";
			this.labelPurchasePrice.Xalign = 0F;
			this.labelPurchasePrice.LabelProp = string.Format (Language.Translate (6017), new object [0]);
			this.table1.Add (this.labelPurchasePrice);
			global::Gtk.Table.TableChild w88 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPurchasePrice]));
			// The purchase-price pair takes row 5, columns 0 and 1. The price without tax takes
			// columns 2 and 3 of the same row.
			w88.TopAttach = ((uint)(5));
			w88.BottomAttach = ((uint)(6));
			w88.XOptions = ((global::Gtk.AttachOptions)(4));
			w88.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPurchasePriceNoTax = new global::Gtk.Label();
			this.labelPurchasePriceNoTax.Name = "labelPurchasePriceNoTax";
			this.labelPurchasePriceNoTax.LabelProp = string.Format ("Pr. Compra S/IVA :", new object [0]);
			this.table1.Add (this.labelPurchasePriceNoTax);
			global::Gtk.Table.TableChild w89 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPurchasePriceNoTax]));
			w89.TopAttach = ((uint)(5));
			w89.BottomAttach = ((uint)(6));
			w89.LeftAttach = ((uint)(2));
			w89.RightAttach = ((uint)(3));
			w89.XOptions = ((global::Gtk.AttachOptions)(4));
			w89.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelRetailPrice1 = new global::Gtk.Label();
			this.labelRetailPrice1.WidthRequest = 90;
			this.labelRetailPrice1.Name = "labelRetailPrice1";
			this.labelRetailPrice1.Xalign = 0F;
			// Retail price labels go down column 0, one per row. Level N sits on row N-1, with no
			// attach values needed for level 1.
			this.labelRetailPrice1.LabelProp = string.Format (Language.Translate (30679), new object [0]);
			this.table1.Add (this.labelRetailPrice1);
			global::Gtk.Table.TableChild w90 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelRetailPrice1]));
			w90.XOptions = ((global::Gtk.AttachOptions)(4));
			w90.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelRetailPrice2 = new global::Gtk.Label();
			this.labelRetailPrice2.WidthRequest = 70;
			this.labelRetailPrice2.Name = "labelRetailPrice2";
			this.labelRetailPrice2.Xalign = 0F;
			this.labelRetailPrice2.LabelProp = string.Format (Language.Translate (30680), new object [0]);
			this.table1.Add (this.labelRetailPrice2);
			global::Gtk.Table.TableChild w91 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelRetailPrice2]));
			w91.TopAttach = ((uint)(1));
			w91.BottomAttach = ((uint)(2));
			w91.XOptions = ((global::Gtk.AttachOptions)(4));
			w91.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelRetailPrice3 = new global::Gtk.Label();
			this.labelRetailPrice3.WidthRequest = 70;
			this.labelRetailPrice3.Name = "labelRetailPrice3";
			this.labelRetailPrice3.Xalign = 0F;
			this.labelRetailPrice3.LabelProp = string.Format (Language.Translate (30681), new object [0]);
			this.table1.Add (this.labelRetailPrice3);
			global::Gtk.Table.TableChild w92 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelRetailPrice3]));
			w92.TopAttach = ((uint)(2));
			w92.BottomAttach = ((uint)(3));
			w92.XOptions = ((global::Gtk.AttachOptions)(4));
			w92.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelRetailPrice4 = new global::Gtk.Label();
			this.labelRetailPrice4.WidthRequest = 70;
			this.labelRetailPrice4.Name = "labelRetailPrice4";
			this.labelRetailPrice4.Xalign = 0F;
			this.labelRetailPrice4.LabelProp = string.Format (Language.Translate (30682), new object [0]);
			this.table1.Add (this.labelRetailPrice4);
			global::Gtk.Table.TableChild w93 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelRetailPrice4]));
			w93.TopAttach = ((uint)(3));
			w93.BottomAttach = ((uint)(4));
			w93.XOptions = ((global::Gtk.AttachOptions)(4));
			w93.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelRetailPrice5 = new global::Gtk.Label();
			this.labelRetailPrice5.WidthRequest = 70;
			this.labelRetailPrice5.Name = "labelRetailPrice5";
			this.labelRetailPrice5.Xalign = 0F;
			this.labelRetailPrice5.LabelProp = string.Format (Language.Translate (30683), new object [0]);
			this.table1.Add (this.labelRetailPrice5);
			global::Gtk.Table.TableChild w94 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelRetailPrice5]));
			w94.TopAttach = ((uint)(4));
			w94.BottomAttach = ((uint)(5));
			w94.XOptions = ((global::Gtk.AttachOptions)(4));
			w94.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPrice1 = new XRest.EntryXD();
			this.txtPrice1.HasFrame = true;
			this.txtPrice1.Events = ((global::Gdk.EventMask)(256));
			this.txtPrice1.Name = "txtPrice1";
			// The price entries refuse a minus sign through EntryXD.AcceptsNegativeSignal. The
			// same setting repeats on the purchase, retail and margin entries.
			this.txtPrice1.AcceptsNegativeSignal = false;
			this.txtPrice1.WidthRequest = 80;
			this.table1.Add (this.txtPrice1);
			global::Gtk.Table.TableChild w95 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPrice1]));
			w95.LeftAttach = ((uint)(3));
			w95.RightAttach = ((uint)(4));
			w95.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPrice2 = new XRest.EntryXD();
			this.txtPrice2.HasFrame = true;
			this.txtPrice2.Events = ((global::Gdk.EventMask)(256));
			this.txtPrice2.Name = "txtPrice2";
			this.txtPrice2.AcceptsNegativeSignal = false;
			this.txtPrice2.WidthRequest = 80;
			this.table1.Add (this.txtPrice2);
			global::Gtk.Table.TableChild w96 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPrice2]));
			w96.TopAttach = ((uint)(1));
			w96.BottomAttach = ((uint)(2));
			w96.LeftAttach = ((uint)(3));
			w96.RightAttach = ((uint)(4));
			w96.XOptions = ((global::Gtk.AttachOptions)(4));
			w96.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPrice3 = new XRest.EntryXD();
			this.txtPrice3.HasFrame = true;
			this.txtPrice3.Events = ((global::Gdk.EventMask)(256));
			this.txtPrice3.Name = "txtPrice3";
			this.txtPrice3.AcceptsNegativeSignal = false;
			this.txtPrice3.WidthRequest = 80;
			this.table1.Add (this.txtPrice3);
			global::Gtk.Table.TableChild w97 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPrice3]));
			w97.TopAttach = ((uint)(2));
			w97.BottomAttach = ((uint)(3));
			w97.LeftAttach = ((uint)(3));
			w97.RightAttach = ((uint)(4));
			w97.XOptions = ((global::Gtk.AttachOptions)(4));
			w97.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPrice4 = new XRest.EntryXD();
			this.txtPrice4.HasFrame = true;
			this.txtPrice4.Events = ((global::Gdk.EventMask)(256));
			this.txtPrice4.Name = "txtPrice4";
			this.txtPrice4.AcceptsNegativeSignal = false;
			this.txtPrice4.WidthRequest = 80;
			this.table1.Add (this.txtPrice4);
			global::Gtk.Table.TableChild w98 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPrice4]));
			w98.TopAttach = ((uint)(3));
			w98.BottomAttach = ((uint)(4));
			w98.LeftAttach = ((uint)(3));
			w98.RightAttach = ((uint)(4));
			w98.XOptions = ((global::Gtk.AttachOptions)(4));
			w98.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPrice5 = new XRest.EntryXD();
			this.txtPrice5.HasFrame = true;
			this.txtPrice5.Events = ((global::Gdk.EventMask)(256));
			this.txtPrice5.Name = "txtPrice5";
			this.txtPrice5.AcceptsNegativeSignal = false;
			this.txtPrice5.WidthRequest = 80;
			this.table1.Add (this.txtPrice5);
			global::Gtk.Table.TableChild w99 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPrice5]));
			w99.TopAttach = ((uint)(4));
			w99.BottomAttach = ((uint)(5));
			w99.LeftAttach = ((uint)(3));
			w99.RightAttach = ((uint)(4));
			w99.XOptions = ((global::Gtk.AttachOptions)(4));
			w99.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPurchasePrice = new XRest.EntryXD();
			this.txtPurchasePrice.HasFrame = true;
			this.txtPurchasePrice.Events = ((global::Gdk.EventMask)(256));
			this.txtPurchasePrice.Name = "txtPurchasePrice";
			this.txtPurchasePrice.AcceptsNegativeSignal = false;
			this.txtPurchasePrice.WidthRequest = 80;
			this.table1.Add (this.txtPurchasePrice);
			global::Gtk.Table.TableChild w100 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPurchasePrice]));
			w100.TopAttach = ((uint)(5));
			w100.BottomAttach = ((uint)(6));
			w100.LeftAttach = ((uint)(1));
			w100.RightAttach = ((uint)(2));
			w100.XOptions = ((global::Gtk.AttachOptions)(4));
			w100.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtPurchasePriceNoTax = new XRest.EntryXD();
			this.txtPurchasePriceNoTax.HasFrame = true;
			this.txtPurchasePriceNoTax.Events = ((global::Gdk.EventMask)(256));
			this.txtPurchasePriceNoTax.Name = "txtPurchasePriceNoTax";
			this.txtPurchasePriceNoTax.AcceptsNegativeSignal = false;
			this.txtPurchasePriceNoTax.WidthRequest = 80;
			this.table1.Add (this.txtPurchasePriceNoTax);
			global::Gtk.Table.TableChild w101 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPurchasePriceNoTax]));
			w101.TopAttach = ((uint)(5));
			w101.BottomAttach = ((uint)(6));
			w101.LeftAttach = ((uint)(3));
			w101.RightAttach = ((uint)(4));
			w101.XOptions = ((global::Gtk.AttachOptions)(4));
			w101.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtRetailPrice1 = new XRest.EntryXD();
			this.txtRetailPrice1.HasFrame = true;
			this.txtRetailPrice1.Events = ((global::Gdk.EventMask)(256));
			this.txtRetailPrice1.Name = "txtRetailPrice1";
			this.txtRetailPrice1.AcceptsNegativeSignal = false;
			this.txtRetailPrice1.WidthRequest = 80;
			this.table1.Add (this.txtRetailPrice1);
			global::Gtk.Table.TableChild w102 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtRetailPrice1]));
			w102.LeftAttach = ((uint)(1));
			w102.RightAttach = ((uint)(2));
			w102.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtRetailPrice2 = new XRest.EntryXD();
			this.txtRetailPrice2.HasFrame = true;
			this.txtRetailPrice2.Events = ((global::Gdk.EventMask)(256));
			this.txtRetailPrice2.Name = "txtRetailPrice2";
			this.txtRetailPrice2.AcceptsNegativeSignal = false;
			this.txtRetailPrice2.WidthRequest = 80;
			this.table1.Add (this.txtRetailPrice2);
			global::Gtk.Table.TableChild w103 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtRetailPrice2]));
			w103.TopAttach = ((uint)(1));
			w103.BottomAttach = ((uint)(2));
			w103.LeftAttach = ((uint)(1));
			w103.RightAttach = ((uint)(2));
			w103.XOptions = ((global::Gtk.AttachOptions)(4));
			w103.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtRetailPrice3 = new XRest.EntryXD();
			this.txtRetailPrice3.HasFrame = true;
			this.txtRetailPrice3.Events = ((global::Gdk.EventMask)(256));
			this.txtRetailPrice3.Name = "txtRetailPrice3";
			this.txtRetailPrice3.AcceptsNegativeSignal = false;
			this.txtRetailPrice3.WidthRequest = 80;
			this.table1.Add (this.txtRetailPrice3);
			global::Gtk.Table.TableChild w104 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtRetailPrice3]));
			w104.TopAttach = ((uint)(2));
			w104.BottomAttach = ((uint)(3));
			w104.LeftAttach = ((uint)(1));
			w104.RightAttach = ((uint)(2));
			w104.XOptions = ((global::Gtk.AttachOptions)(4));
			w104.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtRetailPrice4 = new XRest.EntryXD();
			this.txtRetailPrice4.HasFrame = true;
			this.txtRetailPrice4.Events = ((global::Gdk.EventMask)(256));
			this.txtRetailPrice4.Name = "txtRetailPrice4";
			this.txtRetailPrice4.AcceptsNegativeSignal = false;
			this.txtRetailPrice4.WidthRequest = 80;
			this.table1.Add (this.txtRetailPrice4);
			global::Gtk.Table.TableChild w105 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtRetailPrice4]));
			w105.TopAttach = ((uint)(3));
			w105.BottomAttach = ((uint)(4));
			w105.LeftAttach = ((uint)(1));
			w105.RightAttach = ((uint)(2));
			w105.XOptions = ((global::Gtk.AttachOptions)(4));
			w105.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.txtRetailPrice5 = new XRest.EntryXD();
			this.txtRetailPrice5.HasFrame = true;
			this.txtRetailPrice5.Events = ((global::Gdk.EventMask)(256));
			this.txtRetailPrice5.Name = "txtRetailPrice5";
			this.txtRetailPrice5.AcceptsNegativeSignal = false;
			this.txtRetailPrice5.WidthRequest = 80;
			this.table1.Add (this.txtRetailPrice5);
			global::Gtk.Table.TableChild w106 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtRetailPrice5]));
			w106.TopAttach = ((uint)(4));
			w106.BottomAttach = ((uint)(5));
			w106.LeftAttach = ((uint)(1));
			w106.RightAttach = ((uint)(2));
			w106.XOptions = ((global::Gtk.AttachOptions)(4));
			w106.YOptions = ((global::Gtk.AttachOptions)(4));
			// Container child table1.Gtk.Table+TableChild
			this.labelPercentageMargin1 = new global::Gtk.Label ();
			this.labelPercentageMargin1.WidthRequest = 50;
			this.labelPercentageMargin1.Name = "labelPercentageMargin1";
			this.labelPercentageMargin1.Xalign = 0F;
			// The margin captions append " N:" to translation 14297. Margin N shares row N-1 with
			// retail price N and price N.
			this.labelPercentageMargin1.LabelProp = string.Format (Language.Translate (14297)+" 1:", new object [0]);
			this.table1.Add (this.labelPercentageMargin1);
			global::Gtk.Table.TableChild w221 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPercentageMargin1]));
			w221.LeftAttach = ((uint)(4));
			w221.RightAttach = ((uint)(5));
			// Container child table1.Gtk.Table+TableChild
			this.txtPercentageMargin1 = new XRest.EntryXD ();
			this.txtPercentageMargin1.HasFrame = true;
			this.txtPercentageMargin1.Events = ((global::Gdk.EventMask)(256));
			this.txtPercentageMargin1.Name = "txtPercentageMargin1";
			this.txtPercentageMargin1.AcceptsNegativeSignal = false;
			this.txtPercentageMargin1.WidthRequest = 80;
			this.table1.Add (this.txtPercentageMargin1);
			global::Gtk.Table.TableChild w222 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPercentageMargin1]));
			w222.LeftAttach = ((uint)(5));
			w222.RightAttach = ((uint)(6));
			// Container child table1.Gtk.Table+TableChild
			this.labelPercentageMargin2 = new global::Gtk.Label ();
			this.labelPercentageMargin2.WidthRequest = 50;
			this.labelPercentageMargin2.Name = "labelPercentageMargin2";
			this.labelPercentageMargin2.Xalign = 0F;
			this.labelPercentageMargin2.LabelProp = string.Format (Language.Translate (14297)+" 2:", new object [0]);
			this.table1.Add (this.labelPercentageMargin2);
			global::Gtk.Table.TableChild w223 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPercentageMargin2]));
			w223.TopAttach = ((uint)(1));
			w223.BottomAttach = ((uint)(2));
			w223.LeftAttach = ((uint)(4));
			w223.RightAttach = ((uint)(5));
			// Container child table1.Gtk.Table+TableChild
			this.txtPercentageMargin2 = new XRest.EntryXD ();
			this.txtPercentageMargin2.HasFrame = true;
			this.txtPercentageMargin2.Events = ((global::Gdk.EventMask)(256));
			this.txtPercentageMargin2.Name = "txtPercentageMargin2";
			this.txtPercentageMargin2.AcceptsNegativeSignal = false;
			this.txtPercentageMargin2.WidthRequest = 80;
			this.table1.Add (this.txtPercentageMargin2);
			global::Gtk.Table.TableChild w224 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPercentageMargin2]));
			w224.TopAttach = ((uint)(1));
			w224.BottomAttach = ((uint)(2));
			w224.LeftAttach = ((uint)(5));
			w224.RightAttach = ((uint)(6));
			// Container child table1.Gtk.Table+TableChild
			this.labelPercentageMargin3 = new global::Gtk.Label ();
			this.labelPercentageMargin3.WidthRequest = 50;
			this.labelPercentageMargin3.Name = "labelPercentageMargin3";
			this.labelPercentageMargin3.Xalign = 0F;
			this.labelPercentageMargin3.LabelProp = string.Format (Language.Translate (14297)+" 3:", new object [0]);
			this.table1.Add (this.labelPercentageMargin3);
			global::Gtk.Table.TableChild w225 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPercentageMargin3]));
			w225.TopAttach = ((uint)(2));
			w225.BottomAttach = ((uint)(3));
			w225.LeftAttach = ((uint)(4));
			w225.RightAttach = ((uint)(5));
			// Container child table1.Gtk.Table+TableChild
			this.txtPercentageMargin3 = new XRest.EntryXD ();
			this.txtPercentageMargin3.HasFrame = true;
			this.txtPercentageMargin3.Events = ((global::Gdk.EventMask)(256));
			this.txtPercentageMargin3.Name = "txtPercentageMargin3";
			this.txtPercentageMargin3.AcceptsNegativeSignal = false;
			this.txtPercentageMargin3.WidthRequest = 80;
			this.table1.Add (this.txtPercentageMargin3);
			global::Gtk.Table.TableChild w226 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPercentageMargin3]));
			w226.TopAttach = ((uint)(2));
			w226.BottomAttach = ((uint)(3));
			w226.LeftAttach = ((uint)(5));
			w226.RightAttach = ((uint)(6));
			// Container child table1.Gtk.Table+TableChild
			this.labelPercentageMargin4 = new global::Gtk.Label ();
			this.labelPercentageMargin4.WidthRequest = 50;
			this.labelPercentageMargin4.Name = "labelPercentageMargin4";
			this.labelPercentageMargin4.Xalign = 0F;
			this.labelPercentageMargin4.LabelProp = string.Format (Language.Translate (14297)+" 4:", new object [0]);
			this.table1.Add (this.labelPercentageMargin4);
			global::Gtk.Table.TableChild w227 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPercentageMargin4]));
			w227.TopAttach = ((uint)(3));
			w227.BottomAttach = ((uint)(4));
			w227.LeftAttach = ((uint)(4));
			w227.RightAttach = ((uint)(5));
			// Container child table1.Gtk.Table+TableChild
			this.txtPercentageMargin4 = new XRest.EntryXD ();
			this.txtPercentageMargin4.HasFrame = true;
			this.txtPercentageMargin4.Events = ((global::Gdk.EventMask)(256));
			this.txtPercentageMargin4.Name = "txtPercentageMargin4";
			this.txtPercentageMargin4.AcceptsNegativeSignal = false;
			this.txtPercentageMargin4.WidthRequest = 80;
			this.table1.Add (this.txtPercentageMargin4);
			global::Gtk.Table.TableChild w228 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPercentageMargin4]));
			w228.TopAttach = ((uint)(3));
			w228.BottomAttach = ((uint)(4));
			w228.LeftAttach = ((uint)(5));
			w228.RightAttach = ((uint)(6));
			// Container child table1.Gtk.Table+TableChild
			this.labelPercentageMargin5 = new global::Gtk.Label ();
			this.labelPercentageMargin5.WidthRequest = 50;
			this.labelPercentageMargin5.Name = "labelPercentageMargin5";
			this.labelPercentageMargin5.Xalign = 0F;
			this.labelPercentageMargin5.LabelProp = string.Format (Language.Translate (14297)+" 5:", new object [0]);
			this.table1.Add (this.labelPercentageMargin5);
			global::Gtk.Table.TableChild w229 = ((global::Gtk.Table.TableChild)(this.table1 [this.labelPercentageMargin5]));
			w229.TopAttach = ((uint)(4));
			w229.BottomAttach = ((uint)(5));
			w229.LeftAttach = ((uint)(4));
			w229.RightAttach = ((uint)(5));
			// Container child table1.Gtk.Table+TableChild
			this.txtPercentageMargin5 = new XRest.EntryXD ();
			this.txtPercentageMargin5.HasFrame = true;
			this.txtPercentageMargin5.Events = ((global::Gdk.EventMask)(256));
			this.txtPercentageMargin5.Name = "txtPercentageMargin5";
			this.txtPercentageMargin5.AcceptsNegativeSignal = false;
			this.txtPercentageMargin5.WidthRequest = 80;
			this.table1.Add (this.txtPercentageMargin5);
			global::Gtk.Table.TableChild w230 = ((global::Gtk.Table.TableChild)(this.table1 [this.txtPercentageMargin5]));
			w230.TopAttach = ((uint)(4));
			w230.BottomAttach = ((uint)(5));
			w230.LeftAttach = ((uint)(5));
			w230.RightAttach = ((uint)(6));
			// The price table becomes the first tab of notebook1.
			this.notebook1.AddNewTab (Language.Translate (4160), null, this.table1);
			// Container child notebook1.Gtk.Notebook+NotebookChild
			this.hbExtfFilld = new Gtk.HBox ();
			this.vbExtrFldLeft = new Gtk.VBox ();
			this.vbExtrFldRight = new Gtk.VBox ();
			// The loop builds ten name and content pairs. Indices 0 to 4 go to the left column and
			// 5 to 9 to the right, and a caption row is inserted before indices 0 and 5. For
			// example, i = 7 gives the label "8", widgets named extraFildName7 and
			// extraFildContent7, in the right column.
			for (int i = 0; i < 10; i++) {
				// The caption row starts with a 15-pixel blank label so its captions line up over
				// the entries, past the 15-pixel number labels of the data rows.
				if (i == 0 || i == 5) {
					Gtk.HBox hbLabels = new Gtk.HBox ();
					Gtk.Label lblEmpty = new Gtk.Label ("");
					lblEmpty.WidthRequest = 15;
					hbLabels.PackStart (lblEmpty);
					Gtk.Label lblGlobal = new Gtk.Label (Language.Translate (14401));
					hbLabels.PackStart (lblGlobal);
					Gtk.Label lblAll = new Gtk.Label (Language.Translate (14402));
					hbLabels.PackStart (lblAll);
					if (i > 4) {
						this.vbExtrFldRight.Add (hbLabels);
					} else {
						this.vbExtrFldLeft.Add (hbLabels);
					}
				}
				Gtk.HBox hbData = new Gtk.HBox ();
				hbData.Spacing = 6;
				Gtk.Label lblText = new Gtk.Label ((i + 1).ToString ());
				lblText.WidthRequest = 15;
				hbData.PackStart (lblText);
				EntryXD txtExtraFieldName = new EntryXD ();
				// The widget names carry the zero-based index, so code finding these entries by
				// name uses 0 to 9, while the visible numbers run 1 to 10.
				txtExtraFieldName.Name = "extraFildName" + i.ToString();
				txtExtraFieldName.FocusInEvent += new FocusInEventHandler (this.ActivateKeyboard);
				txtExtraFieldName.WidthRequest = 118;
				// The name entry's base colour is set through ModifyBase and the content entry's
				// through EntryXD.BackgroundColor, both with the same RGB 93, 185, 226.
				txtExtraFieldName.ModifyBase(Gtk.StateType.Normal,new Gdk.Color(93,185,226));
				hbData.PackStart (txtExtraFieldName);
				EntryXD txtExtraFieldContent = new EntryXD ();
				txtExtraFieldContent.Name = "extraFildContent"+i.ToString();
				txtExtraFieldContent.FocusInEvent += new FocusInEventHandler (this.ActivateKeyboard);
				txtExtraFieldContent.WidthRequest = 117;
				txtExtraFieldContent.BackgroundColor = new Gdk.Color(93,185,226);
				hbData.PackStart (txtExtraFieldContent);
				if (i > 4) {
					this.vbExtrFldRight.Add (hbData);
				} else {
					this.vbExtrFldLeft.Add (hbData);
				}
			}
			this.hbExtfFilld.PackStart (this.vbExtrFldLeft);
			this.hbExtfFilld.PackStart (this.vbExtrFldRight);
			// The extra-fields page is the second tab of notebook1. hbox7 then receives notebook1
			// with Add's defaults, so it can expand.
			this.notebook1.AddNewTab (Language.Translate (14400), null, this.hbExtfFilld);
			this.hbox7.Add (this.notebook1);
			// Container child hbox7.Gtk.Box+BoxChild
			this.notebook2 = new XRest.NotebookXD();
			this.notebook2.CanFocus = true;
			this.notebook2.Name = "notebook2";
			// Container child notebook2.Gtk.Notebook+NotebookChild
			this.vbox6 = new Gtk.VBox();
			this.vbox6.Name = "vbox6";
            
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonDiscontinued = new global::Gtk.CheckButton();
			this.checkButtonDiscontinued.CanFocus = true;
			// The widget name is checkButtonInactive, so a lookup by name has to use that string,
			// not the field's name.
			this.checkButtonDiscontinued.Name = "checkButtonInactive";
			this.checkButtonDiscontinued.Label = string.Format (Language.Translate (20190), new object[0]);
			// Container child checkButtonInactive.Gtk.Container+ContainerChild
			this.checkButtonDiscontinued.DrawIndicator = true;
			this.checkButtonDiscontinued.UseUnderline = true;
			this.vbox6.Add(this.checkButtonDiscontinued);
			global::Gtk.Box.BoxChild w110 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.checkButtonDiscontinued]));
			w110.PackType = ((global::Gtk.PackType)(0));
			w110.Position = 0;
			w110.Expand = false;
			w110.Fill = false;
			// Padding 1 adds a pixel above and below each flag in vbox6.
			w110.Padding = ((uint)(1));
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonRequiresQuantity = new global::Gtk.CheckButton();
			this.checkButtonRequiresQuantity.CanFocus = true;
			this.checkButtonRequiresQuantity.Name = "checkButtonRequiresQuantity";
			this.checkButtonRequiresQuantity.Label = string.Format (Language.Translate (4154), new object[0]);
			// Container child checkButtonRequiresQuantity.Gtk.Container+ContainerChild
			this.checkButtonRequiresQuantity.DrawIndicator = true;
			this.checkButtonRequiresQuantity.UseUnderline = true;
			this.vbox6.Add(this.checkButtonRequiresQuantity);
			global::Gtk.Box.BoxChild w111 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.checkButtonRequiresQuantity]));
			w111.PackType = ((global::Gtk.PackType)(0));
			w111.Position = 1;
			w111.Expand = false;
			w111.Fill = false;
			w111.Padding = ((uint)(1));
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonAskingPrice = new global::Gtk.CheckButton();
			this.checkButtonAskingPrice.CanFocus = true;
			this.checkButtonAskingPrice.Name = "checkButtonAskingPrice";
			this.checkButtonAskingPrice.Label = string.Format (Language.Translate (36456), new object[0]);
			// Asking price starts checked, as do the two grouping flags below. Service tax starts
			// unchecked.
			this.checkButtonAskingPrice.Active = true;
			// Container child checkButtonAskingPrice.Gtk.Container+ContainerChild
			this.checkButtonAskingPrice.DrawIndicator = true;
			this.checkButtonAskingPrice.UseUnderline = true;
			this.vbox6.Add(this.checkButtonAskingPrice);
			global::Gtk.Box.BoxChild w112 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.checkButtonAskingPrice]));
			w112.PackType = ((global::Gtk.PackType)(0));
			w112.Position = 2;
			w112.Expand = false;
			w112.Fill = false;
			w112.Padding = ((uint)(1));
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonQuantityFromBalance = new global::Gtk.CheckButton();
			this.checkButtonQuantityFromBalance.CanFocus = true;
			this.checkButtonQuantityFromBalance.Name = "checkButtonQuantityFromBalance";
			this.checkButtonQuantityFromBalance.Label = string.Format (Language.Translate (30673), new object[0]);
			// Container child checkButtonQuantityFromBalance.Gtk.Container+ContainerChild
			this.checkButtonQuantityFromBalance.DrawIndicator = true;
			this.checkButtonQuantityFromBalance.UseUnderline = true;
			this.vbox6.Add(this.checkButtonQuantityFromBalance);
			global::Gtk.Box.BoxChild w113 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.checkButtonQuantityFromBalance]));
			w113.PackType = ((global::Gtk.PackType)(0));
			w113.Position = 3;
			w113.Expand = false;
			w113.Fill = false;
			w113.Padding = ((uint)(1));
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonGroup = new global::Gtk.CheckButton();
			this.checkButtonGroup.CanFocus = true;
			this.checkButtonGroup.Name = "checkButtonGroup";
			this.checkButtonGroup.Label = string.Format (Language.Translate (38307), new object[0]);
			this.checkButtonGroup.Active = true;
			// Container child checkButtonGroup.Gtk.Container+ContainerChild
			this.checkButtonGroup.DrawIndicator = true;
			this.checkButtonGroup.UseUnderline = true;
			this.vbox6.Add(this.checkButtonGroup);
			global::Gtk.Box.BoxChild w114 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.checkButtonGroup]));
			w114.PackType = ((global::Gtk.PackType)(0));
			w114.Position = 4;
			w114.Expand = false;
			w114.Fill = false;
			w114.Padding = ((uint)(1));
			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.checkButtonGroupOnAccount = new global::Gtk.CheckButton();
			this.checkButtonGroupOnAccount.CanFocus = true;
			this.checkButtonGroupOnAccount.Name = "checkButtonGroup";
			this.checkButtonGroupOnAccount.Label = string.Format (Language.Translate (38308), new object[0]);
			this.checkButtonGroupOnAccount.Active = true;
			this.checkButtonGroupOnAccount.DrawIndicator = true;
			this.checkButtonGroupOnAccount.UseUnderline = true;
			this.vbox6.Add (this.checkButtonGroupOnAccount);
			global::Gtk.Box.BoxChild w42232 = ((global::Gtk.Box.BoxChild)(this.vbox6 [this.checkButtonGroupOnAccount]));
			w42232.PackType = ((global::Gtk.PackType)(0));
			w42232.Position = 5;
			w42232.Expand = false;
			w42232.Fill = false;
			w42232.Padding = ((uint)(1));
			// Service Tax
			this.chkServiceTax = new global::Gtk.CheckButton ();
			this.chkServiceTax.CanFocus = true;
			this.chkServiceTax.Name = "chkServiceTax";
			this.chkServiceTax.Label = Language.Translate (6010);
			this.chkServiceTax.Active = false;
			this.chkServiceTax.DrawIndicator = true;
			this.chkServiceTax.UseUnderline = true;
			this.vbox6.Add (this.chkServiceTax);
			global::Gtk.Box.BoxChild w4224 = ((global::Gtk.Box.BoxChild)(this.vbox6 [this.chkServiceTax]));
			w4224.PackType = ((global::Gtk.PackType)(0));
			w4224.Position = 6;
			w4224.Expand = false;
			w4224.Fill = false;
			w4224.Padding = ((uint)(1));


			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.chkNotMinConsumption = new global::Gtk.CheckButton();
			this.chkNotMinConsumption.CanFocus = true;
			this.chkNotMinConsumption.Name = "chkNotMinConsumption";
			this.chkNotMinConsumption.Label = string.Format (Language.Translate (12289), new object[0]);
			this.chkNotMinConsumption.DrawIndicator = true;
			this.chkNotMinConsumption.UseUnderline = true;
			this.vbox6.Add(this.chkNotMinConsumption);
			global::Gtk.Box.BoxChild CurrentChild111 = ((global::Gtk.Box.BoxChild)(this.vbox6[this.chkNotMinConsumption]));
			CurrentChild111.PackType = ((global::Gtk.PackType)(0));
			CurrentChild111.Position = 7;
			CurrentChild111.Expand = false;
			CurrentChild111.Fill = false;
			CurrentChild111.Padding = ((uint)(1));

			// Container child vbox6.Gtk.Notebook+NotebookChild
			this.chkIsResource = new global::Gtk.CheckButton();
			this.chkIsResource.CanFocus = true;
			this.chkIsResource.Name = "chkIsResource";
			this.chkIsResource.Label = string.Format (Language.Translate (20439), new object[0]);
			this.chkIsResource.DrawIndicator = true;
			this.chkIsResource.UseUnderline = true;
			this.vbox6.Add(this.chkIsResource);
			global::Gtk.Box.BoxChild CurrentChildIsResource = ((global::Gtk.Box.BoxChild)(this.vbox6[this.chkIsResource]));
			CurrentChildIsResource.PackType = ((global::Gtk.PackType)(0));
			CurrentChildIsResource.Position = 8;
			CurrentChildIsResource.Expand = false;
			CurrentChildIsResource.Fill = false;
			CurrentChildIsResource.Padding = ((uint)(1));


			// The flags page is the first tab of notebook2.
			this.notebook2.AddNewTab(Language.Translate(4097), null, vbox6);

			// Every visibility row pairs a fixed caption, which is not a translation key, with a
			// text combo. FamiX, AutoPLU, Delivery, Orders/X64, online shop and digital menu list
			// the 38237, 22 and 23 texts at indices 0, 1 and 2.
			var notebook2_Item2_vbox = new Gtk.VBox ();
			var hbox = new Gtk.HBox ();
			this.labelVisibleOnFamiX = new Gtk.Label ("FAMIX: ");
			this.labelVisibleOnFamiX.Xalign = 0;
			this.labelVisibleOnFamiX.WidthRequest = 100;
			this.comboVisibleOnFamiX = Gtk.ComboBox.NewText ();
			this.comboVisibleOnFamiX.WidthRequest = 150;
            this.comboVisibleOnFamiX.AppendText(Language.Translate(38237));
            this.comboVisibleOnFamiX.AppendText(Language.Translate(22));
			this.comboVisibleOnFamiX.AppendText (Language.Translate (23));
			hbox.PackStart (this.labelVisibleOnFamiX, false, false, 6);
			hbox.PackStart (this.comboVisibleOnFamiX, false, true, 6);
			notebook2_Item2_vbox.PackStart (hbox, false, false, 3);

            var hboxFamilyFN = new Gtk.HBox();
            this.labelVisibleOnFamiN = new Gtk.Label("FAMIN: ");
            this.labelVisibleOnFamiN.Xalign = 0;
            this.labelVisibleOnFamiN.WidthRequest = 100;
            // The FamiN combo lists only the 22 and 23 texts. Index 0 here therefore matches index
            // 1 of the other visibility combos, and code reading it needs a different mapping.
            this.comboVisibleOnFamiN = Gtk.ComboBox.NewText();
            this.comboVisibleOnFamiN.WidthRequest = 150;
            this.comboVisibleOnFamiN.AppendText(Language.Translate(22));
            this.comboVisibleOnFamiN.AppendText(Language.Translate(23));
            hboxFamilyFN.PackStart(this.labelVisibleOnFamiN, false, false, 6);
            hboxFamilyFN.PackStart(this.comboVisibleOnFamiN, false, true, 6);
            notebook2_Item2_vbox.PackStart(hboxFamilyFN, false, false, 3);

            /* Hbox with combo do Auto PLU */
            var hboxAutoPLU = new Gtk.HBox();
			this.labelVisibleOnAutoPLU = new Gtk.Label ("AutoPLU: ");
			this.labelVisibleOnAutoPLU.Xalign = 0;
			this.labelVisibleOnAutoPLU.WidthRequest = 100;
			this.comboVisibleOnAutoPLU = Gtk.ComboBox.NewText ();
			this.comboVisibleOnAutoPLU.WidthRequest = 150;
			this.comboVisibleOnAutoPLU.AppendText (Language.Translate (38237));
			this.comboVisibleOnAutoPLU.AppendText (Language.Translate (22));
			this.comboVisibleOnAutoPLU.AppendText (Language.Translate (23));
			hboxAutoPLU.PackStart (this.labelVisibleOnAutoPLU, false, false, 6);
			hboxAutoPLU.PackStart (this.comboVisibleOnAutoPLU, false, true, 6);
			notebook2_Item2_vbox.PackStart (hboxAutoPLU, false, false, 3);
            var deliveryHbox = new Gtk.HBox();

            this.labelVisibleOnDelivery = new Gtk.Label("Delivery: ");
            this.labelVisibleOnDelivery.Xalign = 0;
            this.labelVisibleOnDelivery.WidthRequest = 100;
            this.comboVisibleOnDelivery = Gtk.ComboBox.NewText();
            this.comboVisibleOnDelivery.WidthRequest = 150;
            this.comboVisibleOnDelivery.AppendText(Language.Translate(38237));
            this.comboVisibleOnDelivery.AppendText(Language.Translate(22));
            this.comboVisibleOnDelivery.AppendText(Language.Translate(23));
            deliveryHbox.PackStart(this.labelVisibleOnDelivery, false, false, 6);
            deliveryHbox.PackStart(this.comboVisibleOnDelivery, false, true, 6);
            notebook2_Item2_vbox.PackStart(deliveryHbox, false, false, 3);
            var mobileHbox = new Gtk.HBox();

            this.labelVisibleOnMobile = new Gtk.Label("Orders/X64: ");
            this.labelVisibleOnMobile.Xalign = 0;
            this.labelVisibleOnMobile.WidthRequest = 100;
            this.comboVisibleOnMobile = Gtk.ComboBox.NewText();
            this.comboVisibleOnMobile.WidthRequest = 150;
            this.comboVisibleOnMobile.AppendText(Language.Translate(38237));
            this.comboVisibleOnMobile.AppendText(Language.Translate(22));
            this.comboVisibleOnMobile.AppendText(Language.Translate(23));
            mobileHbox.PackStart(this.labelVisibleOnMobile, false, false, 6);
            mobileHbox.PackStart(this.comboVisibleOnMobile, false, true, 6);
            notebook2_Item2_vbox.PackStart(mobileHbox, false, false, 3);
            var onlineShopHbox = new Gtk.HBox();

            this.labelVisibleOnOnlineShop = new Gtk.Label("Loja Online: ");
            this.labelVisibleOnOnlineShop.Xalign = 0;
            this.labelVisibleOnOnlineShop.WidthRequest = 100;
            this.comboVisibleOnOnlineShop = Gtk.ComboBox.NewText();
            this.comboVisibleOnOnlineShop.WidthRequest = 150;
            this.comboVisibleOnOnlineShop.AppendText(Language.Translate(38237));
            this.comboVisibleOnOnlineShop.AppendText(Language.Translate(22));
            this.comboVisibleOnOnlineShop.AppendText(Language.Translate(23));
            onlineShopHbox.PackStart(this.labelVisibleOnOnlineShop, false, false, 6);
            onlineShopHbox.PackStart(this.comboVisibleOnOnlineShop, false, true, 6);
            notebook2_Item2_vbox.PackStart(onlineShopHbox, false, false, 3);

            var digitalMenuHbox = new Gtk.HBox();

            this.labelVisibleOnDigitalMenu = new Gtk.Label("Ementa Digital: ");
            this.labelVisibleOnDigitalMenu.Xalign = 0;
            this.labelVisibleOnDigitalMenu.WidthRequest = 100;
            this.comboVisibleOnDigitalMenu = Gtk.ComboBox.NewText();
            this.comboVisibleOnDigitalMenu.WidthRequest = 150;
            this.comboVisibleOnDigitalMenu.AppendText(Language.Translate(38237));
            this.comboVisibleOnDigitalMenu.AppendText(Language.Translate(22));
            this.comboVisibleOnDigitalMenu.AppendText(Language.Translate(23));
            digitalMenuHbox.PackStart(this.labelVisibleOnDigitalMenu, false, false, 6);
            digitalMenuHbox.PackStart(this.comboVisibleOnDigitalMenu, false, true, 6);
            notebook2_Item2_vbox.PackStart(digitalMenuHbox, false, false, 3);

            // The visibility page becomes the second tab of notebook2, with translation 38238 as
            // its caption.
            this.notebook2.AddNewTab (Language.Translate (38238), null, notebook2_Item2_vbox);

            this.hbox7.Add (this.notebook2);
			// notebook2 goes to position 1 of hbox7, after notebook1, and keeps Add's expand and
			// fill defaults.
			Gtk.Box.BoxChild w116 = ((global::Gtk.Box.BoxChild)(this.hbox7 [this.notebook2]));
			w116.Position = 1;
			this.vbox3.Add (this.hbox7);
			Gtk.Box.BoxChild w117 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox7]));
			// hbox7 is end-packed at position 5 with no expansion. It sits directly above
			// notebook4 at the bottom of vbox3.
			w117.PackType = ((global::Gtk.PackType)(1));
			w117.Position = 5;
			w117.Expand = false;
			w117.Fill = false;
			// vbox3 fills position 0 of hbox2 without expanding, so the form column keeps its
			// requested width.
			this.hbox2.Add (this.vbox3);
			global::Gtk.Box.BoxChild w118 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.vbox3]));
			w118.Position = 0;
			w118.Expand = false;
			w118.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.vbox4 = new global::Gtk.VBox();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			// Container child vbox4.Gtk.Box+BoxChild
			this.notebook12 = new global::Gtk.Notebook();
			this.notebook12.CanFocus = true;
			this.notebook12.Name = "notebook12";
			this.notebook12.CurrentPage = -1;
			this.notebook12.BorderWidth = ((uint)(3));
			this.vbox4.Add(this.notebook12);
			global::Gtk.Box.BoxChild w119 = ((global::Gtk.Box.BoxChild)(this.vbox4[this.notebook12]));
			w119.Position = 0;
			w119.Expand = false;
			w119.Fill = false;
			this.hbox2.Add(this.vbox4);
			global::Gtk.Box.BoxChild w120 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.vbox4]));
			w120.Position = 1;
			// A Gtk.Viewport is what lets the ScrolledWindow scroll a plain box, which has no
			// scrolling support of its own. hbox2 goes into the viewport, and the viewport into
			// ScroolBarLarge.
			w4.Add(this.hbox2);
			this.ScroolBarLarge.Add(w4);
			// The scrolled area is packed with expand and fill true, so it takes the height of
			// vbox2 not used by the action bar.
			this.vbox2.PackStart(this.ScroolBarLarge, true, true, 0);

			// hbox42 is the action bar. Keyboard, new and duplicate sit at the left; fixed1 takes
			// the spare width; the label print, print, delete, close and save buttons follow at
			// the right.
			this.hbox42 = new global::Gtk.HBox();
			this.hbox42.Name = "hbox42";
			this.hbox42.Spacing = 6;
			// Container child hbox42.Gtk.Box+BoxChild
			this.keyboardButton = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Keyboard);
			this.keyboardButton.Name = "keyboardButton";
			// Container child keyboardButton.Gtk.Container+ContainerChild
			global::Gtk.Alignment w121 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w122 = new global::Gtk.HBox();
			w122.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w123 = new global::Gtk.Image();
			w122.Add(w123);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w125 = new global::Gtk.Label();
			w122.Add(w125);
			w121.Add(w122);
			this.hbox42.Add(this.keyboardButton);
			global::Gtk.Box.BoxChild w126 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.keyboardButton]));
			w126.Position = 0;
			w126.Expand = false;
			w126.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonNew = new XRest.XDctrButtonWT((ButtonType)XDButtonType.New);
			this.buttonNew.Name = "buttonNew";
			// Container child buttonNew.Gtk.Container+ContainerChild
			global::Gtk.Alignment w127 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w128 = new global::Gtk.HBox();
			w128.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w129 = new global::Gtk.Image();
			w129.Pixbuf = base.RenderIcon("gtk-new", global::Gtk.IconSize.Menu, "");
			w128.Add(w129);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w131 = new global::Gtk.Label();
			w131.LabelProp = string.Format("Novo", new object[0]);
			w131.UseUnderline = true;
			w128.Add(w131);
			w127.Add(w128);
			// New is disabled while GlobalVars.IsOffline is true. Delete and Save below use the
			// same rule.
			this.buttonNew.Sensitive = !GlobalVars.IsOffline;
			this.hbox42.Add(this.buttonNew);
			global::Gtk.Box.BoxChild w132 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonNew]));
			w132.Position = 1;
			w132.Expand = false;
			w132.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonDuplicate = new XRest.XDctrButtonWT((ButtonType)XDButtonType.New);
			this.buttonDuplicate.Sensitive = false;
			this.buttonDuplicate.Name = "buttonDuplicate";
			this.buttonDuplicate.Text = Language.Translate(2057);
			// Container child buttonDuplicate.Gtk.Container+ContainerChild
			global::Gtk.Alignment w133 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w134 = new global::Gtk.HBox();
			w134.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w135 = new global::Gtk.Image();
			w135.Pixbuf = base.RenderIcon("gtk-copy", global::Gtk.IconSize.Menu, "");
			w134.Add(w135);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w137 = new global::Gtk.Label();
			w137.LabelProp = string.Format("Duplicar", new object[0]);
			w137.UseUnderline = true;
			w134.Add(w137);
			w133.Add(w134);
			this.hbox42.Add(this.buttonDuplicate);
			global::Gtk.Box.BoxChild w138 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonDuplicate]));
			w138.Position = 2;
			w138.Expand = false;
			w138.Fill = false;
			//Marge no meio entre campos
			this.fixed1 = new global::Gtk.Fixed();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.hbox42.Add(this.fixed1);
			global::Gtk.Box.BoxChild w140 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.fixed1]));
			w140.Position = 3;

			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonBarcodePrint = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Printer);
			this.buttonBarcodePrint.Name = "buttonBarcodePrint";
            // The label-printing button shows translation 40533. OnButtonBarcodePrintClicked is
            // connected in the final handler block.
            this.buttonBarcodePrint.Text = Language.Translate(40533);
			// Container child buttonBarcodePrint.Gtk.Container+ContainerChild
			global::Gtk.Alignment w401 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w402 = new global::Gtk.HBox();
			w402.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w403 = new global::Gtk.Image();
			w403.Pixbuf = base.RenderIcon("gtk-print", global::Gtk.IconSize.Menu, "");
			w402.Add(w403);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w405 = new global::Gtk.Label();
			w405.LabelProp = string.Format("Etiquetas", new object[0]);
			w405.UseUnderline = true;
			w402.Add(w405);
			w401.Add(w402);
			this.hbox42.Add(this.buttonBarcodePrint);
			global::Gtk.Box.BoxChild w406 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonBarcodePrint]));
			w406.Position = 4;
			w406.Expand = false;
			w406.Fill = false;

			// Container child hbox42.Gtk.Box+BoxChild
			this.btPrintItems = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Printer);
			this.btPrintItems.Name = "btPrintItems";
			// btPrintItems takes translation 4186 as its text and sits at position 5, between
			// label printing and delete.
			this.btPrintItems.Text = Language.Translate(4186);
			// Container child btPrintItems.Gtk.Container+ContainerChild
			global::Gtk.Alignment w364 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w365 = new global::Gtk.HBox();
			w365.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w366 = new global::Gtk.Image();
			w365.Add(w366);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w368 = new global::Gtk.Label();
			w368.LabelProp = string.Format("GtkButton", new object[0]);
			w368.UseUnderline = true;
			w365.Add(w368);
			w364.Add(w365);
			this.hbox42.Add(this.btPrintItems);
			
			global::Gtk.Box.BoxChild btPrintItemsChild = ((global::Gtk.Box.BoxChild)(this.hbox42[this.btPrintItems]));
			btPrintItemsChild.Position = 5;
			btPrintItemsChild.Expand = false;
			btPrintItemsChild.Fill = false;


			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonDelete = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Delete);
			this.buttonDelete.Sensitive = false;
			this.buttonDelete.Name = "buttonDelete";
			// Container child buttonDelete.Gtk.Container+ContainerChild
			global::Gtk.Alignment w141 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w142 = new global::Gtk.HBox();
			w142.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w143 = new global::Gtk.Image();
			w143.Pixbuf = base.RenderIcon("gtk-delete", global::Gtk.IconSize.Menu, "");
			w142.Add(w143);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w145 = new global::Gtk.Label();
			w145.LabelProp = string.Format("Eliminar", new object[0]);
			w145.UseUnderline = true;
			w142.Add(w145);
			w141.Add(w142);
			// Sensitive was set false just above and is reassigned here from IsOffline. The second
			// assignment is the one that holds, so Delete starts enabled whenever the program is
			// online.
			this.buttonDelete.Sensitive = !GlobalVars.IsOffline;
			this.hbox42.Add(this.buttonDelete);
			global::Gtk.Box.BoxChild w146 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonDelete]));
			w146.Position = 6;
			w146.Expand = false;
			w146.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonClose = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Exit);
			this.buttonClose.Name = "buttonClose";
			// Container child buttonClose.Gtk.Container+ContainerChild
			global::Gtk.Alignment w147 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w148 = new global::Gtk.HBox();
			w148.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w149 = new global::Gtk.Image();
			w148.Add(w149);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w151 = new global::Gtk.Label();
			w151.LabelProp = string.Format("Fechar", new object[0]);
			w151.UseUnderline = true;
			w148.Add(w151);
			w147.Add(w148);
			this.hbox42.Add(this.buttonClose);
			global::Gtk.Box.BoxChild w152 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonClose]));
			w152.Position = 7;
			w152.Expand = false;
			w152.Fill = false;
			// Container child hbox42.Gtk.Box+BoxChild
			this.buttonSave = new XRest.XDctrButtonWT((ButtonType)XDButtonType.Save);
			this.buttonSave.Name = "buttonSave";
			// Container child buttonSave.Gtk.Container+ContainerChild
			global::Gtk.Alignment w153 = new global::Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w154 = new global::Gtk.HBox();
			w154.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w155 = new global::Gtk.Image();
			w155.Pixbuf = base.RenderIcon("gtk-save", global::Gtk.IconSize.Menu, "");
			w154.Add(w155);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w157 = new global::Gtk.Label();
			w157.LabelProp = string.Format(Language.Translate(31), new object[0]);
			w157.UseUnderline = true;
			w154.Add(w157);
			w153.Add(w154);
			// Save follows the same offline rule as New and Delete and sits last, at position 8 of
			// the bar.
			this.buttonSave.Sensitive = !GlobalVars.IsOffline;
			this.hbox42.Add(this.buttonSave);
			global::Gtk.Box.BoxChild w158 = ((global::Gtk.Box.BoxChild)(this.hbox42[this.buttonSave]));
			w158.Position = 8;
			w158.Expand = false;
			w158.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.vbox2.PackEnd(this.hbox42, true, false, 0);
			global::Gtk.Box.BoxChild w159 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox42]));
			w159.Position = 1;
			w159.Expand = false;
			w159.Fill = false;

			// vbox2 is put into fix at the top-left corner only now, after the whole tree is
			// assembled under it.
			this.fix.Put (this.vbox2, 0, 0);
			// ShowAll makes visible every widget in the tree under fix. Widgets that were created
			// but not packed, such as rows or tabs skipped by a license or country condition, are
			// outside this tree and stay unshown.
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.Show();
			// These handlers are connected after Show. Text or selections set while building do
			// not reach them; later loading of values into these widgets does.
			this.txtKeyId.Changed += new System.EventHandler(this.OnTxtKeyIdChanged);
			this.txtKeyId.FocusOutEvent += new FocusOutEventHandler(this.OnTxtKeyIdFocusOutEvent);
			this.txtKeyId.KeyReleaseEvent += new KeyReleaseEventHandler(this.OnTxtKeyIdKeyReleaseEvent);
			this.button322.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButton322Clicked);
			// The alternative-barcode button gets its handler whether or not it was packed into
			// hbox3 earlier.
			this.buttonCodBarAlter.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCodBarAlterClicked);
			this.buttonGenEAN13.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonGenEAN13Clicked);
			this.cmbTax.Changed += new System.EventHandler(this.OnCmbTaxChanged);
			this.buttonSearchImage.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonSearchImageClicked);
			this.buttonSearchVideo.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonSearchVideoClicked);
			this.buttonNew.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonNewClicked);
			this.buttonDuplicate.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDuplicateClicked);
			this.buttonBarcodePrint.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonBarcodePrintClicked);
			this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDeleteClicked);
			this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCloseClicked);
			this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonSaveClicked);
			// The five margin entries share one focus-out handler and one key-release handler.
			// Those handlers receive the particular entry as their sender argument.
			this.txtPercentageMargin1.FocusOutEvent += new FocusOutEventHandler (this.HandlerPercentageFocusOutEvent);
			this.txtPercentageMargin2.FocusOutEvent += new FocusOutEventHandler (this.HandlerPercentageFocusOutEvent);
			this.txtPercentageMargin3.FocusOutEvent += new FocusOutEventHandler (this.HandlerPercentageFocusOutEvent);
			this.txtPercentageMargin4.FocusOutEvent += new FocusOutEventHandler (this.HandlerPercentageFocusOutEvent);
			this.txtPercentageMargin5.FocusOutEvent += new FocusOutEventHandler (this.HandlerPercentageFocusOutEvent);
			this.txtPercentageMargin1.KeyReleaseEvent += new KeyReleaseEventHandler (this.HandlerPercentageKeyReleaseEvent);
			this.txtPercentageMargin2.KeyReleaseEvent += new KeyReleaseEventHandler (this.HandlerPercentageKeyReleaseEvent);
			this.txtPercentageMargin3.KeyReleaseEvent += new KeyReleaseEventHandler (this.HandlerPercentageKeyReleaseEvent);
			this.txtPercentageMargin4.KeyReleaseEvent += new KeyReleaseEventHandler (this.HandlerPercentageKeyReleaseEvent);
			this.txtPercentageMargin5.KeyReleaseEvent += new KeyReleaseEventHandler (this.HandlerPercentageKeyReleaseEvent);
		}


		#endregion

	}
}
