/*
 * Keeps one scheduled task's next run date and runs the task in the background when the scheduler
 * asks. UpdateTask works out the previous and next slots from the task's frequency: every N
 * minutes from the start time, chosen weekdays, or chosen days of chosen months. It can also move
 * the next date back to a missed slot. Execute marks the task running through the provider and
 * runs it on a BackgroundWorker, holding a semaphore shared by all instances. The completion
 * handler then computes the next slot, marks the task idle, saves history, sends email or SMS
 * notices and deactivates a task past its end date.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.DataSync.Syncers;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XDTaskScheduler
{
    internal class TaskExecutioner
    {
        /// <summary>
        /// Set before the background work starts and cleared near the end of the completion
        /// handler, so timer ticks that fall during a run skip this task.
        /// </summary>
        private bool _executing;

        public bool Executing
        {
            get { return _executing; }
        }

        // The timer asks whether a task runs while other tasks run: each task keeps its running
        // mark through a data access of its own.
        private readonly ScheduledTaskProvider _taskProvider = new ScheduledTaskProvider(Db.CurrentDatabase.Clone());
        /// <summary>
        /// Looks up whether a slot already has a history entry, saves history after each run, and
        /// saves the task when it is deactivated.
        /// </summary>
        private readonly TaskSchedulerManager _taskSchedulerManager = new TaskSchedulerManager();

        // The task kinds, the history and the notices work through the one Db.CurrentDatabase, whose
        // connection serves one command at a time: the runs take turns on it.
        private static readonly SemaphoreSlim _runningOnDatabase = new SemaphoreSlim(1);

        private static readonly NLog.Logger _logger = LogManager.GetLogger("seltenor");

        /// <summary>
        /// Replaced as a whole by UpdateTask; the background and completion handlers read the field
        /// when they run, not when Execute is called.
        /// </summary>
        private ScheduledTask _task;

        public ScheduledTask Task
        {
            get { return _task; }
        }

        /// <summary>
        /// MaxValue means no run is planned. The timer only starts tasks whose date is at or before
        /// now, so an executioner for an inactive task, or one built with the parameterless
        /// constructor, is never started.
        /// </summary>
        public DateTime NextExecutionDate { get; set; } = DateTime.MaxValue;

        public TaskExecutioner()
        { }

        public TaskExecutioner(ScheduledTask task)
        {
            _logger.Debug($"TaskExecutioner - Task {task.Id} - {task.Description} created");
            UpdateTask(task);
        }

        #region Execution Utils

        /// <summary>
        /// Called when a tracked task changes; recomputes both dates from the current clock against
        /// the new settings and drops the previously planned date.
        /// </summary>
        public void UpdateExecutionTask(ScheduledTask task)
        {
            _logger.Debug($"TaskExecutioner - Task {task.Id} - {task.Description} updated");
            UpdateTask(task);
        }

        private void UpdateTask(ScheduledTask task)
        {
            _task = task;
            // The previous slot is both the candidate for recovery and the floor handed to
            // GetNextExecutionTime, which keeps the planned date after it. MinValue as the
            // scheduled date means no slot is excluded.
            var lastExecutionDate = GetPreviousExecutionTime(_task, DateTime.Now);
            NextExecutionDate = GetNextExecutionTime(_task, DateTime.Now, DateTime.MinValue, lastExecutionDate);

            // Calcular si debo recuperar la ejecución anterior
            if (_task.RecoveryOption == RecoveryOptions.ExecuteImmediately)
            {
                // MaxValue marks an inactive task. The StartTime test keeps slots before the
                // task's start from being recovered, and the history lookup keeps a slot that
                // already ran from running twice. A recovered slot lies in the past, so the timer
                // picks it up on its next tick.
                if (lastExecutionDate != DateTime.MaxValue)
                {
                    if (lastExecutionDate > _task.StartTime)
                    {
                        if (!_taskSchedulerManager.TaskWasExecuted(_task.Id, lastExecutionDate))
                        {
                            NextExecutionDate = lastExecutionDate;
                        }
                    }
                }
            }
            _logger.Debug($"TaskExecutioner - Task {task.Id} - {task.Description} updated. Next execution date: {NextExecutionDate} - Last execution date: {lastExecutionDate}");
        }

        public void Execute()
        {
            // A task already marked running is left as it is: _executing stays false and
            // NextExecutionDate is unchanged, so every later tick checks the mark again.
            if (_taskProvider.IsTaskRunning(_task.Id))
            {
                _logger.Debug($"TaskExecutioner - Task {_task.Id} - {_task.Description} is already running");
                return;
            }

            // Set synchronously, before RunWorkerAsync, so a tick that arrives while this run
            // waits on the semaphore does not start the task a second time.
            _executing = true;

            var backgroundWorker = new BackgroundWorker();
            // Starts as a failure and is shared by both handlers through the closure. DoWork
            // replaces it with the task's result, and the completion handler reads it for the
            // history message and the notices.
            FunctionResponse taskResponse = new FunctionResponse(false);
            var executionStartDate = DateTime.Now;
            // The slot being served is captured now, because the completion handler recomputes
            // NextExecutionDate and UpdateExecutionTask may change it in the meantime. This date
            // is passed to the task, written to history and excluded from the next slot search.
            var executionContextDate = NextExecutionDate;

            backgroundWorker.DoWork += (sender, e) =>
            {
                // Taken here and released only at the end of RunWorkerCompleted. One run's work,
                // idle mark, history and notices therefore all finish before another run uses the
                // shared connection.
                _runningOnDatabase.Wait();
                try
                {
                    _logger.Debug($"Before SetRunning task: {_task.Id} - {_task.Description}");
                    // When the provider refuses the running mark, the task is not run and
                    // taskResponse keeps its default failure.
                    if (_taskProvider.SetRunningTask(_task.Id))
                    {
                        _logger.Debug($"Before executing task: {_task.Id} - {_task.Description}");
                        // Task here is this class's ScheduledTask property, not
                        // System.Threading.Tasks.Task. It receives the planned slot rather than
                        // the actual start time.
                        taskResponse = Task.Execute(executionContextDate);
                        if (taskResponse.Success)
                        {
                            _logger.Info($"Task executed: {_task.Id} - {_task.Description}");
                        }
                        else
                        {
                            _logger.Warn($"Task execution error: {_task.Id} - {_task.Description}\n{taskResponse.GetErrorMessage()}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // Exceptions are logged and added to taskResponse's errors instead of escaping
                    // DoWork, so their text is in the response the completion handler builds its
                    // notices from.
                    taskResponse.AppendError(ex);
                }
            };
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    _logger.Debug($"After executing task: {_task.Id} - {_task.Description} - {taskResponse.Success}");
                    // Determino la próxima fecha de ejecución
                    NextExecutionDate = GetNextExecutionTime(_task, DateTime.Now,
                        executionContextDate, NextExecutionDate);
                    // Compongo el mensaje de notificación
                    var notificationMessage = $"{_task.Description} {RalnoRa.Utils.Localization.Language.Translate(taskResponse.Success ? 46177 : 46178)} {executionStartDate}";

                    // Marco la tarea en modo idle
                    _taskProvider.SetIdleTask(_task.Id);

                    // Guardo el resultado en el histórico
                    _taskSchedulerManager.SaveHistory(_task.StartTime, _task.Id, executionContextDate,
                        notificationMessage);

                    // Notificación
                    if (_task.IsEnabledToNotifyByEmail || _task.IsEnabledToNotifyBySMS)
                    {
                        // Reached only when at least one channel is on. Always sends the plain
                        // message. OnError sends only after a failure, with the error text
                        // appended. OnWarning sends only after a success, appending any errors the
                        // successful response still lists, so a failed run sends nothing under
                        // OnWarning.
                        switch (_task.NotifyOption)
                        {
                            case NotifyOptions.Always:
                                Notify(notificationMessage);
                                break;
                            case NotifyOptions.OnError:
                                if (!taskResponse.Success)
                                {
                                    notificationMessage += "\n" + taskResponse.GetErrorMessage();
                                    Notify(notificationMessage);
                                }
                                break;
                            case NotifyOptions.OnWarning:
                                if (taskResponse.Success)
                                {
                                    if (taskResponse.ErrorList != null && taskResponse.ErrorList.Count > 0)
                                    {
                                        notificationMessage += "\n" + taskResponse.GetErrorMessage();
                                    }
                                    Notify(notificationMessage);
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Runs after the notices, so a task whose EndDate has passed is still reported
                    // for this run before it is switched off.
                    EvaluateTaskEndDate(_task);

                    _executing = false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                // Placed outside the try, so the semaphore is released even when a completion step
                // throws, and later runs are not blocked.
                _runningOnDatabase.Release();
            };

            // Returns at once, so the timer loop goes on to the next due task while this one waits
            // for the semaphore.
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Each sender catches its own exceptions, so a failing email still lets the SMS go out and
        /// lets the completion handler carry on.
        /// </summary>
        private void Notify(string message)
        {
            // Notificación por Email
            if (_task.IsEnabledToNotifyByEmail)
            {
                SendNotifyEmail(_task.EmailToNotify, _task.Description, message);
            }

            // Notificación por SMS
            if (_task.IsEnabledToNotifyBySMS && !String.IsNullOrEmpty(_task.PhoneNumberToNotify))
            {
                SendNotifySMS(message, _task.PhoneNumberToNotify);
            }
        }

        private void SendNotifySMS(string notificationMessage, string phoneNumber)
        {
            try
            {
                // When CheckAccount fails nothing is sent and nothing is logged; a failed send is
                // logged with the response's error text.
                SmsManager smsManager = new SmsManager();
                //Validar existencia de cuenta
                if (smsManager.CheckAccount())
                {
                    _logger.Debug("Sending SMS to " + phoneNumber + " - Message: " + notificationMessage);
                    QuameVel sms = new QuameVel()
                    {
                        AlfaSender = GlobalVars.GlobalSMSConfig?.AlfaSender ?? string.Empty,
                        MessageText = notificationMessage,
                        PhoneNumbers = new List<string> { phoneNumber },
                    };
                    SmsSendResponse result = smsManager.SendSms(sms);
                    if (!result.Success)
                    {
                        _logger.Error(result.GetErrorMessage());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error sending sms: " + ex.Message);
            }
        }

        private void SendNotifyEmail(string recipient, string subject, string content)
        {
            // Returns quietly when there is no task or no recipient.
            if (this._task == null || String.IsNullOrEmpty(recipient))
            {
                return;
            }

            _logger.Debug("Sending email to " + recipient + " - Subject: " + subject);
            _logger.Trace("Email Content: " + content);

            try
            {
                HtmlMailingEngine htmlMailingEngine = new HtmlMailingEngine();
                EmailConfigurationUsageProvider provider = new EmailConfigurationUsageProvider();
                // Uses the email configuration chosen on the task; when the provider finds none,
                // the email is dropped without a log entry.
                var configuration = provider.Get(this._task.ConfiguredEmailId);
                if (configuration != null)
                {
                    var message = new MessageEntity(configuration, RecipientType.To);
                    message.Layout.Subject = subject;
                    message.Layout.Content = content;
                    message.AddRecipient(recipient, RecipientType.To);
                    if (!htmlMailingEngine.Send(message))
                    {
                        _logger.Error(Language.Translate(35902));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error sending email: " + ex.Message);
            }
        }

        #endregion

        #region Next execution date calculation

        /// <summary>
        /// The values are the day offset itself: GetExecutionWeekDayDate casts the direction to int
        /// and adds that many days.
        /// </summary>
        private enum DateCalculationDirection
        {
            Future = 1,
            Past = -1,
        }

        /// <summary>
        /// Dispatches on the frequency; any other frequency leaves MaxValue. An exception,
        /// including the division by a MinutesInterval of zero, is logged and yields MaxValue,
        /// which the timer never starts.
        /// </summary>
        private static DateTime GetNextExecutionTime(ScheduledTask task,
            DateTime actualExecutionDate, DateTime scheduledExecutionDate, DateTime lastExecutionDate)
        {
            DateTime nextExecution = DateTime.MaxValue;
            try
            {
                if (!task.Active)
                {
                    // Tarea inactiva. No contemplo ningún día para su ejecución
                    return DateTime.MaxValue;
                }
                if (task.Frequency == Frequency.Recurrent)
                {
                    nextExecution = CalculateNextExecutionDateMinutes(task, actualExecutionDate, scheduledExecutionDate);
                }
                if (task.Frequency == Frequency.Weekly)
                {
                    nextExecution = CalculateNextExecutionDateWeekDays(task, actualExecutionDate);
                }
                if (task.Frequency == Frequency.Monthly)
                {
                    nextExecution = CalculateNextExecutionDateMonthly(task, actualExecutionDate);
                }
                // The result is rejected when it is the slot just served or is not after
                // lastExecutionDate. The search then repeats from one minute later, so each retry
                // moves the reference forward until a new slot appears.
                if (nextExecution == scheduledExecutionDate || nextExecution <= lastExecutionDate)
                {
                    nextExecution = GetNextExecutionTime(task, actualExecutionDate.AddMinutes(1), scheduledExecutionDate, lastExecutionDate);
                }

                return nextExecution;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Slots are whole intervals counted from yesterday's date at StartTime's time of day;
        /// starting a day back keeps the elapsed time positive at any hour. Subtracting a minute
        /// makes a reference lying exactly on a slot land on it, and the check below moves it on.
        /// Example, start 08:00, interval 15, now 10:07: 1567 minutes elapsed, 1566/15 + 1 = 105,
        /// so yesterday 08:00 plus 1575 minutes gives today 10:15. At 10:15:00 the same sum gives
        /// 10:15, which is not after now, so the result is 10:30.
        /// </summary>
        private static DateTime CalculateNextExecutionDateMinutes(ScheduledTask task,
            DateTime actualExecutionDate, DateTime scheduledExecutionDate)
        {
            var todayStart = actualExecutionDate.AddDays(-1).Date
                .Add(new TimeSpan(task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second));
            TimeSpan timeSpan = actualExecutionDate.Subtract(todayStart);
            var multiple = ((int)(timeSpan.TotalMinutes - 1) / task.MinutesInterval) + 1;
            var nextExecution = todayStart.AddMinutes(multiple * task.MinutesInterval);
            // Si la fecha asignada está en el pasado, recalculo obteniendo la próxima fecha correcta
            if (nextExecution <= actualExecutionDate || nextExecution <= scheduledExecutionDate)
            {
                nextExecution = nextExecution.AddMinutes(task.MinutesInterval);
            }

            return nextExecution;
        }

        /// <summary>
        /// Counts whole intervals elapsed since yesterday's start time and steps one interval back
        /// from that count. The check below steps back once more when the result is not before the
        /// reference or the scheduled date.
        /// </summary>
        private static DateTime CalculatePreviousExecutionDateMinutes(ScheduledTask task,
            DateTime actualExecutionDate, DateTime scheduledExecutionDate)
        {
            var todayStart = actualExecutionDate.AddDays(-1).Date
                .Add(new TimeSpan(task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second));
            TimeSpan timeSpan = actualExecutionDate.Subtract(todayStart);
            int multiple = ((int)timeSpan.TotalMinutes / task.MinutesInterval) - 1;
            var lastExecution = todayStart.AddMinutes(multiple * task.MinutesInterval);
            // Si la fecha asignada está en el futuro, recalculo obteniendo la fecha anterior correcta
            if (lastExecution >= actualExecutionDate || lastExecution >= scheduledExecutionDate)
            {
                lastExecution = lastExecution.AddMinutes(-task.MinutesInterval);
            }
            return lastExecution;
        }

        /// <summary>
        /// Month 1 maps to bit value 1 and month 12 to 2048, so the result can be tested against
        /// the task's Months flags with HasFlag.
        /// </summary>
        private static Months GetMonth(int month)
        {
            return (Months)(1 << (month - 1));
        }

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, so Sunday maps to bit value 1 and Saturday to 64 in the
        /// WeekDays flags.
        /// </summary>
        private static WeekDays GetWeekDay(DateTime executionDate)
        {
            return (WeekDays)(1 << (int)executionDate.DayOfWeek);
        }

        /// <summary>
        /// Moves the time of day onto 0001-01-01 with the same Kind, so comparing two results
        /// compares only hours, minutes and seconds. Fractions of a second are dropped.
        /// </summary>
        private static DateTime Time(DateTime dateTime)
        {
            return new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day,
                dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Kind);
        }

        /// <summary>
        /// Recursive walk, one day per call in the given direction, returning the first date whose
        /// weekday bit is set and keeping the starting time of day. With any weekday selected it
        /// stops within seven calls.
        /// </summary>
        private static DateTime GetExecutionWeekDayDate(WeekDays weekDays, DateTime executionDate, DateCalculationDirection direction)
        {
            if (weekDays.HasFlag(GetWeekDay(executionDate)))
            {
                return executionDate;
            }
            else
            {
                return GetExecutionWeekDayDate(weekDays, executionDate.AddDays((int)direction), direction);
            }
        }

        /// <summary>
        /// Today counts only when its weekday is selected and the start time is strictly later than
        /// now's time of day; otherwise the walk begins tomorrow at the start time. Example, Monday
        /// and Wednesday at 09:00, now Monday 10:00: Monday has passed and Tuesday is not selected,
        /// so the result is Wednesday 09:00.
        /// </summary>
        private static DateTime CalculateNextExecutionDateWeekDays(ScheduledTask task, DateTime actualExecutionDate)
        {
            var today = GetWeekDay(actualExecutionDate);
            var executionTime = Time(task.StartTime);
            var todayExecutionDate = new DateTime(actualExecutionDate.Year, actualExecutionDate.Month, actualExecutionDate.Day,
                            executionTime.Hour, executionTime.Minute, executionTime.Second, actualExecutionDate.Kind);
            if (task.DaysOfWeek.HasFlag(today) && executionTime > Time(actualExecutionDate))
            {
                return todayExecutionDate;
            }
            else
            {
                return GetExecutionWeekDayDate(task.DaysOfWeek, todayExecutionDate.AddDays(1), DateCalculationDirection.Future);
            }
        }

        /// <summary>
        /// Mirror of the forward weekday search. Today counts when it is selected and its start
        /// time has strictly passed; otherwise the walk goes back from yesterday.
        /// </summary>
        private static DateTime CalculatePreviousExecutionDateWeekDays(ScheduledTask task, DateTime actualExecutionDate)
        {
            var today = GetWeekDay(actualExecutionDate);
            var executionTime = Time(task.StartTime);
            var todayExecutionDate = new DateTime(actualExecutionDate.Year, actualExecutionDate.Month, actualExecutionDate.Day,
                executionTime.Hour, executionTime.Minute, executionTime.Second, actualExecutionDate.Kind);
            if (task.DaysOfWeek.HasFlag(today) && executionTime < Time(actualExecutionDate))
            {
                return todayExecutionDate;
            }
            else
            {
                return GetExecutionWeekDayDate(task.DaysOfWeek, todayExecutionDate.AddDays(-1), DateCalculationDirection.Past);
            }
        }

        /// <summary>
        /// In a selected month, tries today and then later selected days of this month. MaxValue
        /// from that search, or a month that is not selected, sends the search on to the following
        /// months. Later days are built with zero seconds and Local kind, while today's date keeps
        /// StartTime's seconds and the reference's kind.
        /// </summary>
        private static DateTime CalculateNextExecutionDateMonthly(ScheduledTask task, DateTime actualExecutionDate)
        {
            var todayMonth = GetMonth(actualExecutionDate.Month);
            var executionTime = Time(task.StartTime);
            var todayExecutionDate = new DateTime(actualExecutionDate.Year, actualExecutionDate.Month, actualExecutionDate.Day,
                            executionTime.Hour, executionTime.Minute, executionTime.Second, actualExecutionDate.Kind);
            DateTime nextExecution = DateTime.MaxValue;
            if (task.Months.HasFlag(todayMonth))
            {
                if (IsDaySelected(task.DaysOfMonth, actualExecutionDate.Day)
                    && executionTime > Time(actualExecutionDate))
                {
                    nextExecution = todayExecutionDate;
                }
                else
                {
                    nextExecution = GetNextExecutionDateThisMonth(actualExecutionDate, task.DaysOfMonth,
                        actualExecutionDate.Day + 1, executionTime.Hour, executionTime.Minute);
                }
            }
            if (nextExecution == DateTime.MaxValue)
            {
                nextExecution = GetNextExecutionDateFollowingMonths(actualExecutionDate, task.Months,
                    task.DaysOfMonth, actualExecutionDate.Day, executionTime.Hour, executionTime.Minute);
            }
            return nextExecution;
        }

        /// <summary>
        /// Mirror of the monthly search with MinValue as the not-found marker. It tries today if
        /// its start time has passed, then earlier selected days of this month, then earlier
        /// months.
        /// </summary>
        private static DateTime CalculatePreviousExecutionDateMonthly(ScheduledTask task, DateTime executionDate)
        {
            var todayMonth = GetMonth(executionDate.Month);
            var executionTime = Time(task.StartTime);
            var todayExecutionDate = new DateTime(executionDate.Year, executionDate.Month, executionDate.Day,
                            executionTime.Hour, executionTime.Minute, executionTime.Second, executionDate.Kind);
            DateTime lastExecution = DateTime.MinValue;
            if (task.Months.HasFlag(todayMonth))
            {
                if (IsDaySelected(task.DaysOfMonth, executionDate.Day)
                    && executionTime < Time(executionDate))
                {
                    lastExecution = todayExecutionDate;
                }
                else
                {
                    // On the 1st, Day - 1 is 0, so the this-month scan finds nothing and MinValue
                    // sends the search to earlier months.
                    lastExecution = GetPreviousExecutionDateThisMonth(executionDate, task.DaysOfMonth,
                        executionDate.Day - 1, executionTime.Hour, executionTime.Minute);
                }
            }
            if (lastExecution == DateTime.MinValue)
            {
                lastExecution = GetPreviousExecutionDateInPastMonths(executionDate, task.Months,
                    task.DaysOfMonth, executionDate.Day, executionTime.Hour, executionTime.Minute);
            }
            return lastExecution;
        }

        /// <summary>
        /// Scans from the given day to the month's last day for the first selected day. A start
        /// past the month end, as when Day + 1 follows the 31st, returns MaxValue at once.
        /// </summary>
        private static DateTime GetNextExecutionDateThisMonth(DateTime executionDate, int selectedDays,
            int day, int hour, int minute)
        {
            int lastMonthDay = DateTime.DaysInMonth(executionDate.Year, executionDate.Month);
            if (day > lastMonthDay)
            {
                return DateTime.MaxValue;
            }
            for (int index = day; index <= lastMonthDay; ++index)
            {
                if (IsDaySelected(selectedDays, index))
                {
                    return new DateTime(executionDate.Year, executionDate.Month, index,
                        hour, minute, 0, DateTimeKind.Local);
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Clamps the start to the month's length, then scans down to day 1. A start of 0 runs no
        /// iterations and returns MinValue.
        /// </summary>
        private static DateTime GetPreviousExecutionDateThisMonth(DateTime executionDate, int selectedDays,
            int day, int hour, int minute)
        {
            int lastMonthDay = DateTime.DaysInMonth(executionDate.Year, executionDate.Month);
            if (day >= lastMonthDay)
            {
                day = lastMonthDay;
            }
            for (int index = day; index > 0; --index)
            {
                if (IsDaySelected(selectedDays, index))
                {
                    return new DateTime(executionDate.Year, executionDate.Month, index,
                        hour, minute, 0, DateTimeKind.Local);
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Looks for the first selected month after the current one in the same year, then wraps to
        /// January through the current month of the next year. It searches that month from day 1.
        /// Example: with only March selected and no selected day left after 20 March, the first
        /// loop finds nothing and the second gives March of the next year.
        /// </summary>
        private static DateTime GetNextExecutionDateFollowingMonths(DateTime executionDate, Months selectedMonths,
            int selectedDays, int day, int hour, int minute)
        {
            for (int month = executionDate.Month + 1; month <= 12; ++month)
            {
                if (selectedMonths.HasFlag(GetMonth(month)))
                {
                    executionDate = new DateTime(executionDate.Year, month, 1,
                        hour, minute, 0, DateTimeKind.Local);
                    return GetNextExecutionDateThisMonth(executionDate, selectedDays, 1, hour, minute);
                }
            }
            for (int month = 1; month <= executionDate.Month; ++month)
            {
                if (selectedMonths.HasFlag(GetMonth(month)))
                {
                    executionDate = new DateTime(executionDate.Year + 1, month, 1,
                        hour, minute, 0, DateTimeKind.Local);
                    return GetNextExecutionDateThisMonth(executionDate, selectedDays, 1, hour, minute);
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Backward mirror: earlier months of this year first, then December down to the current
        /// month of the previous year. Each candidate month is searched from its last day downward.
        /// </summary>
        private static DateTime GetPreviousExecutionDateInPastMonths(DateTime executionDate, Months selectedMonths,
            int selectedDays, int day, int hour, int minute)
        {
            for (int month = executionDate.Month - 1; month > 0; --month)
            {
                if (selectedMonths.HasFlag(GetMonth(month)))
                {
                    executionDate = new DateTime(executionDate.Year, month,
                        DateTime.DaysInMonth(executionDate.Year, month), hour, minute, 0, DateTimeKind.Local);
                    return GetPreviousExecutionDateThisMonth(executionDate, selectedDays, executionDate.Day, hour, minute);
                }
            }
            for (int month = 12; month >= executionDate.Month; --month)
            {
                if (selectedMonths.HasFlag(GetMonth(month)))
                {
                    executionDate = new DateTime(executionDate.Year - 1, month,
                        DateTime.DaysInMonth(executionDate.Year - 1, month), hour, minute, 0, DateTimeKind.Local);
                    return GetPreviousExecutionDateThisMonth(executionDate, selectedDays, executionDate.Day, hour, minute);
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Day n is bit n - 1 of the mask, so a mask of 5 selects days 1 and 3.
        /// </summary>
        private static bool IsDaySelected(int selectedDays, int day)
        {
            return (selectedDays & (1 << (day - 1))) != 0;
        }

        /// <summary>
        /// Compared with the clock after the run. Once EndDate has passed, the task is marked
        /// inactive and saved, so later date calculations for it give MaxValue.
        /// </summary>
        private void EvaluateTaskEndDate(ScheduledTask task)
        {
            if (task.EndDate != null && task.EndDate < DateTime.Now)
            {
                task.Active = false;
                _taskSchedulerManager.Save(task, false);
            }
        }

        /// <summary>
        /// Returns MaxValue for an inactive task, for a frequency outside the three handled, or on
        /// any exception; UpdateTask reads MaxValue as nothing to recover.
        /// </summary>
        private static DateTime GetPreviousExecutionTime(ScheduledTask task, DateTime actualExecutionDate)
        {
            try
            {
                if (!task.Active)
                {
                    // Tarea inactiva. No contemplo ningún día para su ejecución
                    return DateTime.MaxValue;
                }
                if (task.Frequency == Frequency.Recurrent)
                {
                    // MaxValue as the scheduled date leaves only the comparison with now in
                    // effect.
                    return CalculatePreviousExecutionDateMinutes(task, actualExecutionDate, DateTime.MaxValue);
                }
                if (task.Frequency == Frequency.Weekly)
                {
                    return CalculatePreviousExecutionDateWeekDays(task, actualExecutionDate);
                }
                if (task.Frequency == Frequency.Monthly)
                {
                    return CalculatePreviousExecutionDateMonthly(task, actualExecutionDate);
                }

                return DateTime.MaxValue;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return DateTime.MaxValue;
            }
        }

        #endregion
    }
}
