/*
 * Loads the CRM state list through a shared instance that is created on first use, turning each Id
 * and State row into a CrmState.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class CrmStateBO
    {
        public static CrmStateBO _instance;

        public CrmStateBO() { }

        public static CrmStateBO Instance
        {
            get
            {
                if (_instance == null) { _instance = new CrmStateBO(); }
                return _instance;
            }
        }

        /// <summary>
        /// Returns states in database order, since the query has no ORDER BY; a null column leaves
        /// that property at its default. Failures return an empty list and are not logged, unlike
        /// the history and task lookups, which log and return null.
        /// </summary>
        public List<CrmState> GetAllStates()
        {
            try
            {
                List<CrmState> lresult = new List<CrmState>();

                string sql = @"Select Id, State From CRM_State; ";

                System.Data.DataTable dT = Db.CurrentDatabase.GetDataTable(sql);

                for (int i = 0; i < dT.Rows.Count; i++)
                {
                    CrmState crm_task = new CrmState();
                    System.Data.DataRow row = dT.Rows[i];
                    if (!row.IsNull("Id")) crm_task.Id = Convert.ToInt32(row["Id"].ToString());
                    if (!row.IsNull("State")) crm_task.State = row["State"].ToString();
                    lresult.Add(crm_task);
                }

                return lresult;
            }
            catch (Exception)
            {
                return new List<CrmState>();
            }
        }
    }
}
