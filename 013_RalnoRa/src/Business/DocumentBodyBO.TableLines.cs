using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// The table and terminal operations of the POS on the temporary line tables: counting, clearing
    /// and totalling a table's lines. tableName is one of the line tables (TmpDocumentsTables,
    /// TmpDocumentsBodys + terminal, DocumentsBodys...), written into the SQL as the table's name.
    /// </summary>
    public partial class DocumentBodyBO
    {
        private IDbDataParameter Parameter(string name, object value)
        {
            return _currentDb.CreateParameter(name, value);
        }

        /// <summary>
        /// How many lines the table has in tableName (cancelled lines waiting for the kitchen included).
        /// </summary>
        public int CountTableDocuments(string tableName, int tableNumber)
        {
            object count = _currentDb.ExecuteScalarCommand($"SELECT COUNT(*) FROM {tableName} WHERE SaleZoneAreaObjectId = @p_table",
                Parameter("@p_table", tableNumber));
            return count == null || count == DBNull.Value ? 0 : Convert.ToInt32(count);
        }

        /// <summary>
        /// True when tableName holds any line.
        /// </summary>
        public bool VerifyRecordsOnTable(string tableName)
        {
            object count = _currentDb.ExecuteScalarCommand($"SELECT COUNT(*) FROM {tableName}");
            return count != null && count != DBNull.Value && Convert.ToInt32(count) > 0;
        }

        public void DeleteAllTableDocuments(string tableName, int tableNumber)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE SaleZoneAreaObjectId = @p_table", Parameter("@p_table", tableNumber));
        }

        /// <summary>
        /// The lines of the table that this terminal put there.
        /// </summary>
        public void DeleteAllDocumentsOfTerminal(string tableName, int tableNumber, int terminal)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE SaleZoneAreaObjectId = @p_table AND Terminal = @p_terminal",
                Parameter("@p_table", tableNumber), Parameter("@p_terminal", terminal));
        }

        /// <summary>
        /// The complement lines (ItemType.Complement) of the table that this terminal put there.
        /// </summary>
        public void DeleteAllComplementItemsOfTerminal(string tableName, int tableNumber, int terminal)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE SaleZoneAreaObjectId = @p_table AND Terminal = @p_terminal AND ItemType = @p_type",
                Parameter("@p_table", tableNumber), Parameter("@p_terminal", terminal), Parameter("@p_type", (int)ItemType.Complement));
        }

        /// <summary>
        /// The lines of one document (type, series and number).
        /// </summary>
        public void DeleteAllDocumentsOfNumber(string tableName, int documentTypeId, int serieId, int number)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE DocumentTypeId = @p_type AND SerieId = @p_serie AND Number = @p_number",
                Parameter("@p_type", documentTypeId), Parameter("@p_serie", serieId), Parameter("@p_number", number));
        }

        /// <summary>
        /// The cancelled lines (Deleted) of tableName, once the cancellations have been sent.
        /// </summary>
        public void DeleteAllCancellation(string tableName)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName} WHERE Deleted = @p_deleted", Parameter("@p_deleted", true));
        }

        public void DeleteAllDocuments(string tableName)
        {
            _currentDb.ExecuteCommand($"DELETE FROM {tableName}");
        }

        /// <summary>
        /// What the table owes after line and header discounts (SUM of TotalAmount), with the service
        /// tax where the installation charges it and the table has not cancelled it.
        /// </summary>
        public decimal GetTableTotalWithDiscounts(int tableNumber, bool fromExternalDevice = false, bool tableServiceTxCanceled = false)
        {
            return _salesDocumentProvider.GetTableTotalWithDiscounts(tableNumber, fromExternalDevice, tableServiceTxCanceled);
        }

        /// <summary>
        /// As GetTableTotalWithDiscounts; totalWithoutDiscounts is the table's total before the
        /// discounts, so that a table whose lines are all discounted is still seen to have sales.
        /// </summary>
        public decimal GetTableTotalWithDiscounts(int tableNumber, out decimal totalWithoutDiscounts, bool fromExternalDevice = false,
            bool tableServiceTxCanceled = false, bool ignoreServiceTaxOption = false)
        {
            bool noServiceTax = tableServiceTxCanceled || ignoreServiceTaxOption;
            totalWithoutDiscounts = _salesDocumentProvider.GetTableTotalWithoutDiscounts(tableNumber, fromExternalDevice, noServiceTax);
            return _salesDocumentProvider.GetTableTotalWithDiscounts(tableNumber, fromExternalDevice, noServiceTax);
        }

        /// <summary>
        /// The header discount (percentage) that the table's lines carry, 0 when none.
        /// </summary>
        public decimal GetTableDiscount(int tableNumber)
        {
            object discount = _currentDb.ExecuteScalarCommand(
                "SELECT MAX(DiscountValue) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @p_table AND ItemType <> 10 AND ItemType <> 23",
                Parameter("@p_table", tableNumber));
            return discount == null || discount == DBNull.Value ? 0 : Convert.ToDecimal(discount);
        }

        /// <summary>
        /// The amount the table's header (global) discount takes off its lines: the sum of their
        /// HeaderDiscountAmount, 0 when none.
        /// </summary>
        public decimal GetTableHeaderDiscountAmount(int tableNumber)
        {
            object amount = _currentDb.ExecuteScalarCommand(
                "SELECT SUM(HeaderDiscountAmount) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @p_table",
                Parameter("@p_table", tableNumber));
            return amount == null || amount == DBNull.Value ? 0 : Convert.ToDecimal(amount);
        }

        /// <summary>
        /// The service tax percentage the table pays (10 for 10%): 0 when the installation does not
        /// charge service tax or the table's is cancelled or suspended; otherwise the one forced at
        /// the till (GlobalVars.ForcedServiceTax, not for an external device) or the configured one.
        /// </summary>
        public decimal GetServiceTaxRatio(SaleZoneAreaObjectBE table, bool fromExternalDevice)
        {
            if (table == null || GlobalVars.GlobalXConfigBE == null || !GlobalVars.GlobalXConfigBE.UsingServiceTax
                || table.ServiceTxCanceled || table.ServiceTxSuspended)
            {
                return 0;
            }

            if (!fromExternalDevice && GlobalVars.ForcedServiceTax != -1)
            {
                return GlobalVars.ForcedServiceTax;
            }

            return GlobalVars.GlobalServiceTax;
        }

        /// <summary>
        /// Stores again a line of the cancelled lines' record (DocumentsBodysDeleted), found by its
        /// Guid: a line cancelled again grows the quantity recorded for it.
        /// </summary>
        public int UpdateDocumentsBodysDeleted(DocumentBodyBE body)
        {
            return DbUpdateByGuid(body, "DocumentsBodysDeleted");
        }

        /// <summary>
        /// The delivery costs (ItemType.ShipmentCosts lines) on the table.
        /// </summary>
        public decimal GetShippingTotal(int tableNumber)
        {
            return SumTableAmount(tableNumber, "ItemType = " + (int)ItemType.ShipmentCosts);
        }

        /// <summary>
        /// What the table owes leaving out the cash movements (ItemType.CashIn and CashOut lines).
        /// </summary>
        public decimal GetCurrentTotalWithoutItemTypeCash(int tableNumber)
        {
            return SumTableAmount(tableNumber, $"ItemType <> {(int)ItemType.CashIn} AND ItemType <> {(int)ItemType.CashOut}");
        }

        private decimal SumTableAmount(int tableNumber, string condition)
        {
            object total = _currentDb.ExecuteScalarCommand(
                $"SELECT SUM(TotalAmount) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @p_table AND {condition}",
                Parameter("@p_table", tableNumber));
            return total == null || total == DBNull.Value ? 0 : Convert.ToDecimal(total);
        }

        /// <summary>
        /// The last document of the table that charged its entry (a line of the entry price item
        /// 9016), or null when the entry was not paid in a separate document.
        /// </summary>
        public DocumentHeaderBE GetPaidEntranceHeader(int tableNumber)
        {
            object id = _currentDb.ExecuteScalarCommand(
                @"SELECT h.Id FROM DocumentsHeaders h WHERE h.SaleZoneAreaObjectId = @p_table
                  AND EXISTS (SELECT 1 FROM DocumentsBodys b WHERE b.DocumentTypeId = h.DocumentTypeId AND b.SerieId = h.SerieId
                              AND b.Number = h.Number AND b.ItemKeyId = @p_entry)
                  ORDER BY h.Id DESC LIMIT 1",
                Parameter("@p_table", tableNumber), Parameter("@p_entry", EntryPriceItemKeyId));
            return id == null || id == DBNull.Value ? null : new DocumentHeaderBO(_currentDb).DbSelect(Convert.ToInt32(id), "DocumentsHeaders");
        }

        /// <summary>
        /// The entry price line (item 9016) of the document.
        /// </summary>
        public DocumentBodyBE GetPaidEntranceBody(DocumentHeaderBE header)
        {
            return header == null ? null : GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys")?
                .FirstOrDefault(b => b.ItemKeyId == EntryPriceItemKeyId);
        }

        /// <summary>
        /// The entry may be charged on the table while it has not been paid, neither in a document of
        /// the table nor by an entry price line on it.
        /// </summary>
        public bool VerifyForEntrance(int tableNumber)
        {
            return GetPaidEntranceHeader(tableNumber) == null
                && !GetAllTableDocuments("TmpDocumentsTables", tableNumber).Any(b => b.ItemKeyId == EntryPriceItemKeyId);
        }

        private const string EntryPriceItemKeyId = "9016";
        private const string NonFiscalAdvanceItemKeyId = "9017";

        /// <summary>
        /// A payment taken on the table before its bill (a non-fiscal advance, item 9017): a line of
        /// the value, of the payment type, that the bill's payment then counts (CalculateAdvanceForTableAmount)
        /// and the table's totals leave out. Its TotalAmount stays 0: the bill's header (CalculateHeader) sums
        /// the lines' TotalAmount, and the advance is not one of the things sold.
        /// </summary>
        public void ApplyNonFiscalAdvancedPayment(int tableNumber, decimal value, int paymentTypeId, int userId)
        {
            ItemBE item = GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(NonFiscalAdvanceItemKeyId)
                ? GlobalVars.GlobalDictionaryItems[NonFiscalAdvanceItemKeyId]
                : ItemProvider.CreateOrUpdateReservedItem(_currentDb, NonFiscalAdvanceItemKeyId, "Adiantamento", 0, new TaxProvider(_currentDb).GetDiscountTaxes());
            DocumentBodyBE body = GetDocumentBody(tableNumber, item, 1, value, userId);
            body.Total = value;
            body.PaymentType = paymentTypeId;
            DbInsert(body, "TmpDocumentsTables");
        }

        /// <summary>
        /// Copies the lines of a table to another table (the tables paid together in one bill): the
        /// copies keep the lines' Guids, so that once the bill is saved RemovePaidLinesFromTables takes
        /// the paid lines off their own tables.
        /// </summary>
        public void CopyToTemporaryTable(string tableName, int sourceTableNumber, int destinationTableNumber)
        {
            foreach (DocumentBodyBE body in GetAllTableDocuments(tableName, sourceTableNumber))
            {
                body.Id = 0;
                body.SaleZoneAreaObjectId = destinationTableNumber;
                DbInsert(body, tableName);
            }
        }

        /// <summary>
        /// Takes off the open tables the lines that the saved document paid (those with its lines'
        /// Guids), after several tables were paid in one bill.
        /// </summary>
        public void RemovePaidLinesFromTables(Guid documentGuid)
        {
            _currentDb.ExecuteCommand("DELETE FROM TmpDocumentsTables WHERE Guid IN (SELECT Guid FROM DocumentsBodys WHERE DocumentGuid = @p_guid)",
                Parameter("@p_guid", documentGuid.ToString()));
        }

        public void DeleteFromTemporaryTable(string tableName, int tableNumber)
        {
            DeleteAllTableDocuments(tableName, tableNumber);
        }

        // The lines of a table as they were when its bill was started, by table (BackupTableOrders).
        private static readonly Dictionary<int, List<DocumentBodyBE>> TableOrdersBackup = new Dictionary<int, List<DocumentBodyBE>>();

        /// <summary>
        /// Keeps the table's lines before a bill changes them, so RestoreTableOrders can put them back
        /// if the payment is cancelled or fails.
        /// </summary>
        public void BackupTableOrders(int tableNumber)
        {
            lock (TableOrdersBackup)
                TableOrdersBackup[tableNumber] = GetAllTableDocuments("TmpDocumentsTables", tableNumber);
        }

        /// <summary>
        /// Puts back the lines the table had at BackupTableOrders (nothing when there is no backup).
        /// </summary>
        public void RestoreTableOrders(int tableNumber)
        {
            List<DocumentBodyBE> backup;
            lock (TableOrdersBackup)
                if (!TableOrdersBackup.TryGetValue(tableNumber, out backup))
                    return;

            DeleteAllTableDocuments("TmpDocumentsTables", tableNumber);
            foreach (DocumentBodyBE body in backup)
                DbInsert(body, "TmpDocumentsTables");
        }

        /// <summary>
        /// Drops the table's backup once its bill is done.
        /// </summary>
        public void DeleteTemporaryTableOrders(int tableNumber)
        {
            lock (TableOrdersBackup)
                TableOrdersBackup.Remove(tableNumber);
        }

        /// <summary>
        /// Adds each line's service tax to its totals (for a document saved with the service in its
        /// lines); DecreaseServiceAndTotal takes it off again.
        /// </summary>
        public void IncreaseServiceAndTotal(ref List<DocumentBodyBE> bodys)
        {
            ChangeServiceAndTotal(bodys, 1);
        }

        public void DecreaseServiceAndTotal(ref List<DocumentBodyBE> bodys)
        {
            ChangeServiceAndTotal(bodys, -1);
        }

        private static void ChangeServiceAndTotal(List<DocumentBodyBE> bodys, int sign)
        {
            if (bodys == null)
                return;

            foreach (DocumentBodyBE body in bodys)
            {
                body.Total += sign * body.ServiceTaxValue;
                body.TotalAmount += sign * body.ServiceTaxValue;
            }
        }

        /// <summary>
        /// The lines that make up the menu (or pizza) at the sort level: those hanging under a parent.
        /// </summary>
        public List<DocumentBodyBE> GetDocumentBodyFromCombos(int sortLevel, string tableName)
        {
            return (_salesDocumentProvider.GetAllDocumentBody(tableName) ?? new List<DocumentBodyBE>())
                .Where(b => b.SortLevel == sortLevel && b.ParentGuid != Guid.Empty).ToList();
        }
    }
}
