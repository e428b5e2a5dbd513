/*
 * Splits one table's open order lines between a left grid (the lines that stay) and a right grid
 * (the lines that are moved), then transfers the right-hand lines to another table, prints a
 * subtotal document for them, or closes them through payment. The constructor reads the table's
 * rows from TmpDocumentsTables into originalProductList. Every reset clones from that snapshot
 * into two pairs of working lists: startList and endList hold individual bodies, while
 * startListGrouped and endListGrouped feed the grids with lines merged by item, description,
 * price, discount and sort level. The exchange buttons move quantities between the pairs and
 * calculateTotal refreshes both totals. The action buttons rebuild database rows from endList and
 * startList with fresh guids, and order status and menu auxiliary data follow the new guids
 * through _originalMenuAuxiliaryData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using System.Dynamic;
using Gdk;
using RalnoRa.Framework;

namespace XRest
{
    /// <summary>
    /// The dialog is modal, undecorated and transient for the main window. The exit arrow and
    /// ResetEnvironment both destroy it, so a new instance is built each time the split view is
    /// opened.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class ExchangeTableWT : Gtk.Dialog
    {
        /// <summary>
        /// Layout widgets created in Build. tblMain places the left grid, the middle exchange
        /// buttons, the right grid and the action button column side by side in row 1, with the
        /// total labels in rows 0 and 2.
        /// </summary>
        private Gtk.Table tblMain;
        private Gtk.HBox hBoxLeftTablePropertiesBottom;
        private Gtk.HBox hBoxLeftTablePropertiesBottom1;
        private Gtk.Fixed fxdDummyOne;
        private Gtk.Label lblMesaRightTotalTxt;
        private Gtk.Label lblMesaRightTotal;
        private Gtk.HBox hBoxLeftTablePropertiesTop;
        private Gtk.Label lblMesaLeftNumberTxt;
        private Gtk.Label lblMesaLeftNumber;
        private Gtk.Fixed fixed1;
        private Gtk.Label lblMesaLeftTotalTxt;
        private Gtk.Label lblMesaLeftTotal;
        private Gtk.VBox vBoxMiddle;
        private Gtk.VBox vBoxExchangeOperations;
        private Gtk.VBox vBoxTableLeft;
        private Gtk.VBox vBoxTableRight;
        private Gtk.VBox vBoxTotal;
        private Gtk.VBox vBoxTotalOperations;
        private Gtk.VBox vBoxMain;
        private Gtk.HBox hBoxHeader;
        private Gtk.HBox vBoxFooter;

        /// <summary>
        /// Shared provider used to save table records and to reserve unique sort levels in the
        /// temporary tables when a menu or pizza line is split.
        /// </summary>
        private readonly SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider();
        /// <summary>
        /// Snapshot of the table's bodies as stored in TmpDocumentsTables, already passed through
        /// GetDocumentsBodyMountList. Every list reset clones from it, and it is reloaded after a
        /// close in FCONTA_N and inside UpdateBodiesList.
        /// </summary>
        private List<DocumentBodyBE> originalProductList = new List<DocumentBodyBE>();
        /// <summary>
        /// Menu auxiliary data keyed by body guid. LoadMenuAuxiliaryData fills it with the stored
        /// guids, and BodyGuidMappingToMenuAuxiliaryData adds each new guid so that it points to
        /// the same data object as its original guid.
        /// </summary>
        private Dictionary<Guid, MenuAuxiliaryData> _originalMenuAuxiliaryData = new Dictionary<Guid, MenuAuxiliaryData>();

        //Constants
        private int widthSize = ViewUtils.scale(1024);
        /// <summary>
        /// Dialog size, scaled from a 1024 by 768 reference layout; Build also applies it to the
        /// background and to the main box.
        /// </summary>
        private int heightSize = ViewUtils.scaleHeight(768);

        /// <summary>
        /// The two grids display startListGrouped and endListGrouped. Their CurrentList is what
        /// calculateTotal and the action buttons read.
        /// </summary>
        private ExchangeTableGridWT leftTable;
        private ExchangeTableGridWT rightTable;
        /// <summary>
        /// Set only by calculateTotal, rounded to two decimals. totalRight is also passed to
        /// ListChanged subscribers.
        /// </summary>
        private decimal totalLeft = 0;
        private decimal totalRight = 0;
        /// <summary>
        /// Quantity for the next single-line exchange. The quantity keyboard sets it and it is
        /// reset to 1 after each successful exchange. It starts at 0, and ExchangeLine treats 0 as
        /// 1.
        /// </summary>
        private decimal _quantity;

        /// <summary>
        /// Resolved once, while the dialog is constructed. Single throws unless exactly one
        /// employee in the global list has the current employee number, and in that case the dialog
        /// is never built.
        /// </summary>
        private UserBE _currentUser = GlobalVars.GlobalListEmployee.Single(l => l.Id == GlobalVars.GlobalEmployeeNumber);

        /// <summary>
        /// Individual bodies left on the source table. The grouped variants below hold the merged
        /// lines the grids show. InitializeGroupedLists and FCONTA_N replace these instances, so
        /// the grids must be given the new ones through ReSetList.
        /// </summary>
        List<DocumentBodyBE> startList;
        List<DocumentBodyBE> startListGrouped;
        /// <summary>
        /// Individual bodies selected to leave the table. Every action (transfer, subtotal, close)
        /// builds its rows from this list, not from the grouped list shown in the grid.
        /// </summary>
        List<DocumentBodyBE> endList;
        List<DocumentBodyBE> endListGrouped;
        MainWindow mainWindow;
        /// <summary>
        /// Preset destination table. When it is nonzero, the transfer button sends straight to this
        /// table and never asks for a table number.
        /// </summary>
        int sendTableId;
        /// <summary>
        /// Parent window used for most message dialogs; it is the same object as mainWindow.
        /// </summary>
        Gtk.Window parent;
        Gtk.Label labelEmployeeName;
        Gtk.Label labelCustomerName;
        Gtk.Label labelDocumentType;
        /// <summary>
        /// The table whose lines are being split. FCONTA_N, SCONTA and the close-account button use
        /// it, whereas UpdateBodiesList and the source board in a transfer read
        /// GlobalVars.GlobalBoardNumber instead.
        /// </summary>
        int firstTableId;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// tableId is the table to split, and sendTableId optionally fixes the transfer
        /// destination. The constructor loads data and then builds the widgets in a set order,
        /// because several steps read state created by earlier ones.
        /// </summary>
        public ExchangeTableWT(int tableId, MainWindow context, int sendTableId = 0)
        {
            mainWindow = context;
            Decorated = false;
            parent = context;
            TransientFor = context;
            this.sendTableId = sendTableId;
            Modal = true;

            //UI designer components
            this.Build();

            // Rebuilds the header labels each time the dialog regains focus. The customer,
            // document type and series can change in dialogs opened from the action buttons, and
            // the labels then show the new values.
            this.FocusInEvent += (sender, args) => { SetInformationLabels(); };
            SetSizeRequest(widthSize, heightSize);
            firstTableId = tableId;
            Console.WriteLine("tableId: " + tableId);

            // Reads every row stored for the table in TmpDocumentsTables, before the rows are
            // combined into display bodies.
            originalProductList = new SalesDocumentProvider().GetAllTableDocuments("TmpDocumentsTables", tableId);
            // Runs on the list exactly as read, so the auxiliary-data dictionary is keyed by the
            // guids stored in the database.
            LoadMenuAuxiliaryData(originalProductList);
            
            // Replaces the raw rows with the mounted list, and all working lists are cloned from
            // this result.
            originalProductList = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(originalProductList);

            //start parameters
            InitializeGroupedLists();
            // Order matters: the grids are built on the lists that InitializeGroupedLists just
            // created, createExchangeButtons sets a size on leftTable, and calculateTotal reads
            // both grids and the total labels created in Build.
            GenerateAndAddTables();
            createExchangeButtons();
            createTotalButtons();
            calculateTotal();
            
            //Gui elements
            setupGuiElements();

            // Shows the number of the table being split in the left header.
            lblMesaLeftNumber.Text = firstTableId + "";

            // The screen mode setting is compared after trimming and upper-casing, so "
            // fullscreen" also matches.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
                Fullscreen();

            Logger.Debug("ExchangeTableWT");
            ShowAll();
        }

        //Constructor end

        protected virtual void Build()
        {
            // Builds the static layout: the header box, the 4-row by 5-column tblMain and the
            // footer, stacked in vBoxMain and placed on a painted background. The grids and
            // buttons are packed into the empty boxes later by GenerateAndAddTables,
            // createExchangeButtons and createTotalButtons.
            Name = "ExchangeTable.XExchangeTable";
            vBoxMain = new Gtk.VBox();
            hBoxHeader = new Gtk.HBox();
            vBoxFooter = new Gtk.HBox();

            // Table children default to column 0 and row 0 in GTK. Each attach below only
            // overrides the edges that differ, so the positions are read from these overrides.
            tblMain = new Gtk.Table(4, 5, false);
            tblMain.Name = "tblMain";
            tblMain.RowSpacing = 6;
            tblMain.ColumnSpacing = 6;
            tblMain.BorderWidth = 15;

            hBoxLeftTablePropertiesBottom = new Gtk.HBox();
            hBoxLeftTablePropertiesBottom.Name = "hBoxLeftTablePropertiesBottom";
            hBoxLeftTablePropertiesBottom.Spacing = 6;
            tblMain.Add(hBoxLeftTablePropertiesBottom);
            // Only the row is set, so this box sits in row 2, column 0, below the left grid.
            Gtk.Table.TableChild bottomChild = (Gtk.Table.TableChild)tblMain[hBoxLeftTablePropertiesBottom];
            bottomChild.TopAttach = 2;
            bottomChild.BottomAttach = 3;

            hBoxLeftTablePropertiesBottom1 = new Gtk.HBox();
            hBoxLeftTablePropertiesBottom1.Name = "hBoxLeftTablePropertiesBottom1";
            hBoxLeftTablePropertiesBottom1.Spacing = 6;

            fxdDummyOne = new Gtk.Fixed();
            fxdDummyOne.Name = "fxdDummyOne";
            fxdDummyOne.HasWindow = false;
            hBoxLeftTablePropertiesBottom1.Add(fxdDummyOne);
            ((Gtk.Box.BoxChild)hBoxLeftTablePropertiesBottom1[fxdDummyOne]).Position = 0;

            lblMesaRightTotalTxt = new Gtk.Label();
            lblMesaRightTotalTxt.Name = "lblMesaRightTotalTxt";
            lblMesaRightTotalTxt.LabelProp = string.Format(Language.Translate(10202).ToUpper() + ":");
            hBoxLeftTablePropertiesBottom1.Add(lblMesaRightTotalTxt);
            Gtk.Box.BoxChild rightTotalTxtChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesBottom1[lblMesaRightTotalTxt];
            rightTotalTxtChild.Position = 1;
            rightTotalTxtChild.Expand = false;
            rightTotalTxtChild.Fill = false;

            lblMesaRightTotal = new Gtk.Label();
            lblMesaRightTotal.Name = "lblMesaRightTotal";
            hBoxLeftTablePropertiesBottom1.Add(lblMesaRightTotal);
            Gtk.Box.BoxChild rightTotalChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesBottom1[lblMesaRightTotal];
            rightTotalChild.Position = 2;
            rightTotalChild.Expand = false;
            rightTotalChild.Fill = false;

            tblMain.Add(hBoxLeftTablePropertiesBottom1);
            // Only the columns are set, so the right total sits in row 0, column 2, level with the
            // left header and above the right grid.
            Gtk.Table.TableChild bottom1Child = (Gtk.Table.TableChild)tblMain[hBoxLeftTablePropertiesBottom1];
            bottom1Child.LeftAttach = 2;
            bottom1Child.RightAttach = 3;
            bottom1Child.YOptions = Gtk.AttachOptions.Fill;

            hBoxLeftTablePropertiesTop = new Gtk.HBox();
            hBoxLeftTablePropertiesTop.Name = "hBoxLeftTablePropertiesTop";
            hBoxLeftTablePropertiesTop.Spacing = 6;

            lblMesaLeftNumberTxt = new Gtk.Label();
            lblMesaLeftNumberTxt.Name = "lblMesaLeftNumberTxt";
            lblMesaLeftNumberTxt.LabelProp = string.Format(Language.Translate(4124).ToUpper() + ":");
            hBoxLeftTablePropertiesTop.Add(lblMesaLeftNumberTxt);
            Gtk.Box.BoxChild leftNumberTxtChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesTop[lblMesaLeftNumberTxt];
            leftNumberTxtChild.Position = 0;
            leftNumberTxtChild.Expand = false;
            leftNumberTxtChild.Fill = false;

            lblMesaLeftNumber = new Gtk.Label();
            lblMesaLeftNumber.Name = "lblMesaLeftNumber";
            hBoxLeftTablePropertiesTop.Add(lblMesaLeftNumber);
            Gtk.Box.BoxChild leftNumberChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesTop[lblMesaLeftNumber];
            leftNumberChild.Position = 1;
            leftNumberChild.Expand = false;
            leftNumberChild.Fill = false;

            fixed1 = new Gtk.Fixed();
            fixed1.Name = "fixed1";
            fixed1.HasWindow = false;
            hBoxLeftTablePropertiesTop.Add(fixed1);
            ((Gtk.Box.BoxChild)hBoxLeftTablePropertiesTop[fixed1]).Position = 2;

            lblMesaLeftTotalTxt = new Gtk.Label();
            lblMesaLeftTotalTxt.Name = "lblMesaLeftTotalTxt";
            lblMesaLeftTotalTxt.LabelProp = string.Format(Language.Translate(10202).ToUpper() + ":");
            hBoxLeftTablePropertiesTop.Add(lblMesaLeftTotalTxt);
            Gtk.Box.BoxChild leftTotalTxtChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesTop[lblMesaLeftTotalTxt];
            leftTotalTxtChild.Position = 3;
            leftTotalTxtChild.Expand = false;
            leftTotalTxtChild.Fill = false;

            lblMesaLeftTotal = new Gtk.Label();
            lblMesaLeftTotal.Name = "lblMesaLeftTotal";
            hBoxLeftTablePropertiesTop.Add(lblMesaLeftTotal);
            Gtk.Box.BoxChild leftTotalChild = (Gtk.Box.BoxChild)hBoxLeftTablePropertiesTop[lblMesaLeftTotal];
            leftTotalChild.Position = 4;
            leftTotalChild.Expand = false;
            leftTotalChild.Fill = false;

            tblMain.Add(hBoxLeftTablePropertiesTop);
            ((Gtk.Table.TableChild)tblMain[hBoxLeftTablePropertiesTop]).YOptions = Gtk.AttachOptions.Fill;

            vBoxMiddle = new Gtk.VBox();
            vBoxMiddle.WidthRequest = ViewUtils.scale(100);
            vBoxMiddle.Name = "vBoxMiddle";
            vBoxMiddle.Homogeneous = false;
            vBoxMiddle.Spacing = 6;

            vBoxExchangeOperations = new Gtk.VBox();
            vBoxExchangeOperations.Name = "vBoxExchangeOperations";
            vBoxExchangeOperations.Spacing = 6;
            Gtk.Box.BoxChild exchangeOperationsChild = (Gtk.Box.BoxChild)vBoxMiddle[vBoxExchangeOperations];
            exchangeOperationsChild.Position = 1;
            exchangeOperationsChild.Fill = false;

            // The middle column (exchange arrows) sits in row 1, column 1, between the two grids.
            tblMain.Add(vBoxMiddle);
            Gtk.Table.TableChild middleChild = (Gtk.Table.TableChild)tblMain[vBoxMiddle];
            middleChild.TopAttach = 1;
            middleChild.BottomAttach = 2;
            middleChild.LeftAttach = 1;
            middleChild.RightAttach = 2;

            vBoxTableLeft = new Gtk.VBox();
            vBoxTableLeft.Name = "vBoxTableLeft";
            vBoxTableLeft.Spacing = 6;
            // The left grid's box keeps column 0 and is moved to row 1.
            tblMain.Add(vBoxTableLeft);
            Gtk.Table.TableChild tableLeftChild = (Gtk.Table.TableChild)tblMain[vBoxTableLeft];
            tableLeftChild.TopAttach = 1;
            tableLeftChild.BottomAttach = 2;

            vBoxTableRight = new Gtk.VBox();
            vBoxTableRight.Name = "vBoxTableRight";
            vBoxTableRight.Spacing = 6;
            tblMain.Add(vBoxTableRight);
            Gtk.Table.TableChild tableRightChild = (Gtk.Table.TableChild)tblMain[vBoxTableRight];
            tableRightChild.TopAttach = 1;
            tableRightChild.BottomAttach = 2;
            tableRightChild.LeftAttach = 2;
            tableRightChild.RightAttach = 3;

            vBoxTotal = new Gtk.VBox();
            vBoxTotal.Name = "vBoxTotal";
            vBoxTotal.Spacing = 6;

            vBoxTotalOperations = new Gtk.VBox();
            vBoxTotalOperations.Name = "vBoxTotalOperations";
            vBoxTotalOperations.Spacing = 6;
            Gtk.Box.BoxChild totalOperationsChild = (Gtk.Box.BoxChild)vBoxTotal[vBoxTotalOperations];
            totalOperationsChild.Position = 1;
            totalOperationsChild.Fill = false;

            // The action button column is the fourth column of row 1, to the right of the right
            // grid.
            tblMain.Add(vBoxTotal);
            Gtk.Table.TableChild totalChild = (Gtk.Table.TableChild)tblMain[vBoxTotal];
            totalChild.TopAttach = 1;
            totalChild.BottomAttach = 2;
            totalChild.LeftAttach = 3;
            totalChild.RightAttach = 4;

            // The header, tblMain and footer are packed top to bottom; setupGuiElements fills the
            // header and footer later.
            vBoxMain.PackStart(hBoxHeader);
            vBoxMain.PackStart(tblMain);
            vBoxMain.PackStart(vBoxFooter);

            // vBoxMain is put at (0,0) on a Fixed whose background is painted at the full dialog
            // size, so the colour covers the whole dialog whatever the boxes request.
            Gtk.Fixed fixedBackground = new Gtk.Fixed();
            vBoxMain.WidthRequest = widthSize;
            vBoxMain.HeightRequest = heightSize;
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, widthSize, heightSize);
            fixedBackground.Put(vBoxMain, 0, 0);
            this.VBox.SetSizeRequest(widthSize, heightSize);
            this.VBox.Add(fixedBackground);
            ShowAll();
        }

        //Construção da interface gráfica

        private void setupGuiElements()
        {
            // Fills the header with the logo on the left and three right-aligned labels (employee,
            // customer, document) that SetInformationLabels writes. It also sets the fonts of the
            // total labels created in Build, so it must run after Build and after calculateTotal
            // has filled them.
            VBox vBoxLeftTableLogoEmployee = new VBox();
            HBox hBoxLeftTableLogo = new HBox();
            Label lblLogo = new Label(Language.Translate(10000));
            SkinUtilsUI.Font.SetLabelFont(lblLogo, true, SkinUtilsUI.Font.FontSize.H1);
            lblLogo.Xalign = 0;

            hBoxLeftTableLogo.BorderWidth = 5;
            hBoxLeftTableLogo.HeightRequest = ViewUtils.scaleHeight(50);
            Fixed fixedTop = new Fixed();
            // The icon's x offset is scaled, but the title label below is placed at fixed pixel
            // offsets.
            fixedTop.Put(GTKViewUtils.GenerateImage(Constant.PathImageExchangeTable + "icon.png"), ViewUtils.scale(5), 0);
            fixedTop.Put(lblLogo, 110, 5);
            hBoxLeftTableLogo.PackStart(fixedTop);

            VBox vBoxEmp = new VBox();

            // Starts empty; SetInformationLabels writes it with markup enabled, both here and on
            // every focus-in.
            labelEmployeeName = new Label("");
            labelEmployeeName.Xalign = 1;
            labelEmployeeName.UseMarkup = true;
            labelEmployeeName.WidthRequest = ViewUtils.scale(350);
            SkinUtilsUI.Font.SetLabelFont(labelEmployeeName, false, SkinUtilsUI.Font.FontSize.H4);
            HBox hbEmp = new HBox();
            hbEmp.PackStart(new Fixed(), false, true, 0);
            hbEmp.PackStart(labelEmployeeName, false, true, 0);
            vBoxEmp.PackStart(hbEmp, false, false, 0);

            labelCustomerName = new Label("");
            labelCustomerName.Xalign = 1;
            labelCustomerName.UseMarkup = true;
            labelCustomerName.WidthRequest = ViewUtils.scale(350);
            SkinUtilsUI.Font.SetLabelFont(labelCustomerName, false, SkinUtilsUI.Font.FontSize.H4);
            HBox hbCus = new HBox();
            hbCus.PackStart(new Fixed(), false, true, 0);
            hbCus.PackStart(labelCustomerName, false, true, 0);
            vBoxEmp.PackStart(hbCus, false, false, 0);

            labelDocumentType = new Label("");
            labelDocumentType.Xalign = 1;
            labelDocumentType.UseMarkup = true;
            labelDocumentType.WidthRequest = ViewUtils.scale(350);
            SkinUtilsUI.Font.SetLabelFont(labelDocumentType, false, SkinUtilsUI.Font.FontSize.H4);
            HBox hbDocType = new HBox();
            hbDocType.PackStart(new Fixed(), false, true, 0);
            hbDocType.PackStart(labelDocumentType, false, true, 0);
            vBoxEmp.PackStart(hbDocType, false, false, 0);

            hBoxLeftTableLogo.PackEnd(vBoxEmp, false, true, 0);

            HBox hBoxLeftTableLogoBottom = new HBox();//vazio
            vBoxLeftTableLogoEmployee.PackStart(hBoxLeftTableLogo); //Inserir Informação do empregado
            vBoxLeftTableLogoEmployee.PackStart(hBoxLeftTableLogoBottom);
            hBoxHeader.PackStart(vBoxLeftTableLogoEmployee);
            hBoxHeader.BorderWidth = 15;
            Fixed fxdDummyThree = new Fixed();
            vBoxFooter.PackStart(fxdDummyThree, true, true, 5);

            // Caption labels are set in bold and value labels in regular weight, both at the
            // Paragraph1 size.
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { this.lblMesaLeftTotalTxt, this.lblMesaLeftNumberTxt, this.lblMesaRightTotalTxt }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { this.lblMesaLeftNumber, this.lblMesaLeftTotal, this.lblMesaRightTotal }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            SetInformationLabels();
        }

        /// <summary>
        /// Recomputes both side totals, rounds each to two decimals and formats them with the mask
        /// of the active currency. Every exchange, revert and move-all calls it afterwards.
        /// </summary>
        private void calculateTotal()
        {
            totalRight = calculateTotal(ExchangeTableWT.Position.Right);
            // Rounds to two places whatever DecimalPlaces the currency has; the discount inside
            // calculateTotal(Position) uses the currency's places.
            totalRight = Math.Round(totalRight, 2);
            totalLeft = calculateTotal(ExchangeTableWT.Position.Left);
            totalLeft = Math.Round(totalLeft, 2);
            // The mask returned by MaskCurrency is spliced into a composite format such as
            // "{0:mask}".
            lblMesaLeftTotal.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", totalLeft);
            lblMesaRightTotal.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", totalRight);
        }

        /// <summary>
        /// Sums one grid's CurrentList. Lines with item key "9017" and informative or undeductable
        /// eco-tax items are subtracted, the rest are added, and menu lines also add their
        /// children. Example: lines of 10.00 and 5.00 plus a 2.00 payment fee with a 10% global
        /// discount give 17.00, then minus round((17.00 - 2.00) × 0.10) = 1.50, so the result is
        /// 15.50.
        /// </summary>
        private decimal calculateTotal(Position type)
        {
            decimal result = 0;
            decimal globalDiscount = 0;
            List<DocumentBodyBE> totalList;
            if (type == Position.Left)
                totalList = leftTable.CurrentList;
            else
                totalList = rightTable.CurrentList;

            // The global discount is only read from a non-empty list. An empty list yields 0 and
            // keeps the discount at zero.
            if (totalList != null && totalList.Count > 0)
                globalDiscount = totalList.GetDiscountValue();

            decimal paymentFeeTotal = 0;
            foreach (DocumentBodyBE doc in totalList)
            {
                // The item dictionary is checked with ContainsKey before it is indexed, so an item
                // missing from it is simply added as a normal line.
                if (doc.ItemKeyId == "9017" ||
                    (GlobalVars.GlobalDictionaryItems.ContainsKey(doc.ItemKeyId) &&
                    (GlobalVars.GlobalDictionaryItems[doc.ItemKeyId].IsInformativeEcoTax()
                    || GlobalVars.GlobalDictionaryItems[doc.ItemKeyId].IsUndeductableEcoTax())))
                {
                    result -= doc.Total;
                }
                else
                {
                    result += doc.Total;

                    // Menu lines add the totals of their ChildrenMenu on top of their own Total.
                    // Payment-fee lines are also collected separately, so the global discount
                    // below can leave them out.
                    if (doc.ItemType == (int)ItemTypeEnum.Menu)
                        result += doc.ChildrenMenu.Sum(x => x.Total);
                    else if (doc.ItemType.IsPaymentFee())
                        paymentFeeTotal += doc.Total;
                }
            }

            // When the client country code is 55, the service tax that CalculateServiceTax
            // computes over the same list is added before the discount is applied.
            if (SolroMex.ClientCountryCode == 55)
                result += DocumentBodyBO.GetInstance().CalculateServiceTax(totalList, withDishes: false, withAlchool: false, fromIva: false);

            // The percentage is applied to the total minus payment fees and rounded away from zero
            // to the currency's decimal places; for example, 15.005 becomes 15.01 with two places.
            if (globalDiscount > 0)
                result -= Math.Round((result - paymentFeeTotal) * (globalDiscount / 100), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            return result;
        }

        // <summary>
        // Realiza o fecho da conta da mesa na preparação
        // </summary>
        // <param name="tableID">Table ID.</param>
        public bool FCONTA_N(int tableID, PaymentTypeBE paymentTypeBE, int paymentModeId, decimal exchange, decimal delivered, BusinessAccount cashierAccount, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList = null)
        {
            // Returns false without touching the database when nothing was moved to the right.
            if (endList.Count <= (decimal)0)
                return false;

            // In consultation mode the close is refused before any delete or insert.
            if (GlobalVars.ConsultationMode)
            {
                MessageDG.ShowError(parent, Constant.ApplicationName, Language.Translate(44474));
                return false;
            }

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(FCONTA_N), tableID);

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            try
            {
                // All of the table's temporary rows are deleted first and only the right-hand
                // lines are written back, so FECHA_CONTA_N closes just those.
                // InsertRemainingBodies then writes the left-hand lines back so they stay on the
                // table. Reversing these steps would close the whole table.
                Db.CurrentDatabase.ExecuteCommand("delete from tmpdocumentstables where salezoneareaobjectid = " + tableID);
                // MountListToClose gives every body a new guid and carries order status and
                // auxiliary data over to it.
                List<DocumentBodyBE> bodyList = MountListToClose(endList, DocumentBodyBO.GetInstance());
                Logger.Debug("{Method}: tableID:{tableID}. Inserting bodies into tmpdocumentstables. Count:{Count}", nameof(FCONTA_N), tableID, bodyList.Count);
                foreach (DocumentBodyBE body in bodyList)
                {
                    salesDocumentProvider.DocumentBodyInsert(body, "tmpDocumentsTables");
                }

                Logger.Debug("{Method}: tableID:{tableID}. Calling FECHA_CONTA_N()", nameof(FCONTA_N), tableID);
                // The close runs against the temporary rows just written for tableID, with this
                // dialog passed in as the calling window.
                ItemsSelectionWT.GetInstance().FECHA_CONTA_N(tableID, GlobalVars.GlobalEmployeeNumber, paymentTypeBE, true, IniFile.Terminal, paymentModeId, invoicePaymentDetailsList, false, false, true, exchange, delivered, decimal.Zero, GlobalVars.GlobalCustomer, cashierAccount, null, this, null, null, true, false);
                Logger.Debug("{Method}: tableID:{tableID}. After FECHA_CONTA_N()", nameof(FCONTA_N), tableID);
                // Clears the temporary VAT value that the close-account prompt may have set.
                GlobalVars.GlobalTmpBrazilVat = null;
                // Only reached when the close did not throw; on failure the catch below restores
                // the table from its backup instead.
                InsertRemainingBodies(salesDocumentProvider);
            }
            catch (Exception e)
            {
                Logger.Error(e, "{Method}: tableID:{tableID}.", nameof(FCONTA_N), tableID);
                Log.Write(e);
                Logger.Debug("{Method}: tableID:{tableID}. Calling RestoreTableOrders()", nameof(FCONTA_N), tableID);
                // RestoreTableOrders brings back the rows that the close-account handler saved
                // with BackupTableOrders before payment, so a failed close leaves the table as it
                // was before the split.
                DocumentBodyBO.GetInstance().RestoreTableOrders(tableID);

                MessageDG.ShowExclamation(parent, Constant.ApplicationName, e.Message);
                return false;
            }

            try
            {
                // A failure to drop the temporary orders is only logged; the grids are still
                // reloaded and the board updated.
                DocumentBodyBO.GetInstance().DeleteTemporaryTableOrders(tableID);
            }
            catch (Exception e)
            {
                Logger.Error(e, "{Method}: tableID:{tableID}. Error dropping temporary table orders.", nameof(FCONTA_N), tableID);
                Console.WriteLine("TRANMESA: Error deleting temporary table");
            }

            Logger.Debug("{Method}: tableID:{tableID}. Reloading grids", nameof(FCONTA_N), tableID);
            // Reloads what remains on the table after the close and rebuilds all four lists. New
            // list instances are created, so both grids are given them through ReSetList before
            // refreshing.
            originalProductList = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", tableID, false);
            originalProductList = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(originalProductList);
            InitializeGroupedLists();

            leftTable.ReSetList(startListGrouped);
            leftTable.RefreshTable();
            rightTable.ReSetList(endListGrouped);
            rightTable.RefreshTable();

            // The left grid now shows only the remaining lines, so its total becomes the board
            // total. The board is marked Free when nothing remains, and Busy otherwise.
            decimal currentBoardTotal = calculateTotal(ExchangeTableWT.Position.Left);
            BoardStatus boardStatus = BoardStatus.Busy;

            if (startListGrouped.Count <= 0)
                boardStatus = BoardStatus.Free;

            mainWindow.UpdateBoards(tableID, currentBoardTotal, boardStatus);

            // The table record is re-read and its customer, subtotal references, person count,
            // observations and linked-table ids are reset; only status and total carry the new
            // values.
            SaleZoneAreaObjectBE szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableID);
            szao.Status = (int)boardStatus;
            szao.Total = currentBoardTotal;
            szao.SubTotalReference = "";
            szao.InvoiceObs = "";
            szao.NumberPersons = 0;
            szao.CustomerKeyId = "0";
            szao.FreeTable = false;
            szao.SaleZoneAreaObjectId1 = 0;
            szao.SaleZoneAreaObjectId2 = 0;

            _szaoProvider.Save(szao);

            Logger.Debug("{Method}: tableID:{tableID}, currentBoardTotal:{currentBoardTotal}, BoardStatus:{b}", nameof(FCONTA_N), tableID, szao.Total, szao.Status);

            // ResetEnvironment destroys this dialog and chooses the next view from what is left in
            // startList.
            ResetEnvironment();

            Logger.Debug("{Method}: tableID:{tableID}. Completed.", nameof(FCONTA_N), tableID);

            return true;
        }

        /// <summary>
        /// Destroys the dialog in both branches. When startList is empty, the terminal returns to
        /// item selection with no table selected; otherwise a fresh split dialog is opened for the
        /// lines that remain.
        /// </summary>
        public void ResetEnvironment()
        {
            // startList is the list of individual remaining bodies, rebuilt by FCONTA_N's reload
            // or by the transfer's UpdateBodiesList before this is called.
            if (startList.Count <= 0)
            {
                Logger.Debug("{Method}: No products remaining on the left table, destroying exchange table window and returning to items selection.", nameof(ResetEnvironment));
                Destroy();
                mainWindow.SetBoardNumber(0);
                mainWindow.itemsSelectionWT.ClearTableArrow();
                mainWindow.itemsSelectionWT.PAG_N(GlobalVars.GlobalInitialPageNumber.ToString());

                // Counts as a default user only when a default user id is configured (> 0) and it
                // equals the current employee. The single | evaluates both operands, which with
                // plain bools gives the same result as ||.
                bool defaultUser = GlobalVars.GlobalEmployeeNumber == IniFile.TerminalConfiguration.DefaultUserId && IniFile.TerminalConfiguration.DefaultUserId > 0;
                if (GlobalVars.GlobalFixedEmployee | defaultUser)
                {
                    mainWindow.itemsSelectionWT.APAGAT(false, false);
                }
                else
                {
                    mainWindow.itemsSelectionWT.APAGAT(false);

                    // With a default user configured, the terminal switches back to that employee.
                    // SingleOrDefault passes null to SetEmployee when no employee has that id, and
                    // throws if more than one does.
                    if (IniFile.TerminalConfiguration.DefaultUserId > 0)
                    {
                        UserBE defaultEmployee = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
                        mainWindow.SetEmployee(defaultEmployee, true, false, false, false, true, false);
                    }

                    //Conta consulta não muda de mesa depois de efetuar o tranmesa
                    if (IniFile.TerminalConfiguration.DefaultObjectId > 0)
                        mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId);
                }
            }
            else
            {
                // Lines remain on the left, so ShowTransMesa reopens the split view, which reloads
                // the table afresh.
                Logger.Debug("{Method}: Products remaining on the left table, destroying exchange table window and showing exchange table window.", nameof(ResetEnvironment));
                Destroy();
                mainWindow.ShowTransMesa();
            }
        }

        //MOD CONTAS: Inicio das alterações referentes à modificação de funcionamento das contas parciais(conta de subtotal)
        /* inclui o botão de conta parcial utilizado para imprimir uma conta parcial na qual a data do documento é a data corrente e o número do documento tem uma numeração
         * diferente da numeração das contas normais
         */
        /// <summary>
        /// Realiza o fecho da conta da mesa (Conta parcial) na preparação
        /// </summary>
        /// <param name="tableID">Table ID.</param>
        public void SCONTA(int tableID)
        {
            // Issues a subtotal document for the right-hand lines without closing the table.
            // Consultation mode is refused before anything is read or written.
            if (GlobalVars.ConsultationMode)
            {
                MessageDG.ShowError(parent, Constant.ApplicationName, Language.Translate(44474));
                return;
            }

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(SCONTA), tableID);

            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
            // MountListToClose clones endList with fresh guids, so the subtotal rows never share
            // guids with the table's temporary rows.
            List<DocumentBodyBE> bodys = MountListToClose(endList, DocumentBodyBO.GetInstance());

            decimal subTotal = 0;
            decimal vat = 0;
            decimal totalIncome = 0;
            decimal totalDiscounts = 0;
            decimal totalServiceTax = 0;
            decimal paidAmount = 0;
            decimal globalDiscount = 0;

            // Service tax is computed over the full mounted list, before the filter below removes
            // partial-menu and excluded lines.
            if (GlobalVars.GlobalCalculateServiceTax && GlobalVars.GlobalIsBrazil)
                totalServiceTax = DocumentBodyBO.GetInstance().CalculateServiceTax(bodys, withDishes: false, withAlchool: false, fromIva: false);

            // Keeps only lines that are not partial menus, not item key "9017", not eco-tax items
            // and present in the item dictionary. A line whose item key is missing from
            // GlobalDictionaryItems is therefore dropped as well.
            bodys = bodys.Where(o => o.ItemType != (int)ItemTypeEnum.PartialPizzaMenu && o.ItemType != (int)ItemTypeEnum.PartialMenu && o.ItemKeyId != "9017" && (GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax())).ToList();
            // Stops with a message before any counter is touched when the filter leaves nothing to
            // print.
            if (bodys.Count <= 0)
            {
                Logger.Debug("{Method}: tableID:{tableID}. Enmpty list.", nameof(SCONTA), tableID);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(2040));
                return;
            }

            // Header totals are plain sums over the filtered lines; for example, lines of 8.00 and
            // 4.50 give a subTotal of 12.50.
            foreach (DocumentBodyBE d in bodys)
            {
                subTotal += d.Total;
                vat += d.TotalTaxes;
                totalIncome += d.TotalIncome;
                totalDiscounts += d.TotalDiscounts;
            }

            // paidAmount is provisional here; it is recomputed from the header once
            // CalculateHeader and the signature have run.
            globalDiscount = bodys.GetDiscountValue();
            paidAmount = subTotal + totalServiceTax;

            Entity customer = null;
            // The customer with key "0" is looked up in memory, then in the database, and only
            // then built in memory with fixed values, so the document always has an entity.
            customer = GlobalVars.GlobalListEntity.SingleOrDefault(o => o.KeyId == "0");
            if (customer == null)
                customer = new EntityProvider().Get("0");

            if (customer == null)
            {
                customer = new Entity();
                customer.KeyId = "0";
                customer.Name = "Consumidor Final";
                customer.Vat = "999999990";
            }

            //Número do documento
            XConfigBE xConfig = new XConfigBE();
            // Configuration is read fresh here because session, shift, region and LockAfterSCONTA
            // come from it.
            xConfig = new XConfigMemoryHelper().Get(IniFile.ConfigID);

            // The session may be auto-closed here, before the document is numbered against
            // xConfig.Session.
            AutoCloseSessionManager.AutoCloseSession(Db.CurrentDatabase, xConfig, Function.DeleteKitchenMessages);

            int documentSeriesId = 0;
            int documentTypeId = 0;

            //CM Current.
            SaleZoneAreaObjectBE table = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableID);

            // Picks a document type of invoice type "CM" from four sources in order: the globally
            // selected type, the table's default, the user's default, then the first "CM" type in
            // the list. A candidate of another type is skipped; for example, a table default of
            // type "FS" passes on to the user's default.
            XConfigDocumentsTypesBE documentType = null;
            if (GlobalVars.GlobalSelectedDocumentTypeId > 0)
            {
                documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);
                if (documentType?.InvoiceType.ToUpper() == "CM")
                    documentTypeId = documentType.Id;
            }

            if (table.DefaultDocumentTypeId > 0 && documentTypeId == 0)
            {
                documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == table.DefaultDocumentTypeId);
                if (documentType?.InvoiceType.ToUpper() == "CM")
                    documentTypeId = documentType.Id;
            }

            if (_currentUser.DefaultDocumentTypeId > 0 && documentTypeId == 0)
            {
                documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == _currentUser.DefaultDocumentTypeId);
                if (documentType?.InvoiceType.ToUpper() == "CM")
                    documentTypeId = documentType.Id;
            }

            // The last fallback compares InvoiceType exactly, while the earlier checks upper-case
            // it first.
            if (documentTypeId == 0)
            {
                documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.InvoiceType == "CM");
                if (documentType != null)
                    documentTypeId = documentType.Id;
            }

            // No "CM" type could be found, so the method stops before a series or counter is
            // touched.
            if (documentTypeId == 0)
            {
                Logger.Debug("{Method}: tableID:{tableID}. Document type SubTotal is not configured.", nameof(SCONTA), tableID);
                MessageDG.ShowExclamation(this.parent, Constant.ApplicationName, Language.Translate(14071));
                return;
            }

            // The series is chosen for the selected type from the user and the table.
            documentSeriesId = DocumentSeriesSelector.Select(documentTypeId, _currentUser, table);

            XConfigDocumentsSeriesBE documentSeriesBE = Function.GetDocumentSeriesById(documentSeriesId);

            // The series is checked for this type, user and customer before a counter number is
            // taken.
            new DocumentSeriesProvider().VerifySerieUse(documentType, documentSeriesBE, _currentUser, customer);

            XConfigDocumentsCountersBE docCounters;
            try
            {
                // Gets the counter for this type and series and checks that it was locked and
                // incremented. If not, a brand-new counter (Counter 1, no series id) is deleted,
                // and an exception is thrown that leads into the catch below.
                docCounters = GlobalVars.DocumentsCountersControl.GetDocumentCounter(documentTypeId, documentSeriesId, xConfig);
                if (!GlobalVars.DocumentsCountersControl.VerifyLockedIncrementedCounter(docCounters))
                {
                    if (docCounters.Counter == 1 && string.IsNullOrEmpty(docCounters.DocumentSeriesId))
                        GlobalVars.DocumentsCountersControl.Delete(docCounters);

                    throw new LicenseMismatchException(Language.Translate(44477));
                }
            }
            catch (Exception ex)
            {
                // Any failure while taking the counter releases its lock, shows the message and
                // stops without writing anything.
                GlobalVars.DocumentsCountersControl.UnlockCounter(documentTypeId, documentSeriesId);

                MessageDG.ShowExclamation(this.parent, Constant.ApplicationName, ex.Message);
                Logger.Error(ex, "{Method}: tableID:{tableID}. Error incrementing document counter.", nameof(SCONTA), tableID);
                Log.Write(ex);
                return;
            }

            decimal currencyRate = 1;
            currencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;

            // OsDate is built by parsing the current time of day, so it holds today's date with
            // that time.
            DocumentHeaderBE document = new DocumentHeaderBE()
            {
                Terminal = IniFile.Terminal,
                Session = xConfig.Session,
                Shift = xConfig.Shift,
                SaleZoneAreaObjectId = tableID,
                DocumentTypeId = documentTypeId,
                DocumentTypeDescriptionHolder = docCounters.DocumentDescriptionHolder,
                DocumentKeyId = docCounters.DocumentShortDescriptionHolder,
                InvoiceType = documentType.InvoiceType,
                CashierFlow = documentType.CashierFlow,
                CheckingAccountFlow = documentType.CheckingAccountFlow,
                SerieId = documentSeriesId,
                Number = docCounters.Counter,
                OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss")),
            };

            // CreationDate and CloseDate come from the session clock rather than the machine
            // clock.
            document.CreationDate = Function.GetSessionDateTime();

            DocumentHeaderBO documentHeaderBO = DocumentHeaderBO.GetInstance();

            // ValidateDocumentSerieId may adjust the counter's series id, which is why
            // DocumentSeriesId is copied from the counter afterwards.
            documentHeaderBO.ValidateDocumentSerieId(docCounters, document);
            document.DocumentSeriesId = docCounters.DocumentSeriesId;

            document.CreationUserId = GlobalVars.GlobalEmployeeNumber;
            document.CloseUserId = GlobalVars.GlobalEmployeeNumber;
            document.CloseDate = Function.GetSessionDateTime();
            document.EntityKeyId = customer.KeyId;
            document.EntityDescription = customer.Name;
            document.EntityAddress = customer.Address;
            document.EntityPostalCode = customer.PostalCode;
            document.EntityCity = customer.City;
            document.EntityState = customer.State;
            document.EntityVat = customer.Vat;
            document.EntityCountry = customer.Country;
            document.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
            document.CurrencyRate = currencyRate;
            // The same global discount percentage is stored as both DiscountValue and
            // DiscountPercent1.
            document.Discount = "0";
            document.DiscountValue = globalDiscount;
            document.DiscountPercent1 = globalDiscount;
            document.RoundValue = 0;
            document.TotalIncome = totalIncome;
            document.TotalTaxes = vat;
            document.TotalDiscounts = totalDiscounts;
            document.Total = subTotal;
            document.TotalCustomers = 1;
            document.PaymentType = 0; //0-Divida (não esta paga), 1-Dinheiro, 2-Cartão, 3-Crédito, 4-Mb Ref., 5-Transferência, 6-Outros..., 7-Ticket/Talão, 8-Multibanco, 9-Dólares, 10-Al_Imentação, 11-Al_Refeição, 12 - Primium, 13 - Dólar Canadiano, 14 - Probocas
            document.DocumentCopy = false;
            document.Deleted = false;
            document.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            // Service tax is kept apart from Total so the header can show the amount with and
            // without it.
            document.TotalWithoutServiceTaxHolder = document.Total - totalServiceTax;
            document.TotalServiceTax = totalServiceTax;
            // Uses the current customer's tax region when it has one (> 0), otherwise the
            // configured region.
            document.TaxRegionId = GlobalVars.GlobalCustomer.RegionId > 0 ? GlobalVars.GlobalCustomer.RegionId : xConfig.RegionId;
            document.PaidAmount = paidAmount;
            Logger.Debug("{Method}: tableID:{tableID}. Document header created with Guid:{DocumentGuid}, Number:{DocumentNumber}, Serie:{DocumentSerie}, DocumentTypeId:{DocumentTypeId}, Total:{Total}, PaidAmount:{PaidAmount}.",
                nameof(SCONTA), tableID,
                document.Guid, document.Number, document.SerieId, document.DocumentTypeId, document.Total, document.PaidAmount);

            // CalculateHeader receives the header together with the filtered bodies, after every
            // field above is set and before the signature reads Total.
            DocumentHeaderBO.GetInstance().CalculateHeader(document, bodys);

            // By default the signature uses the document key and the numeric series id; for
            // example, key K with series 3 gives "K" and "3". Under country code 244 they become
            // the invoice type and "K3".
            string signatureDocumentKeyId = document.DocumentKeyId;
            string signatureSeriesId = document.SerieId.ToString();

            if (SolroMex.ClientCountryCode == 244)
            {
                //4.2.4 No documento emitido pelo sistema: a. Os elementos que fazem parte das regras enunciadas na alínea c) do número 1 são os referidos no
                // número 3 e dizem exclusivamente respeito à série do documento;
                // b) No caso de o documento ser comprovativo de uma venda a dinheiro ou qualquer um dos seus equivalentes (cartão de débito, cheque, etc.),
                //ou correspondente a “sessão de caixa”, “conta consulta” ou “conta de subtotal”, deve ter-se em atenção que, para a tipologia em causa —
                //“Outros Documentos” — a designação “Documento”, para efeitos da regra da alínea c) do número 1, é o que consta do campo 8 .43 do SAFT-AO.
                signatureDocumentKeyId = document.InvoiceType;
                signatureSeriesId = $"{document.DocumentKeyId}{document.SerieId}";
            }
            // The hash chains to the previous document through the counter's stored
            // SignatureHashPT, and Total is divided by the currency rate before it is hashed.
            document.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(document.CreationDate, document.OsDate, document.Number, (decimal)document.Total / currencyRate, docCounters.SignatureHashPT, signatureDocumentKeyId, signatureSeriesId, 0.52931m);
            document.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
            document.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(document.SignatureHashPT);
            // PaidAmount is derived from the calculated header: Total minus holding taxes plus
            // service tax.
            document.PaidAmount = document.Total - document.TotalHoldingTaxes + document.TotalServiceTax;

            // Storing the new hash on the counter lets the next document of this type and series
            // chain to this one.
            docCounters.SignatureHashPT = document.SignatureHashPT;
            docCounters.SignatureVersionPT = document.SignatureVersionPT;
            GlobalVars.DocumentsCountersControl.Save(docCounters, false);

            // Bodies are raised with IncreaseServiceAndTotal only while they are inserted;
            // DecreaseServiceAndTotal lowers them again before printing.
            DocumentBodyBO.GetInstance().IncreaseServiceAndTotal(ref bodys);

            Logger.Debug("{Method}: tableID:{tableID}. Inserting document bodies.Count:{Count} for document guid:{DocumentGuid}", nameof(SCONTA), tableID, bodys.Count, document.Guid);
            foreach (DocumentBodyBE body in bodys)
            {
                // Each body is stamped with the header's number, series, type, close data, payment
                // type, entity and guid before insert, so the rows link to the header.
                body.Number = document.Number;
                body.SerieId = document.SerieId;

                try
                {
                    // When the document type is not found in the list, the exception is swallowed
                    // and StockFlow keeps its previous value.
                    body.StockFlow = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.DocumentTypeId).StockFlow;
                }
                catch { }

                body.DocumentTypeId = document.DocumentTypeId;
                body.ClosedDate = document.CloseDate;
                body.CloseUserId = document.CloseUserId;
                body.PaymentType = document.PaymentType;
                body.EntityKeyId = document.EntityKeyId;
                body.DocumentGuid = document.Guid;

                salesDocumentProvider.DocumentBodyInsert(body, "DocumentsBodysSub");
            }

            // Bodies go to DocumentsBodysSub and the header to DocumentsHeadersSub, apart from the
            // normal document tables.
            document.ClientVat = SolroMex.ClientVat;
            document.CheckSum = docCounters.CheckSum;
            DocumentHeaderBO.GetInstance().DbInsert(document, "DocumentsHeadersSub");
            Logger.Debug("{Method}: tableID:{tableID}. Document header inserted with Guid:{DocumentGuid}, Number:{DocumentNumber}, Serie:{DocumentSerie}, DocumentTypeId:{DocumentTypeId}, Total:{Total}, PaidAmount:{PaidAmount}.",
                nameof(SCONTA), tableID,
                document.Guid, document.Number, document.SerieId, document.DocumentTypeId, document.Total, document.PaidAmount);
            
            // Restores the body values raised before insert, so the printout gets the same values
            // the bodies had before the insert loop.
            DocumentBodyBO.GetInstance().DecreaseServiceAndTotal(ref bodys);

            List<ItemGroupBE> itemGroups = GlobalVars.GlobalListItemGroups;

            try
            {
                // Left join on item group, ordered by the group's OrdersPrintingOrder. Lines with
                // no group sort last through the 999999 default. If this fails, the order is left
                // as it was.
                bodys = (from m in bodys
                         join gr in itemGroups on m.ItemGroupId equals gr.Id into joindata
                         from d in joindata.DefaultIfEmpty()
                         orderby d?.OrdersPrintingOrder ?? 999999
                         select m
                        ).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{Method}: tableID:{tableID}. Error ordering products.", nameof(SCONTA), tableID);
                Log.Write(ex);
            }

            // SCONTA_PRINT catches its own errors, so the table record below is updated even if
            // printing fails.
            SCONTA_PRINT(document, bodys, documentSeriesBE, documentType, table, _currentUser);

            SaleZoneAreaObjectBE szao = new SaleZoneAreaObjectBE();
            // The record is re-read by firstTableId, the table this dialog was opened for.
            szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(firstTableId);
            // Appends "type/series/number;"; for example, type 7, series 2, number 15 adds
            // "7/2/15;". TransferTableData later splits on ';' to carry these references to a
            // destination table.
            szao.SubTotalReference = szao.SubTotalReference + document.DocumentTypeId + "/" + document.SerieId + "/" + document.Number + ";";

            szao.Status = Convert.ToInt32(BoardStatus.SubTotal);

            // With LockAfterSCONTA set, FreeTable is set to true, and IsTableEligibleForTransfer
            // then refuses this table as a transfer destination.
            if (xConfig.LockAfterSCONTA)
            {
                szao.FreeTable = true;
            }

            _szaoProvider.Save(szao);

            Logger.Debug("{Method}: tableID:{tableID}, currentBoardTotal:{currentBoardTotal}, BoardStatus:{b}", nameof(SCONTA), tableID, szao.Total, szao.Status);
            Logger.Debug("{Method}: tableID:{tableID}. Completed.", nameof(SCONTA), tableID);
        }

        /// <summary>
        /// Mounts a list with the bodies to be saved excluding child bodies and agregating them by their parents,
        /// and generates new guids for the new list preserving their terminal associations and settings. Also calls
        /// the methods to keep a dictionary for auxiliary data for the new guids.
        /// Guids and new lists are stored this way:
        ///         *                Order List                 *
        ///         *                                           *
        ///         * Original Guids -> New guids                *
        ///         * [A, B, C]      -> [X, Y, Z]                *
        ///         * 
        ///         *        Menu AuxiliaryData Dictionary      *
        ///         * 
        ///         * Original Guid -> New Guid -> Menu data    *
        ///         * [A]           -> [X]       -> [P, 'all']   *
        ///         * [A, A, A]     -> [X, Y, Z] -> [1, 2, 3]    *
        /// </summary>
        private List<DocumentBodyBE> MountListToClose(List<DocumentBodyBE> originList, DocumentBodyBO documentBodyBO)
        {
            // Only the new bodies are returned; the original-guid pairing kept by TransferedBody
            // is dropped here.
            return MountListOfTransferedBodiesToClose(originList, documentBodyBO).Select(tb => tb.Body).ToList();
        }

        /// <summary>
        /// Common logic for MountListToClose
        /// </summary>
        /// <returns>Transfered bodies generated from the source by <see cref="MountListToClose"/></returns>
        private List<TransferedBody> MountListOfTransferedBodiesToClose(List<DocumentBodyBE> originList, DocumentBodyBO documentBodyBO)
        {
            // Walks originList and emits clones by item type. A menu gets a header clone with
            // Total 0, then its children gathered from every line at the same SortLevel. A pizza
            // gets a clone and its children. A set menu gets a parent clone and one body per
            // component, linked by Parent. Anything else gets a plain clone.
            // ConvertToTransferedBodies then gives every emitted body a new guid.
            DocumentBodyBE body;
            List<DocumentBodyBE> documentBodysListToClose = new List<DocumentBodyBE>();

            foreach (DocumentBodyBE item in originList)
            {
                // Menu children are collected across all origin lines sharing the menu's
                // SortLevel, and any child guid already emitted is skipped. A second menu line at
                // the same level therefore adds its header but not the same children again.
                if (item.ItemType == (int)ItemTypeEnum.Menu)
                {
                    //ItemTypeEnum.Menu included to be able to calculate the quantities used on the bodies for gui.
                    DocumentBodyBE menuItem = item.Clone();
                    // Only the clone's Total is zeroed; the origin line keeps the value that the
                    // grids display.
                    menuItem.Total = 0;
                    documentBodysListToClose.Add(menuItem);

                    // New guids are asked for here, and ConvertToTransferedBodies then replaces
                    // each child's guid once more.
                    foreach (var menuChild in GetMenuChildren(documentBodyBO, originList, item.SortLevel, generateNewGuidForClones: true))
                    {
                        if (!documentBodysListToClose.Exists(b => b.Guid == menuChild.Guid))
                            documentBodysListToClose.Add(menuChild);
                    }
                    continue;
                }

                // Pizza children are added without the duplicate check used for menus.
                if (item.ItemType == (int)ItemTypeEnum.Pizza)
                {
                    documentBodysListToClose.Add(item.Clone());

                    documentBodysListToClose.AddRange(
                        GetMenuChildren(documentBodyBO, originList, item.SortLevel, generateNewGuidForClones: false));
                    continue;
                }

                // The parent clone is added before its components, which UpdateSortKeyAndLevel
                // relies on when it copies the parent's new sort key to each component.
                if (item.ItemType == (int)ItemTypeEnum.SetMenu && item.Components != null && item.Components.Count > 0)
                {
                    var setMenuParent = item.Clone();
                    documentBodysListToClose.Add(setMenuParent);
                    foreach (var component in item.Components)
                    {
                        body = new DocumentBodyBE();
                        body.FillFromBodyComponent(component, item, true);
                        documentBodysListToClose.Add(body);
                        body.Parent = setMenuParent;
                    }
                    continue;
                }

                // Lines that are not menus, pizzas or set menus with components are cloned one for
                // one.
                documentBodysListToClose.Add(item.Clone());
            }
            // The new guids are assigned in this single pass, after the whole list is built.
            return ConvertToTransferedBodies(documentBodysListToClose, documentBodyBO);
        }

        /// <summary>
        /// Common logic for converting list of <see cref="DocumentBodyBE"/> into list of <see cref="TransferedBody"/>.
        /// Mainly it helps in keeping the original guid and new guid for the transfered products.
        /// </summary>
        /// <param name="documentBodys">List of the products</param>
        /// <param name="documentBodyBO"></param>
        /// <returns></returns>
        private List<TransferedBody> ConvertToTransferedBodies(List<DocumentBodyBE> documentBodys, DocumentBodyBO documentBodyBO)
        {
            // For each body, the original guid is saved, Id is zeroed, a new guid is assigned, the
            // body is recalculated, and its order status and menu auxiliary data are carried over
            // to the new guid. Set-menu children found in the same list get the parent's new guid
            // in ParentGuid.
            var transferedBodies = new List<TransferedBody>();
            foreach (var body in documentBodys)
            {
                var originalGuid = body.Guid;
                body.Id = 0; //Delete is done by GUID, instead of DocBody.Id, so it generates DBUpdate colision
                body.Guid = Guid.NewGuid();

                // Only set menus with components rewrite their children's ParentGuid, matching on
                // the parent's original guid.
                if (body.ItemType == (int)ItemTypeEnum.SetMenu && body.Components?.Count > 0)
                {
                    //Changes the parent guid on the body's components.
                    foreach (var child in documentBodys.Where(child => child.ParentGuid == originalGuid))
                    {
                        child.ParentGuid = body.Guid;
                    }
                }
                // CalculateBody runs on every body after its guid changes.
                documentBodyBO.CalculateBody(body, true);
                transferedBodies.Add(new TransferedBody(originalGuid, body));

                // Only bodies whose original guid is in endList get a status row. Remaining lines
                // passed through InsertRemainingBodies normally find no match here.
                if (endList.FirstOrDefault(document => document.Guid == originalGuid) != null)
                {
                    UpdateOrderStatus(originalGuid, body.Guid);
                }

                // Records the new guid against the auxiliary data of the original guid, so later
                // lookups by new guid succeed.
                BodyGuidMappingToMenuAuxiliaryData(originalGuid, body.Guid);
            }
            return transferedBodies;
        }

        /// <summary>
        /// Saves a Sent status row for the new guid, using the origin body's Id. Does nothing when
        /// the original guid is not in endList.
        /// </summary>
        private void UpdateOrderStatus(Guid originalGuid, Guid newGuid)
        {
            DocumentBodyBE originBody = endList.FirstOrDefault(x => x.Guid == originalGuid);
            if (originBody == null)
                return;

            // The status is always written as Sent, with the current time.
            OrderStatusBE orderStatus = new OrderStatusBE
            {
                DocBodyGuid = newGuid.ToString(),
                Time = DateTime.Now,
                Status = OrderStatus.Sent,
                Id = originBody.Id
            };
            new OrderStatusBO().Save(orderStatus, false);
        }

        /// <summary>
        /// Agregates the possible duplicated childre menus.
        /// </summary>
        /// <param name="fromList">The list where it will be searched the children menu.</param>
        /// <param name="sortLevel">The children menu sortlevel</param>
        /// <param name="generateNewGuidForClones">whether it should generate new guids, or preserve the original</param>
        private List<DocumentBodyBE> GetMenuChildren(DocumentBodyBO documentBodyBO, List<DocumentBodyBE> fromList, int sortLevel, bool generateNewGuidForClones = false)
        {
            // Gathers the ChildrenMenu of every line with the given sortLevel. A child whose guid
            // equals one already gathered adds its quantity to that entry and recalculates it;
            // otherwise the child is cloned and its guid mapping recorded. Example with guids
            // kept: two pizza lines at level -4, each with child G of quantity 1, give one G of
            // quantity 2.
            var menuChildren = new List<DocumentBodyBE>();
            var agregatedAsSame = false;
            foreach (var item in fromList.Where(x => x.SortLevel == sortLevel))
            {
                foreach (var child in item.ChildrenMenu)
                {
                    foreach (var children in menuChildren)
                    {
                        // The match is by guid against the clones already collected.
                        if (children.Guid == child.Guid)
                        {
                            children.Quantity += child.Quantity;
                            documentBodyBO.CalculateBody(children, true);
                            agregatedAsSame = true;
                            break;
                        }
                    }
                    if (!agregatedAsSame)
                    {
                        // Clone(true) gives the clone a new guid, and the mapping keeps auxiliary
                        // data reachable from it.
                        var cloned = child.Clone(generateNewGuidForClones);
                        menuChildren.Add(cloned);
                        BodyGuidMappingToMenuAuxiliaryData(child.Guid, cloned.Guid);
                    }
                    else
                    {
                        agregatedAsSame = false;
                    }
                }
            }
            return menuChildren;
        }

        public void SCONTA_PRINT(DocumentHeaderBE document, List<DocumentBodyBE> bodys, XConfigDocumentsSeriesBE xconfigDocumentsSerie, XConfigDocumentsTypesBE xconfigDocumentType, SaleZoneAreaObjectBE szao, UserBE user)
        {
            // Print errors are logged and shown but not rethrown, so the caller carries on after a
            // failed print.
            try
            {
                XCPrintSystem.PrintFunctionSCONTA(IniFile.Terminal, document, bodys, xconfigDocumentsSerie, xconfigDocumentType, szao, user);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error in SCONTA_PRINT");
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2011));
            }
        }

        //MOD CONTAS: Fim das alterações referentes à modificação de funcionamento das contas parciais(conta de subtotal)

        private void UpdateBodiesList(DocumentBodyBO documentBodyBO)
        {
            // Re-reads the source table (GlobalBoardNumber) from the database through the given
            // BO's connection and rebuilds startList and startListGrouped from it, then subtracts
            // what was moved right. Example: a stored line of quantity 3 with 1 moved stays at 2;
            // with 3 moved it is removed.
            SalesDocumentProvider tempProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            originalProductList = tempProvider.GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber);
            originalProductList = documentBodyBO.GetDocumentsBodyMountList(originalProductList);

            // Rows stored after the dialog opened are included here, so they remain on the source
            // table.
            CopyOriginalProductList(startList, startListGrouped, documentBodyBO);

            // Grouped lines are matched by guid. When the start line is missing, Remove(null)
            // finds nothing and does nothing.
            foreach (var body in endListGrouped)
            {
                var existingBody = startListGrouped.Find(x => x.Guid == body.Guid);

                if (existingBody != null && existingBody.Quantity > body.Quantity)
                {
                    existingBody.Quantity -= body.Quantity;
                }
                else
                {
                    startListGrouped.Remove(existingBody);
                }
            }

            // Individual lines subtract the moved quantity from the parent and from each menu
            // child, then recalculate. A line whose quantity is not strictly greater is removed.
            foreach (var body in endList)
            {
                var existingBody = startList.Find(x => x.Guid == body.Guid);

                if (existingBody != null && existingBody.Quantity > body.Quantity)
                {
                    existingBody.Quantity -= body.Quantity;
                    // Each child drops by the same absolute amount as its parent; for example, a
                    // parent going from 3 to 2 takes a child from 3 to 2.
                    existingBody.ChildrenMenu.ForEach(c => c.Quantity -= body.Quantity);
                    documentBodyBO.CalculateBody(existingBody, true);
                }
                else
                {
                    startList.Remove(existingBody);
                }
            }
        }

        /// <summary>
        /// Validates the destination table with a chain of checks, each of which shows its own
        /// message and stops. Only then does it prepare and run the transfer, refresh both boards,
        /// send the moved orders to the kitchen display and leave through ResetEnvironment.
        /// </summary>
        private void SendToTable(int tableId)
        {
            if (tableId <= 0 || tableId > GlobalVars.GlobalMaxBoardNumber)
            {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(10010));
                return;
            }

            // Unlike the checks after it, this one returns true to block the transfer.
            if (IsTableOpenInExclusiveMode(tableId))
                return;

            SaleZoneAreaObjectBE szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableId);

            if (!IsSeriesDiscountValid(szao))
            {
                tableId = 0;
                return;
            }

            if (!IsTableEligibleForTransfer(szao))
                return;


            // The destination's zone is the first board zone whose range of numbers contains
            // tableId.
            BoardZoneBE zone = GlobalVars.GlobalListBoardZone.FirstOrDefault(x => (tableId >= x.InitialValue && tableId <= x.FinalValue));

            if (!IsTableLockedForEmployee(zone, szao, tableId))
                return;


            if (!IsZoneTableValidForUserAndTerminal(szao, tableId, _currentUser))
                return;

            if (!IsTableInExclusivity(szao, tableId))
                return;

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(SendToTable), tableId);

            try
            {
                SaleZoneAreaObjectBE sourceBoard = null;
                SaleZoneAreaObjectBE destinationBoard = null;
                List<TransferedBody> transferedBodies = null;

                // Loads the source and destination records and mounts the moved bodies with new
                // guids. If this fails, the destination lock taken by IsTableInExclusivity is
                // released.
                LoadAndPrepareTransferTables(ref sourceBoard, ref destinationBoard, ref transferedBodies, szao, tableId);
                TransferTableData(sourceBoard, destinationBoard, transferedBodies);
                mainWindow.UpdateBoards(sourceBoard.Id, sourceBoard.Total, (BoardStatus)sourceBoard.Status);
                mainWindow.UpdateBoards(destinationBoard.Id, destinationBoard.Total, (BoardStatus)destinationBoard.Status);
                // The kitchen display gets the new bodies and the source board id, with the
                // original guids kept in transferedBodies.
                RalnoRa.PosDevices.KitchenDisplay.SendOrdersToTransfer(transferedBodies.Select(x => x.Body).ToList().ToDataTable(), sourceBoard.Id, transferedBodies);
                // Runs only after a successful transfer; ResetEnvironment destroys the dialog.
                ResetEnvironment();
            }
            catch (Exception e)
            {
                // Errors are only logged here; TransferTableData has already rolled back and shown
                // its message before rethrowing.
                Logger.Error(e, "{Method}: tableID:{tableID}.", nameof(SendToTable), tableId);
                Log.Write(e);
            }
            finally
            {
                Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(SendToTable), tableId);
            }
        }

        /// <summary>
        /// Returns true when exclusive boards are on and another employee holds tableId, and shows
        /// that employee's id.
        /// </summary>
        private bool IsTableOpenInExclusiveMode(int tableId)
        {
            if (GlobalVars.GlobalXConfigBE.ExclusiveBoards)
            {
                int employeeId = TableManager.GetInstance().VerifiyBoardExclusivity(tableId);
                if (employeeId > 0)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14158) + " " + employeeId + ".");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only applies when series discounts are configured and the record exists. Blocks when the
        /// table has no series discount, when the table is Free and its series opens tables once,
        /// or when the series uses prepaid cards.
        /// </summary>
        private bool IsSeriesDiscountValid(SaleZoneAreaObjectBE szao)
        {
            if (GlobalVars.GlobalListSeriesDiscount != null && GlobalVars.GlobalListSeriesDiscount.Count > 0 && szao != null)
            {
                SeriesDiscountBE seriesDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(szao.Id);
                // The second part is only reached with a non-null series discount, so the null
                // check inside it has no effect.
                if (seriesDiscount == null || (szao.Status == (int)BoardStatus.Free && seriesDiscount != null && seriesDiscount.OpenTablesOnce))
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(12283));
                    return false;
                }

                // A prepaid-card series refuses transfers even for a table that passes the check
                // above.
                if (seriesDiscount.PrepaidCards)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39327));
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Refuses a destination flagged FreeTable, which SCONTA sets when LockAfterSCONTA is on,
        /// or one flagged BlockTransferTo. A missing record passes.
        /// </summary>
        private bool IsTableEligibleForTransfer(SaleZoneAreaObjectBE szao)
        {
            if (szao != null && szao.FreeTable)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14072));
                return false;
            }

            if (szao != null && szao.BlockTransferTo)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20341));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false to block. In a zone restricted to its first user, it claims the table for
        /// the current employee when no other employee has tables in use; otherwise only
        /// supervisors and managers pass.
        /// </summary>
        private bool IsTableLockedForEmployee(BoardZoneBE zone, SaleZoneAreaObjectBE szao, int tableId)
        {
            // A null zone falls through to the per-table rules below.
            if ((zone != null) && zone.InitialUserOnly)
            {
                int employeeId = 0;
                if (!new BoardZoneProvider().HasTablesInUseByAnotherEmployee(_currentUser.Id, tableId, out employeeId))
                {
                    SaleZoneAreaObjectBO.GetInstance().MarkBoardUserExclusivity(tableId, GlobalVars.GlobalEmployeeNumber);
                }
                else
                {
                    if (!_currentUser.Supervisor && !_currentUser.Manager)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20339) + " " + employeeId);
                        return false;
                    }
                }
            }
            else if (szao != null)
            {
                // For StandBy, Closed or Free tables, or for a supervisor or manager, the table is
                // claimed when the current user is not its initial user and the table is neither
                // Busy nor SubTotal.
                if ((szao.Status == (int)BoardStatus.StandBy) || (szao.Status == (int)BoardStatus.Closed) || (szao.Status == (int)BoardStatus.Free) || ((_currentUser != null) && _currentUser.Supervisor) || ((_currentUser != null) && _currentUser.Manager))
                {
                    if ((_currentUser != null) && (szao.InitialUser != _currentUser.Id) && ((szao.Status != (int)BoardStatus.Busy) && (szao.Status != (int)BoardStatus.SubTotal)))
                    {
                        SaleZoneAreaObjectBO.GetInstance().MarkBoardUserExclusivity(szao.Id, GlobalVars.GlobalEmployeeNumber);
                    }
                }
                else
                {
                    // Other statuses block only when the table has a different initial user (> 0)
                    // and is restricted to that user.
                    if ((szao.InitialUser > 0) && (szao.InitialUser != _currentUser.Id) && szao.InitialUserOnly)
                    {
                        Console.WriteLine(GlobalVars.GlobalCurrentEmployee.Id); //DEBUG
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(20339) + szao.InitialUser);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates the table against the terminal's and the employee's zones. When both the
        /// current customer and the table's customer are real (key not "0" and not empty) and
        /// differ ignoring case, the user must confirm to go on.
        /// </summary>
        private bool IsZoneTableValidForUserAndTerminal(SaleZoneAreaObjectBE szao, int tableId, UserBE currentUser)
        {
            if (!Function.ValidateZoneBoardTerminal(tableId) || !Function.ValidateZoneBoardEmployee(currentUser, tableId))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4234) + tableId + ".");
                return false;
            }
            // Customer keys are compared upper-cased, so "c1" and "C1" count as the same customer.
            if ((GlobalVars.GlobalCustomer != null) && (szao != null) && (GlobalVars.GlobalCustomer.KeyId != "0") && (szao.CustomerKeyId != "0") && (szao.CustomerKeyId != "") && (GlobalVars.GlobalCustomer.KeyId.ToUpper() != szao.CustomerKeyId.ToUpper()))
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(44478)) == MessageDG.MessageResponse.No)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when the lock cannot be taken. The lock taken here is released in
        /// TransferTableData's finally, or in LoadAndPrepareTransferTables' catch.
        /// </summary>
        private bool IsTableInExclusivity(SaleZoneAreaObjectBE szao, int tableId)
        {
            // A destination with no record is created first, so the lock and the later selects
            // find one.
            if (szao == null) { SaleZoneAreaObjectBO.GetInstance().TouchTable(tableId); }

            // The message shows the id of the current holder, read again after the lock failed.
            if (!TableManager.GetInstance().MarkBoardExclusivityIfLocksAreEnabled(tableId, IniFile.Terminal, false))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14158) + " " + TableManager.GetInstance().VerifiyBoardExclusivity(tableId) + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Optionally moves the current customer to the destination, loads or creates the source
        /// record, loads the destination record and mounts the moved bodies. The results come back
        /// through the ref parameters. Any failure releases the destination lock and rethrows.
        /// </summary>
        private void LoadAndPrepareTransferTables(ref SaleZoneAreaObjectBE sourceBoard, ref SaleZoneAreaObjectBE destinationBoard, ref List<TransferedBody> transferedBodies, SaleZoneAreaObjectBE szao, int tableId)
        {
            try
            {
                if (szao != null)
                {
                    if (GlobalVars.GlobalCustomer != null)
                    {
                        if (GlobalVars.GlobalCustomer.KeyId != "0")
                        {
                            // The customer goes with the lines either when full transfers send the
                            // customer, or when lines remain on the left and partial transfers
                            // send it. With nothing left on the left, the source's customer is
                            // reset to "0".
                            if (IniFile.TerminalConfiguration.TerminalMisc.TransfersSendCustomer || (leftTable.CurrentList.Count > 0 && IniFile.TerminalConfiguration.TerminalMisc.PartialTransfersSendCustomer))
                            {
                                szao.CustomerKeyId = GlobalVars.GlobalCustomer.KeyId;
                                SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(szao.Id, GlobalVars.GlobalCustomer.KeyId, GlobalVars.GlobalCustomer.Name);
                                if (leftTable.CurrentList.Count == 0)
                                {
                                    MainWindow.SetCustomer("0");
                                }
                            }
                        }
                    }
                }

                
                // The source is the current board, not firstTableId, and its record is created
                // when missing.
                sourceBoard = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                if (sourceBoard == null)
                {
                    SaleZoneAreaObjectBO.GetInstance().TouchTable(GlobalVars.GlobalBoardNumber);
                    sourceBoard = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                }
                destinationBoard = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableId);
                // Mounting also writes Sent status rows for the new guids and records their
                // auxiliary-data mappings, before any transaction starts.
                transferedBodies = MountListOfTransferedBodiesToClose(endList, DocumentBodyBO.GetInstance());
            }
            catch
            {
                TableManager.GetInstance().MarkBoardExclusivityReleaseLockIfLocksAreEnabled(tableId, true);
                throw;
            }
        }

        /// <summary>
        /// Moves the bodies inside one transaction on a cloned connection. It recomputes the source
        /// list, deletes the source rows, writes the moved bodies to the destination with new
        /// prices, sort keys and auxiliary data, writes the remaining bodies back to the source,
        /// then recomputes and saves both totals. Any error rolls back and rethrows. The flags and
        /// the destination lock are always cleared.
        /// </summary>
        private void TransferTableData(SaleZoneAreaObjectBE sourceBoard, SaleZoneAreaObjectBE destinationBoard, List<TransferedBody> transferedBodies)
        {
            Logger.Debug("{Method}: tableID:{tableID}, targetTableId:{targetTableId}", nameof(TransferTableData), sourceBoard.Id, destinationBoard.Id);

            // Price levels (1 to 5) of the destination and source boards decide whether prices are
            // recalculated.
            int destinationPrice = BoardZoneBO.GetBoardItemPrice(destinationBoard.Id);
            int currentPrice = BoardZoneBO.GetBoardItemPrice(sourceBoard.Id);

            var sortLevels = new Dictionary<int, int>();
            var sortKeys = new Dictionary<int, int>();

            // The transaction runs on a clone of the current database, and every provider and BO
            // below shares that clone.
            DbUniversal transferDb = Db.CurrentDatabase.Clone();
            DocumentBodyBO documentBodyBO = new DocumentBodyBO(transferDb);
            SalesDocumentProvider tempProvider = new SalesDocumentProvider(transferDb);
            SaleZoneAreaObjectProvider szaoProvider = new SaleZoneAreaObjectProvider(transferDb);

            List<DocumentBodyBE> bodies = new List<DocumentBodyBE>();
            try
            {
                // Polls every 200 ms on the calling thread until no close, subtotal or send is
                // running, then raises the close and send flags itself so they wait for this
                // transfer.
                while (MainWindow.FCONTA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.ENVIA_FLAG)
                {
                    System.Threading.Thread.Sleep(200);
                    Console.WriteLine("Waiting..");
                }
                MainWindow.FCONTA_FLAG = true;
                MainWindow.ENVIA_FLAG = true;

                // Everything from the discount lookup to the commit runs in this transaction.
                transferDb.StartTransaction();

                // The discount is read before the source rows are deleted and applied to every
                // moved body.
                decimal newDiscount = GetNewDiscount(documentBodyBO, destinationBoard);

                // Rebuilds startList from the stored source rows minus endList, so
                // InsertRemainingBodies below writes back exactly what stays.
                UpdateBodiesList(documentBodyBO);

                //need to decrease the quantity and use the clone body that was reduced here after it recalculated
                //the date of bodies to be sent to the kitchen display.
                transferDb.ExecuteCommand("delete from tmpdocumentstables where salezoneareaobjectid = " + sourceBoard.Id);

                //3. Recalculate the menu price on the transfered table if the setting is enabled on ECF
                if (IniFile.TerminalConfiguration.RecalculateOnTransfer && destinationPrice > 0 && destinationPrice != currentPrice)
                {
                    // Menu prices are rebuilt only when a moved body is a menu, recalculation on
                    // transfer is enabled, and the destination has its own price level different
                    // from the source's.
                    if (transferedBodies.Exists(line => line.Body.ItemType == (int)ItemTypeEnum.Menu))
                    {
                        RecalculateMenuPrices(documentBodyBO, destinationPrice, transferedBodies);
                    }
                }

                // Bodies are processed in mount order, so parents come before their children for
                // the sort-key mapping.
                foreach (TransferedBody transferedBody in transferedBodies)
                {
                    UpdateMenuAuxiliaryData(documentBodyBO, transferedBody, destinationBoard.Id);

                    //Save into the TransactionHistory
                    SaveTransactionHistory(documentBodyBO, sourceBoard, destinationBoard, transferedBody);

                    // The discount is applied and recalculated for every body;
                    // UpdateTransferedBodyPricing applies it again when it also reprices.
                    transferedBody.Body.DiscountValue = newDiscount;
                    documentBodyBO.CalculateBody(transferedBody.Body, true);

                    // Only plain top-level lines are repriced.
                    UpdateTransferedBodyPricing(transferedBody, newDiscount, destinationPrice, documentBodyBO, destinationBoard.Id);

                    // The destination id is set before the sort keys are chosen, so the new keys
                    // are unique on the destination table.
                    transferedBody.Body.SaleZoneAreaObjectId = destinationBoard.Id;
                    UpdateSortKeyAndLevel(szaoProvider, transferedBody, sortLevels, sortKeys);
                    tempProvider.DocumentBodyInsert(transferedBody.Body, "tmpdocumentstables");
                    bodies.Add(transferedBody.Body);
                }

                // The destination becomes Busy, or SubTotal below when the source carried subtotal
                // references.
                destinationBoard.Status = (int)BoardStatus.Busy;


                // Adds each source reference the destination does not already contain. Example:
                // source "7/2/15;8/2/3;" and destination "8/2/3;" give "8/2/3;7/2/15;". The check
                // is a substring test.
                if (!string.IsNullOrEmpty(sourceBoard.SubTotalReference))
                {
                    string[] _subTotalReferences = sourceBoard.SubTotalReference.Split(';');
                    if (_subTotalReferences != null)
                    {
                        for (int i = 0; i < _subTotalReferences.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(_subTotalReferences[i]))
                            {
                                if (destinationBoard.SubTotalReference == null)
                                    destinationBoard.SubTotalReference = string.Empty;

                                if (!destinationBoard.SubTotalReference.Contains(_subTotalReferences[i]))
                                {
                                    destinationBoard.SubTotalReference += _subTotalReferences[i] + ";";
                                }
                            }
                        }
                        // Split always returns an array, so any non-empty reference string marks
                        // the destination SubTotal.
                        destinationBoard.Status = (int)BoardStatus.SubTotal;
                    }
                }

                // A source left empty is reset to Free with total 0 and no references; its total
                // is still recomputed below.
                if (startList.Count <= 0)
                {
                    sourceBoard.Total = 0;
                    sourceBoard.Status = (int)BoardStatus.Free;
                    sourceBoard.SubTotalReference = string.Empty;
                }

                // Remaining bodies get new guids too, and are written in the same transaction.
                InsertRemainingBodies(tempProvider);
                sourceBoard.Total = documentBodyBO.GetTableTotalWithDiscounts(sourceBoard.Id, false, sourceBoard.ServiceTxCanceled);

                // An empty destination (total 0) takes the source's login date and a cleared
                // logout date; this is checked before its total is recomputed.
                if (destinationBoard.Total == 0)
                {
                    destinationBoard.LoginDate = sourceBoard.LoginDate;
                    destinationBoard.LogoutDate = new DateTime();
                }

                // Both totals are read back from the stored rows, discounts included.
                destinationBoard.Total = documentBodyBO.GetTableTotalWithDiscounts(destinationBoard.Id, false, destinationBoard.ServiceTxCanceled);

                szaoProvider.Save(sourceBoard);
                szaoProvider.Save(destinationBoard);
                // The transfer guide prints only after the commit, using the same connection.
                transferDb.CommitTransaction();

                if (IniFile.TerminalConfiguration.TerminalMisc.TransferGuideMustBePrinted)
                {
                    XCPrintSystem.PrintTransferCoupon(bodies, sourceBoard.Id, transferDb);
                }

            }
            catch (Exception ex)
            {
                // The rollback undoes the row changes, but not the status rows written while
                // mounting. The error is shown here and rethrown to SendToTable.
                transferDb.RollbackTransaction();
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(4121));
                throw;
            }
            finally
            {
                // Cleared on success and on failure, so a later close or send does not wait
                // forever.
                MainWindow.FCONTA_FLAG = false;
                MainWindow.ENVIA_FLAG = false;
                // Releases the destination lock that IsTableInExclusivity took.
                TableManager.GetInstance().MarkBoardExclusivityReleaseLockIfLocksAreEnabled(destinationBoard.Id, true);
                Logger.Debug("{Method}: tableID:{tableID}, targetTableId:{targetTableId}. Completed", nameof(TransferTableData), sourceBoard.Id, destinationBoard.Id);
            }
        }

        /// <summary>
        /// Returns the destination table's discount. When that is 0 and lines remain on the left,
        /// the destination customer's own discount is used instead, unless the customer key is "0"
        /// or the customer is not in the list.
        /// </summary>
        private decimal GetNewDiscount(DocumentBodyBO documentBodyBO, SaleZoneAreaObjectBE destinationBoard)
        {
            decimal discount = documentBodyBO.GetTableDiscount(destinationBoard.Id);
            if (discount == 0 && leftTable.CurrentList.Count > 0)
            {
                Entity firstClient = GlobalVars.GlobalListEntity.Find(o => o.KeyId == destinationBoard.CustomerKeyId);
                if (firstClient != null && firstClient.KeyId != "0")
                {
                    discount = firstClient.Discount;
                }
            }
            return discount;
        }

        /// <summary>
        /// Points the stored auxiliary data at the new guids, rebuilds the menu compositions for
        /// the moved bodies, prices their headers at the destination price level and processes
        /// them. Each composition's ItemPrice is then written to its bodies only when their
        /// quantities add up to the composition's MenuQuantity.
        /// </summary>
        private void RecalculateMenuPrices(DocumentBodyBO documentBodyBO, int destinationPrice, List<TransferedBody> transferedBodies)
        {
            // Loads every auxiliary-data row, and only the ones whose guid matches a moved body
            // get the new guid.
            List<MenuAuxiliaryData> alldata = new MenuAuxiliaryDataProvider(documentBodyBO.CurrentDb).GetAll();
            foreach (MenuAuxiliaryData data in alldata)
            {
                TransferedBody match = transferedBodies.Find(line => line.OriginalGuid == data.Guid);
                if (match.Body?.Guid != null && match.Body?.Guid != Guid.Empty)
                {
                    data.Guid = match.Body.Guid;
                }
            }

            // The menu manager and ProcessMenu use the transfer connection.
            MenuManager menuManager = new MenuManager(documentBodyBO.CurrentDb);
            List<MenuCompositionBE> recalculatedMenus = menuManager
                .RebuildMenuCompositions(alldata, transferedBodies.Select(line => line.Body).ToList());


            menuManager.UpdateMenuHeadersWithPriceLine(recalculatedMenus, destinationPrice);

            documentBodyBO.ProcessMenu(recalculatedMenus);

            // Bodies belong to a composition when their SortLevel equals ItemOrder and their item
            // key equals ItemId.
            foreach (MenuCompositionBE composition in recalculatedMenus)
            {
                List<TransferedBody> transferedBodysInComposition =
                    transferedBodies.Where(b => b.Body.SortLevel == composition.ItemOrder && b.Body.ItemKeyId == composition.ItemId).ToList();

                // Example: a composition for 2 menus with bodies of 1 and 1 gets the new price;
                // with a single body of 1 it is skipped and the old price stays.
                if (transferedBodysInComposition.Sum(line => line.Body.Quantity) != composition.MenuQuantity)
                {
                    continue;
                }

                foreach (TransferedBody line in transferedBodysInComposition)
                {
                    line.Body.RetailPrice = composition.ItemPrice;
                }
            }
        }

        /// <summary>
        /// Copies the original body's auxiliary data to the new guid and the destination table,
        /// replacing the row stored under the original guid. Top-level non-menu lines and bodies
        /// without data are skipped.
        /// </summary>
        private void UpdateMenuAuxiliaryData(DocumentBodyBO documentBodyBO, TransferedBody transferedBody, int destinationBoardId)
        {
            // Plain lines (not a menu, SortLevel 1 or less) have no auxiliary data to move.
            if (transferedBody.Body.ItemType != (int)ItemTypeEnum.Menu && transferedBody.Body.SortLevel <= 1)
            {
                return;
            }

            if (_originalMenuAuxiliaryData.TryGetValue(transferedBody.OriginalGuid, out MenuAuxiliaryData data) == false)
            {
                return;
            }

            MenuAuxiliaryDataProvider auxiliaryDataProvider = new MenuAuxiliaryDataProvider(documentBodyBO.CurrentDb);

            // A clone is saved, so the shared dictionary entry keeps its original guid and table.
            data = data.Clone();
            data.Guid = transferedBody.Body.Guid;
            data.TableId = destinationBoardId;

            // The row under the original guid is deleted before the clone is saved under the new
            // guid.
            auxiliaryDataProvider.Delete(transferedBody.OriginalGuid);
            auxiliaryDataProvider.Save(data, true);
        }

        /// <summary>
        /// Writes one history row per moved body when transaction history is enabled. A transfer to
        /// the same table writes nothing.
        /// </summary>
        private void SaveTransactionHistory(DocumentBodyBO documentBodyBO, SaleZoneAreaObjectBE sourceBoard, SaleZoneAreaObjectBE destinationBoard, TransferedBody transferedBody)
        {
            if (GlobalVars.GlobalTransactionHistory == false)
                return;

            TransactionHistoryBE transactionHistory = new TransactionHistoryBE
            {
                EntityKeyId = GlobalVars.GlobalCustomer?.KeyId,
                EntityDescription = GlobalVars.GlobalCustomer?.Name,
                InitialTable = sourceBoard.Id,
                FinalTable = destinationBoard.Id,
                Employee = GlobalVars.GlobalEmployeeNumber,
                ItemKeyId = transferedBody.Body.ItemKeyId,
                Quantity = transferedBody.Body.Quantity,
                TransactionValue = transferedBody.Body.Total,
                Date = DateTime.Now,
                Function = "TRANMESA"
            };
            // Source and destination are compared by id, so a table sent to itself leaves no
            // history row.
            if (transactionHistory.InitialTable != transactionHistory.FinalTable)
            {
                new TransactionHistoryProvider(documentBodyBO.CurrentDb).Insert(transactionHistory);
            }
        }

        /// <summary>
        /// Maps a price level to one of the item's five retail prices. Levels 2 to 5 pick their own
        /// price; anything else, such as 0, 1 or 7, falls back to RetailPrice1.
        /// </summary>
        private decimal GetItemRetailPrice(int destinationPrice, ItemBE itemTemp)
        {
            decimal itemRetailPrice;
            // Price level 5, for example, gives RetailPrice5.
            switch (destinationPrice)
            {
                case 5: itemRetailPrice = itemTemp.RetailPrice5; break;
                case 4: itemRetailPrice = itemTemp.RetailPrice4; break;
                case 3: itemRetailPrice = itemTemp.RetailPrice3; break;
                case 2: itemRetailPrice = itemTemp.RetailPrice2; break;
                default: itemRetailPrice = itemTemp.RetailPrice1; break;
            }
            return itemRetailPrice;
        }

        /// <summary>
        /// Reprices a plain top-level line (SortLevel 1, not a menu or pizza) at the destination
        /// price level and with destination taxes, when recalculation on transfer is enabled. The
        /// line is left alone when its item is not in the list, or when the item asks for a price
        /// and the new price is 0.
        /// </summary>
        private void UpdateTransferedBodyPricing(TransferedBody transferedBody, decimal newDiscount, int destinationPrice, DocumentBodyBO documentBodyBO, int destinationBoardId)
        {
            // Menus, pizzas and their children keep their prices here; RecalculateMenuPrices
            // handles menus.
            if (!IniFile.TerminalConfiguration.RecalculateOnTransfer
                || transferedBody.Body.ItemType == (int)ItemTypeEnum.Menu
                || transferedBody.Body.ItemType == (int)ItemTypeEnum.Pizza
                || transferedBody.Body.SortLevel != 1)
            {
                return;
            }

            TaxCodeProvider taxProvider = new TaxCodeProvider(documentBodyBO.CurrentDb);
            ItemBE itemTemp = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == transferedBody.Body.ItemKeyId);
            if (itemTemp == null)
            {
                return;
            }

            // The price level decides which of the item's retail prices is used.
            decimal itemRetailPrice = GetItemRetailPrice(destinationPrice, itemTemp);
            XConfigTaxesBE taxCode1;
            XConfigTaxesBE taxCode2;
            // Tax region order: the customer's region when it has one (> 0), then the zone's
            // alternative tax for the destination, then the configured region.
            if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0)
            {
                taxCode1 = taxProvider.GetPrimaryTax(itemTemp.Tax1, GlobalVars.GlobalCustomer.RegionId);
                taxCode2 = taxProvider.GetSecondaryTax(itemTemp.Tax1, GlobalVars.GlobalCustomer.RegionId);
            }
            else
            {
                // A zone alternative tax becomes the only tax, and the secondary tax is cleared
                // below.
                var zoneTaxesBe = BoardZoneBO.GetInstance().GetItemAlternativeTax(destinationBoardId, itemTemp);
                if (zoneTaxesBe != null)
                {
                    taxCode1 = zoneTaxesBe;
                    taxCode2 = null;
                }
                else
                {
                    taxCode1 = taxProvider.GetPrimaryTax(itemTemp.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    taxCode2 = taxProvider.GetSecondaryTax(itemTemp.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                }
            }

            // Items that ask for a price and have no price at this level keep their current price
            // and taxes.
            if (itemRetailPrice == 0 && itemTemp.AskingPrice)
            {
                return;
            }

            // Price and taxes are replaced together and recalculated once at the end.
            transferedBody.Body.DiscountValue = newDiscount;   //Mantains the table discount
            transferedBody.Body.RetailPrice = itemRetailPrice; //Update the sold price.
            transferedBody.Body.TaxId = taxCode1.Id;           //Update the tax id and value on the destinationBoard
            transferedBody.Body.TaxValue = taxCode1.Tax;

            if (taxCode2 != null)
            {
                transferedBody.Body.SecondTaxId = taxCode2.Id;           //Update the secondary tax id and value on the destinationBoard
                transferedBody.Body.SecondTaxValue = taxCode2.Tax;
            }
            else
            {
                transferedBody.Body.SecondTaxId = 0;
                transferedBody.Body.SecondTaxValue = 0;
            }

            documentBodyBO.CalculateBody(transferedBody.Body, true);
        }

        /// <summary>
        /// When Transfering a body, it's needed to reasign it's on the destination table.
        /// Menu bodies and the direct childrens cannot reference to body's with a lower sort level, and
        /// as such it's necessary to keep track of what sortLevels used to be the result of the already transfered bodys and use them for the next.
        /// </summary>
        private void UpdateSortKeyAndLevel(SaleZoneAreaObjectProvider szaoProvider, TransferedBody transferedBody, Dictionary<int, int> dicSortLevels, Dictionary<int, int> dicSortKeys)
        {
            // Gives a body a sort key and sort level that are unique on the destination table
            // while keeping groups together. Bodies that shared an old key or level get the same
            // new one, tracked by the two dictionaries over one transfer.
            if (transferedBody.Body.ItemType == (int)ItemTypeEnum.PartialPizzaMenu || transferedBody.Body.ItemType == (int)ItemTypeEnum.PartialMenu)
            {
                // Partial-menu lines reuse the new key mapped from their old key, recorded when an
                // earlier body with that key was processed; with no mapping, a fresh key is
                // reserved.
                if (dicSortKeys.ContainsKey(transferedBody.Body.SortKey))
                {
                    transferedBody.Body.SortKey = dicSortKeys[transferedBody.Body.SortKey];
                }
                else
                {
                    transferedBody.Body.SortKey = szaoProvider.EnsureNewSortKeyOnTable(transferedBody.Body.SaleZoneAreaObjectId, "tmpdocumentstables");
                }
            }
            else
            {
                // A fresh key is reserved for every other body, even when its old key is already
                // mapped.
                int newSortKey = szaoProvider.EnsureNewSortKeyOnTable(transferedBody.Body.SaleZoneAreaObjectId, "tmpdocumentstables");
                // Only the first body with a given old key records the mapping, and later
                // partial-menu lines with that key follow it.
                if (!dicSortKeys.ContainsKey(transferedBody.Body.SortKey))
                {
                    dicSortKeys.Add(transferedBody.Body.SortKey, newSortKey);
                }

                // A set-menu component takes its parent's new key. The parent was mounted before
                // its components, so its key is already assigned.
                if (transferedBody.Body.Parent != null &&
                    transferedBody.Body.Parent.ItemType == (int)ItemTypeEnum.SetMenu)
                {
                    // A new key was already generated above, so if the parent is of the SetMenu type
                    // the new key is copied from the parent body
                    transferedBody.Body.SortKey = transferedBody.Body.Parent.SortKey;
                }
                else
                {
                    transferedBody.Body.SortKey = newSortKey;
                }
            }

            // Top-level bodies (level 1) keep their level. Each other old level maps once to a new
            // one: negative levels get a pizza level, positive levels a menu level. For example,
            // two bodies at old level 3 both get the same new level.
            if (transferedBody.Body.SortLevel != 1)
            {
                if (dicSortLevels.ContainsKey(transferedBody.Body.SortLevel))
                {
                    transferedBody.Body.SortLevel = dicSortLevels[transferedBody.Body.SortLevel];
                }
                else
                {
                    int newSortLevel = transferedBody.Body.SortLevel < 0 ?
                        szaoProvider.EnsureNewPizzaSortLevelOnTable(transferedBody.Body.SaleZoneAreaObjectId, "tmpdocumentstables") :
                        szaoProvider.EnsureNewMenuSortLevelOnTable(transferedBody.Body.SaleZoneAreaObjectId, "tmpdocumentstables");

                    dicSortLevels.Add(transferedBody.Body.SortLevel, newSortLevel);
                    transferedBody.Body.SortLevel = newSortLevel;
                }
            }
        }

        /// <summary>
        /// Builds the action column and wires its buttons: transfer, subtotal, close account,
        /// customer, document type, series, revert and exit. Which buttons appear depends on the
        /// user's flags and action permissions, and spacers keep the column's height when they are
        /// absent.
        /// </summary>
        private void createTotalButtons()
        {
            XDctrButtonWT btnChangeCurrency = SkinUtilsUI.Button.GenerateSkinButton();
            btnChangeCurrency.Text = Language.Translate(38235).ToUpper();
            btnChangeCurrency.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));
            // Opens the document-type selection with this dialog's parent; the header follows
            // through the focus-in handler.
            btnChangeCurrency.Clicked += (a) =>
            {
                ItemsSelectionWT.GetInstance().DOCTYPE(string.Empty, parent);
            };

            XDctrButtonWT btnSeries = SkinUtilsUI.Button.GenerateSkinButton();
            btnSeries.Text = Language.Translate(10449).ToUpper();
            btnSeries.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));
            btnSeries.Clicked += delegate
            {
                ItemsSelectionWT.GetInstance().SERIE(string.Empty, parent);
            };

            XDctrButtonWT btnSubTotal = SkinUtilsUI.Button.GenerateSkinButton();
            btnSubTotal.Text = Language.Translate(10002).ToUpper();
            btnSubTotal.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnCloseAccount = SkinUtilsUI.Button.GenerateSkinButton();
            btnCloseAccount.Text = Language.Translate(10004).ToUpper();
            btnCloseAccount.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnCustomer = SkinUtilsUI.Button.GenerateSkinButton();
            btnCustomer.Text = Language.Translate(13505).ToUpper();
            btnCustomer.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnTransfer = SkinUtilsUI.Button.GenerateSkinButton();
            btnTransfer.Text = Language.Translate(10005).ToUpper();
            btnTransfer.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnArrowRevert = SkinUtilsUI.Button.GenerateSkinButton();
            btnArrowRevert.Image = new Pixbuf(Constant.PathImageExchangeTable + "arrow_revert.png", ViewUtils.scale(45), ViewUtils.scaleHeight(30));
            btnArrowRevert.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnArrowExit = SkinUtilsUI.Button.GenerateSkinButton();
            btnArrowExit.Image = new Pixbuf(Constant.PathImageExchangeTable + "arrow_exit.png", ViewUtils.scale(46), ViewUtils.scaleHeight(37));
            btnArrowExit.HeightRequest = ViewUtils.scaleHeight(75);
            btnArrowExit.WidthRequest = ViewUtils.scale(100);

            // Leaves without changing anything. The table's requests are reloaded into item
            // selection and subscribers are sent an empty list.
            btnArrowExit.Clicked += (a) =>
            {
                Destroy();
                // Reloads firstTableId's orders from the current database into item selection.
                mainWindow.itemsSelectionWT.GetBoardRequests(firstTableId, false, Db.CurrentDatabase);
                ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
            };

            // Closes only the right-hand lines. The table is backed up, its temporary rows are
            // replaced by the right-hand lines, and payment is opened on them. A confirmed payment
            // runs FCONTA_N; a cancelled one restores the backup and resets the table record.
            btnCloseAccount.Clicked += (a) =>
            {
                if (rightTable.CurrentList.Count > 0)
                {
                    // Two permissions are checked: close account for the window's current employee
                    // and payment for the global employee. Each failure stops before anything is
                    // written.
                    if (!Function.ValidatePermission(ItemsSelectionWT.GetInstance().mainWindow.GetCurrentEmployeeNumber(), Permission.CloseAccount))
                    {
                        MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(57));
                        ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
                        return;
                    }

                    if (!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.Payment))
                    {
                        MessageDG.ShowInfo(null, Constant.ApplicationName, Language.Translate(57));
                        ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
                        return;
                    }

                    Logger.Debug("{Method}: tableID:{tableID}.", "btnFConta_Clicked", firstTableId);

                    // && binds tighter than ||, so this is true either on every call where
                    // GlobalIsBrazil is set, or when VAT on account is requested and the
                    // customer's VAT is blank or the literal 999999990.
                    bool askInvoiceId = IniFile.TerminalConfiguration.RequestVatOnAccount && (GlobalVars.GlobalCustomer.Vat == "999999990" || string.IsNullOrWhiteSpace(GlobalVars.GlobalCustomer.Vat)) || GlobalVars.GlobalIsBrazil;

                    if (askInvoiceId)
                    {
                        // When GlobalIsBrazil is set and the customer's VAT is not the literal
                        // 999999990, the keyboard opens prefilled with that VAT.
                        string value = GlobalVars.GlobalIsBrazil && (GlobalVars.GlobalCustomer?.Vat != "999999990") ? GlobalVars.GlobalCustomer.Vat : "";
                        XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(4262), true, value) { DialogValidation = EntityValidator.ValidateCustomerFromVat };
                        string cf = keyboard.RunString();

                        // Cancel stops here, before the backup, so the table is untouched.
                        if (keyboard.DialogResult == MessageResult.Cancel)
                        {
                            return;
                        }

                        // An entered VAT switches the global customer through UseCustomerFromVat;
                        // a blank entry keeps the current customer.
                        if (!string.IsNullOrWhiteSpace(cf))
                        {
                            if (askInvoiceId)
                            {
                                Function.UseCustomerFromVat(cf);
                            }
                            else
                            {
                                GlobalVars.GlobalTmpBrazilVat = cf;
                            }
                        }
                    }

                    // calculateTotal subtracts lines with item key "9017", and they are added back
                    // here for payment. Example: 20.00 of lines plus a 2.00 "9017" line gives
                    // totalRight 18.00 and totalToShow 20.00.
                    decimal totalToShow = Math.Round(totalRight, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    var serviceTaxrightTable = endList.Where(o => o.ItemKeyId == "9017").ToList();
                    if (serviceTaxrightTable != null && serviceTaxrightTable.Count > 0)
                        totalToShow += serviceTaxrightTable.Sum(o => o.Total);

                    // A cloned connection carries the transaction, and the sent-orders reload at
                    // the end reuses it.
                    DbUniversal databaseCloseAccount = Db.CurrentDatabase.Clone();
                    DocumentBodyBO documentBodyBO = new DocumentBodyBO(databaseCloseAccount);
                    SalesDocumentProvider saleDocumentsProvider = new SalesDocumentProvider(databaseCloseAccount);
                    DocumentControllerBO documentController = DocumentControllerBO.GetInstance();

                    // Recomputes startList from the stored rows before the table's rows are
                    // deleted below.
                    UpdateBodiesList(documentBodyBO);

                    try
                    {
                        // The backup is taken outside the transaction so that RestoreTableOrders
                        // (on cancel, or in FCONTA_N's catch) can bring back every line.
                        documentBodyBO.BackupTableOrders(firstTableId);
                        databaseCloseAccount.StartTransaction();
                        // After this delete and the inserts below, the table's temporary rows hold
                        // only the right-hand lines with new guids, which is what payment and
                        // FECHA_CONTA_N see.
                        documentBodyBO.DeleteFromTemporaryTable("TmpDocumentsTables", firstTableId);

                        List<DocumentBodyBE> bodyList = MountListToClose(endList, documentBodyBO);
                        foreach (DocumentBodyBE body in bodyList)
                        {
                            saleDocumentsProvider.DocumentBodyInsert(body, "tmpDocumentsTables");
                        }

                        // Sent orders and grand values are loaded from the new bodies inside the
                        // same transaction.
                        documentController.LoadSentOrders(bodyList, databaseCloseAccount);
                        documentController.SaveGrandValues();
                        databaseCloseAccount.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Nothing was committed, so the table keeps its rows; the backup taken
                        // above is left unused.
                        databaseCloseAccount.RollbackTransaction();
                        Log.Write(ex);
                        Logger.Error(ex, "{Method}: tableID:{tableID}.", "btnFConta_Clicked", firstTableId);
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44475));
                        return;
                    }

                    // Payment opens for firstTableId with totalToShow and the payment details
                    // built for the "9017" lines.
                    PaymentWT paymentWT = new PaymentWT(this, firstTableId, totalToShow, false, ItemsSelectionWT.GetInstance().documentController.MountInvoicePaymentDetailsList(databaseCloseAccount, serviceTaxrightTable));

                    // On a selected payment the payment window is closed first, then FCONTA_N
                    // closes the right-hand lines, writes back the left ones and calls
                    // ResetEnvironment, which destroys this dialog.
                    paymentWT.PaymentSelected += delegate (List<InvoicePaymentDetailsBE> invoicePaymentDetails, int paymentModeId, decimal change, decimal delivered, DocumentCurrencyBE selectedCurrency, BusinessAccount cashierAccount)
                    {
                        try
                        {
                            if (paymentWT != null)
                            {
                                paymentWT.Destroy();
                                paymentWT.Dispose();
                            }

                            // Only the first payment detail's type becomes the PaymentTypeBE; the
                            // full list is passed on as well.
                            FCONTA_N(firstTableId, MainWindow.GeneratePaymentTypeBE(invoicePaymentDetails[0].PaymentTypeId), paymentModeId, change, delivered, cashierAccount, invoicePaymentDetails);
                            MainWindow.SetCustomer("0");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "{Method}: tableID:{tableID}. Error processing FCONTA_N", "btnFConta_Clicked", firstTableId);
                            Log.Write(ex);
                            MessageDG.ShowError(parent, Constant.ApplicationName, ex.Message);
                        }
                    };

                    // Any response other than Accept restores the backup, so the table regains
                    // every line. Its total becomes left plus right and it is marked Busy.
                    if (paymentWT.Run() != (int)ResponseType.Accept)
                    {
                        try
                        {
                            Logger.Debug("{Method}: tableID:{tableID}. PaymentWT response is not ResponseType.Accept", "btnFConta_Clicked", firstTableId);
                            DocumentBodyBO.GetInstance().RestoreTableOrders(firstTableId);
                            // Both grids still hold the split, so left plus right gives the
                            // table's full total.
                            decimal cTotal = calculateTotal(ExchangeTableWT.Position.Left) + calculateTotal(ExchangeTableWT.Position.Right);
                            BoardStatus bStatus = BoardStatus.Busy;

                            mainWindow.UpdateBoards(firstTableId, cTotal, bStatus);
                            SaleZoneAreaObjectBE szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(firstTableId);

                            // The same fields as in FCONTA_N are reset, with Busy status and the
                            // combined total.
                            szao.Status = (int)bStatus;
                            szao.Total = cTotal;
                            szao.SubTotalReference = "";
                            szao.InvoiceObs = "";
                            szao.NumberPersons = 0;
                            szao.CustomerKeyId = "0";
                            szao.FreeTable = false;
                            szao.SaleZoneAreaObjectId1 = 0;
                            szao.SaleZoneAreaObjectId2 = 0;

                            _szaoProvider.Save(szao);
                            MainWindow.SetCustomer("0");
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            Logger.Error(ex, "{Method}: tableID:{tableID}.", "btnFConta_Clicked", firstTableId);
                            MessageDG.ShowError(parent, Constant.ApplicationName, ex.Message);
                        }
                    }

                    Logger.Debug("{Method}: tableID:{tableID}. Calling LoadSentOrders().", "btnFConta_Clicked", firstTableId);
                    // Reloads sent orders from the table's temporary rows as they now stand,
                    // whether payment was confirmed or not.
                    DocumentControllerBO.GetInstance().LoadSentOrders(saleDocumentsProvider.GetAllTableDocuments("TmpDocumentsTables", firstTableId), databaseCloseAccount);

                    Logger.Debug("{Method}: tableID:{tableID}. Completed", "btnFConta_Clicked", firstTableId);
                }
                else
                {
                    // With nothing on the right, an error is shown and nothing is written.
                    MessageDG.ShowError(Constant.ApplicationName, Language.Translate(10008));
                }

                // Subscribers get an empty list and the current totalRight after every path,
                // including the early returns above.
                ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
            };

            // Needs at least one right-hand line and cancel permission. The destination is the
            // preset sendTableId, a table picked on the graphic selector, or a number typed on the
            // keyboard. Each path refuses the current board and, except for the preset, inactive
            // boards.
            btnTransfer.Clicked += (a) =>
            {
                if (rightTable.CurrentList.Count <= 0)
                {
                    MessageDG.ShowError(Constant.ApplicationName, Language.Translate(10008));
                }
                else if (!Function.ValidatePermission(ItemsSelectionWT.GetInstance().mainWindow.GetCurrentEmployeeNumber(), Permission.Cancel))
                {
                    // The transfer is gated by the cancel permission of the window's current
                    // employee.
                    MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(57));
                }
                else
                {
                    // With a preset destination, only the same-table check runs before
                    // SendToTable.
                    if (sendTableId != 0)
                    {
                        if (sendTableId == GlobalVars.GlobalBoardNumber)
                        {
                            MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(14363, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
                        }
                        else
                        {
                            SendToTable(sendTableId);
                        }
                    }
                    else if (IniFile.TerminalConfiguration.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.GraficTableSelection)
                    {
                        // The dialog is hidden while the table map is open and shown again when
                        // GetTableNumber returns.
                        Visible = false;
                        int tableId = mainWindow.GetTableNumber();
                        Visible = true;

                        if (tableId == GlobalVars.GlobalBoardNumber)
                        {
                            MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(14363, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
                        }
                        else if (SaleZoneAreaObjectBO.GetInstance().IsBoardInactive(tableId))
                        {
                            MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(15034));
                        }
                        else
                        {
                            SendToTable(tableId);
                        }
                    }
                    else
                    {
                        // The keyboard's OK handler checks and sends; openKeyboard has already
                        // destroyed the keyboard by then.
                        MacEmployeeKeyboardWT tableNumberKeyboard = openKeyboard(Language.Translate(10301));
                        tableNumberKeyboard.OnOKClickedEvent += delegate (double value)
                        {
                            int tableId = (int)value;
                            // The series discount is read before the same-table check.
                            SeriesDiscountBE seriesDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(tableId);
                            // With unlimited table numbers and series cards only, a table without
                            // a series discount is refused.
                            if (IniFile.TerminalConfiguration.UnlimitedNumberTables && GlobalVars.GlobalSerieCardsOnly && seriesDiscount == null)
                            {
                                MessageDG.ShowInfo(null, Constant.ApplicationName, string.Format(Language.Translate(12284), tableId));
                                return;
                            }

                            if (tableId == GlobalVars.GlobalBoardNumber)
                            {
                                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(14363, GlobalVars.GlobalTranslateConfigLangBE.Translate()));
                                return;
                            }

                            if (SaleZoneAreaObjectBO.GetInstance().IsBoardInactive(tableId))
                            {
                                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(15034));
                                return;
                            }

                            SendToTable(tableId);
                        };
                    }
                }

                ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
            };

            // Puts every line back on the left from the loaded snapshot, discarding all moves.
            btnArrowRevert.Clicked += (a) =>
            {
                revertOperations();
                ListChanged?.Invoke(new List<DocumentBodyBE>(), totalRight);
            };

            // Issues the subtotal only when the right grid has lines; SCONTA errors are caught and
            // shown.
            btnSubTotal.Clicked += (a) =>
            {
                if (rightTable.CurrentList.Count > 0)
                {
                    try
                    {
                        SCONTA(firstTableId);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "{Method}: tableID:{tableID}.", "btnSubTotal_Clicked", firstTableId);
                        Log.Write(ex);
                        MessageDG.ShowExclamation(this, Language.Translate(63), ex.Message);
                    }
                }
                else
                {
                    MessageDG.ShowError(Constant.ApplicationName, Language.Translate(10008));
                }
            };

            // Opens customer selection, then copies the chosen global customer's discount into
            // DiscountValue on every right-grid line.
            btnCustomer.Clicked += (a) =>
            {
                SaleZoneAreaObjectBE currentTable = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                if (Function.GetDocumentTypeById(DocumentTypeSelector.Select(_currentUser, currentTable)).InvoiceType == "FS")
                    ItemsSelectionWT.GetInstance().CLIE(string.Empty);
                else
                    ItemsSelectionWT.GetInstance().CLIE(string.Empty);

                // Only DiscountValue is set; the lines and totals are not recalculated here.
                for (int i = 0; i < rightTable.CurrentList.Count; i++)
                {
                    rightTable.CurrentList[i].DiscountValue = GlobalVars.GlobalCustomer.Discount;
                }
            };

            Fixed fxdDummy1 = new Fixed();
            Fixed fxdDummy2 = new Fixed();
            vBoxTotalOperations.WidthRequest = ViewUtils.scale(100);

            vBoxTotal.PackStart(fxdDummy1);
            vBoxTotalOperations.PackStart(btnTransfer);

            // Without the subtotal permission, a spacer of the same height keeps the buttons below
            // in place.
            if (_currentUser.CheckActionPermission("xdpos_operations_transfers_subtotal"))
            {
                vBoxTotalOperations.PackStart(btnSubTotal);
            }
            else
            {
                vBoxTotalOperations.PackStart(new Fixed() { HeightRequest = ViewUtils.scaleHeight(75) });
            }

            // Close account, customer, document type and series need one of the close, supervisor
            // or manager flags, and each also needs its own action permission.
            if (_currentUser.CloseAccount || _currentUser.Supervisor || _currentUser.Manager)
            {
                if (_currentUser.CheckActionPermission("xdpos_operations_transfers_closeaccount"))
                {
                    vBoxTotalOperations.PackStart(btnCloseAccount);
                }

                if (_currentUser.CheckActionPermission("xdpos_operations_transfers_customer"))
                {
                    vBoxTotalOperations.PackStart(btnCustomer);
                }

                if (_currentUser.CheckActionPermission("xdpos_operations_transfers_document"))
                {
                    vBoxTotalOperations.PackStart(btnChangeCurrency);
                }

                if (_currentUser.CheckActionPermission("xdpos_operations_transfers_serie"))
                {
                    vBoxTotalOperations.PackStart(btnSeries);
                }

            }
            else
            {
                // The four 75-high spacers take the place of the four 75-high buttons, so revert
                // and exit keep their height.
                vBoxTotalOperations.PackStart(new Fixed() { HeightRequest = ViewUtils.scaleHeight(75) });
                vBoxTotalOperations.PackStart(new Fixed() { HeightRequest = ViewUtils.scaleHeight(75) });
                vBoxTotalOperations.PackStart(new Fixed() { HeightRequest = ViewUtils.scaleHeight(75) });
                vBoxTotalOperations.PackStart(new Fixed() { HeightRequest = ViewUtils.scaleHeight(75) });
            }

            // Revert and exit are always packed last.
            vBoxTotalOperations.PackStart(btnArrowRevert);
            vBoxTotalOperations.PackStart(btnArrowExit);
            vBoxTotal.Add(vBoxTotalOperations);
            vBoxTotal.PackStart(new Fixed());
            vBoxTotal.PackStart(fxdDummy2);
        }

        /// <summary>
        /// Creates the numeric keyboard and destroys it on focus-out or OK. Callers add their own
        /// OK handler afterwards; it receives the entered value, since the keyboard is already
        /// gone.
        /// </summary>
        MacEmployeeKeyboardWT openKeyboard(string keyboardText)
        {
            MacEmployeeKeyboardWT numericKeyboard = new MacEmployeeKeyboardWT(this, keyboardText, 0);
            // Losing focus closes the keyboard without firing OK, so the caller's handler never
            // runs.
            numericKeyboard.FocusOutEvent += delegate
            {
                numericKeyboard.Destroy();
            };
            numericKeyboard.OnOKClickedEvent += delegate
            {
                numericKeyboard.Destroy();
            };
            return numericKeyboard;
        }

        /// <summary>
        /// Restores the start state: everything on the left from the snapshot, nothing on the
        /// right, with both grids and totals refreshed.
        /// </summary>
        void revertOperations()
        {
            // The lists are cleared in place, so both grids keep their references.
            ClearAndResetLists();
            CopyOriginalProductList(startList, startListGrouped);

            leftTable.RefreshTable();
            rightTable.RefreshTable();

            calculateTotal();
        }

        /// <summary>
        /// Empties all four lists in place and rebinds the grids to the same instances.
        /// </summary>
        void ClearAndResetLists()
        {
            endList.Clear();
            endListGrouped.Clear();
            startList.Clear();
            startListGrouped.Clear();

            // ReSetList gets the same list objects, which stay bound for the later refresh.
            leftTable.ReSetList(startListGrouped);
            rightTable.ReSetList(endListGrouped);
        }

        /// <summary>
        /// Moves quantityToExchange of the grouped line at selectedLineIndex from the origin pair
        /// to the destination pair. The quantity is clamped first; then a split by guid or a walk
        /// over the matching individual lines is chosen, and zero-quantity lines are removed at the
        /// end. Direction depends only on which lists the caller passes.
        /// </summary>
        private void ExchangeLine(int selectedLineIndex, List<DocumentBodyBE> originList, List<DocumentBodyBE> originGroupedList, List<DocumentBodyBE> destinationList, List<DocumentBodyBE> destinationGroupedList, decimal quantityToExchange)
        {
            // An index outside the grouped list (for example -1 with no row selected) throws; both
            // callers catch it and revert everything.
            DocumentBodyBE selectedGroupedDoc = originGroupedList[selectedLineIndex];

            if (selectedGroupedDoc == null)
            {
                Console.WriteLine("exception: Row {0} not found", selectedLineIndex);
                return;
            }

            // Example clamps: 0 becomes 1, and 5 on a line of 3 becomes 3.
            if (quantityToExchange <= 0)
            {
                quantityToExchange = 1;
            }

            if (quantityToExchange > selectedGroupedDoc.Quantity)
            {
                quantityToExchange = selectedGroupedDoc.Quantity;
            }

            // Menus and pizzas move whole units. Convert.ToInt32 on a decimal rounds half to even,
            // so 1.5 becomes 2 and 2.5 becomes 2.
            if (selectedGroupedDoc.ItemType == (int)ItemTypeEnum.Menu || selectedGroupedDoc.ItemType == (int)ItemTypeEnum.Pizza)
			{
				quantityToExchange = Convert.ToInt32(quantityToExchange);
			}

			// Lines whose item does not group on orders, other than menus and pizzas, are split by
			// guid. Grouped items, menus and pizzas walk the matching individual lines.
			if (!IsGroupedOrder(selectedGroupedDoc) && selectedGroupedDoc.ItemType != (int)ItemTypeEnum.Menu && selectedGroupedDoc.ItemType != (int)ItemTypeEnum.Pizza)
            {
                ExchangeLineForUngroupedOrders(selectedLineIndex, originGroupedList, destinationList, destinationGroupedList, originList, quantityToExchange);
            }
            else
            {
                ExchangeLineForGroupedOrders(selectedLineIndex, originList, originGroupedList, destinationList, destinationGroupedList, quantityToExchange);
            }

            // Removes lines that reached zero or less, in both origin lists.
            ResetOriginLists(originList, originGroupedList);
        }

        /// <summary>
        /// Walks the individual origin lines that match the grouped line (item, description, price,
        /// discount, sort level) and consumes whole lines while they fit, then splits one line for
        /// the rest. Example: a grouped 5 made of lines of 2 and 3, moving 3, takes the 2 whole and
        /// splits 1 off the 3.
        /// </summary>
        private void ExchangeLineForGroupedOrders(int selectedLineIndex, List<DocumentBodyBE> originList, List<DocumentBodyBE> originGroupedList, List<DocumentBodyBE> destinationList, List<DocumentBodyBE> destinationGroupedList, decimal quantityToExchange)
        {
            DocumentBodyBE selectedGroupedDoc = originGroupedList[selectedLineIndex];
            DocumentBodyBE doc = null;
            decimal quantityLeft = quantityToExchange;

            foreach (DocumentBodyBE docBody in originList)
            {
                if (quantityLeft <= 0)
                {
                    break;
                }

                // The same five fields used by AddBodyToGroupedList decide the match, so
                // individual lines correspond to the grouped line.
                if (docBody.ItemKeyId == selectedGroupedDoc.ItemKeyId && docBody.ItemDescription == selectedGroupedDoc.ItemDescription && docBody.RetailPrice == selectedGroupedDoc.RetailPrice && docBody.Discount == selectedGroupedDoc.Discount && docBody.SortLevel == selectedGroupedDoc.SortLevel)
                {
                    // A line that fits completely is cloned and moved, and its quantity is set to
                    // 0 so ResetOriginLists removes it.
                    if (docBody.Quantity <= quantityLeft)
                    {
                        quantityLeft -= docBody.Quantity;
                        doc = docBody.Clone();
                        // The grouped line loses the whole line's quantity before its
                        // recalculation.
                        originGroupedList[selectedLineIndex].Quantity -= doc.Quantity;

                        CalculateGroupedBodyToExchange(selectedLineIndex, doc, docBody, originGroupedList);
                        ExchangeItem(doc, destinationList, destinationGroupedList);
                        docBody.Quantity = 0;
                    }
                    else
                    {
                        // A partial menu or pizza is split into two bodies: the part that stays
                        // keeps its sort level, and the moved part gets a new unique level.
                        if (docBody.ItemType == (int)ItemTypeEnum.Menu || docBody.ItemType == (int)ItemTypeEnum.Pizza)
                        {
                            // The grouped total is scaled to the part that stays. Example: a group
                            // of 3 at 30.00 moving 1 keeps (3 - 1) × 30.00 / 3 = 20.00, rounded to
                            // the currency's item decimals.
                            decimal originalTotal = ((originGroupedList[selectedLineIndex].Quantity - quantityLeft) * originGroupedList[selectedLineIndex].Total) / originGroupedList[selectedLineIndex].Quantity;
                            originalTotal = Math.Round(originalTotal, GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                            originGroupedList[selectedLineIndex].Total = originalTotal;
                            // The line's quantity before the split drives the scaling of its
                            // children.
                            decimal docBodyOriginalQuantity = docBody.Quantity;
                            originGroupedList[selectedLineIndex].Quantity -= quantityLeft;
                            docBody.Quantity -= quantityLeft;

                            CalculateBodyForPizzaOrMenu(docBody, docBodyOriginalQuantity);

                            doc = docBody.Clone();
                            doc.ChildrenMenu = docBody.CloneChildrenMenu();
                            // The clone's base is the quantity that stays. Example: a line of 3
                            // with a child of 3, moving 1: the staying line becomes 2 with its
                            // child at 2, and the moved clone of 1 scales its child to 1 × 2 / 2 =
                            // 1.
                            docBodyOriginalQuantity = doc.Quantity;
                            doc.Quantity = quantityLeft;

                            CalculateNewBodyForPizzaOrMenu(doc, docBodyOriginalQuantity);
                            ExchangeItem(doc, destinationList, destinationGroupedList);

                            quantityLeft = 0;
                        }
                        else
                        {
                            // A plain partial split keeps the guid; the grouped line, the staying
                            // line and the moved clone are each recalculated.
                            originGroupedList[selectedLineIndex].Quantity -= quantityLeft;
                            DocumentBodyBO.GetInstance().CalculateBody(originGroupedList[selectedLineIndex], true);

                            docBody.Quantity -= quantityLeft;
                            DocumentBodyBO.GetInstance().CalculateBody(docBody, true);

                            doc = docBody.Clone();
                            doc.Quantity = quantityLeft;
                            DocumentBodyBO.GetInstance().CalculateBody(doc, true);
                            ExchangeItem(doc, destinationList, destinationGroupedList);

                            quantityLeft = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clones the grouped line with the moved quantity, lowers the grouped line, and then
        /// lowers or removes the individual line with the same guid. Example: moving 2 from a line
        /// of 5 leaves 3; moving 5 removes it.
        /// </summary>
        private void ExchangeLineForUngroupedOrders(int selectedLineIndex, List<DocumentBodyBE> originGroupedList, List<DocumentBodyBE> destinationList, List<DocumentBodyBE> destinationGroupedList, List<DocumentBodyBE> originList, decimal quantityToExchange)
        {
            if (quantityToExchange > 0)
            {
                // The clone keeps the grouped line's guid, so ExchangeItem can merge it into a
                // destination line with the same guid.
                DocumentBodyBE selectedDoc = originGroupedList[selectedLineIndex].Clone();
                selectedDoc.Quantity = quantityToExchange;
                originGroupedList[selectedLineIndex].Quantity -= quantityToExchange;

                DocumentBodyBO documentBodyBO = DocumentBodyBO.GetInstance();
                documentBodyBO.CalculateBody(originGroupedList[selectedLineIndex], true);
                documentBodyBO.CalculateBody(selectedDoc, true);

                // The individual line is matched by guid; when none is found, RemoveAll below
                // removes nothing.
                DocumentBodyBE body = originList.Find(x => x.Guid == selectedDoc.Guid);

                // Only strictly more than the moved quantity is kept; an equal quantity removes
                // the line.
                if (body?.Quantity > selectedDoc.Quantity)
                {
                    body.Quantity -= selectedDoc.Quantity;
                    documentBodyBO.CalculateBody(body, true);
                }
                else
                {
                    originList.RemoveAll(x => x.Guid == selectedDoc.Guid);
                }

                ExchangeItem(selectedDoc, destinationList, destinationGroupedList);
            }
        }

        /// <summary>
        /// Adds a moved body to both destination lists. A non-menu, non-pizza body with a guid
        /// already present is merged by quantity; otherwise the body is added. The grouped list
        /// gets a clone for plain lines and the body itself for menus and pizzas.
        /// </summary>
        private void ExchangeItem(DocumentBodyBE body, List<DocumentBodyBE> destinationList, List<DocumentBodyBE> destinationGroupedList)
        {
            DocumentBodyBE existingBodyOnDestination = destinationList.Find(x => x.Guid == body.Guid);

            // Menus and pizzas are never merged by guid, because a split gives the moved part its
            // own sort level.
            if (existingBodyOnDestination != null && existingBodyOnDestination.ItemType != (int)ItemTypeEnum.Menu && existingBodyOnDestination.ItemType != (int)ItemTypeEnum.Pizza)
            {
                existingBodyOnDestination.Quantity += body.Quantity;
                DocumentBodyBO.GetInstance().CalculateBody(existingBodyOnDestination, true);
            }
            else
            {
                destinationList.Add(body);
            }

            // For menus and pizzas, AddBodyToGroupedList merges the body into a matching line or
            // adds a clone without children, so the grouped list does not share the body.
            if (body.ItemType == (int)ItemTypeEnum.Menu || body.ItemType == (int)ItemTypeEnum.Pizza)
            {
                AddBodyToGroupedList(destinationGroupedList, body);
            }
            else
            {
                AddBodyToGroupedList(destinationGroupedList, body.Clone());
            }
        }

        /// <summary>
        /// Scales each child to the parent's new quantity and gives it the parent's sort level.
        /// Example: parent 3 → 2 takes a child of 3 to 2 and a child of 6 to 4. A menu's Total then
        /// includes its children; a pizza is just recalculated.
        /// </summary>
        private void CalculateBodyForPizzaOrMenu(DocumentBodyBE body, decimal originalQuantity)
        {
            foreach (DocumentBodyBE menuChild in body.ChildrenMenu)
            {
                // originalQuantity must be nonzero; both callers pass a quantity above the moved
                // amount.
                menuChild.Quantity = body.Quantity * menuChild.Quantity / originalQuantity;
                menuChild.SortLevel = body.SortLevel;
                DocumentBodyBO.GetInstance().CalculateBody(menuChild, true);
            }

            // Only menus add the children's totals to their own Total, matching how calculateTotal
            // and the grouped lines count menus.
            if (body.ItemType == (int)ItemTypeEnum.Menu)
            {
                DocumentBodyBO.GetInstance().CalculateBody(body, true);
                body.Total += body.ChildrenMenu.Sum(o => o.Total);
            }
            else
                DocumentBodyBO.GetInstance().CalculateBody(body, true);
        }

        /// <summary>
        /// Gives the moved part its own unique sort level before its children are scaled. Levels
        /// below 1 count as pizza and get a pizza-type level.
        /// </summary>
        private void CalculateNewBodyForPizzaOrMenu(DocumentBodyBE body, decimal originalQuantity)
        {
            // The level is reserved across the temporary tables, so it cannot clash with a stored
            // line.
            body.SortLevel = body.SortLevel < 1 ? _szaoProvider.EnsureUniqueSortLevelInTempTables(true) : _szaoProvider.EnsureUniqueSortLevelInTempTables(false);
            CalculateBodyForPizzaOrMenu(body, originalQuantity);
        }

        /// <summary>
        /// Removes every line whose quantity is zero or less from both lists.
        /// </summary>
        private void ResetOriginLists(List<DocumentBodyBE> originList, List<DocumentBodyBE> originGroupedList)
        {
            // Walks backwards so that each removal does not shift the indexes still to be checked.
            for (int i = originList.Count; i > 0; i--)
            {
                if (originList[i - 1].Quantity <= (decimal)0)
                {
                    originList.RemoveAt(i - 1);
                }
            }

            for (int i = originGroupedList.Count; i > 0; i--)
            {
                if (originGroupedList[i - 1].Quantity <= (decimal)0)
                {
                    originGroupedList.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// For a menu moved whole, the clone takes a copy of the origin's children and its Total is
        /// rebuilt as RetailPrice × Quantity plus the children's totals; for example, 2 × 8.00 plus
        /// children of 3.00 gives 19.00. The grouped origin line is recalculated in every case.
        /// </summary>
        private void CalculateGroupedBodyToExchange(int selectedLineIndex, DocumentBodyBE body, DocumentBodyBE originBody, List<DocumentBodyBE> originGroupedList)
        {
            if (body.ItemType == (int)ItemTypeEnum.Menu)
            {
                body.ChildrenMenu = originBody.CloneChildrenMenu();

                for (int i = 0; i < body.ChildList.Count; i++)
                {
                    body.ChildList[i].Quantity -= body.Quantity;
                }

                body.Total = body.RetailPrice * body.Quantity + body.ChildrenMenu.Sum(o => o.Total);
                DocumentBodyBO.GetInstance().CalculateBody(originGroupedList[selectedLineIndex], true);
            }
            else
            {
                DocumentBodyBO.GetInstance().CalculateBody(originGroupedList[selectedLineIndex], true);
            }
        }

        /// <summary>
        /// True only when the item is in the item list and groups on orders; unknown items count as
        /// not grouped.
        /// </summary>
        private bool IsGroupedOrder(DocumentBodyBE body)
        {
            ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);

            if (item != null && item.GroupOnOrders == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves _quantity of the selected left grouped line to the right. Any error reverts the
        /// whole split and writes the four lists to the log.
        /// </summary>
        private void leftToRightExchangeLine()
        {
            if (startList.Count <= 0)
            {
                return;
            }

            // The selected index is passed on as is; ExchangeLine's list lookup throws when it is
            // out of range.
            int selectedRowIndex = leftTable.GetSelectedRowIndex();

            try
            {
                ExchangeLine(selectedRowIndex, startList, startListGrouped, endList, endListGrouped, _quantity);
            }
            catch (Exception ex)
            {
                // The exception is logged before revertOperations rebuilds the lists, so the dump
                // shows the failed state.
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44475));
                LogLists("LeftRight");
                revertOperations();
                return;
            }

            // After a successful move, the next exchange goes back to one unit.
            _quantity = 1;

            rightTable.RefreshTable();
            leftTable.RefreshTable();
            calculateTotal();
        }

        /// <summary>
        /// Writes whether each list exists, both selected indexes and every line of the four lists
        /// (item, description, quantity) to the log. It is called after a failed exchange, before
        /// the lists are rebuilt.
        /// </summary>
        private void LogLists(string info)
        {
            Log.Write($"From {info} Listas SG: {(startListGrouped == null ? "ERROR" : "OK")} SL: {(startList == null ? "ERROR" : "OK")} EG :{(endListGrouped == null ? "ERROR" : "OK")} EL: {(endList == null ? "ERROR" : "OK")}");
            Log.Write($"Selected Index L:{leftTable.GetSelectedRowIndex()} R:{rightTable.GetSelectedRowIndex()}");
            Log.Write("SG--------------");
            for (int i = 0; i < startListGrouped.Count; i++)
            {
                Log.Write(startListGrouped[i].ItemKeyId + " - " + startListGrouped[i].ItemDescription + " : " + startListGrouped[i].QuantityHolder);
            }
            Log.Write("SL--------------");
            for (int i = 0; i < startList.Count; i++)
            {
                Log.Write(startList[i].ItemKeyId + " - " + startList[i].ItemDescription + " : " + startList[i].QuantityHolder);
            }
            Log.Write("EG--------------");
            for (int i = 0; i < endListGrouped.Count; i++)
            {
                Log.Write(endListGrouped[i].ItemKeyId + " - " + endListGrouped[i].ItemDescription + " : " + endListGrouped[i].QuantityHolder);
            }
            Log.Write("EL--------------");
            for (int i = 0; i < endList.Count; i++)
            {
                Log.Write(endList[i].ItemKeyId + " - " + endList[i].ItemDescription + " : " + endList[i].QuantityHolder);
            }
        }

        /// <summary>
        /// Mirror of leftToRightExchangeLine: moves the selected right grouped line back to the
        /// left, with the same revert on error and the same reset of _quantity.
        /// </summary>
        private void rightToLeftExchangeLine()
        {
            if (endList.Count <= 0)
                return;

            int selectedRowIndex = rightTable.GetSelectedRowIndex();

            try
            {
                ExchangeLine(selectedRowIndex, endList, endListGrouped, startList, startListGrouped, _quantity);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44475));
                LogLists("RightLeft");
                revertOperations();
                return;
            }

            _quantity = 1;

            rightTable.RefreshTable();
            leftTable.RefreshTable();
            calculateTotal();
        }

        /// <summary>
        /// Builds the middle column: one arrow moving left to right, one moving right to left, a
        /// move-all button and a quantity button. Spacers above and below centre it.
        /// </summary>
        private void createExchangeButtons()
        {
            XDctrButtonWT btnLeft = SkinUtilsUI.Button.GenerateSkinButton();
            // btnLeft shows arrow_right.png and moves lines from the left grid to the right.
            btnLeft.Image = new Pixbuf(Constant.PathImageExchangeTable + "arrow_right.png");
            btnLeft.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(225));

            XDctrButtonWT btnRight = SkinUtilsUI.Button.GenerateSkinButton();
            btnRight.Image = new Pixbuf(Constant.PathImageExchangeTable + "arrow_left.png");
            btnRight.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(225));

            XDctrButtonWT btnRight1 = SkinUtilsUI.Button.GenerateSkinButton();
            btnRight1.Text = Language.Translate(10323).ToUpper();
            btnRight1.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));

            XDctrButtonWT btnConfirm = SkinUtilsUI.Button.GenerateSkinButton();
            btnConfirm.Text = Language.Translate(10001).ToUpper();
            btnConfirm.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(75));
            btnConfirm.Clicked += OnButtonExchangeAllClicked;

            // Subscribers get the right grid's list and totalRight after each single move.
            btnLeft.Clicked += (a) =>
            {
                leftToRightExchangeLine();
                ListChanged?.Invoke(rightTable.CurrentList, totalRight);
            };

            btnRight.Clicked += (a) =>
            {
                rightToLeftExchangeLine();
                ListChanged?.Invoke(rightTable.CurrentList, totalRight);
            };

            // The quantity button only stores the quantity for the next arrow press; it moves
            // nothing itself.
            btnRight1.Clicked += OnButtonExchangeByQuantityClicked;

            Fixed fxdDummy1 = new Fixed();
            Fixed fxdDummy2 = new Fixed();
            leftTable.HeightRequest = ViewUtils.scaleHeight(50);
            vBoxExchangeOperations.WidthRequest = ViewUtils.scale(100);

            vBoxMiddle.PackStart(fxdDummy1);
            vBoxMiddle.HeightRequest = ViewUtils.scaleHeight(520);

            vBoxExchangeOperations.PackStart(btnLeft);
            vBoxExchangeOperations.PackStart(btnRight);
            vBoxExchangeOperations.PackStart(btnConfirm);
            vBoxExchangeOperations.PackStart(btnRight1);
            vBoxMiddle.Add(vBoxExchangeOperations);

            vBoxMiddle.PackStart(new Fixed());
            vBoxMiddle.PackEnd(fxdDummy2);
        }

        /// <summary>
        /// Opens the keyboard and keeps a positive value as the quantity for the next single
        /// exchange.
        /// </summary>
        private void OnButtonExchangeByQuantityClicked(XDctrButtonWT button)
        {
            MacEmployeeKeyboardWT keyboard = openKeyboard(Language.Translate(10302));
            keyboard.OnOKClickedEvent += delegate (double value) {
                decimal quantity = (decimal)value;
                // Zero or a negative entry leaves _quantity unchanged.
                if (quantity <= 0)
                {
                    return;
                }

                _quantity = quantity;
            };
        }

        /// <summary>
        /// Toggles the whole table. When the left grid has lines, every original line goes to the
        /// right; otherwise every line goes back to the left. Both rebuild from the snapshot, so
        /// earlier partial moves are discarded.
        /// </summary>
        private void OnButtonExchangeAllClicked(XDctrButtonWT button)
        {
            // Read before ClearAndResetLists empties the grouped lists.
            bool hasLeftList = startListGrouped.Count > 0;
            ClearAndResetLists();

            if (hasLeftList)
            {
                // The right pair is rebuilt from originalProductList, so the previous left
                // quantities play no part.
                CopyOriginalProductList(endList, endListGrouped);
            }
            else
            {
                CopyOriginalProductList(startList, startListGrouped);
            }

            leftTable.RefreshTable();
            rightTable.RefreshTable();
            calculateTotal();
        }

        /// <summary>
        /// Clears both lists and fills them from the snapshot. Each item is cloned once for the
        /// individual list and cloned again for the grouped list, so grouping never changes an
        /// individual body.
        /// </summary>
        private void CopyOriginalProductList(List<DocumentBodyBE> clonedList, List<DocumentBodyBE> groupedList, DocumentBodyBO documentBodyBO = null)
        {
            clonedList.Clear();
            groupedList.Clear();

            foreach (var item in originalProductList)
            {
                // Clone(false, true) is used for both copies.
                DocumentBodyBE cloned = item.Clone(false, true);
                clonedList.Add(cloned);
                AddBodyToGroupedList(groupedList, cloned.Clone(false, true), true, documentBodyBO);
            }
        }

        /// <summary>
        /// The grids are bound to the grouped lists created by InitializeGroupedLists, which must
        /// run first.
        /// </summary>
        private void GenerateAndAddTables()
        {
            leftTable = new ExchangeTableGridWT(startListGrouped, ViewUtils.scale(370), ViewUtils.scaleHeight(530));
            rightTable = new ExchangeTableGridWT(endListGrouped, ViewUtils.scale(370), ViewUtils.scaleHeight(530));

            vBoxTableLeft.PackStart(leftTable);
            vBoxTableRight.PackStart(rightTable);
        }

        /// <summary>
        /// Creates four new lists and fills the left pair from the snapshot. Grids built earlier
        /// must be rebound to these instances, as FCONTA_N does.
        /// </summary>
        private void InitializeGroupedLists()
        {
            // New instances are assigned, not cleared ones, unlike ClearAndResetLists.
            startList = new List<DocumentBodyBE>();
            startListGrouped = new List<DocumentBodyBE>();
            endList = new List<DocumentBodyBE>();
            endListGrouped = new List<DocumentBodyBE>();

            CopyOriginalProductList(startList, startListGrouped);
        }

        /// <summary>
        /// The event is static, so handlers stay attached after the dialog is destroyed. Each call
        /// passes a list and totalRight.
        /// </summary>
        public static event EventHandlerExchangeTableChanged ListChanged;
        public delegate void EventHandlerExchangeTableChanged(List<DocumentBodyBE> list, decimal total);

        /// <summary>
        /// Chooses which grid calculateTotal(Position) sums.
        /// </summary>
        private enum Position
        {
            Left,
            Right
        }

        /// <summary>
        /// Adds a body to a grouped list. Menus and pizzas first get their children, loaded by sort
        /// level when absent, and their Total includes the children when calculateMenuTotal is set
        /// or the children had to be loaded. A group-on-orders item matching an existing line
        /// merges into it; anything else is appended. Example: two clones of a grouped item at
        /// 2.00, quantity 1 each, become one line of quantity 2.
        /// </summary>
        private void AddBodyToGroupedList(List<DocumentBodyBE> groupedList, DocumentBodyBE body, bool calculateMenuTotal = false, DocumentBodyBO documentBodyBO = null)
        {
            ItemBE itemDetails = null;
            int sortKey = 0;
            int index = 0;

            itemDetails = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);

            // Without a BO the shared instance is used; the transfer passes one bound to its
            // transaction connection.
            if (documentBodyBO == null)
                documentBodyBO = DocumentBodyBO.GetInstance();

            if (body != null)
            {
                if (body.ItemType == (int)ItemTypeEnum.Menu || body.ItemType == (int)ItemTypeEnum.Pizza)
                {
                    // Children read from TmpDocumentsTables by SortLevel always lead to the
                    // children's totals being added.
                    if (body.ChildrenMenu == null || body.ChildrenMenu.Count == 0)
                    {
                        body.ChildrenMenu = documentBodyBO.GetDocumentBodyFromCombos(body.SortLevel, "TmpDocumentsTables");
                        calculateMenuTotal = true;
                    }

                    // Example: a menu of 8.00 with children of 1.50 and 2.00 ends at 11.50.
                    if (calculateMenuTotal)
                    {
                        List<DocumentBodyBE> childrenMenu = body.ChildrenMenu;
                        if (childrenMenu != null && childrenMenu.Count > 0)
                            body.Total += body.ChildrenMenu.Sum(o => o.Total);
                    }
                }
            }

            // The same five fields as ExchangeLineForGroupedOrders decide the match: item,
            // description, price, discount and sort level.
            if (itemDetails != null && itemDetails.GroupOnOrders == true && groupedList.Find(o => o.ItemKeyId == body.ItemKeyId && o.ItemDescription == body.ItemDescription && o.RetailPrice == body.RetailPrice && o.Discount == body.Discount && o.SortLevel == body.SortLevel) != null)
            {
                // for pizza and menu based on what is the interface, it does show decomposition of combos in separated lines so 
                if ((body.ItemType == (int)ItemTypeEnum.PartialMenu || body.ItemType == (int)ItemTypeEnum.PartialPizzaMenu) && sortKey == body.SortKey)
                {
                    groupedList.Add(body);
                    return;
                }

                // The matching index is looked up again to update the existing line in place.
                index = groupedList.FindIndex(o => o.ItemKeyId == body.ItemKeyId && o.ItemDescription == body.ItemDescription && o.RetailPrice == body.RetailPrice && o.Discount == body.Discount && o.SortLevel == body.SortLevel);

                if (index >= 0)
                {
                    // Menus and pizzas add their Total (children included); other lines are
                    // recalculated from the new quantity.
                    groupedList[index].Quantity += body.Quantity;

                    if (body.ItemType == (int)ItemTypeEnum.Menu || body.ItemType == (int)ItemTypeEnum.Pizza)
                    {
                        groupedList[index].Total += body.Total;
                    }
                    else
                    {
                        documentBodyBO.CalculateBody(groupedList[index], true);
                    }
                }
                else
                {
                    sortKey = body.SortKey;
                    groupedList.Add(body);
                }
            }
            else
            {
                // Lines that do not group are appended. Menus and pizzas are appended as a clone
                // without children, so the grid shows only the menu line.
                sortKey = body.SortKey;

                // The clone's Total already includes the children added above.
                if (body.ItemType == (int)ItemTypeEnum.Menu || body.ItemType == (int)ItemTypeEnum.Pizza)
                {
                    DocumentBodyBE newBody = body.Clone();
                    newBody.ChildrenMenu = new List<DocumentBodyBE>();
                    groupedList.Add(newBody);
                }
                else
                {
                    groupedList.Add(body);
                }
            }
        }

        /// <summary>
        /// Rebuilds the employee, customer and document labels. The employee label shows the name,
        /// or the id when the name is empty. Customer and document details appear only for users
        /// with the close, supervisor or manager flag; for others those labels are blanked.
        /// </summary>
        private void SetInformationLabels()
        {
            // Labels are blanked first so that values from a previous call never remain.
            labelEmployeeName.LabelProp = "";
            labelCustomerName.LabelProp = "";
            labelDocumentType.LabelProp = "";

            string nif = "";
            string customerName = "";

            labelEmployeeName.LabelProp = Language.Translate(10325) + " : ";
            // An empty name falls back to the numeric id.
            if (String.IsNullOrEmpty(_currentUser.Name))
                labelEmployeeName.LabelProp += _currentUser.Id.ToString();
            else
                labelEmployeeName.LabelProp += _currentUser.Name;

            // Without close, supervisor or manager rights, the customer and document labels stay
            // empty.
            if (_currentUser.CloseAccount || _currentUser.Supervisor || _currentUser.Manager)
            {
                if (GlobalVars.GlobalCustomer != null)
                {
                    // The VAT is shown unless it is blank or the literal 999999990.
                    if (!string.IsNullOrEmpty(GlobalVars.GlobalCustomer.Vat) && GlobalVars.GlobalCustomer.Vat != "999999990")
                        nif = GlobalVars.GlobalCustomer.Vat;
                    if (!string.IsNullOrEmpty(GlobalVars.GlobalCustomer.Name))
                        customerName = GlobalVars.GlobalCustomer.Name;
                }

                // Forms "[vat] name", the VAT alone or the name alone; for example, VAT 123 and
                // name Ana give "[123] Ana".
                if (!string.IsNullOrEmpty(customerName))
                {
                    if (!string.IsNullOrEmpty(nif))
                        customerName = "[" + nif + "] " + customerName;
                }
                else if (!string.IsNullOrEmpty(nif))
                    customerName = nif;

                if (!string.IsNullOrEmpty(customerName))
                    labelCustomerName.LabelProp = Language.Translate(13505) + " : " + customerName;

                // Looks for the current board in the board list; when it is absent, a blank record
                // is used for the type and series selection.
                SaleZoneAreaObjectBE szao = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);

                if (szao == null)
                    szao = new SaleZoneAreaObjectBE();

                // The type and series shown are those the selectors return for this user and
                // board.
                int documentTypeId = DocumentTypeSelector.Select(_currentUser, szao);
                int documentSeriesId = DocumentSeriesSelector.Select(documentTypeId, _currentUser, szao);

                if (GlobalVars.GlobalListXConfigDocumentsTypes != null)
                {
                    DateTime sessionDate = GlobalVars.SessionDate;
                    // A document date that has been set (not MinValue) replaces the session date.
                    if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
                        sessionDate = GlobalVars.GlobalCurrentDocumentDate;

                    // Example output: "05-03-2024 [2 / K]" for series 2 with type key K.
                    labelDocumentType.Text = sessionDate.ToString("dd-MM-yyyy") + " [" + documentSeriesId + " / " + Function.GetDocumentTypeKeyIdById(documentTypeId) + "]";
                }

                // The display type and series are set for the board, even when it is the blank
                // record with its default id.
                ItemsSelectionWT.GetInstance().SetDisplayTypeSerie(szao.Id, _currentUser);
            }
            else
            {
                labelCustomerName.LabelProp = "";
                labelDocumentType.LabelProp = "";
            }
        }

        /// <summary>
        /// Writes the left-hand lines back to the temporary table with new guids. Any auxiliary
        /// data reachable through the new guid is saved under it. Used after a close and inside the
        /// transfer transaction.
        /// </summary>
        private void InsertRemainingBodies(SalesDocumentProvider salesDocumentProvider)
        {
            Logger.Debug("{Method}:", nameof(InsertRemainingBodies));
            // The BO uses the provider's connection, so these inserts join any open transaction on
            // it.
            List<DocumentBodyBE> remainingBodies = MountListToClose(startList, new DocumentBodyBO(salesDocumentProvider.CurrentDb));
            MenuAuxiliaryDataProvider menuAuxiliaryDataProvider = new MenuAuxiliaryDataProvider(salesDocumentProvider.CurrentDb);

            Logger.Debug("{Method}: inserting {Count} remaining bodies into tmpdocumentstables.", nameof(InsertRemainingBodies), remainingBodies?.Count);
            foreach (var body in remainingBodies)
            {
                salesDocumentProvider.DocumentBodyInsert(body, "tmpdocumentstables");

                MenuAuxiliaryData data;
                // The lookup uses the new guid, which works because ConvertToTransferedBodies
                // mapped it to the original guid's data.
                if (_originalMenuAuxiliaryData.TryGetValue(body.Guid, out data))
                {
                    data = data.Clone();
                    data.Guid = body.Guid;
                    menuAuxiliaryDataProvider.Save(data, true);
                }
            }
            Logger.Debug("{Method} completed.", nameof(InsertRemainingBodies));
        }

        /// <summary>
        /// Reads the auxiliary data of each loaded body by guid and stores it under the data's own
        /// guid.
        /// </summary>
        private void LoadMenuAuxiliaryData(List<DocumentBodyBE> bodies)
        {
            MenuAuxiliaryDataProvider provider = new MenuAuxiliaryDataProvider();
            MenuAuxiliaryData data;
            foreach (var body in bodies)
            {
                data = provider.Get(body.Guid);
                if (data != null)
                {
                    // Dictionary.Add throws when two bodies return data with the same Guid.
                    _originalMenuAuxiliaryData.Add(data.Guid, data);
                }
            }
        }

        /// <summary>
        /// Case A is not used on the resulting list, it returns and preserves A and B.
        /// Case B should return an additional B
        /// AB -> AB  (Adds A to resultern Dictionary)
        /// AB -> ABB (Adds B and B2 to resulting dictionary)
        /// </summary>
        /// <param name="original">The original order's Guid</param>
        /// <param name="newGuid">The resulting order's Guid</param>
        private void BodyGuidMappingToMenuAuxiliaryData(Guid original, Guid newGuid)
        {
            // A new guid already present is left alone; for example, a clone that kept its guid
            // maps G to G and returns here.
            if (_originalMenuAuxiliaryData.ContainsKey(newGuid))
                return;

            MenuAuxiliaryData data;
            // The new guid points to the same data object as the original, so a later Clone is
            // needed before changing it, as UpdateMenuAuxiliaryData and InsertRemainingBodies do.
            if (_originalMenuAuxiliaryData.TryGetValue(original, out data))
            {
                _originalMenuAuxiliaryData.Add(newGuid, data);
            }
        }
    }
}
