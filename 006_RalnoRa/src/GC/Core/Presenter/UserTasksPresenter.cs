/*
 * Loads and saves the user-task data set (resources, tasks, reminders and dependencies) through
 * generated table adapters, and passes synchronizer update notices on to open task screens.
 * Notices arrive in one static handler shared by all instances: while CanUpdate is true it raises
 * OutSideRefreshRequest, otherwise it only sets UpdatePendding, which callers read and reset. Save
 * stamps added or modified task rows through the provider, writes pending changes with a
 * TableAdapterManager, then signals UserTasksSynchronizer that all tables changed. The other
 * methods forward to UserTasksProvider, except SortResources, which orders resources as a tree in
 * memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.DataSync.Syncers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class UserTasksPresenter : PresenterBase<Data.UserTasksDataSet>
    {
        /// <summary>
        /// Static, so subscribers are notified whichever instance is open; it is raised with the
        /// UserTasksRefreshType as sender and null event args.
        /// </summary>
        public static EventHandler OutSideRefreshRequest;
        private Data.UserTasksProvider _provider = new Data.UserTasksProvider();
        /// <summary>
        /// Both flags are static and shared by all instances. _canUpdate starts false, so notices
        /// that arrive before a screen enables updates only set _updatePendding.
        /// </summary>
        static private bool _canUpdate = false;
        static private bool _updatePendding = false;

        static UserTasksPresenter()
        {
            // The handler is shared by all instances, so the type subscribes once to the static synchronizer event.
            UserTasksSynchronizer.Updated += SyncUpdated;
        }

        public UserTasksPresenter()
        {
        }

        ~UserTasksPresenter()
        {
        }

        private static void SyncUpdated(object sender, EventArgs args)
        {
            if (_canUpdate)
            {
                // A sender that is not a UserTasksRefreshType is ignored even when updates are
                // allowed. The pending flag is only ever set here; clearing it is up to callers
                // through UpdatePendding.
                if (sender != null && sender is UserTasksRefreshType)
                {
                    if (OutSideRefreshRequest != null)
                    {
                        OutSideRefreshRequest(sender, null);
                    }
                }
            }
            else
            {
                _updatePendding = true;
            }
        }

        static public bool CanUpdate
        {
            get { return _canUpdate; }
            set { _canUpdate = value; }
        }

        static public bool UpdatePendding
        {
            get { return _updatePendding; }
            set { _updatePendding = value; }
        }

        /// <summary>The tasks, reminders, resources and dependencies the current user may view, in one data set.</summary>
        public override List<Data.UserTasksDataSet> GetEntityList(bool LoadFullData = false)
        {
            // Builds a new data set from the database on every call; the returned list always
            // holds exactly this one data set.
            var dataSet = new Data.UserTasksDataSet();
            new Data.UserTasksDataSetTableAdapters.ResourcesTableAdapter().Fill(dataSet.Resources);
            var tasks = new Data.UserTasksDataSetTableAdapters.TasksTableAdapter();
            // The same tasks adapter fills both the Tasks table and the TasksReminders table.
            tasks.Fill(dataSet.Tasks);
            tasks.FillReminders(dataSet.TasksReminders);
            new Data.UserTasksDataSetTableAdapters.TaskDependenciesTableAdapter().Fill(dataSet.TaskDependencies);
            return new List<Data.UserTasksDataSet> { dataSet };
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// Writes the rows added, changed and deleted in the data set (new task rows stamped with
        /// the user) and tells the open task screens.
        /// </summary>
        public override bool Save(Data.UserTasksDataSet value, bool isNew)
        {
            // Only added and modified task rows are stamped; deleted and unchanged rows are
            // written, or skipped, as they are.
            foreach (DataRow row in value.Tasks.Rows)
            {
                if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
                {
                    SetUserTaskProperties(row);
                }
            }
            var manager = new Data.UserTasksDataSetTableAdapters.TableAdapterManager
            {
                ResourcesTableAdapter = new Data.UserTasksDataSetTableAdapters.ResourcesTableAdapter(),
                TaskDependenciesTableAdapter = new Data.UserTasksDataSetTableAdapters.TaskDependenciesTableAdapter(),
                TasksTableAdapter = new Data.UserTasksDataSetTableAdapters.TasksTableAdapter()
            };
            manager.UpdateAll(value);
            UserTasksSynchronizer.OnUpdated(UserTasksRefreshType.AllTables);
            // Returns true whenever UpdateAll does not throw; an exception from the adapters
            // reaches the caller.
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((Data.UserTasksDataSet)value, isNew);
        }

        /// <summary>Writes the rows the caller deleted from the data set.</summary>
        public override bool Delete(Data.UserTasksDataSet value)
        {
            // Deleting is a save: the rows the caller marked as deleted in the data set are
            // written by UpdateAll.
            return Save(value, false);
        }

        public override bool Delete(object value)
        {
            return Delete((Data.UserTasksDataSet)value);
        }

        public void FillProviderResources()
        {
            _provider.FillProviderResources();
        }

        public Dictionary<int, int>[] GetNavTasks()
        {
            return _provider.GetNavTasks();
        }

        public List<UserTask> GetTasks()
        {
            return _provider.GetTasks();
        }

        public List<int> GetChildResourcesIds(int id)
        {
            return _provider.GetChildResourcesIds(id);
        }

        public List<UserTaskResource> SortResources(IEnumerable<UserTaskResource> original, int parentId)
        {
            // Depth-first: each resource with the given ParentId is followed at once by its whole
            // subtree. For example, resources 1 (parent 0), 2 (parent 1) and 3 (parent 0) sorted
            // from parentId 0 give 1, 2, 3. Each level scans the full collection again.
            List<UserTaskResource> res = new List<UserTaskResource>();
            foreach (UserTaskResource item in original.Where(x => x.ParentId == parentId))
            {
                res.Add(item);
                res.AddRange(this.SortResources(original, item.Id));
            }
            return res;
        }

        public int GetResourceDepartmentId(int id)
        {
            return _provider.GetResourceDepartmentId(id);
        }

        public int GetResourceProjectId(int id)
        {
            return _provider.GetResourceProjectId(id);
        }

        public void SetUserTaskProperties(DataRow dataRow)
        {
            _provider.SetUserTaskProperties(dataRow);
        }
    }
}
