using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A task set up to run on a schedule (a row of ScheduledTasks): when it runs, who is told, and
    /// the settings of its kind (TaskSchedulerId names the ITaskScheduler that made it).
    /// </summary>
    public abstract class ScheduledTask
    {
        protected ScheduledTask() : this(null)
        {
        }

        protected ScheduledTask(IConfig settings)
        {
            Settings = settings;
            Id = Guid.NewGuid();
            StartTime = DateTime.Now;
            Active = true;
        }

        public Guid Id { get; set; }

        public string Description { get; set; }

        public abstract Guid TaskSchedulerId { get; }

        [JsonIgnore]
        public IConfig Settings { get; set; }

        public Frequency Frequency { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndDate { get; set; }

        public WeekDays DaysOfWeek { get; set; }

        public int DaysOfMonth { get; set; }

        public Months Months { get; set; }

        public int MinutesInterval { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// What to do with runs missed while the service was stopped (RecoveryOptions).
        /// </summary>
        public int RecoveryOption { get; set; }

        /// <summary>
        /// When to notify: on success, on failure or always (NotifyOptions).
        /// </summary>
        public int NotifyOption { get; set; }

        public int Status { get; set; }

        public bool IsEnabledToNotifyByEmail { get; set; }

        public string EmailToNotify { get; set; }

        public Guid ConfiguredEmailId { get; set; }

        public bool IsEnabledToNotifyBySMS { get; set; }

        public string PhoneNumberToNotify { get; set; }

        public abstract FunctionResponse Execute(DateTime executionContextDate);

        public abstract ScheduledTask Clone();

        /// <summary>Takes every value of another task but its settings (a clone keeps its own copy of them).</summary>
        public void CopyFrom(ScheduledTask other)
        {
            foreach (var property in typeof(ScheduledTask).GetProperties())
                if (property.CanWrite && property.Name != nameof(Settings))
                    property.SetValue(this, property.GetValue(other));
        }

        /// <summary>
        /// What is told to the other terminals when the task changes: the task with its settings as
        /// stored.
        /// </summary>
        public ScheduledTask ToSynchronizableScheduledTask()
        {
            return this;
        }
    }

    /// <summary>
    /// The values of ScheduledTask.RecoveryOption, in the order the task screen lists them.
    /// </summary>
    public static class RecoveryOptions
    {
        public const int ResumeAfterStart = 0;
        public const int ExecuteImmediately = 1;
    }

    /// <summary>
    /// The values of ScheduledTask.NotifyOption, in the order the task screen lists them.
    /// </summary>
    public static class NotifyOptions
    {
        public const int OnError = 0;
        public const int OnWarning = 1;
        public const int Always = 2;
    }
}
