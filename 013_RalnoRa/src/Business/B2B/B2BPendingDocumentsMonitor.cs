/*
 * Single shared monitor that periodically asks the ZENSALIA manager for pending B2B documents and
 * raises a terminal notification when any are found. It passes the set of already-notified ids to
 * GetPendingDocuments and adds every returned id to that set. Start creates the timer only when
 * all of CanBeExecute's conditions hold; Stop tears it down, and Dispose stops the monitor and
 * blocks any later Start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.B2B
{

    public class B2BPendingDocumentsMonitor : IDisposable
    {
        private Timer _timer;
        private bool _disposed = false;
        private bool _isRunning = false;

        /// <summary>
        /// Never cleared in the shown code; Stop keeps it, so ids remembered before a restart are
        /// still passed in.
        /// </summary>
        private readonly HashSet<string> _notifiedDocuments = new();
        private readonly ZENSALIAManager _b2bManager;
        private readonly B2BConfig _b2bConfig;
        private readonly string _pathLog = Constant.PathLog + "B2BPendingDocumentsMonitor.log";
        /// <summary>
        /// GetInstance creates the monitor on its first call and returns that same object
        /// afterwards, even after it has been disposed.
        /// </summary>
        private static B2BPendingDocumentsMonitor _instance;

        public static B2BPendingDocumentsMonitor GetInstance()
        {
            _instance ??= new B2BPendingDocumentsMonitor();
            return _instance;
        }

        protected B2BPendingDocumentsMonitor()
        {
            var config = new B2BConfig();
            // _b2bConfig is assigned only when Get reports success.
            if (new ConfigProvider().Get(config))
            {
                _b2bConfig = config;
            }

            _b2bManager = new ZENSALIAManager(Db.CurrentDatabase.Clone());
        }

        public void Start()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(B2BPendingDocumentsMonitor));
            }

            if (_isRunning)
            {
                return;
            }

            if (!CanBeExecute())
            {
                return;
            }

            // Primeira execução após 30 segundos, depois conforme configurado
            _timer = new Timer(
                _ => CheckPendingDocuments(),
                null,
                TimeSpan.FromSeconds(30),
                TimeSpan.FromMinutes(_b2bConfig.GeneralSettings.CheckPendingDocumentsIntervalMinutes)
            );

            // Set only after the timer exists, so a second Start returns early instead of creating
            // another timer.
            _isRunning = true;

            Log.Write("B2BPendingDocumentsMonitor: Service started successfully.", _pathLog);
        }

        public void Stop()
        {
            if (!_isRunning)
            {
                return;
            }

            // Disposing the timer stops further callbacks, but one already running may still
            // finish.
            _timer?.Dispose();
            _timer = null;
            _isRunning = false;

            Log.Write("B2BPendingDocumentsMonitor: Service stopped.", _pathLog);
        }

        /// <summary>
        /// All four conditions must hold. The interval must be above 0 because a zero period would
        /// make System.Threading.Timer fire only once.
        /// </summary>
        private bool CanBeExecute()
        {
            return
                ZENSALIAManager.IsActiveModule 
                && _b2bManager.CanBeExecute
                && _b2bConfig.GeneralSettings.CheckPendingDocuments
                && _b2bConfig.GeneralSettings.CheckPendingDocumentsIntervalMinutes > 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are caught and written to the monitor's own log
        /// because an unhandled one there would end the process.
        /// </summary>
        private void CheckPendingDocuments()
        {
            try
            {
                var pendingDocuments = _b2bManager.GetPendingDocuments(_notifiedDocuments);
                // Nothing is shown for an empty batch; otherwise the message reports the count of
                // this batch only.
                if (pendingDocuments.Count > 0)
                {
                    MessageDispatcher.Notify(
                        Language.Translate(47254),
                        Language.Translate(47255, pendingDocuments.Count.ToString()),
                        MessageImage.Information,
                        NotificationTarget.Terminal
                    );

                    foreach (var document in pendingDocuments)
                    {
                        _notifiedDocuments.Add(document.DocumentId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("B2BPendingDocumentsMonitor: Error while checking pending documents: " + ex.Message, ex, _pathLog);
            }
        }

        /// <summary>
        /// Repeated calls do nothing; Stop runs before the instance is marked disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            Stop();
            _disposed = true;
        }
    }
}
