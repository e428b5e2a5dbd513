/*
 * Abstract contract for a scheduled application task: its identity and stored data, description,
 * planned execution time, status, notification flags and a background Execute. Subclasses keep
 * each value in their own fields, and only IsPersistent has a default, which is false.
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public abstract class BaseAppTask
    {
        public abstract bool IsNew { get; set; }

        public abstract Guid TaskGuid { get; set; }

        public abstract Type TaskType { get; }

        public abstract string TaskData { get; set; }

        public abstract string Description { get; set; }

        public abstract DateTime ExecutionDate { get; set; }

        public abstract AppTaskStatus Status { get; set; }

        public abstract bool IsNotify { get; set; }      
      

        /// <summary>
        /// Read-only to callers; the shown tasks set it themselves inside Execute.
        /// </summary>
        public abstract bool IsExecuting { get; }

        public abstract bool IsNotifying { get; set; }

        /// <summary>
        /// Whether the task stays stored after it runs, to run again later.
        /// </summary>
        public virtual bool IsPersistent
        {
            get { return false; }
        }

        /// <summary>
        /// executed on background
        /// </summary>
        public abstract void Execute(BackgroundWorker bw);
    }
}
