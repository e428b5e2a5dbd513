/*
 * A modal customer picker for delivery orders. The operator searches the active customers, sees
 * the selected customer's details and past document headers, and picks a header to list its lines.
 * The pick is then handed to ClientSelected subscribers, either the customer alone or the customer
 * with the chosen header and its lines, and the window destroys itself. The constructor must call
 * Build, then InitializeUI, then Initialize, because each step uses widgets created by the one
 * before. Picking a customer loads the header history on a worker thread and applies the result on
 * the GTK thread. Results from superseded requests are dropped by comparing request counters.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business;
using System.Linq;
using RalnoRa;
using Gdk;
using RalnoRa.Framework;
using static XRest.SkinUtilsUI;
using System.Text.RegularExpressions;

namespace XRest
{
    /// <summary>
    /// Undecorated top-level window used as a dialog. Its whole widget tree hangs off a Gtk.Fixed
    /// background sized to the scaled 1024x768 design resolution.
    /// </summary>
    public class DeliveryDG : Gtk.Window
    {
        #region Enums and Classes

        /// <summary>
        /// Payload of ClientSelected. Customer is always set. DocumentHeader and DocumentBodysList
        /// stay null unless the btnCEncomenda button made the selection; then they hold the
        /// selected header and the line list shown for it at that moment.
        /// </summary>
        public struct CustomerDeliveryData
        {
            public Entity Customer;
            public DocumentHeaderBE DocumentHeader;
            public List<DocumentBodyBE> DocumentBodysList;
        };

        #endregion

        private Gtk.VBox vbox3;
        private Gtk.HBox hBoxMain;
        private Gtk.HBox hbox2;
        private Gtk.VBox vBoxLeft;
        private Gtk.HBox hbox3;
        private Gtk.Label lblPesquisa;
        private Gtk.HSeparator hseparator1;
        private Gtk.VBox vBoxLeftTable;
        private Gtk.HBox hbox9;
        private Gtk.EventBox evtAddCustomer;
        private Gtk.EventBox evtSair;
        private Gtk.VSeparator vseparator1;
        private Gtk.VBox vBoxMiddle;
        private Gtk.HBox hbox5;
        private Gtk.Label lblCliente;
        private Gtk.HSeparator hseparator2;
        private Gtk.Table table1;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView txtAddress;
        private Gtk.HBox hbox1;
        private Gtk.Label label10;
        private Gtk.Label lblCustomerId;
        private Gtk.Label label11;
        private Gtk.HBox hbox10;
        private Gtk.ScrolledWindow GtkScrolledWindow1;
        private Gtk.TextView txtObs;
        private Gtk.VBox vbox2;
        private XDctrButtonWT btnMoreObs;
        private Gtk.HBox hbox6;
        private Gtk.Entry txtPhone;
        private Gtk.Label label9;
        private Gtk.Entry txtMobilePhone;
        private Gtk.Label label4;
        private Gtk.Label label5;
        private Gtk.Label label6;
        private Gtk.Label label7;
        private Gtk.Label label8;
        private Gtk.Entry txtName;
        private Gtk.HBox hbox7;
        private Gtk.Label lblHistorico;
        private Gtk.HSeparator hseparator3;
        private Gtk.VBox vBoxMiddleTable1;
        private Gtk.HBox hbox8;
        private Gtk.Label lblMovimento;
        private Gtk.HSeparator hseparator4;
        private Gtk.VBox vBoxMiddleTable2;
        /// <summary>
        /// Left-hand customer search grid, built in Initialize from _listVisibleCustomers. Its
        /// TreeView cursor drives the details panel and the history load.
        /// </summary>
        private SearchEntityWT<Entity> customersDGL;
        /// <summary>
        /// Middle grid of past document headers for the selected customer. It is refilled from
        /// worker-thread results, and its cursor enables the second order button and loads the
        /// lines grid.
        /// </summary>
        private DataGridList<DocumentHeaderBE> customerRecipesDGL;
        /// <summary>
        /// Grid of lines for the selected header. It is cleared whenever another customer is
        /// picked, so it never shows another customer's lines.
        /// </summary>
        private DataGridList<DocumentBodyBE> customerMovementsDGL;
        /// <summary>
        /// One-based paging offset into the customer's header history. It is reset to 1 when a
        /// customer is picked and raised by 10 per pagination click, so the offsets passed on run
        /// 0, 10, 20 and so on.
        /// </summary>
        private int recipesIndex;
        /// <summary>
        /// Counts history loads; only the result of the most recent one is shown.
        /// </summary>
        private int recipesRequest;
        /// <summary>
        /// Button for a selection without a header. The add-customer flow also clicks it from code
        /// once a new customer is saved.
        /// </summary>
        private XDctrButtonWT btnRealizarEncomendaSFactura;
        /// <summary>
        /// Button for a selection with a header. It starts insensitive and becomes sensitive once a
        /// header row gets the cursor.
        /// </summary>
        private XDctrButtonWT btnRealizarEncomendaCFactura;
        private Gtk.Label lblTotal;

        /// <summary>
        /// Customers currently bound to the search grid. Initialize fills it with the filtered
        /// global list; the add-customer handler empties it and leaves only the newly created
        /// customer.
        /// </summary>
        List<Entity> _listVisibleCustomers = new List<Entity>();

        /// <summary>
        /// Raised from HandleUserSelection just before the window destroys itself, with the chosen
        /// customer and optionally a header and its lines.
        /// </summary>
        public event ClientSelectedHandler ClientSelected;
        public delegate void ClientSelectedHandler(CustomerDeliveryData userAndId);

        /// <summary>
        /// Makes the window modal and transient for the caller's window with a dialog hint, so it
        /// stays above and blocks the main window while open.
        /// </summary>
        public DeliveryDG(Gtk.Window mainWindow) :
                base(Gtk.WindowType.Toplevel)
        {
            this.Modal = true;
            this.TransientFor = mainWindow;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            // Build must run before InitializeUI and Initialize: both attach handlers and children
            // to fields that only exist after Build.
            this.Build();

            this.SetPosition(Gtk.WindowPosition.Center);
            this.Decorated = false;

            // The setting is compared trimmed and upper-cased, so a value such as " fullscreen "
            // also switches to fullscreen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                this.Fullscreen();
            }

            InitializeUI();

            Initialize();

            // customersDGL exists only after Initialize, so focus is set last; typing then goes
            // straight into the customer search entry.
            this.Focus = customersDGL.SearchEntry;
        }

        /// <summary>
        /// Builds the static layout. A left column holds the search heading, the grid container and
        /// the button row. A middle column packed at the end holds the customer form, the history
        /// heading and grid container, and the lines heading and grid container. Everything sits in
        /// vbox3, which is placed at 0,0 on a Fixed background. The grids themselves are added
        /// later by Initialize into vBoxLeftTable, vBoxMiddleTable1 and vBoxMiddleTable2.
        /// </summary>
        protected virtual void Build()
        {
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(1024);
            this.HeightRequest = ViewUtils.scaleHeight(768);
            this.Name = "XRest.DeliveryDG";
            this.Title = string.Format("Take Away");
            this.SetPosition(Gtk.WindowPosition.Center);

            this.vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = ViewUtils.scale(6);

            this.hBoxMain = new Gtk.HBox();
            this.hBoxMain.Name = "hBoxMain";
            this.hBoxMain.Spacing = ViewUtils.scale(6);
            this.hBoxMain.BorderWidth = 10;

            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = ViewUtils.scale(6);

            this.vBoxLeft = new Gtk.VBox();
            this.vBoxLeft.Name = "vBoxLeft";
            this.vBoxLeft.Spacing = ViewUtils.scale(6);

            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = ViewUtils.scale(6);

            this.lblPesquisa = new Gtk.Label();
            this.lblPesquisa.Name = "lblPesquisa";
            this.lblPesquisa.LabelProp = string.Format(Language.Translate(10432));
            this.hbox3.Add(this.lblPesquisa);
            // Expand and Fill off keep the heading at its natural width, so the separator packed
            // next to it takes the rest of the row.
            Gtk.Box.BoxChild w1 = (Gtk.Box.BoxChild)this.hbox3[this.lblPesquisa];
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;

            this.hseparator1 = new Gtk.HSeparator();
            this.hseparator1.Name = "hseparator1";
            this.hbox3.Add(this.hseparator1);
            ((Gtk.Box.BoxChild)this.hbox3[this.hseparator1]).Position = 1;

            this.vBoxLeft.Add(this.hbox3);
            Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild)this.vBoxLeft[this.hbox3];
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;

            // Empty container; Initialize packs the customer search grid into it.
            this.vBoxLeftTable = new Gtk.VBox();
            this.vBoxLeftTable.Name = "vBoxLeftTable";
            this.vBoxLeftTable.Spacing = 6;
            this.vBoxLeft.BorderWidth = 10;
            this.vBoxLeft.Add(this.vBoxLeftTable);
            ((Gtk.Box.BoxChild)this.vBoxLeft[this.vBoxLeftTable]).Position = 2;

            // Button row under the customer grid. InitializeUI packs a Fixed into it that holds
            // the add, order and cancel buttons.
            this.hbox9 = new Gtk.HBox();
            this.hbox9.Name = "hbox9";
            this.hbox9.Spacing = 6;

            this.evtAddCustomer = new Gtk.EventBox();
            this.evtAddCustomer.WidthRequest = ViewUtils.scale(10);
            this.evtAddCustomer.Name = "evtAddCustomer";
            ((Gtk.Box.BoxChild)this.hbox9[this.evtAddCustomer]).Position = 0;

            this.evtSair = new Gtk.EventBox();
            this.evtSair.WidthRequest = ViewUtils.scale(10);
            this.evtSair.Name = "evtSaveCustomers";
            this.hbox9.Homogeneous = false;
            ((Gtk.Box.BoxChild)this.hbox9[this.evtSair]).Position = 1;

            this.vBoxLeft.Add(this.hbox9);
            ((Gtk.Box.BoxChild)this.vBoxLeft[this.hbox9]).Position = 3;

            this.hbox2.Add(this.vBoxLeft);
            ((Gtk.Box.BoxChild)this.hbox2[this.vBoxLeft]).Position = 0;
            // The vertical separator sits between the left and middle columns at its natural size.
            Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild)this.hbox2[this.vseparator1];
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;

            this.hBoxMain.Add(this.hbox2);
            ((Gtk.Box.BoxChild)this.hBoxMain[this.hbox2]).Position = 0;

            this.vBoxMiddle = new Gtk.VBox();
            this.vBoxMiddle.Name = "vBoxMiddle";
            this.vBoxMiddle.Spacing = ViewUtils.scale(6);

            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = ViewUtils.scale(0);

            // Heading above the customer form. Yalign 1 puts the text on the bottom of its row,
            // level with the separator line.
            this.lblCliente = new Gtk.Label();
            this.lblCliente.Name = "lblCliente";
            this.lblCliente.LabelProp = string.Format(Language.Translate(4235));
            this.lblCliente.Yalign = 1F;
            this.hbox5.Add(this.lblCliente);
            Gtk.Box.BoxChild w4 = (Gtk.Box.BoxChild)this.hbox5[this.lblCliente];
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;

            this.hseparator2 = new Gtk.HSeparator();
            this.hseparator2.Name = "hseparator2";
            this.hbox5.Add(this.hseparator2);
            ((Gtk.Box.BoxChild)this.hbox5[this.hseparator2]).Position = 1;

            this.vBoxMiddle.Add(this.hbox5);
            Gtk.Box.BoxChild w5 = (Gtk.Box.BoxChild)this.vBoxMiddle[this.hbox5];
            w5.Position = 0;
            w5.Expand = false;
            w5.Fill = false;

            // Customer form grid of 5 rows by 2 columns: labels in column 0 and values in column
            // 1. Row 0 is the bracketed id, row 1 the name, row 2 the address, row 3 the phones
            // and row 4 the observations with their buttons.
            this.table1 = new Gtk.Table(5, 2, false);
            this.table1.WidthRequest = ViewUtils.scale(300);
            this.table1.Name = "table1";
            this.table1.RowSpacing = 6;
            this.table1.ColumnSpacing = 6;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.HeightRequest = ViewUtils.scaleHeight(50);
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;

            this.txtAddress = new Gtk.TextView();
            this.txtAddress.WidthRequest = ViewUtils.scale(40);
            this.txtAddress.HeightRequest = ViewUtils.scaleHeight(40);
            this.txtAddress.CanFocus = true;
            this.txtAddress.Name = "txtAddress";
            this.GtkScrolledWindow.Add(this.txtAddress);
            this.table1.Add(this.GtkScrolledWindow);
            // Address box in row 2, column 1. Fill without Expand keeps the row at the scrolled
            // window's requested height.
            Gtk.Table.TableChild w6 = (Gtk.Table.TableChild)this.table1[this.GtkScrolledWindow];
            w6.TopAttach = 2;
            w6.BottomAttach = 3;
            w6.LeftAttach = 1;
            w6.RightAttach = 2;
            w6.XOptions = Gtk.AttachOptions.Fill;
            w6.YOptions = Gtk.AttachOptions.Fill;

            // Row 0 value: the customer key shown between literal bracket labels, for example
            // [123]. It has no TopAttach, so it stays in row 0.
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.label10 = new Gtk.Label();
            this.label10.Name = "label10";
            this.label10.LabelProp = string.Format("[");
            this.hbox1.Add(this.label10);
            Gtk.Box.BoxChild w7 = (Gtk.Box.BoxChild)this.hbox1[this.label10];
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;

            this.lblCustomerId = new Gtk.Label();
            this.lblCustomerId.Name = "lblCustomerId";
            this.hbox1.Add(this.lblCustomerId);
            Gtk.Box.BoxChild w8 = (Gtk.Box.BoxChild)this.hbox1[this.lblCustomerId];
            w8.Position = 1;
            w8.Expand = false;
            w8.Fill = false;

            this.label11 = new Gtk.Label();
            this.label11.Name = "label11";
            this.label11.LabelProp = string.Format("]");
            this.hbox1.Add(this.label11);
            Gtk.Box.BoxChild w9 = (Gtk.Box.BoxChild)this.hbox1[this.label11];
            w9.Position = 2;
            w9.Expand = false;
            w9.Fill = false;

            this.table1.Add(this.hbox1);
            Gtk.Table.TableChild w10 = (Gtk.Table.TableChild)this.table1[this.hbox1];
            w10.LeftAttach = 1;
            w10.RightAttach = 2;
            w10.XOptions = Gtk.AttachOptions.Fill;
            w10.YOptions = Gtk.AttachOptions.Fill;

            this.hbox10 = new Gtk.HBox();
            this.hbox10.Name = "hbox10";
            this.hbox10.Spacing = 6;

            this.GtkScrolledWindow1 = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow1.HeightRequest = 50;
            this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
            this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;

            this.txtObs = new Gtk.TextView();
            this.txtObs.CanFocus = true;
            this.txtObs.Name = "txtObs";
            this.GtkScrolledWindow1.Add(this.txtObs);
            this.hbox10.Add(this.GtkScrolledWindow1);
            ((Gtk.Box.BoxChild)this.hbox10[this.GtkScrolledWindow1]).Position = 0;

            // Column next to the observations box holding the more-observations button and the
            // customer edit button.
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.btnMoreObs = new XDctrButtonWT(ButtonType.Obs);
            this.btnMoreObs.CanFocus = true;
            this.btnMoreObs.Name = "btnMoreObs";
            Gtk.HBox hboxObsButtons = new Gtk.HBox(false, 5);
            hboxObsButtons.PackStart(this.btnMoreObs);
            XDctrButtonWT btnCustomerDetails = new XDctrButtonWT(ButtonType.Edit);
            // The edit button is local and is only reachable through this handler, which opens the
            // full customer editor.
            btnCustomerDetails.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleButtonCustomerDetailsClicked);
            hboxObsButtons.PackStart(btnCustomerDetails);
            this.vbox2.Add(hboxObsButtons);
            // hboxObsButtons is the direct child of vbox2, so btnMoreObs is looked up here as a
            // child of vbox2.
            Gtk.Box.BoxChild w11 = (Gtk.Box.BoxChild)this.vbox2[this.btnMoreObs];
            w11.Position = 0;
            w11.Expand = false;
            w11.Fill = false;

            this.hbox10.Add(this.vbox2);
            Gtk.Box.BoxChild w12 = (Gtk.Box.BoxChild)this.hbox10[this.vbox2];
            w12.Position = 1;
            w12.Expand = false;
            w12.Fill = false;

            this.table1.Add(this.hbox10);
            Gtk.Table.TableChild w13 = (Gtk.Table.TableChild)this.table1[this.hbox10];
            w13.TopAttach = 4;
            w13.BottomAttach = 5;
            w13.LeftAttach = 1;
            w13.RightAttach = 2;
            w13.XOptions = Gtk.AttachOptions.Fill;
            w13.YOptions = Gtk.AttachOptions.Fill;

            // Row 3 value: main phone entry, a translated separator label, then the mobile phone
            // entry.
            this.hbox6 = new Gtk.HBox();
            this.hbox6.WidthRequest = ViewUtils.scale(390);
            this.hbox6.Name = "hbox6";
            this.hbox6.Spacing = ViewUtils.scale(6);

            this.txtPhone = new Gtk.Entry();
            this.txtPhone.WidthRequest = ViewUtils.scale(100);
            this.txtPhone.CanFocus = true;
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.IsEditable = true;
            this.txtPhone.InvisibleChar = '●';
            this.hbox6.Add(this.txtPhone);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtPhone]).Position = 0;

            this.label9 = new Gtk.Label();
            this.label9.Name = "label9";
            this.label9.LabelProp = string.Format(Language.Translate(4266));
            this.hbox6.Add(this.label9);
            Gtk.Box.BoxChild w14 = (Gtk.Box.BoxChild)this.hbox6[this.label9];
            w14.Position = 1;
            w14.Expand = false;
            w14.Fill = false;

            this.txtMobilePhone = new Gtk.Entry();
            this.txtMobilePhone.WidthRequest = ViewUtils.scale(100);
            this.txtMobilePhone.CanFocus = true;
            this.txtMobilePhone.Name = "txtMobilePhone";
            this.txtMobilePhone.IsEditable = true;
            this.txtMobilePhone.InvisibleChar = '●';
            this.hbox6.Add(this.txtMobilePhone);
            ((Gtk.Box.BoxChild)this.hbox6[this.txtMobilePhone]).Position = 2;

            this.table1.Add(this.hbox6);
            Gtk.Table.TableChild w15 = (Gtk.Table.TableChild)this.table1[this.hbox6];
            w15.TopAttach = 3;
            w15.BottomAttach = 4;
            w15.LeftAttach = 1;
            w15.RightAttach = 2;
            w15.XOptions = Gtk.AttachOptions.Fill;
            w15.YOptions = Gtk.AttachOptions.Fill;

            // Row 0 label. Table.Add with no attach values set leaves it in row 0, column 0.
            this.label4 = new Gtk.Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = string.Format(Language.Translate(10314) + ":");
            this.label4.Xalign = 0F;
            this.table1.Add(this.label4);
            Gtk.Table.TableChild w16 = (Gtk.Table.TableChild)this.table1[this.label4];
            w16.XOptions = Gtk.AttachOptions.Fill;
            w16.YOptions = Gtk.AttachOptions.Fill;

            this.label5 = new Gtk.Label();
            this.label5.Name = "label5";
            this.label5.Xalign = 0F;
            this.label5.LabelProp = string.Format(Language.Translate(103) + ":");
            this.table1.Add(this.label5);
            Gtk.Table.TableChild w17 = (Gtk.Table.TableChild)this.table1[this.label5];
            w17.TopAttach = 1;
            w17.BottomAttach = 2;
            w17.XOptions = Gtk.AttachOptions.Fill;
            w17.YOptions = Gtk.AttachOptions.Fill;

            this.label6 = new Gtk.Label();
            this.label6.Name = "label6";
            this.label6.Xalign = 0F;
            this.label6.Yalign = 0F;
            this.label6.LabelProp = string.Format(Language.Translate(2504) + ":");
            this.table1.Add(this.label6);
            Gtk.Table.TableChild w18 = (Gtk.Table.TableChild)this.table1[this.label6];
            w18.TopAttach = 2;
            w18.BottomAttach = 3;
            w18.XOptions = Gtk.AttachOptions.Fill;
            w18.YOptions = Gtk.AttachOptions.Fill;

            this.label7 = new Gtk.Label();
            this.label7.Name = "label7";
            this.label7.Xalign = 0F;
            this.label7.LabelProp = string.Format(Language.Translate(2502) + ":");
            this.table1.Add(this.label7);
            Gtk.Table.TableChild w19 = (Gtk.Table.TableChild)this.table1[this.label7];
            w19.TopAttach = 3;
            w19.BottomAttach = 4;
            w19.XOptions = Gtk.AttachOptions.Fill;
            w19.YOptions = Gtk.AttachOptions.Fill;

            this.label8 = new Gtk.Label();
            this.label8.Name = "label8";
            this.label8.Xalign = 0F;
            this.label8.Yalign = 0F;
            this.label8.LabelProp = string.Format(Language.Translate(2511) + ":");
            this.table1.Add(this.label8);
            Gtk.Table.TableChild w20 = (Gtk.Table.TableChild)this.table1[this.label8];
            w20.TopAttach = 4;
            w20.BottomAttach = 5;
            w20.XOptions = Gtk.AttachOptions.Fill;
            w20.YOptions = Gtk.AttachOptions.Fill;

            // Row 1 value: the customer name entry. InitializeUI makes it insensitive, so the form
            // only displays data.
            this.txtName = new Gtk.Entry();
            this.txtName.WidthRequest = ViewUtils.scale(150);
            this.txtName.CanFocus = true;
            this.txtName.Name = "txtName";
            this.txtName.IsEditable = true;
            this.txtName.InvisibleChar = '●';
            this.table1.Add(this.txtName);
            Gtk.Table.TableChild w21 = (Gtk.Table.TableChild)this.table1[this.txtName];
            w21.TopAttach = 1;
            w21.BottomAttach = 2;
            w21.LeftAttach = 1;
            w21.RightAttach = 2;
            w21.XOptions = Gtk.AttachOptions.Fill;
            w21.YOptions = Gtk.AttachOptions.Fill;

            this.vBoxMiddle.Add(this.table1);
            Gtk.Box.BoxChild w22 = (Gtk.Box.BoxChild)this.vBoxMiddle[this.table1];
            w22.Position = 1;
            w22.Expand = false;
            w22.Fill = false;

            this.hbox7 = new Gtk.HBox();
            this.hbox7.Name = "hbox7";
            this.hbox7.Spacing = 6;

            this.lblHistorico = new Gtk.Label();
            this.lblHistorico.Name = "lblHistorico";
            this.lblHistorico.LabelProp = string.Format(Language.Translate(10433));
            this.hbox7.Add(this.lblHistorico);
            Gtk.Box.BoxChild w23 = (Gtk.Box.BoxChild)this.hbox7[this.lblHistorico];
            w23.Position = 0;
            w23.Expand = false;
            w23.Fill = false;

            this.hseparator3 = new Gtk.HSeparator();
            this.hseparator3.Name = "hseparator3";
            this.hbox7.Add(this.hseparator3);
            ((Gtk.Box.BoxChild)this.hbox7[this.hseparator3]).Position = 1;

            this.vBoxMiddle.Add(this.hbox7);
            Gtk.Box.BoxChild w24 = (Gtk.Box.BoxChild)this.vBoxMiddle[this.hbox7];
            w24.Position = 2;
            w24.Expand = false;
            w24.Fill = false;

            // Empty container; Initialize packs the header grid and the pagination button into it.
            this.vBoxMiddleTable1 = new Gtk.VBox();
            this.vBoxMiddleTable1.Name = "vBoxMiddleTable1";
            this.vBoxMiddleTable1.Spacing = 6;
            this.vBoxMiddle.Add(this.vBoxMiddleTable1);
            Gtk.Box.BoxChild w25 = (Gtk.Box.BoxChild)this.vBoxMiddle[this.vBoxMiddleTable1];
            w25.Position = 3;
            w25.Expand = false;
            w25.Fill = false;

            this.hbox8 = new Gtk.HBox();
            this.hbox8.Name = "hbox8";
            this.hbox8.Spacing = 6;

            this.lblMovimento = new Gtk.Label();
            this.lblMovimento.Name = "lblMovimento";
            this.lblMovimento.LabelProp = string.Format(Language.Translate(10434));
            this.hbox8.Add(this.lblMovimento);
            Gtk.Box.BoxChild w26 = (Gtk.Box.BoxChild)this.hbox8[this.lblMovimento];
            w26.Position = 0;
            w26.Expand = false;
            w26.Fill = false;

            this.hseparator4 = new Gtk.HSeparator();
            this.hseparator4.Name = "hseparator4";
            this.hbox8.Add(this.hseparator4);
            ((Gtk.Box.BoxChild)this.hbox8[this.hseparator4]).Position = 1;

            this.vBoxMiddle.Add(this.hbox8);
            Gtk.Box.BoxChild w27 = (Gtk.Box.BoxChild)this.vBoxMiddle[this.hbox8];
            w27.Position = 4;
            w27.Expand = false;
            w27.Fill = false;

            // Empty container; Initialize packs the lines grid into it.
            this.vBoxMiddleTable2 = new Gtk.VBox();
            this.vBoxMiddleTable2.Name = "vBoxMiddleTable2";
            this.vBoxMiddleTable2.Spacing = 6;
            this.vBoxMiddle.Add(this.vBoxMiddleTable2);
            ((Gtk.Box.BoxChild)this.vBoxMiddle[this.vBoxMiddleTable2]).Position = 5;

            this.hBoxMain.Add(this.vBoxMiddle);
            Gtk.Box.BoxChild w28 = (Gtk.Box.BoxChild)this.hBoxMain[this.vBoxMiddle];
            // Packed from the end, so the middle column sits at the right-hand end of hBoxMain.
            // Initialize later makes hBoxMain homogeneous, giving both columns equal width.
            w28.PackType = Gtk.PackType.End;
            w28.Position = 1;
            w28.Expand = false;
            w28.Fill = false;

            this.vbox3.Add(this.hBoxMain);
            ((Gtk.Box.BoxChild)this.vbox3[this.hBoxMain]).Position = 0;

            Gtk.Fixed background = new Gtk.Fixed();
            background.WidthRequest = ViewUtils.scale(1024);
            background.HeightRequest = ViewUtils.scaleHeight(768);
            // The background colour is applied to the Fixed at the same scaled size as the window,
            // so it covers the whole window area.
            SkinUtilsUI.Background.SetFixedBackgroundColor(background, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            this.vbox3.WidthRequest = ViewUtils.scale(1024);
            this.vbox3.HeightRequest = ViewUtils.scaleHeight(768);
            this.vbox3.BorderWidth = 5;
            background.Put(this.vbox3, 0, 0);

            // Applies the paragraph font to the form labels, including the bracket labels and the
            // id label, so the id reads as one unit.
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { label6, label5, label4, label7, label8, label9, label10, label11, lblCustomerId }, false, SkinUtilsUI.Font.FontSize.Paragraph3, false);

            // The window shows itself at the end of Build, which runs before InitializeUI and
            // Initialize add their widgets.
            this.Add(background);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = ViewUtils.scale(1024);
            this.DefaultHeight = ViewUtils.scaleHeight(768);
            this.Show();
        }

        /// <summary>
        /// Makes the customer form read-only and adds the button row and its handlers. The add
        /// button creates a customer and selects it at once; the cancel button resets the order
        /// screen state and closes; the more-observations button opens an observations editor. The
        /// handlers read customersDGL only when clicked, by which time Initialize has created it.
        /// </summary>
        public void InitializeUI()                                                            
        {
            lblCliente.ModifyFont(Pango.FontDescription.FromString("Bold 12"));
            lblHistorico.ModifyFont(Pango.FontDescription.FromString("Bold 12"));
            lblMovimento.ModifyFont(Pango.FontDescription.FromString("Bold 12"));
            lblPesquisa.ModifyFont(Pango.FontDescription.FromString("Bold 12"));

            // All form fields are insensitive and not editable. They only mirror the selected
            // customer, so changes go through the edit and observations dialogs.
            txtObs.Sensitive = false;
            txtObs.Editable = false;

            txtName.Sensitive = false;
            txtMobilePhone.Sensitive = false;
            txtPhone.Sensitive = false;
            txtAddress.Sensitive = false;
            txtAddress.Editable = false;

            vBoxLeft.WidthRequest = ViewUtils.scale(100);

            #region Add Customer button

            var buttonAdd = new Fixed();
            buttonAdd = new Fixed();
            buttonAdd.Add(GTKViewUtils.GenerateImage(Constant.PathImageControls + "add_small.png"));
            buttonAdd.WidthRequest = ViewUtils.scale(50);
            evtAddCustomer.Add(buttonAdd);

            var btnAddCustomer = new XDctrButtonWT(ButtonType.Add_POS);
            btnAddCustomer.Text = Language.Translate(14421);
            btnAddCustomer.HeightRequest = ViewUtils.scaleHeight(50);
            btnAddCustomer.WidthRequest = ViewUtils.scaleHeight(85);
            // Opens the temporary customer editor. When the edit is done, the grid is rebound to a
            // one-item list holding the new customer, row 0 is selected (Count - 1 with one item),
            // and the order button is clicked from code. That completes the selection and closes
            // this window in one step.
            btnAddCustomer.Clicked += (XDctrButtonWT a) =>
            {
                CustomerTempUI customerEdition = new CustomerTempUI(this, false);
                customerEdition.editionDoneEvent += delegate (Entity customer)
                {
                    _listVisibleCustomers.Clear();
                    _listVisibleCustomers.Add(customer);
                    customersDGL.DataSource = _listVisibleCustomers;
                    customersDGL.DataGrid.SelectedRow = _listVisibleCustomers.Count - 1;

                    btnRealizarEncomendaSFactura.Click();
                };
            };

            evtAddCustomer.WidthRequest = ViewUtils.scale(50);

            #endregion

            #region Back button

            var buttonExit = new Fixed();
            buttonExit = new Fixed();
            buttonExit.Add(GTKViewUtils.GenerateImage(Constant.PathImageControls + "exit.png", 30, 30));
            buttonExit.WidthRequest = ViewUtils.scale(50);
            var btnSair = new XDctrButtonWT(ButtonType.XDctrButtonExitWT);
            btnSair.HeightRequest = ViewUtils.scaleHeight(50);
            btnSair.WidthRequest = ViewUtils.scale(50);
            evtSair.Add(buttonExit);
            evtSair.WidthRequest = ViewUtils.scale(50);
            // Closing only destroys the window; ClientSelected is not raised on this path.
            btnSair.Clicked += (XDctrButtonWT a) => { this.Destroy(); };

            #endregion

            #region Order buttons

            // The order buttons go into a Fixed so they keep their requested sizes instead of
            // stretching across hbox9.
            var btnsFixed = new Fixed();
            hbox9.PackStart(btnsFixed);

            btnRealizarEncomendaSFactura = new XDctrButtonWT();
            btnRealizarEncomendaSFactura.Text = Language.Translate(13512);
            btnRealizarEncomendaSFactura.Name = "btnSEncomenda";

            btnRealizarEncomendaCFactura = new XDctrButtonWT();
            btnRealizarEncomendaCFactura.Text = Language.Translate(13513);
            btnRealizarEncomendaCFactura.Name = "btnCEncomenda";

            // Both order buttons share one handler, which tells them apart by the Name set just
            // above.
            btnRealizarEncomendaSFactura.Clicked += HandleUserSelection;
            btnRealizarEncomendaCFactura.Clicked += HandleUserSelection;

            btnRealizarEncomendaSFactura.HeightRequest = ViewUtils.scaleHeight(50);
            btnRealizarEncomendaSFactura.WidthRequest = ViewUtils.scale(150);

            btnRealizarEncomendaCFactura.HeightRequest = ViewUtils.scaleHeight(50);
            btnRealizarEncomendaCFactura.WidthRequest = ViewUtils.scale(150);

            // Disabled until a header row gets the cursor (see the CursorChanged handler in
            // Initialize), because that button needs a selected header.
            btnRealizarEncomendaCFactura.Sensitive = false;

            var btnCancel = new XDctrButtonWT(ButtonType.XDctrButtonExitWT);
            btnCancel.Text = "";
            btnCancel.HeightRequest = ViewUtils.scaleHeight(50);
            // Cancel goes through the ItemsSelectionWT singleton. It calls DELMESA for
            // DeliveryBoardNumber, clears DeliveryModuleDG and calls APAGAT(false, false, null),
            // then destroys the window without raising ClientSelected.
            btnCancel.Clicked += (a) =>
            {
                ItemsSelectionWT.GetInstance().DELMESA(ItemsSelectionWT.DeliveryBoardNumber);
                ItemsSelectionWT.GetInstance().DeliveryModuleDG = null;
                ItemsSelectionWT.GetInstance().APAGAT(false, false, null);
                this.Destroy();
            };

            var pack = new Gtk.HBox();
            pack.PackStart(btnAddCustomer, false, false, 6);
            pack.PackStart(btnRealizarEncomendaSFactura, false, false, 6);
            pack.PackStart(btnRealizarEncomendaCFactura, false, false, 6);
            pack.PackStart(btnCancel, false, false, 6);

            btnsFixed.Put(pack, 0, ViewUtils.scaleHeight(2));

            #endregion

            lblTotal = new Label("00.00");
            lblTotal.ModifyFont(Pango.FontDescription.FromString("Bold 30"));
            lblTotal.ModifyFg(StateType.Normal, new Color(255, 255, 255));

            EventBox keyboardNumber;
            Fixed fixd = new Fixed();
            Fixed fixd2 = new Fixed();
            EventBox evtKeyboard = new EventBox();
            keyboardNumber = new EventBox();
            Gtk.Button fds = new Gtk.Button("$");
            fds.ModifyFont(Pango.FontDescription.FromString("Bold 20"));
            fds.WidthRequest = ViewUtils.scale(50);
            fds.HeightRequest = ViewUtils.scaleHeight(50);
            evtKeyboard.VisibleWindow = false;
            fixd.Add(fds);
            evtKeyboard.Add(fixd);
            Gtk.Button btoTextkeyboard = new Gtk.Button(Language.Translate(900));
            btoTextkeyboard.ModifyFont(Pango.FontDescription.FromString("Bold 20"));
            btoTextkeyboard.WidthRequest = ViewUtils.scale(50);
            btoTextkeyboard.HeightRequest = ViewUtils.scaleHeight(50);
            keyboardNumber.VisibleWindow = false;
            fixd2.Add(btoTextkeyboard);
            keyboardNumber.Add(fixd2);

            #region More Obs

            // Opens the observations editor only when a customer is selected and the current
            // employee number matches an entry in the global employee list; otherwise the click
            // does nothing.
            btnMoreObs.Clicked += (XDctrButtonWT a) =>
            {
                var entity = customersDGL.DataGrid.GetSelectedDocument();
                var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
                if (entity != null && user != null)
                {
                    var scr = new CustomerObsUI(this, entity, true);
                    // When the editor is destroyed, the box is refilled from the same Entity
                    // object's Obs, so it shows whatever that object holds at that point.
                    scr.Destroyed += delegate (object sender, EventArgs e)
                    {
                        txtObs.Buffer.Text = entity.Obs;
                    };
                    scr.ShowAll();
                }
            };

            #endregion
        }

        /// <summary>
        /// Completes the selection for either order button. A customer must be selected, or an
        /// error is shown and nothing else happens. MainWindow.SetCustomer runs before the header
        /// check, so it has already been called when the btnCEncomenda path stops for lack of a
        /// header.
        /// </summary>
        private void HandleUserSelection(object sender)
        {
            if (customersDGL.DataGrid.GetSelectedDocument() == null)
            {
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(14409));
                return;
            }

            MainWindow.SetCustomer(customersDGL.DataGrid.GetSelectedDocument().KeyId);

            CustomerDeliveryData customerAndRecipeData;
            customerAndRecipeData = new CustomerDeliveryData();
            customerAndRecipeData.Customer = customersDGL.DataGrid.GetSelectedDocument();
            customerAndRecipeData.DocumentHeader = null;
            customerAndRecipeData.DocumentBodysList = null;

            // The name test depends on the Name assigned in InitializeUI; renaming that button
            // would send it down the customer-only branch.
            if (((XDctrButtonWT)sender).Name.Equals("btnCEncomenda"))
            {
                // The btnCEncomenda path also needs a selected header. Without one it shows an
                // error and keeps the window open.
                if (customerRecipesDGL.GetSelectedDocument() == null)
                {
                    MessageDG.ShowError(Constant.ApplicationName, Language.Translate(14410));

                    return;
                }
                customerAndRecipeData.DocumentHeader = customerRecipesDGL.GetSelectedDocument();
                // Passes the list currently shown in the lines grid, which PopulateMovements
                // filled for the selected header.
                customerAndRecipeData.DocumentBodysList = customerMovementsDGL.DocumentList;
                ClientSelected(customerAndRecipeData);
                this.Destroy();
            }
            else
            {
                ClientSelected(customerAndRecipeData);
                this.Destroy();
            }
        }

        /// <summary>
        /// Builds the three grids and wires their events. Only customers are listed, and only if
        /// their name is not empty, their KeyId is not "0", they are not inactive, and Types is
        /// null, empty or contains key 0. A customer whose Types holds only key 1, for example, is
        /// left out.
        /// </summary>
        public void Initialize()
        {
            _listVisibleCustomers = GlobalVars.GlobalListEntity.Where(c =>
                (c.IsCustomer && !String.IsNullOrEmpty(c.Name) && c.KeyId != "0" &&
                (c.Types == null || c.Types.Count == 0 || c.Types.ContainsKey(0)) && !c.Inactive)).ToList();
            if (_listVisibleCustomers == null) { _listVisibleCustomers = new List<Entity>(); }
            // Each column spec is "translated header,PropertyName": the text after the comma names
            // the Entity property shown in that column.
            customersDGL = new SearchEntityWT<Entity>(
                _listVisibleCustomers,
                    new string[]
               {
                    Language.Translate(4251) + ",KeyId",
                    Language.Translate(2501) + ",Name",
                    Language.Translate(2513) + ",Vat",
                    Language.Translate(2502)+ ",Phone1",
                    Language.Translate(2503) + ",MobilePhone1",
                    Language.Translate(2504) + ",Address",
                    Language.Translate(2505) + ",PostalCode",
                    Language.Translate(2506) + ",City",
                    Language.Translate(2507) + ",Fax1",
                    Language.Translate(2508) + ",ContactEmail",
                    Language.Translate(2509) + ",ContactName",
                    Language.Translate(2502)+ ",Phone2",
                    Language.Translate(2503) + ",MobilePhone2",
                    Language.Translate(2510) + ",Email1",
                    Language.Translate(2511) + ",Obs"
               }
               , true);

            // Below the maximum sensitive-data level, every column gets a render callback that
            // masks values the SensitiveDataManager marks as sensitive for the row's customer.
            if ((int)SensitiveDataManager.CurrentUserSensitiveDataLevel != SensitiveData.MaxUserSensitiveLevel)
            {
                foreach (var col in customersDGL.DataGrid.Columns)
                {
                    // Each foreach iteration has its own col variable, so every callback reads its
                    // own column's SourceColumnName.
                    col.OnCellRendererFunc += delegate (Gtk.TreeViewColumn column, Gtk.CellRenderer cell, Gtk.TreeModel model, Gtk.TreeIter iter)
                    {
                        var path = model.GetPath(iter);
                        if (path != null && path.Indices != null)
                        {
                            string propName = col.SourceColumnName;
                            // A "holder" part of the source name is removed case-insensitively
                            // before the sensitivity lookup. A name such as QuantityHolder would
                            // be checked as Quantity.
                            if (propName.Contains("holder", StringComparison.InvariantCultureIgnoreCase))
                            {
                                propName = Regex.Replace(propName, "holder", "", RegexOptions.IgnoreCase);
                            }
                            // Indices[0] is the top-level row index, used to fetch the customer
                            // object rendered in that row.
                            var entityCustomer = customersDGL.DataGrid.GetDocumentFromIndex(path.Indices[0]);
                            // Masking keeps the length: a nine-character phone number is drawn as
                            // nine asterisks.
                            if (SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), propName, entityCustomer))
                            {
                                (cell as Gtk.CellRendererText).Text = new String('*', (cell as Gtk.CellRendererText).Text.Length);
                            }
                        }
                    };
                }
            }

            customersDGL.HeightRequest = ViewUtils.scaleHeight(620);
            customersDGL.WidthRequest = ViewUtils.scale(330);
            customersDGL.DataGrid.SetTextFont("Bold " + ViewUtils.scale(16));
            customersDGL.DataGrid.SetTextMargin(50);
            customersDGL.DataGrid.SetSortableAndReordenable(true, true);
            customersDGL.DataGrid.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            vBoxMiddle.WidthRequest = ViewUtils.scale(500);

            // Header grid, starting empty; it is filled by the worker-thread loads below. The last
            // column has a literal header bound to Number.
            customerRecipesDGL = new DataGridList<DocumentHeaderBE>(
                        new List<DocumentHeaderBE>(),
                        new string[] {
                    Language.Translate(10151) + ",CreationDateDate",
                    Language.Translate(10152) + "," +"CreationDateHour",
                    Language.Translate(10202) + ",StringTotal",
                    Language.Translate(10325) + ",CloseUserId",
                    "Nr. Factura,Number"});
            customerRecipesDGL.SetTextFont("Bold " + ViewUtils.scale(14));
            customerRecipesDGL.SetTextMargin(30);
            customerRecipesDGL.SetSortableAndReordenable(true, true);
            // Any cursor move in the header grid enables the second order button. It is never
            // disabled again while the window is open.
            customerRecipesDGL.TreeView.CursorChanged += (object a, EventArgs b) =>
            {
                btnRealizarEncomendaCFactura.Sensitive = true;
            };

            // Lines grid. Header strings without Translate are used as literal column titles.
            customerMovementsDGL = new DataGridList<DocumentBodyBE>(
                        new List<DocumentBodyBE>(),
                        new string[] {
                    "Plu,ItemKeyId",
                    Language.Translate(12323) + ",ItemDescription",
                    Language.Translate(10302) + ",QuantityHolder",
                    "PUnit,RetailPriceHolder",
                    "Total,StringTotal"});
            customerMovementsDGL.SetSortableAndReordenable(true, true);

            customerRecipesDGL.WidthRequest = ViewUtils.scale(330);
            customerRecipesDGL.HeightRequest = ViewUtils.scaleHeight(200);

            customerMovementsDGL.WidthRequest = ViewUtils.scale(330);

            // On each customer cursor change: the form is filled, paging restarts at offset 1, and
            // a new request number is taken. The loading marker is added to the history heading
            // once, and the header query runs on a worker thread. The lines grid is cleared at
            // once, so it never shows lines of the previous customer.
            customersDGL.DataGrid.TreeView.CursorChanged += delegate (object sender, EventArgs e)
            {
                this.SetCustomerDetails(customersDGL.DataGrid.GetSelectedDocument());
                this.recipesIndex = 1;
                // The captured request number lets a late result be recognised. If customer A
                // takes request 1 and customer B takes request 2 before A's query returns, A's
                // result sees 1 != 2 and is not applied.
                int request = ++this.recipesRequest;
                List<DocumentHeaderBE> documentsHeaders = null;
                if (!lblHistorico.Text.Contains(" (" + Language.Translate(3) + ")"))
                {
                    lblHistorico.Text += " (" + Language.Translate(3) + ")";
                }
                // The database query runs off the GTK thread so the window stays responsive. The
                // worker reads the grid's selection when it runs, not when the cursor moved.
                System.Threading.Thread customersThread = new System.Threading.Thread(delegate ()
                {
                    documentsHeaders = PopulateRecipes(customersDGL.DataGrid.GetSelectedDocument());
                    if (documentsHeaders == null) { documentsHeaders = new List<DocumentHeaderBE>(); }
                    // Widgets are touched only inside Gtk.Application.Invoke, which runs the
                    // delegate on the GTK main loop thread.
                    Gtk.Application.Invoke(delegate
                    {
                        if (request == this.recipesRequest) { customerRecipesDGL.ModifyList(documentsHeaders); }
                        if (lblHistorico.Text.Contains(" (" + Language.Translate(3) + ")"))
                        {
                            lblHistorico.Text += " (" + Language.Translate(3) + ")";
                        }
                        // Replace removes every copy of the marker, so the heading loses it even
                        // when the result was stale and not applied.
                        lblHistorico.Text = lblHistorico.Text.Replace(" (" + Language.Translate(3) + ")", "");
                    });

                });
                customersThread.Start();
                customerMovementsDGL.ModifyList(new List<DocumentBodyBE>());
            };
            // Selecting a header loads its lines synchronously on the GTK thread.
            customerRecipesDGL.TreeView.CursorChanged += delegate (object sender, EventArgs e)
            {
                this.PopulateMovements(customerRecipesDGL.GetSelectedDocument());
            };

            // Pagination button under the header grid; each click moves the offset forward by 10
            // and reloads.
            var btnMoreRecipePagination = new XDctrButtonWT();
            btnMoreRecipePagination.Text = Language.Translate(10437);
            btnMoreRecipePagination.HeightRequest = ViewUtils.scaleHeight(50);
            btnMoreRecipePagination.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleBtnMoreRecipePaginationClicked);

            customerRecipesDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            customerMovementsDGL.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            customersDGL.DataGrid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

            this.customerMovementsDGL.SetTextFont("Bold " + ViewUtils.scale(16));

            // The grids are packed only here, after Build and InitializeUI, into the containers
            // Build prepared.
            this.vBoxLeftTable.PackStart(customersDGL);
            this.vBoxMiddleTable1.Homogeneous = false;
            this.vBoxMiddleTable1.PackStart(customerRecipesDGL);
            this.vBoxMiddleTable1.PackStart(btnMoreRecipePagination);
            this.vBoxMiddleTable2.PackStart(customerMovementsDGL);
            this.hBoxMain.Homogeneous = true;

            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblPesquisa, lblHistorico, lblMovimento, lblCliente }, true, SkinUtilsUI.Font.FontSize.Paragraph1);
        }

        /// <summary>
        /// Opens the full customer editor for the selected customer, or a blank one if no customer
        /// is selected. When the edit is done, the customer's name goes into the search entry and
        /// the first grid row is selected if any rows exist. Errors raised while opening the editor
        /// are shown and logged.
        /// </summary>
        private void HandleButtonCustomerDetailsClicked(XDctrButtonWT button)
        {
            var customerId = "";

            try
            {
                CustomerUI customerEdition;
                if (customersDGL.DataGrid.GetSelectedDocument() != null)
                {
                    customerId = customersDGL.DataGrid.GetSelectedDocument().KeyId;
                    customerEdition = new CustomerUI(this, customerId);
                }
                else
                {
                    customerEdition = new CustomerUI(this);
                }
                customerEdition.editionDoneEvent += delegate (Entity customer)
                {
                    if (customer != null)
                    {
                        customersDGL.SearchEntry.Text = customer.Name;
                    }
                    if (customersDGL.DataGrid.RowsCount > 0)
                    {
                        customersDGL.DataGrid.SelectedRow = 0;
                    }
                };
            }
            catch (Exception x)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, x.Message);
                Log.Write(x);
            }
        }
        /// <summary>
        /// Loads the next page for the selected customer. SelectedRow of -1 means no selection, and
        /// then nothing happens. Taking a new request number makes any load still running for the
        /// earlier offset stale.
        /// </summary>
        private void HandleBtnMoreRecipePaginationClicked(object sender)
        {
            if (customersDGL.DataGrid.SelectedRow != -1)
            {
                this.recipesIndex += 10;
                int request = ++this.recipesRequest;
                List<DocumentHeaderBE> documentsHeaders = null;
                System.Threading.Thread customersThread = new System.Threading.Thread(delegate ()
                {
                    documentsHeaders = PopulateRecipes(customersDGL.DataGrid.GetSelectedDocument());
                    if (documentsHeaders == null) { documentsHeaders = new List<DocumentHeaderBE>(); }
                    Gtk.Application.Invoke(delegate
                    {
                        // Results from a superseded request are dropped, so a quick second click
                        // or a customer change wins over this page.
                        if (request != this.recipesRequest) { return; }
                        customerRecipesDGL.ModifyList(documentsHeaders);
                    });
                });
                customersThread.Start();
            }
        }

        /// <summary>
        /// Loads the lines of a header, identified by document type, series and number, into the
        /// lines grid. Any failure, including a null header, is caught and reported with a
        /// translated message, and the grid keeps its previous content.
        /// </summary>
        private void PopulateMovements(DocumentHeaderBE header)
        {
            try
            {
                var resultList = new SalesDocumentProvider().GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");
                customerMovementsDGL.ModifyList(resultList);
            }
            catch (Exception)
            {
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(10438));
            }
        }

        /// <summary>
        /// Expects a non-null customer. The value passed is recipesIndex minus one, so 0 on the
        /// first page.
        /// </summary>
        private List<DocumentHeaderBE> PopulateRecipes(Entity customer)
        {
            // After two pagination clicks recipesIndex is 21, so the value passed is 20.
            return DocumentHeaderBO.GetInstance().GetAllDocumentHeaderByCustomer(customer.KeyId, (this.recipesIndex - 1));
        }

        /// <summary>
        /// Expects a non-null customer. The address box shows three lines: street,
        /// then postal code and city, then country.
        /// </summary>
        private void SetCustomerDetails(Entity customer)
        {
            // The id label and all fields are overwritten on every call, so no value from the
            // previous customer remains.
            lblCustomerId.Text = customer.KeyId;
            txtName.Text = customer.Name;
            txtPhone.Text = customer.Phone1;
            txtMobilePhone.Text = customer.MobilePhone1;
            txtAddress.Buffer.Text = customer.Address + "\n" + customer.PostalCode + " " + customer.City + "\n" + customer.Country;
            txtObs.Buffer.Text = customer.Obs;
        }
    }
}
