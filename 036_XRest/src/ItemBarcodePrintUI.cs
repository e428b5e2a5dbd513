/*
 * Shows a modal label-printing dialog that collects an item key range, a barcode range, an item
 * group picked from a tree, an alternative-barcodes flag and a copy count. It turns these into one
 * SQL query and sends the matching rows to the barcode label printer. The constructor builds the
 * widgets, fills the group tree and wires the events. The print handler reads the tree's selected
 * node, which is mapped to a group id through a flat list keyed by each node's hash code. Focus
 * events remember the last text field so the keyboard button can edit it.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using Gdk;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.GC.Widgets;
using HollyLibrary;


namespace XRest
{
    /// <summary>
    /// A top-level window set up as a modal child of the caller. Apart from the widgets, its state
    /// is the last focused field and the group lookup data built by LoadTree.
    /// </summary>
    public class ItemBarcodePrintUI : Gtk.Window
    {
        /// <summary>
        /// Fixed container that fills the window and carries the skin background; vbox2 is placed
        /// in it at offset 10,10.
        /// </summary>
        private Gtk.Fixed fix;
        private Gtk.VBox vbox2;
        private NotebookXD notebook1;
        private Gtk.VBox vbox3;
        private Gtk.HBox hbox2;
        private Gtk.Label lblItemIni;
        /// <summary>
        /// Start of the item key range. The Enter handler and the print handler both copy it into
        /// the end field when that field is blank.
        /// </summary>
        private Gtk.Entry txtItemIni;
        private XDctrButtonWT button322;
        private Gtk.Label labelItemEnd;
        private Gtk.Entry txtItemEnd;
        private XDctrButtonWT button323;
        private Gtk.HBox hbox7;
        private Gtk.Label lblItemIni1;
        /// <summary>
        /// Start of the barcode range; pressing Enter copies it into a blank end field and moves
        /// focus there.
        /// </summary>
        private Gtk.Entry txtCodBarIni;
        private Gtk.Label labelItemEnd1;
        private Gtk.Entry txtCodBarEnd;
        private Gtk.HBox hbox3;
        private Gtk.Label lblGroupIni;
        private XDCtrMulticombobox cmbItemGroupIni;
        private Gtk.Fixed fixed4;
        /// <summary>
        /// When checked, the print query also returns one row per ItemsBarcodes entry, alongside
        /// the main item rows.
        /// </summary>
        private Gtk.CheckButton chkAlternativeBarcodes;
        private Gtk.HBox hbox6;
        private Gtk.Label label6;
        /// <summary>
        /// Copies per matching row. The spin range is 0 to 1000, and the print handler treats 0 or
        /// unparsable text as 1.
        /// </summary>
        private Gtk.SpinButton txtNumberCopies;
        private Gtk.Fixed fixed2;
        private Gtk.Fixed fixed3;
        private Gtk.HBox hbox5;
        /// <summary>
        /// Enabled only while a supported text field has focus; ActivateKeyboard switches it on and
        /// off.
        /// </summary>
        private XDctrButtonWT keyboardButton;
        private Gtk.Fixed fixed1;
        private XDctrButtonWT buttonClose;
        private XDctrButtonWT buttonPrint;

        /// <summary>
        /// Text widget that most recently gained focus, set by ActivateKeyboard and read by
        /// OpenKeyboard. It stays null until a field gains focus, and it is not cleared when the
        /// button is disabled again.
        /// </summary>
        private object currentFocusedObject;
        
        /// <summary>
        /// Business object that supplies group lists. LoadTree calls it with -1 for the top-level
        /// groups and with a group id for that group's children.
        /// </summary>
        private ItemGroupBO _itemGroupControl;
        /// <summary>
        /// Group tree built by LoadTree and shown inside cmbItemGroupIni. Its SelectedNode decides
        /// the group filter when printing.
        /// </summary>
        private HTreeView _tree;
        /// <summary>
        /// Flat list that pairs every tree node, by its hash code, with the group it shows. It
        /// starts with the Id 0 placeholder for the blank root, and GetGroupId searches it.
        /// </summary>
        private List<ItemGroupBE> _currentList;
        /// <summary>
        /// Placeholder group with Id 0, tied to the blank root node. Picking the root therefore
        /// yields 0, which applies no group filter.
        /// </summary>
        private ItemGroupBE _itemGroup;
        /// <summary>
        /// Top-level groups returned by GetTreeList(-1). It may be null, in which case the tree
        /// holds only the root.
        /// </summary>
        private List<ItemGroupBE> _dtItems;

        /// <summary>
        /// Order matters here. MyBuild creates cmbItemGroupIni and the entries, and
        /// _itemGroupControl must exist before LoadTree queries groups. LoadTree must also run
        /// before RowActivated is attached, because LoadTree creates _tree.
        /// </summary>
        public ItemBarcodePrintUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            // Modal and transient for the parent, so the dialog stays above it and blocks input to
            // the parent.
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            MyBuild();

            _itemGroupControl = new ItemGroupBO();
            LoadTree();
            // Size of the popup that shows the group tree when the combo opens.
            cmbItemGroupIni.WinHeigth = 400;
            cmbItemGroupIni.WinWidth = 250;

            // The keyboard button starts disabled; ActivateKeyboard enables it once one of the
            // four entries below gets focus.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;
            txtItemIni.FocusInEvent += ActivateKeyboard;
            txtItemEnd.FocusInEvent += ActivateKeyboard;
            // Only the two start fields get an Enter handler. Enter copies the start value into an
            // empty end field and moves focus there.
            txtItemIni.KeyReleaseEvent += OnTxtItemIniKeyReleaseEvent;
            txtCodBarIni.FocusInEvent += ActivateKeyboard;
            txtCodBarEnd.FocusInEvent += ActivateKeyboard;
            txtCodBarIni.KeyReleaseEvent += OnTxtCodBarIniReleaseEvent;
            // Activating a tree row writes its text into the combo and closes the popup.
            _tree.RowActivated += OnTreeRowActivatedIni;

            this.ShowAll();
        }

        /// <summary>
        /// Builds the widget hierarchy: a fixed 590 by 350 background holding a vertical box. The
        /// box contains a one-tab notebook of filter rows and a bottom row with the keyboard, close
        /// and print buttons. Each child is added first and then its BoxChild packing is adjusted:
        /// Position sets the order, and Expand/Fill false keeps the widget at its natural size.
        /// Button click handlers are attached at the end.
        /// </summary>
        private void MyBuild()
        {
            this.Name = "XRest.ItemBarcodePrintDG";
            this.Title = Language.Translate(12325);
            // This hint replaces the Dialog hint set in the constructor just before MyBuild runs,
            // so Utility is the one in effect.
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            // Undecorated, so the window has no frame from the window manager; closing is done
            // through buttonClose.
            this.Decorated = false;
            this.BorderWidth = ((uint)(3));
            this.Resizable = false;
            this.AllowGrow = false;
            this.WidthRequest = 590;
            this.HeightRequest = 350;

            fix = new Gtk.Fixed();
            // Paints the fixed container's background at the same 590x350 as the window's size
            // request above.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 590, 350);
            
            this.Add(fix);

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.Gtk.Box+BoxChild
            this.notebook1 = new NotebookXD();
            this.notebook1.Name = "notebook1";

            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.hbox2.BorderWidth = ((uint)(6));
            // Container child hbox2.Gtk.Box+BoxChild
            this.lblItemIni = new Gtk.Label();
            this.lblItemIni.WidthRequest = 70;
            this.lblItemIni.Name = "lblItemIni";
            this.lblItemIni.Xalign = 0F;
            this.lblItemIni.Text = Language.Translate(5071);
            this.hbox2.Add(this.lblItemIni);
            // Packing is adjusted through the BoxChild wrapper returned by the box indexer; the
            // same pattern repeats for every child below.
            Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox2[this.lblItemIni]));
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.txtItemIni = new Gtk.Entry();
            this.txtItemIni.CanFocus = true;
            this.txtItemIni.Name = "txtItemIni";
            this.txtItemIni.IsEditable = true;
            this.txtItemIni.InvisibleChar = '●';
            this.hbox2.Add(this.txtItemIni);
            Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox2[this.txtItemIni]));
            // The entry keeps the default Expand/Fill, so it takes the spare width of the row
            // while the labels and buttons stay compact.
            w2.Position = 1;
            // Container child hbox2.Gtk.Box+BoxChild
            this.button322 = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Edit);
            this.button322.Name = "button322";
            this.button322.Text = "";
            Gtk.Alignment w7 = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w8 = new Gtk.HBox();
            w8.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w9 = new Gtk.Image();
            w9.Pixbuf = base.RenderIcon("gtk-find", Gtk.IconSize.Menu, "");
            w8.Add(w9);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w11 = new Gtk.Label();
            w8.Add(w11);
            w7.Add(w8);
            this.hbox2.Add(this.button322);
            Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hbox2[this.button322]));
            w15.Position = 2;
            w15.Expand = false;
            w15.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.labelItemEnd = new Gtk.Label();
            this.labelItemEnd.Name = "labelItemEnd";
            this.labelItemEnd.Text = Language.Translate(5072);
            this.hbox2.Add(this.labelItemEnd);
            Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.hbox2[this.labelItemEnd]));
            w16.Position = 3;
            w16.Expand = false;
            w16.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.txtItemEnd = new Gtk.Entry();
            this.txtItemEnd.CanFocus = true;
            this.txtItemEnd.Name = "txtItemEnd";
            this.txtItemEnd.IsEditable = true;
            this.txtItemEnd.InvisibleChar = '●';
            this.hbox2.Add(this.txtItemEnd);
            Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox2[this.txtItemEnd]));
            w17.Position = 4;
            // Container child hbox2.Gtk.Box+BoxChild
            this.button323 = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Edit);
            this.button323.Name = "button323";
            this.button323.Text = "";
            Gtk.Alignment w22 = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w23 = new Gtk.HBox();
            w23.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w24 = new Gtk.Image();
            w24.Pixbuf = base.RenderIcon("gtk-find", Gtk.IconSize.Menu, "");
            w23.Add(w24);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w26 = new Gtk.Label();
            w23.Add(w26);
            w22.Add(w23);
            this.hbox2.Add(this.button323);
            Gtk.Box.BoxChild w30 = ((Gtk.Box.BoxChild)(this.hbox2[this.button323]));
            w30.Position = 5;
            w30.Expand = false;
            w30.Fill = false;
            this.vbox3.Add(this.hbox2);
            Gtk.Box.BoxChild w31 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox2]));
            w31.Position = 0;
            w31.Expand = false;
            w31.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox7 = new Gtk.HBox();
            this.hbox7.Name = "hbox7";
            this.hbox7.Spacing = 6;
            this.hbox7.BorderWidth = ((uint)(6));
            // Container child hbox7.Gtk.Box+BoxChild
            this.lblItemIni1 = new Gtk.Label();
            this.lblItemIni1.WidthRequest = 70;
            this.lblItemIni1.Name = "lblItemIni1";
            this.lblItemIni1.Xalign = 0F;
            this.lblItemIni1.Text = Language.Translate(5076);
            this.hbox7.Add(this.lblItemIni1);
            Gtk.Box.BoxChild w32 = ((Gtk.Box.BoxChild)(this.hbox7[this.lblItemIni1]));
            w32.Position = 0;
            w32.Expand = false;
            w32.Fill = false;
            // Container child hbox7.Gtk.Box+BoxChild
            this.txtCodBarIni = new Gtk.Entry();
            this.txtCodBarIni.CanFocus = true;
            this.txtCodBarIni.Name = "txtCodBarIni";
            this.txtCodBarIni.IsEditable = true;
            this.txtCodBarIni.InvisibleChar = '●';
            this.hbox7.Add(this.txtCodBarIni);
            Gtk.Box.BoxChild w33 = ((Gtk.Box.BoxChild)(this.hbox7[this.txtCodBarIni]));
            w33.Position = 1;
            // Container child hbox7.Gtk.Box+BoxChild
            this.labelItemEnd1 = new Gtk.Label();
            this.labelItemEnd1.Name = "labelItemEnd1";
            this.labelItemEnd1.Text = Language.Translate(5072);
            this.hbox7.Add(this.labelItemEnd1);
            Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.hbox7[this.labelItemEnd1]));
            w34.Position = 2;
            w34.Expand = false;
            w34.Fill = false;
            // Container child hbox7.Gtk.Box+BoxChild
            this.txtCodBarEnd = new Gtk.Entry();
            this.txtCodBarEnd.CanFocus = true;
            this.txtCodBarEnd.Name = "txtCodBarEnd";
            this.txtCodBarEnd.IsEditable = true;
            this.txtCodBarEnd.InvisibleChar = '●';
            this.hbox7.Add(this.txtCodBarEnd);
            Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.hbox7[this.txtCodBarEnd]));
            w35.Position = 3;
            this.vbox3.Add(this.hbox7);
            Gtk.Box.BoxChild w36 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox7]));
            w36.Position = 1;
            w36.Expand = false;
            w36.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            this.hbox3.BorderWidth = ((uint)(6));
            // Container child hbox3.Gtk.Box+BoxChild
            this.lblGroupIni = new Gtk.Label();
            this.lblGroupIni.WidthRequest = 70;
            this.lblGroupIni.Name = "lblGroupIni";
            this.lblGroupIni.Xalign = 0F;
            this.lblGroupIni.Text = Language.Translate(5073);
            this.hbox3.Add(this.lblGroupIni);
            Gtk.Box.BoxChild w37 = ((Gtk.Box.BoxChild)(this.hbox3[this.lblGroupIni]));
            w37.Position = 0;
            w37.Expand = false;
            w37.Fill = false;
            // Container child hbox3.Gtk.Box+BoxChild
            this.cmbItemGroupIni = new XDCtrMulticombobox();
            this.hbox3.Add(this.cmbItemGroupIni);
            Gtk.Box.BoxChild w38 = ((Gtk.Box.BoxChild)(this.hbox3[this.cmbItemGroupIni]));
            w38.Position = 1;
            // Container child hbox3.Gtk.Box+BoxChild
            this.fixed4 = new Gtk.Fixed();
            this.fixed4.Name = "fixed4";
            this.fixed4.HasWindow = false;
            this.hbox3.Add(this.fixed4);
            Gtk.Box.BoxChild w39 = ((Gtk.Box.BoxChild)(this.hbox3[this.fixed4]));
            w39.Position = 2;
            this.vbox3.Add(this.hbox3);
            Gtk.Box.BoxChild w40 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
            w40.Position = 2;
            w40.Expand = false;
            w40.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.chkAlternativeBarcodes = new Gtk.CheckButton();
            this.chkAlternativeBarcodes.CanFocus = true;
            this.chkAlternativeBarcodes.Name = "chkAlternativeBarcodes";
            this.chkAlternativeBarcodes.Label = Language.Translate(5075);
            this.chkAlternativeBarcodes.DrawIndicator = true;
            this.chkAlternativeBarcodes.UseUnderline = true;
            this.vbox3.Add(this.chkAlternativeBarcodes);
            Gtk.Box.BoxChild w41 = ((Gtk.Box.BoxChild)(this.vbox3[this.chkAlternativeBarcodes]));
            w41.Position = 3;
            w41.Expand = false;
            w41.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox6 = new Gtk.HBox();
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = 6;
            // Container child hbox6.Gtk.Box+BoxChild
            this.label6 = new Gtk.Label();
            this.label6.Name = "label6";
            this.label6.Text = Language.Translate(5074);
            this.hbox6.Add(this.label6);
            Gtk.Box.BoxChild w42 = ((Gtk.Box.BoxChild)(this.hbox6[this.label6]));
            w42.Position = 0;
            w42.Expand = false;
            w42.Fill = false;
            // Container child hbox6.Gtk.Box+BoxChild
            this.txtNumberCopies = new Gtk.SpinButton(0D, 1000D, 1D);
            this.txtNumberCopies.CanFocus = true;
            this.txtNumberCopies.Name = "txtNumberCopies";
            this.txtNumberCopies.Adjustment.PageIncrement = 10D;
            this.txtNumberCopies.ClimbRate = 1D;
            this.txtNumberCopies.Numeric = true;
            this.txtNumberCopies.Value = 1D;
            this.hbox6.Add(this.txtNumberCopies);
            Gtk.Box.BoxChild w43 = ((Gtk.Box.BoxChild)(this.hbox6[this.txtNumberCopies]));
            w43.Position = 1;
            w43.Expand = false;
            w43.Fill = false;
            // Container child hbox6.Gtk.Box+BoxChild
            this.fixed2 = new Gtk.Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;
            this.hbox6.Add(this.fixed2);
            Gtk.Box.BoxChild w44 = ((Gtk.Box.BoxChild)(this.hbox6[this.fixed2]));
            w44.Position = 2;
            this.vbox3.Add(this.hbox6);
            Gtk.Box.BoxChild w45 = ((Gtk.Box.BoxChild)(this.vbox3[this.hbox6]));
            w45.Position = 4;
            w45.Expand = false;
            w45.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            this.fixed3 = new Gtk.Fixed();
            this.fixed3.HeightRequest = 20;
            this.fixed3.Name = "fixed3";
            this.fixed3.HasWindow = false;
            this.vbox3.Add(this.fixed3);
            Gtk.Box.BoxChild w46 = ((Gtk.Box.BoxChild)(this.vbox3[this.fixed3]));
            w46.Position = 5;
            w46.Expand = false;
            w46.Fill = false;
            // All filter rows live on a single notebook tab.
            this.notebook1.AddNewTab("Filtro", null, this.vbox3);
            this.vbox2.Add(this.notebook1);
            Gtk.Box.BoxChild w47 = ((Gtk.Box.BoxChild)(this.vbox2[this.notebook1]));
            w47.Position = 0;
            w47.Expand = false;
            w47.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;
            // Container child hbox5.Gtk.Box+BoxChild
            this.keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            this.keyboardButton.Name = "keyboardButton";
            Gtk.Alignment w57 = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w58 = new Gtk.HBox();
            w58.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w59 = new Gtk.Image();
            w58.Add(w59);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w61 = new Gtk.Label();
            w58.Add(w61);
            w57.Add(w58);
            this.hbox5.Add(this.keyboardButton);
            Gtk.Box.BoxChild w64 = ((Gtk.Box.BoxChild)(this.hbox5[this.keyboardButton]));
            w64.Position = 0;
            w64.Expand = false;
            w64.Fill = false;
            // Container child hbox5.Gtk.Box+BoxChild
            this.fixed1 = new Gtk.Fixed();
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            this.hbox5.Add(this.fixed1);
            Gtk.Box.BoxChild w65 = ((Gtk.Box.BoxChild)(this.hbox5[this.fixed1]));
            w65.Position = 1;
            // Container child hbox5.Gtk.Box+BoxChild
            this.buttonClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            this.buttonClose.Name = "buttonClose";
            Gtk.Alignment w66 = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w67 = new Gtk.HBox();
            w67.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w68 = new Gtk.Image();
            w67.Add(w68);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w70 = new Gtk.Label();
            w70.LabelProp = Language.Translate(25);
            w70.UseUnderline = true;
            w67.Add(w70);
            w66.Add(w67);
            this.hbox5.Add(this.buttonClose);
            Gtk.Box.BoxChild w74 = ((Gtk.Box.BoxChild)(this.hbox5[this.buttonClose]));
            w74.Position = 2;
            w74.Expand = false;
            w74.Fill = false;
            // Container child hbox5.Gtk.Box+BoxChild
            this.buttonPrint = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Print);
            this.buttonPrint.Name = "buttonPrint";
            Gtk.Alignment w75 = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w76 = new Gtk.HBox();
            w76.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w77 = new Gtk.Image();
            w77.Pixbuf = base.RenderIcon("gtk-print", Gtk.IconSize.Menu, "");
            w76.Add(w77);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w79 = new Gtk.Label();
            w79.LabelProp = Language.Translate(36);
            w79.UseUnderline = true;
            w76.Add(w79);
            w75.Add(w76);
            this.hbox5.Add(this.buttonPrint);
            Gtk.Box.BoxChild w83 = ((Gtk.Box.BoxChild)(this.hbox5[this.buttonPrint]));
            w83.Position = 3;
            w83.Expand = false;
            w83.Fill = false;
            this.vbox2.Add(this.hbox5);
            Gtk.Box.BoxChild w84 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox5]));
            w84.Position = 1;
            w84.Expand = false;
            w84.Fill = false;
            // The main box sits at offset 10,10 inside the fixed background.
            this.fix.Put(this.vbox2, 10, 10);

            this.button322.Clicked += OnButton322Clicked;
            this.button323.Clicked += OnButton323Clicked;
            this.buttonClose.Clicked += OnButtonCloseClicked;
            this.buttonPrint.Clicked += OnButtonPrintClicked;

            this.ShowAll();
        }

        /// <summary>
        /// Runs on focus-in for the text fields. It first disables the keyboard button, then
        /// re-enables it and records the sender only if the sender has focus and its exact runtime
        /// type is Entry, TextView or FormatedEntryWT. Because GetType() equality is used,
        /// subclasses of these types do not match. Example: focusing txtItemEnd records that Entry
        /// and enables the button.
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
        /// Opens the on-screen keyboard for the recorded widget, passing it by reference to
        /// KeyboardWT. There are branches for Entry and TextView, and nothing happens while no
        /// widget has been recorded.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    Entry currentEntry = currentFocusedObject as Entry;
                    new KeyboardWT(this, ref currentEntry, false, true);
                    this.ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView currentTextView = currentFocusedObject as TextView;
                    KeyboardWT keyboard = new KeyboardWT(this, ref currentTextView, false, true);
                    keyboard.Modal = true;
                }
            }
        }

        /// <summary>
        /// Destroys the dialog; nothing is returned to the caller.
        /// </summary>
        protected void OnButtonCloseClicked(XDctrButtonWT sender)
        {
            this.Destroy();
        }

        /// <summary>
        /// Acts only on Return or keypad Enter, and only when the start key is not blank. Example:
        /// typing 100 then Enter with the end empty sets the end to 100 and focuses it. If the end
        /// already holds 250, it stays 250 and only the focus moves.
        /// </summary>
        private void OnTxtItemIniKeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return ||
                args.Event.Key == Gdk.Key.KP_Enter)
            {
                if (txtItemIni.Text.Trim() != "")
                {
                    if (txtItemEnd.Text.Trim() == "")
                    {
                        txtItemEnd.Text = txtItemIni.Text;
                    }

                    txtItemEnd.GrabFocus();
                }	
            }
        }

        /// <summary>
        /// Same behavior as the item-key handler, applied to the barcode range fields.
        /// </summary>
        private void OnTxtCodBarIniReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return ||
                args.Event.Key == Gdk.Key.KP_Enter)
            {
                if (txtCodBarIni.Text.Trim() != "")
                {
                    if (txtCodBarEnd.Text.Trim() == "")
                    {
                        txtCodBarEnd.Text = txtCodBarIni.Text;
                    }

                    txtCodBarEnd.GrabFocus();
                }	
            }
        }

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal by doubling each backslash
        /// and then each single quote; null becomes an empty string. Example: O'B\1 becomes
        /// O''B\\1.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
                return "";

            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        
        /// <summary>
        /// Builds and runs the label query from the current filters, then prints after
        /// confirmation. It resolves the selected group id, clamps the copy count and chooses the
        /// SELECT by the alternative-barcodes flag. It then appends WHERE clauses for key range,
        /// group and barcode range and orders by KeyId. Null or empty results are reported.
        /// Otherwise the user confirms with the row count, and it prints either the result table or
        /// a copy with repeated rows.
        /// </summary>
        protected void OnButtonPrintClicked(XDctrButtonWT sender)
        {
            int CopyQuantity;
            // The group id comes from the tree's selected node: -1 when nothing is selected or the
            // node is unknown, and 0 for the blank root. Neither adds a group filter below.
            int groupId = GetGroupId(_tree.SelectedNode);
            string strSQLSelect = "";
            string strSQLWhere = "";

            // Reads the spin button's text; unparsable text or a value of 0 or less becomes 1.
            // Example: 0 gives 1, and 3 stays 3.
            if (!Int32.TryParse(txtNumberCopies.Text, out CopyQuantity))
            {
                CopyQuantity = 1;
            }
            else if (CopyQuantity <= 0)
            {
                CopyQuantity = 1;
            }

            // Combines Items rows and ItemsBarcodes rows with UNION ALL inside the derived table
            // TableX, so the later WHERE can use KeyId, GroupId and Barcode from both branches
            // alike. In the ItemsBarcodes branch, KeyId, Barcode, Description, Quantity and
            // RetailPrice1 (with its Price1, UnitRetailPrice1 and UnitPrice1) come from the
            // barcode row. Prices 2 to 5, capacity, units and tax come from the linked item, and
            // GroupId falls back to 1 when no item matches.
            if (chkAlternativeBarcodes.Active)
            {
                // Adding 0.000000 makes each price non-integer so the divisions keep their
                // fractions. PriceN = round(RetailPriceN / (1 + Tax/100), 2); UnitRetailPriceN =
                // round(RetailPriceN / Capacity, 2); UnitPriceN = round(PriceN / Capacity, 2). A
                // missing tax row or a null Capacity gives null, which ifnull turns into 0.
                // Example: retail 12.30, tax 23.0 and capacity 1.5 give Price 10.00, UnitRetail
                // 8.20 and UnitPrice 6.67.
                strSQLSelect = 
                @"select 
					* 
					from 
					( 
					    select 
					        Items.KeyId, 
					        Items.GroupId, 
					        Items.Barcode, 
					        Items.Description, 
					        1 as Quantity, 
					        (Items.RetailPrice1 + 0.000000) as RetailPrice1, 
					        (Items.RetailPrice2 + 0.000000) as RetailPrice2,  
					        (Items.RetailPrice3 + 0.000000) as RetailPrice3,  
					        (Items.RetailPrice4 + 0.000000) as RetailPrice4,  
					        (Items.RetailPrice5 + 0.000000) as RetailPrice5,
				            ifnull(round(((Items.RetailPrice1 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price1,
				            ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price2,
				            ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price3,
				            ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price4,
				            ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price5,
							ifnull(round((Items.RetailPrice1  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice1,
							ifnull(round((Items.RetailPrice2  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice2,
							ifnull(round((Items.RetailPrice3  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice3,
							ifnull(round((Items.RetailPrice4  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice4,
							ifnull(round((Items.RetailPrice5  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice5,
							ifnull(round(ifnull(round(((Items.RetailPrice1 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice1,
							ifnull(round(ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice2,
							ifnull(round(ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice3,
							ifnull(round(ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice4,
							ifnull(round(ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice5,
							round(ifnull(Items.Capacity,0),3) as ItemCapacity,
							ifnull(ItemUnits.Description,'') as ItemUnitDescription, 
							ifnull(CapUnits.Description,'') as CapacityUnitDescription,
				            ifnull(XConfigTaxes.Description,'') as TaxDescription,
				            ifnull(XConfigTaxes.Tax,0) as TaxValue,
                            ifnull(Items.ExtraDescription,'') as ExtraDescription
					        from Items 
				            left join XConfigTaxes on
				                Items.Tax1 = XConfigTaxes.Id
								left join XConfigItemsUnits ItemUnits on	
									Items.UnitOfSale = ItemUnits.Id
								left join XConfigItemsUnits CapUnits on
									Items.CapacityUnit = CapUnits.Id 
						    union all 
						    select 
						        ItemsBarcodes.ItemKeyId as KeyId, 
						        ifnull(Items.GroupId,1) as GroupId, 
						        ItemsBarcodes.Barcode, 
						        ItemsBarcodes.Description, 
						        ItemsBarcodes.Quantity, 
                                (ItemsBarcodes.RetailPrice + 0.000000) as RetailPrice1, 
					        (Items.RetailPrice2 + 0.000000) as RetailPrice2,  
					        (Items.RetailPrice3 + 0.000000) as RetailPrice3,  
					        (Items.RetailPrice4 + 0.000000) as RetailPrice4,  
					        (Items.RetailPrice5 + 0.000000) as RetailPrice5,
				            ifnull(round(((ItemsBarcodes.RetailPrice + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price1,
				            ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price2,
				            ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price3,
				            ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price4,
				            ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price5,
							ifnull(round((ItemsBarcodes.RetailPrice  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice1,
							ifnull(round((Items.RetailPrice2  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice2,
							ifnull(round((Items.RetailPrice3  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice3,
							ifnull(round((Items.RetailPrice4  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice4,
							ifnull(round((Items.RetailPrice5  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice5,
							ifnull(round(ifnull(round(((ItemsBarcodes.RetailPrice + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice1,
							ifnull(round(ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice2,
							ifnull(round(ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice3,
							ifnull(round(ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice4,
							ifnull(round(ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice5,
							round(ifnull(Items.Capacity,0),3) as ItemCapacity,
							ifnull(ItemUnits.Description,'') as ItemUnitDescription, 
							ifnull(CapUnits.Description,'') as CapacityUnitDescription,
				            ifnull(XConfigTaxes.Description,'') as TaxDescription,
				            ifnull(XConfigTaxes.Tax,0) as TaxValue,
                            ifnull(Items.ExtraDescription,'') as ExtraDescription
					        from ItemsBarcodes 
					        left join Items on 
					            ItemKeyId = items.KeyId 
				            left join XConfigTaxes on
				                Items.Tax1 = XConfigTaxes.Id
								left join XConfigItemsUnits ItemUnits on	
									Items.UnitOfSale = ItemUnits.Id
								left join XConfigItemsUnits CapUnits on
									Items.CapacityUnit = CapUnits.Id 
				) as TableX ";
            }
            else
            {
                // Without alternative barcodes, only Items rows are selected, with the same
                // columns and formulas as the first union branch and Quantity fixed at 1. The
                // WHERE built below refers to KeyId, GroupId and Barcode without a table prefix.
                strSQLSelect =
                @"select 
				        Items.KeyId, 
				        Items.GroupId, 
				        Items.Barcode, 
				        Items.Description, 
				        1 as Quantity, 
				        (Items.RetailPrice1 + 0.000000) as RetailPrice1, 
				        (Items.RetailPrice2 + 0.000000) as RetailPrice2,  
				        (Items.RetailPrice3 + 0.000000) as RetailPrice3,  
				        (Items.RetailPrice4 + 0.000000) as RetailPrice4,  
				        (Items.RetailPrice5 + 0.000000) as RetailPrice5,
			            ifnull(round(((Items.RetailPrice1 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price1,
			            ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price2,
			            ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price3,
			            ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price4,
			            ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) as Price5,
						ifnull(round((Items.RetailPrice1  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice1,
						ifnull(round((Items.RetailPrice2  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice2,
						ifnull(round((Items.RetailPrice3  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice3,
						ifnull(round((Items.RetailPrice4  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice4,
						ifnull(round((Items.RetailPrice5  + 0.000000)/ (Items.Capacity + 0.000000),2),0) as UnitRetailPrice5,
						ifnull(round(ifnull(round(((Items.RetailPrice1 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice1,
						ifnull(round(ifnull(round(((Items.RetailPrice2 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice2,
						ifnull(round(ifnull(round(((Items.RetailPrice3 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice3,
						ifnull(round(ifnull(round(((Items.RetailPrice4 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice4,
						ifnull(round(ifnull(round(((Items.RetailPrice5 + 0.000000) / (1 + (XConfigTaxes.Tax / 100))),2),0) / (Items.Capacity + 0.000000),2),0) as UnitPrice5,
						round(ifnull(Items.Capacity,0),3) as ItemCapacity,
						ifnull(ItemUnits.Description,'') as ItemUnitDescription, 
						ifnull(CapUnits.Description,'') as CapacityUnitDescription,				
			            ifnull(XConfigTaxes.Description,'') as TaxDescription,
			            ifnull(XConfigTaxes.Tax,0) as TaxValue,
                        ifnull(Items.ExtraDescription,'') as ExtraDescription
				        from Items 
			            left join XConfigTaxes on
			                Items.Tax1 = XConfigTaxes.Id
						left join XConfigItemsUnits ItemUnits on	
							Items.UnitOfSale = ItemUnits.Id
						left join XConfigItemsUnits CapUnits on
							Items.CapacityUnit = CapUnits.Id ";
            }

            // Starting with 1=1 lets every later filter begin with " and ", whichever filters end
            // up applying.
            strSQLWhere = " where 1=1 ";

            // A blank bound is filled from the other side and written back into the entry, so the
            // dialog then shows the range that was used. Example: start 100 with an empty end
            // gives KeyId >= '100' and KeyId <= '100'. Both fields empty adds no key filter.
            if (txtItemEnd.Text.Trim() == "")
            {
                txtItemEnd.Text = txtItemIni.Text;
            }

            if (txtItemIni.Text.Trim() == "")
            {
                txtItemIni.Text = txtItemEnd.Text;
            }

            // Both bounds are inclusive and are passed as quoted literals through EscapeSqlValue.
            if (txtItemIni.Text.Trim() != "" && txtItemEnd.Text.Trim() != "")
            {
                strSQLWhere += " and ";
                strSQLWhere += " (KeyId >= '" + EscapeSqlValue(txtItemIni.Text) + "' and KeyId <= '" + EscapeSqlValue(txtItemEnd.Text) + "')";
            }

            // Only a positive id filters; the root (0) and no selection (-1) leave groups
            // unrestricted. Only the chosen group's own id is matched, not the ids of its
            // subgroups.
            if (groupId > 0)
            {
                strSQLWhere += " and ";
                strSQLWhere += " (GroupId = " + groupId.ToString() + ") ";
            }

            // Barcode bounds follow the same fill-in rule as the key bounds.
            if (txtCodBarEnd.Text.Trim() == "")
            {
                txtCodBarEnd.Text = txtCodBarIni.Text;
            }

            if (txtCodBarIni.Text.Trim() == "")
            {
                txtCodBarIni.Text = txtCodBarEnd.Text;
            }

            if (txtCodBarIni.Text.Trim() != "" && txtCodBarEnd.Text.Trim() != "")
            {
                strSQLWhere += " and ";
                strSQLWhere += " (Barcode >= '" + EscapeSqlValue(txtCodBarIni.Text) + "' and Barcode <= '" + EscapeSqlValue(txtCodBarEnd.Text) + "')";
            }

            // ORDER BY is appended to the end of the WHERE string, so any new filter must be added
            // before this line.
            strSQLWhere += " order by KeyId ";

            DataTable currentDataTable = new DataTable();
            DataTable printingDataTable = new DataTable();
            // The select and where strings are concatenated and run as one query; the new
            // DataTable assigned above is replaced by this result.
            currentDataTable = Db.CurrentDatabase.GetDataTable(strSQLSelect + strSQLWhere);

            // A null table and an empty table each show their own warning and end the handler
            // without printing.
            if (currentDataTable == null)
            {
                MessageDG.ShowExclamation(this, Language.Translate(10432), Language.Translate(43768));
                return;
            }
            else
            {
                if (currentDataTable.Rows.Count == 0)
                {
                    MessageDG.ShowExclamation(this, Language.Translate(10432), Language.Translate(43769));
                    return;
                }

                // The confirmation message receives the result row count as its argument, before
                // copies are multiplied; printing happens only on Yes.
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
                    Language.Translate(43770, new[] {currentDataTable.Rows.Count.ToString()})) == MessageDG.MessageResponse.Yes)
                {
                    // A single copy prints the query result directly, without building a second
                    // table.
                    if (CopyQuantity == 1)
                    {
                        XCPrintSystem.PrintFunctionITEMBARCODES(IniFile.Terminal, currentDataTable); 
                    }
                    else
                    {
                        // Clone copies the columns only; each source row is then imported
                        // CopyQuantity times in a row. Example: rows A and B with 3 copies give A,
                        // A, A, B, B, B, six rows in all.
                        printingDataTable = currentDataTable.Clone();
                        for (int currentIndex = 0; currentIndex < currentDataTable.Rows.Count; ++currentIndex)
                            for (int copyIndex = 0; copyIndex < CopyQuantity; ++copyIndex)
                                printingDataTable.ImportRow(currentDataTable.Rows[currentIndex]);

                        XCPrintSystem.PrintFunctionITEMBARCODES(IniFile.Terminal, printingDataTable);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new HTreeView with a blank root and recursively adds all groups under it,
        /// recording each node's hash in _currentList. It then expands everything and puts the tree
        /// into the combo. Each call resets _currentList and creates a new tree, and the
        /// constructor attaches RowActivated only to the tree from its own call.
        /// </summary>
        public void LoadTree()
        {
            _currentList = new List<ItemGroupBE>();

            _itemGroup = new ItemGroupBE();
            _itemGroup.Id = 0;
            _itemGroup.Description = " ";

            _tree = new HTreeView();

            _tree.NodeIconVisible = false;
            _tree.IsCheckBoxTree = false;
            _tree.Editable = false;

            HTreeNode node;

            HTreeNode rootNode = new HTreeNode(" ");
            _tree.Nodes.Add(rootNode);
            // The root is tied to the Id 0 placeholder through its hash code, which is how
            // GetGroupId later maps a node back to a group.
            _itemGroup.TreeHash = rootNode.GetHashCode();
            _currentList.Add(_itemGroup);
            _tree.expandNode(rootNode);

            // -1 requests the top-level groups; each one is cloned before its TreeHash is set and
            // it is added under the root.
            _dtItems = _itemGroupControl.GetTreeList(-1);
            ItemGroupBE sellerTemp;

            if (_dtItems != null)
            {
                for (int i = 0; i < _dtItems.Count; ++i)
                {
                    sellerTemp = _dtItems[i].Clone();
                    node = new HTreeNode(sellerTemp.Description);
                    sellerTemp.TreeHash = node.GetHashCode();
                    _currentList.Add(sellerTemp);
                    rootNode.Nodes.Add(node);
                    LoadTreeAppendGroups(node, sellerTemp);
                }
            }

            if (_tree.Nodes.Count > 0)
                _tree.ExpandAll();

            cmbItemGroupIni.Content = _tree;
        }

        /// <summary>
        /// Fetches the children of parentGroup by its Id and adds each as a node under parentNode,
        /// recording its hash in _currentList, then recurses into it depth-first. Recursion stops
        /// at groups whose child list is null or empty, so the tree's depth matches the group
        /// hierarchy.
        /// </summary>
        private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
        {
            HTreeNode nodeTemp;
            ItemGroupBE sellerTemp;
            List<ItemGroupBE> dtItemsChild = _itemGroupControl.GetTreeList(parentGroup.Id);

            if (dtItemsChild != null && dtItemsChild.Count > 0)
            {
                nodeTemp = new HTreeNode();
                for (int i = 0; i < dtItemsChild.Count; ++i)
                {
                    sellerTemp = dtItemsChild[i].Clone();
                    nodeTemp = new HTreeNode(sellerTemp.Description);
                    sellerTemp.TreeHash = nodeTemp.GetHashCode();
                    _currentList.Add(sellerTemp);
                    parentNode.Nodes.Add(nodeTemp);
                    LoadTreeAppendGroups(nodeTemp, sellerTemp);
                }
            }
        }

        /// <summary>
        /// Maps a tree node back to its group id with a linear search of _currentList for a
        /// matching TreeHash. It returns -1 for a null node, a null or empty list, or no match, and
        /// the root node yields 0. Example: a node whose hash was stored with Id 7 returns 7.
        /// </summary>
        public int GetGroupId(HTreeNode node)
        {
            if (node == null)
                return -1;

            if (_currentList != null)
            {
                if (_currentList.Count == 0)
                    return -1;
            }
            else
            {
                return -1;
            }

            for (int i = 0; i < _currentList.Count; ++i)
            {
                if (_currentList[i].TreeHash == node.GetHashCode())
                    return _currentList[i].Id;
            }

            return -1;
        }

        /// <summary>
        /// Depth-first search from node for the node whose hash equals hashCode. Each child is
        /// checked directly and then searched recursively before moving to the next child. Returns
        /// null when node is null or nothing matches.
        /// </summary>
        public HTreeNode GetTreeNodeByHash(HTreeNode node, int hashCode)
        {
            if (node != null)
            {
                if (node.GetHashCode() == hashCode)
                    return node;

                HTreeNode temp;

                for (int i = 0; i < node.Nodes.Count; ++i)
                {
                    if (node.Nodes[i].GetHashCode() == hashCode)
                        return node.Nodes[i];

                    temp = GetTreeNodeByHash(node.Nodes[i], hashCode);
                    if (temp != null)
                        return temp;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the activated row's text into the combo display and closes its popup; the print
        /// handler reads the tree's SelectedNode, not this text.
        /// </summary>
        protected void OnTreeRowActivatedIni(object o, RowActivatedArgs args)
        {
            cmbItemGroupIni.String = (o as HTreeView).SelectedNode.Text;
            cmbItemGroupIni.PopDown();
        }

        /// <summary>
        /// Opens the item search and puts the returned key into the start field; an empty result
        /// leaves the field as it was.
        /// </summary>
        protected void OnButton322Clicked(XDctrButtonWT sender)
        {
            ItemSearchUI itemSearchUI = new ItemSearchUI(this, "", false, false);
            String result = itemSearchUI.SelectItem();
            this.ShowAll();
            if (result != "")
            {
                this.txtItemIni.Text = result;
            }
        }

        /// <summary>
        /// Same as the start-key search, but fills the end field.
        /// </summary>
        protected void OnButton323Clicked(XDctrButtonWT sender)
        {
            ItemSearchUI itemSearchUI = new ItemSearchUI(this, "", false, false);
            String result = itemSearchUI.SelectItem();
            this.ShowAll();
            if (result != "")
            {
                this.txtItemEnd.Text = result;
            }
        }
    }
}
