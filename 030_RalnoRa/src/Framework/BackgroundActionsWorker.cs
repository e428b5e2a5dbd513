/*
 * Runs a queue of parameterised actions one after another, either on a BackgroundWorker thread
 * with start and finish events per action, or synchronously inside a BackgroundProcess with
 * progress and log updates. Callers first queue work with AddAction, then start it with Run,
 * RunWithCancellationSupport or Run(process, e). Each run dequeues what it executes, so the queue
 * is shared state drained by whichever run consumes it. A failing action does not stop the rest:
 * its message is stored on the action, and on the worker path the first exception is rethrown at
 * the end.
 */
namespace RalnoRa.Framework
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using RalnoRa.Utils.BackgroundProcess;

    public class BackgroundActionsWorker
    {
        /// <summary>
        /// Started and per-action completed events are raised from OnDoWork, so handlers run on the
        /// worker's thread, not the caller's.
        /// </summary>
        public event EventHandler<BackgroundActionStartedArgs> BackgroundActionStarted;

        public event EventHandler<BackgroundActionCompletedArgs> BackgroundActionCompleted;

        /// <summary>
        /// Receives the RunWorkerCompletedEventArgs typed as EventArgs; a handler can cast it to
        /// read Error, which holds the first action failure.
        /// </summary>
        public event EventHandler<EventArgs> WorkCompleted;

        public event EventHandler<EventArgs> WorkCanceled;

        /// <summary>
        /// Set when the actions must run on a single-threaded apartment (COM or UI objects); the
        /// background process manager then runs them on an STA scheduler.
        /// </summary>
        public bool IsSta { get; set; }

        public BackgroundActionsWorker()
        {
        }

        public BackgroundActionsWorker(bool isSta)
        {
            IsSta = isSta;
        }

        /// <summary>
        /// False before the first Run, because no worker exists yet.
        /// </summary>
        public bool IsBusy
        {
            get { return _bg != null && _bg.IsBusy; }
        }

        /// <summary>
        /// Only enqueues. Nothing runs until a Run overload is called, and actions queued while a
        /// run is draining the queue are picked up by that run.
        /// </summary>
        public void AddAction<T>(Action<T> action, T parameter, string description = null)
        {
            _actions.Enqueue(new MyAction<T>
                {
                    Action = action,
                    Parameter = parameter,
                    Description = description
                });
        }

        /// <summary>
        /// Counts actions still waiting, so it shrinks as a run dequeues them.
        /// </summary>
        public int ActionCount
        {
            get { return _actions.Count; }
        }

        /// <summary>
        /// The flag is never reset, so later Run calls also support cancellation.
        /// </summary>
        public void RunWithCancellationSupport()
        {
            _workerSupportsCancellation = true;
            Run();
        }

        /// <summary>
        /// Each call creates a new BackgroundWorker and replaces the reference held in _bg.
        /// </summary>
        public void Run()
        {
            _bg = new BackgroundWorker();
            _bg.WorkerSupportsCancellation = _workerSupportsCancellation;
            _bg.DoWork += OnDoWork;
            _bg.RunWorkerCompleted += OnWorkerCompleted;
            _bg.RunWorkerAsync();
        }

        /// <summary>
        /// Runs synchronously on the calling thread. Cancellation is checked before each action,
        /// and actions not yet dequeued stay queued. Progress advances only after a success, so if
        /// action 2 of 3 fails the value goes 1, then 3.
        /// </summary>
        public void Run(BackgroundProcess process, ProcessEventArgs e)
        {
            var i = 0;
            var count = _actions.Count;
            process.MaxProgress = _actions.Count;
            while (_actions.Count > 0)
            {
                if (e.CancellationPending)
                {
                    break;
                }

                var action = _actions.Dequeue();
                try
                {
                    if (process.AllowLog)
                    {
                        process.Log.Add(action.Description);
                    }
                    action.Invoke();
                    process.UpdateCurrentProcessValue(i + 1);
                }
                catch (Exception ex)
                {
                    action.ErrorMessage = ex.Message;
                    if (process.AllowLog)
                    {
                        process.Log.Add(ex.Message);
                    }
                }
                i++;
            }
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            var i = 0;
            Exception firstError = null;
            var count = _actions.Count;
            while (_actions.Count > 0)
            {
                // Cancellation is only seen between actions; the one in progress always finishes.
                if (!_bg.CancellationPending)
                {
                    var action = _actions.Dequeue();
                    try
                    {
                        OnBackgroundActionStarted(i, action.Description, count);
                        action.Invoke();
                        OnBackgroundActionCompleted(i + 1, count);
                    }
                    catch (Exception ex)
                    {
                        // The failure is kept on the dequeued action object, and the first one
                        // is reported through RunWorkerCompletedEventArgs.Error once the
                        // remaining actions have run. No completed event is raised for it.
                        action.ErrorMessage = ex.Message;
                        if (firstError == null) firstError = ex;
                    }
                }
                else
                {
                    // When WorkCompleted has subscribers, the completed handler is detached so
                    // that only the canceled handler runs. The swap works because
                    // RunWorkerCompleted is raised only after DoWork returns.
                    if (WorkCompleted != null)
                    {
                        _bg.RunWorkerCompleted -= OnWorkerCompleted;
                    }
                    _bg.RunWorkerCompleted += OnWorkerCanceled;
                    return;
                }
                i++;
            }

            // Wrapping the first failure makes RunWorkerCompletedEventArgs.Error non-null, with
            // the original exception as InnerException.
            if (firstError != null) throw new Exception(firstError.Message, firstError);
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkCompleted != null)
            WorkCompleted(this, e);
            // Disposed only after the subscribers have run.
            _bg.Dispose();
        }

        private void OnWorkerCanceled(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkCanceled != null)
            WorkCanceled(this, e);
            _bg.Dispose();
        }

        /// <summary>
        /// Only requests a stop; OnDoWork reacts before the next action.
        /// </summary>
        public void CancelWorker()
        {
            if (_bg.IsBusy && _bg.WorkerSupportsCancellation)
            {
                _bg.CancelAsync();
            }
        }

        private void OnBackgroundActionCompleted(int currentAction, int count)
        {
            if (BackgroundActionCompleted != null)
            {
                BackgroundActionCompleted(this, new BackgroundActionCompletedArgs(currentAction, count));
            }
        }

        private void OnBackgroundActionStarted(int currentAction, string description, int count)
        {
            if (BackgroundActionStarted != null)
            {
                BackgroundActionStarted(this, new BackgroundActionStartedArgs(currentAction, description, count));
            }
        }

        /// <summary>
        /// Shared by both run paths. The non-generic MyAction base lets actions with different
        /// parameter types sit in one queue.
        /// </summary>
        private readonly Queue<MyAction> _actions = new Queue<MyAction>();

        private BackgroundWorker _bg;
        private bool _workerSupportsCancellation;

        private abstract class MyAction
        {
            public abstract void Invoke();

            public string Description { get; set; }
            public string ErrorMessage { get; set; }
        }

        private class MyAction<T> : MyAction
        {
            public Action<T> Action { get; set; }

            public T Parameter { get; set; }

            public override void Invoke()
            {
                Action(Parameter);
            }
        }
    }
}
