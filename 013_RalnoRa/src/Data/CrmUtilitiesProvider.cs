using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The CRM's small lists in one place: task categories (CRM_Task), priorities (crm_priority)
    /// and states (CRM_State), read and written through their business objects.
    /// </summary>
    public class CrmUtilitiesProvider
    {
        public List<CRM_TaskBE> GetAllTasks()
        {
            return CRM_TaskBO.GetInstance().GetAllTasks();
        }

        public List<CrmPriority> GetAllPriorities()
        {
            return CrmPriorityBO.Instance.GetAllPriorities();
        }

        public List<CrmState> GetAllStates()
        {
            return CrmStateBO.Instance.GetAllStates();
        }

        public CRM_TaskBE GetTask(int id)
        {
            return CRM_TaskBO.GetInstance().DbSelect(id);
        }

        public bool SaveTask(CRM_TaskBE task, bool isNew)
        {
            return (isNew ? CRM_TaskBO.GetInstance().DbInsert(task) : CRM_TaskBO.GetInstance().DbUpdate(task)) == 0;
        }

        public bool DeleteTask(CRM_TaskBE task)
        {
            return CRM_TaskBO.GetInstance().DbDelete(task) == 0;
        }

        public CrmPriority GetPriority(int id)
        {
            return GetAllPriorities().Find(x => x.Id == id);
        }

        public bool SavePriority(CrmPriority priority, bool isNew)
        {
            return SaveRow("crm_priority", "priority", priority.Id, priority.Priority, isNew);
        }

        public bool DeletePriority(CrmPriority priority)
        {
            return DeleteRow("crm_priority", priority.Id);
        }

        public int GetNextPriorityFreeId()
        {
            return NextId("crm_priority");
        }

        public CrmState GetState(int id)
        {
            return GetAllStates().Find(x => x.Id == id);
        }

        public bool SaveState(CrmState state, bool isNew)
        {
            return SaveRow("CRM_State", "state", state.Id, state.State, isNew);
        }

        public bool DeleteState(CrmState state)
        {
            return DeleteRow("CRM_State", state.Id);
        }

        public int GetNextStateFreeId()
        {
            return NextId("CRM_State");
        }

        public int GetNextTaskFreeId()
        {
            return NextId("CRM_Task");
        }

        /// <summary>Priorities and states are an id and a text: a new one is inserted with its id, a known one renamed.</summary>
        private static bool SaveRow(string table, string column, int id, string text, bool isNew)
        {
            string sql = isNew
                ? "insert into " + table + " (id, " + column + ") values (@p_id, @p_text);"
                : "update " + table + " set " + column + " = @p_text where id = @p_id;";
            return Db.CurrentDatabase.ExecuteCommand(sql, Db.CurrentDatabase.CreateParameter("@p_id", id), Db.CurrentDatabase.CreateParameter("@p_text", text ?? string.Empty)) > 0;
        }

        private static bool DeleteRow(string table, int id)
        {
            return Db.CurrentDatabase.ExecuteCommand("delete from " + table + " where id = @p_id;", Db.CurrentDatabase.CreateParameter("@p_id", id)) > 0;
        }

        /// <summary>The id after the highest one of the table (1 for an empty table).</summary>
        private static int NextId(string table)
        {
            object max = Db.CurrentDatabase.ExecuteScalarCommand("select max(id) from " + table + ";");
            return max == null || max == System.DBNull.Value ? 1 : System.Convert.ToInt32(max) + 1;
        }
    }
}
