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
    }
}
