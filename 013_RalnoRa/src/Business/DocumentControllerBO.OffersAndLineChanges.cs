/*
 * Decides whether an item added at a table falls under a configured offer, and applies price,
 * quantity, observation and discount edits to lines already listed. ValidateOffer narrows the
 * offers in GlobalVars.GlobalListOfferBE with GetOfferList, gets table counts for each candidate
 * from GetPluQuantities, and reports FinalValue and FinalQuantity through out parameters. The edit
 * methods find the affected lines in _groupedList or in a line's ChildList and recalculate them.
 * They choose the table to write by membership in _newList: the terminal's TmpDocumentsBodys table
 * for new lines, and TmpDocumentsTables (sometimes together with the terminal table) for the rest.
 * ChangeBodyQuantity, LineDiscount and Clear raise OnListChanged when done, and the two
 * board-quantity queries only delegate to ItemStockProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.License;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
    {
        /// <summary>
        /// Verifica as ofertas de acordo com o tipo dos mesmos, 
        /// - Offer.Type = 0 (Qualquer pedido na mesa(pausados ou não) e para partilhar ou não) Verifica o total de pedidos e a faixa contemplada; e entrega
        /// - Offer.Type = 1 (Mesmo PLU do item na mesa(pausado ou não) e para partilhar ou não) Verifica o total de pedidos e a faixa contemplada; e entrega
        /// - Offer.Type = 2 (Mesmo PLU do item no CCF)(Do CCF corrente; vendo pedidos da mesa e também os do documento a ser fechado) Verifica o total de pedidos e a faixa contemplada; e entrega
        /// </summary>
        /// <returns>True entrega os itens as,sim signioca que estão contemplados por ofertas</returns>
        public bool ValidateOffer(ItemBE item, decimal ItemPrice, out decimal FinalValue, decimal ItemQuantity, out decimal FinalQuantity)
        {
            // The offer limits count lines from both the original list and the current list, so
            // units already on the table and units being ordered now are counted together.
            var allItemsInTable = GetOriginalList()
                .Concat(GetList())
                .ToList();

            var boardNumber = GlobalVars.GlobalBoardNumber;
            var barId = GlobalVars.GlobalBar;

            var validated = false;
            int sale_atual_quant_on_table = 0;
            // This is the per-unit value tested against the plafond. It starts at the full price
            // and is lowered only when MaxItemValue or the plafond caps the offered part.
            decimal valuePlusCurrentItem = ItemPrice;
            decimal sale_atual_plu_on_list_paid_too = 0;
            // Both outputs start at zero with scale 2 (0.00). They stay zero when no offer
            // applies, and they are reset to zero whenever an offer is rejected below.
            FinalValue = new decimal(0, 0, 0, false, 2);
            FinalQuantity = new decimal(0, 0, 0, false, 2);
            var offerList = new List<XConfigOfferSystemBE>();
            // Offers apply only when SolroMex.XDProgram is XDProg.People. Otherwise the method
            // returns false before any offer is read.
            if (SolroMex.XDProgram != XDProg.People) return false;

            // Items whose key is in ItemBE.Reserved.ReservedItems are never offered.
            if (ItemBE.Reserved.ReservedItems.Contains(item.KeyId))
                return false;

            if (GlobalVars.GlobalListOfferBE == null || GlobalVars.GlobalListOfferBE.Count == 0)
                return validated;

            offerList = GetOfferList(item, boardNumber, barId);

            // Offers are tried in list order. The loop breaks as soon as an offer passes its entry
            // tests, so that single offer decides the result; an offer that fails its entry tests
            // is skipped and the next one is tried.
            foreach (var offer in offerList)
            {
                // A zero plafond means no value limit and is replaced by decimal.MaxValue. The
                // change is made on the offer object itself, which is the same object held in
                // GlobalVars.GlobalListOfferBE, so the checks below never see a zero plafond.
                offer.Plafond = offer.Plafond == decimal.Zero ? decimal.MaxValue : offer.Plafond;

                (sale_atual_quant_on_table, sale_atual_plu_on_list_paid_too) = GetPluQuantities(offer, allItemsInTable, item.KeyId);

                // Type All counts every offered unit on the table, and one more unit must still
                // fit under MaxQuantity. For example, 4 offered units and a maximum of 5 lets the
                // item in, but 5 does not. A Type All offer that fails this test also skips the
                // else-if, which excludes Type All.
                if (offer.Type == OfferType.All && sale_atual_quant_on_table + 1 <= offer.MaxQuantity)
                {
                    // valoratual is the value already given away on the table. Each offered line
                    // adds price × quantity × its discount percent; for example, 2 units at 10.00
                    // with discount "100" add 20.00.
                    var valoratual = allItemsInTable
                            .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                            .Select(a => a.RetailPrice * a.Quantity * (a.Discount.StringToDecimal() / 100))
                            .Sum();

                    // With a per-item cap, the part of the price above MaxItemValue goes to
                    // FinalValue and only the capped part counts toward the plafond. For example,
                    // price 12 and MaxItemValue 8 give FinalValue 4 and valuePlusCurrentItem 8.
                    if (ItemPrice > offer.MaxItemValue && offer.MaxItemValue != decimal.Zero)
                    {
                        FinalValue = ItemPrice - offer.MaxItemValue;
                        valuePlusCurrentItem = ItemPrice - FinalValue;
                    }

                    // When ExcessPlafond is set and the item would pass the plafond, FinalValue
                    // becomes the overflow and replaces any value set by the per-item cap. For
                    // example, 45 already offered, price 10 and plafond 50 give FinalValue 5.
                    if (offer.ExcessPlafond && (valoratual + ItemPrice) > offer.Plafond && offer.Plafond != decimal.Zero)
                    {
                        FinalValue = (valoratual + ItemPrice) - offer.Plafond;
                        // ItemPrice exceeds the overflow only while the plafond still has room
                        // (plafond > valoratual). In that case only the remaining room, 5 in the
                        // example above, counts as the offered value.
                        if (ItemPrice > FinalValue)
                        {
                            valuePlusCurrentItem = ItemPrice - FinalValue;
                        }
                    }

                    // preValidated can only turn false for multi-unit requests; single units rely
                    // on the plafond test in the else branch.
                    var preValidated = true;
                    if (ItemQuantity > 1) 
                    {
                        // For multiple units, at least one unit must fit under the plafond and the
                        // quantity limit. FinalQuantity is still 0 here.
                        if (!(valuePlusCurrentItem * 1.0m + valoratual <= offer.Plafond) || !((decimal)sale_atual_quant_on_table + FinalQuantity + 1 <= offer.MaxQuantity))
                        {
                            preValidated = false;
                        } 
                    }

                    // A multi-unit request that fails the pre-check goes to the else branch, where
                    // only the single-unit plafond test is applied.
                    if (ItemQuantity > 1 && preValidated)
                    {

                        // When all requested units would reach or pass the plafond, the loop
                        // counts how many units fit. It adds units while one more still fits under
                        // the plafond and the table stays under MaxQuantity. For example, 10.00
                        // per unit, 20.00 already offered and plafond 50 give 3 units (10 × 3 + 20
                        // = 50, while a 4th would make 60).
                        if ((valuePlusCurrentItem * ItemQuantity + valoratual) >= offer.Plafond)
                        {
                            FinalQuantity = 0;
                            do
                            {
                                FinalQuantity++;
                                if (!(valuePlusCurrentItem * (FinalQuantity + 1) + valoratual <= offer.Plafond)) break;
                            } while ((decimal)sale_atual_quant_on_table + FinalQuantity + 1 <= offer.MaxQuantity);
                        }
                        else if (ItemQuantity + sale_atual_quant_on_table > offer.MaxQuantity)
                        {
                            // Only the units still left under offer.MaxQuantity are free. For
                            // example, 3 units on the table, 4 requested and a maximum of 5 gives
                            // 5 - 3 = 2.
                            FinalQuantity = offer.MaxQuantity - sale_atual_quant_on_table;
                        }
                    }
                    else
                    {
                        // The offer is rejected, with outputs reset to zero, when the value
                        // already offered plus this unit's offered value passes the plafond.
                        if (valoratual + valuePlusCurrentItem > offer.Plafond)
                        {
                            FinalQuantity = 0;
                            FinalValue = 0;
                            validated = false;
                            break;
                        }
                    }

                    // Reaching here accepts the offer. FinalQuantity stays 0 for single units and
                    // for multi-unit requests that hit neither the plafond nor MaxQuantity.
                    validated = true;
                    break;
                }
                else if (sale_atual_plu_on_list_paid_too + 1 <= offer.MaxQuantity && offer.Type != OfferType.All)
                {
                    // Item and Regist offers trigger on every Number-th unit. For example, with
                    // Number 3 and 2 units already counted, the next unit makes 3 and 3 % 3 == 0.
                    // Multi-unit requests skip this test and are divided by Number below. If
                    // neither condition holds, nothing breaks and the next offer is tried.
                    if ((sale_atual_quant_on_table + 1) % offer.Number == 0 || ItemQuantity > 1)
                    {
                        var valoratual = allItemsInTable
                            .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                            .Select(a => a.RetailPrice * a.Quantity * (a.Discount.StringToDecimal() / 100))
                            .Sum();

                        // The per-item cap and the plafond overflow work the same way as in the
                        // Type All branch.
                        if (ItemPrice > offer.MaxItemValue && offer.MaxItemValue != decimal.Zero)
                        {
                            FinalValue = ItemPrice - offer.MaxItemValue;
                            valuePlusCurrentItem = ItemPrice - FinalValue;
                        }

                        if (offer.ExcessPlafond && (valoratual + ItemPrice) > offer.Plafond && offer.Plafond != decimal.Zero)
                        {
                            FinalValue = (valoratual + ItemPrice) - offer.Plafond;
                            if (ItemPrice > FinalValue)
                            {
                                valuePlusCurrentItem = ItemPrice - FinalValue;
                            }
                        }

                        if (ItemQuantity > 1)
                        {
                            // Multi-unit requests get one offered unit per full Number units; for
                            // example, 7 units with Number 3 give 2.
                            FinalQuantity = Convert.ToInt32(Math.Floor((ItemQuantity / (decimal)offer.Number)));

                            // The offer is rejected if the value of those offered units, added to
                            // the value already offered, passes the plafond.
                            if (valuePlusCurrentItem * FinalQuantity + valoratual > offer.Plafond)
                            {
                                FinalQuantity = 0;
                                FinalValue = 0;
                                validated = false;
                                break;
                            }

                            // For Regist offers the table count is added to the units already
                            // offered. When the total passes MaxQuantity, the expression on the
                            // next line reduces to offer.MaxQuantity.
                            if (FinalQuantity + sale_atual_plu_on_list_paid_too + (offer.Type == OfferType.Regist ? sale_atual_quant_on_table : 0) > offer.MaxQuantity)
                                FinalQuantity = sale_atual_plu_on_list_paid_too + ItemQuantity - (sale_atual_plu_on_list_paid_too + ItemQuantity - offer.MaxQuantity);
                            else if (FinalQuantity == 0)
                            {
                                // Fewer than Number units requested (for example, 2 with Number 3)
                                // give no offered unit, so the offer is rejected.
                                FinalQuantity = 0;
                                FinalValue = 0;
                                validated = false;
                                break;
                            }
                        }
                        else if (valoratual + valuePlusCurrentItem > offer.Plafond)
                        {
                            // A single unit is rejected when it would push the offered value past
                            // the plafond.
                            FinalQuantity = 0;
                            FinalValue = 0;
                            validated = false;
                            break;
                        }

                        validated = true;
                        break;
                    }
                }
            }

            // Returns true only when an offer was accepted. The callers read FinalValue and
            // FinalQuantity, which are zero after a rejection.
            return validated;
        }

        /// <summary>
        /// An offer applies to the item's key, to its group, or to everything when both ItemKeyId
        /// and GroupId are "0". Its SerieId must equal the table's series discount id, or 0 when
        /// the table has none. The item, its group and the bar must not be in the exclusion lists,
        /// MaxQuantity must be positive and the offer must be active. Keys are matched as bracketed
        /// tokens, so "[12]" does not match inside "[123]".
        /// </summary>
        private static List<XConfigOfferSystemBE> GetOfferList(ItemBE item, int boardNumber, int barId)
        {
            var seriesDiscount = TableManager.GetInstance().GetSeriesDiscountForTable(boardNumber);

            return GlobalVars.GlobalListOfferBE.Where(Offer =>
                        (
                            Offer.ItemKeyId.Contains("[" + item.KeyId + "]") ||
                            Offer.GroupId.Contains("[" + item.GroupId.ToString() + "]") ||
                            Offer.GroupId == "0" && Offer.ItemKeyId == "0"
                         )
                        &&
                        Convert.ToInt32(Offer.SerieId) == (seriesDiscount?.Id ?? 0) &&
                         (!Offer.ExcludedItems.Contains("[" + item.KeyId + "]")) &&
                         !Offer.ExcludedGroups.Contains("[" + item.GroupId.ToString() + "]") &&
                         !Offer.ExcludedBars.Contains("[" + barId.ToString() + "]") &&
                         Offer.MaxQuantity > 0 &&
                         Offer.Active
                         ).ToList();
        }


        /// <summary>
        /// Returns two counts that depend on the offer type. Type All gives the offered units on
        /// the table. Type Item gives all units of this item and, second, its offered units. Type
        /// Regist gives all table units, minus excluded groups and items when any are set, and,
        /// second, every offered unit. Any other type gives -1 and 0. Counts cast to int drop
        /// fractions, so 2.5 becomes 2.
        /// </summary>
        private static (int sale_atual_quant_on_table, decimal sale_atual_plu_on_list_paid_too) GetPluQuantities(XConfigOfferSystemBE offer, List<DocumentBodyBE> allItemsInTable, string itemKeyId)
        {
            int sale_atual_quant_on_table = 0;
            decimal sale_atual_plu_on_list_paid_too = 0;

            if (offer.Type == OfferType.All)
            {
                sale_atual_quant_on_table = (int)allItemsInTable
                    .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                     .Select(a => a.Quantity)
                     .Sum();

            }
            else if (offer.Type == OfferType.Item)
            {
                sale_atual_quant_on_table = (int)allItemsInTable
                    .Where(a => a.ItemKeyId == itemKeyId)
                     .Select(a => a.Quantity)
                     .Sum();
                sale_atual_plu_on_list_paid_too = allItemsInTable
                    .Where(a => a.ItemKeyId == itemKeyId && (a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic))
                     .Select(a => a.Quantity)
                     .Sum();
            }
            else if (offer.Type == OfferType.Regist)
            {
                // Exclusion lists that are empty or "0" mean no exclusions, so the unfiltered
                // total is used.
                if ((offer.ExcludedGroups.Length > 0 && offer.ExcludedGroups != "0") || (offer.ExcludedItems.Length > 0 && offer.ExcludedItems != "0"))
                {
                    sale_atual_quant_on_table = (int)allItemsInTable
                              .Where(e => !offer.ExcludedGroups.Contains("[" + e.ItemGroupId.ToString() + "]") && !offer.ExcludedItems.Contains("[" + e.ItemKeyId + "]"))
                              .Select(e => e.Quantity)
                              .Sum();

                    sale_atual_plu_on_list_paid_too = (int)allItemsInTable
                    .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                     .Select(a => a.Quantity)
                     .Sum();
                }
                else
                {
                    sale_atual_quant_on_table = (int)allItemsInTable
                         .Select(a => a.Quantity)
                         .Sum();
                    sale_atual_plu_on_list_paid_too = (int)allItemsInTable
                    .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                     .Select(a => a.Quantity)
                     .Sum();
                }
            }
            else
            {
                sale_atual_quant_on_table = -1;
            }

            return (sale_atual_quant_on_table, sale_atual_plu_on_list_paid_too);
        }

        /// <summary>
        /// Changes bodys price, when changing the price on DocumentDetailsDlg
        /// </summary>
        public void ChangeBodyRetailPrice(DocumentBodyBE body, decimal newRetailPrice)
        {
            // Picks every grouped line that matches the selected one by item key, current price,
            // creating user, bar and sort key. The change therefore applies to each identical line
            // shown as one.
            var filteredItems = _groupedList.Where(o => o.ItemKeyId == body.ItemKeyId && 
                                                        o.RetailPrice == body.RetailPrice && 
                                                        o.CreationUserId == body.CreationUserId &&
                                                        o.Bar == body.Bar &&
                                                        o.SortKey == body.SortKey).ToList();
            var dataProvider = new SalesDocumentProvider(Db.CurrentDatabase);
            DocumentBodyBO docBO = new DocumentBodyBO(Db.CurrentDatabase);

            // Menu lines spread the new price over their menu children and return early, so the
            // PriceIncome tax step and RecalculateGroupedBodies below never run for them.
            if (body.ItemType == (int)ItemType.Menu) /* Menu Item */ 
            {
                decimal totalValue = 0;
                decimal finalValue = 0;
                bool isNew = false;
                for (int i = 0; i < filteredItems.Count; i++)
                {
                    // A menu group counts as new when its first child line is in _newList, and
                    // this decides the tables written below. ChildList must therefore hold at
                    // least one entry.
                    isNew = _newList.Contains(filteredItems[i].ChildList[0]);
                    Console.WriteLine("IsNew? {0}", isNew);
                    totalValue = filteredItems[i].ChildrenMenu.Sum(o => o.RetailPrice * o.Quantity);
                    // Menus whose children total zero or less are left unchanged, which also keeps
                    // totalValue from being zero in the division below.
                    if (totalValue <= 0) continue;
                    foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                    {
                        if (detailBody.RetailPrice <= 0) continue;

                        // Each child's unit price becomes its share of the menu total times the
                        // new price, rounded to the currency's decimal places. For example,
                        // children at 6.00 and 4.00 (total 10.00) repriced to 15.00 become 9.00
                        // and 6.00. Children with no price are skipped.
                        detailBody.RetailPrice = Math.Round((newRetailPrice * (detailBody.Quantity * detailBody.RetailPrice)) / totalValue / detailBody.Quantity, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                        docBO.RecalculateBody(detailBody);
                    }
                    // Rounding can leave the children short of or over the new price, and the
                    // first priced child takes the difference. For example, three children at 1.00
                    // repriced to 10.00 become 3.33 each, and the first gets the 0.01 left over,
                    // ending at 3.34.
                    finalValue = filteredItems[i].ChildrenMenu.Sum(o => o.RetailPrice * o.Quantity);
                    finalValue = newRetailPrice - finalValue;
                    if (finalValue != 0)
                    {
                        foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                        {
                            if (detailBody.RetailPrice > 0)
                            {
                                detailBody.RetailPrice += finalValue;
                                docBO.RecalculateBody(detailBody);
                                break;
                            }
                        }
                    }
                    foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                    {
                        // New menu lines are written only to the terminal's TmpDocumentsBodys
                        // table. Other lines are written to TmpDocumentsTables and to the terminal
                        // table.
                        if (isNew) dataProvider.DocumentBodyUpdate(detailBody, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                        else
                        {
                            dataProvider.DocumentBodyUpdate(detailBody, "TmpDocumentsTables");
                            dataProvider.DocumentBodyUpdate(detailBody, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                        }
                    }
                }
                return;
            }

            // With PriceIncome set, tax is added to the entered price and the result is rounded to
            // 2 places. For example, 10.00 with TaxValue 23 becomes 12.30.
            if(IniFile.TerminalConfiguration.PriceIncome)
            {
                newRetailPrice = Math.Round(
                    newRetailPrice * (1 + (body.TaxValue / 100))
                    , 2, MidpointRounding.AwayFromZero); //#13711
            }


            // Each grouped line and every one of its child lines get the new price. Each child is
            // recalculated before it is written.
            foreach (DocumentBodyBE selectedBody in filteredItems)
            {
                selectedBody.RetailPrice = newRetailPrice;

                //Atualiza a pai e filhos
                foreach (DocumentBodyBE item in selectedBody.ChildList)
                {
                    item.RetailPrice = newRetailPrice;

                    docBO.RecalculateBody(item);

                    if (_newList.Contains(item))
                    {
                        //Atualiza tabela temporaria com os itens novos dos pedidos
                        dataProvider.DocumentBodyUpdate(item, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                        continue;
                    }

                    //Caso não seja o item novo atualiza o mesmo na tabela principal temporaria
                    dataProvider.DocumentBodyUpdate(item, "TmpDocumentsTables");
                }

                //Atualiza parte dos itens, quando esracionado por aglutinação, como exemplo retirar item 1 e manter item 10, sendo somente 1 unidade do mesmo
                RecalculateGroupedBodies(docBO, selectedBody);
            }
        }

        /// <summary>
        /// Change quantity on existing body, when changin the value on DocumentDetailsDlg
        /// </summary>

        public void ChangeBodyQuantity(DocumentBodyBE body, decimal newQuantity)
        {
            // Grouped lines are matched as in ChangeBodyRetailPrice, but by current quantity
            // instead of price.
            var filteredItems = _groupedList.Where(o => o.ItemKeyId == body.ItemKeyId && 
                                                        o.Quantity == body.Quantity && 
                                                        o.CreationUserId == body.CreationUserId &&
                                                        o.Bar == body.Bar &&
                                                        o.SortKey == body.SortKey).ToList();
            var dataProvider = new SalesDocumentProvider(Db.CurrentDatabase);
            DocumentBodyBO docBO = new DocumentBodyBO(Db.CurrentDatabase);

            // For menu lines, children with a positive quantity take the new quantity and children
            // at zero stay at zero. This branch does not call RecalculateGroupedBodies.
            if (body.ItemType == (int)ItemType.Menu) /* Menu Item */ 
            {
                decimal finalValue = 0;
                bool isNew = false;
                for (int i = 0; i < filteredItems.Count; i++)
                {
                    isNew = _newList.Contains(filteredItems[i].ChildList[0]);
                    // teste1 is the children's total quantity, and menus totalling zero or less
                    // are skipped.
                    var teste1 = filteredItems[i].ChildrenMenu.Sum(o => o.Quantity);
                    if (teste1 <= 0) continue;
                    foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                    {
                        if (detailBody.Quantity <= 0) continue;
                        detailBody.Quantity = newQuantity;
                        docBO.RecalculateBody(detailBody);

                    }
                    finalValue = filteredItems[i].ChildrenMenu.Where(o => o.Quantity > 0).Sum(o => o.Quantity);
                    // The first child with a positive quantity absorbs the difference, so each
                    // child with a positive quantity ends at newQuantity.
                    finalValue = newQuantity * filteredItems[i].ChildrenMenu.Count(o => o.Quantity > 0) - finalValue;
                    if (finalValue != 0)
                    {
                        foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                        {
                            if (detailBody.Quantity > 0)
                            {
                                detailBody.Quantity += finalValue;
                                docBO.RecalculateBody(detailBody);
                                break;
                            }
                        }
                    }
                    // New menu lines go only to the terminal table and others only to
                    // TmpDocumentsTables, unlike the menu price change, which writes non-new lines
                    // to both.
                    foreach (DocumentBodyBE detailBody in filteredItems[i].ChildrenMenu)
                    {
                        if (isNew) dataProvider.DocumentBodyUpdate(detailBody, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                        else dataProvider.DocumentBodyUpdate(detailBody, "TmpDocumentsTables");
                    }
                }
            }
            else
            {
                // Non-menu lines follow the same pattern as the price change: the grouped line and
                // each child take the new quantity, and the children are recalculated and written.
                foreach (DocumentBodyBE bodyOnList in filteredItems)
                {
                    bodyOnList.Quantity = newQuantity;

                    foreach (DocumentBodyBE item in bodyOnList.ChildList)
                    {
                        item.Quantity = newQuantity;

                        docBO.RecalculateBody(item);

                        if (_newList.Contains(item))
                        {
                            //Atualiza tabela temporaria com os itens novos dos pedidos
                            dataProvider.DocumentBodyUpdate(item, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                            continue;
                        }

                        //Caso não seja o item novo atualiza o mesmo na tabela principal temporaria
                        dataProvider.DocumentBodyUpdate(item, "TmpDocumentsTables");
                    }

                    //Itens do tipo composição
                    if (bodyOnList.Components?.Count > 0)
                    {
                        // Each component is written as a clone of the line that carries the
                        // component's own identifiers, key, description and attributes.
                        foreach (SalesDocumentDetailComponent componentItem in bodyOnList.Components)
                        {
                            var body2 = bodyOnList.Clone();
                            body2.Guid = componentItem.Guid;

                            body2.DocumentGuid = componentItem.DocumentGuid;
                            body2.ParentGuid = componentItem.ParentGuid;

                            body2.ItemKeyId = componentItem.ItemKeyId;
                            body2.ItemDescription = componentItem.Description;
                            body2.AttributesInfo = componentItem.AttributesInfo;
                            if( body2.AttributesInfo != null )
                            {
                                 // AttributesCode is rebuilt only when the component has
                                 // attributes; otherwise the value that came from Clone is left as
                                 // is.
                                 body2.AttributesCode = ItemAttributeElement.GetKey(body2.AttributesInfo.Attributes);
                            }


                            // For example, 2 units ordered with 3 component units gives 6.
                            body2.Quantity = body.Quantity * componentItem.ComponentUnits; //Quantidade do pedido vezes a quantidade do componente no item original.

                            componentItem.Quantity = body2.Quantity;     //Guarda internamente para ser atualizada na tabela de composição.

                            // The component row goes to the terminal table when its guid belongs
                            // to a new line, and to TmpDocumentsTables otherwise. Rows are updated
                            // by guid.
                            if (_newList.Find(x => x.Guid == body2.Guid) != null)
                            {
                                docBO.DbUpdateByGuid(body2, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
                            }
                            else
                            {
                                docBO.DbUpdateByGuid(body2, "TmpDocumentsTables");
                            }
                        }

                    }

                    RecalculateGroupedBodies(docBO, bodyOnList);
                }
            }

            // Both branches end here, so listeners are told about the change once.
            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Clear the tmp table, on cancel operation
        /// </summary>
        public void Clear()
        {
            // Grand values are saved before CleanUp runs, and listeners are notified after both
            // steps.
            SaveGrandValues();
            CleanUp();
            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Add new obs to selected body and all child of it, when updating the observation
        /// </summary>
        public void LineObs(DocumentBodyBE body, string obs)
        {
            // Children that are not new are gathered here and later written to TmpDocumentsTables.
            List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
            var dataProvider = new SalesDocumentProvider();

            body.Observation = obs;
            foreach (DocumentBodyBE item in body.ChildList)
            {
                item.Observation = obs;
                if (!_newList.Contains(item)) bodyList.Add(item);
            }

            // Every line in _newList is rewritten to the terminal table, not only this line's
            // children.
            foreach (var newItem in _newList)
            {
                dataProvider.DocumentBodyUpdate(newItem, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
            }

            foreach (var item in bodyList)
            {
                dataProvider.DocumentBodyUpdate(item, "TmpDocumentsTables");
            }
        }

        /// <summary>
        /// Line discoount, when apply discount to a body on table
        /// </summary>
        public void LineDiscount(DocumentBodyBE body, decimal discountValue, decimal newTotalValue)
        {
            // Writes discount changes for a list of lines to the given table. Only lines with
            // SortLevel 1 or less and menu lines are written; deeper non-menu lines are skipped.
            void UpdateDiscountBodys(List<DocumentBodyBE> bodyList, string dataTable)
            {
                var documentData = new SalesDocumentProvider();

                foreach (var item in bodyList)
                {
                    if (item.SortLevel > 1 && item.ItemType != (int)ItemType.Menu) continue;
                    if(item.ItemType == (int)ItemType.Menu)
                    {
                        //#13848 Desconto de Menu
                        // 1. Ajusta o desconto do item pai
                        // 2. Ajusta o desconto do(s) item(ns) filho com a somatória dos valores do Pai + Filhos - o NOVO TOTAL VALUE
                        // 3. Para o item de maior valor unitário, somar ou subtrair diferença da nova somatória e do total value anterior

                        foreach (var child in item.ChildrenMenu)
                        {
                            child.Discount = item.Discount;
                            child.DiscountPercent1 = item.DiscountPercent1;
                            RecalculateBody(child);
                            documentData.DocumentBodyUpdate(child, dataTable);
                        }

                        // The gap between the requested total and the sum of the parent and child
                        // totals goes to one line. A positive gap raises that line's total and a
                        // negative one lowers it.
                        var finalValue = newTotalValue - (item.ChildrenMenu.Sum(x => x.Total) + item.Total);

                        List<DocumentBodyBE> currentList = new List<DocumentBodyBE>(item.ChildrenMenu);
                        // In Brazil, when the children carry no price, the parent joins the
                        // candidates so that it can take the gap.
                        if (GlobalVars.GlobalIsBrazil)
                        {
                            if (currentList.Sum(x => x.RetailPrice) <= 0m)
                            {
                                currentList.Add(item);
                            }
                        }

                        // The gap is applied only when it is nonzero and some candidate has a
                        // nonzero price.
                        if (finalValue != 0 && currentList != null && currentList.Count > 0 && currentList.Max(x => x.RetailPrice) != 0m)
                        {
                            var highest = currentList.Find(o => o.RetailPrice == currentList.Max(x => x.RetailPrice));

                            highest.Total += finalValue;
                            // The highest-priced line's discount is worked back from its new total
                            // and rounded to 6 places. For example, price 20.00, quantity 1 and a
                            // total moved from 18.00 to 17.50 give 100 − 1750 / 20 = 12.5 percent.
                            highest.DiscountPercent1 = Math.Round(100 - ((highest.Total * 100) / (highest.RetailPrice * highest.Quantity)), 6, MidpointRounding.AwayFromZero);
                            highest.Discount = highest.DiscountPercent1.ToString();
                            RecalculateBody(highest);
                            documentData.DocumentBodyUpdate(highest, dataTable);
                        }
                        // The parent is recalculated after its children have been adjusted, and it
                        // is then written along with every other line that passed the filter.
                        RecalculateBody(item);
                    }


                    documentData.DocumentBodyUpdate(item, dataTable);
                }
                return;
            }

            List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
            // Discounts whose text is longer than 9 characters are rounded to 6 decimals; for
            // example, 12.3456789 becomes 12.345679.
            if (discountValue.ToString().Length > 9)
            {
                discountValue = Math.Round(discountValue, 6, MidpointRounding.AwayFromZero);
            }

            // Each child gets the discount and is recalculated, and children that are not new are
            // gathered for TmpDocumentsTables.
            foreach (DocumentBodyBE item in body.ChildList)
            {
                item.Discount = discountValue.ToString();
                item.DiscountPercent1 = discountValue;
                RecalculateBody(item);
                if (!_newList.Contains(item)) bodyList.Add(item);
            }

            // All of _newList goes to the terminal table, and then the gathered children go to
            // TmpDocumentsTables. The selected line gets its own discount in memory only after
            // these writes.
            UpdateDiscountBodys(_newList, "TmpDocumentsBodys" + (IniFile.Terminal).ToString());
            UpdateDiscountBodys(bodyList, "TmpDocumentsTables");

            body.Discount = discountValue.ToString();
            body.DiscountPercent1 = discountValue;
            RecalculateBody(body);

            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Get the quantity of itens in terminal that have a stock affect by itemId and attrs 
        /// </summary>
        /// <returns>total quantity</returns>
        public decimal GetBoardQuantityOfItemByKeyId(int boardNumber, ItemBE item, ItemDocAttributeInfo itemDocAttributeInfo)
        {

            // A new ItemStockProvider is created for each call, and the arguments are passed on
            // unchanged.
            return new ItemStockProvider().GetBoardQuantityOfItemByKeyId(boardNumber, item, itemDocAttributeInfo);

        }

        /// <summary>
        /// Get the quantity of itens in terminal that have a stock affect group id
        /// </summary>
        /// <returns>total quantity</returns>
        public decimal GetBoardQuantityOfItemByGroupId(int boardNumber, int itemGroupId)
        {

            // A new ItemStockProvider is created for each call, and the query runs by group id.
            return new ItemStockProvider().GetBoardQuantityOfItemGroupById(boardNumber, itemGroupId);

        }


    }
}
