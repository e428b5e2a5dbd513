using System;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// The kitchen status of the order lines (table OrderStatus): one row a line, replaced when
    /// the status changes.
    /// </summary>
    public class OrderStatusBO
    {
        private readonly DbUniversal _currentDb;

        public OrderStatusBO() : this(Db.CurrentDatabase)
        {
        }

        public OrderStatusBO(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>Stores the line's status in place of any it had.</summary>
        public bool Save(OrderStatusBE orderStatus, bool isNew)
        {
            var guid = _currentDb.CreateParameter("@p_guid", orderStatus.DocBodyGuid);
            _currentDb.ExecuteCommand("delete from OrderStatus where DocBodyGuid = @p_guid;", new[] { guid });
            return _currentDb.ExecuteCommand("insert into OrderStatus (Id, DocBodyGuid, Time, Status) values (@p_id, @p_guid, @p_time, @p_status);",
                new[] { _currentDb.CreateParameter("@p_id", orderStatus.Id), _currentDb.CreateParameter("@p_guid", orderStatus.DocBodyGuid),
                        _currentDb.CreateParameter("@p_time", orderStatus.Time), _currentDb.CreateParameter("@p_status", (int)orderStatus.Status) }) > 0;
        }

        /// <summary>True when the kitchen finished the line.</summary>
        public bool IsCompleted(Guid docBodyGuid)
        {
            object status = _currentDb.ExecuteScalarCommand("select Status from OrderStatus where DocBodyGuid = @p_guid;",
                new[] { _currentDb.CreateParameter("@p_guid", docBodyGuid.ToString()) });
            return status != null && status != DBNull.Value && Convert.ToInt32(status) == (int)OrderStatus.Completed;
        }
    }
}
