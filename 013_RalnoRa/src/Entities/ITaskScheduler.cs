using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A kind of scheduled task (backup, SAF-T sending, reports, ...): it names itself, builds the
    /// request items its settings are asked with, turns the answers into its settings and makes the
    /// task that runs with them. Found through MEF (see ScheduledTaskProvider).
    /// </summary>
    [InheritedExport(typeof(ITaskScheduler))]
    public interface ITaskScheduler
    {
        Guid Id { get; }

        string TaskName { get; }

        string TaskDescription { get; }

        bool SupportsCustomConfig { get; }

        List<BaseRequestItem> Settings { get; }

        bool CanBeLoaded();

        IConfig CreateSettings();

        IConfig CreateSettings(List<BaseRequestItem> baseRequestItems);

        List<BaseRequestItem> CreateSettings(ScheduledTask task);

        ScheduledTask CreateTask(IConfig settings);

        FunctionResponse<IConfig> ShowConfig();
    }
}
