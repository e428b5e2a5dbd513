using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads the saved CRM and list-view filters (table CrmQuery).
    /// </summary>
    public class CrmQueryProvider
    {
        private readonly DbUniversal _currentDb;

        public CrmQueryProvider() => _currentDb = Db.CurrentDatabase;

        public CrmQueryProvider(DbUniversal context) => _currentDb = context;

        public List<CrmQuery> GetAll()
        {
            List<CrmQuery> list = new List<CrmQuery>();
            DataTable table = _currentDb.GetDataTable("Select Id, UserId, Type, Query, Description From CrmQuery Order By Id;");
            if (table == null)
                return list;
            foreach (DataRow row in table.Rows)
            {
                list.Add(new CrmQuery
                {
                    Id = Convert.ToInt32(row["Id"]),
                    UserId = Convert.ToInt32(row["UserId"]),
                    Type = (CrmQuery.QueryType)Convert.ToInt32(row["Type"]),
                    Query = row["Query"].ToString(),
                    Description = row.IsNullOrNotExists("Description") ? string.Empty : row["Description"].ToString()
                });
            }
            return list;
        }

        /// <summary>
        /// The filters of the CRM history: every saved query except the list-view filters.
        /// </summary>
        public List<CrmQuery> GetAllCrmQueries()
        {
            return GetAll().Where(x => x.Type != CrmQuery.QueryType.ListView).ToList();
        }

        /// <summary>A new filter is inserted with its id, a known one updated.</summary>
        public bool Save(CrmQuery query, bool isNew)
        {
            string sql = isNew
                ? "Insert Into CrmQuery (Id, UserId, Type, Query, Description) Values (@p_id, @p_userId, @p_type, @p_query, @p_description);"
                : "Update CrmQuery Set UserId = @p_userId, Type = @p_type, Query = @p_query, Description = @p_description Where Id = @p_id;";
            return _currentDb.ExecuteCommand(sql, _currentDb.CreateParameter("@p_id", query.Id), _currentDb.CreateParameter("@p_userId", query.UserId),
                _currentDb.CreateParameter("@p_type", (int)query.Type), _currentDb.CreateParameter("@p_query", query.Query ?? string.Empty),
                _currentDb.CreateParameter("@p_description", query.Description ?? string.Empty)) > 0;
        }

        public bool Delete(CrmQuery query)
        {
            return _currentDb.ExecuteCommand("Delete From CrmQuery Where Id = @p_id;", _currentDb.CreateParameter("@p_id", query.Id)) > 0;
        }

        /// <summary>The id after the highest saved one (1 when there is none).</summary>
        public int GetNextFreeId()
        {
            object max = _currentDb.ExecuteScalarCommand("Select Max(Id) From CrmQuery;");
            return max == null || max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1;
        }
    }
}
