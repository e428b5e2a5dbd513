using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The customer groups (table EntityGroups) whose values are the defaults of their members.
    /// </summary>
    public class EntityGroupsProvider
    {
        private readonly DbUniversal _currentDb;

        public EntityGroupsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public List<EntityGroups> GetAll()
        {
            return _currentDb.GetDataTable("SELECT * FROM EntityGroups ORDER BY Id;").Rows.Cast<DataRow>().Select(DataRowMapper.Fill<EntityGroups>).ToList();
        }

        /// <summary>Null when no group has the id.</summary>
        public EntityGroups Get(int id)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM EntityGroups WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
            return row == null ? null : DataRowMapper.Fill<EntityGroups>(row);
        }

        public int GetNextFreeEntityGroupId()
        {
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM EntityGroups;"));
        }

        public bool Save(EntityGroups group, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO EntityGroups (Id, Description, DefaultPaymentMode, DefaultPaymentType, PriceLine, AlertCredit, LimitCreditType, LimitCredit, LimitDays, Discount) VALUES (@p_id, @p_description, @p_paymentMode, @p_paymentType, @p_priceLine, @p_alertCredit, @p_limitCreditType, @p_limitCredit, @p_limitDays, @p_discount);"
                : "UPDATE EntityGroups SET Description = @p_description, DefaultPaymentMode = @p_paymentMode, DefaultPaymentType = @p_paymentType, PriceLine = @p_priceLine, AlertCredit = @p_alertCredit, LimitCreditType = @p_limitCreditType, LimitCredit = @p_limitCredit, LimitDays = @p_limitDays, Discount = @p_discount WHERE Id = @p_id;";
            _currentDb.ExecuteCommand(sql,
                _currentDb.CreateParameter("@p_id", group.Id),
                _currentDb.CreateParameter("@p_description", group.Description ?? string.Empty),
                _currentDb.CreateParameter("@p_paymentMode", group.DefaultPaymentMode),
                _currentDb.CreateParameter("@p_paymentType", group.DefaultPaymentType),
                _currentDb.CreateParameter("@p_priceLine", group.PriceLine),
                _currentDb.CreateParameter("@p_alertCredit", group.AlertCredit),
                _currentDb.CreateParameter("@p_limitCreditType", (int)group.LimitCreditType),
                _currentDb.CreateParameter("@p_limitCredit", group.LimitCredit),
                _currentDb.CreateParameter("@p_limitDays", group.LimitDays),
                _currentDb.CreateParameter("@p_discount", group.Discount));
            return true;
        }

        public bool Delete(int id)
        {
            return _currentDb.ExecuteCommand("DELETE FROM EntityGroups WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id)) > 0;
        }
    }
}
