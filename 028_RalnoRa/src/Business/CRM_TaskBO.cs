/*
 * Gives business-layer access to CRM task definitions. The Db* methods forward an entity or id to
 * the matching Db call and return its result. GetAllTasks reads each task's Id and Name through a
 * data reader into a list sorted by name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Utils.QueryLanguage;
using System.Data.Common;

namespace RalnoRa.Business
{

    public class CRM_TaskBO
    {
        #region Fields

        private CRM_TaskBE _crm_Task;
        public static CRM_TaskBO _instance;

        #endregion

        #region Constructors

        public CRM_TaskBO()
        {
        }

        public CRM_TaskBO(CRM_TaskBE crm_Task)
        {
            _crm_Task = crm_Task;
        }

        #endregion

        #region Methods
        /// <summary>
		/// Gets <see cref="CRM_TaskBO"></see>'s unique instance, Singleton Pattern.
		/// </summary>
		/// <returns></returns>
        public static CRM_TaskBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CRM_TaskBO();
            }
            return _instance;
        }

        #region Properties

        public CRM_TaskBE CRM_Task
        {
            get { return _crm_Task; }
            set { _crm_Task = value; }
        }

        #endregion

        public int DbInsert(CRM_TaskBE crm_Task)
        {
            return Db.CRM_TaskInsert(crm_Task);
        }

        public int DbUpdate(CRM_TaskBE crm_Task)
        {
            return Db.CRM_TaskUpdate(crm_Task);
        }

        public int DbDelete(CRM_TaskBE crm_Task)
        {
            return Db.CRM_TaskDelete(crm_Task);
        }

        public CRM_TaskBE DbSelect(int crm_TaskId)
        {
            return Db.CRM_TaskSelect(crm_TaskId);
        }

        /// <summary>
        /// Returns all tasks ordered by Name, or an empty list when the table is empty. After
        /// logging, it returns null when anything throws; a NULL Name makes GetString throw, so a
        /// single such row turns the whole result into null.
        /// </summary>
        public List<CRM_TaskBE> GetAllTasks()
        {
            DbDataReader dtR = null;
            try
            {
                List<CRM_TaskBE> lresult = new List<CRM_TaskBE>();

                string sql = "Select Id, Name From CRM_Task ORDER BY Name; ";

                // The using block disposes the reader both when the loop ends normally and when it
                // throws.
                using (dtR = Db.CurrentDatabase.GetDataReader(sql))
                {

                    while (dtR.Read())
                    {
                        CRM_TaskBE result = new CRM_TaskBE();
                        // Ordinals follow the select list: 0 is Id, read as a 32-bit integer, and
                        // 1 is Name.
                        result.Id = dtR.GetInt32(0);
                        result.Name = dtR.GetString(1);
                        lresult.Add(result);
                    }
                }
                return lresult;
            }
            catch (Exception exc)
            {
                if ((dtR != null) && (!dtR.IsClosed))
                {
                    dtR.Close();
                    dtR.Dispose();
                }
                Log.Write(exc.ToString());
                return null;
            }
        }
        #endregion
    }
}
