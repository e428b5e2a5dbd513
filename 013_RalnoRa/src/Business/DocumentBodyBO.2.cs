using System;
using System.Data;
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
    }
}
