/*
 * Writes batch rows for a document line, sums item and group quantities and money totals for a
 * table from the temporary sale tables, and checks credit-note refunds against the recorded
 * payment of the origin document. The four table-total methods differ only in the SQL they build.
 * Each passes its SQL to GetTableTotal, which rounds the sum to the currency's decimal places and,
 * under a country and configuration check, adds the tax from GetServiceTaxOnList. That tax method
 * and GetTotalChildrenMenu share the same item-lookup and eligibility helpers. They read the
 * global item, group and configuration lists, so those lists must be loaded before any of these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;
using Ionic.Zip;
using MySqlConnector;
using System.Data.Common;
using Newtonsoft.Json;
using System.Windows;

using Mono.Data.Sqlite;

namespace RalnoRa.Data {
    public partial class SalesDocumentProvider {
        /// <returns>
        /// This is what ExecuteCommand returns. If something goes wrong it may be -1 or -2.
        /// https://msdn.microsoft.com/en-us/library/system.data.common.dbcommand.executenonquery(v=vs.110).aspx
        /// </returns>
        private Int32 InsertBatches(DocumentDetail detail) {
            // Each batch takes eight parameters. The index suffix on every name keeps them unique
            // inside the single multi-statement command built below.
            DbParameter[] p = new DbParameter[detail.Batches.Count * 8];
            int count = 0;
            string finalExec = string.Empty;

            ExtendableObjectDataProvider<ItemBatch> provider = new ExtendableObjectDataProvider<ItemBatch>(this._currentDb);

            for (int i = 0; i < detail.Batches.Count; i++) {
                ItemBatch batch = detail.Batches[i];
                p[count++] = this._currentDb.CreateParameter("@p_guid_" + i.ToString(), batch.Guid);
                p[count++] = this._currentDb.CreateParameter("@p_keyId_" + i.ToString(), batch.KeyId);
                p[count++] = this._currentDb.CreateParameter("@p_itemKeyId_" + i.ToString(), batch.ItemKeyId);
                p[count++] = this._currentDb.CreateParameter("@p_attributeCode_" + i.ToString(), batch.AttributeCode ?? string.Empty);
                p[count++] = this._currentDb.CreateParameter("@p_batchTypeId_" + i.ToString(), batch.BatchTypeId);
                p[count++] = this._currentDb.CreateParameter("@p_expirationDate_" + i.ToString(), batch.ExpirationDate);
                p[count++] = this._currentDb.CreateParameter("@p_productionDate_" + i.ToString(), batch.ProductionDate);
                p[count++] = this._currentDb.CreateParameter("@p_systemEntryDate_" + i.ToString(), batch.SystemEntryDate);

                // MySQL upserts the row and refreshes only ExpirationDate on a key clash.
                // Otherwise the row is inserted if absent and then updated by Guid, so an existing
                // batch still gets the new expiration date.
                if (_currentDb.DbType == DatabaseType.MySql) {
                    finalExec += string.Format(@"INSERT INTO ItemBatch (Guid, KeyId, ItemKeyId, AttributeCode, BatchTypeId, ExpirationDate, ProductionDate, SystemEntryDate) VALUES (@p_guid_{0}, @p_keyId_{0}, @p_itemKeyId_{0}, @p_attributeCode_{0}, @p_batchTypeId_{0}, @p_expirationDate_{0}, @p_productionDate_{0}, @p_systemEntryDate_{0}) ON DUPLICATE KEY UPDATE ExpirationDate = @p_expirationDate_{0};", i);
                }
                else {
                    finalExec += string.Format(@"INSERT OR IGNORE INTO ItemBatch (Guid, KeyId, ItemKeyId, AttributeCode, BatchTypeId, ExpirationDate, ProductionDate, SystemEntryDate) VALUES (@p_guid_{0}, @p_keyId_{0}, @p_itemKeyId_{0}, @p_attributeCode_{0}, @p_batchTypeId_{0}, @p_expirationDate_{0}, @p_productionDate_{0}, @p_systemEntryDate_{0});", i);
                    finalExec += string.Format(@"UPDATE ItemBatch SET ExpirationDate = @p_expirationDate_{0} WHERE Guid = @p_guid_{0};", i);
                }

                // This extra save runs once per batch, inside the loop, before the combined
                // command is executed.
                if (SolroMex.DefaultXDProg == XDProg.EmissorXD && _currentDb.DbType == DatabaseType.MySql) {
                    provider.Save(batch, false);
                }
            }
            // All batch statements run as one command with the whole parameter array, and the
            // method returns that command's result.
            return _currentDb.ExecuteCommand(finalExec, p);
        }

        /// <summary>
        /// Inserts one ItemBatchDetail row per batch in a single multi-row INSERT, with five
        /// parameters per batch.
        /// </summary>
        private Int32 InsertDetailBatches(DocumentDetail detail) {
            DbParameter[] p = new DbParameter[detail.Batches.Count * 5];
            int count = 0;
            string values = string.Empty;

            for (int i = 0; i < detail.Batches.Count; i++) {
                ItemBatch batch = detail.Batches[i];
                p[count++] = this._currentDb.CreateParameter("@p_documentGuid_" + i.ToString(), detail.DocumentGuid);
                p[count++] = this._currentDb.CreateParameter("@p_detailGuid_" + i.ToString(), detail.Guid);
                p[count++] = this._currentDb.CreateParameter("@p_itemBatchKeyId_" + i.ToString(), batch.KeyId);
                p[count++] = this._currentDb.CreateParameter("@p_quantity_" + i.ToString(), batch.Quantity);
                p[count++] = this._currentDb.CreateParameter("@p_batchTypeId_" + i.ToString(), batch.BatchTypeId);

                // The comma is left off for the batch that equals the last one, so that the VALUES
                // list has no trailing separator. For two batches it becomes (…_0, …),(…_1, …).
                if (batch.Equals(detail.Batches.Last())) {
                    values += string.Format("(@p_documentGuid_{0}, @p_detailGuid_{0}, @p_itemBatchKeyId_{0}, @p_quantity_{0}, @p_batchTypeId_{0})", i);
                }
                else {
                    values += string.Format("(@p_documentGuid_{0}, @p_detailGuid_{0}, @p_itemBatchKeyId_{0}, @p_quantity_{0}, @p_batchTypeId_{0}),", i);
                }
            }
            return _currentDb.ExecuteCommand($"INSERT INTO ItemBatchDetail (DocumentGuid, DetailGuid, ItemBatchKeyId, Quantity, BatchTypeId) VALUES {values} ", p);
        }

        private void DeleteDetailBatches(Guid documentGuid) {
            // Rows are removed only while the licence module is active. When it is active, every
            // ItemBatchDetail row of the document is deleted, whatever its detail line.
            if (SolroMex.IsModuleActive(LicenseModules.ModuleLotesPrimavera)) {
                string cmdText = "DELETE FROM ItemBatchDetail WHERE DocumentGuid = @p_documentGuid;";
                _currentDb.ExecuteCommand(cmdText, new DbParameter[] { _currentDb.CreateParameter("@p_documentGuid", documentGuid) });
            }
        }

        /// <summary>
        /// Plain value type with five settable properties and no logic of its own.
        /// </summary>
        public struct PendingConversionDetail {
            public Guid DocumentBodyGuid { get; set; }
            public string ItemKeyId { get; set; }
            public decimal Quantity { get; set; }
            public decimal RefQuantity { get; set; }
            public decimal Available { get; set; }
        }

        /// <summary>
        /// Used by master to get tables total, for export tables, for instance
        /// </summary>
        /// <param name="boardNumber"></param>
        /// <param name="item"></param>
        /// <param name="itemDocAttributeInfo"></param>
        /// <returns></returns>
        public decimal GetItemTblQtyWithNoMenuChilds(int boardNumber, ItemBE item, ItemDocAttributeInfo itemDocAttributeInfo) {
            decimal qnt = decimal.Zero;

            // The terminal's own temp table and the shared tmpdocumentstables are combined with
            // UNION ALL, so identical rows in both are both counted. The NOT clause keeps a row
            // when ItemType is 4, ItemType is 6 or SortLevel is 1.
            string commandText = @"
				select sum(quantity) quantity
				from (
				select ifnull(quantity,0) as quantity, Guid
					from tmpdocumentsbodys<<TERMINAL>>
					where
						SaleZoneAreaObjectId = @p_boardNumber and 
						ItemKeyId = @p_itemKeyId and
                        !(ItemType != 4 and ItemType != 6 and SortLevel != 1)
				union all
				select ifnull(quantity,0) as quantity, Guid
					from tmpdocumentstables
					where
						
						SaleZoneAreaObjectId = @p_boardNumber and
						ItemKeyId = @p_itemKeyId and
                        !(ItemType != 4 and ItemType != 6 and SortLevel != 1)
				)tabx ";

            commandText = commandText.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());

            // There are two fixed parameters plus one id pair per requested attribute. For
            // example, two attributes give six parameters and the joins att0 and att1.
            int dbParametersCount = 2;

            if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes && itemDocAttributeInfo != null && itemDocAttributeInfo.Attributes != null) {
                dbParametersCount += itemDocAttributeInfo.Attributes.Count * 2;
            }

            DbParameter[] p = new DbParameter[dbParametersCount];
            p[0] = _currentDb.CreateParameter("@p_boardNumber", boardNumber);
            p[1] = _currentDb.CreateParameter("@p_itemKeyId", item.KeyId);

            // Attribute filtering applies only when both the item and the document info carry
            // attributes. Each INNER JOIN is appended after the tabx alias, so a row is counted
            // only if it maps to every requested attribute and value.
            if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes && itemDocAttributeInfo != null && itemDocAttributeInfo.Attributes != null) {
                int count = 0;
                for (int i = 0; i < itemDocAttributeInfo.Attributes.Count; i++) {
                    p[2 + count++] = _currentDb.CreateParameter($"@p_attributeid{i}", itemDocAttributeInfo.Attributes[i].ItemAttributeId);
                    p[2 + count++] = _currentDb.CreateParameter(string.Format("@p_attributevalueid{0}", i), itemDocAttributeInfo.Attributes[i].ItemAttributeValueId);

                    commandText += string.Format(" INNER JOIN detailitemattributesmapping AS att{0} ON tabx.Guid = att{0}.detailguid", i);
                    commandText += string.Format(" AND att{0}.attributeid = @p_attributeid{0} AND att{0}.attributevalueid = @p_attributevalueid{0}", i);
                }
            }

            DataRow row = _currentDb.GetDataRow(commandText, p);
            // If no row comes back, qnt keeps its initial zero. If the SUM is NULL because nothing
            // matched, the text does not parse and the next line sets zero.
            if (row != null && !StringUtils.TryGetDecimal(row[0].ToString(), out qnt)) {
                qnt = decimal.Zero;                 // Força indicar zero, se ficar null
            }
            return qnt;
        }

        /// <summary>
        /// Used by master to get total group menu, for group menu, that figure as tables quantity in client and should count when within WO/WOT procedures
        /// </summary>
        /// <param name="itemGroupId"></param>
        /// <returns></returns>
        public decimal GetGroupTblQtyWithNoMenuChilds(int boardNumber, int itemGroupId) {
            // An id that is not in the global group list returns zero without querying the
            // database.
            ItemGroupBE itemGroup = RalnoRa.Utils.GlobalVars.GlobalListItemGroups.FirstOrDefault(o => o.Id == itemGroupId);
            if (itemGroup == null) {
                return decimal.Zero;
            }
            return GetGroupTblQtyWithNoMenuChilds(boardNumber, itemGroup);
        }

        /// <summary>
        /// Used by master to get total group menu, for group menu, that figure as tables quantity in client and should count when within WO/WOT procedures
        /// </summary>
        /// <param name="itemGroup"></param>
        /// <returns></returns>
        public decimal GetGroupTblQtyWithNoMenuChilds(int boardNumber, ItemGroupBE itemGroup) {
            decimal qnt = decimal.Zero;
            // Same union and row filter as the item query, matched on ItemGroupId, with no
            // attribute joins.
            string commandText = @"
                select sum(quantity) quantity
                from (
                select ifnull(quantity,0) as quantity, Guid
                    from tmpdocumentsbodys<<TERMINAL>>
                    where
                        SaleZoneAreaObjectId = @p_boardNumber and 
                        ItemGroupId = @p_itemGroupId and
                        !(ItemType != 4 and ItemType != 6 and SortLevel != 1)
                union all
                select ifnull(quantity,0) as quantity, Guid
                    from tmpdocumentstables
                    where
                        
                        SaleZoneAreaObjectId = @p_boardNumber and
                        ItemGroupId = @p_itemGroupId and
                        !(ItemType != 4 and ItemType != 6 and SortLevel != 1)
                )tabx ";

            commandText = commandText.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());

            DbParameter[] p = new DbParameter[2];
            p[0] = _currentDb.CreateParameter("@p_boardNumber", boardNumber);
            p[1] = _currentDb.CreateParameter("@p_itemGroupId", itemGroup.Id);

            DataRow row = _currentDb.GetDataRow(commandText, p);
            if (row != null && !StringUtils.TryGetDecimal(row[0].ToString(), out qnt)) {
                qnt = decimal.Zero;                 // Força indicar zero, se ficar null
            }
            return qnt;
        }

        private string GetPaymentDetailToRefundMBWay(ItemTransactionDocument document, DocumentReferenceBE transaction) {
            PaymentMBWayDetail mbWay = new PaymentMBWayDetail();
            // Returns the message that IsRefundSucceeded produces, for the document and its
            // reference transaction.
            string errorMessage = mbWay.IsRefundSucceeded(document, transaction);
            return errorMessage;
        }

        private bool IsDocumentMBWayAndCreditNote(string invoiceType, string paymentMechanism) {
            // Exact, case-sensitive match on both codes.
            return invoiceType == "NC" && paymentMechanism == "MW";
        }

        /// <summary>
        /// Gets the PaymentGuitaDetail required by the Guita webservice to make communication with the payment terminal.
        /// Only applies to Credit Notes paid with Guita: the reference detail should exist and have the same amount.
        /// </summary>
        private FunctionResponse GetPaymentDetailToRefundGuita(ItemTransactionDocument document, DocumentReferenceBE transaction) {
            // The response starts as a success. Documents that are not NC, or that were not paid
            // by GA, return it unchanged.
            FunctionResponse response = new FunctionResponse(true);

            if (document.InvoiceType != "NC" || document.PaymentType.PaymentMechanism != "GA") {
                return response;
            }

            PaymentGuitaDetail tmpGuitaPD = new PaymentGuitaDetail();
            GuitaPaymentDetailProvider guitaProvider = new GuitaPaymentDetailProvider(_currentDb);
            // The payment detail is looked up through the origin document of the reference, not
            // through the credit note itself.
            PaymentGuitaDetail guitaPD = guitaProvider.GetByDocumentGuid(transaction.OriginDocumentGuid);

            if (guitaPD == null || document.PaymentType.PaymentMechanism != "GA") {
                response.AppendError(Language.Translate(46465));
                return response;
            }

            // Exact decimal equality is required, so a partial refund of the original amount
            // returns this error.
            if (document.TotalAmount != guitaPD.Amount) {
                response.AppendError(Language.Translate(46466));
                return response;
            }

            // An empty TransactionId skips the terminal call and still returns success. Otherwise
            // any non-empty reply other than Aceitado (case-insensitive) is returned as the error.
            if (guitaPD.TransactionId != Guid.Empty) {
                string msg = tmpGuitaPD.RefundPayment(guitaPD.TransactionId);
                if (!string.IsNullOrEmpty(msg) && !msg.Equals("Aceitado", StringComparison.InvariantCultureIgnoreCase)) {
                    response.AppendError(msg);
                    return response;
                }
            }

            return response;
        }

        private static decimal GetTotalChildrenMenu(DocumentBodyBE doc, bool fromExternalDevice) {
            // Sums only those menu children whose own item passes the service-tax eligibility
            // check.
            return doc.ChildrenMenu.Where(c => ShouldCalculateServiceTaxOnBody(c, fromExternalDevice)).Sum(c => c.Total);
        }

        private static ItemBE GetItemFromDocumentBody(DocumentBodyBE documentBody) {
            // Returns the first global item whose KeyId matches, or null if there is none.
            return GlobalVars.GlobalListItemBE.Find(i => i.KeyId.Equals(documentBody.ItemKeyId));
        }

        private static bool ShouldCalculateServiceTaxOnBody(DocumentBodyBE documentBody, bool fromExternalDevice) {
            ItemBE item = GetItemFromDocumentBody(documentBody);
            if (item == null) {
                return false;
            }
            // Unknown items are never taxed. Otherwise the item's own ServiceTxAuto flag decides,
            // or, for local calls only, either forced global setting differing from -1.
            return item.ServiceTxAuto || (!fromExternalDevice && (GlobalVars.ForcedServiceTaxValue != -1 || GlobalVars.ForcedServiceTax != -1));
        }

        public decimal GetServiceTaxOnList(List<DocumentBodyBE> listDocs, decimal valueServiceTax, bool updateList, ref List<string> listItemKeyIdsToUpdate, bool fromExternalDevice = false) {
            decimal serviceTaxValue = decimal.Zero;
            // The table total counts every body and every menu child, eligible or not. It is the
            // denominator for sharing out a forced fixed value.
            decimal totalInTable = listDocs.Sum(x => x.Total + x.ChildrenMenu.Sum(z => z.Total));
            foreach (DocumentBodyBE docBody in listDocs) {
                decimal bodyTotal = docBody.Total;
                if (docBody.ItemType == (int)ItemType.Menu) {
                    //We need to calculate ServiceTax related to childrenMenu as well
                    bodyTotal += GetTotalChildrenMenu(docBody, fromExternalDevice);
                }
                // A menu's base already includes its eligible children, but the menu line itself
                // still has to pass the checks below.
                if (docBody.ItemKeyId == "9017" || GetItemFromDocumentBody(docBody) == null || !ShouldCalculateServiceTaxOnBody(docBody, fromExternalDevice)) {
                    continue;
                }


                // Percentage mode, also forced for external devices: tax is valueServiceTax
                // percent of the base. For example, a base of 20 at 10 gives 20 × 1.10 − 20 =
                // 2.00.
                if (GlobalVars.ForcedServiceTaxValue == -1 || fromExternalDevice) {
                    decimal totalToTax = 0;
                    if (GlobalVars.GlobalXConfigBE.ServiceTaxAfterDiscount) {
                        // After-discount base: 50 with DiscountValue 10 gives 45.00. The two
                        // listed item types keep bodyTotal unchanged.
                        totalToTax = docBody.ItemType == (int)ItemType.ShipmentCosts || docBody.ItemType == 23
                            ? bodyTotal  //If it's a reference item or ignore tax items, taxation should account for the discount applied to their parent.
                            : Math.Round(bodyTotal - (bodyTotal * (docBody.DiscountValue / 100)), 2, MidpointRounding.AwayFromZero);
                    }
                    else {
                        // A comma decimal separator is turned into a dot before parsing. Any
                        // positive line discount makes the base Quantity × RetailPrice, the price
                        // before the discount, rounded to 2 places.
                        decimal itemDiscount = string.IsNullOrEmpty(docBody.Discount) ? 0 : StringUtils.TryGetDecimal(docBody.Discount.Replace(',', '.'), out decimal tmpDiscount) ? tmpDiscount : 0;
                        totalToTax = itemDiscount > 0 ? Math.Round(docBody.Quantity * docBody.RetailPrice, 2, MidpointRounding.AwayFromZero) : bodyTotal;
                    }

                    serviceTaxValue += (totalToTax * (1 + (valueServiceTax * 0.01m) + 0.000000m)) - totalToTax;
                    // listItemKeyIdsToUpdate must be non-null when updateList is true.
                    if (updateList) {
                        listItemKeyIdsToUpdate.Add(docBody.ItemKeyId);
                    }
                }
                else {
                    // Fixed-value mode: each body gets its share of the value, in proportion to
                    // its total. For example, 30 of a 120 table with value 8 gives 0.25 × 8 = 2,
                    // stored on the body object and saved to tmpdocumentstables only when
                    // updateList is set.
                    decimal totalInBody = bodyTotal;
                    decimal percentageOfTotalInTable = totalInTable == decimal.Zero ? decimal.Zero : totalInBody / totalInTable;
                    docBody.ServiceTaxValue = percentageOfTotalInTable * GlobalVars.ForcedServiceTaxValue;
                    serviceTaxValue += docBody.ServiceTaxValue;
                    if (updateList) {
                        DocumentBodyUpdate(docBody, "tmpdocumentstables");
                    }
                }
            }

            // Only the accumulated sum is rounded, to 2 places away from zero. The individual
            // shares are not rounded.
            return Math.Round(serviceTaxValue, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The current table total after the line and header discounts (TotalAmount), with the same
        /// lines left out and the same service tax as GetTableTotalWithoutDiscounts.
        /// </summary>
        public decimal GetTableTotalWithDiscounts(int tableNumber, bool fromExternalDevice = false, bool tableServiceTxCanceled = false) {
            // tableNumber is an int inserted straight into the SQL text. The trailing fragment
            // drops informative eco-tax items. The quantity result is discarded through out _.
            string sqlTableCommandText = $@"SELECT
    SUM(ifnull(TotalAmount,0) + 0.000000) as Total, SUM(quantity) as Quantity
FROM TmpDocumentsTables
WHERE
    SaleZoneAreaObjectId = {tableNumber}
    and itemkeyid <> '9017' 
    {GenerateInformativeTaxFilterSQL()};";
            return GetTableTotal(sqlTableCommandText, tableNumber, out _, fromExternalDevice, tableServiceTxCanceled);
        }

        /// <summary>
        /// Gets the current table total without discount. Consider [+] sign before column "Total" from select in case that total is empty. Because without [+] in this case the result is "null".
        /// </summary>
        /// <returns></returns>
        public decimal GetTableTotalWithoutDiscounts(int tableNumber, bool fromExternalDevice = false, bool tableServiceTxCanceled = false) {
            string sqlTableCommandText = $@"SELECT
    SUM(ifnull(Total,0) + 0.000000) as Total, SUM(quantity) as Quantity
FROM TmpDocumentsTables
WHERE
    SaleZoneAreaObjectId = {tableNumber}
    and itemkeyid <> '9017' 
    {GenerateInformativeTaxFilterSQL()};";
            decimal qnt = decimal.Zero;
            return GetTableTotal(sqlTableCommandText, tableNumber, out qnt, fromExternalDevice, tableServiceTxCanceled);
        }

        /// <summary>
        /// Gets the current table total without discount. Consider [+] sign before column "Total" from select in case that total is empty. Because without [+] in this case the result is "null".
        /// </summary>
        /// <returns></returns>
        public decimal GetTableTotalWithoutDiscountsAndEntryPrice(int tableNumber, bool fromExternalDevice = false, bool tableServiceTxCanceled = false) {
            // Same as the undiscounted total, and also excludes key 9016.
            string sqlTableCommandText = $@"SELECT
    SUM(ifnull(Total,0) + 0.000000) as Total, SUM(quantity) as Quantity
FROM TmpDocumentsTables
WHERE SaleZoneAreaObjectId = {tableNumber}
    AND itemkeyid <> '9017' 
    AND itemkeyid <> '9016' 
    {GenerateInformativeTaxFilterSQL()};";
            decimal qnt = decimal.Zero;
            return GetTableTotal(sqlTableCommandText, tableNumber, out qnt, fromExternalDevice, tableServiceTxCanceled);
        }

        /// <summary>
        /// Gets the current table total without discount. Consider [+] sign before column "Total" from select in case that total is empty. Because without [+] in this case the result is "null".
        /// </summary>
        /// <returns></returns>
        public decimal GetTableTotalWithoutDiscountsEntryPriceAndMinimumConsumption(int tableNumber, bool fromExternalDevice = false, bool tableServiceTxCanceled = false) {
            // Also excludes keys 9016 and 9002, in addition to 9017 and informative eco-tax items.
            string sqlTableCommandText = $@"SELECT
    SUM(ifnull(Total,0) + 0.000000) as Total, SUM(quantity) as Quantity
FROM TmpDocumentsTables
WHERE SaleZoneAreaObjectId = {tableNumber}
    AND itemkeyid <> '9017' 
    AND itemkeyid <> '9016' 
    AND itemkeyid <> '9002'
    {GenerateInformativeTaxFilterSQL()};";
            decimal qnt = decimal.Zero;
            return GetTableTotal(sqlTableCommandText, tableNumber, out qnt, fromExternalDevice, tableServiceTxCanceled);
        }

        private decimal GetTableTotal(string sqlCommandText, int tableNumber, out decimal qnt, bool fromExternalDevice = false, bool tableServiceTxCanceled = false) {
            decimal total = decimal.Zero;
            qnt = decimal.Zero;

            // The query runs without parameters. qnt is read before the total, so the quantity is
            // returned even when the total fails to parse.
            DataRow row = _currentDb.GetDataRow(sqlCommandText);
            if (row != null) {
                StringUtils.TryGetDecimal(row["Quantity"].ToString(), out qnt);
                if (StringUtils.TryGetDecimal(row["Total"].ToString(), out total)) {
                    // The sum is rounded to the currency's decimal places before any tax is added.
                    // For example, 10.456 with 2 places becomes 10.46.
                    total = Math.Round(total, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                    // Service tax is added only for client country code 55, with service tax
                    // enabled and not cancelled for the table. The tax is computed over all bodies
                    // of the table, with updateList false, so nothing is saved and the key list is
                    // thrown away.
                    if (SolroMex.ClientCountryCode == 55 && GlobalVars.GlobalXConfigBE.UsingServiceTax && !tableServiceTxCanceled) {
                        List<string> dummyKeyIds = new List<string>();
                        List<DocumentBodyBE> documentBodys = GetAllDocumentBody("TmpDocumentsTables", tableNumber, null);
                        if (documentBodys != null) {
                            total += GetServiceTaxOnList(documentBodys, GlobalVars.GlobalServiceTax, false, ref dummyKeyIds, fromExternalDevice);
                        }
                    }
                    return total;
                }
                else
                    return decimal.Zero;
            }
            return decimal.Zero;
        }

        private string GenerateInformativeTaxFilterSQL() {
            string notInInformativeTax = string.Empty;
            // Gathers the key ids of items flagged as informative eco tax, quoted and joined with
            // commas. Single quotes are doubled, so a key O'X becomes 'O''X', and a null key
            // becomes ''.
            string infoTaxKeyIdsCommaSeparated = "'"+ string.Join("','", RalnoRa.Utils.GlobalVars.GlobalListItemBE.Where(item => item.IsInformativeEcoTax()).Select(item => (item.KeyId ?? string.Empty).Replace("'", "''")).ToArray()) + "'";
            if (!string.IsNullOrWhiteSpace(infoTaxKeyIdsCommaSeparated)) {
                // The fragment begins with "and", so callers must place it after an existing WHERE
                // condition. Keys A and B give " and itemkeyid not in ('A','B') ".
                notInInformativeTax = " and itemkeyid not in (" + infoTaxKeyIdsCommaSeparated + ") ";
            }

            return notInInformativeTax;
        }
    }
}
