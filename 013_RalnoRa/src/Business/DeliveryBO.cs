/*
 * Reads and writes delivery records. Insert, update, delete and select forward to the Db layer.
 * GetAllOpenDeliverys and GetAllClosedDeliverys run their own SELECT over the Delivery table and
 * copy each row into a DeliveryBE column by column, differing only in the Status condition.
 * TableExists asks INFORMATION_SCHEMA for a base table in the configured database, using
 * EscapeSqlValue to quote the names it inserts.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class DeliveryBO
    {
        /// <summary>
        /// Created on the first GetInstance call; the class declares no constructor, so the
        /// implicit public one still allows separate instances.
        /// </summary>
        private static DeliveryBO _instance;

        public static DeliveryBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DeliveryBO();
            }
            return _instance;
        }

        #region DATABASE FUNCTIONS

        /// <summary>
        /// Returns the Db.DeliveryInsert result unchanged; DbUpdate, DbDelete and DbSelect do the
        /// same with their own Db calls.
        /// </summary>
        public int DbInsert(DeliveryBE delivery)
        {
            return Db.DeliveryInsert(delivery);
        }

        public int DbUpdate(DeliveryBE delivery)
        {
            return Db.DeliveryUpdate(delivery);
        }

        public int DbDelete(DeliveryBE delivery)
        {
            return Db.DeliveryDelete(delivery);
        }

        public DeliveryBE DbSelect(int deliveryId)
        {
            return Db.DeliverySelect(deliveryId);
        }

        /// <summary>
        /// Returns every delivery whose Status is not 2. A null table or zero rows gives an empty
        /// list. Any exception during the query or the row conversion is logged and gives null, so
        /// callers must handle both an empty list and null.
        /// </summary>
        public List<DeliveryBE> GetAllOpenDeliverys()
        {
            var arr = new List<DeliveryBE>();
            try
            {
                // In SQL, Status <> 2 is not true for a NULL Status, so rows without a status
                // appear in neither this list nor the closed list.
                string sql = @"Select Id,TerminalId, CustomerId, EmployeeId, DeliveryEmployeeId, DocumentNumber, Total, CreationDate, CloseDate , DeliveryTaxItemId, Status, DocumentTypeId, SerieId  From Delivery WHERE Status <> 2";

                var db = Db.CurrentDatabase.GetDataTable(sql);

                if (db != null)
                {
                    for (int i = 0; i < db.Rows.Count; i++)
                    {
                        var el = new DeliveryBE();
                        var row = db.Rows[i];

                        #region "Id"

                        // Each column is copied only when it is not DBNull; a null column leaves
                        // that DeliveryBE property at its default.
                        if (!row.IsNull("Id"))
                            el.Id = System.Convert.ToInt32(row["Id"].ToString());

                        #endregion

                        #region "TerminalId"

                        if (!row.IsNull("TerminalId"))
                            el.TerminalId = System.Convert.ToInt32(row["TerminalId"].ToString());

                        #endregion

                        #region "CustomerId"

                        // CustomerId is kept as text, unlike the other id columns, which go
                        // through Convert.ToInt32.
                        if (!row.IsNull("CustomerId"))
                            el.CustomerId = row["CustomerId"].ToString();

                        #endregion

                        #region "EmployeeId"

                        if (!row.IsNull("EmployeeId"))
                            el.EmployeeId = System.Convert.ToInt32(row["EmployeeId"].ToString());

                        #endregion
                        #region "DeliveryEmployeeId"

                        if (!row.IsNull("DeliveryEmployeeId"))
                            el.DeliveryEmployeeId = System.Convert.ToInt32(row["DeliveryEmployeeId"].ToString());

                        #endregion

                        #region "DocumentNumber"

                        if (!row.IsNull("DocumentNumber"))
                            el.DocumentNumber = System.Convert.ToInt32(row["DocumentNumber"].ToString());

                        #endregion

                        #region "Total"

                        // Total is converted from its string form by StringUtils.StringToDecimal
                        // rather than by Convert.
                        if (!row.IsNull("Total"))
                            el.Total = StringUtils.StringToDecimal(row["Total"].ToString());

                        #endregion

                        #region "CreationDate"

                        // Dates are rebuilt by parsing their string form with Convert.ToDateTime,
                        // which uses the current culture.
                        if (!row.IsNull("CreationDate"))
                            el.CreationDate = System.Convert.ToDateTime(row["CreationDate"].ToString());

                        #endregion

                        #region "CloseDate"

                        if (!row.IsNull("CloseDate"))
                            el.CloseDate = System.Convert.ToDateTime(row["CloseDate"].ToString());

                        #endregion

                        #region "DeliveryTaxItemId"

                        if (!row.IsNull("DeliveryTaxItemId"))
                            el.DeliveryTaxItemId = System.Convert.ToInt32(row["DeliveryTaxItemId"].ToString());

                        #endregion

                        #region "Status"

                        if (!row.IsNull("Status"))
                            el.Status = System.Convert.ToInt32(row["Status"].ToString());

                        #endregion

                        #region "DocumentTypeId"

                        if (!row.IsNull("DocumentTypeId"))
                            el.DocumentTypeId = System.Convert.ToInt32(row["DocumentTypeId"].ToString());

                        #endregion

                        #region "SerieId"

                        if (!row.IsNull("SerieId"))
                            el.SerieId = System.Convert.ToInt32(row["SerieId"].ToString());

                        #endregion

                        arr.Add(el);
                    }

                    return arr;
                }

                return arr;

            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetAllOpenDeliverys but keeps only rows whose Status is exactly 2; the same
        /// empty-list and null-on-exception results apply.
        /// </summary>
        public List<DeliveryBE> GetAllClosedDeliverys()
        {
            var arr = new List<DeliveryBE>();
            try
            {
                // Uses the same column list and row mapping as the open query, so a change to
                // either has to be made in both methods.
                string sql = @"Select Id,TerminalId, CustomerId, EmployeeId, DeliveryEmployeeId, DocumentNumber, Total, CreationDate, CloseDate , DeliveryTaxItemId, Status, DocumentTypeId, SerieId  From Delivery WHERE Status = 2";

                var db = Db.CurrentDatabase.GetDataTable(sql);

                if (db != null)
                {
                    for (int i = 0; i < db.Rows.Count; i++)
                    {
                        var el = new DeliveryBE();
                        var row = db.Rows[i];

                        #region "Id"

                        if (!row.IsNull("Id"))
                            el.Id = System.Convert.ToInt32(row["Id"].ToString());

                        #endregion

                        #region "TerminalId"

                        if (!row.IsNull("TerminalId"))
                            el.TerminalId = System.Convert.ToInt32(row["TerminalId"].ToString());

                        #endregion

                        #region "CustomerId"

                        if (!row.IsNull("CustomerId"))
                            el.CustomerId = row["CustomerId"].ToString();

                        #endregion

                        #region "EmployeeId"

                        if (!row.IsNull("EmployeeId"))
                            el.EmployeeId = System.Convert.ToInt32(row["EmployeeId"].ToString());

                        #endregion

                        #region "DeliveryEmployeeId"

                        if (!row.IsNull("DeliveryEmployeeId"))
                            el.DeliveryEmployeeId = System.Convert.ToInt32(row["DeliveryEmployeeId"].ToString());

                        #endregion

                        #region "DocumentNumber"

                        if (!row.IsNull("DocumentNumber"))
                            el.DocumentNumber = System.Convert.ToInt32(row["DocumentNumber"].ToString());

                        #endregion

                        #region "Total"

                        if (!row.IsNull("Total"))
                            el.Total = StringUtils.StringToDecimal(row["Total"].ToString());

                        #endregion

                        #region "CreationDate"

                        if (!row.IsNull("CreationDate"))
                            el.CreationDate = System.Convert.ToDateTime(row["CreationDate"].ToString());

                        #endregion

                        #region "CloseDate"

                        if (!row.IsNull("CloseDate"))
                            el.CloseDate = System.Convert.ToDateTime(row["CloseDate"].ToString());

                        #endregion

                        #region "DeliveryTaxItemId"

                        if (!row.IsNull("DeliveryTaxItemId"))
                            el.DeliveryTaxItemId = System.Convert.ToInt32(row["DeliveryTaxItemId"].ToString());

                        #endregion

                        #region "Status"

                        if (!row.IsNull("Status"))
                            el.Status = System.Convert.ToInt32(row["Status"].ToString());

                        #endregion

                        #region "DocumentTypeId"

                        if (!row.IsNull("DocumentTypeId"))
                            el.DocumentTypeId = System.Convert.ToInt32(row["DocumentTypeId"].ToString());

                        #endregion

                        #region "SerieId"

                        if (!row.IsNull("SerieId"))
                            el.SerieId = System.Convert.ToInt32(row["SerieId"].ToString());

                        #endregion

                        arr.Add(el);
                    }

                    return arr;
                }

                return arr;

            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when INFORMATION_SCHEMA reports a base table with the given name in
        /// the schema named by IniFile.DbName. Views do not count, and a null result, zero rows or
        /// a logged exception all give false.
        /// </summary>
        public bool TableExists(string tableName)
        {
            var data = new System.Data.DataTable();

            // The schema name is escaped as it is concatenated; the table name, also escaped,
            // replaces the <<TABLENAME>> marker afterwards.
            string sql = @"SELECT 1 FROM INFORMATION_SCHEMA.Tables     where
        TABLE_NAME = '<<TABLENAME>>' AND Table_Type='BASE TABLE' and table_schema = '" + EscapeSqlValue(IniFile.DbName) + "';";
            sql = sql.Replace("<<TABLENAME>>", EscapeSqlValue(tableName));

            try
            {
                data = Db.CurrentDatabase.GetDataTable(sql);
                if (data != null)
                {
                    if (data.Rows.Count > 0)
                        return true;
                    return false;
                }
                return false;
            }
            catch (System.Exception exception)
            {
                Log.Write(exception);
                return false;
            }
        }

        /// <summary>
        /// Doubles each backslash and each single quote so that the value stays inside a
        /// single-quoted SQL literal; for example, O'Brien\x becomes O''Brien\\x. A null value is
        /// returned as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion
    }
}
