/*
 * Applies sales campaign discounts to document lines on this terminal. Campaigns come from
 * GlobalVars.GlobalListCampaign and count as active when the session day falls between the
 * campaign's first and last day and the campaign names this terminal or names none.
 * ItemHasActiveCampaign decides whether a line is covered; ApplyActiveCampaign then gets the
 * percentage from VerifyPriceCampaign as lines are added, and VerifyCampaignAndVoid works it out
 * again after a line is removed. Both paths write discounts through ApplyItemCampaignDiscounts,
 * which updates and recalculates every matching row in the shared table and in this terminal's
 * body table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
// Components
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class MobileCampaignsManager
    {
        /// <summary>
        /// Created once with the manager and used for every recalculation, insert and update below.
        /// </summary>
        DocumentBodyBO _bodyController;

        public MobileCampaignsManager()
        {
            _bodyController = new DocumentBodyBO();
        }

        // Aplica os descontos correctos a um item
        public void ApplyActiveCampaign(List<DocumentBodyBE> bodyList, DocumentBodyBE body)
        {
            // Works out the discount for body and, for after-quantity campaigns, may split it into
            // two rows. The line is changed only when a positive discount is found, and bodyList
            // is handed on for discounts that cover a whole family.
            bool isAfterQuantity = false;
            bool newItemInserted = false;
            decimal discount = 0.00m;
            decimal afterQuantity = 0;
            decimal campaignQuantity = 0;

            // Verifica se o item envolvido nesta transacção se encontra
            // sob alguma campnha activa
            if(ItemHasActiveCampaign(body.ItemKeyId, out isAfterQuantity, out campaignQuantity))
            {
                decimal totalQuantity = body.Quantity; ;
                // This item lookup trims both keys and ignores case; SingleOrDefault throws if
                // more than one global item matches.
                ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.Trim().ToUpper() == body.ItemKeyId.Trim().ToUpper());

                if (item == null)
                    return;

                // Se o item for para Aplicar o desconto após quantidade
                if ((totalQuantity > 1) && (isAfterQuantity))
                {
                    // In the after-quantity case the line is cut into whole units plus any
                    // fractional remainder, so 3.5 becomes 1, 1, 1 and 0.5, and afterQuantity ends
                    // at 0.
                    afterQuantity = totalQuantity;

                    List<decimal> list = new List<decimal>();

                    // Divide a quantidade em unidades
                    do
                    {
                        // A remainder below one is taken as a single piece, so the loop stops at
                        // exactly zero.
                        if((afterQuantity - 1) < 0)
                        {
                            list.Add(afterQuantity);
                            afterQuantity -= afterQuantity;
                        }
                        else
                        {
                            list.Add(1);
                            afterQuantity -= 1;
                        }
                    }
                    while (afterQuantity > 0);

                    newItemInserted = false;

                    // Adds the units back one at a time and asks for the discount at each running
                    // total. VerifyPriceCampaign also counts what the board already holds, and
                    // when the matched entry is not after-quantity it already writes discounts to
                    // stored rows while it is being asked.
                    for (int i = 0; i < list.Count; i++)
                    {
                        afterQuantity += list[i];
                        discount = VerifyPriceCampaign(item, afterQuantity, body.SaleZoneAreaObjectId, bodyList);

                        // A discount at the first unit means the threshold is already met, so the
                        // whole line is discounted and not split.
                        if (i == 0 && discount > 0)
                        {
                            break;
                        }
                        else if (discount > 0)
                        {
                            // The discount first appears at unit i, so the i units before it go to
                            // a new row. For quantity 3 with a discount starting at a total of 2,
                            // afterQuantity goes 1, then 2, then back to 1, so one unit is split
                            // off.
                            afterQuantity -= list[i];
                            newItemInserted = true;
                            break;
                        }
                    }
                }
                else
                    discount = VerifyPriceCampaign(item, totalQuantity, body.SaleZoneAreaObjectId, bodyList);
            }

            // The clone, taken before the discount is set, gets a fresh SortKey and the units
            // below the threshold, and is inserted into this terminal's body table. The original
            // line keeps the rest and takes the discount below: with quantity 3 split at 1, the
            // new row holds 1 and body keeps 2.
            if(newItemInserted)
            {
                var newBody = body.Clone(true);
                newBody.SortKey = StringUtils.GetUniqueId();
                newBody.Quantity = afterQuantity;
                _bodyController.CalculateBody(newBody);

                _bodyController.DbInsert(newBody, "tmpDocumentsBodys" + IniFile.Terminal);

                body.Quantity -= afterQuantity;
                // Keeps the original line at one unit or more when the subtraction would leave it
                // at zero or below.
                if (body.Quantity <= 0)
                    body.Quantity = 1;
            }

            // A zero result, which includes the case of no active campaign, leaves the line as it
            // was.
            if (discount > 0)
            {
                body.Discount = discount.ToString();
                _bodyController.CalculateBody(body);
            }
        }

        // Verifica se o item esta sob uma campanha e devolve o desconto a aplicar
        private decimal VerifyPriceCampaign(ItemBE itemBE, decimal quantity, int boardNumber, List<DocumentBodyBE> bodyList)
        {
            // Returns the percentage from the first campaign that matches, or 0. boardNumber is
            // the line's SaleZoneAreaObjectId and chooses the board whose quantities are counted.
            decimal discount = 0.00m;

            if (GlobalVars.GlobalListCampaign == null)
                return discount;

            var sessionDate = GlobalVars.GlobalXConfigBE;
            ItemStockProvider _provider = new ItemStockProvider();

            if (GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    // The time is dropped from all three dates, so a campaign is active for the
                    // whole of its first and last day.
                    DateTime currentDate = new DateTime(sessionDate.SessionDate.Year, sessionDate.SessionDate.Month, sessionDate.SessionDate.Day, 0, 0, 0);
                    DateTime initDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    // Verificar se a campanha esta como activa, conforme data 
                    // E se directamente para este PDV (terminal)
                    if (currentDate >= initDate && currentDate <= endDate)
                    {
                        // An empty terminal list means the campaign applies to every terminal.
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0)
                        {
                            // The threshold is tested on what the board already holds plus the
                            // quantity being added; for example, 2 on the board plus 1 added gives
                            // 3, which meets an entry with Quantity 3.
                            var totalQuantity = _provider.GetBoardQuantityOfItemByKeyId(boardNumber, itemBE, null);
                            totalQuantity += quantity;

                            // Item entries are tried first, then family entries that this item's
                            // own total meets; the first campaign that matches ends the search
                            // through break.
                            if (campaign.PromoItems.Any(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity)) // Verificar se existe algum produto definido na campanha
                            {
                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity);

                                discount = promoItem.Percentage;

                                // After-quantity entries only return the percentage; other entries
                                // also write it to every stored row of this item.
                                if (!promoItem.AfterQuantity)
                                    ApplyItemCampaignDiscounts(itemBE, discount, boardNumber);

                                break;
                            }
                            else if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family
                                            && x.Quantity <= totalQuantity)) // Verificar se existe alguma família definida na campanha
                            {
                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString()
                                                                && x.Type == PromoType.Family);

                                discount = promoItem.Percentage;

                                if (!promoItem.AfterQuantity)
                                    ApplyItemCampaignDiscounts(itemBE, discount, boardNumber);

                                break;
                            }
                            else if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family))
                            {
                                // Se não existe nenhum produto, parte-se para a pesquisa por grupo/família
                                decimal totalQuantityFamily = _provider.GetBoardQuantityOfItemGroupById(boardNumber, itemBE.GroupId);
                                totalQuantityFamily += quantity;

                                // An item entry is preferred here even if it missed its threshold
                                // above, because it is now compared with the group total.
                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId
                                                        && x.Type == PromoType.Item);

                                if (promoItem == null)
                                    promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString()
                                                        && x.Type == PromoType.Family);

                                if (promoItem != null && promoItem.Quantity <= totalQuantityFamily)
                                {
                                    discount = promoItem.Percentage;

                                    // In this branch the discount is written to the item's rows
                                    // whatever the entry's AfterQuantity flag.
                                    ApplyItemCampaignDiscounts(itemBE, promoItem.Percentage, boardNumber);

                                    // For entries that are not after-quantity, every line of the
                                    // same group in bodyList gets the percentage too, with keys
                                    // looked up ignoring case; a key that appears on several lines
                                    // is written once for each line.
                                    if (!promoItem.AfterQuantity)
                                    {
                                        // Procura pelo resto dos itens do mesmo grupo
                                        var newList = bodyList.Where(o => o.ItemGroupId == itemBE.GroupId);
                                        ItemBE item = null;
                                        foreach (var body in newList)
                                        {
                                            item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Equals(body.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
                                            if(item != null)
                                                ApplyItemCampaignDiscounts(item, promoItem.Percentage, boardNumber);
                                        }
                                    }
                                }
                                else // Nao alcancou a quantidade minima da campanha. Aplica desconto 0.
                                    discount = 0;

                                // This branch ends the search across campaigns even when the
                                // threshold was missed and the result is 0.
                                break;
                            }
                        }
                    }
                }
            }

            return discount;
        }
        
        // Aplica os descontos a um determinado item
        private void ApplyItemCampaignDiscounts(ItemBE item, decimal discount, int boardNumber)
        {
            // Does nothing for a null item. Otherwise it reads the board's rows from the shared
            // TmpDocumentsTables, and for each row whose key matches ignoring case it stores the
            // percentage as text, recalculates the row and writes it back to the same table.
            if (item != null)
            {
                var body = Db.CurrentDatabase.GetAllDocumentBody("TmpDocumentsTables", boardNumber);
                if (body != null)
                {
                    for (int i = 0; i < body.Count; i++)
                    {
                        if (body[i].ItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            body[i].Discount = discount.ToString();
                            _bodyController.CalculateBody(body[i]);

                            _bodyController.DbUpdate(body[i], "TmpDocumentsTables");
                        }
                    }
                }

                // Makes the same pass over this terminal's own table, whose name is
                // TmpDocumentsBodys followed by IniFile.Terminal.
                body = Db.CurrentDatabase.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal.ToString(), boardNumber);
                if (body != null)
                {
                    for (int i = 0; i < body.Count; i++)
                    {
                        if (body[i].ItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            body[i].Discount = discount.ToString();
                            _bodyController.CalculateBody(body[i]);

                            _bodyController.DbUpdate(body[i], "TmpDocumentsBodys" + IniFile.Terminal.ToString());
                        }
                    }
                }
            }
        }

        // Verifica se o item esta sob uma campanha e volta a aplicar os descontos
        // aos itens afectados
        public void VerifyCampaignAndVoid(DocumentBodyBE body, int boardNumber, List<DocumentBodyBE> bodyList)
        {
            // Works out discounts again after a line is removed, using only what the board now
            // holds, and writes each result, zero included, straight to the stored rows; it
            // returns nothing.
            bool isAfterQuantity = false;
            decimal campaignQuantity = 0;
            ItemBE item = null;
            
            // Verifica se o item envolvido nesta transacção se encontra
            // sob alguma campnha activa
            if (ItemHasActiveCampaign(body.ItemKeyId, out isAfterQuantity, out campaignQuantity))
            {
                // An entry with no positive threshold needs no recount.
                if (campaignQuantity <= 0)
                    return;

                item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);
            }

            // item is set only when an active campaign was found, and that needs a non-empty
            // global campaign list, so the list below is not null.
            if (item == null)
                return;

            decimal discount = 0;

            var sessionDate = GlobalVars.GlobalXConfigBE;
            ItemStockProvider _provider = new ItemStockProvider();

            if (GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    DateTime currentDate = new DateTime(sessionDate.SessionDate.Year, sessionDate.SessionDate.Month, sessionDate.SessionDate.Day, 0, 0, 0);
                    DateTime initDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    // Verificar se a campanha esta como activa, conforme data 
                    // E se directamente para este PDV (terminal)
                    if (currentDate >= initDate && currentDate <= endDate)
                    {
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0)
                        {
                            // Unlike VerifyPriceCampaign, nothing is added to the board quantity;
                            // for example, 3 still on the board against an entry of 3 keeps the
                            // discount.
                            var totalQuantity = _provider.GetBoardQuantityOfItemByKeyId(boardNumber, item, null);
                            if (campaign.PromoItems.Any(x => x.Id == item.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity)) // Verificar se existe algum produto definido na campanha
                            {
                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == item.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity);

                                discount = promoItem.Percentage;
                                // Unlike the add path, the discount is written whatever the
                                // entry's AfterQuantity flag.
                                ApplyItemCampaignDiscounts(item, discount, boardNumber);
                                break;
                            }
                            else if (campaign.PromoItems.Any(x => x.Id == item.GroupId.ToString() && x.Type == PromoType.Family
                                            && x.Quantity <= totalQuantity)) // Verificar se existe alguma família definida na campanha
                            {
                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == item.GroupId.ToString()
                                                                && x.Type == PromoType.Family);

                                discount = promoItem.Percentage;
                                ApplyItemCampaignDiscounts(item, discount, boardNumber);
                                break;
                            }
                            else if (campaign.PromoItems.Any(x => x.Id == item.GroupId.ToString() && x.Type == PromoType.Family))
                            {
                                // The group total comes from the board alone, with nothing added.
                                decimal totalQuantityFamily = _provider.GetBoardQuantityOfItemGroupById(boardNumber, item.GroupId);

                                PromoItemBE promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == item.KeyId
                                                        && x.Type == PromoType.Item);

                                if(promoItem == null)
                                    promoItem = campaign.PromoItems.FirstOrDefault(x => x.Id == item.GroupId.ToString()
                                                        && x.Type == PromoType.Family);

                                if (promoItem != null && promoItem.Quantity <= totalQuantityFamily)
                                {
                                    discount = promoItem.Percentage;
                                    ApplyItemCampaignDiscounts(item, promoItem.Percentage, boardNumber);

                                    if (!promoItem.AfterQuantity)
                                    {
                                        // Procura pelo resto dos itens do mesmo grupo
                                        var newList = bodyList.Where(o => o.ItemGroupId == item.GroupId);
                                        ItemBE itemTemp = null;
                                        foreach (var body1 in newList)
                                        {
                                            itemTemp = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Equals(body1.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
                                            if (itemTemp != null)
                                                ApplyItemCampaignDiscounts(itemTemp, promoItem.Percentage, boardNumber);
                                        }
                                    }
                                }
                                else // Nao alcancou a quantidade minima da campanha. Aplica desconto 0.
                                {
                                    // The threshold was missed, so every item of the removed
                                    // line's group found in bodyList is reset to 0.
                                    // campaignApplied makes sure each key is reset only once, and
                                    // keys here must match exactly, with case counting.
                                    List<string> campaignApplied = new List<string>();
                                    foreach (var body1 in bodyList)
                                    {
                                        if (body1.ItemGroupId == body.ItemGroupId)
                                        {
                                            if (!campaignApplied.Contains(body1.ItemKeyId))
                                            {
                                                ItemBE itemTemp = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body1.ItemKeyId);
                                                if (itemTemp != null)
                                                {
                                                    ApplyItemCampaignDiscounts(itemTemp, 0, boardNumber);
                                                    campaignApplied.Add(itemTemp.KeyId);
                                                }
                                            }
                                        }
                                    }
                                }

                                break;
                            }
                            else if (campaign.PromoItems.Any(x => x.Id == item.KeyId && x.Type == PromoType.Item)) // Nao alcancou a quantidade minima da campanha. Aplica desconto 0.
                            {
                                // Reached only when the item's own entry exists but the board
                                // quantity is below it; only this item's rows are reset.
                                ApplyItemCampaignDiscounts(item, 0, boardNumber);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Verifica se o item se encontra sob alguma campanha activa
        public bool ItemHasActiveCampaign(string itemKeyId, out bool isAfterQuantity, out decimal campaignQuantity)
        {
            // This lookup needs an exact match with case counting, unlike ApplyActiveCampaign, and
            // SingleOrDefault throws if the key appears on more than one global item. An unknown
            // key gives false, with both outputs left at their defaults.
            isAfterQuantity = false;
            campaignQuantity = 0;
            ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == itemKeyId);

            if (item != null)
                return ItemHasActiveCampaign(item, out isAfterQuantity, out campaignQuantity);
            else
                return false;
        }

        // Verifica se o item se encontra sob alguma campanha activa
        public bool ItemHasActiveCampaign(ItemBE item, out bool isAfterQuantity, out decimal campaignQuantity)
        {
            // Both outputs stay false and 0 when no campaign matches.
            isAfterQuantity = false;
            campaignQuantity = 0;

            if (GlobalVars.GlobalListCampaign != null && GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    DateTime currentDate = new DateTime(GlobalVars.GlobalXConfigBE.SessionDate.Year, GlobalVars.GlobalXConfigBE.SessionDate.Month, GlobalVars.GlobalXConfigBE.SessionDate.Day, 0, 0, 0);
                    DateTime initDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    // Verificar se a campanha esta como activa, conforme data 
                    // E se directamente para este PDV (terminal)
                    if (currentDate >= initDate && currentDate <= endDate)
                    {
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0)
                        {
                            // Takes the first active campaign that has an entry for the item
                            // itself or a family entry for its group. The flag and threshold
                            // reported come from the first such entry in the campaign's list
                            // order, so a family entry listed before the item entry wins.
                            List<PromoItemBE> promoItem = campaign.PromoItems.Where(x => (x.Id == item.KeyId && x.Type == PromoType.Item)
                                                            || (x.Id == item.GroupId.ToString() && x.Type == PromoType.Family)).ToList();
                            if (promoItem != null && promoItem.Count > 0)
                            {
                                isAfterQuantity = promoItem[0].AfterQuantity;
                                campaignQuantity = promoItem[0].Quantity;

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
