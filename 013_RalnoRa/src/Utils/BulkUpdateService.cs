using System;
using System.Threading;
using RalnoRa.CloudSync;
using RalnoRa.Data;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Background job that, every cloud totals interval (IniFile.CloudAccSyncInterval minutes, 5 when
    /// unset) while the cloud synchronization runs, recalculates the accumulated totals that
    /// changed. Document saves stop it for their duration, so it never reads a half-written
    /// document.
    /// </summary>
    public class BulkUpdateService
    {
        private static readonly object _runLock = new object();
        private static Timer _timer;
        private static volatile bool _stopped;

        /// <summary>Starts the job, or lets it run again after <see cref="StopService"/>.</summary>
        public static void StartService()
        {
            _stopped = false;
            if (_timer == null)
            {
                var interval = TimeSpan.FromMinutes(IniFile.CloudAccSyncInterval > 0 ? IniFile.CloudAccSyncInterval : 5);
                Interlocked.CompareExchange(ref _timer, new Timer(Run, null, interval, interval), null);
            }
        }

        /// <summary>
        /// Keeps the job from starting a run; with <paramref name="waitForRunningUpdate"/>, also
        /// waits for a run in progress to end.
        /// </summary>
        public static void StopService(bool waitForRunningUpdate = true)
        {
            _stopped = true;
            if (waitForRunningUpdate)
            {
                lock (_runLock)
                {
                }
            }
        }

        public void Start()
        {
            StartService();
        }

        public void Stop(bool waitForRunningUpdate)
        {
            StopService(waitForRunningUpdate);
        }

        private static void Run(object state)
        {
            if (_stopped || !CloudSyncService.Instance.IsSynchronizationActive || !Monitor.TryEnter(_runLock))
                return;
            try
            {
                var db = Db.CurrentDatabase.Clone();
                new AccumulatedTotalsUpdateManager().UpdateAllTotals(db, CloudSyncService.Instance.GetIncludeTodayFlag(GlobalVars.SpecialSettings.IncludeCurrentDateAccumulatedTotalsUpdate, db), false).Wait();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                Monitor.Exit(_runLock);
            }
        }
    }
}
