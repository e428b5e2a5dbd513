/*
 * Runs the delivery dialog's order workflow: grid clicks, button enabling, resetting the pizza,
 * fraction and combo entry state, building pizza option rows, and sending an order to production
 * and printing it. The order state lives in the DeliveryHelper, DeliveryTabClientHelper and
 * DeliveryTabPaymentHelper singletons and in GlobalVars, so these methods talk to each other
 * through shared state rather than parameters. SendOrderToProduction fixes the call order: it
 * validates, then builds the status with CreateDeliveryStatusPreOrder, sends the items with
 * SendOrderToTable, then links the result with UpdateDeliveryStatus. When a step fails it deletes
 * the rows that earlier steps wrote to the database. ClearTabs resets every helper and the visible
 * fields, and both cancelling and finishing an order go through it.
 */
using System;
using System.Linq;

using Gtk;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.PosDevices;

namespace XRest
{
    public partial class DeliveryUI : Dialog, IIcBoxListener
    {
        private void OnGridProductClicked(object sender, EventArgs e)
        {
            // The selected grid row only carries the item key, so the full ItemBE is looked up in
            // the global item list by KeyId. It is kept in lastItemAdded and passed to
            // FillTableObservations with an empty string.
            DeliveryItemBE product = gridT2Products.GetSelectedDocument();
            ItemBE item = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == product.ItemKeyId);
            lastItemAdded = item;
            FillTableObservations(item, "");
            Console.WriteLine(product.Description);
        }

        private void OnGridLastOrderClicked(object sender, EventArgs e)
        {
            // The add-to-new-order button is usable only while the last-order grid holds at least
            // one document. An empty grid disables it.
            if (gridT2LastOrder.DocumentList.Count == 0)
            {
                btnT2AddToNewOrder.Sensitive = false;
            }
            else
            {
                btnT2AddToNewOrder.Sensitive = true;
            }
        }

        private void OnGridRequestMoreClicked(object sender, EventArgs e)
        {
            // Same rule as the last-order grid: the button stays disabled while the request-more
            // grid is empty.
            if (gridT2RequestMore.DocumentList.Count == 0)
            {
                btnT2AddToNewOrderRequest.Sensitive = false;
            }
            else
            {
                btnT2AddToNewOrderRequest.Sensitive = true;
            }
        }

        public void CancelOrder()
        {
            // Both branches ask the same yes/no question. In edit mode a confirmed cancel resets
            // everything and goes back to the order list. For a new order it restarts entry on the
            // client tab through NewOrder.
            if (DeliveryHelper.Get().EditOrder == true)
            {
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(20044), Language.Translate(20275) + "?") == MessageDG.MessageResponse.Yes)
                {
                    ClearTabs();
                    // ClearTabs runs first, and the address is then set to null here explicitly,
                    // so nothing from the cancelled edit is still selected.
                    DeliveryHelper.Get().CurrentAddress = null;

                    ChangeTab(Tabs.LIST);
                }
            }
            else
            {
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(20044), Language.Translate(20275) + "?") == MessageDG.MessageResponse.Yes)
                {
                    NewOrder();
                }
            }
        }

        private void ClearTabs()
        {
            // The shared helper singletons are cleared before the visible controls, so a control
            // refilled later in this method reads empty helper state.
            DeliveryHelper.Get().ClearVariables();
            DeliveryTabClientHelper.Get().ClearVariables();
            DeliveryTabPaymentHelper.Get().ClearVariables();

            uscClient.ClearFields();

            // "0" is the no-pizza value, the same default NewPizza uses for an empty key.
            pizzaKeyId = "0";

            // A new list is given to the grid so the field and the grid share the same empty
            // instance. Later additions to listT2Products then show up in the grid.
            listT2Products = new System.Collections.Generic.List<DeliveryItemBE>();
            gridT2Products.ModifyList(listT2Products);
            entryT2ProductName.Text = "";
            entryT2Observation.Text = "";

            btnT2CancelOrder.Text = Language.Translate(13515);
            // The total label width goes through ViewUtils.scale, so the 468 base value is scaled
            // the same way as other widgets.
            labelT2Total.WidthRequest = ViewUtils.scale(468);

            NewFractionated();
            NewMenuCombo();

            // Reloads the product table with 0, an empty string and false after the fraction and
            // combo state has been reset.
            FillTableProducts(0, "", false);
            // uscPayment is created by TabPayment even when its tab is not shown, so this call can
            // run for every user.
            uscPayment.ClearFields();
        }

        private void NewOrder()
        {
            ClearTabs();
            ChangeTab(Tabs.CLIENT);
            uscClient.entryT1Phone.GrabFocus();
            // The table name is built by appending the terminal number, for example terminal 3
            // gives tmpdocumentsbodys3. With no WHERE clause, every row in this terminal's table
            // is deleted.
            _currentDb.ExecuteCommand("DELETE FROM tmpdocumentsbodys" + IniFile.Terminal.ToString() + "");
        }

        private void NewFractionated()
        {
            // Resets the fraction counters and group id to a fresh state, then sets all three
            // fraction buttons to the off color.
            newFractionated = true;
            makeFractionated = false;
            itemsFractionated = 0;
            fractionatedGroupId = 0;
            ChangeColorFractionated(false, 0);
            btnT2MeiaPizza.Name = "desativado";
            btnT2TercoPizza.Name = "desativado";
            btnT2QuartoPizza.Name = "desativado";
        }

        private void NewMenuCombo(string menuId = "")
        {
            newMenuCombo = true;
            // A null or empty menuId becomes "0". An explicit id starts a combo with that key.
            menuComboKeyId = string.IsNullOrEmpty(menuId) ? "0" : menuId;
            menuComboLevel = 0;
            lastMenuComboGroup = 0;
            // The combo item count starts at 1, not 0, while the level and last group start at 0.
            countItensMenuCombo = 1;
            entryT2ProductName.Text = "";
            menuComboFamiId = "";
            btnT2ClearProducts.Sensitive = true;
        }

        private void NewPizza(string pizzaKey = "")
        {
            // As with combos, a missing key falls back to "0". The pizza configuration and its
            // item list are cleared so they are not reused from the previous pizza.
            pizzaKeyId = string.IsNullOrEmpty(pizzaKey) ? "0" : pizzaKey;
            entryT2ProductName.Text = "";
            PizzaConfig = null;
            ListPizzaConfigItem = null;
            pizzaFlavor = "";
            pizzaGroup = 0;
            btnT2ClearProducts.Sensitive = true;
            pizzaType = "";
            pizzaCountFlavors = 1;
        }

        private void ViewOrder()
        {
            var selectedOrder = uscOrders.SelectedItem;
            // Does nothing when no order is selected in the orders list. Otherwise opens the view
            // dialog with a one-element list that holds the selected order.
            if (selectedOrder == null)
                return;
            var ui = new DeliveryViewOrderUI(new System.Collections.Generic.List<DeliveryStatusBE>() { selectedOrder }, "", this, DialogFlags.DestroyWithParent);
        }

        private void ChangeColorFractionated(bool on, int number)
        {
            // When on, only the button matching number (2, 3 or 4) gets the on color, and any
            // other number changes nothing. When off, all three buttons get the off color.
            if (on)
            {
                if (number == 2)
                {
                    btnT2MeiaPizza.LabelBackground = new Gdk.Color(62, 145, 0);
                }
                if (number == 3)
                {
                    btnT2TercoPizza.LabelBackground = new Gdk.Color(62, 145, 0);
                }
                if (number == 4)
                {
                    btnT2QuartoPizza.LabelBackground = new Gdk.Color(62, 145, 0);
                }
            }
            else
            {
                btnT2MeiaPizza.LabelBackground = new Gdk.Color(232, 104, 80);
                btnT2TercoPizza.LabelBackground = new Gdk.Color(232, 104, 80);
                btnT2QuartoPizza.LabelBackground = new Gdk.Color(232, 104, 80);
            }
        }

        /// <summary>
        /// Every button is disabled first, then enabled from smallest to largest fraction up to
        /// maxQuantity. For example, 3 enables half and third, 7 enables all three, and 1 or on ==
        /// false leaves all disabled.
        /// </summary>
        private void ChangeSensitiveFractionated(bool on, int maxQuantity)
        {
            // Disable All
            btnT2MeiaPizza.Sensitive = false;
            btnT2TercoPizza.Sensitive = false;
            btnT2QuartoPizza.Sensitive = false;

            // Enable On requirements
            if (on)
            {
                if (maxQuantity == 2)
                {
                    btnT2MeiaPizza.Sensitive = true;
                }
                else if (maxQuantity == 3)
                {
                    btnT2MeiaPizza.Sensitive = true;
                    btnT2TercoPizza.Sensitive = true;
                }
                else if (maxQuantity >= 4)
                {
                    btnT2MeiaPizza.Sensitive = true;
                    btnT2TercoPizza.Sensitive = true;
                    btnT2QuartoPizza.Sensitive = true;
                }
            }
        }

        private void SetQuantityProduct()
        {
            // The keypad is not run modally here. The quantity is set later, when its OK event
            // fires.
            var keypad = new MacEmployeeKeyboardWT(this, Language.Translate(10302));
            keypad.OnOKClickedEvent += value =>
            {
                if (value > 0)
                {
                    // Only a positive value is parsed into _globalQuantity and closes the keypad.
                    // If the parse fails, TryParse leaves _globalQuantity at 0.
                    decimal.TryParse(Convert.ToString(value), out _globalQuantity);
                    keypad.Destroy();
                }
                else
                {
                    // A zero or negative entry sets the quantity to 1 and does not destroy the
                    // keypad.
                    _globalQuantity = 1;
                }
            };
        }

        /// <summary>
        /// Returns the unit price as a two-decimal string and records any hand-entered price in
        /// produto.ZeroPriceDH. The keypad opens only when the catalog price is 0, the item is
        /// neither Complement nor ComplementScreen, and AskingPrice is set.
        /// </summary>
        private string ProdutoComPrecoZero(ItemBE item, ref DeliveryItemBE produto)
        {
            var retorno = decimal.Zero;
            if (GetRetailPrice(item) == 0 && item.ItemType != (int)ItemType.Complement && item.ItemType != (int)ItemType.ComplementScreen && item.AskingPrice)
            {
                var keypad = new KeyboardDG(Language.Translate(71), "0", this, DialogFlags.Modal);
                // If the keypad is closed without Accept, the price stays 0, so the product is
                // priced at zero.
                if (keypad.Run() == (int)Gtk.ResponseType.Accept)
                    retorno = keypad.Value;
                produto.ZeroPriceDH = retorno;
                return retorno.ToString("0.00");
            }
            // Items that do not need a hand-entered price have ZeroPriceDH reset to 0. For
            // example, a retail price of 12.5 returns "12.50", with the decimal separator taken
            // from the current culture.
            produto.ZeroPriceDH = decimal.Zero;
            return GetRetailPrice(item).ToString("0.00");
        }

        private void AddPizzaButtons(PizzaConfigBE tmpConfig, System.Collections.Generic.List<PizzaConfigItemBE> tmpListPizzaItens, ref System.Collections.Generic.List<DeliveryItemBE> listStruct)
        {
            // With no pizza configuration, no option rows are added.
            if (tmpConfig == null)
                return;

            // All seven option rows are added first and then pruned, so their order in listStruct
            // stays fixed: PS1 to PS4, then PB, PE and PO.
            var tmpItem = new DeliveryItemBE();

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14029) + " 1";
            tmpItem.Price = "";
            tmpItem.Type = "[PS1]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "S";
            tmpItem.Description = Language.Translate(14029) + " 2";
            tmpItem.Price = "";
            tmpItem.Type = "[PS2]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14029) + " 3";
            tmpItem.Price = "";
            tmpItem.Type = "[PS3]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14029) + " 4";
            tmpItem.Price = "";
            tmpItem.Type = "[PS4]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14030);
            tmpItem.Price = "";
            tmpItem.Type = "[PB]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14031);
            tmpItem.Price = "";
            tmpItem.Type = "[PE]";
            listStruct.Add(tmpItem);

            tmpItem = new DeliveryItemBE();
            tmpItem.ItemKeyId = "";
            tmpItem.Description = Language.Translate(14032);
            tmpItem.Price = "";
            tmpItem.Type = "[PO]";
            listStruct.Add(tmpItem);


            // Keeps only as many PS rows as NumberItems. For example, 2 keeps PS1 and PS2, and a
            // value of 4 or more keeps all four.
            if (tmpConfig.NumberItems == 1)
            {
                listStruct.RemoveAll(l => l.Type == "[PS2]" || l.Type == "[PS3]" || l.Type == "[PS4]");
            }
            else if (tmpConfig.NumberItems == 2)
            {
                listStruct.RemoveAll(l => l.Type == "[PS3]" || l.Type == "[PS4]");
            }
            else if(tmpConfig.NumberItems == 3)
            {
                listStruct.RemoveAll(l => l.Type == "[PS4]");
            }

            // Each row type is also removed when the configuration has no item of the matching
            // type: 1 for the PS rows, 2 for PB, 3 for PE, 4 for PO. For example, NumberItems 2
            // with items of types 1 and 2 leaves PS1, PS2 and PB.
            if (tmpListPizzaItens.FindAll(l => l.Type == 1).Count == 0)
            {
                listStruct.RemoveAll(l => l.Type == "[PS1]" || l.Type == "[PS2]" || l.Type == "[PS3]" || l.Type == "[PS4]");
            }

            if (tmpListPizzaItens.FindAll(l => l.Type == 2).Count == 0)
            {
                listStruct.RemoveAll(l => l.Type == "[PB]");
            }

            if (tmpListPizzaItens.FindAll(l => l.Type == 3).Count == 0)
            {
                listStruct.RemoveAll(l => l.Type == "[PE]");
            }

            if (tmpListPizzaItens.FindAll(l => l.Type == 4).Count == 0)
            {
                listStruct.RemoveAll(l => l.Type == "[PO]");
            }
        }

        private void TabPayment()
        {
            var hbox = new HBox(false, 5);
            // The payment control is always created, but its tab is added only for users who are
            // not delivery-man-only. Other methods call uscPayment without checking for null.
            uscPayment = new uscDeliveryTabPayment(this, this);
            hbox.PackStart(uscPayment, true, true, 5);

            if (!currentUser.IsDeliveryManOnly())
            {
                tabMain.AddNewTab(Language.Translate(14024), null, hbox);
            }
        }

        public void SendOrderToProduction()
        {
            try
            {
                // Validation happens before any database write, so an invalid client tab leaves
                // nothing to undo.
                if (DeliveryTabClientHelper.Get().ValidateTabClient(uscClient) == false)
                {
                    return;
                }

                // The product list is deep-cloned before sending, so it can be restored if
                // SendOrderToTable returns null.
                var listToCheck = listT2Products.Select(item => item.Clone()).ToList();

                if (!ValidateEditMode())
                {
                    return;
                }

                var provider = new SalesDocumentProvider(_currentDb);
                // For a new order, this call already creates database records and stores the new
                // id, number and board in DeliveryHelper. Everything after it must clean up on
                // failure.
                var deliveryStatus = CreateDeliveryStatusPreOrder();

                var docCreated = SendOrderToTable(deliveryStatus);

                if (docCreated != null)
                {
                    // The ids are copied into locals before UpdateDeliveryStatus runs, so the
                    // rollback deletes the records of this attempt.
                    int createdDeliveryStatusId = DeliveryHelper.Get().CurrentDeliveryStatusId;
                    int createdDeliveryBoard = DeliveryHelper.Get().CurrentDeliveryBoard;

                    try
                    {
                        UpdateDeliveryStatus(docCreated, deliveryStatus);
                    }
                    catch (Exception e)
                    {
                        MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(40656));
                        // Rollback when linking fails: item rows still marked -1 or tied to the
                        // new status are deleted first.
                        _currentDb.ExecuteCommand($"DELETE FROM DeliveryItem WHERE DeliveryStatusId = -1 OR DeliveryStatusId = {createdDeliveryStatusId};");

                        if (!DeliveryHelper.Get().EditOrder)
                        {
                            // A new order also loses its table document rows and its
                            // DeliveryStatus row. An edited order keeps its status unless no table
                            // documents remain for its board.
                            _currentDb.ExecuteCommand($@"DELETE FROM tmpdocumentstables WHERE SaleZoneAreaObjectId = {createdDeliveryBoard};
                                   DELETE FROM DeliveryStatus WHERE Id = {createdDeliveryStatusId};");
                        }
                        else
                        {
                            var listTable = provider.GetAllTableDocuments("tmpdocumentstables", createdDeliveryBoard, false);

                            if (listTable.Count == 0)
                            {
                                _currentDb.ExecuteCommand($@"DELETE FROM DeliveryStatus WHERE Id = {createdDeliveryStatusId};");
                            }
                        }

                        Log.Write("[DELIVERY] - UpdateDeliveryStatusError! - " + e.Message);
                        // After a rollback, entry restarts on the client tab with the
                        // dontShowQuestionNewOrder flag set.
                        dontShowQuestionNewOrder = true;
                        ClearTabs();
                        ChangeTab(Tabs.CLIENT);
                        return;
                    }

                    LoadDeliveryStatusGrid(null, null);
                    // The printed status is the one UpdateDeliveryStatus stored in DeliveryHelper.
                    // Passing true makes PrintScontaOrder ask before printing.
                    PrintScontaOrder(DeliveryHelper.Get().CurrentDeliveryStatusBE, DeliveryHelper.Get().CurrentAddress, true);

                    ClearTabs();
                    ChangeTab(Tabs.LIST);

                }
                else
                {
                    Log.Write("[Delivery-SendOrderToProduction]: Erro no SendOrderToProduction, MESA: " + DeliveryHelper.Get().CurrentDeliveryBoard.ToString());
                    // A null document means the send failed. The pending -1 items, the status rows
                    // for this board and this terminal's body rows for the board are deleted.
                    _currentDb.ExecuteCommand("DELETE FROM DeliveryItem WHERE DeliveryStatusId = -1;");
                    _currentDb.ExecuteCommand("DELETE FROM DeliveryStatus WHERE BoardNumber = " + DeliveryHelper.Get().CurrentDeliveryBoard.ToString() + ";");
                    _currentDb.ExecuteCommand("DELETE FROM tmpdocumentsbodys" + IniFile.Terminal.ToString() + "  WHERE SaleZoneAreaObjectId = " + DeliveryHelper.Get().CurrentDeliveryBoard.ToString() + ";");

                    // The list is restored from the clone taken before sending, so the user can
                    // retry. Each product is logged.
                    listT2Products = listToCheck.Select(item => item.Clone()).ToList();
                    foreach (var prod in listToCheck)
                    {
                        Log.Write($@"[Delivery-SendOrderToProduction]: KEYID: {prod.ItemKeyId}, PRODUTO: {prod.Description}");
                    }
                    MessageDG.ShowError(this, Language.Translate(42554), Language.Translate(42558));
                    return;
                }
            }
            catch (Exception e)
            {
                // Unexpected exceptions only show the message and are logged. Any database rows
                // written before the exception are not deleted here.
                MessageDG.ShowError(Language.Translate(42554), Language.Translate(42559, new string[1] { e.Message }));
                Log.Write("[Delivery-SendOrderToProduction]: " + e);
            }
        }

        private bool PrintScontaOrder(DeliveryStatusBE dstatus, EntityAddress custAddress = null, bool verify = true)
        {
            try
            {
                // Printing is allowed only for orders in the CREATED, CONFIRMED or WAITING state.
                // Any other state returns false without asking.
                if (dstatus.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.CREATED)
                    || dstatus.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.CONFIRMED)
                    || dstatus.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.WAITING))
                {
                    // Passing verify as false skips the confirmation question.
                    if (!verify || (MessageDG.ShowQuestionYesNo(this, Language.Translate(20227), Language.Translate(20232)) == MessageDG.MessageResponse.Yes))
                    {
                        // Orders that are not deliveries print with no address. For a delivery
                        // with no address passed in, a non-negative CustomerAddressId is looked up
                        // in the global customer list by CustomerKeyId, and a negative one in the
                        // current customer's addresses.
                        if (dstatus.IsDelivery == 0)
                        {
                            custAddress = null;
                        }
                        else if (custAddress == null)
                        {

                            if (dstatus.CustomerAddressId >= 0)
                                custAddress = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == dstatus.CustomerKeyId)?.AllAddressList?.FirstOrDefault(x => x.Id == dstatus.CustomerAddressId);
                            else if (DeliveryHelper.Get().CurrentCustomer != null)
                                custAddress = DeliveryHelper.Get().CurrentCustomer.AllAddressList.FirstOrDefault(x => x.Id == dstatus.CustomerAddressId);
                        }
                        var deliveryPrinter = DeliveryPrintBE.FromDeliveryStatus(dstatus, custAddress);
                        PrintSCONTA(dstatus.DeliveryTaxValue, dstatus.BoardNumber, dstatus.EmployeeId, dstatus.TerminalId, deliveryPrinter);
                        // Returns true only after a print was started. Errors are shown and
                        // logged, and false is returned.
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), e.Message);
                Log.Write(e);
                return false;
            }
        }

        private void PrintSCONTA(decimal deliveryTax, int boardId, int userId, int terminalId, DeliveryPrintBE deliveryPrinter)
        {
            // Service tax calculation is switched on for the print, and the delivery tax is passed
            // in as the service tax price. The finally block restores the previous calculation
            // flag and resets the price to 0 even if SCONTA throws.
            var lastServiceTax = GlobalVars.GlobalCalculateServiceTax;
            GlobalVars.GlobalCalculateServiceTax = true;
            GlobalVars.GlobalServiceTaxPrice = deliveryTax;
            try
            {
                ItemsSelectionWT.GetInstance().SCONTA(_currentDb, boardId, userId, true, terminalId, deliveryPrinter);
            }
            finally
            {
                GlobalVars.GlobalCalculateServiceTax = lastServiceTax;
                GlobalVars.GlobalServiceTaxPrice = 0;
            }
        }

        private bool ValidateEditMode()
        {
            bool returnValue = true;

            // Edit mode needs a loaded status object to update. Without one, the send is stopped
            // and the error is shown.
            if (DeliveryHelper.Get().EditOrder == true &&
                    DeliveryHelper.Get().CurrentDeliveryStatusBE == null)
            {
                MessageDG.ShowError(this, Language.Translate(42560), Language.Translate(42561));
                returnValue = false;
            }

            return returnValue;
        }

        private DeliveryStatusBE CreateDeliveryStatusPreOrder()
        {
            var deliveryHelper = DeliveryHelper.Get();
            DeliveryStatusBE deliveryStatus;

            // An edited order reuses the loaded status object and copies its id, number and board
            // into DeliveryHelper. Changes below are therefore made to that same object.
            if (deliveryHelper.EditOrder)
            {
                deliveryHelper.CurrentDeliveryStatusId = deliveryHelper.CurrentDeliveryStatusBE.Id;
                deliveryHelper.CurrentDeliveryNumber = deliveryHelper.CurrentDeliveryStatusBE.DocOrderNumber;
                deliveryHelper.CurrentDeliveryBoard = deliveryHelper.CurrentDeliveryStatusBE.BoardNumber;
                deliveryStatus = deliveryHelper.CurrentDeliveryStatusBE;
            }
            else
            {
                int createdDeliveryStatusId;
                int createdDeliveryNumber;
                int createdDeliveryBoard;

                // A new order gets its status id, order number and board from the provider, and
                // DeliveryHelper is updated before the object is built.
                _deliveryProvider.CreateNewOrder(out createdDeliveryStatusId, out createdDeliveryNumber, out createdDeliveryBoard);

                deliveryHelper.CurrentDeliveryStatusId = createdDeliveryStatusId;
                deliveryHelper.CurrentDeliveryNumber = createdDeliveryNumber;
                deliveryHelper.CurrentDeliveryBoard = createdDeliveryBoard;

                deliveryStatus = new DeliveryStatusBE
                {
                    Id = createdDeliveryStatusId,
                    BoardNumber = createdDeliveryBoard,
                    DocOrderNumber = createdDeliveryNumber,
                    OrderDate = uscClient.OrderDeliveryDate,
                    SessionDate = DateTimeDelivery
                };
                // IsScheduleOrder is given the partly built status, so it only sees the id, board,
                // number and the two dates.
                deliveryStatus.IsSchedule = IsScheduleOrder(deliveryStatus);
            }

            deliveryStatus.IsDelivery = Convert.ToInt32(DeliveryTabPaymentHelper.Get().IsDelivery);
            deliveryStatus.IsDeliveryTax = Convert.ToInt32(DeliveryTabPaymentHelper.Get().UseTaxes);
            deliveryStatus.IsCustomerVat = Convert.ToInt32(DeliveryTabPaymentHelper.Get().UseVat);
            deliveryStatus.IsDiscountValue = DeliveryTabPaymentHelper.Get().IsDiscountValue;
            deliveryStatus.EmployeeId = deliveryHelper.NumberEmployeeUser;
            deliveryStatus.EmployeeName = GlobalVars.GlobalListEmployee.Find(l => l.Id == deliveryHelper.NumberEmployeeUser).Name;
            deliveryStatus.IsSelectedDH = false;
            deliveryStatus.TerminalId = IniFile.Terminal;
            deliveryStatus.DocNumber = 0;
            deliveryStatus.DocSerie = 0;
            deliveryStatus.DocType = 0;
            deliveryStatus.CustomerKeyId = deliveryHelper.CurrentCustomer.KeyId;

            // Take-away details, when present, override the name and phone. Otherwise the phone
            // entry text and the current customer's name are used.
            if (DeliveryTabClientHelper.Get().TakeAwayInfo != null)
            {
                deliveryStatus.CustomerName = DeliveryTabClientHelper.Get().TakeAwayInfo.Name;
                deliveryStatus.CustomerPhone = DeliveryTabClientHelper.Get().TakeAwayInfo.Phone;
            }
            else
            {
                deliveryStatus.CustomerPhone = uscClient.entryT1Phone.Text;
                deliveryStatus.CustomerName = deliveryHelper.CurrentCustomer.Name;
            }
            deliveryStatus.CustomerAddressId = deliveryHelper.CurrentAddress.Id;
            deliveryStatus.CustomerAddress = deliveryHelper.CurrentAddress.ToString();
            deliveryStatus.CustomerObs = deliveryHelper.CurrentCustomer.Obs;
            deliveryStatus.CustomerVat = DeliveryTabPaymentHelper.Get().Cpf;
            deliveryStatus.DeliveryTaxId = deliveryHelper.CurrentAddress.DeliveryRegionId;
            deliveryStatus.SubtotalValue = DeliveryTabPaymentHelper.Get().Subtotal;
            deliveryStatus.DeliveryTaxValue = DeliveryTabPaymentHelper.Get().DeliveryTax;
            deliveryStatus.LineDiscountsValue = DeliveryTabPaymentHelper.Get().LineDiscountsValue;
            deliveryStatus.DiscountValue = DeliveryTabPaymentHelper.Get().Discount;
            deliveryStatus.TotalValue = DeliveryTabPaymentHelper.Get().Total;
            // The payment list from the payment helper is reduced to a single type id and value by
            // GetPaymentTypeId and GetPaymentTypeValue.
            deliveryStatus.PaymentTypeId = GetPaymentTypeId(DeliveryTabPaymentHelper.Get().ListPayment);
            deliveryStatus.PaymentTypeValue = GetPaymentTypeValue(DeliveryTabPaymentHelper.Get().ListPayment);
            deliveryStatus.PaymentObs = DeliveryTabPaymentHelper.Get().Observation;
            deliveryStatus.ExchangeValue = DeliveryTabPaymentHelper.Get().Exchange;
            deliveryStatus.RepiqueValue = DeliveryTabPaymentHelper.Get().Repique;

            // Delivery orders start as CREATED, other orders as WAITING. Both states are ones
            // PrintScontaOrder accepts for printing.
            if (deliveryStatus.IsDelivery == 1)
            {
                deliveryStatus.DeliveryStatus = Convert.ToInt32(RalnoRa.Utils.DeliveryOrderStatus.CREATED);
            }
            else
            {
                deliveryStatus.DeliveryStatus = Convert.ToInt32(RalnoRa.Utils.DeliveryOrderStatus.WAITING);
            }

            return deliveryStatus;
        }

        private void UpdateDeliveryStatus(DocumentBodyBE docCreated, DeliveryStatusBE deliveryStatus)
        {
            var deliveryHelper = DeliveryHelper.Get();

            // The status is stored in DeliveryHelper before the update, so the caller's print
            // afterwards uses this object.
            deliveryHelper.CurrentDeliveryStatusBE = deliveryStatus;
            _deliveryProvider.Update(deliveryHelper.CurrentDeliveryStatusBE, docCreated.OrderNumber);
        }

        private DocumentBodyBE SendOrderToTable(DeliveryStatusBE deliveryStatus)
        {
            var menuComp = new MenuCompositionBE();

            int boardId = deliveryStatus.BoardNumber;
            // The board number is published to GlobalVars before the item lists are prepared.
            GlobalVars.GlobalBoardNumber = boardId;

            try
            {
                var provider = new SalesDocumentProvider(_currentDb);

                // Both prepare calls share the same menuComp instance. Items are sent only when at
                // least one list is non-empty.
                var listStructToSend = PrepareListToSend(menuComp, boardId);
                var listStrutToCancelOrNew = PrepareListToCancelOrNew(menuComp, boardId);
                var listAll = new System.Collections.Generic.List<DeliveryItemBE>();

                listAll.AddRange(listStructToSend);
                listAll.AddRange(listStrutToCancelOrNew);

                DeliveryPrintBE deliveryForPrint = PrepareToPrint(deliveryStatus);

                if (listAll.Count > 0)
                {
                    _deliveryProvider.Update(deliveryStatus);
                    ItemsSelectionWT.GetInstance().ENVIA(_currentDb, boardId, DeliveryHelper.Get().NumberEmployeeUser, false, true, IniFile.Terminal, deliveryForPrint);
                    // The document controller's lists and variables are cleared after ENVIA.
                    ItemsSelectionWT.GetInstance().documentController.ClearListsAndVars();
                }

                var bodyRetail = new DocumentBodyBO(_currentDb);
                int key = bodyRetail.GetLastDocumentId("TmpDocumentsTables", boardId);
                // With no table document for the board: if items were due to be sent, null is
                // returned to mark failure. If nothing was sent, an empty DocumentBodyBE is
                // returned so the caller proceeds as on success.
                if (key == 0)
                {
                    if (listStructToSend.Count > 0)
                        return null;
                    return new DocumentBodyBE();
                }
                return provider.DocumentBodySelect(key, "TmpDocumentsTables");
            }
            catch (Exception e)
            {
                Log.Write($"[Delivery] SendOrderToTable, erro: {e.Message}");
                // Exceptions are logged and returned as null, so SendOrderToProduction runs its
                // not-created cleanup.
                return null;
            }
        }
    }
}
