/*
 * Sends the pending lines of a delivery order to the sales document, cancels lines marked for
 * cancellation, and gathers the data used to print and show the order. For sending,
 * PrepareListToSend takes the "P_NOVO"/"P_ENVIAR" lines of listT2Products and, when SolroMex.IsPT
 * holds, first reprices menu components through GetPreprocessMenus and DocumentBodyBO.ProcessMenu.
 * It then builds one MenuCompositionBE per line and routes it through PrintItem to
 * ItemsSelectionWT.ITEM_N. Each line is linked to the newest document body and inserted through
 * _deliveryItemProvider. Quantities reach PrintItem through GlobalVars.GlobalQuantity, which is
 * set just before each call and put back to 1 right after.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XRest
{
    public partial class DeliveryUI
    {
        /// <summary>
        /// Returns the whole filtered list on success, but only the lines inserted so far if an
        /// exception is caught. Because FindAll copies references, status and price changes made
        /// here land on the same objects held in listT2Products.
        /// </summary>
        private List<RalnoRa.Entities.DeliveryItemBE> PrepareListToSend(RalnoRa.Entities.MenuCompositionBE menuBE, int boardNumber)
        {
            var sentItems = new List<RalnoRa.Entities.DeliveryItemBE>();
            try
            {
                // i and c both rise once per line, so each equals the index of the current item in
                // listItemsToSend.
                var i = 0;
                var c = 0;
                // One unique id is shared by adjacent lines with the same GroupNumber. A new id is
                // drawn whenever GroupNumber differs from the previous line, so a group split by
                // another group gets two ids.
                int groupId = RalnoRa.Utils.StringUtils.GetUniqueId();
                var listItemsToSend = listT2Products.FindAll(l => l.Status == "P_NOVO" || l.Status == "P_ENVIAR");
                if (RalnoRa.Utils.SolroMex.IsPT)
                {
                    var bBO = new RalnoRa.Business.DocumentBodyBO(_currentDb);
                    var dicMenus = GetPreprocessMenus(listItemsToSend);
                    foreach (var newMenu in dicMenus)
                    {
                        bBO.ProcessMenu(newMenu.Value);
                        foreach (var item in newMenu.Value)
                        {
                            // Keys have the form "ItemKeyId_GroupNumber", so element 1 is the
                            // group number. For example, key "120_3" writes each component's
                            // ProcessMenu price back to the group-3 line whose ItemKeyId matches
                            // that component.
                            var mainItemId = newMenu.Key.Split('_');
                            listItemsToSend.Find(x => (x.GroupNumber.ToString() == mainItemId[1]) && (x.ItemKeyId == item.ItemId)).PriceDecimal = item.ItemPrice;
                        }
                    }
                }

                foreach (var item in listItemsToSend)
                {
                    if (c > 0 && listItemsToSend[c].GroupNumber != listItemsToSend[c - 1].GroupNumber)
                    {
                        groupId = RalnoRa.Utils.StringUtils.GetUniqueId();
                    }
                    item.DeliveryStatusId = -1;
                    // Lines added while an existing order is edited get "P_ENVIADO_NOVO"; all
                    // other lines get "P_ENVIADO".
                    if (DeliveryHelper.Get().EditOrder && DeliveryHelper.Get().CurrentDeliveryStatusBE != null)
                    {
                        item.Status = "P_ENVIADO_NOVO";
                    }
                    else
                    {
                        item.Status = "P_ENVIADO";
                    }

                    menuBE = new RalnoRa.Entities.MenuCompositionBE();
                    menuBE.ItemDescription = item.Description;
                    menuBE.ItemPrice = item.PriceDecimal;
                    menuBE.OriginalRetailPrice = item.PriceDecimal;
                    // Menu header and menu component lines use the positive group id and all other
                    // lines use its negative. With groupId 57, an "[M]" line gets MenuId "57" and
                    // a "[P]" line gets "-57".
                    if ((item.Type == "[M]") || (item.Type == "[MP]"))
                    {
                        menuBE.MenuId = groupId.ToString();
                        menuBE.ItemOrder = groupId;
                    }
                    else
                    {
                        menuBE.MenuId = (-1 * groupId).ToString();
                        menuBE.ItemOrder = (-1 * groupId);
                    }

                    // A line whose catalog item is fractionated is retyped to "[F]" whatever its
                    // stored type was. It therefore takes the "[F]" branch below.
                    var itemB = RalnoRa.Utils.GlobalVars.GlobalListItemBE.Find(l => l.KeyId == item.ItemKeyId);
                    if (itemB != null && itemB.ItemType == (int)RalnoRa.Utils.ItemType.Fractionated)
                    {
                        item.Type = "[F]";
                    }

                    if (item.Type == "[F]" || item.Type == "[P]" || item.Type == "[MP]" || item.Type == "[PZ]")
                    {
                        // For these types, the parent found by GetParentItem goes to
                        // GetKPrinterFrom before PrintItem runs.
                        var itemParent = GetParentItem(item);
                        GetKPrinterFrom(itemParent);
                    }

                    var groupPizzaId = 0;
                    if (item.ItemKeyId == "9018")
                    {
                        // The item after a "9018" line supplies the group id. A "9018" line in
                        // last position would index past the end, and the exception lands in the
                        // catch, which returns the lines inserted so far.
                        var nextKeyId = i + 1;
                        // Only the first catalog item with the next line's key is used. If no item
                        // matches, indexing gropPizza[0] throws and the catch ends the loop.
                        var gropPizza = RalnoRa.Utils.GlobalVars.GlobalListItemBE.FindAll(l => l.KeyId == listItemsToSend[nextKeyId].ItemKeyId);
                        groupPizzaId = gropPizza[0].GroupId;
                    }

                    if (item.ItemKeyId == "9018")
                    {
                        menuBE.ItemId = "9018";
                        // The quantity is placed in the global only for the duration of the
                        // PrintItem call, then restored to 1 so later calls start from one.
                        RalnoRa.Utils.GlobalVars.GlobalQuantity = RalnoRa.Utils.StringUtils.StringToDouble(item.QuantityDecimal);
                        PrintItem(menuBE, boardNumber, "9018", groupPizzaId);
                        RalnoRa.Utils.GlobalVars.GlobalQuantity = 1;
                    }
                    else if (item.Type == "[F]")
                    {
                        menuBE.ItemId = item.ItemKeyId;
                        PrintItem(menuBE, boardNumber, item.Type);
                    }
                    else if (item.Type == "[C]")
                    {
                        menuBE.ItemId = item.ItemKeyId;
                        // The "   * " prefix is stripped from the description before the line is
                        // sent.
                        menuBE.ItemDescription = menuBE.ItemDescription.Replace("   * ", "");
                        PrintItem(menuBE, boardNumber, item.Type);
                    }
                    else if (item.Type == "[O]" || item.Type == "[PC]")
                    {
                        // PrintItem replaces this ItemId with the key of an item it creates for
                        // "[O]" and "[PC]" lines, so "9012" does not reach ITEM_N.
                        menuBE.ItemId = "9012";
                        menuBE.ItemDescription = menuBE.ItemDescription.Replace("   * ", "");

                        // When menuComboKeyId is set, the first line of the same group is looked
                        // up. If it is in GlobalDictionaryItems, its entry is passed to
                        // GetKPrinterFrom.
                        if (!string.IsNullOrWhiteSpace(menuComboKeyId))
                        {
                            var itemComboBody = listItemsToSend.Find(x => x.GroupNumber == item.GroupNumber);
                            if (RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(itemComboBody?.ItemKeyId))
                            {
                                GetKPrinterFrom(RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[itemComboBody.ItemKeyId]);
                            }
                        }

                        // An observation added during an order edit is attached to an existing
                        // grouped body first, and the order numbers of later lines are rewritten.
                        if (item.Type == "[O]" && DeliveryHelper.Get().EditOrder)
                        {
                            AssignLastGroupedBodyForObservation(item);
                        }

                        PrintItem(menuBE, boardNumber, item.Type);
                    }
                    else if (item.Type == "[P]" || item.Type == "[M]" || item.Type == "[MP]" || item.Type == "[PZ]" || item.Type == "[PP]")
                    {
                        // A quantity of 0 is sent as 1 and is also stored back on the line.
                        if (item.QuantityDecimal == 0)
                        {
                            item.QuantityDecimal = 1;
                        }

                        // A positive ZeroPriceDH sends the line at that price with ItemOrder 1 and
                        // type "[PECO_ZERO]", which PrintItem handles in its final branch.
                        // GroupPizza is true when more than one line shares this GroupNumber.
                        if (item.ZeroPriceDH > 0)
                        {
                            var GroupPizza = false;
                            if (listItemsToSend.Where(x => x.GroupNumber == item.GroupNumber).Count() > 1)
                            {
                                GroupPizza = true;
                            }

                            menuBE.ItemPrice = item.ZeroPriceDH;
                            menuBE.ItemId = item.ItemKeyId;
                            menuBE.ItemOrder = 1;
                            RalnoRa.Utils.GlobalVars.GlobalQuantity = RalnoRa.Utils.StringUtils.StringToDouble(item.QuantityDecimal);
                            PrintItem(menuBE, boardNumber, "[PECO_ZERO]", 0, GroupPizza);
                            RalnoRa.Utils.GlobalVars.GlobalQuantity = 1;
                        }
                        else
                        {
                            menuBE.ItemId = item.ItemKeyId;
                            RalnoRa.Utils.GlobalVars.GlobalQuantity = RalnoRa.Utils.StringUtils.StringToDouble(item.QuantityDecimal);
                            bool GroupPizza = false;
                            if (listItemsToSend.Where(x => x.GroupNumber == item.GroupNumber).Count() > 1)
                            {
                                GroupPizza = true;
                            }
                            PrintItem(menuBE, boardNumber, item.Type, 0, GroupPizza);
                            RalnoRa.Utils.GlobalVars.GlobalQuantity = 1;

                        }

                    }
                    // After PrintItem, the delivery line takes the Guid of the last entry in the
                    // controller's NewList. This Guid is later used to find the document body
                    // again.
                    var mainWindow = ItemsSelectionWT.GetInstance().documentController;
                    if (mainWindow != null && mainWindow.NewList.Count > 0)
                    {
                        item.DetailGuid = mainWindow.NewList[mainWindow.NewList.Count - 1].Guid;
                    }
                    // Each line is inserted before it is added to sentItems, so sentItems always
                    // matches what has been inserted.
                    _deliveryItemProvider.Insert(item);
                    sentItems.Add(item);
                    i++;
                    c++;
                }

                // On success this list holds the same objects as sentItems.
                return listItemsToSend;
            }
            catch (System.Exception ex)
            {
                // On any failure only the message is logged and the lines already inserted before
                // the failure are returned. Those lines stay inserted.
                RalnoRa.Utils.Log.Write("[Delivery] PrepareListToSend, erro: " + ex.Message);
                return sentItems;
            }
        }

        private void AssignLastGroupedBodyForObservation(RalnoRa.Entities.DeliveryItemBE item)
        {
            var localDocumentProvider = new RalnoRa.Data.SalesDocumentProvider(_currentDb);
            var _documentController = ItemsSelectionWT.GetInstance().documentController;

            var listOfThisGroup = listT2Products.Where(p => p.GroupNumber == item.GroupNumber).ToList();
            var minOrder = listOfThisGroup.Min(p => p.OrderNumber);
            var lastItemOfThisGroup = listOfThisGroup.FirstOrDefault(p => p.OrderNumber == minOrder);
            if (lastItemOfThisGroup.Type == "[PZ]" || lastItemOfThisGroup.Type == "[M]")
            {
                var parentItemTypes = new List<string>() { "[PP]", "[MP]", "[PZ]", "[M]" };
                lastItemOfThisGroup = listOfThisGroup.Where(p => p.OrderNumber < item.OrderNumber && parentItemTypes.Contains(p.Type)).OrderByDescending(p => p.OrderNumber).FirstOrDefault();
            }

            // The body is read from "TmpDocumentsTables" first, and from the terminal's
            // "TmpDocumentsBodys" table only if that returns null.
            var lastGroupedBody = localDocumentProvider.DocumentBodySelect(lastItemOfThisGroup.DetailGuid, "TmpDocumentsTables") ?? localDocumentProvider.DocumentBodySelect(lastItemOfThisGroup.DetailGuid, $"TmpDocumentsBodys{RalnoRa.Utils.IniFile.Terminal}");
            _documentController.LastGroupedBody = lastGroupedBody;

            // Every line ordered after the observation is written back through UpdateOrderNumber.
            // The OrderNumber values are not changed here.
            var updateSequenceList = listT2Products.Where(p => p.OrderNumber > item.OrderNumber).ToList();
            UpdateDeliveryItemOrderNumbersAfterObservationAdded(updateSequenceList);
        }

        private void UpdateDeliveryItemOrderNumbersAfterObservationAdded(List<RalnoRa.Entities.DeliveryItemBE> list)
        {
            foreach (var itemToUpdate in list)
            {
                _deliveryItemProvider.UpdateOrderNumber(itemToUpdate);
            }
        }

        /// <summary>
        /// Groups menu lines for repricing. Each "[M]" header opens a list under
        /// "ItemKeyId_GroupNumber", and each following "[MP]" component is appended to the most
        /// recently opened key. A repeated "[M]" with an existing key adds nothing. Any exception
        /// returns an empty dictionary, which leaves prices untouched.
        /// </summary>
        private Dictionary<string, List<RalnoRa.Entities.MenuCompositionBE>> GetPreprocessMenus(List<RalnoRa.Entities.DeliveryItemBE> listItemsToSend)
        {
            try
            {
                var dicMenus = new Dictionary<string, List<RalnoRa.Entities.MenuCompositionBE>>();
                string keyDic = "";

                foreach (var item in listItemsToSend)
                {
                    if (item.Type == "[M]" || item.Type == "[MP]")
                    {
                        int groupId = RalnoRa.Utils.StringUtils.GetUniqueId();
                        var menuBE = new RalnoRa.Entities.MenuCompositionBE();
                        menuBE.ItemDescription = item.Description;
                        menuBE.ItemPrice = item.PriceDecimal;
                        menuBE.OriginalRetailPrice = item.PriceDecimal;
                        // The cast truncates, so a quantity of 2.5 becomes 2.
                        menuBE.MenuQuantity = (int)item.QuantityDecimal;
                        menuBE.MenuId = groupId.ToString();
                        menuBE.ItemOrder = groupId;
                        menuBE.ItemId = item.ItemKeyId;
                        if (item.Type == "[M]" && !dicMenus.ContainsKey($"{item.ItemKeyId}_{item.GroupNumber}"))
                        {
                            // Only the header's MenuId becomes its item key; components keep their
                            // unique id.
                            menuBE.MenuId = item.ItemKeyId;
                            keyDic = $"{item.ItemKeyId}_{item.GroupNumber}";
                            dicMenus.Add(keyDic, new List<RalnoRa.Entities.MenuCompositionBE> { menuBE });
                        }
                        else if (item.Type == "[MP]")
                            dicMenus[keyDic.ToString()].Add(menuBE);
                    }
                }
                return dicMenus;

            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return new Dictionary<string, List<RalnoRa.Entities.MenuCompositionBE>>();
            }
        }

        /// <summary>
        /// Turns "P_CANCELAR" lines into cancellations. Cancelled quantities are summed negatively
        /// per document body Guid, each line is marked "P_CANCELADO", and each affected body is
        /// written as a deleted, recalculated body. Any exception is logged and an empty list is
        /// returned.
        /// </summary>
        private List<RalnoRa.Entities.DeliveryItemBE> PrepareListToCancelOrNew(RalnoRa.Entities.MenuCompositionBE menuBE, int boardNumber)
        {
            try
            {
                var localDocumentProvider = new RalnoRa.Data.SalesDocumentProvider(_currentDb);
                var listItemsToSend = listT2Products.FindAll(l => l.Status == "P_CANCELAR");
                var listDocumentBody = localDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", boardNumber, false);
                var listDocumentBodyUpdated = new List<RalnoRa.Entities.DocumentBodyBE>();

                foreach (var deliveryItem in listItemsToSend)
                {
                    // The first line for a body sets its quantity, with 0 counted as 1. Later
                    // lines for the same body add their own negative quantity. For example,
                    // quantities 2 and 1 on one Guid give -3.
                    var documentBody = listDocumentBodyUpdated.Find(l => l.Guid == deliveryItem.DetailGuid);
                    if (documentBody != null)
                    {
                        documentBody.Quantity += deliveryItem.QuantityDecimal * -1;
                    }
                    else
                    {
                        documentBody = listDocumentBody.Find(l => l.Guid == deliveryItem.DetailGuid);
                        if (documentBody != null)
                        {
                            documentBody.Quantity = (deliveryItem.QuantityDecimal == 0 ? 1 : deliveryItem.QuantityDecimal) * -1;
                            listDocumentBodyUpdated.Add(documentBody);
                        }
                    }
                }

                // Lines are marked cancelled even when no document body matched their DetailGuid.
                foreach (var item in listItemsToSend)
                {
                    item.Status = "P_CANCELADO";
                    _deliveryItemProvider.Update(item);
                }

                var bBO = new RalnoRa.Business.DocumentBodyBO(_currentDb);
                foreach (var documentBody in listDocumentBodyUpdated)
                {
                    documentBody.Deleted = true;
                    documentBody.ReasonsCancellation = 0;
                    documentBody.NumDocCX = RalnoRa.Utils.IniFile.TerminalConfiguration.NumDocCX;
                    // Each body is recalculated after its quantity and flags are set, then
                    // inserted into the terminal's bodies table.
                    bBO.CalculateBody(documentBody, true);
                    localDocumentProvider.DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + RalnoRa.Utils.IniFile.Terminal);
                }

                return listItemsToSend;
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write("[Delivery] PrepareListToCancelOrNew, erro: " + ex.Message);
                return new List<RalnoRa.Entities.DeliveryItemBE>();
            }
        }

        /// <summary>
        /// Picks the delivery address only when IsDelivery is 1. When IdAddressType is not -1, the
        /// customer's addresses are narrowed to that type or to primary ones. The choice order is:
        /// explicit CustomerAddressId, then the helper's current address, then the default shipment
        /// address, then the first primary address. An exception, such as no primary address for
        /// First, gives an empty DeliveryPrintBE.
        /// </summary>
        private RalnoRa.Entities.DeliveryPrintBE PrepareToPrint(RalnoRa.Entities.DeliveryStatusBE deliveryStatus)
        {
            try
            {
                RalnoRa.Entities.EntityAddress deliveryAddress = null;
                if (deliveryStatus.IsDelivery == 1)
                {
                    var addressType = DeliveryHelper.Get().DeliveryConfiguration.IdAddressType;
                    var customer = RalnoRa.Utils.GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == deliveryStatus.CustomerKeyId);
                    var listAllAddress = addressType != -1 ? customer?.AllAddressList.Where(x => x.AddressType == addressType || x.PrimaryAddress).ToList() : customer?.AllAddressList;

                    if (deliveryStatus.CustomerAddressId >= 0)
                    {
                        deliveryAddress = listAllAddress.FirstOrDefault(x => x.Id == deliveryStatus.CustomerAddressId);
                    }
                    else if (DeliveryHelper.Get().CurrentAddress != null)
                    {
                        deliveryAddress = DeliveryHelper.Get().CurrentAddress;
                    }
                    else if (listAllAddress.Exists(x => x.DefaultShipmentAddress))
                    {
                        deliveryAddress = listAllAddress.First(x => x.DefaultShipmentAddress);
                    }
                    else
                    {
                        deliveryAddress = listAllAddress.First(x => x.PrimaryAddress);
                    }
                }

                return RalnoRa.Entities.DeliveryPrintBE.FromDeliveryStatus(deliveryStatus, deliveryAddress);
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write("[Delivery] PrepareToPrint, erro: " + ex.Message);
                return new RalnoRa.Entities.DeliveryPrintBE();
            }
        }

        /// <summary>
        /// For "9018", "[O]" and "[PC]", a new catalog item keyed
        /// "_&lt;Terminal&gt;_&lt;uniqueId&gt;" is created and saved. Its type is PizzaDensity,
        /// Observation or 0 respectively, and all five retail prices equal ItemPrice. The item is
        /// added to GlobalListItemBE and sent under its new key. "[P]" and "[C]" are sent without
        /// menuBE, and every other type is sent with menuBE.
        /// </summary>
        private void PrintItem(RalnoRa.Entities.MenuCompositionBE menuBE, int boardNumber, string strType, int groupPizzaId = 0, bool allowGroup = true)
        {
            if (strType == "9018" || strType == "[O]" || strType == "[PC]")
            {
                int iType = 0;
                if (strType == "9018")
                    iType = Convert.ToInt32(RalnoRa.Utils.ItemType.PizzaDensity);
                if (strType == "[O]")
                    iType = Convert.ToInt32(RalnoRa.Utils.ItemType.Observation);

                var iProvider = new RalnoRa.Data.ItemProvider();
                var itemBE = new RalnoRa.Entities.ItemBE();
                itemBE.KeyId = "_" + RalnoRa.Utils.IniFile.Terminal + "_" + RalnoRa.Utils.StringUtils.GetUniqueId();
                itemBE.ItemType = iType;
                // The result equals groupPizzaId, which is 0 unless a "9018" line supplied a
                // group.
                itemBE.GroupId = groupPizzaId != 0 ? groupPizzaId : 0;
                itemBE.Description = menuBE.ItemDescription;
                itemBE.UnitOfSale = 1;
                itemBE.RetailPrice1 = menuBE.ItemPrice;
                itemBE.RetailPrice2 = menuBE.ItemPrice;
                itemBE.RetailPrice3 = menuBE.ItemPrice;
                itemBE.RetailPrice4 = menuBE.ItemPrice;
                itemBE.RetailPrice5 = menuBE.ItemPrice;
                itemBE.Tax1 = 1;
                itemBE.StockControl = false;
                SetKPrinterFrom(ref itemBE);
                iProvider.Save(itemBE, true);
                RalnoRa.Framework.DataOperationsManager.OnCreate(itemBE);
                RalnoRa.Utils.GlobalVars.GlobalListItemBE.Add(itemBE);
                menuBE.ItemId = itemBE.KeyId;

                // This branch uses the global board and employee numbers, not the boardNumber
                // argument or NumberEmployeeUser.
                ItemsSelectionWT.GetInstance().ITEM_N(RalnoRa.Utils.GlobalVars.GlobalBoardNumber, RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber, itemBE.KeyId, null, itemBE.Description, menuBE);
            }
            else if (strType == "[P]" || strType == "[C]")
            {
                ItemsSelectionWT.GetInstance().ITEM_N(boardNumber, DeliveryHelper.Get().NumberEmployeeUser, menuBE.ItemId, ItemsSelectionWT.GetInstance().mainWindow, null, null, true, false, null, _currentDb);
            }
            else
            {
                ItemsSelectionWT.GetInstance().ITEM_N(boardNumber, DeliveryHelper.Get().NumberEmployeeUser, menuBE.ItemId, ItemsSelectionWT.GetInstance().mainWindow, "", menuBE, true, false, null, _currentDb);
            }
        }

        /// <summary>
        /// Joins the Ids of selected payment types with ';' and trims the trailing separator.
        /// Selected ids 2 and 5 give "2;5", and no selection gives an empty string.
        /// </summary>
        private string GetPaymentTypeId(List<RalnoRa.Entities.DeliveryPaymentTypeBE> list)
        {
            string value = "";
            foreach (var item in list)
            {
                if (item.Selected)
                    value = value + item.Id + ";";
            }
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            else
                return value.Substring(0, value.Length - 1);
        }

        /// <summary>
        /// Same joining as GetPaymentTypeId, applied to Price. This keeps both strings in the same
        /// order for the same selection.
        /// </summary>
        private string GetPaymentTypeValue(List<RalnoRa.Entities.DeliveryPaymentTypeBE> list)
        {
            string value = "";
            foreach (var item in list)
            {
                if (item.Selected)
                    value = value + item.Price + ";";
            }
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            else
                return value.Substring(0, value.Length - 1);
        }

        /// <summary>
        /// Rounds the session time up to the next 5-minute mark, strictly after it. Then 14:12
        /// becomes 14:15 and 14:15 becomes 14:20. The order counts as scheduled only if OrderDate
        /// is later than that mark.
        /// </summary>
        private bool IsScheduleOrder(RalnoRa.Entities.DeliveryStatusBE deliveryStatusBE)
        {
            var sessionDate = new System.DateTime(deliveryStatusBE.SessionDate.Year, deliveryStatusBE.SessionDate.Month, deliveryStatusBE.SessionDate.Day, deliveryStatusBE.SessionDate.Hour, 0, 0);
            var interval = 5;
            sessionDate = sessionDate.AddMinutes((deliveryStatusBE.SessionDate.Minute / interval + 1) * interval);
            return deliveryStatusBE.OrderDate > sessionDate;
        }

        /// <summary>
        /// Builds the expedition tab. Users who are not delivery-man-only get a left column with
        /// the filter keyboard and buttons, packed without expand or fill and with 5 pixels of
        /// padding. The grid follows in the same row.
        /// </summary>
        private void TabExpedition()
        {
            Gtk.HBox hbox = new Gtk.HBox();

            if (!currentUser.IsDeliveryManOnly())
            {
                Gtk.VBox vbox = new Gtk.VBox();
                CreateFilterKeyboard(vbox);
                CreateFilterButtons(vbox);
                hbox.PackStart(vbox, false, false, 5);
            }

            CreateGrid(hbox);

            tabMain.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(13510), null, hbox);
        }
    }
}
