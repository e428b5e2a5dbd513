/*
 * Gives business-layer access to CRM history records. Single-record insert, update, delete and
 * select pass straight to static Db methods. GetAllCustomerHistoryTasks runs its own joined SQL
 * query and maps each result row into a CRM_HistoryBE. GetInstance exposes a shared instance that
 * is created lazily. A record can also be held on an instance through the CRM_History property,
 * but the data methods take their record as a parameter instead of reading it.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class CRM_HistoryBO
    {
        /// <summary>
        /// Record exposed through the CRM_History property; the one-argument constructor sets it.
        /// </summary>
        private CRM_HistoryBE _cRM_Histor;
        /// <summary>
        /// Public shared instance, created on the first GetInstance call and returned unchanged
        /// afterward.
        /// </summary>
        public static CRM_HistoryBO _instance;

        public static CRM_HistoryBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CRM_HistoryBO();
            }
            return _instance;
        }

        public CRM_HistoryBO()
        {
        }

        public CRM_HistoryBO(CRM_HistoryBE cRM_Histor)
        {
            this._cRM_Histor = cRM_Histor;
        }

        public CRM_HistoryBE CRM_History
        {
            get
            {
                return _cRM_Histor;
            }
            set
            {
                _cRM_Histor = value;
            }
        }

        /// <summary>
        /// Insert, update, delete and select delegate to static Db methods and return their results
        /// unchanged; the meaning of the returned int comes from Db.
        /// </summary>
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
        /// Returns every history entry of one customer, newest first, with user, in-charge user,
        /// customer, task, state and priority names joined in. The result is an empty list when
        /// nothing matches, and null when the query or any row conversion throws.
        /// </summary>
        public List<CRM_HistoryBE> GetAllCustomerHistoryTasks(string customerKeyId)
        {
            try
            {
                List<CRM_HistoryBE> cRM_HistoryList = new List<CRM_HistoryBE>();

                // The key goes into the SQL as a quoted literal with each single quote doubled, so
                // O'Brien becomes 'O''Brien'. A null key becomes an empty string and matches only
                // rows whose CustomerKeyId is ''. LEFT JOINs keep history rows whose task, user,
                // customer, state or priority is missing, and ifnull turns missing state and
                // priority texts into empty strings.
                string sqlStatement = @"SELECT CRMH.Id AS Id,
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
								 WHERE CustomerKeyId = '" + (customerKeyId ?? "").Replace("'", "''") + "' ORDER BY Date DESC, Time DESC;";

                DataTable data = Db.CurrentDatabase.GetDataTable(sqlStatement);

                // Each field is copied only when its column is not DBNull, so absent values keep
                // whatever default CRM_HistoryBE gives them. Numbers and dates go through ToString
                // and Convert, which throws on unparseable text and sends control to the catch.
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    CRM_HistoryBE cRM_Histor = new CRM_HistoryBE();
                    DataRow row = data.Rows[i];

                    if (!row.IsNull("Id"))
                        cRM_Histor.Id = System.Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("CustomerKeyId"))
                        cRM_Histor.CustomerKeyId = row["CustomerKeyId"].ToString();
                    if (!row.IsNull("Date"))
                        cRM_Histor.Date = System.Convert.ToDateTime(row["Date"].ToString());
                    if (!row.IsNull("end_date"))
                        cRM_Histor.EndDate = System.Convert.ToDateTime(row["end_date"].ToString());
                    if (!row.IsNull("Task_Id"))
                        cRM_Histor.Task_Id = System.Convert.ToInt32(row["Task_Id"].ToString());
                    // Names such as UserName, Customer_Name and State_Id differ in case from the
                    // query aliases. DataRow lookup by name falls back to a case-insensitive
                    // match, so they still find username, customer_name and state_id.
                    if (!row.IsNull("UserName"))
                        cRM_Histor.UserName = row["UserName"].ToString();
                    if (!row.IsNull("User"))
                        cRM_Histor.User = System.Convert.ToInt32(row["User"].ToString());
                    if (!row.IsNull("Obs"))
                        cRM_Histor.Obs = row["Obs"].ToString();
                    if (!row.IsNull("task_description"))
                        cRM_Histor.TaskDescription = row["task_description"].ToString();
                    if (!row.IsNull("Customer_Name"))
                        cRM_Histor.CustomerName = row["Customer_Name"].ToString();
                    if (!row.IsNull("State_Id"))
                        cRM_Histor.StateId = System.Convert.ToInt32(row["State_Id"].ToString());
                    if (!row.IsNull("Priority_Id"))
                        cRM_Histor.PriorityId = System.Convert.ToInt32(row["Priority_Id"].ToString());
                    if (!row.IsNull("InCharge_User_Id"))
                        cRM_Histor.InChargeUserId = System.Convert.ToInt32(row["InCharge_User_Id"].ToString());
                    if (!row.IsNull("InCharge_User_Name"))
                        cRM_Histor.InChargeUserName = row["InCharge_User_Name"].ToString();
                    if (!row.IsNull("State_Description"))
                        cRM_Histor.StateDescription = row["State_Description"].ToString();
                    if (!row.IsNull("Priority_Description"))
                        cRM_Histor.PriorityDescription = row["Priority_Description"].ToString();
                    if (!row.IsNull("time"))
                        cRM_Histor.Time = System.Convert.ToDateTime(row["time"].ToString());
                    if (!row.IsNull("endtime"))
                        cRM_Histor.EndTime = System.Convert.ToDateTime(row["endtime"].ToString());

                    cRM_HistoryList.Add(cRM_Histor);
                }

                return cRM_HistoryList;
            }
            catch (Exception ex)
            {
                // Any failure is logged with its full exception text and reported as null rather
                // than as a partial list, so callers must check for null as well as for an empty
                // list.
                Log.Write(ex.ToString());
                return null;
            }
        }
    }

}
