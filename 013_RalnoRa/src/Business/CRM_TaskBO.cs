/*
 * Provides task records from the CRM_Task table. Four methods hand a CRM_TaskBE or an id to the
 * matching Db.CRM_Task* method and return its result unchanged. GetAllTasks runs its own query and
 * builds tasks that hold only Id and Name. GetInstance creates a shared instance on first call and
 * returns it after that, and an instance can also carry one task in CRM_Task.
 */
#region Usings

using RalnoRa.Data;
using RalnoRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Utils;

#endregion Usings

namespace RalnoRa.Business
{
    public class CRM_TaskBO
    {
        #region Fields

        private CRM_TaskBE _crm_Task;

        #endregion Fields

        #region Static Instances

        public static CRM_TaskBO _instance;

        /// <summary>
        /// Every call after the first returns the same object, but the public constructors can
        /// still create separate instances.
        /// </summary>
        public static CRM_TaskBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CRM_TaskBO();
            }
            return _instance;
        }

        #endregion Static Instances

        #region Constructors

        public CRM_TaskBO()
        {
        }

        public CRM_TaskBO(CRM_TaskBE crm_Task)
        {
            _crm_Task = crm_Task;
        }

        #endregion Constructors

        #region Public Properties

        public CRM_TaskBE CRM_Task
        {
            get { return _crm_Task; }
            set { _crm_Task = value; }
        }

        #endregion Public Properties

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

        public List<CRM_TaskBE> GetAllTasks()
        {
            DbDataReader reader = null;
            try
            {
                List<CRM_TaskBE> _tasks = new List<CRM_TaskBE>();

                string sqlCommand =
                "Select Id, Name From CRM_Task ORDER BY Name; ";

                using (reader = Db.CurrentDatabase.GetDataReader(sqlCommand))
                {
                    while (reader.Read())
                    {
                        var task = new CRM_TaskBE();
                        // Columns are read by position, so indexes 0 and 1 must match the Id, Name
                        // order in the SELECT text. A NULL Name makes GetString throw, which lands
                        // in the catch below.
                        task.Id = reader.GetInt32(0);
                        task.Name = reader.GetString(1);

                        _tasks.Add(task);
                    }
                }
                return _tasks;
            }
            catch (Exception ex)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader.Dispose();
                }
                Log.Write(ex.ToString());
                // Callers must tell null (query failed, error logged) apart from an empty list (no
                // rows).
                return null;
            }
        }
    }
}
