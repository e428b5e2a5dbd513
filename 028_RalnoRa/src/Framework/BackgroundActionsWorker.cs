using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Utils.BackgroundProcess;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Class that handles the automatic running of all actions added
    /// </summary>
    public class BackgroundActionsWorker
    {
        /// <summary>
        /// Non-generic base so actions with different parameter types can share one queue.
        /// </summary>
        abstract private class MyAction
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

        private BackgroundWorker _bg;
        /// <summary>
        /// Actions run once in FIFO order; each run dequeues them, so the queue is empty after a
        /// full run.
        /// </summary>
        private Queue<MyAction> _actions = new Queue<MyAction>();
        private bool _workerSupportsCancellation = false;

        /// <summary>
        /// Occurs when [background action started].
        /// </summary>
        public event EventHandler<BackgroundActionStartedArgs> BackgroundActionStarted;
        /// <summary>
        /// Occurs when [background action completed].
        /// </summary>
        public event EventHandler<BackgroundActionCompletedArgs> BackgroundActionCompleted;
        /// <summary>
        /// Occurs when [work completed].
        /// </summary>
        public event EventHandler<EventArgs> WorkCompleted;
        /// <summary>
        /// Occurs when [work canceled].
        /// </summary>
        public event EventHandler<EventArgs> WorkCanceled;
        /// <summary>
        /// Gets a value indicating whether [is busy].
        /// </summary>
        /// <value><c>true</c> if [is busy]; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get
            {
                // False before the first Run and after the worker finishes.
                return (_bg != null && _bg.IsBusy);
            }
        }
        /// <summary>
        /// Adds the action.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">The action.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="description">The description.</param>
        public void AddAction<T>(Action<T> action, T parameter, string description)
        {
            _actions.Enqueue(new MyAction<T> { Action = action, Parameter = parameter, Description = description });
        }
        /// <summary>
        /// Gets the action count in queue.
        /// </summary>
        /// <value>The action count.</value>
        public int ActionCount
        {
            get { return _actions.Count; }
        }
        /// <summary>
        /// Runs the worker with cancellation support.
        /// </summary>
        public void RunWithCancellationSupport()
        {
            // Must be set before Run, which reads it when creating the worker.
            _workerSupportsCancellation = true;
            this.Run();
        }
        /// <summary>
        /// Runs the worker without cancellation support.
        /// </summary>
        public void Run()
        {
            // Each call makes a new worker, so Run while busy would start a second one on the same
            // queue.
            _bg = new BackgroundWorker { WorkerSupportsCancellation = _workerSupportsCancellation };
            _bg.DoWork += new DoWorkEventHandler(OnDoWork);
            _bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);
            _bg.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the queue of actions when run in a 'process' environment
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="e">The process event data.</param>
        public void Run(BackgroundProcess process, ProcessEventArgs e)
        {
            int currentAction = 0;
            int count = _actions.Count;

            // Progress goes from 0 to the queued count; with 3 actions it ends at 3 if all
            // succeed.
            process.MaxProgress = _actions.Count;

            while (_actions.Count > 0)
            {
                if (!e.CancellationPending)
                {
                    MyAction t = _actions.Dequeue();

                    try
                    {
                        if (process.AllowLog)
                        {
                            process.Log.Add(t.Description);
                        }

                        t.Invoke();

                        // A failed action does not update progress, but the index still advances,
                        // so later values skip it.
                        process.UpdateCurrentProcessValue(currentAction + 1);
                    }
                    catch (Exception ex)
                    {
                        t.ErrorMessage = ex.Message;
                        if (process.AllowLog) process.Log.Add(ex.Message);
                    }
                }
                else
                {
                    break;
                }

                currentAction++;
            }
        }
        /// <summary>
        /// Called when [do work] is triggered by BackgroundWorker
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            int currentAction = 0;
            Exception firstError = null;
            int count = _actions.Count;

            // Runs on the worker thread, so started and completed events are raised on that
            // thread.
            while (_actions.Count > 0)
            {
                if (!_bg.CancellationPending)
                {
                    MyAction t = _actions.Dequeue();

                    try
                    {
                        OnBackgroundActionStarted(currentAction, t.Description, count);
                        t.Invoke();
                        // The completed index is one-based; the third of five actions reports 3 of
                        // 5.
                        OnBackgroundActionCompleted(currentAction + 1, count);
                    }
                    catch (Exception ex)
                    {
                        t.ErrorMessage = ex.Message;
                        if (firstError == null) firstError = ex;
                    }
                }
                else
                {
                    // Switches the completion handler so cancel raises WorkCanceled instead of
                    // WorkCompleted; the handler is only removed when WorkCompleted has
                    // subscribers.
                    if (WorkCompleted != null) _bg.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnWorkerCompleted);
                    _bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCanceled);
                    break;
                }

                currentAction++;
            }

            // Reported through RunWorkerCompletedEventArgs.Error once the remaining actions have run.
            if (firstError != null) throw new Exception(firstError.Message, firstError);
        }
        /// <summary>
        /// Called when [worker completed] is triggered by BackgroundWorker
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkCompleted != null) WorkCompleted(this, e);
            // The worker is disposed after completion; a new one is created by the next Run.
            _bg.Dispose();
        }
        /// <summary>
        /// Called when [worker canceled] is triggered by BackgroundWorker
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void OnWorkerCanceled(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkCanceled != null) WorkCanceled(this, e);
            _bg.Dispose();
        }
        /// <summary>
        /// Cancels the worker
        /// </summary>
        public void CancelWorker()
        {
            // Does nothing unless the worker is running and was started with cancellation support.
            if (_bg != null && _bg.IsBusy && _bg.WorkerSupportsCancellation)
            {
                _bg.CancelAsync();
            }
        }
        /// <summary>
        /// Raises the <see cref="BackgroundActionCompleted"/> event.
        /// </summary>
        /// <param name="currentAction">The current action.</param>
        /// <param name="count">The count.</param>
        private void OnBackgroundActionCompleted(int currentAction, int count)
        {
            if (BackgroundActionCompleted != null) BackgroundActionCompleted(this, new BackgroundActionCompletedArgs(currentAction, count));
        }

        /// <summary>
        /// Raises the <see cref="BackgroundActionStarted"/> event.
        /// </summary>
        /// <param name="currentAction">The current action.</param>
        /// <param name="description">The description.</param>
        /// <param name="count">The count.</param>
        private void OnBackgroundActionStarted(int currentAction, string description, int count)
        {
            if (BackgroundActionStarted != null) BackgroundActionStarted(this, new BackgroundActionStartedArgs(currentAction, description, count));
        }
    }
}
