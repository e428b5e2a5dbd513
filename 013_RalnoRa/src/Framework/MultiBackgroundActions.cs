using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Runs actions on a background thread as they are added, each one only after the actions it
    /// depends on (ids that were never added count as done). Once CountAllActions actions have
    /// run, AllActionsCompleted reports the failures; a failing action does not stop the others.
    /// </summary>
    public class MultiBackgroundActions
    {
        private readonly int _waitMilliseconds;
        private readonly List<MyAction> _queue = new List<MyAction>();
        private readonly HashSet<string> _added = new HashSet<string>();
        private readonly HashSet<string> _done = new HashSet<string>();
        private readonly List<string> _errors = new List<string>();
        private Thread _worker;
        private int _completed;

        /// <summary>
        /// waitMilliseconds: how long the worker waits when no queued action can run yet.
        /// </summary>
        public MultiBackgroundActions(int waitMilliseconds)
        {
            _waitMilliseconds = waitMilliseconds;
        }

        public event EventHandler<BackgroundActionCompletedArgs> BackgroundActionCompleted;

        public event EventHandler<MultiBackgroundActionsErrorsEventArgs> AllActionsCompleted;

        /// <summary>
        /// How many actions the run has in all; the run ends when that many have run.
        /// </summary>
        public int CountAllActions { get; set; }

        public void AddAction(MyAction action)
        {
            lock (_queue)
            {
                _queue.Add(action);
                if (action.Id != null)
                {
                    _added.Add(action.Id);
                }

                if (_worker == null)
                {
                    _worker = new Thread(Work) { IsBackground = true };
                    _worker.Start();
                }
            }
        }

        public void AddAction<T>(Action<T> action, T parameter, string id)
        {
            AddAction(new MyAction<T> { Action = action, Parameter = parameter, Id = id });
        }

        private void Work()
        {
            while (true)
            {
                MyAction next;
                lock (_queue)
                {
                    if (_completed >= CountAllActions)
                    {
                        break;
                    }

                    next = _queue.FirstOrDefault(a => a.DependsOn == null || a.DependsOn.All(d => _done.Contains(d) || !_added.Contains(d)));
                    if (next != null)
                    {
                        _queue.Remove(next);
                    }
                }

                if (next == null)
                {
                    Thread.Sleep(_waitMilliseconds);
                    continue;
                }

                try
                {
                    next.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    lock (_queue)
                    {
                        _errors.Add((next.Id ?? string.Empty) + ": " + ex.Message);
                    }
                }

                int completed;
                lock (_queue)
                {
                    if (next.Id != null)
                    {
                        _done.Add(next.Id);
                    }
                    completed = ++_completed;
                }

                BackgroundActionCompleted?.Invoke(this, new BackgroundActionCompletedArgs(completed, CountAllActions));
            }

            AllActionsCompleted?.Invoke(this, new MultiBackgroundActionsErrorsEventArgs(new List<string>(_errors)));
        }
    }
}
