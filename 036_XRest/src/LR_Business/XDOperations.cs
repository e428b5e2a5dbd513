/*
 * Builds and removes the extra bill lines needed for payment fees, minimum consumption and entry
 * price. It also releases table locks for this terminal and its virtual terminals. ITEM_EXTERNAL
 * is the shared builder: it makes one priced line for an item key from the global item list, with
 * taxes and session data, and can insert that line and send it to the table. InsertPaymentFee
 * calls CreatePaymentFee, which calls CalculatePaymentFeesAmount, which calls
 * CalculatePaymentFeeAmount once per active fee. DeletePaymentFees removes fee lines by SKU, and
 * the minimum-consumption method rebuilds the 9002 and 9016 lines of a board.
 */
namespace XRest.LR_Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RalnoRa.Data;
    using RalnoRa.Framework;
    using RalnoRa.Business;
    using RalnoRa.Entities;
    using RalnoRa.Entities.Constants;
    using RalnoRa.Utils;
    using RalnoRa.Data.Providers;
    using global::XRest.LR_Business.InvoiceGeneration;
    internal static class XDOperations
    {
        /// <summary>
        /// Deletes the board's lines for this terminal for each configured fee SKU, but only while
        /// the fee config is active. Errors are logged and then rethrown unless raiseException is
        /// false.
        /// </summary>
        internal static void DeletePaymentFees(XRest.LR_Business.InvoiceGeneration.XRestInvoiceProperties properties, bool raiseException = true)
        {
            try
            {
                if (properties.PaymentFeeConfig?.IsActive() ?? false)
                {
                    DocumentBodyProvider documentBodyProvider = new DocumentBodyProvider(properties.DbContext);
                    // Each SKU is checked on its own, so a config with only one fee product
                    // deletes only that product's lines.
                    if (!string.IsNullOrEmpty(properties.PaymentFeeConfig?.LocalFees?.ProductSku))
                    {
                        documentBodyProvider.DeleteTableLinesForProduct(
                            properties.Board.Id,
                            IniFile.Terminal,
                            properties.PaymentFeeConfig.LocalFees.ProductSku);
                    }
                    if (!string.IsNullOrEmpty(properties.PaymentFeeConfig?.TorleDorFees?.ProductSku))
                    {
                        documentBodyProvider.DeleteTableLinesForProduct(
                            properties.Board.Id,
                            IniFile.Terminal,
                            properties.PaymentFeeConfig.TorleDorFees.ProductSku);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                if (raiseException)
                    throw;
            }
        }

        /// <summary>
        /// Rebuilds the minimum-consumption and entry-price lines in boardContent. Both are removed
        /// first, so repeated calls do not duplicate them, and each is added back only when the
        /// board's series discount still requires it.
        /// </summary>
        internal static void InsertMinimumConsumptionAndEntryPriceForExternalDevice(DbUniversal dbContext, Int32 boardNumber, Int32 employeeNumber, List<DocumentBodyBE> boardContent)
        {
            // 9002 and 9016 are the item keys used below for the minimum-consumption line and the
            // entry-price line.
            boardContent.RemoveAll((DocumentBodyBE body) => body.ItemKeyId == "9002" || body.ItemKeyId == "9016");

            var currentBoard = new SaleZoneAreaObjectBO(dbContext).DbSelect(boardNumber);
            SeriesDiscountProvider provider = new SeriesDiscountProvider(dbContext);
            SeriesDiscountBE serieDiscount;
            // A board with its own card series uses that series' discount, taking the last match
            // by id. Otherwise the table's series discount is looked up.
            if (currentBoard.CardSerieId > 0)
            {
                serieDiscount = provider.GetAll().LastOrDefault((SeriesDiscountBE o) => o.Id == currentBoard.CardSerieId);
            }
            else
            {
                serieDiscount = new TableManager(dbContext).GetSeriesDiscountForTable(boardNumber);
            }

            // No lines are added when there is no series discount, when it is for internal
            // consumption, or when it is prepaid but not of type Prepagos_Pago_Servico.
            if (serieDiscount == null)
                return;
            if (serieDiscount.InternalConsumption)
                return;
            if (serieDiscount.PrepaidCards && serieDiscount.SerieType != SeriesDiscountType.Prepagos_Pago_Servico)
                return;

            DocumentBodyBO bodyBO = new DocumentBodyBO(dbContext);
            // The table total excludes discounts, the entry price and the minimum consumption
            // itself.
            var totalTable = new SalesDocumentProvider(dbContext).GetTableTotalWithoutDiscountsEntryPriceAndMinimumConsumption(boardNumber, false, false);
            var totalNotMinimum = Function.GetTotalNotMinimum(boardContent);
            // The shortfall is MinConsumption minus what counts toward it (the table total less
            // the not-minimum lines), clamped at zero. For example, a minimum of 50, a table total
            // of 40 and 5 in not-minimum lines gives 50 − 35 = 15.
            var minimumConsumption = serieDiscount.MinConsumption - (totalTable - totalNotMinimum) > 0 ? serieDiscount.MinConsumption - (totalTable - totalNotMinimum) : 0;

            if (minimumConsumption > 0)
            {
                // The 9002 line is built without a price override, so it takes the item's
                // RetailPrice1; the amount is first set through Function.
                Function.SetMinimumConsumptionPrice(dbContext, minimumConsumption);
                boardContent.Add(ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, "9002", false));
                // When the entry price counts as consumption, the minimum charge is added to the
                // total that the entry price is compared with.
                if (serieDiscount.EntryPriceAsConsumption)
                {
                    totalTable += minimumConsumption;
                }
            }

            decimal entryPriceValue = 0;
            // With entry price as consumption, a paid entrance is credited back as a negative line
            // of its own item, and only the part of EntryPrice not covered by the table total is
            // charged. For example, an entry price of 30 against a total of 25 gives 5, and a
            // total of 30 or more gives no 9016 line.
            if (serieDiscount.EntryPriceAsConsumption)
            {
                var paidEntranceHeader = bodyBO.GetPaidEntranceHeader(boardNumber);
                DocumentBodyBE paidEntranceBody = null;
                if (paidEntranceHeader != null)
                {
                    paidEntranceBody = bodyBO.GetPaidEntranceBody(paidEntranceHeader);
                    if (paidEntranceBody != null)
                    {
                        DocumentBodyBE entranceBody = ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, paidEntranceBody.ItemKeyId, false);
                        entranceBody.Quantity = 1;
                        // The negative price reverses the paid entrance total on this bill.
                        entranceBody.RetailPrice = -1 * paidEntranceBody.Total;
                        bodyBO.CalculateBody(entranceBody, true);

                        boardContent.Add(entranceBody);
                    }
                }
                entryPriceValue = serieDiscount.EntryPrice - totalTable;
            }
            else
            {
                entryPriceValue = serieDiscount.EntryPrice;
            }

            // A zero or negative entry amount adds no line.
            if (entryPriceValue > 0)
            {
                Function.SetEntryPriceForConsumption(dbContext, entryPriceValue);
                boardContent.Add(ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, "9016", false));
            }
        }

        /// <summary>
        /// Builds the fee line for the document's paid amount in the document's currency and rate,
        /// and adds it to boardContent. When insertInTable is true, the line is also written to
        /// TmpDocumentsTables. Returns the two fee amounts, or zeros with nothing added when fees
        /// are inactive.
        /// </summary>
        internal static (decimal FeeLocalAmount, decimal FeeTorleDorAmount) InsertPaymentFee(DbUniversal dbContext, Int32 boardNumber, Int32 employeeNumber, List<DocumentBodyBE> boardContent, DocumentHeaderBE documentHeader, PaymentFeeConfigurations paymentFeeConfiguration, Boolean insertInTable)
        {
            var (FeeLocalAmount, FeeTorleDorAmount, Body) = CreatePaymentFee(
            dbContext,
            boardNumber,
            employeeNumber,
            paymentFeeConfiguration,
            documentHeader.PaidAmount,
            GlobalVars.GlobalCurrencyList.SingleOrDefault(x => x.Id == documentHeader.CurrencyId),
            documentHeader.CurrencyRate);

            if (Body == null)
            {
                return (0, 0);
            }

            boardContent.Add(Body);

            if (insertInTable)
            {
                new SalesDocumentProvider(dbContext).DocumentBodyInsert(Body, "TmpDocumentsTables");
            }

            return (FeeLocalAmount, FeeTorleDorAmount);
        }

        /// <summary>
        /// Builds the fee line without inserting it. The line uses the local SKU, or the TorleDor SKU
        /// when the local one is blank, and its price is the sum of both fees.
        /// </summary>
        internal static (decimal FeeLocalAmount, decimal FeeTorleDorAmount, DocumentBodyBE Body) CreatePaymentFee(
            DbUniversal dbContext,
            Int32 boardNumber,
            Int32 employeeNumber,
            PaymentFeeConfigurations paymentFeeConfiguration,
            decimal documentTotalAmount,
            DocumentCurrencyBE documentCurrency,
            decimal documentHeaderCurrencyRate)
        {
            // A missing or inactive configuration yields no line and zero fees.
            if (paymentFeeConfiguration == null || !paymentFeeConfiguration.IsActive())
            {
                return (0, 0, null);
            }

            (var FeeLocalAmount, var FeeTorleDorAmount) = CalculatePaymentFeesAmount(
              paymentFeeConfiguration,
              documentTotalAmount,
              documentCurrency,
              documentHeaderCurrencyRate);

            string productSku = paymentFeeConfiguration.LocalFees?.ProductSku;
            if (string.IsNullOrWhiteSpace(productSku))
            {
                // This assumes TorleDorFees is set whenever LocalFees has no SKU; a null TorleDorFees
                // would throw here.
                productSku = paymentFeeConfiguration.TorleDorFees.ProductSku;
            }

            // The line's price overrides the item's price with the sum of both fees, and
            // insertAndSend is false, so the caller decides where the line goes. For example, fees
            // of 2 and 3.06 give one line priced 5.06.
            var documentBody = ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, productSku, false, FeeLocalAmount + FeeTorleDorAmount, true);
            return (FeeLocalAmount, FeeTorleDorAmount, documentBody);
        }

        /// <summary>
        /// Each fee is computed only when its own configuration is present and active; an inactive
        /// fee stays 0.
        /// </summary>
        private static (decimal FeeLocalAmount, decimal FeeTorleDorAmount) CalculatePaymentFeesAmount(
            PaymentFeeConfigurations paymentFeeConfiguration,
            decimal documentTotalAmount,
            DocumentCurrencyBE documentCurrency,
            decimal documentHeaderCurrencyRate)
        {
            decimal feeLocalAmount = 0;
            decimal feeTorleDorAmount = 0;

            if (paymentFeeConfiguration.LocalFees?.IsActive() ?? false)
            {
                feeLocalAmount = CalculatePaymentFeeAmount(
                    paymentFeeConfiguration.LocalFees,
                    documentTotalAmount,
                    documentCurrency,
                    documentHeaderCurrencyRate);
            }

            // The TorleDor fee is charged on the total including the local fee. For example, with a
            // total of 100, a 2% local fee and a 3% TorleDor fee, the TorleDor fee is 3% of 102, which
            // is 3.06.
            if (paymentFeeConfiguration.TorleDorFees?.IsActive() ?? false)
            {
                feeTorleDorAmount = CalculatePaymentFeeAmount(
                    paymentFeeConfiguration.TorleDorFees,
                    documentTotalAmount + feeLocalAmount,
                    documentCurrency,
                    documentHeaderCurrencyRate);
            }

            return (feeLocalAmount, feeTorleDorAmount);
        }

        /// <summary>
        /// Returns the flat amount plus a percentage of the total. The percentage part is raised to
        /// the minimum or capped at the maximum, and the sum is rounded to the document currency's
        /// item decimal places. For example, a total of 200, ratio 1.5, minimum 5, maximum 0 and
        /// flat 1 gives 3, which is raised to 5, for a result of 6.
        /// </summary>
        internal static decimal CalculatePaymentFeeAmount(
            PaymentFeeConfiguration paymentFeeConfiguration,
            decimal documentTotalAmount,
            DocumentCurrencyBE documentCurrency,
            decimal documentHeaderCurrencyRate
        )
        {
            decimal minAmount = paymentFeeConfiguration.FeeRatioMinimumAmount;
            decimal maxAmount = paymentFeeConfiguration.FeeRatioMaximumAmount;

            // Limits stored in another currency are converted with that currency's ToBaseCurrency
            // and the document rate before the comparison.
            if (paymentFeeConfiguration.CurrencyId != documentCurrency.Id)
            {
                DocumentCurrencyBE feeCurrency = GlobalVars.GlobalCurrencyList.SingleOrDefault(x => x.Id == paymentFeeConfiguration.CurrencyId);

                minAmount = feeCurrency.ToBaseCurrency(minAmount, documentHeaderCurrencyRate);
                maxAmount = feeCurrency.ToBaseCurrency(maxAmount, documentHeaderCurrencyRate);
            }

            decimal feeRatioAmount = (documentTotalAmount * paymentFeeConfiguration.FeeRatio) / 100;

            // The minimum takes precedence: when it applies, the maximum is not checked. A maximum
            // of 0 or less means no cap.
            if (minAmount > feeRatioAmount)
            {
                feeRatioAmount = minAmount;
            }
            else if (maxAmount > 0 && feeRatioAmount > maxAmount)
            {
                feeRatioAmount = maxAmount;
            }

            // The flat amount is added after clamping, so the minimum and maximum never limit it.
            return documentCurrency.RoundToItemDecimalPlaces(paymentFeeConfiguration.FeeFlatAmount + feeRatioAmount);
        }

        /// <summary>
        /// Builds one line of quantity 1 for the item whose KeyId equals plu, on the given board
        /// and for the given employee, with the current terminal, currency and session values. The
        /// item must be in the global item list, because its fields are read without a check.
        /// </summary>
        public static DocumentBodyBE ITEM_EXTERNAL(
            DbUniversal dbContext,
            Int32 boardNumber,
            Int32 employeeNumber,
            String plu,
            Boolean insertAndSend = true,
            decimal retailPrice = decimal.Zero,
            bool overrideRetailPrice = false)
        {
            ItemBE item = GlobalVars.GlobalListItemBE.Find((ItemBE i) => i.KeyId == plu);
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider(dbContext);
            XConfigTaxesBE primaryTax = null;
            XConfigTaxesBE secondaryTax = null;
            // RetailPrice is the item's RetailPrice1 unless overrideRetailPrice is true; without
            // that flag the retailPrice argument is ignored.
            DocumentBodyBE documentBody = new DocumentBodyBE
            {
                SortLevel = 1,
                PaymentType = 1,
                SaleZoneAreaObjectId = boardNumber,
                SerieId = 1,
                CreationUserId = employeeNumber,
                CloseUserId = employeeNumber,
                SortNumber = 1,
                EntityKeyId = "0",
                ItemKeyId = item.KeyId,
                ItemGroupId = item.GroupId,
                ItemType = item.ItemType,
                Quantity = decimal.One,
                RetailPrice = !overrideRetailPrice ? item.RetailPrice1 : retailPrice,
                TotalDiscounts = decimal.Zero,
                Deleted = false,
                Terminal = IniFile.Terminal,
                NumDocCX = IniFile.TerminalConfiguration.NumDocCX,
                Bar = ItemsSelectionWT.GetInstance().mainWindow.GetBar(),
                Discount = "0",
                DiscountValue = decimal.Zero,
                CurrencyId = GlobalVars.GlobalActualCurrency.Id,
                CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate,
                ItemDescription = item.Description
            };
            // Taxes apply only to items with a nonzero Tax1. A board alternative tax replaces the
            // primary tax and drops the secondary one. Otherwise both taxes come from Tax1 for the
            // configured region.
            if (item.Tax1 != 0)
            {
                XConfigTaxesBE alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(boardNumber, item);
                if (alternativeTax != null)
                {
                    primaryTax = alternativeTax;
                    secondaryTax = null;
                }
                else
                {
                    primaryTax = taxCodeProvider.GetPrimaryTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    secondaryTax = taxCodeProvider.GetSecondaryTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                }
            }
            
            if (primaryTax != null)
            {
                documentBody.TaxId = primaryTax.Id;
                documentBody.TaxValue = primaryTax.Tax;
            }
            if (secondaryTax != null)
            {
                documentBody.SecondTaxId = secondaryTax.Id;
                documentBody.SecondTaxValue = secondaryTax.Tax;
            }
            documentBody.IdShop = IniFile.TerminalConfiguration.IdShop;
            documentBody.OriginWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
            documentBody.Observation = string.Empty;
            documentBody.Shift = GlobalVars.GlobalXConfigBE.Shift;
            documentBody.Session = GlobalVars.GlobalXConfigBE.Session;
            documentBody.SessionDate = DbUtil.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
            documentBody.CreationDate = documentBody.SessionDate;
            // CalculateBody runs once price, taxes and session fields are all set, and a unique
            // sort key is assigned afterwards.
            new DocumentBodyBO(dbContext).CalculateBody(documentBody, true);
            documentBody.SortKey = StringUtils.GetUniqueId(false);
            // With insertAndSend, the line is written to this terminal's pending body table and
            // sent to the board right away; otherwise it is only returned.
            if (insertAndSend)
            {
                new SalesDocumentProvider(dbContext).DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + IniFile.Terminal);
                // Sent as an outside caller: the screen's board is not redrawn while these lines
                // are added, and the pending lines are emptied once they are on the table.
                ItemsSelectionWT.GetInstance().ENVIA(dbContext, boardNumber, employeeNumber);
            }
            return documentBody;
        }
        /// <summary>
        /// Clears long-duration exclusivity locks, then the board locks held by this terminal and
        /// by the mobile, embedded delivery and eCommerce virtual terminals. Any exception is
        /// logged and swallowed: the remaining steps are skipped, but the caller continues.
        /// </summary>
        internal static void ReleaseAllTableLocksForCurrentTerminal()
        {
            try
            {
                TableManager manager = TableManager.GetInstance();

                manager.MarkBoardExclusivityLocksOfLongDurationClearList(true);
                manager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(IniFile.Terminal, true);
                manager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.Mobile), true);
                manager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.Embedded_Delivery), true);
                manager.MarkBoardExclusivityClearLocksIfLocksAreEnabled(VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.eCommerce), true);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
