/*
 * Runs cloud synchronisation in the background as one shared instance that drives two sync
 * managers, one for entities and one for accumulated totals. Start launches a BackgroundWorker
 * whose init refuses to run under a debugger or offline and otherwise registers the entity
 * listener. On success the completion handler creates a cancellation token, two periodic timers
 * and the web socket connection; on failure it waits five minutes and runs the worker again. Each
 * timer tick checks the token, whether its manager is busy and the allowed UTC time window, then
 * waits for that manager's SyncAction and refreshes the last and next sync dates. Every
 * notification raises the static event and is stored as a CloudEventLog row, and the Important,
 * Warning and Error kinds also reach the log file.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.CloudSync;
using RalnoRa.Utils.CloudSync.Model;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.CloudSync
{
    public class CloudSyncService
    {
        #region Private fields

        private static readonly string LogPath = Constant.PathLog + LOG_FILE_NAME;
        private const string LOG_FILE_NAME = "CloudSync.log";
        #endregion

        #region Singleton 

        /// <summary>
        /// The default Lazy mode is thread-safe, so concurrent first calls to Instance still build
        /// a single service.
        /// </summary>
        private static readonly Lazy<CloudSyncService> _instance = new Lazy<CloudSyncService>(() => new CloudSyncService());

        public static CloudSyncService Instance
        {
            get { return _instance.Value; }
        }
        #endregion

        // Ponemos ias variables como lazy porque en el constructor del sync
        // tenemos q pasarle "CurrentDB", q sino es null la primera vez (estanciamos en el _instance).

        private Lazy<EntitiesCloudSyncManager> _entitiesSyncManager = new Lazy<EntitiesCloudSyncManager>(() => new EntitiesCloudSyncManager());

        private Lazy<AccumulatedTotalsSyncManager> _accumulatedTotalSyncManager = new Lazy<AccumulatedTotalsSyncManager>(() => new AccumulatedTotalsSyncManager());

        /// <summary>
        /// Static, and always raised with Instance as the sender. Handlers run synchronously on the
        /// thread that produced the notification, including worker and timer threads.
        /// </summary>
        public static event EventHandler<CloudSyncServiceEventArgs> OnServiceNotification;

        private EntityCloudSyncOperationListener _entitiesListener;

        /// <summary>
        /// Set true only after a successful worker init, and set false on Stop or on a failed init.
        /// The date updaters read it to decide whether to advance the next-sync times.
        /// </summary>
        public bool IsSynchronizationActive { get; set; }

        public bool IsSynchronizingAccumulatedTotals
        {
            get { return _accumulatedTotalSyncManager.Value.IsSynchronizing; }
        }

        public bool IsSynchronizingEntities
        {
            get { return _entitiesSyncManager.Value.IsSynchronizing; }
        }

        public bool IsRecalculationActive
        {
            get { return _recalculating; }
        }

        /// <summary>
        /// Passed to both timers as their state object. Stop cancels it and each successful init
        /// replaces it, so ticks from timers of an earlier start return at once.
        /// </summary>
        private CancellationTokenSource _timerToken;

        /// <summary>
        /// Non-null from Start until Stop. Start does nothing while it exists, and the retry path
        /// gives up once Stop has set it to null.
        /// </summary>
        private BackgroundWorker _worker;

        private Timer _timerAccumulatedValues;
        private Timer _timerEntities;

        private DateTime _lastEntitiesSynchronization = DateTime.MinValue;
        public DateTime LastEntitiesSynchronization
        {
            get { return _lastEntitiesSynchronization; }
        }
        private DateTime _nextEntitiesSynchronization = DateTime.MinValue;
        public DateTime NextEntitiesSynchronization
        {
            get { return _nextEntitiesSynchronization; }
        }
        private DateTime _lastAccumulatedTotalsSynchronization = DateTime.MinValue;
        public DateTime LastAccumulatedTotalsSynchronization
        {
            get { return _lastAccumulatedTotalsSynchronization; }
        }
        private DateTime _nextAccumulatedTotalsSynchronization = DateTime.MinValue;
        public DateTime NextAccumulatedTotalsSynchronization
        {
            get { return _nextAccumulatedTotalsSynchronization; }
        }

        /// <summary>
        /// Guards RecalcAndSync against overlapping runs: a second call while it is true returns
        /// false at once.
        /// </summary>
        private bool _recalculating = false;

        /// <summary>
        /// Created on the first notification from a clone of the current database, then reused for
        /// all later inserts.
        /// </summary>
        private CloudEventLogProvider _cloudEventLogProvider;

        public EntitiesCloudSyncManager EntitiesCloudSyncManager { get { return _entitiesSyncManager.Value; } }

        #region Public Methods

        /// <summary>
        /// A second Start while a worker exists is ignored. Stop clears the worker, so Stop
        /// followed by Start builds a fresh one and fully restarts the service.
        /// </summary>
        public void Start()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker();

                _worker.WorkerSupportsCancellation = true;
                _worker.DoWork += Worker_Init;
                _worker.RunWorkerCompleted += Worker_InitCompleted;

                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Cancels the token and disposes both timers at once, so a later Start creates new ones;
        /// a tick already queued sees the cancellation and returns.
        /// </summary>
        public void Stop()
        {
            if (_timerToken != null)
                _timerToken.Cancel();

            _timerAccumulatedValues?.Dispose();
            _timerAccumulatedValues = null;
            _timerEntities?.Dispose();
            _timerEntities = null;

            // The entity listener is unregistered only here, when a worker existed. A Stop with no
            // worker leaves any registered listener in place.
            if (_worker != null)
            {
                _worker.CancelAsync();
                _worker.Dispose();
                _worker = null;
                UnregisterEntitiesListener();
            }

            _nextEntitiesSynchronization = DateTime.MinValue;
            _nextAccumulatedTotalsSynchronization = DateTime.MinValue;

            IsSynchronizationActive = false;
        }

        /// <summary>
        /// Only the first call creates and registers a listener bound to the entity sync manager.
        /// Later calls do nothing until UnregisterEntitiesListener clears it.
        /// </summary>
        public void RegisterEntitiesListener()
        {
            if (_entitiesListener == null)
            {
                _entitiesListener = new EntityCloudSyncOperationListener(_entitiesSyncManager.Value);
                _entitiesListener.RegisterListeners();
            }
        }

        #endregion Public Methods

        #region Notification methods 

        /// <summary>
        /// Information and Synchronization notices go only to the event and the database.
        /// Important, Warning and Error are also written to CloudSync.log.
        /// </summary>
        public void NotifyInformation(string description, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Information, description, category);
        }

        public void NotifySynchronization(string description, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Synchronization, description, category);
        }

        /// <summary>
        /// Uses the Information kind, so subscribers cannot tell it apart from NotifyInformation.
        /// The only difference is the extra line in the log file.
        /// </summary>
        public void NotifyImportant(string description, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Information, description, category, true);
        }

        public void NotifyWarning(string description, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Warning, description, category, true);
        }

        public void NotifyError(string description, Exception exception, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Error, description, category, true, exception);
        }

        public void NotifyError(string description, CloudSyncServiceCategory category)
        {
            NotifyWithLog(CloudSyncServiceNotificationKind.Error, description, category, true);
        }

        #endregion

        //Manda sincronizar los totales acumulados y actualiza ls fechas para el siguiente ciclo
        public async Task SynchronizeAccumulatedTotals()
        {
            //Si ya esta sincronizando no manda la llamada
            if (!IsSynchronizingAccumulatedTotals)
            {
                // The date update waits for SyncAction to finish, so
                // LastAccumulatedTotalsSynchronization marks the end of the run rather than its
                // start.
                await _accumulatedTotalSyncManager.Value.SyncAction();
                UpdateAccumulatedTotalsSyncDates();
            }
        }

        /// <summary>
        /// Runs the provider lookup and the status query in a thread-pool task. The result is null
        /// when no table config provider is found for the type, and otherwise the provider's (Sync,
        /// NotSync) pair.
        /// </summary>
        public async Task<Tuple<int, int>> GetSyncStatus(DbUniversal database, Type entityTypeOf, DataOperations operations = DataOperations.All)
        {
            return await Task.Factory.StartNew(() =>
            {
                var tableConfigProvider = EntitiesCloudSyncManager.GetCloudTableConfigProvider(entityTypeOf, operations);

                return tableConfigProvider?.GetCloudSyncStatus(database);
            });
        }

        //Manda sincronizar todas las entidades y actualiza las fechas para el siguiente ciclo
        public async Task SynchronizeEntities()
        {
            //Si ya esta sincronizando no manda la llamada
            if (!IsSynchronizingEntities)
            {
                // Unlike the timer path, this manual call does not check IsSyncingAllowed, so it
                // also runs outside the configured time window.
                await _entitiesSyncManager.Value.SyncAction();
                UpdateEntitiesSyncDates();
            }
        }

        /// <summary>
        /// Any exception from an event handler or from the database insert is caught and logged, so
        /// a notification never throws back into the sync code. The stored row uses UTC time.
        /// </summary>
        private void Notify(CloudSyncServiceEventArgs serviceEventArgs)
        {
            try
            {
                if (OnServiceNotification != null)
                {
                    OnServiceNotification(Instance, serviceEventArgs);
                }

                var log = new CloudEventLog
                {
                    EventType = serviceEventArgs.NotificationType.ToString(),
                    EventCategory = serviceEventArgs.Category.ToString(),
                    Date = DateTime.UtcNow,
                    Message = serviceEventArgs.Description
                };

                if (_cloudEventLogProvider == null)
                {
                    _cloudEventLogProvider = new CloudEventLogProvider(Db.CurrentDatabase.Clone());
                }
                _cloudEventLogProvider.Insert(log);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The event and the database record come first, then the optional file line, which
        /// includes the exception details when an exception is given.
        /// </summary>
        private void NotifyWithLog(CloudSyncServiceNotificationKind kind, string description, CloudSyncServiceCategory category, bool logToFile = false, Exception exception = null)
        {
            var serviceEventArgs = new CloudSyncServiceEventArgs(kind, category, description);
            Notify(serviceEventArgs);

            if (logToFile)
            {
                if (exception != null)
                {
                    Log.Write(description, exception, LogPath);
                }
                else
                {
                    Log.Write(description, LogPath);
                }
            }
        }

        private void UnregisterEntitiesListener()
        {
            if (_entitiesListener != null)
            {
                _entitiesListener.Unregister();
                _entitiesListener = null;
            }
        }

        /// <summary>
        /// Returns false without doing anything when a recalculation is already running, and true
        /// when all steps complete. An exception from any step reaches the caller after the flag is
        /// reset, so a failure never returns false.
        /// </summary>
        public async Task<bool> RecalcAndSync(DateTime startDate, DateTime endDate)
        {
            if (_recalculating)
            {
                return false;
            }

            // If any step below throws, _recalculating is still reset in the finally block.
            _recalculating = true;

            try
            {
                var db = Db.CurrentDatabase.Clone();

                var accTotalProvider = new AccumulatedTotalProvider(db);
                var entitiesSyncProvider = new CloudEntitiesSyncProvider(db);
                var accumulatedTotalsUpdateService = new BulkUpdateService();
                var accumulatedTotalsUpdateManager = new AccumulatedTotalsUpdateManager();

                //Years marked in sync for delete
                await _entitiesSyncManager.Value.ClearDocumentsBetweenDates(startDate, endDate);

                NotifyInformation(Language.Translate(45663, startDate.ToString("d"), endDate.ToString("d")), CloudSyncServiceCategory.Recalculation);

                // Local documents in the range are marked only after the cloud copies were cleared
                // above.
                entitiesSyncProvider.MarkDocumentsForSyncBetweenDates(startDate, endDate);

                NotifyInformation(Language.Translate(45664, startDate.ToString("d"), endDate.ToString("d")), CloudSyncServiceCategory.Recalculation);

                // The bulk update service is paused while totals are cleared and recalculated. The
                // inner finally restarts it even when one of those steps throws.
                accumulatedTotalsUpdateService.Stop(false);

                try
                {
                    await _accumulatedTotalSyncManager.Value.ClearAccumulatedTotalsBetweenDates(startDate, endDate);

                    // Recalculation is forced only after the cloud totals for the range are
                    // cleared, and UpdateAllTotals then runs on the recalculated data.
                    accTotalProvider.ForceRecalcBetweenDates(startDate, endDate);

                    // En este caso, como se hace un sync, no nos interesa
                    // filtrar por la hora de las compras acumuladas
                    await accumulatedTotalsUpdateManager.UpdateAllTotals(db, GetIncludeTodayFlag(GlobalVars.SpecialSettings.IncludeCurrentDateAccumulatedTotalsUpdate, db), true);
                }
                finally
                {
                    accumulatedTotalsUpdateService.Start();
                }

                NotifyInformation(Language.Translate(45665, startDate.ToString("d"), endDate.ToString("d")), CloudSyncServiceCategory.Recalculation);
            }
            finally
            {
                _recalculating = false;
            }

            return true;
        }

        /// <summary>
        /// The service is stopped for the whole forced sync and restarted in the finally block,
        /// which runs on success and on failure alike. Any exception is logged and returned as
        /// (false, message).
        /// </summary>
        public async Task<(bool Success, string Message)> EntitiesForcedSync(DateTime startDate, DateTime endDate, List<Type> entityTypes)
        {
            try
            {
                Stop();

                var db = Db.CurrentDatabase.Clone();

                var entitiesSyncProvider = new CloudEntitiesSyncProvider(db);

                var configsProviders = entityTypes.Select(e => _entitiesSyncManager.Value.GetCloudTableConfigProvider(e));

                // Materialised once, so each provider lookup runs a single time and the same list
                // is used for marking and for syncing.
                var cloudTableConfigProviders = configsProviders.ToList();

                // With no providers nothing is marked, and the sync loop below has nothing to run.
                if (cloudTableConfigProviders.Any())
                {
                    entitiesSyncProvider.MarkEntitiesForSyncBetweenDates(startDate, endDate, cloudTableConfigProviders);
                }

                var configProvider = new ConfigProvider(db);

                var cloudEndpointsData = new CloudSyncFiniteConfig();

                if (Debugger.IsAttached) //Only during tests
                {
                    configProvider.Save(cloudEndpointsData);
                }

                configProvider.Get(cloudEndpointsData);

                // Entities are pushed one provider at a time, and only when the stored endpoint
                // configuration is valid. An invalid configuration still returns success.
                if (cloudEndpointsData.Valid)
                {
                    foreach (var configsProvider in cloudTableConfigProviders)
                    {
                        await _entitiesSyncManager.Value.FullEntitySyncAction(configsProvider);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return (false, ex.Message);
            }
            finally
            {
                Start();
            }

            return (true, string.Empty);
        }

        #region Private methods

        /// <summary>
        /// Runs on the worker thread. e.Result tells Worker_InitCompleted whether to start the
        /// timers; false sends it to the retry path.
        /// </summary>
        private void Worker_Init(object sender, DoWorkEventArgs e)
        {
            if (Debugger.IsAttached) //Only during tests
            {
                NotifyWarning("CloudSyncService not started because application is in debug mode", CloudSyncServiceCategory.Synchronization);
                e.Result = false;
                return;
            }

            if (GlobalVars.IsOffline)
            {
                NotifyWarning("CloudSyncService not started because application is in offline mode", CloudSyncServiceCategory.Synchronization);
                e.Result = false;
                return;
            }

            RegisterEntitiesListener();
            e.Result = true;
        }

        /// <summary>
        /// Starts the timers only for a boolean true result with no error. An exception in
        /// Worker_Init or a false result goes to the retry path.
        /// </summary>
        private void Worker_InitCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null && (bool)e.Result)
            {
                IsSynchronizationActive = true;

                _timerToken = new CancellationTokenSource();

                //Interval times in minutes
                var syncAccumulatedIntervalTime = IniFile.CloudAccSyncInterval > 0 ? IniFile.CloudAccSyncInterval : 5;
                // A value of 0 or less falls back to 5. For example, CloudSyncInterval = 0 gives
                // an entity tick every 5 minutes, while 15 gives one every 15 minutes.
                var syncEntitiesIntervalTime = IniFile.CloudSyncInterval > 0 ? IniFile.CloudSyncInterval : 5;

                // A timer is created only if none exists; Stop disposes the previous ones.
                if (_timerAccumulatedValues == null)
                {
                    // The first tick comes after 240 seconds and then one comes every interval.
                    // The next-sync time is set to match that first delay.
                    _timerAccumulatedValues = new Timer(TimerAccumulated_SyncAction, _timerToken.Token, TimeSpan.FromSeconds(240), TimeSpan.FromMinutes(syncAccumulatedIntervalTime));
                    _nextAccumulatedTotalsSynchronization = DateTime.Now.AddSeconds(240);
                    NotifyImportant(Language.Translate(43559, syncAccumulatedIntervalTime.ToString()), CloudSyncServiceCategory.Synchronization);
                }

                if (_timerEntities == null)
                {
                    // Entities start after 120 seconds, two minutes before the first
                    // accumulated-totals tick.
                    _timerEntities = new Timer(TimerEntities_SyncAction, _timerToken.Token, TimeSpan.FromSeconds(120), TimeSpan.FromMinutes(syncEntitiesIntervalTime));
                    _nextEntitiesSynchronization = DateTime.Now.AddSeconds(120);
                    NotifyImportant(Language.Translate(43570, syncEntitiesIntervalTime.ToString()), CloudSyncServiceCategory.Synchronization);
                }

                EntitiesCloudSyncManager.StartWebSocketCloudConnection();
            }
            else
            {
                IsSynchronizationActive = false;
                RetryInitilizeService();
            }
        }

        /// <summary>
        /// Sleeps the calling thread for five minutes, then reruns the same worker. A failing init
        /// therefore repeats every five minutes until it succeeds or Stop clears _worker. No retry
        /// is made under a debugger.
        /// </summary>
        private void RetryInitilizeService()
        {
            if (!Debugger.IsAttached) //Only during tests
            {
                NotifyWarning(Language.Translate(43571), CloudSyncServiceCategory.Synchronization);

                Thread.Sleep(TimeSpan.FromMinutes(5));

                if (_worker == null)
                {
                    NotifyWarning(Language.Translate(43573), CloudSyncServiceCategory.Synchronization);
                    return;
                }

                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The state is the token boxed when the timer was created. A cancelled token ends the tick
        /// before any sync or date change.
        /// </summary>
        private void TimerAccumulated_SyncAction(object state)
        {
            var ct = (CancellationToken)state;

            if (ct.IsCancellationRequested)
            {
                return;
            }

            //Si ya esta sincronizando no manda la llamada
            if (!IsSynchronizingAccumulatedTotals && IsSyncingAllowed())
            {
                // Wait() blocks this timer thread until the sync ends. A tick that fires meanwhile
                // finds the manager busy and skips the sync.
                _accumulatedTotalSyncManager.Value.SyncAction().Wait();
            }

            // Dates are refreshed on every uncancelled tick, also when the sync was skipped
            // because of the busy flag or the time window.
            UpdateAccumulatedTotalsSyncDates();
        }

        private void TimerEntities_SyncAction(object state)
        {
            var ct = (CancellationToken)state;

            if (ct.IsCancellationRequested)
            {
                return;
            }

            //Si ya esta sincronizando no manda la llamada
            if (!IsSynchronizingEntities && IsSyncingAllowed())
            {
                _entitiesSyncManager.Value.SyncAction().Wait();
            }

            UpdateEntitiesSyncDates();
        }

        /// <summary>
        /// While the service is active, last is set to now and next to now plus
        /// CloudAccSyncInterval minutes: a tick at 10:00 with interval 5 gives 10:05. When it is
        /// inactive, only the next time is cleared.
        /// </summary>
        private void UpdateAccumulatedTotalsSyncDates()
        {
            if (IsSynchronizationActive)
            {
                _lastAccumulatedTotalsSynchronization = DateTime.Now;
                _nextAccumulatedTotalsSynchronization = DateTime.Now.AddMinutes(IniFile.CloudAccSyncInterval);
            }
            else
            {
                _nextAccumulatedTotalsSynchronization = DateTime.MinValue;
            }
        }

        private void UpdateEntitiesSyncDates()
        {
            if (IsSynchronizationActive)
            {
                _lastEntitiesSynchronization = DateTime.Now;
                _nextEntitiesSynchronization = DateTime.Now.AddMinutes(IniFile.CloudSyncInterval);
            }
            else
            {
                _nextEntitiesSynchronization = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads the XDCloud config and returns false if that read throws, whatever includeToday
        /// is. A UTC AccumulatedSyncTime later than MinValue makes the result true once today's UTC
        /// clock passes its time of day: 02:00 UTC with now at 03:15 UTC gives true. Otherwise
        /// includeToday is returned unchanged.
        /// </summary>
        public bool GetIncludeTodayFlag(bool includeToday, DbUniversal database)
        {
            var config = new XDCloud();

            try
            {
                var cp = new ConfigProvider(database);

                cp.Get(config);
            }
            catch (Exception)
            {
                return false;
            }

            if (config.AccumulatedSyncTime.Kind == DateTimeKind.Utc && config.AccumulatedSyncTime > DateTime.MinValue)
            {
                var syncAfterTime = config.AccumulatedSyncTime;
                return DateTime.UtcNow.TimeOfDay > syncAfterTime.TimeOfDay || includeToday;
            }

            return includeToday;
        }

        /// <summary>
        /// Reads the window from the config on every call through a fresh clone and compares it
        /// with the current UTC time of day, so the configured times are treated as UTC.
        /// </summary>
        public bool IsSyncingAllowed()
        {
            var config = new XDCloud();
            var db = Db.CurrentDatabase.Clone();

            var cp = new ConfigProvider(db);

            cp.Get(config);

            var now = DateTime.UtcNow.TimeOfDay;

            return IsSyncingAllowed(config, now);
        }

        /// <summary>
        /// Both bounds are inclusive. When InitialSyncTime is later than FinalSyncTime the window
        /// wraps midnight: 22:00 to 06:00 allows 23:00 and 05:00 but not 12:00. Otherwise, 08:00 to
        /// 18:00 allows only times between the two.
        /// </summary>
        public bool IsSyncingAllowed(XDCloud xdCloudConfig, TimeSpan now)
        {
            if(xdCloudConfig.InitialSyncTime > xdCloudConfig.FinalSyncTime)
            {
                if (xdCloudConfig.InitialSyncTime <= now || xdCloudConfig.FinalSyncTime >= now)
                {
                    return true;
                }
            }
            else
            {
                if (xdCloudConfig.InitialSyncTime <= now && xdCloudConfig.FinalSyncTime >= now)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }

    public class CloudSyncServiceEventArgs : EventArgs
    {
        private readonly CloudSyncServiceNotificationKind _notificationKind;
        private readonly CloudSyncServiceCategory _category;
        private readonly string _description;

        public CloudSyncServiceEventArgs(CloudSyncServiceNotificationKind notificationKind, CloudSyncServiceCategory category, string description)
        {
            _notificationKind = notificationKind;
            _category = category;
            _description = description;
        }

        public CloudSyncServiceNotificationKind NotificationType
        {
            get { return _notificationKind; }
        }

        public CloudSyncServiceCategory Category
        {
            get { return _category; }
        }

        public string Description
        {
            get { return _description; }
        }
    }
}
