/*
 * Builds the widget tree of LockCardUI and stores its widgets in the fields that LockCardUI.cs
 * reads and wires. Build stacks four rows in vbox1: the header label, table1 with the card entry
 * in its middle column between two empty Fixed spacers, the observations caption over a scrollable
 * txtObs, and table2 with btnLock, a spacer and btnClose. vbox1 is then placed at the origin of a
 * 346 by 453 Fixed whose background SkinUtilsUI paints, and that Fixed becomes the window's only
 * child. The constructor needs Build to run before its other setup, and its ShowAll displays what
 * Build leaves hidden.
 */
using Gdk;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace XRest
{
    public partial class LockCardUI
    {
        /// <summary>
        /// Outer column holding all four rows; it goes inside the root Fixed rather than straight
        /// into the window.
        /// </summary>
        private global::Gtk.VBox vbox1;
        /// <summary>
        /// After SkinUtilsUI styles it here, UIInitialize sets its text for the mode and applies a
        /// bold 12-point font.
        /// </summary>
        private global::Gtk.Label lblHeader;
        private global::Gtk.Table table1;
        private global::Gtk.Fixed fixed2;
        private global::Gtk.Fixed fixed3;
        private global::Gtk.HBox hbox1;
        private global::Gtk.HBox hbox2;
        /// <summary>
        /// The card entry; LockCardUI.cs rewrites its text from BarcodeString on each handled key
        /// release.
        /// </summary>
        private global::Gtk.Entry txtCardNumber;
        private global::Gtk.VBox vBoxObs;
        private global::Gtk.Label label2;
        private global::Gtk.HBox hbox3;
        private global::Gtk.ScrolledWindow GtkScrolledWindow;
        /// <summary>
        /// Observations text, stored as the lock description and filled from that description when
        /// unlocking.
        /// </summary>
        private global::Gtk.TextView txtObs;
        private global::Gtk.Table table2;
        private XDctrButtonWT btnClose;
        private XDctrButtonWT btnLock;
        /// <summary>
        /// Empty spacer between the two buttons in table2; the local Fixed of the same name in
        /// UIInitialize is a different object and leaves this field unchanged.
        /// </summary>
        private global::Gtk.Fixed fixed1;

        protected virtual void Build()
        {
            // Widget LockCardDG
            this.Name = "XRest.LockCardDG";
            // The title, header text and entry placeholder set here are replaced by UIInitialize
            // according to the mode.
            this.Title = string.Format("LockCardDG");
            this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
            this.Decorated = false;
            // Container child LockCardDG
            this.vbox1 = new global::Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            // Raised to 15 near the end of Build; the later value is the one that applies.
            this.vbox1.BorderWidth = ((uint)(5));
            // Container child vbox1.Gtk.Box+BoxChild
            this.lblHeader = new global::Gtk.Label();
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.LabelProp = string.Format("Bloqueio/Debloqueio de cartões");
            this.vbox1.Add(this.lblHeader);
            // Packing properties are reached through the child wrapper returned by the container
            // indexer; here the header keeps its natural height and does not stretch.
            global::Gtk.Box.BoxChild w1 = ((global::Gtk.Box.BoxChild)(this.vbox1[this.lblHeader]));
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;
            // Container child vbox1.Gtk.Box+BoxChild
            this.table1 = new global::Gtk.Table(((uint)(1)), ((uint)(3)), false);
            this.table1.Name = "table1";
            this.table1.RowSpacing = ((uint)(6));
            this.table1.ColumnSpacing = ((uint)(6));
            // Container child table1.Gtk.Table+TableChild
            this.fixed2 = new global::Gtk.Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;
            this.table1.Add(this.fixed2);
            global::Gtk.Table.TableChild w2 = ((global::Gtk.Table.TableChild)(this.table1[this.fixed2]));
            w2.LeftAttach = ((uint)(2));
            w2.RightAttach = ((uint)(3));
            w2.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table1.Gtk.Table+TableChild
            this.fixed3 = new global::Gtk.Fixed();
            this.fixed3.Name = "fixed3";
            this.fixed3.HasWindow = false;
            this.table1.Add(this.fixed3);
            global::Gtk.Table.TableChild w3 = ((global::Gtk.Table.TableChild)(this.table1[this.fixed3]));
            // fixed3 keeps the default attachment 0 to 1, the first column.
            w3.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table1.Gtk.Table+TableChild
            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Box+BoxChild
            this.hbox2 = new global::Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            // Container child hbox2.Gtk.Box+BoxChild
            this.txtCardNumber = new global::Gtk.Entry();
            this.txtCardNumber.WidthRequest = 260;
            this.txtCardNumber.HeightRequest = 40;
            this.txtCardNumber.CanFocus = true;
            this.txtCardNumber.Name = "txtCardNumber";
            this.txtCardNumber.Text = string.Format("insira o numero do cartão...");
            this.txtCardNumber.IsEditable = true;
            // InvisibleChar is used only if the entry's Visibility is turned off; otherwise text
            // shows normally.
            this.txtCardNumber.InvisibleChar = '●';
            this.hbox2.Add(this.txtCardNumber);
            global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.txtCardNumber]));
            w4.Position = 0;
            w4.Expand = true;
            w4.Fill = true;
            // hbox2 is nested in hbox1 so UIInitialize can pack the keyboard button at its end,
            // next to the entry.
            this.hbox1.Add(this.hbox2);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.hbox2]));
            w5.Position = 0;
            w5.Expand = true;
            w5.Fill = true;
            this.table1.Add(this.hbox1);
            global::Gtk.Table.TableChild w6 = ((global::Gtk.Table.TableChild)(this.table1[this.hbox1]));
            // The entry's box takes the middle column, between fixed3 and fixed2.
            w6.LeftAttach = ((uint)(1));
            w6.RightAttach = ((uint)(2));
            w6.YOptions = global::Gtk.AttachOptions.Fill;
            this.vbox1.Add(this.table1);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.vbox1[this.table1]));
            w7.Position = 1;
            w7.Expand = false;
            w7.Fill = false;
            // Container child vbox1.Gtk.Box+BoxChild
            this.vBoxObs = new global::Gtk.VBox();
            this.vBoxObs.Name = "vBoxObs";
            this.vBoxObs.Spacing = 6;
            this.vBoxObs.BorderWidth = ((uint)(10));
            // Container child vBoxObs.Gtk.Box+BoxChild
            this.label2 = new global::Gtk.Label();
            this.label2.Name = "label2";
            // The observations caption comes from the translation table rather than a fixed
            // string.
            this.label2.LabelProp = string.Format(global::RalnoRa.Utils.Localization.Language
                    .Translate(827));
            this.vBoxObs.Add(this.label2);
            global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.vBoxObs[this.label2]));
            w8.Position = 0;
            w8.Expand = false;
            w8.Fill = false;
            // Container child vBoxObs.Gtk.Box+BoxChild
            this.hbox3 = new global::Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
            // Fixed size request for the observation area; the TextView scrolls inside it once
            // text grows past it.
            this.GtkScrolledWindow.WidthRequest = 300;
            this.GtkScrolledWindow.HeightRequest = 250;
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
            // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
            this.txtObs = new global::Gtk.TextView();
            this.txtObs.CanFocus = true;
            this.txtObs.Name = "txtObs";
            // TextView scrolls natively, so it goes into the ScrolledWindow without a viewport.
            this.GtkScrolledWindow.Add(this.txtObs);
            this.hbox3.Add(this.GtkScrolledWindow);
            global::Gtk.Box.BoxChild w10 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.GtkScrolledWindow]));
            w10.Position = 0;
            this.vBoxObs.Add(this.hbox3);
            global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(this.vBoxObs[this.hbox3]));
            w11.Position = 1;
            this.vbox1.Add(this.vBoxObs);
            global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(this.vbox1[this.vBoxObs]));
            w12.Position = 2;
            // Container child vbox1.Gtk.Box+BoxChild
            this.table2 = new global::Gtk.Table(((uint)(1)), ((uint)(3)), false);
            this.table2.Name = "table2";
            this.table2.RowSpacing = ((uint)(6));
            this.table2.ColumnSpacing = ((uint)(6));
            // Container child table2.Gtk.Table+TableChild
            this.btnClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            this.btnClose.WidthRequest = 150;
            this.btnClose.HeightRequest = 40;
            this.btnClose.CanFocus = true;
            this.btnClose.Name = "btnClose";
            this.table2.Add(this.btnClose);
            global::Gtk.Table.TableChild w13 = ((global::Gtk.Table.TableChild)(this.table2[this.btnClose]));
            // btnClose sits in the last column and btnLock keeps the first, with fixed1 between
            // them.
            w13.LeftAttach = ((uint)(2));
            w13.RightAttach = ((uint)(3));
            w13.XOptions = global::Gtk.AttachOptions.Fill;
            w13.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.btnLock = new XDctrButtonWT();
            this.btnLock.WidthRequest = 150;
            this.btnLock.HeightRequest = 40;
            this.btnLock.CanFocus = true;
            this.btnLock.Name = "btnLock";
            this.table2.Add(this.btnLock);
            global::Gtk.Table.TableChild w14 = ((global::Gtk.Table.TableChild)(this.table2[this.btnLock]));
            w14.XOptions = global::Gtk.AttachOptions.Fill;
            w14.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.fixed1 = new global::Gtk.Fixed();
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            this.table2.Add(this.fixed1);
            global::Gtk.Table.TableChild w15 = ((global::Gtk.Table.TableChild)(this.table2[this.fixed1]));
            w15.LeftAttach = ((uint)(1));
            w15.RightAttach = ((uint)(2));
            w15.YOptions = global::Gtk.AttachOptions.Fill;
            this.vbox1.Add(this.table2);
            global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.vbox1[this.table2]));
            w16.Position = 3;
            w16.Expand = false;
            w16.Fill = false;

            /* VBOX Styling */
            this.vbox1.BorderWidth = 15;

            /* Window Size */
            this.WidthRequest = 346;
            // Window, vbox1 and root all request 346 by 453, so the content fills the borderless
            // window exactly.
            this.HeightRequest = 453;
            this.vbox1.WidthRequest = 346;
            this.vbox1.HeightRequest = 453;

            // The root Fixed allows absolute placement and carries the background color that
            // SkinUtilsUI paints over the same 346 by 453 area.
            Gtk.Fixed root = new Gtk.Fixed
            {
                WidthRequest = 346,
                HeightRequest = 453
            };

            /* Background Styling */
            SkinUtilsUI.Background.SetFixedBackgroundColor(root, 346, 453);

            /* Titles Styling */
            SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { this.lblHeader, label2 }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            // vbox1 goes to the top-left corner of root.
            root.Put(this.vbox1, 0, 0);

            this.Add(root);

            // Left hidden here; the LockCardUI constructor calls ShowAll once its mode-specific
            // setup and event hookups are done.
            this.Hide();
        }
    }
}
