/*
 * Reads and writes rows of the OnlineOrdersLog table, keyed by order id together with delivery
 * extender id. Save writes through a single insert-or-update statement, Select loads one row by
 * that key pair, and GetAllPendingOrders lists rows whose accept and reject dates are both still
 * at or before the 1900-01-01 placeholder. All reads are turned into entities by GetFromDataRow,
 * and every statement goes through the DbUniversal held in _currentDb, which is set once at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Provider for OnlineOrdersLog table operations
    /// </summary>
    public class OnlineOrdersLogProvider
    {
        /// <summary>
        /// Database handle for every statement in this class; it is assigned only in the
        /// constructors, so one provider instance keeps talking to the same database.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Default constructor
        /// </summary>
        public OnlineOrdersLogProvider()
        {
            // Takes the shared Db.CurrentDatabase; pass a DbUniversal to the other constructor to
            // target a different connection or context.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Constructor with database context
        /// </summary>
        public OnlineOrdersLogProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Save an OnlineOrdersLog entry (insert if new, update if exists)
        /// </summary>
        public void Save(OnlineOrdersLog item)
        {
            // Failures are logged and rethrown, so callers know when the row was not written.
            try
            {
                // Upsert: a new key pair inserts all columns, while an insert that collides with
                // an existing key overwrites OrderDetails and Discarded every time but each date
                // column only when the incoming value is after 1900-01-01. For example, saving an
                // item whose AcceptDate is still the 1900-01-01 placeholder keeps the accept date
                // the row already holds, so a later save cannot wipe a recorded date.
                const string sql = @"
                    INSERT INTO OnlineOrdersLog (OrderId, DeliveryExtenderId, OrderDetails, AcknowledgeData, AcceptDate, RejectDate, Discarded)
                    VALUES (@p_orderId, @p_deliveryExtenderId, @p_orderDetails, @p_acknowledgeData, @p_acceptDate, @p_rejectDate, @p_discarded)
                    ON DUPLICATE KEY UPDATE
                        OrderDetails = @p_orderDetails,
                        AcknowledgeData = CASE WHEN @p_acknowledgeData > DATE('1900-01-01') THEN @p_acknowledgeData ELSE AcknowledgeData END,
                        AcceptDate = CASE WHEN @p_acceptDate > DATE('1900-01-01') THEN @p_acceptDate ELSE AcceptDate END,
                        RejectDate = CASE WHEN @p_rejectDate > DATE('1900-01-01') THEN @p_rejectDate ELSE RejectDate END,
                        Discarded = @p_discarded;";

                // Each placeholder is used both in the VALUES list and in the UPDATE branch, so
                // one parameter per column serves both paths.
                IDbDataParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_orderId", item.OrderId),
                    _currentDb.CreateParameter("@p_deliveryExtenderId", item.DeliveryExtenderId),
                    _currentDb.CreateParameter("@p_orderDetails", item.OrderDetails),
                    _currentDb.CreateParameter("@p_acknowledgeData", item.AcknowledgeData),
                    _currentDb.CreateParameter("@p_acceptDate", item.AcceptDate),
                    _currentDb.CreateParameter("@p_rejectDate", item.RejectDate),
                    _currentDb.CreateParameter("@p_discarded", item.Discarded)
                };

                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<OnlineOrdersLog>GetAllPendingOrders()
        {
            // Pending means neither accepted nor rejected: DATE() drops the time part, and both
            // dates must be on or before the placeholder date. Rows whose AcceptDate or RejectDate
            // is NULL fail the comparison in SQL and are left out.
            const string sql = @"SELECT
                    OrderId, DeliveryExtenderId, OrderDetails, AcknowledgeData, AcceptDate, RejectDate, Discarded
                FROM OnlineOrdersLog
                WHERE 
                    DATE(AcceptDate) <= @p_acceptDate AND
                    DATE(RejectDate) <= @p_rejectDate;";

            List<IDbDataParameter> parameters = new List<IDbDataParameter>
            {
                _currentDb.CreateParameter("@p_acceptDate", new DateTime(1900,1,1)),
                _currentDb.CreateParameter("@p_rejectDate", new DateTime(1900,1,1))
            };

            // Each returned row is mapped through GetFromDataRow, so a table with no rows gives an
            // empty list.
            return _currentDb.GetDataTable(sql, parameters.ToArray()).Rows.Cast<DataRow>().Select(dr => GetFromDataRow(dr)).ToList();
        }

        public OnlineOrdersLog Select(string deliveryExtenderId, string orderId)
        {
            // Both key parts must match, so the same order id under a different delivery extender
            // is a separate row.
            const string sql = @"SELECT
                    OrderId, DeliveryExtenderId, OrderDetails, AcknowledgeData, AcceptDate, RejectDate, Discarded
                FROM OnlineOrdersLog
                WHERE 
                    OrderId = @p_orderId AND
                    DeliveryExtenderId = @p_deliveryExtenderId;;";

            List<IDbDataParameter> parameters = new List<IDbDataParameter>
            {
                _currentDb.CreateParameter("@p_deliveryExtenderId", deliveryExtenderId),
                _currentDb.CreateParameter("@p_orderId", orderId)
            };

            DataRow dr = _currentDb.GetDataRow(sql, parameters.ToArray());
            // Returns null when GetDataRow finds no row, so callers must check before using the
            // result.
            if (dr != null) return GetFromDataRow(dr);
            return null;
        }

        /// <summary>
        /// Insert a new OnlineOrdersLog entry into the database
        /// </summary>
        private void Insert(OnlineOrdersLog item)
        {
            const string sql = @"INSERT INTO OnlineOrdersLog (OrderId, DeliveryExtenderId, OrderDetails, AcknowledgeData, AcceptDate, RejectDate, Discarded) 
                VALUES (@p_orderId, @p_deliveryExtenderId, @p_orderDetails, @p_acknowledgeData, @p_acceptDate, @p_rejectDate, @p_discarded);";

            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_orderId", item.OrderId),
                _currentDb.CreateParameter("@p_deliveryExtenderId", item.DeliveryExtenderId),
                _currentDb.CreateParameter("@p_orderDetails", item.OrderDetails),
                _currentDb.CreateParameter("@p_acknowledgeData", item.AcknowledgeData),
                _currentDb.CreateParameter("@p_acceptDate", item.AcceptDate),
                _currentDb.CreateParameter("@p_rejectDate", item.RejectDate),
                _currentDb.CreateParameter("@p_discarded", item.Discarded)
            };

            _currentDb.ExecuteCommand(sql, parameters.ToArray());
        }

        /// <summary>
        /// Update an existing OnlineOrdersLog entry in the database
        /// </summary>
        private void Update(OnlineOrdersLog item)
        {
            // Unlike Save, this overwrites every date column unconditionally, including with the
            // 1900-01-01 placeholder.
            const string sql = @"UPDATE OnlineOrdersLog 
                SET
                    OrderDetails = @p_orderDetails,
                    AcknowledgeData = @p_acknowledgeData,
                    AcceptDate = @p_acceptDate,
                    RejectDate = @p_rejectDate,
                    Discarded = @p_discarded
                WHERE 
                    OrderId = @p_orderId AND
                    DeliveryExtenderId = @p_deliveryExtenderId;";

            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_orderId", item.OrderId),
                _currentDb.CreateParameter("@p_deliveryExtenderId", item.DeliveryExtenderId),
                _currentDb.CreateParameter("@p_orderDetails", item.OrderDetails),
                _currentDb.CreateParameter("@p_acknowledgeData", item.AcknowledgeData),
                _currentDb.CreateParameter("@p_acceptDate", item.AcceptDate),
                _currentDb.CreateParameter("@p_rejectDate", item.RejectDate),
                _currentDb.CreateParameter("@p_discarded", item.Discarded)
            };

            _currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Delete an OnlineOrdersLog entry from the database
        /// </summary>
        /// <param name="item">OnlineOrdersLog to delete</param>
        private void Delete(OnlineOrdersLog item)
        {
            // Removes the row that matches both key parts; no other field of item is read.
            const string sql = @"DELETE FROM OnlineOrdersLog 
                WHERE 
                    OrderId = @p_orderId AND
                    DeliveryExtenderId = @p_deliveryExtenderId;";

            List<IDbDataParameter> parameters = new List<IDbDataParameter>()
            {
                _currentDb.CreateParameter("@p_orderId", item.OrderId),
                _currentDb.CreateParameter("@p_deliveryExtenderId", item.DeliveryExtenderId)
            };

            _currentDb.ExecuteCommand(sql, parameters.ToArray());
        }

        /// <summary>
        /// Builds the entity column by column. A column is read only when the IsNullOrNotExists
        /// check is false; otherwise the property keeps the default from the new OnlineOrdersLog,
        /// so a row with fewer columns still maps.
        /// </summary>
        private static OnlineOrdersLog GetFromDataRow(DataRow dr)
        {
            OnlineOrdersLog item = new OnlineOrdersLog();

            if (!dr.IsNullOrNotExists("OrderId")) item.OrderId = dr["OrderId"].ToString();
            if (!dr.IsNullOrNotExists("DeliveryExtenderId")) item.DeliveryExtenderId = dr["DeliveryExtenderId"].ToString();
            if (!dr.IsNullOrNotExists("OrderDetails")) item.OrderDetails = dr["OrderDetails"].ToString();
            // Dates go through Convert.ToDateTime and Discarded through Convert.ToBoolean, which
            // also accepts a numeric column, treating zero as false and any other number as true.
            if (!dr.IsNullOrNotExists("AcknowledgeData")) item.AcknowledgeData = Convert.ToDateTime(dr["AcknowledgeData"]);
            if (!dr.IsNullOrNotExists("AcceptDate")) item.AcceptDate = Convert.ToDateTime(dr["AcceptDate"]);
            if (!dr.IsNullOrNotExists("RejectDate")) item.RejectDate = Convert.ToDateTime(dr["RejectDate"]);
            if (!dr.IsNullOrNotExists("Discarded")) item.Discarded = Convert.ToBoolean(dr["Discarded"]);

            return item;
        }
    }
}
