using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The treasury budgets (table BusinessAccountBudget): a budget is the rows sharing a BudgetId,
    /// one per entity, for one year of one kind of entity (EntityDescription) and owner (SecundaryId).
    /// </summary>
    public class BudgetProvider
    {
        private static readonly string[] Columns = { "BudgetId", "Year", "EntityId", "EntityDescription", "M1", "M2", "M3", "M4", "M5", "M6", "M7", "M8", "M9", "M10", "M11", "M12", "T1", "T2", "T3", "T4", "T5", "T6", "T7", "T8", "T9", "T10", "T11", "T12", "SecundaryId" };

        private readonly DbUniversal _currentDb;

        public BudgetProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public BusinessAccountBudget Get(int id)
        {
            return List("WHERE Id = @p_id", P("@p_id", id)).FirstOrDefault();
        }

        public List<BusinessAccountBudget> GetAll()
        {
            return List(string.Empty);
        }

        public List<BusinessAccountBudget> GetAllByBudget(int budgetId)
        {
            return List("WHERE BudgetId = @p_budgetId", P("@p_budgetId", budgetId));
        }

        public bool Save(BusinessAccountBudget value, bool isNew)
        {
            if (isNew && value.Id == 0)
                value.Id = GetNextFreeId();
            string sql = isNew
                ? "INSERT INTO BusinessAccountBudget (Id, " + string.Join(", ", Columns) + ") VALUES (@p_Id, " + string.Join(", ", Columns.Select(c => "@p_" + c)) + ");"
                : "UPDATE BusinessAccountBudget SET " + string.Join(", ", Columns.Select(c => c + " = @p_" + c)) + " WHERE Id = @p_Id;";
            var parameters = new List<IDbDataParameter> { P("@p_Id", value.Id) };
            foreach (string column in Columns)
                parameters.Add(P("@p_" + column, typeof(BusinessAccountBudget).GetProperty(column).GetValue(value) ?? (column == "SecundaryId" ? (object)DBNull.Value : string.Empty)));
            return _currentDb.ExecuteCommand(sql, parameters.ToArray()) > 0;
        }

        public bool Delete(BusinessAccountBudget value)
        {
            return _currentDb.ExecuteCommand("DELETE FROM BusinessAccountBudget WHERE Id = @p_id;", P("@p_id", value.Id)) > 0;
        }

        /// <summary>Removes the entity's rows in every budget whose description starts with the one given ("ItemsGroups" takes "ItemsGroups5").</summary>
        public void DeleteByDescriptionEntityId(int entityId, string entityDescription)
        {
            _currentDb.ExecuteCommand("DELETE FROM BusinessAccountBudget WHERE EntityId = @p_entityId AND EntityDescription LIKE @p_description;",
                P("@p_entityId", entityId), P("@p_description", entityDescription + "%"));
        }

        /// <summary>Removes the budgets of the owner (a user's budgets) whose description starts with the one given.</summary>
        public void DeleteByDescriptionSecundaryId(int secundaryId, string entityDescription)
        {
            _currentDb.ExecuteCommand("DELETE FROM BusinessAccountBudget WHERE SecundaryId = @p_secundaryId AND EntityDescription LIKE @p_description;",
                P("@p_secundaryId", secundaryId.ToString()), P("@p_description", entityDescription + "%"));
        }

        public int GetNextFreeId()
        {
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM BusinessAccountBudget;"));
        }

        public int GetNextFreeBudgetId()
        {
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT COALESCE(MAX(BudgetId), 0) + 1 FROM BusinessAccountBudget;"));
        }

        /// <summary>The years that have a budget of this kind and owner, in order.</summary>
        public List<int> getBudgetList(string entityDescription, string secundaryId)
        {
            var parameters = new List<IDbDataParameter> { P("@p_description", entityDescription) };
            DataTable table = _currentDb.GetDataTable("SELECT DISTINCT Year FROM BusinessAccountBudget WHERE EntityDescription = @p_description AND " + Owner(secundaryId, parameters) + " ORDER BY Year;", parameters.ToArray());
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Year"])).ToList();
        }

        /// <summary>The budget id of the year's budget, 0 when the year has none.</summary>
        public int getCurrentBudgetID(string entityDescription, int year, string secundaryId)
        {
            var parameters = new List<IDbDataParameter> { P("@p_description", entityDescription), P("@p_year", year) };
            object value = _currentDb.ExecuteScalarCommand("SELECT MAX(BudgetId) FROM BusinessAccountBudget WHERE EntityDescription = @p_description AND Year = @p_year AND " + Owner(secundaryId, parameters) + ";", parameters.ToArray());
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>The stored rows of the year's budget.</summary>
        public List<BusinessAccountBudget> getBudgetEntriesList(string entityDescription, int year, string secundaryId)
        {
            var parameters = new List<IDbDataParameter> { P("@p_description", entityDescription), P("@p_year", year) };
            return List("WHERE EntityDescription = @p_description AND Year = @p_year AND " + Owner(secundaryId, parameters), parameters.ToArray());
        }

        /// <summary>
        /// A row for each entity of the entity table (filtered by the where clause, which names the
        /// table), with its stored values in the year's budget or, when it has none, a new empty row.
        /// </summary>
        public List<BusinessAccountBudget> getBudgetFullEntriesList(string entityDescription, int year, string entityDataTableName, string entityIdString, string secundaryId, string whereClause)
        {
            string id = entityDataTableName + "." + (entityIdString ?? "Id");
            var parameters = new List<IDbDataParameter> { P("@p_description", entityDescription), P("@p_year", year) };
            string sql = "SELECT " + id + " AS EntityId, " + string.Join(", ", new[] { "Id" }.Concat(Columns.Where(c => c != "EntityId")).Select(c => "b." + c)) +
                " FROM " + entityDataTableName + " LEFT JOIN BusinessAccountBudget b ON b.EntityId = " + id + " AND b.EntityDescription = @p_description AND b.Year = @p_year AND " +
                Owner(secundaryId, parameters, "b.") + " " + whereClause + " ORDER BY " + id + ";";
            List<BusinessAccountBudget> rows = _currentDb.GetDataTable(sql, parameters.ToArray()).Rows.Cast<DataRow>().Select(DataRowMapper.Fill<BusinessAccountBudget>).ToList();
            foreach (BusinessAccountBudget row in rows.Where(r => r.Id == 0))
                NewRow(row, entityDescription, year, secundaryId);
            return rows;
        }

        /// <summary>The year's row of the entries without an entity (EntityId -1); a new empty one when it has none.</summary>
        public BusinessAccountBudget GetNullEntity(string entityDescription, int year, string secundaryId, string whereClause)
        {
            var parameters = new List<IDbDataParameter> { P("@p_description", entityDescription), P("@p_year", year) };
            return List("WHERE EntityDescription = @p_description AND Year = @p_year AND " + Owner(secundaryId, parameters) + " AND EntityId = -1", parameters.ToArray()).FirstOrDefault()
                ?? NewRow(new BusinessAccountBudget { EntityId = -1 }, entityDescription, year, secundaryId);
        }

        private static BusinessAccountBudget NewRow(BusinessAccountBudget row, string entityDescription, int year, string secundaryId)
        {
            row.EntityDescription = entityDescription;
            row.Year = year;
            row.SecundaryId = secundaryId;
            row.T1 = row.T2 = row.T3 = row.T4 = row.T5 = row.T6 = row.T7 = row.T8 = row.T9 = row.T10 = row.T11 = row.T12 = 2;
            return row;
        }

        private string Owner(string secundaryId, List<IDbDataParameter> parameters, string prefix = "")
        {
            if (secundaryId == null)
                return prefix + "SecundaryId IS NULL";
            parameters.Add(P("@p_secundaryId", secundaryId));
            return prefix + "SecundaryId = @p_secundaryId";
        }

        private List<BusinessAccountBudget> List(string where, params IDbDataParameter[] parameters)
        {
            return _currentDb.GetDataTable("SELECT * FROM BusinessAccountBudget " + where + " ORDER BY Id;", parameters).Rows.Cast<DataRow>().Select(DataRowMapper.Fill<BusinessAccountBudget>).ToList();
        }

        private IDbDataParameter P(string name, object value)
        {
            return _currentDb.CreateParameter(name, value);
        }
    }
}
