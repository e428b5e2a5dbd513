/*
 * Reads and writes CRM history records for the business layer. The four Db* methods hand an entity
 * or id straight to the matching Db call and return its result unchanged.
 * GetAllCustomerHistoryTasks builds one SQL query that joins a customer's history rows to task,
 * user, entity, state and priority names. It then copies each row, column by column, into a new
 * CRM_HistoryBE. None of the methods read the shared instance's state; the CRM_History property
 * only holds an entity for callers.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Utils.QueryLanguage;

namespace RalnoRa.Business
{

    public class CRM_HistoryBO
    {
        #region Fields

        /// <summary>
        /// Entity held for callers through CRM_History; none of the methods below read it, as each
        /// works on the entity or id passed in.
        /// </summary>
        private CRM_HistoryBE _cRM_Histor;
        public static CRM_HistoryBO _instance;

        #endregion

        #region Constructors

        public CRM_HistoryBO()
        {
        }

        public CRM_HistoryBO(CRM_HistoryBE cRM_Histor)
        {
            _cRM_Histor = cRM_Histor;
        }

        #endregion

        #region Methods
        /// <summary>
		/// Gets <see cref="CRM_HistoryBO"></see>'s unique instance, Singleton Pattern.
		/// </summary>
		/// <returns></returns>
        public static CRM_HistoryBO GetInstance()
        {
            // Creates the instance on the first call that finds _instance null. Because the field
            // is public, later calls return whatever is stored there.
            if (_instance == null)
            {
                _instance = new CRM_HistoryBO();
            }
            return _instance;
        }

        #region Properties

        public CRM_HistoryBE CRM_History
        {
            get { return _cRM_Histor; }
            set { _cRM_Histor = value; }
        }

        #endregion

        public int DbInsert(CRM_HistoryBE cRM_Histor)
        {
            return Db.CRM_HistoryInsert(cRM_Histor);
        }

        public int DbUpdate(CRM_HistoryBE cRM_Histor)
        {
            return Db.CRM_HistoryUpdate(cRM_Histor);
        }

        public int DbDelete(CRM_HistoryBE cRM_Histor)
        {
            return Db.CRM_HistoryDelete(cRM_Histor);
        }

        public CRM_HistoryBE DbSelect(int cRM_HistorId)
        {
            return Db.CRM_HistorySelect(cRM_HistorId);
        }

        /// <summary>
        /// Returns the customer's history rows newest first, ordered by Date and then Time. Names
        /// come through LEFT JOINs, so a missing task, user, entity, state or priority leaves that
        /// column null rather than dropping the row. Returns an empty list when nothing matches,
        /// and null when the query or any conversion throws.
        /// </summary>
        public List<CRM_HistoryBE> GetAllCustomerHistoryTasks(string customerKeyId)
        {
            try
            {
                List<CRM_HistoryBE> lresult = new List<CRM_HistoryBE>();

                // A null key becomes empty, backslashes are removed and each single quote is
                // doubled, so the value stays inside the quoted literal; for example ab'c\d
                // becomes ab''cd.
                string safeKeyId = (customerKeyId ?? string.Empty).Replace("\\", string.Empty).Replace("'", "''");

                // ifnull turns a missing state or priority into an empty string, so those two
                // description columns are never null, while the other joined names can be.
                string sql = @"SELECT CRMH.Id AS Id,
								       CRMH.CustomerKeyId,
								       CRMH.Date,
								       CRMH.Task_Id,
								       CRMH.User,
								       CRMH.Obs,
								       CRMH.state_id,
								       CRMH.priority_id,
								       CRMH.end_date as end_date,
								       CRMH.incharge_user_id,
                                        CRMH.time,
                                        CRMH.endtime,
								       users.name AS username,
									   icu.name AS incharge_user_name,
								       Entities.name AS customer_name,
							       	   crm_task.name AS task_description,
								       ifnull(crm_state.state,'') AS state_description,
								       ifnull(crm_priority.priority,'') AS priority_description
								FROM crm_history AS CRMH
								LEFT JOIN crm_task ON CRM_task.Id = CRMH.Task_Id
								LEFT JOIN users ON CRMH.User = Users.Id
								LEFT JOIN users as icu ON CRMH.incharge_user_id = icu.Id
								LEFT JOIN Entities ON CRMH.CustomerKeyId = Entities.KeyId
								LEFT JOIN crm_state ON CRMH.state_id = crm_state.id
								LEFT JOIN crm_priority ON CRMH.priority_id = crm_priority.id
								 WHERE CustomerKeyId = '" + safeKeyId + @"' ORDER BY Date DESC, Time DESC;";

                DataTable dT = Db.CurrentDatabase.GetDataTable(sql);

                for (int i = 0; i < dT.Rows.Count; i++)
                {
                    CRM_HistoryBE crm_task = new CRM_HistoryBE();
                    DataRow row = dT.Rows[i];
                    // Column lookups by name fall back to case-insensitive matching, which is why
                    // UserName, Customer_Name and State_Id find the lower-case aliases in the
                    // query. Each value is read through ToString first, so the DateTime
                    // conversions parse text with the current culture.
                    if (!row.IsNull("Id")) crm_task.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("CustomerKeyId")) crm_task.CustomerKeyId = row["CustomerKeyId"].ToString();
                    if (!row.IsNull("Date")) crm_task.Date = Convert.ToDateTime(row["Date"].ToString());
                    if (!row.IsNull("end_date")) crm_task.EndDate = Convert.ToDateTime(row["end_date"].ToString());
                    if (!row.IsNull("Task_Id")) crm_task.Task_Id = Convert.ToInt32(row["Task_Id"].ToString());
                    if (!row.IsNull("UserName")) crm_task.UserName = row["UserName"].ToString();
                    if (!row.IsNull("User")) crm_task.User = Convert.ToInt32(row["User"].ToString());
                    if (!row.IsNull("Obs")) crm_task.Obs = row["Obs"].ToString();
                    if (!row.IsNull("task_description")) crm_task.TaskDescription = row["task_description"].ToString();
                    if (!row.IsNull("Customer_Name")) crm_task.CustomerName = row["Customer_Name"].ToString();
                    if (!row.IsNull("State_Id")) crm_task.StateId = Convert.ToInt32(row["State_Id"].ToString());
                    if (!row.IsNull("Priority_Id")) crm_task.PriorityId = Convert.ToInt32(row["Priority_Id"].ToString());
                    if (!row.IsNull("InCharge_User_Id")) crm_task.InChargeUserId = Convert.ToInt32(row["InCharge_User_Id"].ToString());
                    if (!row.IsNull("InCharge_User_Name")) crm_task.InChargeUserName = row["InCharge_User_Name"].ToString();
                    if (!row.IsNull("State_Description")) crm_task.StateDescription = row["State_Description"].ToString();
                    if (!row.IsNull("Priority_Description")) crm_task.PriorityDescription = row["Priority_Description"].ToString();
                    // If the column yields time-only text such as 10:30:00, Convert.ToDateTime
                    // gives today's date at 10:30.
                    if (!row.IsNull("time")) crm_task.Time = Convert.ToDateTime(row["time"].ToString());
                    if (!row.IsNull("endtime")) crm_task.EndTime = Convert.ToDateTime(row["endtime"].ToString());
                    lresult.Add(crm_task);
                }

                return lresult;
            }
            catch (Exception exc)
            {
                // Any failure is written to the log and reported as null, so callers must tell
                // null apart from an empty list.
                Log.Write(exc.ToString());
                return null;
            }
        }

        #endregion
    }
}
