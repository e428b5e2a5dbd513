using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The scheduled tasks (ScheduledTasks table) that the task scheduler wizard saves and the
    /// XDTaskScheduler service runs, over ScheduledTaskProvider.
    /// </summary>
    public class XDTaskSchedulerPresenter : PresenterBase<ScheduledTask>
    {
        private readonly ScheduledTaskProvider _provider = new ScheduledTaskProvider();

        public override List<ScheduledTask> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override bool Save(ScheduledTask value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ScheduledTask value)
        {
            return _provider.Delete(value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return value is ScheduledTask && Save((ScheduledTask)value, isNew);
        }

        public override bool Delete(object value)
        {
            return value is ScheduledTask && Delete((ScheduledTask)value);
        }
    }
}
