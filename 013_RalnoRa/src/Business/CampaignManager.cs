/*
 * Applies sales campaigns and advanced line discounts to the lines of a table's order, working
 * either on an in-memory list or on the sent-lines table and this terminal's pending-lines table
 * in the database. A campaign is first found for an item from the global campaign list by session
 * date, terminal and item or family. The apply paths then total the qualifying quantity and, for
 * after-quantity campaigns, split a line so that only units past the threshold get the campaign.
 * They then reset each matching line's price or discount to the campaign value or the default.
 * Database paths read all the board's lines, change them in memory, and let RecalculateAndLoad
 * write them back, merge duplicates and refresh the open document when one was supplied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Keeps no cache between calls: every database path creates its own providers on the given
    /// database and rereads the board's lines.
    /// </summary>
    public class CampaignManager
    {
        /// <summary>
        /// Every provider and body object created here uses this database, so all reads and writes
        /// go to the same place.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// May be null. The database is then still updated, but LastGroupedBody is not set and the
        /// screen is not reloaded.
        /// </summary>
        private readonly DocumentControllerBO _documentControllerBO;

        /// <summary>
        /// Uses the current global database.
        /// </summary>
        public CampaignManager(DocumentControllerBO documentControllerBO) : this(Db.CurrentDatabase, documentControllerBO)
        {
        }

        /// <summary>
        /// Without the POS's open document (e.g. for a handheld's order): nothing is regrouped or
        /// reloaded on screen.
        /// </summary>
        public CampaignManager(DbUniversal dbContext) : this(dbContext, null)
        {
        }

        public CampaignManager(DbUniversal dbContext, DocumentControllerBO documentControllerBO)
        {
            _currentDb = dbContext;
            _documentControllerBO = documentControllerBO;
        }

        /// <summary>
        /// SingleOrDefault gives null for an unknown key and throws InvalidOperationException if
        /// the key is listed twice. The key must match exactly, unlike ApplyCampaign by key, which
        /// trims and ignores case.
        /// </summary>
        public PromoItemBE GetActiveCampaignForItem(string itemKeyId)
        {
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == itemKeyId);
            return item == null
                ? null
                : GetActiveCampaignForItem(item);
        }

        /// <summary>
        /// Returns the first promo entry of the first campaign that passes every filter, so list
        /// order decides between overlapping campaigns. Returns null when the document type
        /// disables discounts, the item type can't take them, there are no campaigns, or nothing
        /// matches.
        /// </summary>
        public PromoItemBE GetActiveCampaignForItem(ItemBE item)
        {
            var documentTypeSettings = DocumentTypeSelector.SelectEntity();
            if (documentTypeSettings == null || !documentTypeSettings.DocumentsFlags.HasFlag(DocumentsFlags.ApplyDiscounts))
            {
                return null;
            }

            if (!((ItemType)item.ItemType).CanApplyDiscount())
            {
                return null;
            }

            if (GlobalVars.GlobalListCampaign == null || GlobalVars.GlobalListCampaign.Count <= 0)
            {
                return null;
            }

            foreach (var campaign in GlobalVars.GlobalListCampaign)
            {
                // Dates are cut to midnight so the range is compared by day with both ends
                // inclusive: a campaign from the 1st to the 3rd still matches a session on the
                // 3rd. The session date is rebuilt on each pass, though it does not change.
                var now = new DateTime(GlobalVars.GlobalXConfigBE.SessionDate.Year, GlobalVars.GlobalXConfigBE.SessionDate.Month, GlobalVars.GlobalXConfigBE.SessionDate.Day, 0, 0, 0);
                var initialDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                var endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);
                if (now >= initialDate && now <= endDate)
                {
                    // An empty terminal list makes the campaign run on every terminal.
                    if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0)
                    {
                        // An entry matches either the item key with type 0, or the item's group id
                        // as text with the family type.
                        var info = campaign.PromoItems.Where(x => (x.Id == item.KeyId && x.Type == 0) || (x.Id == item.GroupId.ToString() && x.Type == PromoType.Family)).ToList();
                        if (info.Count > 0)
                        {
                            return info[0];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works on an in-memory list, not the database. The list is passed by ref because an
        /// after-quantity split replaces it with a new list. Family fixed-price campaigns return
        /// with the list untouched.
        /// </summary>
        public void ApplyCampaignToList(PromoItemBE campaign, ItemBE item, ref List<DocumentBodyBE> bodyList)
        {
            if (campaign.Type == PromoType.Family)
            {
                if (campaign.DiscountType == CampaignsDiscountType.FixedPrice)
                {
                    return;
                }

                ApplyCampaignToListByType(campaign, item, ref bodyList);
            }
            else
            {
                ApplyCampaignToListByType(campaign, item, ref bodyList);
            }
        }

        private void ApplyCampaignToListByType(PromoItemBE campaign, ItemBE item, ref List<DocumentBodyBE> bodyList)
        {
            // Splitting first lets the campaign reach only the units past the threshold.
            if (campaign.AfterQuantity)
            {
                SplitList(campaign, item, ref bodyList);
            }

            switch (campaign.DiscountType)
            {
                case CampaignsDiscountType.FixedPrice:
                    ApplyFixedPriceCampaign(campaign, item, bodyList);
                    break;
                case CampaignsDiscountType.LineDiscount:
                    ApplyPriceLineCampaign(campaign, item, bodyList);
                    break;
                default:
                    ApplyDiscountCampaign(campaign, item, bodyList);
                    break;
            }
            // Every line in the list is recalculated, not only the matched ones, so totals follow
            // the new prices or discounts.
            var bodyBL = new DocumentBodyBO(_currentDb);
            foreach (var documentBody in bodyList)
            {
                bodyBL.RecalculateBody(documentBody);
            }
        }

        /// <summary>
        /// Lines are wrapped with an empty table name only so the shared Split can run. A split-off
        /// clone is appended at the end, and the unwrapped result becomes the caller's new list.
        /// </summary>
        private void SplitList(PromoItemBE campaign, ItemBE item, ref List<DocumentBodyBE> bodyList)
        {
            var tupleBodyList = bodyList.Select(line => new Tuple<string, DocumentBodyBE>(string.Empty, line)).ToList();
            Split(campaign, item, tupleBodyList);
            bodyList = tupleBodyList.Select(tuple => tuple.Item2).ToList();
        }

        /// <summary>
        /// Only top-level lines trigger a recheck. Passing zero as the added quantity sends the
        /// call down the check path, which re-evaluates the remaining lines so prices or discounts
        /// revert once the threshold is no longer met.
        /// </summary>
        public void ValidateAppliedCampaignOnBodyRemoval(PromoItemBE campaign, DocumentBodyBE body, int boardNumber)
        {
            if (body.SortLevel != 1)
            {
                return;
            }

            if (campaign != null)
            {
                ApplyCampaign(campaign, body.ItemKeyId, 0, boardNumber, body.AttributesInfo);
            }
        }

        public void ApplyCampaign(PromoItemBE campaign, string itemKeyId, decimal quantityToAdd, int boardNumber, ItemDocAttributeInfo itemDocAttributeInfo = null)
        {
            // Keys are compared trimmed and upper-cased; an unknown key does nothing.
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.Trim().ToUpper() == itemKeyId.Trim().ToUpper());
            if (item != null)
            {
                ApplyCampaign(campaign, item, quantityToAdd, boardNumber, itemDocAttributeInfo);
            }
        }

        /// <summary>
        /// quantityToAdd only chooses between checking and applying. The threshold is tested
        /// against what the database already holds for the board.
        /// </summary>
        public void ApplyCampaign(PromoItemBE campaign, ItemBE item, decimal quantityToAdd, int boardNumber, ItemDocAttributeInfo itemDocAttributeInfo = null)
        {
            var totalQuantityInTable = GetTotalQuantity(campaign, item, itemDocAttributeInfo, boardNumber);

            CheckOrApply(campaign, item, quantityToAdd, totalQuantityInTable, boardNumber);
        }

        /// <summary>
        /// Continues only for top-level lines, documents that allow discounts, an active advanced
        /// discount module, and a manager with matched line discounts.
        /// </summary>
        public void ApplyAdvancedLineDiscounts(AdvancedDiscountManager discountManager, DocumentBodyBE currentBody, int boardNumber)
        {
            if (currentBody.SortLevel != 1)
            {
                return;
            }

            var documentTypeSettings = DocumentTypeSelector.SelectEntity();
            if (documentTypeSettings == null || !documentTypeSettings.DocumentsFlags.HasFlag(DocumentsFlags.ApplyDiscounts))
            {
                return;
            }

            if (!SolroMex.IsModuleActive(License.LicenseModules.AdvancedDiscountManagement) || discountManager == null || !discountManager.HasMatchedLineDiscounts)
            {
                return;
            }

            var linesInTable = GetAllDbLinesForTable(boardNumber);
            var listLines = linesInTable.Select(l => l.Item2).ToList();
            // The temporary header only tells the discount manager that prices include tax; it is
            // never saved.
            var tempHeader = new DocumentHeaderBE
            {
                HasTaxIncludedPrices = true
            };
            var matchedLineDiscounts = discountManager.ApplyLineDiscounts(tempHeader, listLines);
            if (matchedLineDiscounts.Count <= 0)
            {
                return;
            }

            var applied = false;
            foreach (var setting in matchedLineDiscounts)
            {
                // A setting can affect every line sharing its Guid. applied stays true once any
                // line changes, so the table is written back only when something changed.
                foreach (var body in listLines.FindAll(x => x.Guid == setting.AffectedObjectId))
                {
                    applied |= ApplyDiscount(setting, body);
                }
            }

            if (!applied)
            {
                return;
            }

            RecalculateAndLoad(linesInTable);
            if (_documentControllerBO != null)
            {
                // After the reload, the last on-screen line of the current item becomes the
                // grouping target.
                _documentControllerBO.LastGroupedBody = _documentControllerBO.GetList().LastOrDefault(b => b.ItemKeyId == currentBody.ItemKeyId);
            }
        }

        /// <summary>
        /// Returns true only when the line's price or discount was set. The quantity offer kinds
        /// change nothing here.
        /// </summary>
        private static bool ApplyDiscount(AdvancedDiscountSettings setting, DocumentBodyBE body)
        {
            var applied = false;
            decimal newDiscount;
            switch (setting.Changes)
            {
                case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                    newDiscount = setting.DiscountPercentage;
                    // The new discount is stored as invariant-culture text rounded to six places.
                    if (body.Discount != newDiscount.ToString())
                    {
                        body.Discount = Math.Round(newDiscount, 6, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
                        applied = true;
                    }
                    break;
                case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                    // The amount is turned into a percentage of the line's gross total. Example:
                    // quantity 2, price 10, amount 3 gives gross 20; (20 − 6) × 100 / 20 = 70, so
                    // the discount is 30. A zero gross would divide by zero, so that line is left
                    // alone.
                    var grossTotal = Math.Round(body.Quantity * body.RetailPrice, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    if (grossTotal == 0m)
                    {
                        break;
                    }

                    newDiscount = 100m - (Math.Round((grossTotal - (setting.Amount * body.Quantity)) * 100m / grossTotal, 2, MidpointRounding.AwayFromZero));
                    // A negative result, which comes from an amount below zero, is raised to zero
                    // so no surcharge is written.
                    if (newDiscount < 0m)
                    {
                        newDiscount = 0m;
                    }

                    var newDiscountToString = Math.Round(newDiscount, 6, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
                    if (body.Discount != newDiscountToString)
                    {
                        body.Discount = newDiscountToString;
                        applied = true;
                    }
                    break;
                case AdvancedDiscountSettings.ChangeType.Price:
                    // A price change always counts as applied, even when the price is the same.
                    body.RetailPrice = setting.Amount;
                    applied = true;
                    break;
                case AdvancedDiscountSettings.ChangeType.QuantityOffer:
                    break;
                case AdvancedDiscountSettings.ChangeType.QuantityOfferNewItem:
                    break;
                default:
                    break;
            }

            return applied;
        }

        /// <summary>
        /// Reads stored table lines without menu children: the whole family's quantity for family
        /// campaigns, otherwise the item's quantity, narrowed by attributes when given. Family
        /// fixed-price campaigns return zero, just as ApplyCampaignToList skips them.
        /// </summary>
        private decimal GetTotalQuantity(PromoItemBE campaign, ItemBE item, ItemDocAttributeInfo itemDocAttributeInfo, int boardNumber)
        {
            var totalQuantityInTable = 0m;
            if (campaign.Type == PromoType.Family)
            {
                if (campaign.DiscountType == CampaignsDiscountType.FixedPrice)
                {
                    return totalQuantityInTable;
                }
                var salesDocumentProvider = new SalesDocumentProvider(_currentDb);
                totalQuantityInTable = salesDocumentProvider.GetGroupTblQtyWithNoMenuChilds(boardNumber, item.GroupId);
            }
            else
            {
                var salesDocumentProvider = new SalesDocumentProvider(_currentDb);
                totalQuantityInTable = salesDocumentProvider.GetItemTblQtyWithNoMenuChilds(boardNumber, item, itemDocAttributeInfo);
            }

            return totalQuantityInTable;
        }

        private void CheckOrApply(PromoItemBE campaign, ItemBE item, decimal quantityToAdd, decimal totalQuantityInTable, int boardNumber)
        {
            // Example: with campaign quantity 3 and 2 units stored nothing happens; with 3 stored
            // the campaign is applied. A zero quantityToAdd always rechecks, whatever the total.
            var hitQuantity = campaign.Quantity <= totalQuantityInTable;
            if (quantityToAdd == 0)
            {
                CheckCampaign(campaign, item, boardNumber);
                return;
            }

            if (hitQuantity)
            {
                ApplyCampaign(campaign, item, boardNumber);
            }
        }
        
        /// <summary>
        /// No split here. Each reset sets a matching line to either the campaign or the default
        /// value, so lines can fall back to normal prices.
        /// </summary>
        private void CheckCampaign(PromoItemBE campaign, ItemBE item, int boardNumber)
        {
            var bodyList = GetAllDbLinesForTable(boardNumber);
            ApplyCampaignByType(campaign, item, bodyList);
            RecalculateAndLoad(bodyList);
        }

        /// <summary>
        /// Splitting runs on the database lines before prices are reset. The clone carries its
        /// source line's table name, so RecalculateAndLoad writes it to the same table.
        /// </summary>
        private void ApplyCampaign(PromoItemBE campaign, ItemBE item, int boardNumber)
        {
            var bodyList = GetAllDbLinesForTable(boardNumber);
            if (campaign.AfterQuantity)
            {
                Split(campaign, item, bodyList);
            }

            ApplyCampaignByType(campaign, item, bodyList);
            RecalculateAndLoad(bodyList);
            if (_documentControllerBO != null)
            {
                _documentControllerBO.LastGroupedBody = _documentControllerBO.GetList().LastOrDefault(b => b.ItemKeyId == item.KeyId);
            }
        }

        /// <summary>
        /// Changes only the given line in memory, recalculated but not saved, to show the
        /// campaign's effect. The total adds the line's quantity to the stored table quantity,
        /// ignoring attributes.
        /// </summary>
        public void PreviewCampaignInBody(PromoItemBE campaign, ItemBE item, DocumentBodyBE body, int boardNumber)
        {
            var totalQuantity = GetTotalQuantity(campaign, item, null, boardNumber);
            totalQuantity += body.Quantity;
            // Example: campaign quantity 3, 2 stored and a body of 1 gives a total of 3, but the
            // body is not the whole total, so no preview is made. With 0 stored and a body of 3,
            // the preview is shown.
            if (totalQuantity == campaign.Quantity && body.Quantity != totalQuantity)
            {
                return;
            }
            // The total is passed as both the accumulated and the total quantity, so plain and
            // after-quantity campaigns judge the line by the same figure.
            PreviewCampaignByTypeInBody(campaign, body, totalQuantity);

            var bodyBL = new DocumentBodyBO(_currentDb);
            bodyBL.RecalculateBody(body);
        }

        private void ApplyCampaignByType(PromoItemBE campaign, ItemBE item, List<Tuple<string, DocumentBodyBE>> bodyList)
        {
            switch (campaign.DiscountType)
            {
                case CampaignsDiscountType.FixedPrice:
                    ApplyFixedPriceCampaign(campaign, item, bodyList);
                    break;
                case CampaignsDiscountType.LineDiscount:
                    ApplyPriceLineCampaign(campaign, item, bodyList);
                    break;
                default:
                    ApplyDiscountCampaign(campaign, item, bodyList);
                    break;
            }
        }

        private void PreviewCampaignByTypeInBody(PromoItemBE campaign, DocumentBodyBE body, decimal totalQuantity)
        {
            switch (campaign.DiscountType)
            {
                case CampaignsDiscountType.FixedPrice:
                    ResetFixedPrices(campaign, body, totalQuantity, totalQuantity);
                    break;
                case CampaignsDiscountType.LineDiscount:
                    ResetPriceLines(campaign, body, totalQuantity, totalQuantity);
                    break;
                default:
                    ResetDiscounts(campaign, body, totalQuantity, totalQuantity, new DocumentBodyBO(_currentDb));
                    break;
            }
        }

        /// <summary>
        /// Cuts the matching lines so that exactly Quantity − 1 units come before the cut and the
        /// rest form a new line. The dictionary always keys on the campaign item's key, so it holds
        /// one running total. Example: quantity 3 with lines of 1 and 4 gives running totals 1,
        /// then 5, which is 3 over 2. The 4 becomes 1 and a clone of 3 is appended; later totals
        /// run 1, 2, 5, so only the clone gets the campaign.
        /// </summary>
        private void Split(PromoItemBE campaign, ItemBE item, List<Tuple<string, DocumentBodyBE>> bodyList)
        {
            var tablePriceLines = new Dictionary<string, decimal>();
            // && binds tighter than ||, so a line matches by item key for item campaigns or by
            // group for family campaigns.
            var splitBodyList = bodyList.Where(tuple => item.KeyId == tuple.Item2.ItemKeyId && campaign.Type == PromoType.Item
                                                     || item.GroupId == tuple.Item2.ItemGroupId && campaign.Type == PromoType.Family).ToList();
            var bodyBL = new DocumentBodyBO(_currentDb);
            // The loop runs over a separate copy, so appending the clone to bodyList does not
            // disturb it.
            foreach (var tuple in splitBodyList)
            {
                if (!tablePriceLines.ContainsKey(item.KeyId))
                {
                    tablePriceLines.Add(item.KeyId, tuple.Item2.Quantity);
                }
                else
                {
                    tablePriceLines[item.KeyId] += tuple.Item2.Quantity;
                }

                // When the total hits the threshold minus one exactly, no line needs cutting.
                if (tablePriceLines.Sum(qt => qt.Value) == campaign.Quantity - 1m)
                {
                    return;
                }

                if (tablePriceLines.Sum(qt => qt.Value) > campaign.Quantity - 1m)
                {
                    var diff = tablePriceLines.Sum(qt => qt.Value) - (campaign.Quantity - 1m);
                    var difference = tuple.Item2.Quantity - diff;
                    DocumentBodyManager.CalculateFullBodyWithQuantity(tuple.Item2, difference, bodyBL);
                    var newBody = DocumentBodyManager.CalculateSplitCloneFor(tuple.Item2, diff, bodyBL);
                    // The clone is appended at the end, so in later running totals it counts after
                    // all earlier lines.
                    bodyList.Add(new Tuple<string, DocumentBodyBE>(tuple.Item1, newBody));
                    return;
                }
            }
        }

        private void ApplyFixedPriceCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<Tuple<string, DocumentBodyBE>> bodyList)
        {
            ApplyFixedPriceCampaign(campaign, item, bodyList.Select(tuple => tuple.Item2));
        }

        /// <summary>
        /// The total counts only top-level, menu and pizza lines, while the loop accumulates every
        /// matching line in list order.
        /// </summary>
        private void ApplyFixedPriceCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<DocumentBodyBE> bodyList)
        {
            var totalQuantity = GetListQuantityWithoutMenuChildren(campaign, item, bodyList);
            var accumulatedQuantity = 0m;
            foreach (var body in bodyList.Where(body => IsLinePartOfCampaign(campaign, item, body)))
            {
                accumulatedQuantity += body.Quantity;
                ResetFixedPrices(campaign, body, accumulatedQuantity, totalQuantity);
            }
        }

        private void ResetFixedPrices(PromoItemBE campaign, DocumentBodyBE body, decimal accumulatedQuantity, decimal totalQuantity)
        {
            // The default is the price table's tax-included price for the line's item, so lines
            // below the threshold go back to it.
            var priceTableManager = new PriceTableManager(_currentDb);
            var fixedPrice = priceTableManager.GetPriceAndDiscounts(body.ItemKeyId).Prices.TaxIncludedPrice;
            body.RetailPrice = IsApplyingCampaignAtQuantity(campaign, accumulatedQuantity, totalQuantity)
                ? campaign.CampaignFixedPrice
                : fixedPrice;
        }

        private void ApplyPriceLineCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<Tuple<string, DocumentBodyBE>> bodyList)
        {
            ApplyPriceLineCampaign(campaign, item, bodyList.Select(tuple => tuple.Item2));
        }

        private void ApplyPriceLineCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<DocumentBodyBE> bodyList)
        {
            var totalQuantity = GetListQuantityWithoutMenuChildren(campaign, item, bodyList);
            var accumulatedQuantity = 0m;
            foreach (var body in bodyList.Where(body => IsLinePartOfCampaign(campaign, item, body)))
            {
                accumulatedQuantity += body.Quantity;
                ResetPriceLines(campaign, body, accumulatedQuantity, totalQuantity);
            }
        }

        private void ResetPriceLines(PromoItemBE campaign, DocumentBodyBE body, decimal accumulatedQuantity, decimal totalQuantity)
        {
            var priceTableManager = new PriceTableManager(_currentDb);
            // The campaign's price line selects which price is read.
            var priceLine = priceTableManager.GetPriceAndDiscounts((int)campaign.PriceLine, body.ItemKeyId).Prices.TaxIncludedPrice;
            var defaultPriceLine = priceTableManager.GetPriceAndDiscounts(body.ItemKeyId).Prices.TaxIncludedPrice;
            // A zero or negative price on the campaign's line leaves the line's price as it is,
            // whether or not the threshold is met.
            if (priceLine <= 0m)
            {
                return;
            }

            body.RetailPrice = IsApplyingCampaignAtQuantity(campaign, accumulatedQuantity, totalQuantity)
                ? priceLine
                : defaultPriceLine;
        }

        private void ApplyDiscountCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<Tuple<string, DocumentBodyBE>> bodyList)
        {
            ApplyDiscountCampaign(campaign, item, bodyList.Select(tuple => tuple.Item2));
        }

        private void ApplyDiscountCampaign(PromoItemBE campaign, ItemBE item, IEnumerable<DocumentBodyBE> bodyList)
        {
            var totalQuantity = GetListQuantityWithoutMenuChildren(campaign, item, bodyList);
            var bodyBL = new DocumentBodyBO(_currentDb);
            var accumulatedQuantity = 0m;
            foreach (var body in bodyList.Where(body => IsLinePartOfCampaign(campaign, item, body)))
            {
                accumulatedQuantity += body.Quantity;
                ResetDiscounts(campaign, body, accumulatedQuantity, totalQuantity, bodyBL);
            }
        }

        /// <summary>
        /// The discount is written as text: the campaign percentage or "0". Menu and pizza lines
        /// copy it to their children and recalculate them, so the whole menu carries one discount.
        /// </summary>
        private static void ResetDiscounts(PromoItemBE campaign, DocumentBodyBE body, decimal accumulatedQuantity, decimal totalQuantity, DocumentBodyBO documentBodyBO)
        {
            body.Discount = IsApplyingCampaignAtQuantity(campaign, accumulatedQuantity, totalQuantity)
                ? campaign.Percentage.ToString()
                : "0";
            if (body.ChildrenMenu != null)
            {
                if (body.ItemType == (int)ItemType.Pizza || body.ItemType == (int)ItemType.Menu)
                {
                    foreach (var documentBodyBe in body.ChildrenMenu)
                    {
                        documentBodyBe.Discount = body.Discount;
                        documentBodyBO.CalculateBody(documentBodyBe, true);
                    }
                }
            }
        }

        /// <summary>
        /// Children are left out unless they are menus or pizzas themselves, so a menu's contents
        /// don't count toward the threshold.
        /// </summary>
        private static decimal GetListQuantityWithoutMenuChildren(PromoItemBE campaign, ItemBE item, IEnumerable<DocumentBodyBE> bodyList)
        {
            return bodyList.Where(line => (line.SortLevel == 1 || line.ItemType == (int)ItemType.Menu || line.ItemType == (int)ItemType.Pizza)
                                          && IsLinePartOfCampaign(campaign, item, line))
                .Sum(body => body.Quantity);
        }

        /// <summary>
        /// Plain campaigns apply to every matching line once the whole total reaches the quantity.
        /// After-quantity campaigns apply only to lines whose running total reaches it. Example:
        /// with quantity 3 and three lines of 1, a plain campaign covers all three, an
        /// after-quantity one only the third.
        /// </summary>
        private static bool IsApplyingCampaignAtQuantity(PromoItemBE campaign, decimal accumulatedQuantity, decimal totalQuantity)
        {
            return !campaign.AfterQuantity && campaign.Quantity <= totalQuantity
                 || campaign.AfterQuantity && campaign.Quantity <= accumulatedQuantity;
        }

        private static bool IsLinePartOfCampaign(PromoItemBE campaign, ItemBE item, Tuple<string, DocumentBodyBE> lineTuple)
        {
            return IsLinePartOfCampaign(campaign, item, lineTuple.Item2);
        }

        /// <summary>
        /// The key is compared ignoring case. A line of another item still matches a family
        /// campaign when its group id text equals the campaign id.
        /// </summary>
        private static bool IsLinePartOfCampaign(PromoItemBE campaign, ItemBE item, DocumentBodyBE body)
        {
            if (!string.Equals(body.ItemKeyId, item.KeyId, StringComparison.InvariantCultureIgnoreCase))
            {
                return campaign.Type == PromoType.Family && body.ItemGroupId.ToString().Equals(campaign.Id, StringComparison.InvariantCultureIgnoreCase);
            }

            return true;
        }

        /// <summary>
        /// Sent lines come first and this terminal's pending lines after, each tagged with its
        /// table name. This order sets the running totals, so sent lines reach a threshold first,
        /// and RebuildAndMergeLines finds a sent line before a pending one with the same Guid.
        /// </summary>
        private List<Tuple<string, DocumentBodyBE>> GetAllDbLinesForTable(int boardNumber)
        {
            var bodyBO = new DocumentBodyBO(_currentDb);
            var dbBL = new SalesDocumentProvider(_currentDb);
            var listTmpTables = dbBL.GetAllTableDocuments("TmpDocumentsTables", boardNumber, false);
            listTmpTables = bodyBO.GetDocumentsBodyMountList(listTmpTables);
            var listTmpTablesBody = listTmpTables.Select(s => new Tuple<string, DocumentBodyBE>("TmpDocumentsTables", s)).ToList();
            var listTmpTablesBodyTable = dbBL.GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal.ToString(), boardNumber, false);
            listTmpTablesBodyTable = bodyBO.GetDocumentsBodyMountList(listTmpTablesBodyTable);
            listTmpTablesBody.AddRange(listTmpTablesBodyTable.Select(s => new Tuple<string, DocumentBodyBE>("TmpDocumentsBodys" + IniFile.Terminal.ToString(), s)));
            return listTmpTablesBody;
        }

        /// <summary>
        /// Writes each set of lines back to its own table. Then it either folds pending lines into
        /// sent ones, or merges duplicate pending lines and reloads the document.
        /// </summary>
        private void RecalculateAndLoad(List<Tuple<string, DocumentBodyBE>> allTableLines)
        {
            var tempTablesLines = allTableLines.Where(x => x.Item1.Equals("TmpDocumentsTables", StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Item2).ToList();
            var tempTablesBodysLines = allTableLines.Where(x => x.Item1.Equals("TmpDocumentsBodys" + IniFile.Terminal.ToString(), StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Item2).ToList();
            var bodyBL = new DocumentBodyBO(_currentDb);

            if (tempTablesLines.Count > 0)
            {
                RecalculateList("TmpDocumentsTables", tempTablesLines, bodyBL);
            }

            if (tempTablesBodysLines.Count > 0)
            {
                RecalculateList("TmpDocumentsBodys" + IniFile.Terminal.ToString(), tempTablesBodysLines, bodyBL);
            }

            // When a pending line is zero or negative and the program is not the restaurant one,
            // it is merged into the sent line sharing its Guid, and the sent orders are reloaded
            // from the rebuilt list.
            if (tempTablesBodysLines.Any(b => b.Quantity <= 0) && SolroMex.XDProgram != License.XDProg.Restaurant)
            {
                RebuildAndMergeLines(allTableLines, bodyBL);
                tempTablesLines = allTableLines.Where(x => x.Item1.Equals("TmpDocumentsTables", StringComparison.InvariantCultureIgnoreCase)).Select(x => x.Item2).ToList();
                if (_documentControllerBO != null)
                {
                    _documentControllerBO.LoadSentOrders(tempTablesLines, _currentDb);
                }
            }
            else if (_documentControllerBO != null)
            {
                // Otherwise, with a document open, duplicates are merged and the screen is rebuilt
                // from the database. The return skips the final merge below.
                MergeTmpDocumentsBodiesTable(tempTablesBodysLines);
                //reload && recalculate
                _documentControllerBO.ReloadAndRecalculateAll(false, false, _currentDb);
                return;
            }

            // Reached on the rebuild path or when no document is open.
            MergeTmpDocumentsBodiesTable(tempTablesBodysLines);
        }

        /// <summary>
        /// Merges only top-level lines of items flagged to group on orders, and only when key,
        /// discount and price all match, so lines a campaign split to another price stay apart. The
        /// first line of a group takes the summed quantity and the others are deleted. Example:
        /// lines of 1 and 2 at the same price become one line of 3.
        /// </summary>
        private void MergeTmpDocumentsBodiesTable(List<DocumentBodyBE> listNewBodies)
        {
            var tmpDocBodiesDB = "TmpDocumentsBodys" + IniFile.Terminal.ToString();
            var salesDocumentProvider = new SalesDocumentProvider(_currentDb);
            var newLinesToMerge = listNewBodies.Where(body => GlobalVars.GlobalDictionaryItems[body.ItemKeyId].GroupOnOrders && body.SortLevel == 1)
                                               .GroupBy(body => new { body.ItemKeyId, body.Discount, body.RetailPrice }).Where(body => body.Count() > 1);
            var bodyBL = new DocumentBodyBO(_currentDb);
            var dictionaryBodies = new Dictionary<string, DocumentBodyBE>();
            foreach (var grouping in newLinesToMerge)
            {
                foreach (var body in grouping)
                {
                    if (!dictionaryBodies.ContainsKey(body.ItemKeyId))
                    {
                        dictionaryBodies.Add(body.ItemKeyId, body);
                        continue;
                    }

                    dictionaryBodies[body.ItemKeyId].Quantity += body.Quantity;
                    salesDocumentProvider.DocumentBodyDelete(body, tmpDocBodiesDB);
                }

                bodyBL.RecalculateBody(dictionaryBodies[grouping.Key.ItemKeyId]);
                // A group whose quantities cancel to zero is deleted rather than saved.
                if (dictionaryBodies[grouping.Key.ItemKeyId].Quantity == 0)
                {
                    salesDocumentProvider.DocumentBodyDelete(dictionaryBodies[grouping.Key.ItemKeyId], tmpDocBodiesDB);
                }
                else
                {
                    salesDocumentProvider.DocumentBodyUpdate(dictionaryBodies[grouping.Key.ItemKeyId], tmpDocBodiesDB);
                }

                // Removing the key lets a later group of the same item, at another price or
                // discount, start fresh.
                dictionaryBodies.Remove(grouping.Key.ItemKeyId);
            }
        }

        /// <summary>
        /// Adds each pending line's quantity to the sent line with the same Guid, then drops the
        /// pending line and any sent line left at zero. Only the in-memory list changes. Example:
        /// sent 3 with pending −1 gives 2; pending −3 gives 0, and the line is removed.
        /// </summary>
        private static void RebuildAndMergeLines(List<Tuple<string, DocumentBodyBE>> bodyList, DocumentBodyBO documentBodyBO)
        {
            var linesToMerge = bodyList.Where(tuple => tuple.Item1.Equals("TmpDocumentsBodys" + IniFile.Terminal.ToString(), StringComparison.InvariantCultureIgnoreCase) && bodyList.Any(sent => sent.Item1 == "TmpDocumentsTables" && sent.Item2.Guid == tuple.Item2.Guid));
            foreach (var line in linesToMerge)
            {
                var bodyToMerge = bodyList.Find(sent => sent.Item2.Guid == line.Item2.Guid);
                if (bodyToMerge != null)
                {
                    bodyToMerge.Item2.Quantity += line.Item2.Quantity;
                    documentBodyBO.CalculateBody(bodyToMerge.Item2, true);
                }
            }

            //remove body lines that are already merged with their respective body on sent table
            bodyList.RemoveAll(line => linesToMerge.Contains(line));

            var linesToDelete = bodyList.Where(line => line.Item1 == "TmpDocumentsTables" && line.Item2.Quantity == 0).ToList();
            bodyList.RemoveAll(line => linesToDelete.Contains(line));
        }

        /// <summary>
        /// Each line is recalculated and saved. Menu and pizza children are saved without being
        /// recalculated here.
        /// </summary>
        private static void RecalculateList(string tableName, List<DocumentBodyBE> bodyList, DocumentBodyBO documentBodyBO)
        {
            var salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
            foreach (var body in bodyList)
            {
                documentBodyBO.RecalculateBody(body);
                InsertOrUpdateBody(tableName, body, salesDocumentProvider);
                if (body.ChildrenMenu != null)
                {
                    if (body.ItemType == (int)ItemType.Pizza || body.ItemType == (int)ItemType.Menu)
                    {
                        foreach (var documentBodyBE in body.ChildrenMenu)
                        {
                            InsertOrUpdateBody(tableName, documentBodyBE, salesDocumentProvider);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines with a positive Id are updated; all others are inserted.
        /// </summary>
        private static void InsertOrUpdateBody(string tableName, DocumentBodyBE body, SalesDocumentProvider salesDocumentProvider)
        {
            if (body.Id > 0)
            {
                salesDocumentProvider.DocumentBodyUpdate(body, tableName);
            }
            else
            {
                salesDocumentProvider.DocumentBodyInsert(body, tableName);
            }
        }

        /// <summary>
        /// Reruns campaigns for every stored line of the board: sent lines, then this terminal's
        /// pending lines when that read returns a list. Each line's quantity is passed as the added
        /// quantity, so each call rereads, re-evaluates and rewrites the whole table. A
        /// zero-quantity line takes the check path.
        /// </summary>
        public void ApplyCampaigns(int boardNumber)
        {
            var bl = new SalesDocumentProvider(_currentDb);
            var mergedTables = bl.GetAllDocumentBody("TmpDocumentsTables", boardNumber, null);
            var temporaryTables = bl.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal.ToString(), boardNumber, null);
            if (temporaryTables != null)
            {
                mergedTables.AddRange(temporaryTables);
            }

            foreach (var documentBodyBE in mergedTables)
            {
                // Only top-level lines and pizzas are considered; other children are skipped.
                if (documentBodyBE.SortLevel > 1 && documentBodyBE.ItemType != (int)ItemType.Pizza)
                {
                    continue;
                }

                // Lines whose item is not in the global dictionary are skipped.
                if (!GlobalVars.GlobalDictionaryItems.TryGetValue(documentBodyBE.ItemKeyId, out var item))
                {
                    continue;
                }

                var campaign = GetActiveCampaignForItem(item);
                if (campaign != null)
                {
                    ApplyCampaign(campaign, item, documentBodyBE.Quantity, boardNumber);
                }
            }
        }
    }
}
