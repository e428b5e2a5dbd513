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
            return (isNew ? CRM_TaskBO.GetInstance().DbInsert(task) : CRM_TaskBO.GetInstance().DbUpdate(task)) > 0;
        }

        public bool DeleteTask(CRM_TaskBE task)
        {
            return CRM_TaskBO.GetInstance().DbDelete(task) > 0;
        }
    }
}
