using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data.UserTasksDataSetTableAdapters;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Data
{
    /// <summary>
    /// The user tasks as the back office's task screens read them: the tasks of the resources the
    /// current user may view (through the table adapters of UserTasksDataSet) and the resource
    /// tree (departments at the top, projects below them).
    /// </summary>
    public class UserTasksProvider
    {
        private List<UserTaskResource> _resources = new List<UserTaskResource>();

        /// <summary>Removes the tasks assigned to the user and the user's task permissions.</summary>
        public void DeleteFromUser(int userId)
        {
            DbUniversal db = Db.CurrentDatabase;
            db.ExecuteCommand("DELETE FROM UserTask WHERE AssignTo = @p_userId;", db.CreateParameter("@p_userId", userId));
            db.ExecuteCommand("DELETE FROM UserTaskPermission WHERE UserId = @p_userId;", db.CreateParameter("@p_userId", userId));
        }

        /// <summary>
        /// Keeps the tasks assigned to the user, left unassigned, and removes the user's task
        /// permissions.
        /// </summary>
        public void UpdateFromUser(int userId)
        {
            DbUniversal db = Db.CurrentDatabase;
            db.ExecuteCommand("UPDATE UserTask SET AssignTo = 0 WHERE AssignTo = @p_userId;", db.CreateParameter("@p_userId", userId));
            db.ExecuteCommand("DELETE FROM UserTaskPermission WHERE UserId = @p_userId;", db.CreateParameter("@p_userId", userId));
        }

        /// <summary>Reads the resource tree again.</summary>
        public void FillProviderResources()
        {
            var table = new UserTasksDataSet.ResourcesDataTable();
            new ResourcesTableAdapter().Fill(table);
            _resources = table.Rows.Cast<UserTasksDataSet.ResourcesRow>()
                .Select(x => new UserTaskResource { Id = x.Id, ParentId = x.ParentId, IsDepartment = x.ParentId == 0 })
                .ToList();
        }

        /// <summary>The tasks the current user may view.</summary>
        public List<UserTask> GetTasks()
        {
            var table = new UserTasksDataSet.TasksDataTable();
            new TasksTableAdapter().Fill(table);
            return table.Rows.Cast<UserTasksDataSet.TasksRow>().Select(x => (UserTask)x).ToList();
        }

        /// <summary>
        /// The counts the task navigation shows per resource: [0] the unfinished tasks, [1] those
        /// of them past their end.
        /// </summary>
        public Dictionary<int, int>[] GetNavTasks()
        {
            var open = new Dictionary<int, int>();
            var late = new Dictionary<int, int>();
            DateTime now = DateTime.Now;
            foreach (UserTask task in GetTasks().Where(x => x.PercentComplete < 100))
            {
                open[task.ResourceId] = (open.TryGetValue(task.ResourceId, out int count) ? count : 0) + 1;
                if (task.EndTime < now)
                {
                    late[task.ResourceId] = (late.TryGetValue(task.ResourceId, out int lateCount) ? lateCount : 0) + 1;
                }
            }
            return new[] { open, late };
        }

        /// <summary>The resource and all resources below it.</summary>
        public List<int> GetChildResourcesIds(int id)
        {
            var ids = new List<int> { id };
            foreach (UserTaskResource child in _resources.Where(x => x.ParentId == id && x.Id != id))
            {
                ids.AddRange(GetChildResourcesIds(child.Id));
            }
            return ids;
        }

        /// <summary>The department (top resource) a resource belongs to; 0 when the resource is unknown.</summary>
        public int GetResourceDepartmentId(int id)
        {
            UserTaskResource resource = _resources.FirstOrDefault(x => x.Id == id);
            while (resource != null && resource.ParentId != 0)
            {
                resource = _resources.FirstOrDefault(x => x.Id == resource.ParentId);
            }
            return resource?.Id ?? 0;
        }

        /// <summary>The project (resource right below a department) a resource belongs to; 0 for a department or an unknown resource.</summary>
        public int GetResourceProjectId(int id)
        {
            UserTaskResource resource = _resources.FirstOrDefault(x => x.Id == id);
            while (resource != null && resource.ParentId != 0)
            {
                UserTaskResource parent = _resources.FirstOrDefault(x => x.Id == resource.ParentId);
                if (parent == null || parent.ParentId == 0)
                {
                    return resource.Id;
                }
                resource = parent;
            }
            return 0;
        }

        /// <summary>Stamps a task row the user added or changed with the user and the moment.</summary>
        public void SetUserTaskProperties(DataRow dataRow)
        {
            int user = SystemSettings.CurrentUser?.Id ?? 0;
            DateTime now = DateTime.Now;
            if (dataRow.RowState == DataRowState.Added || dataRow.RowState == DataRowState.Detached)
            {
                dataRow["CreateUser"] = user;
                dataRow["CreateDate"] = now;
            }
            dataRow["ChangeUser"] = user;
            dataRow["SyncStamp"] = now;
        }
    }
}
