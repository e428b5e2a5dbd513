using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The page of a wizard that runs its batch: the wizard puts its workers (caption, worker) in Workers before
    /// moving to it; the slide runs them one after the other and shows their progress.
    /// </summary>
    public class TasksProcessWizardObject : IWizardObject
    {
        public TasksProcessWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
            KeyId = barItem?.KeyId;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public List<KeyValuePair<string, BackgroundActionsWorker>> Workers { get; } = new List<KeyValuePair<string, BackgroundActionsWorker>>();

        public IWizardSlide CreateNew()
        {
            return new TasksProcessWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(TasksProcessWizardSlide);
        }
    }

    /// <summary>
    /// The page of a wizard that shows the log of its batch (a TasksProcessLog, set here or later through Log):
    /// the summary and a line per processed item. nextButtonText names the Next button (null: the default).
    /// </summary>
    public class TasksProcessLogWizardObject : IWizardObject
    {
        public TasksProcessLogWizardObject(WizardBarItem barItem, TasksProcessLog log, string nextButtonText)
        {
            BarItem = barItem;
            KeyId = barItem?.KeyId;
            Log = log;
            NextButtonText = nextButtonText;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public TasksProcessLog Log { get; set; }

        public string NextButtonText { get; }

        public IWizardSlide CreateNew()
        {
            return new TasksProcessLogWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(TasksProcessLogWizardSlide);
        }
    }
}
