/*
 * Shows pending AirMenu requests from MainWindow.GlobalAmOrderList as clickable tiles in three
 * grids (orders, bill requests, waiter calls) and a details panel for the selected order.
 * RefreshTables rebuilds the grids from the shared list. Clicking a tile calls BindOrder, which
 * fills the panel and the item grid. The Save and Delete buttons then act on the order whose id is
 * shown in the panel. Accepting or deleting an order removes it from the shared list. Accepting a
 * regular order also processes it and opens its table. The static _instance lets other code reach
 * the open form; it is cleared on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;
using Gtk;


namespace XRest
{
    /// <summary>
    /// Form window listing AirMenu requests; only one instance is tracked at a time through the
    /// static _instance field.
    /// </summary>
    public class AirMenuRequestsUI : CommonFormUI
    {
        /// <summary>
        /// Set by the constructor once the widgets exist and reset to null on exit, so GetInstance
        /// returns null while no form is open.
        /// </summary>
        private static AirMenuRequestsUI _instance;
        /// <summary>
        /// The three tables are rebuilt on every RefreshTables call; these fields keep the current
        /// ones so they can be removed from their viewports first.
        /// </summary>
        private Gtk.Table orderTable;
        private Gtk.Table billTable;
        private Gtk.Table waiterTable;
        /// <summary>
        /// Each viewport sits inside a scrolled window and holds exactly one table at a time.
        /// </summary>
        private Viewport viewPortOrder;
        private Viewport viewPortBill;
        private Viewport viewPortWaiter;
        /// <summary>
        /// Supplies IsDralano, which decides which sections are packed, and
        /// EnterpriseData.enterpriseType, which changes the order tile titles.
        /// </summary>
        AirMenuConfig _config;

        /// <summary>
        /// Value labels of the details panel; BindOrder fills them and ClearUp empties them.
        /// _txtOrderNumber also serves as the current selection for Save and Delete.
        /// </summary>
        Label _txtOrderNumber;
        Label _txtOrderDate;
        Label _txtUsername;

        Label _txtCustomerName;
        Label _txtCustomerVat;
        Label _txtCustomerMail;
        Label _txtCustomerContact;
        Label _txtCustomerAddress;

        Label _txtOrderPayment;
        Label _txtCustomerReferencePoint;
        Label _txtOrderObs;

        TextView _tvMessage;

        /// <summary>
        /// Item lines of the selected order; starts empty and is replaced through ModifyList.
        /// </summary>
        DataGridList<DocumentBodyBE> _dataGridListView;


        /// <summary>
        /// Returns the open form, or null before construction finishes or after exit.
        /// </summary>
        public static AirMenuRequestsUI GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The order of these steps matters. _config must be set before MyBuild, which reads
        /// IsDralano. MyBuild must run before RefreshTables, because it creates the viewports that
        /// RefreshTables fills. _instance is published only once the widgets exist.
        /// </summary>
        public AirMenuRequestsUI(MainWindow parent, AirMenuConfig config) : base(parent, 1024, 768, string.Empty, string.Empty)
        {
            // Must run before MyBuild, which adds to Content and the base form's buttons.
            Initialize(CommonFormUI.FormType.DbObjectForm);

            _config = config;

            MyBuild();
            _instance = this;

            RefreshTables();

            // Only Save (accept), Delete and Exit remain as actions on this form.
            FormHBoxButtons.Remove(FormButtonNew);
            FormButtonSave.Text = "Aceitar";

            ShowAll();
        }

        private void MyBuild()
        {
            // container stacks the section headers and tile areas on the left; the details column
            // is placed beside it at the end.
            VBox container = new VBox();
            VBox extraContainer = new VBox();

            VBox columnBillContainer = new VBox();

            VBox columnOrderContainer = new VBox();
            VBox columnOrderExtraContainer = new VBox();

            VBox columnCallWaiterContainer = new VBox();

            HBox hBox = new HBox();

            // Each section header is a left-aligned H2 label in its own HBox so it does not
            // stretch.
            Label _lblOrder = new Label();
            _lblOrder.LabelProp = Language.Translate(4006);
            _lblOrder.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(_lblOrder, true, SkinUtilsUI.Font.FontSize.H2);
            HBox hBoxOrder = new HBox();
            hBoxOrder.PackStart(_lblOrder, false, false, 6);

            Label _lblBills = new Label();
            _lblBills.LabelProp = Language.Translate(14156);
            _lblBills.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(_lblBills, true, SkinUtilsUI.Font.FontSize.H2);
            HBox hBoxBills = new HBox();
            hBoxBills.PackStart(_lblBills, false, false, 6);

            Label _lblCallWaiter = new Label();
            _lblCallWaiter.LabelProp = Language.Translate(14159);
            _lblCallWaiter.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(_lblCallWaiter, true, SkinUtilsUI.Font.FontSize.H2);
            HBox hBoxCallWaiter = new HBox();
            hBoxCallWaiter.PackStart(_lblCallWaiter, false, false, 6);

            // Each scrolled window wraps one viewport; RefreshTables later puts a table into each
            // viewport, so tiles scroll when there are many rows.
            ScrolledWindow orderScrolledWindow = new ScrolledWindow();
            orderScrolledWindow.Name = "ScroolBarLarge";
            orderScrolledWindow.ShadowType = ShadowType.None;
            viewPortOrder = new Viewport();
            orderScrolledWindow.Add(viewPortOrder);


            ScrolledWindow billScrolledWindow = new ScrolledWindow();
            billScrolledWindow.Name = "ScroolBarLarge";
            billScrolledWindow.ShadowType = ShadowType.None;
            viewPortBill = new Viewport();
            billScrolledWindow.Add(viewPortBill);

            ScrolledWindow callWaiterscrolledWindow = new ScrolledWindow();
            callWaiterscrolledWindow.Name = "ScroolBarLarge";
            callWaiterscrolledWindow.ShadowType = ShadowType.None;
            viewPortWaiter = new Viewport();
            callWaiterscrolledWindow.Add(viewPortWaiter);



            Label _lblExtra = new Label("Detalhes");
            _lblExtra.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(_lblExtra, true, SkinUtilsUI.Font.FontSize.H2);
            HBox hBoxExtra = new HBox();
            hBoxExtra.PackStart(_lblExtra, false, false, 6);
            columnOrderExtraContainer.PackStart(hBoxExtra, false, false, 6);

            // The framed VBox holds the label rows and, packed at its end, the item grid.
            Frame frame = new Frame();
            VBox vBox = new VBox();
            frame.Add(vBox);

            columnOrderExtraContainer.PackStart(frame, true, true, 6);

            // Every field row is a caption of fixed scaled width 80 followed by its value label,
            // so all values start at the same x position. hBoxField is reused as a new HBox for
            // each row.
            HBox hBoxField = new HBox();
            Label lblOrderNumber = new Label("Pedido:");
            lblOrderNumber.Xalign = 0;
            lblOrderNumber.WidthRequest = ViewUtils.scale(80);
            _txtOrderNumber = new Label();
            _txtOrderNumber.Xalign = 0;
            hBoxField.PackStart(lblOrderNumber, false, false, 2);
            hBoxField.PackStart(_txtOrderNumber, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblOrderDate = new Label("Data:");
            lblOrderDate.Xalign = 0;
            lblOrderDate.WidthRequest = ViewUtils.scale(80);
            _txtOrderDate = new Label();
            _txtOrderDate.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblOrderDate, false, false, 2);
            hBoxField.PackStart(_txtOrderDate, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblUsername = new Label("Username:");
            lblUsername.Xalign = 0;
            lblUsername.WidthRequest = ViewUtils.scale(80);
            _txtUsername = new Label();
            _txtUsername.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblUsername, false, false, 2);
            hBoxField.PackStart(_txtUsername, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblCustomerName = new Label("Nome:");
            lblCustomerName.Xalign = 0;
            lblCustomerName.WidthRequest = ViewUtils.scale(80);
            _txtCustomerName = new Label();
            _txtCustomerName.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblCustomerName, false, false, 2);
            hBoxField.PackStart(_txtCustomerName, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblCustomerVat = new Label("Contribuinte:");
            lblCustomerVat.Xalign = 0;
            lblCustomerVat.WidthRequest = ViewUtils.scale(80);
            _txtCustomerVat = new Label();
            _txtCustomerVat.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblCustomerVat, false, false, 2);
            hBoxField.PackStart(_txtCustomerVat, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblCustomerMail = new Label("Email:");
            lblCustomerMail.Xalign = 0;
            lblCustomerMail.WidthRequest = ViewUtils.scale(80);
            _txtCustomerMail = new Label();
            _txtCustomerMail.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblCustomerMail, false, false, 2);
            hBoxField.PackStart(_txtCustomerMail, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblCustomerContact = new Label("Contacto:");
            lblCustomerContact.Xalign = 0;
            lblCustomerContact.WidthRequest = ViewUtils.scale(80);
            _txtCustomerContact = new Label();
            _txtCustomerContact.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblCustomerContact, false, false, 2);
            hBoxField.PackStart(_txtCustomerContact, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblCustomerAddress = new Label("Morada:");
            lblCustomerAddress.Xalign = 0;
            lblCustomerAddress.WidthRequest = ViewUtils.scale(80);
            _txtCustomerAddress = new Label();
            _txtCustomerAddress.Xalign = 0;
            // Address, reference point and observations wrap because BindOrder can put several
            // lines or long text in them.
            _txtCustomerAddress.Wrap = true;
            hBoxField = new HBox();
            hBoxField.PackStart(lblCustomerAddress, false, false, 2);
            hBoxField.PackStart(_txtCustomerAddress, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblOrderPayment = new Label("Pagamento:");
            lblOrderPayment.Xalign = 0;
            lblOrderPayment.WidthRequest = ViewUtils.scale(80);
            _txtOrderPayment = new Label();
            _txtOrderPayment.Xalign = 0;
            hBoxField = new HBox();
            hBoxField.PackStart(lblOrderPayment, false, false, 2);
            hBoxField.PackStart(_txtOrderPayment, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblReferencePoint = new Label("Ponto Referência:");
            lblReferencePoint.Xalign = 0;
            lblReferencePoint.WidthRequest = ViewUtils.scale(80);
            _txtCustomerReferencePoint = new Label();
            _txtCustomerReferencePoint.Xalign = 0;
            _txtCustomerReferencePoint.Wrap = true;
            hBoxField = new HBox();
            hBoxField.PackStart(lblReferencePoint, false, false, 2);
            hBoxField.PackStart(_txtCustomerReferencePoint, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            Label lblOrderObs = new Label("Observações:");
            lblOrderObs.Xalign = 0;
            lblOrderObs.WidthRequest = ViewUtils.scale(80);
            _txtOrderObs = new Label();
            _txtOrderObs.Xalign = 0;
            _txtOrderObs.Wrap = true;
            hBoxField = new HBox();
            hBoxField.PackStart(lblOrderObs, false, false, 2);
            hBoxField.PackStart(_txtOrderObs, false, true, 2);
            vBox.PackStart(hBoxField, false, false, 2);

            // Captions get the smaller Paragraph3 font and values Paragraph1, so the values stand
            // out.
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblOrderNumber, lblOrderDate, lblUsername,
                lblCustomerName, lblCustomerVat, lblCustomerMail, lblCustomerContact, lblCustomerAddress,
                lblOrderPayment, lblReferencePoint, lblOrderObs }, false,
                SkinUtilsUI.Font.FontSize.Paragraph3, false);

            SkinUtilsUI.Font.SetLabelsFont(new Label[] {
                _txtOrderNumber, _txtOrderDate, _txtUsername,
                _txtCustomerName, _txtCustomerVat, _txtCustomerMail, _txtCustomerContact, _txtCustomerAddress,
                _txtOrderPayment, _txtCustomerReferencePoint, _txtOrderObs }, false,
                SkinUtilsUI.Font.FontSize.Paragraph1, false);



            // Each column spec is a comma-separated string of header text, DocumentBodyBE property
            // name, alignment and scaled width; the list starts empty until an order is bound.
            _dataGridListView = new DataGridList<DocumentBodyBE>(new List<DocumentBodyBE>(), new string[]
            {
                Language.Translate(4291) + ",ItemDescription,left," + ViewUtils.scale(150).ToString(),
                Language.Translate(4289) + ",QuantityHolder,right," + ViewUtils.scale(40).ToString(),
                Language.Translate(4290) + ",StringTotal,right," + ViewUtils.scale(50).ToString()
            });

            _dataGridListView.HeightRequest = ViewUtils.scaleHeight(300);
            // Vertical scrolling only, within the fixed scaled height of 300.
            _dataGridListView.SetScrollBarPolicy(PolicyType.Never, PolicyType.Automatic);
            // PackEnd places the item grid at the bottom of the details panel, below all field
            // rows.
            vBox.PackEnd(_dataGridListView, false, false, 2);
            

            columnOrderContainer.PackStart(orderScrolledWindow, true, true, 0);
            columnBillContainer.PackStart(billScrolledWindow, true, true, 0);
            columnCallWaiterContainer.PackStart(callWaiterscrolledWindow, true, true, 0);

            container.PackStart(hBoxOrder, false, false, 6);
            container.PackStart(columnOrderContainer, true, true, 6);
            // When IsDralano is set, only the orders section is packed. Bill and waiter tiles are
            // still built by RefreshTables but are never shown.
            if (!_config.IsDralano)
            {
                container.PackStart(hBoxBills, false, false, 6);
                container.PackStart(columnBillContainer, true, true, 6);
                container.PackStart(hBoxCallWaiter, false, false, 6);
                container.PackStart(columnCallWaiterContainer, true, true, 6);
            }
            // The tile area expands with the window; the details column keeps its requested size.
            hBox.PackStart(container, true, true, 6);
            hBox.PackStart(columnOrderExtraContainer, false, false, 6);


            Content.Add(hBox);
        }



        /// <summary>
        /// Accepts the order shown in the details panel. Waiter calls are only dismissed. Bill
        /// requests open their table. Other orders are processed and then their table is opened.
        /// Each accepted order is then removed from the shared list and the form closes.
        /// </summary>
        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            // Nothing happens unless the list exists and an order has been selected through a
            // tile.
            if (MainWindow.GlobalAmOrderList != null && !String.IsNullOrEmpty(_txtOrderNumber.Text)) {
                // First throws when no order has that id, so the selected order is expected to
                // still be in the list.
                Order _order = MainWindow.GlobalAmOrderList.First(o => o.OrderId.ToString() == _txtOrderNumber.Text);
                // Waiter calls skip all processing and go straight to removal.
                if (_order.MenuRelation != "waiter")
                {
                    if (GlobalVars.GlobalXConfigBE.ExclusiveBoards)
                    {
                        // A positive result from another terminal blocks acceptance. For example,
                        // if this terminal is 2 and the board returns 3, the message ends with
                        // "3." and the order stays listed. Zero, or this terminal's own number,
                        // lets the order through.
                        int terminalNumber = TableManager.GetInstance().VerifiyBoardExclusivity(_order.Table.Number);
                        if (terminalNumber != IniFile.Terminal && terminalNumber > 0)
                        {
                            MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14158) + terminalNumber.ToString() + ".");
                            return;
                        }
                    }
                    if (_order.MenuRelation == "bill")
                    {
                        // For a bill request the table is only opened in the main window; nothing
                        // is processed.
                        ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(_order.Table.Number, false, true);
                    }
                    else
                    {
                        try
                        {
                            // When ProcessOrder returns false, the method returns here, so the
                            // order stays in the list and the form stays open.
                            if (!new AirMenuOperations().ProcessOrder(_order))
                                return;
                            ItemsSelectionWT.GetInstance().mainWindow.SetBoardNumber(_order.Table.Number, false, true);
                            // A customer is set only when the order carries a non-empty KeyId.
                            if (_order.ExtraInfo != null && !string.IsNullOrEmpty(_order.ExtraInfo.KeyId))
                            {
                                MainWindow.SetCustomer(_order.ExtraInfo.KeyId);
                            }
                        }
                        catch (Exception ex)
                        {
                            // After the error message, execution continues below, so the order is
                            // still removed and the form closes.
                            MessageDG.ShowError(this, "Erro", ex.Message);
                        }
                    }
                }
                // Removal, clearing the panel and closing happen for every branch that did not
                // return early.
                MainWindow.GlobalAmOrderList.Remove(_order);
                ClearUp();
                FormButtonExit_Clicked(null);
            }
        }

        /// <summary>
        /// Deletes the selected order from the shared list after a Yes confirmation. With no
        /// selection it only rebuilds the tiles. The panel is cleared in both cases.
        /// </summary>
        public override void FormButtonDelete_Clicked(XDctrButtonWT button) {
            if (MainWindow.GlobalAmOrderList != null && !String.IsNullOrEmpty(_txtOrderNumber.Text))
            {
                if (MessageDG.ShowQuestionYesNo(this, "Aviso", "Irá eliminar o pedido " + _txtOrderNumber.Text + ".\nPretende continuar?") == MessageDG.MessageResponse.Yes)
                {
                    // The grids are rebuilt right after removal so the deleted tile disappears.
                    Order _order = MainWindow.GlobalAmOrderList.First(o => o.OrderId.ToString() == _txtOrderNumber.Text);
                    MainWindow.GlobalAmOrderList.Remove(_order);
                    RefreshTables();
                    // Only regular orders have their temporary document lines for the table
                    // discarded; bill and waiter requests are only removed from the list.
                    if (_order.MenuRelation != "bill" && _order.MenuRelation != "waiter")
                    {
                        RemoveTmpOrders(_order.Table.Number);
                    }
                }
            }
            else
            {
                RefreshTables();
            }

            ClearUp();
        }

        /// <summary>
        /// Clearing _instance first means callers of GetInstance stop seeing this form before the
        /// base class closes it.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            _instance = null;
            base.FormButtonExit_Clicked(button);
        }

        /// <summary>
        /// Rebuilds all three tile grids from MainWindow.GlobalAmOrderList, which must be non-null
        /// here. Orders are sorted into the bill, waiter or order grid by MenuRelation. The grid
        /// keeps list order, left to right and then top to bottom.
        /// </summary>
        public void RefreshTables()
        {

            // A viewport holds one child, so the old table has to be removed before the new one is
            // added.
            if (orderTable != null)
            {
                viewPortOrder.Remove(orderTable);
            }
            if (billTable != null)
            {
                viewPortBill.Remove(billTable);
            }
            if (waiterTable != null)
            {
                viewPortWaiter.Remove(waiterTable);
            }

            // The tables start as 1x1; Attach grows them as tiles are placed in later columns and
            // rows.
            orderTable = new Gtk.Table(1, 1, true);
            orderTable.ColumnSpacing = 2;
            orderTable.RowSpacing = 2;

            billTable = new Gtk.Table(1, 1, true);
            billTable.ColumnSpacing = 2;
            billTable.RowSpacing = 2;


            viewPortOrder.Add(orderTable);
            viewPortBill.Add(billTable);


            waiterTable = new Gtk.Table(1, 1, true);
            waiterTable.ColumnSpacing = 2;
            waiterTable.RowSpacing = 2;

            viewPortWaiter.Add(waiterTable);

            // Each grid has its own column and row counters. The second of each pair is the right
            // or bottom edge, always one more than the first, because a tile spans one cell.
            uint column = 0;
            uint column1 = 1;

            uint row = 0;
            uint row1 = 1;

            uint billColumn = 0;
            uint billColumn1 = 1;

            uint billRow = 0;
            uint billRow1 = 1;

            uint callWaiterColumn = 0;
            uint callWaiterColumn1 = 1;

            uint callWaiterRow = 0;
            uint callWaiterRow1 = 1;

            // Each order becomes one 120x120 tile. Every tile is attached to exactly one of the
            // three tables.
            for (int i = 0; i < MainWindow.GlobalAmOrderList.Count; i++)
            {
                Order _order = MainWindow.GlobalAmOrderList[i];

                EventBox _orderBt = new EventBox();
                // The tile's Name carries the order id, which HandlerOrderBtClicked uses to find
                // the order again.
                _orderBt.ButtonReleaseEvent += HandlerOrderBtClicked;
                _orderBt.Name = _order.OrderId.ToString();
                _orderBt.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                _orderBt.BorderWidth = 0;

                Label _orderTitle = new Label();
                _orderTitle.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(_orderTitle, true, SkinUtilsUI.Font.FontSize.H3);

                Label _orderSubTitle = new Label();
                _orderSubTitle.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(_orderSubTitle, true, SkinUtilsUI.Font.FontSize.H4);

                Label _orderText = new Label();
                _orderText.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(_orderText, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                Label _orderDate = new Label();
                _orderDate.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(_orderDate, true, SkinUtilsUI.Font.FontSize.Paragraph4);

                VBox _vBoxOrderBt = new VBox();
                _vBoxOrderBt.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                _vBoxOrderBt.PackStart(_orderTitle, true, true, 6);
                _vBoxOrderBt.PackStart(_orderSubTitle, true, true, 4);
                _vBoxOrderBt.PackStart(_orderText, true, true, 4);
                _vBoxOrderBt.PackEnd(_orderDate, true, true, 4);

                // The Fixed gives the tile its background colour at the same size as the tile.
                Fixed fPedido = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fPedido, ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                fPedido.Put(_vBoxOrderBt, 0, 0);
                _orderBt.Add(fPedido);

                if (_order.MenuRelation == "bill")
                {
                    _orderTitle.Text = "Mesa:" + _order.Table.Number.ToString();
                    _orderSubTitle.Text = _order.OrderDate.ToString("HH:mm:ss");
                    // The bill tile shows the employee's name when EmployeeId parses as an int
                    // that is found in GlobalListEmployee. A parsable id with no match leaves that
                    // line empty; an id that is empty or does not parse shows UserName instead.
                    int employeeNumber;
                    if (!String.IsNullOrEmpty(_order.EmployeeId) && int.TryParse(_order.EmployeeId, out employeeNumber))
                    {
                        UserBE _employeeBE = GlobalVars.GlobalListEmployee.Find(x => x.Id == employeeNumber);
                        if (_employeeBE != null)
                        {
                            _orderDate.Text = _employeeBE.Name;
                        }
                    }
                    else
                    {
                        _orderDate.Text = _order.UserName;
                    }

                    // A row holds five tiles. After tiles at columns 0 to 4, billColumn1 is 6, so
                    // the sixth tile resets to column 0 and moves one row down. The waiter and
                    // order branches follow the same rule.
                    if (billColumn1 < 6)
                    {
                        billTable.Attach(_orderBt, billColumn, billColumn1, billRow, billRow1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        billColumn++;
                        billColumn1++;
                    }
                    else
                    {
                        billColumn = 0; billColumn1 = 1;
                        billRow++; billRow1++;
                        billTable.Attach(_orderBt, billColumn, billColumn1, billRow, billRow1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        billColumn++;
                        billColumn1++;
                    }
                }
                else if (_order.MenuRelation == "waiter")
                {
                    _orderTitle.Text = "Mesa:" + _order.Table.Number.ToString();
                    _orderSubTitle.Text = _order.OrderDate.ToString("HH:mm:ss");
                    _orderDate.Text = _order.UserName;
                    if (callWaiterColumn1 < 6)
                    {
                        waiterTable.Attach(_orderBt, callWaiterColumn, callWaiterColumn1, callWaiterRow, callWaiterRow1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        callWaiterColumn++;
                        callWaiterColumn1++;
                    }
                    else
                    {
                        callWaiterColumn = 0; callWaiterColumn1 = 1;
                        callWaiterRow++; callWaiterRow1++;
                        waiterTable.Attach(_orderBt, callWaiterColumn, callWaiterColumn1, callWaiterRow, callWaiterRow1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        callWaiterColumn++;
                        callWaiterColumn1++;
                    }
                }
                else
                {
                    // For delivery businesses the title shows the table's name as a location;
                    // otherwise it shows the table number.
                    _orderTitle.Text = _config.EnterpriseData.enterpriseType == "delivery" ? "Local:" + _order.Table.Name : "Mesa:" + _order.Table.Number.ToString();
                    _orderSubTitle.Text = _order.OrderDate.ToString("HH:mm:ss");
                    _orderText.Text = "Pedido: " + _order.OrderId.ToString();
                    _orderDate.Text = _order.UserName;
                    if (column1 < 6)
                    {
                        orderTable.Attach(_orderBt, column, column1, row, row1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        column++;
                        column1++;
                    }
                    else
                    {
                        column = 0; column1 = 1;
                        row++; row1++;
                        orderTable.Attach(_orderBt, column, column1, row, row1, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                        column++;
                        column1++;
                    }
                }

            }

            // New widgets are not visible until shown, so the rebuilt tiles need ShowAll.
            ShowAll();

        }

        /// <summary>
        /// Finds the order whose id string equals the clicked tile's Name and shows it in the
        /// details panel.
        /// </summary>
        protected void HandlerOrderBtClicked(object sender, ButtonReleaseEventArgs args)
        {
            if (sender.GetType() == typeof(EventBox))
            {
                BindOrder(MainWindow.GlobalAmOrderList.FirstOrDefault(o => o.OrderId.ToString() == (sender as EventBox).Name));
            }
        }

        /// <summary>
        /// Fills the details panel and item grid from one order. It clears first, so fields from a
        /// previously selected order do not remain when this order has no ExtraInfo or no items.
        /// </summary>
        private void BindOrder(Order order)
        {
            ClearUp();
            _txtOrderNumber.Text = order.OrderId.ToString();
            _txtOrderDate.Text = order.OrderDate.ToString("yyyy-MM-dd HH:mm");
            _txtUsername.Text = order.UserName;

            if (order.ExtraInfo != null)
            {
                _txtCustomerName.Text = order.ExtraInfo.Name ?? string.Empty;
                _txtCustomerVat.Text = order.ExtraInfo.Vat ?? string.Empty;
                _txtCustomerMail.Text = order.ExtraInfo.Email ?? string.Empty;
                // Both mobile numbers are shown on separate lines; a null second number adds
                // nothing after the newline.
                _txtCustomerContact.Text = (order.ExtraInfo.MobilePhone1 ?? string.Empty) + "\n" + order.ExtraInfo.MobilePhone2;
                // The postal code and city are shown only together with a non-empty address, each
                // on its own line.
                _txtCustomerAddress.Text = !string.IsNullOrEmpty(order.ExtraInfo.Address) ? order.ExtraInfo.Address + "\n" + order.ExtraInfo.PostalCode + "\n" + order.ExtraInfo.City : string.Empty;
                decimal payedAmmount = 0;
                // When the Payment text parses as a decimal, the amount is appended. For example,
                // method "MB" with payment "20" shows "MB (20" followed by the currency symbol and
                // ")". Otherwise only the method is shown.
                if (decimal.TryParse(order.ExtraInfo.Payment, out payedAmmount))
                {
                    _txtOrderPayment.Text = (order.PaymentMethod ?? string.Empty) + " (" + payedAmmount.ToString() + GlobalVars.GlobalActualCurrency.Symbol + ")";
                } else
                {
                    _txtOrderPayment.Text = order.PaymentMethod ?? string.Empty;
                }
                _txtCustomerReferencePoint.Text = order.ExtraInfo.ReferencePoint ?? string.Empty;
                _txtOrderObs.Text = order.ExtraInfo.Obs ?? string.Empty;
            }
            if (order.Table.AmFamilyList != null)
            {
                // The item grid is updated only when the table has relations; otherwise it stays
                // empty after ClearUp.
                if (order.Table.AmFamilyList.Count > 0)
                {
                    List<DocumentBodyBE> _productList = new List<DocumentBodyBE> { };
                    // Each relation is passed to ProcessIMenuRelation with the same product list,
                    // context and table number. The list is then shown in the grid in one call.
                    DeliveryManagerContext bLogic = new DeliveryManagerContext(Db.CurrentDatabase.Clone());

                    foreach (AmRelation relation in order.Table.AmFamilyList)
                    {
                        AirMenuManager.ProcessIMenuRelation(bLogic, relation, _productList, order.Table.Number, 1, 0);
                    }
                    _dataGridListView.ModifyList(_productList);
                }
            }
        }

        /// <summary>
        /// Empties every value label and the item grid. An empty _txtOrderNumber makes Save do
        /// nothing and Delete act as if nothing were selected.
        /// </summary>
        private void ClearUp()
        {
            _txtOrderNumber.Text = string.Empty;
            _txtOrderDate.Text = string.Empty;
            _txtUsername.Text = string.Empty;
            _txtCustomerName.Text = string.Empty;
            _txtCustomerVat.Text = string.Empty;
            _txtCustomerMail.Text = string.Empty;
            _txtCustomerContact.Text = string.Empty;
            _txtCustomerAddress.Text = string.Empty;
            _txtOrderPayment.Text = string.Empty;
            _txtCustomerReferencePoint.Text = string.Empty;
            _txtOrderObs.Text = string.Empty;
            _dataGridListView.ModifyList(new List<DocumentBodyBE> { });
        }

        /// <summary>
        /// Deletes every line of this terminal's temporary body table for the given board. For
        /// terminal 3 the table name is "TmpDocumentsBodys3".
        /// </summary>
        private void RemoveTmpOrders(int boardNumber)
        {
            try
            {
                SalesDocumentProvider sProvider = new SalesDocumentProvider();
                // Lines are fetched once and then deleted one by one through the same provider.
                foreach (DocumentBodyBE documentBody in sProvider.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal, boardNumber))
                {
                    sProvider.DocumentBodyDelete(documentBody, "TmpDocumentsBodys" + IniFile.Terminal);
                }
            } catch (Exception ex) {
                // Failures are only logged; the caller has already removed the order from the list
                // and is not told.
                Log.Write(ex);
            }
        }
    }
}
