using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The fixed expenses and revenues of the treasury (table FixedExpensesAndRevenues), a row per
    /// entry with its recurrence.
    /// </summary>
    public class FixedExpensesAndRevenuesProvider
    {
        private static readonly string[] Columns = { "BusinessAccountId", "Name", "CreationDate", "PaymentDate", "EntityType", "EntityKeyId", "AccountHeadingId", "AccountCategoryId", "BalanceType", "Amount", "CurrencyId", "CurrencyRate", "DocReferences", "DocumentTypeId", "DocumentSerieId", "DocumentNumber", "IsPending", "IsPaused", "IsPeriodic", "NextMovementDate", "LastMovementDate", "InitialDate", "FinalDate", "RecurrenceType", "DailyValue", "OnEach" };

        private readonly DbUniversal _currentDb;

        public FixedExpensesAndRevenuesProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>Null when no entry has the id.</summary>
        public FixedExpensesAndRevenues Get(int id)
        {
            return List("WHERE Id = @p_id", _currentDb.CreateParameter("@p_id", id)).FirstOrDefault();
        }

        public int getNextId()
        {
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM FixedExpensesAndRevenues;"));
        }

        /// <summary>The pending entries due by the date.</summary>
        public List<FixedExpensesAndRevenues> GetFixedExpensesAndRevenuesPendingByDate(DateTime finalDate)
        {
            return List("WHERE IsPending = 1 AND PaymentDate <= @p_date", _currentDb.CreateParameter("@p_date", finalDate));
        }

        /// <summary>The pending entries of the business account.</summary>
        public List<FixedExpensesAndRevenues> GetFixedExpensesAndRevenuesPendingByDate(int businessAccount)
        {
            return List("WHERE IsPending = 1 AND BusinessAccountId = @p_account", _currentDb.CreateParameter("@p_account", businessAccount));
        }

        /// <summary>A date not set is stored empty.</summary>
        public bool Save(FixedExpensesAndRevenues value, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO FixedExpensesAndRevenues (Id, " + string.Join(", ", Columns) + ") VALUES (@p_Id, " + string.Join(", ", Columns.Select(c => "@p_" + c)) + ");"
                : "UPDATE FixedExpensesAndRevenues SET " + string.Join(", ", Columns.Select(c => c + " = @p_" + c)) + " WHERE Id = @p_Id;";
            var parameters = new List<IDbDataParameter> { _currentDb.CreateParameter("@p_Id", value.Id) };
            foreach (string column in Columns)
            {
                object field = typeof(FixedExpensesAndRevenues).GetProperty(column).GetValue(value);
                parameters.Add(_currentDb.CreateParameter("@p_" + column, field is DateTime date && date == DateTime.MinValue ? DBNull.Value : field is bool flag ? (flag ? 1 : 0) : field ?? string.Empty));
            }
            _currentDb.ExecuteCommand(sql, parameters.ToArray());
            return true;
        }

        public bool Delete(FixedExpensesAndRevenues value)
        {
            return _currentDb.ExecuteCommand("DELETE FROM FixedExpensesAndRevenues WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", value.Id)) > 0;
        }

        private List<FixedExpensesAndRevenues> List(string where, params IDbDataParameter[] parameters)
        {
            return _currentDb.GetDataTable("SELECT * FROM FixedExpensesAndRevenues " + where + " ORDER BY Id;", parameters).Rows.Cast<DataRow>().Select(DataRowMapper.Fill<FixedExpensesAndRevenues>).ToList();
        }
    }
}
