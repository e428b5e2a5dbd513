using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The CRM history (table CRM_History): tasks done or planned for customers, with the names of
    /// the task, users, customer, state and priority joined in; and the receipts a customer paid,
    /// which the CRM screen lists beside them.
    /// </summary>
    public class CrmProvider
    {
        private readonly DbUniversal _currentDb;

        public CrmProvider() : this(null)
        {
        }

        public CrmProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        private const string SelectHistory = @"SELECT CRMH.Id, CRMH.CustomerKeyId, CRMH.Date, CRMH.Task_Id, CRMH.User, CRMH.Obs,
                CRMH.state_id, CRMH.priority_id, CRMH.end_date, CRMH.incharge_user_id, CRMH.Time, CRMH.EndTime,
                users.name AS username, icu.name AS incharge_user_name, Entities.name AS customer_name,
                crm_task.name AS task_description, COALESCE(crm_state.state, '') AS state_description,
                COALESCE(crm_priority.priority, '') AS priority_description
            FROM crm_history AS CRMH
            LEFT JOIN crm_task ON crm_task.Id = CRMH.Task_Id
            LEFT JOIN users ON CRMH.User = users.Id
            LEFT JOIN users AS icu ON CRMH.incharge_user_id = icu.Id
            LEFT JOIN Entities ON CRMH.CustomerKeyId = Entities.KeyId
            LEFT JOIN crm_state ON CRMH.state_id = crm_state.id
            LEFT JOIN crm_priority ON CRMH.priority_id = crm_priority.id";

        /// <summary>Inserts (the new id is read back) or updates the entry.</summary>
        public void Save(CRM_HistoryBE entry, bool isNew)
        {
            if (isNew)
            {
                _currentDb.CRM_HistoryInsert(entry);
                var row = _currentDb.GetDataRow("SELECT MAX(Id) AS Id FROM CRM_History WHERE CustomerKeyId = @p_key",
                    _currentDb.CreateParameter("@p_key", entry.CustomerKeyId ?? ""));
                if (row != null && row["Id"] != DBNull.Value)
                    entry.Id = Convert.ToInt32(row["Id"]);
            }
            else
            {
                _currentDb.CRM_HistoryUpdate(entry);
            }
        }

        public void Delete(CRM_HistoryBE entry)
        {
            _currentDb.CRM_HistoryDelete(entry);
        }

        /// <summary>Every entry, newest first.</summary>
        public List<CRM_HistoryBE> GetAll()
        {
            return Read(SelectHistory + " ORDER BY CRMH.Date DESC, CRMH.Time DESC");
        }

        /// <summary>
        /// The customer's entries, newest first; sqlFilter (a condition over the CRMH columns, as
        /// the CRM screen's filter builds it) narrows them when given.
        /// </summary>
        public List<CRM_HistoryBE> GetAllCustomerHistoryTasks(string customerKeyId, string sqlFilter = null)
        {
            string sql = SelectHistory + " WHERE CRMH.CustomerKeyId = @p_key";
            if (!string.IsNullOrWhiteSpace(sqlFilter))
                sql += " AND (" + sqlFilter + ")";
            return Read(sql + " ORDER BY CRMH.Date DESC, CRMH.Time DESC", _currentDb.CreateParameter("@p_key", customerKeyId ?? ""));
        }

        /// <summary>The newest entry the user wrote (its state, category and priority start the next one), or an empty one.</summary>
        public CRM_HistoryBE GetLastCrmByUser(int userId)
        {
            return Read(SelectHistory + " WHERE CRMH.User = @p_user ORDER BY CRMH.Id DESC LIMIT 1", _currentDb.CreateParameter("@p_user", userId)).FirstOrDefault() ?? new CRM_HistoryBE();
        }

        /// <summary>The customer's receipts that are not deleted, newest first (header data only).</summary>
        public List<ReceiptDocument> GetAllPaymentsByCustomer(string customerKeyId)
        {
            var table = _currentDb.GetDataTable(@"SELECT Guid, DocumentTypeId, SerieId, Number, CreationDate, OsDate, Total, ATCUD, Obs
                FROM ReceiptsHeaders WHERE EntityKeyId = @p_key AND Deleted = 0 ORDER BY CreationDate DESC, Number DESC",
                _currentDb.CreateParameter("@p_key", customerKeyId ?? ""));
            Entity customer = null;
            if (customerKeyId != null && GlobalVars.GlobalDictionaryEntities != null)
                GlobalVars.GlobalDictionaryEntities.TryGetValue(customerKeyId, out customer);
            var list = new List<ReceiptDocument>();
            foreach (DataRow row in table.Rows)
            {
                Guid guid;
                Guid.TryParse(row.GetValueOrFallback<string>("Guid"), out guid);
                int typeId = row.GetValueOrFallback<int>("DocumentTypeId");
                var doc = new ReceiptDocument
                {
                    Guid = guid,
                    Type = typeId,
                    Series = row.GetValueOrFallback<int>("SerieId"),
                    Number = row.GetValueOrFallback<int>("Number"),
                    CreateDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    OsDate = row.GetValueOrFallback<DateTime>("OsDate"),
                    TotalAmount = row.GetValueOrFallback<decimal>("Total"),
                    PaidAmount = row.GetValueOrFallback<decimal>("Total"),
                    ATCUD = row.GetValueOrFallback<string>("ATCUD"),
                    Obs = row.GetValueOrFallback<string>("Obs"),
                    Entity = customer
                };
                doc.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == typeId);
                list.Add(doc);
            }
            return list;
        }

        private List<CRM_HistoryBE> Read(string sql, params IDbDataParameter[] parameters)
        {
            var list = new List<CRM_HistoryBE>();
            DataTable data = _currentDb.GetDataTable(sql, parameters);
            foreach (DataRow row in data.Rows)
            {
                list.Add(new CRM_HistoryBE
                {
                    Id = row.GetValueOrFallback<int>("Id"),
                    CustomerKeyId = row.GetValueOrFallback<string>("CustomerKeyId"),
                    CustomerName = row.GetValueOrFallback<string>("customer_name"),
                    Date = row.GetValueOrFallback<DateTime>("Date"),
                    EndDate = row.GetValueOrFallback<DateTime>("end_date"),
                    Time = row.GetValueOrFallback<DateTime>("Time"),
                    EndTime = row.GetValueOrFallback<DateTime>("EndTime"),
                    Task_Id = row.GetValueOrFallback<int>("Task_Id"),
                    TaskDescription = row.GetValueOrFallback<string>("task_description"),
                    User = row.GetValueOrFallback<int>("User"),
                    UserName = row.GetValueOrFallback<string>("username"),
                    InChargeUserId = row.GetValueOrFallback<int>("incharge_user_id"),
                    InChargeUserName = row.GetValueOrFallback<string>("incharge_user_name"),
                    StateId = row.GetValueOrFallback<int>("state_id"),
                    StateDescription = row.GetValueOrFallback<string>("state_description"),
                    PriorityId = row.GetValueOrFallback<int>("priority_id"),
                    PriorityDescription = row.GetValueOrFallback<string>("priority_description"),
                    Obs = row.GetValueOrFallback<string>("Obs"),
                });
            }
            return list;
        }
    }
}
