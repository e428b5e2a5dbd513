/*
 * Builds and refreshes the orders panel of the delivery dialog. CreateGrid lays out a header
 * (title, date, clock, search and column buttons), the orders grid bound to listDeliveryStatusMM,
 * and the action buttons, which differ for users who are only delivery men. Loading goes
 * LoadDeliveryGrid → LoadDeliveryStatusGrid (or the status filter) → FillTableStatus →
 * UpdateCounters. LoadDeliveryStatusGrid refreshes the shared lists listDeliveryStatusToday and
 * listDeliveryStatusPending from _deliveryProvider, narrows them into listDeliveryStatusMM, and
 * sets currentGridStatus to All. Grid selection flows into OnGridOrdersRowClicked, which disables
 * every status button and then enables the ones that fit the selected order. CreateGrid must run
 * first, because the loaders and the clock handler use the widgets it creates.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using RalnoRa.Utils;
using System.Timers;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using MySql.Data.MySqlClient;
using RalnoRa.PosDevices;
using System.Data;

namespace XRest
{
    public partial class DeliveryUI : Gtk.Dialog, IIcBoxListener
    {
        /// <summary>
        /// Builds the whole orders column and packs it into hBoxExpedition. It assigns the widget
        /// fields (labels, grid, buttons) that the other methods here read, so it must run before
        /// any load or refresh.
        /// </summary>
        void CreateGrid (Gtk.HBox hBoxExpedition)
        {
            VBox VBoxGrid = new VBox();

            HBox HBoxGrid = new HBox();

            // Titulo
            lblT4TitleGrid = new Gtk.Label("  " + Language.Translate(4006));
            // Left-aligns the title and centres it vertically within its row.
            lblT4TitleGrid.SetAlignment(0, 0.5f);
            lblT4TitleGrid.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            HBoxGrid.PackStart(lblT4TitleGrid, false, false, 0);

            //BACKGROUND DOS BOTOES DE CONFIGURAÇÃO
            Gdk.Color darkBlueColor = new Gdk.Color(24, 63, 92); //( #183F5C)

            //BOTÃO DE CONFIGURAÇÃO DAS COLUNAS
            uscOrdersGridConfigButton = new EventBox
            {
                Child = new Image(XDctrGridView.GetIcon("config", 25, 25)),
                WidthRequest = ViewUtils.scale(30),
                HeightRequest = ViewUtils.scaleHeight(25)
            };

            // Gives all three states the same dark blue, so the icon button does not change colour
            // when it is pressed or selected.
            uscOrdersGridConfigButton.ModifyBg(StateType.Active, darkBlueColor);
            uscOrdersGridConfigButton.ModifyBg(StateType.Normal, darkBlueColor);
            uscOrdersGridConfigButton.ModifyBg(StateType.Selected, darkBlueColor);
            // PackEnd fills from the right, so the header reads, from right to left: config
            // button, search button, time, date.
            HBoxGrid.PackEnd(uscOrdersGridConfigButton, false, false, 3);

            //BOTÃO DE BUSCA
            uscOrdersGridSearchButton = new EventBox
            {
                Child = new Image(XDctrGridView.GetIcon("find", 25, 25)),
                WidthRequest = ViewUtils.scale(30),
                HeightRequest = ViewUtils.scaleHeight(25)
            };
            uscOrdersGridSearchButton.ModifyBg(StateType.Active, darkBlueColor);
            uscOrdersGridSearchButton.ModifyBg(StateType.Normal, darkBlueColor);
            uscOrdersGridSearchButton.ModifyBg(StateType.Selected, darkBlueColor);
            HBoxGrid.PackEnd(uscOrdersGridSearchButton, false, false, 5);

            // The date and time come from DateTimeDelivery, not the system clock. This is the same
            // value LoadDeliveryStatusGrid passes to GetAll, so the header shows the day whose
            // orders are listed.
            labelT4CurrentTime = new Gtk.Label(DateTimeDelivery.ToString("HH:mm"));
            labelT4CurrentTime.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            // Rebuilds the label as bold markup from its own text. This works because a formatted
            // "HH:mm" string holds no markup characters.
            labelT4CurrentTime.Markup = "<b>" + labelT4CurrentTime.Text + "</b>";
            HBoxGrid.PackEnd(labelT4CurrentTime, false, false, 10);

            labelT4CurrentDate = new Gtk.Label(DateTimeDelivery.ToString("dd/MM/yyyy"));
            labelT4CurrentDate.ModifyFont(Pango.FontDescription.FromString("Sans 12"));
            labelT4CurrentDate.Markup = "<b>" + labelT4CurrentDate.Text + "</b>";
            HBoxGrid.PackEnd(labelT4CurrentDate, false, false, (uint)ViewUtils.scale(0));

            // The clock handler is attached each time CreateGrid runs. From then on, UpdateClock
            // rewrites labelT4CurrentTime at every minute change.
            Clock.ClockChanged += UpdateClock;
            VBoxGrid.PackStart(HBoxGrid, false, false, 3);

            //GRID
            vboxStatus = new VBox();

            uscOrdersSettings = new DeliveryOrdersGridSettings();
            // The grid is created over the current listDeliveryStatusMM with the saved grid and
            // column settings. The multi-selection flag fixes which of the two event wirings below
            // applies.
            uscOrders = new XDctrGridView<DeliveryStatusBE>(listDeliveryStatusMM, uscOrdersSettings.GridSettings, uscOrdersSettings.ColumnsSettings, IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, uscOrdersMultiSelection);
            uscOrders.SearchChanged += (a, b) =>
            {
                ((Image)uscOrdersGridSearchButton.Child).Pixbuf = string.IsNullOrEmpty(uscOrders.SearchText) ? XDctrGridView.GetIcon("find", 25, 25) : XDctrGridView.GetIcon("found", 25, 25);
                uscOrdersGridSearchButton.Child.ShowAll();
            };

            if (uscOrdersMultiSelection)
            {
                // In multi-selection mode a double-click passes the clicked row to
                // MultiSelectionSelectItem. Any change to the selection then refreshes the buttons
                // from the whole selection set.
                uscOrders.RowDoubleClicked += (a, b) =>
                {
                    uscOrders.MultiSelectionSelectItem(uscOrders.SelectedItem);
                };
                uscOrders.SelectedItemsChanged += (a, b) =>
                {

                    OnGridOrdersRowClicked(uscOrders.SelectedItems);
                };
            }
            else
            {
                // In single-selection mode the buttons follow the one selected row; a null
                // selection leaves them all disabled.
                uscOrders.SelectedItemChanged += (a, b) => { OnGridOrdersRowClicked(uscOrders.SelectedItem); };
            }



            uscOrdersGridSearchButton.ButtonPressEvent += (a, b) =>
            {
                uscOrders.ShowSearch(WindowPosition.Mouse);
            };
            uscOrdersGridConfigButton.ButtonPressEvent += (a, b) =>
            {
                // The callback receives the new view columns and print columns, and a null in
                // either means that set is left unchanged. Example: view columns set and print
                // null → ColumnsSettings is updated, Save runs, and the grid is re-sourced with
                // the new columns. Print only → Save runs but the grid is left as it is. Both null
                // → nothing is saved.
                uscOrders.ShowColumnsConfig(uscOrdersSettings.ColumnsDefaultSettings, null, null, (gridViewColumns, gridPrintColumns) =>
                {
                    bool columnsViewNeedSave = true;
                    bool columnsPrintNeedSave = true;
                    if (gridViewColumns != null)
                    {
                        uscOrdersSettings.ColumnsSettings = gridViewColumns;
                    }
                    else
                    {
                        columnsViewNeedSave = false;
                    }
                    if (gridPrintColumns != null)
                    {
                        uscOrdersSettings.ColumnsPrintSettings = gridPrintColumns;
                    }
                    else
                    {
                        columnsPrintNeedSave = false;
                    }
                    if (columnsViewNeedSave || columnsPrintNeedSave)
                    {
                        uscOrdersSettings.Save();
                        if (columnsViewNeedSave)
                        {
                            // Only the column layout is passed here; the data argument is null.
                            uscOrders.SetSource(null, uscOrdersSettings.ColumnsSettings);
                        }
                    }

                });
            };

            VBoxGrid.PackStart(uscOrders, true, true, 3);

            //BOTOES COM AS ACOES
            HBox HBoxActionButtons1 = new HBox();
            HBox HBoxActionButtons2 = new HBox();

            // Each action button takes its background from GetOrderColor for the status it leads
            // to. Send uses OnDelivery, Finish and FinishAll use Closed, Edit uses OnProduction,
            // and so on. Every button gets black text.
            btnT4Send = new XDctrButtonWT(null, Language.Translate(42564)) { Name = "TabExpeditionBtnT4Send" };
            btnT4Send.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
            btnT4Send.LabelBackground = GetOrderColor(DeliveryOrderStatus.OnDelivery);
            btnT4Send.FontColor = new Gdk.Color(0, 0, 0);
            btnT4Send.Clicked += OnButtonT4SendClicked;
            // Buttons created insensitive stay disabled until OnGridOrdersRowClicked or
            // EnableActionButtons turns them on for a selected order. FinishAll, ViewOrder, New
            // and Exit are not disabled here.
            btnT4Send.Sensitive = false;

            btnT4Finish = new XDctrButtonWT(null, Language.Translate(20225)) { Name = "TabExpeditionBtnT4Finish" };
            btnT4Finish.SetSizeRequest(ViewUtils.scale(105), ViewUtils.scaleHeight(45));
            btnT4Finish.LabelBackground = GetOrderColor(DeliveryOrderStatus.Closed);
            btnT4Finish.FontColor = new Gdk.Color(0, 0, 0);
            btnT4Finish.Clicked += OnButton4FinishClicked;
            btnT4Finish.Sensitive = false;

            btnT4FinishAll = new XDctrButtonWT(null, Language.Translate(20457)) { Name = "TabExpeditionBtnT4FinishAll" };
            btnT4FinishAll.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
            btnT4FinishAll.LabelBackground = GetOrderColor(DeliveryOrderStatus.Closed);
            btnT4FinishAll.FontColor = new Gdk.Color(0, 0, 0);
            btnT4FinishAll.Clicked += OnButton4FinishAllClicked;

            btnT4Edit = new XDctrButtonWT(null, Language.Translate(20226)) { Name = "TabExpeditionBtnT4Edit" };
            btnT4Edit.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
            btnT4Edit.LabelBackground = GetOrderColor(DeliveryOrderStatus.OnProduction);
            btnT4Edit.FontColor = new Gdk.Color(0, 0, 0);
            btnT4Edit.Clicked += OnButton4EditClicked;
            btnT4Edit.Sensitive = false;

            btnT4Cancel = new XDctrButtonWT(null, Language.Translate(2112)) { Name = "TabExpeditionBtnT4Cancel" };
            btnT4Cancel.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(45));
            btnT4Cancel.LabelBackground = GetOrderColor(DeliveryOrderStatus.Canceled);
            btnT4Cancel.FontColor = new Gdk.Color(0, 0, 0);
            btnT4Cancel.Clicked += OnButtonT4CancelClicked;
            btnT4Cancel.Sensitive = false;

            btnT4Print = new XDctrButtonWT(null, Language.Translate(14118)) { Name = "TabExpeditionBtnT4Print" };
            btnT4Print.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(45));
            btnT4Print.LabelBackground = GetOrderColor(DeliveryOrderStatus.ReadyToPickup);
            btnT4Print.FontColor = new Gdk.Color(0, 0, 0);
            // The print button's click is routed to the subtotal handler.
            btnT4Print.Clicked += OnButtonT4SubtotalClicked;
            btnT4Print.Sensitive = false;

            btnT4MarkAsReady = new XDctrButtonWT(null, Language.Translate(20222)) { Name = "TabExpeditionBtnT4MarkAsReady" };
            btnT4MarkAsReady.SetSizeRequest(ViewUtils.scale(140), ViewUtils.scaleHeight(45));
            btnT4MarkAsReady.LabelBackground = GetOrderColor(DeliveryOrderStatus.ReadyToDelivery);
            btnT4MarkAsReady.FontColor = new Gdk.Color(0, 0, 0);
            btnT4MarkAsReady.Clicked += OnButtonT4MarkAsReadyClicked;
            btnT4MarkAsReady.Sensitive = false;

            btnT4MarkAsDelivered = new XDctrButtonWT(null, Language.Translate(20223)) { Name = "TabExpeditionBtnT4MarkAsDelivered" };
            btnT4MarkAsDelivered.SetSizeRequest(ViewUtils.scale(140), ViewUtils.scaleHeight(45));
            btnT4MarkAsDelivered.LabelBackground = GetOrderColor(DeliveryOrderStatus.ReadyToClose);
            btnT4MarkAsDelivered.FontColor = new Gdk.Color(0, 0, 0);
            btnT4MarkAsDelivered.Clicked += OnButtonT4MarkAsDeliveredClicked;
            btnT4MarkAsDelivered.Sensitive = false;

            btnT4ViewOrder = new XDctrButtonWT(ButtonType.Details) { Name = "TabExpeditionBtnT4ViewOrder" };
            btnT4ViewOrder.Text = Language.Translate(35);
            btnT4ViewOrder.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(45));
            btnT4ViewOrder.Clicked += (button) => ViewOrder();

            XDctrButtonWT btnT4Out = new XDctrButtonWT(ButtonType.Exit) { Name = "TabExpeditionBtnT4Exit" };
            btnT4Out.Text = Language.Translate(20201);
            btnT4Out.Clicked += (button) => Exit();

            XDctrButtonWT btnT4New = new XDctrButtonWT(ButtonType.New) { Name = "TabExpeditionBtnT4New" };
            btnT4New.Text = Language.Translate(20224);
            btnT4New.Clicked += (button) => NewOrder();

            //Só mostra os botões de ação de para qualquer outro usuário que não seja apenas entregador
            if (!currentUser.IsDeliveryManOnly())
            {
                // Full users get two rows. The first holds ready, delivered, print, view and new;
                // the second holds send, finish, finish all, edit, cancel and exit.
                HBoxActionButtons1.PackStart(btnT4MarkAsReady, true, true, 0);
                HBoxActionButtons1.PackStart(btnT4MarkAsDelivered, true, true, 3);
                HBoxActionButtons1.PackStart(btnT4Print, true, true, 3);
                HBoxActionButtons1.PackStart(btnT4ViewOrder, true, true, 3);
                HBoxActionButtons1.PackStart(btnT4New, true, true, 0);

                HBoxActionButtons2.PackStart(btnT4Send, true, true, 0);
                HBoxActionButtons2.PackStart(btnT4Finish, true, true, 3);
                HBoxActionButtons2.PackStart(btnT4FinishAll, true, true, 3);
                HBoxActionButtons2.PackStart(btnT4Edit, true, true, 3);
                HBoxActionButtons2.PackStart(btnT4Cancel, true, true, 3);
                HBoxActionButtons2.PackStart(btnT4Out, true, true, 0);
                HBoxActionButtons1.HeightRequest = ViewUtils.scaleHeight(50); //COLOCADO AQUI POIS SE DEFINIR, SÓ PEGA COM O NOME DA ENTRADA DE VALORES
            }
            else
            {
                //Ações que o entregador pode realizar na tela dele 
                HBoxActionButtons2.PackStart(btnT4Send, false, false, 3);
                // A delivery-man-only user gets one row with only Send, Mark as delivered and
                // Exit. The other buttons are still created and wired but never packed, so they
                // are not shown.
                HBoxActionButtons2.PackStart(btnT4MarkAsDelivered, false, false, 3);
                HBoxActionButtons2.PackStart(btnT4Out, false, false, 3);
            }


            HBoxActionButtons2.HeightRequest = ViewUtils.scaleHeight(50);

            VBox vBoxGridPanel = new VBox();
            // The first action row is added only for full users, matching the packing above.
            if (!currentUser.IsDeliveryManOnly()) vBoxGridPanel.PackStart(HBoxActionButtons1, false, false, 0);

            vBoxGridPanel.PackStart(HBoxActionButtons2, false, false, 0);

            VBoxGrid.PackStart(vBoxGridPanel, false, false, 5);

            hBoxExpedition.PackStart(VBoxGrid, true, true, 5);
        }

        /// <summary>
        /// Runs on the clock's event, which may fire off the GTK thread. Application.Invoke moves
        /// the label update onto the GTK main loop, and only minute changes trigger a redraw.
        /// </summary>
        private void UpdateClock(object sender, Clock.ClockEventArgs e)
        {

            if (e.MinuteChanged)
            {
                Application.Invoke((a, b) =>
                {
                    try
                    {
                        labelT4CurrentTime.Text = DateTimeDelivery.ToString("HH:mm");
                        labelT4CurrentTime.Markup = "<b>" + labelT4CurrentTime.Text + "</b>";
                    }
                    catch (Exception)
                    {
                        //Ao colocar a hora no ar, deu erro de widget destroyed pois vai dar um refresh no label que não existe mais
                        //Propostamente, vamos dar um catch nesse caso e não fazer nada. Isso ocorre pois a DeliveryUI está na memória
                        //e da um refresh na hora de uma maneira que não deveria (acontece apenas em alguns casos super específicos)
                    }
                });

            }
        }

        /// <summary>
        /// Reloads the grid using the filter the user last chose. For All it does a full reload;
        /// for any other status it reruns that status filter.
        /// </summary>
        private void LoadDeliveryGrid()
        {
            if (currentGridStatus == DeliveryOrderStatus.All)
            {
                LoadDeliveryStatusGrid();
            }
            else
            {
                OnBtnT4FiltersClicked(currentGridStatus);
            }

            // When the All branch runs, the counters are also refreshed inside
            // LoadDeliveryStatusGrid, so this call repeats that work.
            UpdateCounters();
        }

        /// <summary>
        /// Reloads both lists from the provider, then narrows the displayed list. The rules are: a
        /// given deliveryMan sees his orders for the day sorted by status; a delivery-man-only user
        /// sees his on-delivery orders followed by all ready-to-deliver orders; any other user sees
        /// the day's orders. searchString only switches text filtering on; the filter text itself
        /// is read from entryT4OrderOrPhone.
        /// </summary>
        private void LoadDeliveryStatusGrid(UserBE deliveryMan = null, string searchString = null)
        {
            currentGridStatus = DeliveryOrderStatus.All;
            lblT4TitleGrid.Text = "  " + Language.Translate(4006);

            // listDeliveryStatusToday holds the orders of DateTimeDelivery's day.
            // listDeliveryStatusPending comes from a separate query, and UpdateCounters uses both
            // lists.
            listDeliveryStatusToday = _deliveryProvider.GetAll(DateTimeDelivery);
            listDeliveryStatusPending = _deliveryProvider.GetAllPending();

            if (deliveryMan != null)
            {
                listDeliveryStatusMM = listDeliveryStatusToday.FindAll(l => l.DeliveryEmployeeId == deliveryMan.Id);

                // Sorts by the numeric DeliveryStatus value in ascending order.
                listDeliveryStatusMM.Sort((X, Y) => X.DeliveryStatus.CompareTo(Y.DeliveryStatus));
            }
            else if (currentUser.IsDeliveryManOnly())
            {
                //Carrega uma lista só com os status 3 e 2 pois o entregador, mesmo que um admin, não pode ver coisas que não são com ele 
                var status3 = listDeliveryStatusToday.FindAll(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnDelivery) && l.DeliveryEmployeeId == currentUser.Id);
                // Unlike status3, this is not limited to the current user, so every order ready to
                // deliver is offered to the delivery man.
                var status2 = listDeliveryStatusToday.FindAll(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.ReadyToDelivery));

                //Ordena pelo endereço a nova lista
                status2.Sort((X, Y) => X.CustomerAddress.CompareTo(Y.CustomerAddress));

                // Own in-transit orders come first, followed by the ready orders sorted by
                // address.
                listDeliveryStatusMM = new List<DeliveryStatusBE>(status3.Count + status2.Count);
                listDeliveryStatusMM.AddRange(status3);
                listDeliveryStatusMM.AddRange(status2);
            }
            else
            {
                // With this setting on, Canceled and Closed orders are left out of the grid. They
                // are still counted, because UpdateCounters reads listDeliveryStatusToday.
                if (deliveryExtraConfig.OnlyShowPendingOrdersInGrid)
                {
                    //Se o usuário marcou a config de ver apenas os pedidos pendentes, exclui os prontos e cancelados
                    listDeliveryStatusMM = listDeliveryStatusToday.Where(x => x.DeliveryStatus != (int)DeliveryOrderStatus.Canceled && x.DeliveryStatus != Convert.ToInt32(DeliveryOrderStatus.Closed)).ToList();
                }
                else
                {
                    // Without the setting, the displayed list is the same list object as
                    // listDeliveryStatusToday.
                    listDeliveryStatusMM = listDeliveryStatusToday;
                }
            }
            if (!String.IsNullOrEmpty(searchString))
            {
                int ordernumber = 0;
                String filter = entryT4OrderOrPhone.Text.Trim();
                // Example: "123" parses, so the rows kept are those with order number 123 or with
                // phone exactly "123". "Maria" does not parse, so only rows whose CustomerName
                // equals "Maria" exactly are kept. The parse uses the untrimmed text, while the
                // comparisons use the trimmed text.
                if (Int32.TryParse(entryT4OrderOrPhone.Text, out ordernumber))
                {
                    listDeliveryStatusMM = listDeliveryStatusMM.Where(x => x.DocOrderNumber == ordernumber || x.CustomerPhone == filter).ToList();
                }
                else
                {
                    listDeliveryStatusMM = listDeliveryStatusMM.Where(t => t.CustomerName == filter).ToList();
                }
            }
            else
            {
                // With no search, focus returns to the order/phone entry, ready for typing.
                this.Focus = entryT4OrderOrPhone;
            }

            FillTableStatus(listDeliveryStatusMM);

            UpdateCounters();
        }

        /// <summary>
        /// Rewrites the status filter buttons with their counts; delivery-man-only users have none.
        /// In-progress statuses are counted from the pending list, while Closed and Canceled are
        /// counted from the day's list.
        /// </summary>
        private void UpdateCounters()
        {
            if (!currentUser.IsDeliveryManOnly())
            {
                // Despite its name, closedCount counts OnProduction orders; it feeds the
                // production button.
                int closedCount = listDeliveryStatusPending.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnProduction));
                int readyToDeliveryCount = listDeliveryStatusPending.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.ReadyToDelivery));
                int onDeliveryCount = listDeliveryStatusPending.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnDelivery));
                int readyToCloseCount = listDeliveryStatusPending.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.ReadyToClose));
                int closedFinishedComplete = listDeliveryStatusToday.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Closed));
                int canceledCount = listDeliveryStatusToday.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Canceled));
                int readyToPickup = listDeliveryStatusPending.Count(l => l.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.ReadyToPickup));
                // In Brazil the take-away and production buttons show the same translated label
                // plus a count. Elsewhere a second line tells them apart: a translated take-away
                // word or "(Delivery)".
                if (GlobalVars.GlobalIsBrazil)
                {
                    btnT4TakeAway.Text = Language.Translate(20217) + "\n(" + readyToPickup.ToString() + ")";
                    btnT4OnProduction.Text = Language.Translate(20217) + "\n(" + closedCount.ToString() + ")";
                }
                else
                {
                    btnT4TakeAway.Text = Language.Translate(20217) + "\n(" + Language.Translate(12331) + ")\n(" + readyToPickup.ToString() + ")";
                    btnT4OnProduction.Text = Language.Translate(20217) + "\n(Delivery)\n(" + closedCount.ToString() + ")";
                }

                btnT4ReadyToDelivery.Text = Language.Translate(20218) + "\n(" + readyToDeliveryCount.ToString() + ")";
                btnT4OnDelivery.Text = Language.Translate(20278) + "\n (" + onDeliveryCount.ToString() + ")";
                btnT4ReadyToClose.Text = Language.Translate(20219) + "\n(" + readyToCloseCount.ToString() + ")";
                btnT4Closed.Text = Language.Translate(20220) + "\n(" + closedFinishedComplete.ToString() + ")";
                btnT4Canceled.Text = Language.Translate(12209) + "\n(" + canceledCount.ToString() + ")";
            }
        }

        /// <summary>
        /// Replaces the grid's data while keeping the current selection. It records the Ids of the
        /// selected items first, sets the new source, then reselects each Id by its position in the
        /// new list.
        /// </summary>
        private void FillTableStatus(List<DeliveryStatusBE> listDelivery)
        {
            // Status buttons are disabled first, because the previous selection's buttons no
            // longer match the new data.
            BlockAllStatusButtons();
            List<DeliveryStatusBE> matriz = listDelivery;

            // The Ids are stored as dictionary keys; the bool values are not read.
            Dictionary<int, bool> selectedIds = [];
            if (uscOrders.SelectedItems?.Count > 0)
            {
                foreach (var item in uscOrders.SelectedItems)
                {
                    if (item is not null)
                        selectedIds.Add(item.Id, true);
                }
            }

            uscOrders.SetSource(matriz, null);
            if (selectedIds?.Count > 0 && listDelivery?.Count > 0)
            {
                foreach (var selectedIndex in selectedIds)
                {
                    // Rows are matched by Id rather than by object, because the reload produced
                    // new instances. The selection is restored by index in listDelivery, which is
                    // the order the grid was given.
                    var item = listDelivery.FirstOrDefault(x => x.Id == selectedIndex.Key);
                    var index = listDelivery.IndexOf(item);
                    uscOrders.MultiSelectionSelectItem(index);
                }

            }


            
        }

        /// <summary>
        /// Handler for the on-screen keypad. "DEL" removes the last character and does nothing on
        /// an empty entry; any other key appends its Caracter to the entry.
        /// </summary>
        protected void onKeyboardOrderClickEvent(object button, EventArgs args)
        {
            if ((button as KeyBoardButton).Caracter == "DEL")
            {
                if (entryT4OrderOrPhone.Text != null && entryT4OrderOrPhone.Text != "")
                {
                    entryT4OrderOrPhone.Text = entryT4OrderOrPhone.Text.Remove(entryT4OrderOrPhone.Text.Length - 1);
                }

                return;
            }

            entryT4OrderOrPhone.Text = entryT4OrderOrPhone.Text + (button as KeyBoardButton).Caracter;
        }

        /// <summary>
        /// Every key release starts a new search, and each search reloads both lists from the
        /// provider.
        /// </summary>
        void OnT4OrderOrPhoneKey(object o, KeyReleaseEventArgs args)
        {

            ActionFilterByOrderOrPhone();
        }

        /// <summary>
        /// A delivery-man-only user is passed as deliveryMan, so his search runs over all of his
        /// orders for the day. It does not use the on-delivery and ready split that a plain load
        /// gives him.
        /// </summary>
        private void ActionFilterByOrderOrPhone()
        {
            if (currentUser.IsDeliveryManOnly())
            {
                LoadDeliveryStatusGrid(currentUser, entryT4OrderOrPhone.Text);
            }
            else
            {
                LoadDeliveryStatusGrid(null, entryT4OrderOrPhone.Text);
            }
        }

        /// <summary>
        /// Single-row selection handler. All status buttons are disabled first, and then the ones
        /// valid for this order's status and delivery flag are enabled. With null, everything stays
        /// disabled.
        /// </summary>
        public void OnGridOrdersRowClicked(DeliveryStatusBE dstatus)
        {
            BlockAllStatusButtons();
            if (dstatus != null)
            {
                EnableActionButtons((DeliveryOrderStatus)dstatus.DeliveryStatus, dstatus.IsDelivery);
            }


        }
    }
}
