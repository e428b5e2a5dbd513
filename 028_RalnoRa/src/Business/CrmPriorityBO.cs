/*
 * Loads the CRM priority list through a shared instance that is created on first use, mapping each
 * Id and Priority row to a CrmPriority.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class CrmPriorityBO
    {
        public static CrmPriorityBO _instance;

        public CrmPriorityBO() { }

        public static CrmPriorityBO Instance
        {
            get
            {
                if (_instance == null) { _instance = new CrmPriorityBO(); }
                return _instance;
            }
        }

        /// <summary>
        /// Rows come back in whatever order the database returns them, as the query has no ORDER
        /// BY, and a null column leaves that property at its default. Any failure yields an empty
        /// list without logging, so an error looks the same as an empty table.
        /// </summary>
        public List<CrmPriority> GetAllPriorities()
        {
            try
            {
                List<CrmPriority> lresult = new List<CrmPriority>();

                string sql = @"Select Id, Priority From crm_priority; ";

                System.Data.DataTable dT = Db.CurrentDatabase.GetDataTable(sql);

                for (int i = 0; i < dT.Rows.Count; i++)
                {
                    CrmPriority crm_task = new CrmPriority();
                    System.Data.DataRow row = dT.Rows[i];
                    if (!row.IsNull("Id")) crm_task.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("Priority")) crm_task.Priority = row["Priority"].ToString();
                    lresult.Add(crm_task);
                }

                return lresult;
            }
            catch (Exception)
            {
                return new List<CrmPriority>();
            }
        }
    }
}
