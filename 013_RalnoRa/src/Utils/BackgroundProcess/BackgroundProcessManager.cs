/*
 * Keeps the registry of background processes and runs them. Register marks a process Registered,
 * hooks its start event, and stores a wrapper item in a dictionary keyed by id for lookups and in
 * a bag the progress view reads. Both BackgroundProcess.Start and StartProcess go through
 * OnProcessStart, which stores the start arguments on the item, sets Running and runs DoWork on a
 * one-thread STA scheduler or on a BackgroundWorker. When the work ends it sets the final status,
 * logs, calls the completion delegate and may open the log. Static events let a view show or hide
 * the progress window and refresh labels.
 */
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Threading.Tasks.Schedulers;
using System.Threading.Tasks;

namespace RalnoRa.Utils.BackgroundProcess
{
    public static class BackgroundProcessManager
    {
        #region Variables and Properties
        /// <summary>
        /// Remove swaps in a new bag, so a bag obtained earlier still holds the removed item.
        /// </summary>
        public static ConcurrentBag<BackgroundProcessItem> Processes { get => ObsCollection; }
        private static ConcurrentBag<BackgroundProcessItem> ObsCollection = new ConcurrentBag<BackgroundProcessItem>();
        /// <summary>
        /// Holds the same items as the bag, keyed by process id; every id-based lookup, cancel and
        /// start goes through it.
        /// </summary>
        private static readonly Dictionary<Guid, BackgroundProcessItem> Dictionary = new Dictionary<Guid, BackgroundProcessItem>();
        #endregion

        #region Events
        public static event EventHandler<ViewProgressRequestEventArgs> OnViewProgressRequest;
        public static event EventHandler<EventArgs> OnHideProgressRequest;
        public static event EventHandler<EventArgs> OnProgressRequestFinishLabelUpdate;
        public static event EventHandler<EventArgs> ProcessesChanged;
        #endregion

        #region Public Methods
        public static bool Exists(Guid processId)
        {
            return Dictionary.ContainsKey(processId);
        }

        /// <summary>
        /// A duplicate id is ignored, so the status is not reset and the start handler is not
        /// hooked twice.
        /// </summary>
        public static void Register(BackgroundProcess process)
        {
            if (Dictionary.ContainsKey(process.Id))
                return;

            process.Status = ProcessStatus.Registered;
            process.OnProcessStart += OnProcessStart;
            var processItem = new BackgroundProcessItem(process);
            Dictionary.Add(process.Id, processItem);
            ObsCollection.Add(processItem);
            // The new item is passed as the sender.
            OnProcessesChanged(processItem);
        }

        public static void ShowProgressWindow()
        {
            if (OnViewProgressRequest != null)
                OnViewProgressRequest(null, new ViewProgressRequestEventArgs(ObsCollection));
        }

        public static void HideProgressWindow()
        {
            if (OnHideProgressRequest != null)
                OnHideProgressRequest(null, EventArgs.Empty);
        }

        /// <summary>
        /// ConcurrentBag cannot remove a given item, so a copy is built that skips this item by
        /// reference and then replaces the old bag.
        /// </summary>
        public static void Remove(BackgroundProcessItem processItem)
        {
            if (!Dictionary.ContainsKey(processItem.Process.Id))
                return;
            

            ConcurrentBag<BackgroundProcessItem> newCollection = new ConcurrentBag<BackgroundProcessItem>();

            foreach (BackgroundProcessItem item in ObsCollection)
                if(item != processItem)
                    newCollection.Add(item);

            ObsCollection = newCollection;
            Dictionary.Remove(processItem.Process.Id);
            // Listeners get the label refresh first, then ProcessesChanged with the removed item
            // as sender.
            if (OnProgressRequestFinishLabelUpdate != null)
                OnProgressRequestFinishLabelUpdate(null, EventArgs.Empty);

            OnProcessesChanged(processItem);
        }

        private static void OnProcessesChanged(BackgroundProcessItem item)
        {
            if (ProcessesChanged != null)
                ProcessesChanged(item, EventArgs.Empty);
        }

        public static int GetProcessCount()
        {
            return ObsCollection.Count;
        }

        public static int GetProcessCount(ProcessStatus status)
        {
            return ObsCollection.Where(x => x.Process.Status == status).Count();
        }

        public static bool IsCancellationPending(Guid processId)
        {
            // Returns false for an unknown id or a process that was never started.
            return Dictionary.ContainsKey(processId) && Dictionary[processId].EventArgs != null && Dictionary[processId].EventArgs.CancellationPending; 
        }

        /// <summary>
        /// Sets CancellationPending, the flag the work polls, as the cancel command does. Throws
        /// for unknown or never-started processes.
        /// </summary>
        public static bool CancelProcess(Guid processId)
        {
            if (!Dictionary.ContainsKey(processId) || Dictionary[processId].EventArgs == null )
                throw new KeyNotFoundException("the given process id (Guid) wasn't found in the registered processes");

            // Only the flag is set, so the run stops only if DoWork checks it. The STA path then
            // reports Canceled, but the BackgroundWorker path reports Canceled only if DoWork also
            // sets Cancel.
            Dictionary[processId].EventArgs.CancellationPending = true;

            return true;
        }

        public static List<string> GetProcessLog(Guid processId)
        {
            // Returns only the message texts, in log order; an unknown id throws
            // KeyNotFoundException from the dictionary indexer, as do the two getters below.
            return Dictionary[processId].Process.DetailLogList.ConvertAll(x => x.Message );
        }

        public static BackgroundProcessItem GetProcessItem(Guid processId)
        {
            return Dictionary[processId];
        }

        public static BackgroundProcess GetProcess(Guid processId)
        {
            return Dictionary[processId].Process;
        }

        /// <summary>
        /// Unlike BackgroundProcess.Start, this does not require Registered status, so a Finished
        /// or Canceled process can run again with new arguments.
        /// </summary>
        public static void StartProcess(Guid processId, object argument, bool showWindow = false)
        {
            if (!Dictionary.ContainsKey(processId))
                throw new InvalidOperationException("Can't start process. This process Id was not found. (Perhaps the process id is not registered, try register it in the manager)");

            // When the process is already running and showWindow is true, the window is shown and
            // OnProcessStart is still called; its Running check then skips the start and shows the
            // window again.
            if (Dictionary[processId].Process.Status == ProcessStatus.Running)
                if (showWindow)
                    ShowProgressWindow();
                else
                    throw new InvalidOperationException("Can't start process. The process whit this Id is already running.");
            
            OnProcessStart(Dictionary[processId].Process, new ProcessEventArgs() { Argument = argument, Cancel = false, Result = null, CancellationPending = false, ShowWindow = showWindow });
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles starts from both entry points; a sender that is not a BackgroundProcess is
        /// ignored.
        /// </summary>
        private static void OnProcessStart(object sender, ProcessEventArgs e)
        {
            BackgroundProcess process = sender as BackgroundProcess;
            if (process == null)
                return;

            // Only a registered process that is not already running is started; anything else just
            // shows the progress window.
            if (Dictionary.ContainsKey(process.Id) && process.Status != ProcessStatus.Running)
            {
                // This stored object is shared by DoWork, the item's cancel command, CancelProcess
                // and IsCancellationPending, which is how a cancel request reaches the running
                // work.
                Dictionary[process.Id].EventArgs = e;

                // Running is set before the work is scheduled, so a second start during the run
                // takes the else branch.
                process.Status = ProcessStatus.Running;
                process.StartDateTime  = DateTime.Now;

                #region Process Running Event Delegates
                if (e.Argument is Framework.BackgroundActionsWorker workerArgs && workerArgs.IsSta)
                {
                    // A new scheduler with one STA thread is created for each run.
                    StaTaskScheduler scheduler = new StaTaskScheduler(1);
                    
                    var task = new Task(() => {
                        RegisterStartProcessMessage(process);
                        Exception error = null;
                        // The exception is caught so it becomes the completion Error instead of
                        // ending the task.
                        try
                        {
                            process.DoWork(process, e);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        // The status must be set before RegisterEndProcessMessage, which reads it
                        // to choose the log entry.
                        process.Status = e.CancellationPending ? ProcessStatus.Canceled : ProcessStatus.Finish;
                        process.EndDateTime = DateTime.Now;
                        // Counts as an error if DoWork threw or set HasErrors on the arguments.
                        RegisterEndProcessMessage(process, e.HasErrors || error != null);
                        ProcessCompletedEventArgs processCompletedEventArgs = new ProcessCompletedEventArgs()
                        {
                            Cancelled = e.CancellationPending,
                            Error = error,
                            Result = null,
                        };
                        //Check if process exists, if it doesn't it means that it was dismissed, if it's not dismissed then retrieve result else Result is null
                        if (Dictionary.ContainsKey(process.Id))
                        {
                            // A result is passed only while the item is still registered and no
                            // cancel was requested; a null EventArgs also gives no result.
                            if (!Dictionary[process.Id].EventArgs?.CancellationPending == true)
                                processCompletedEventArgs.Result = Dictionary[process.Id].EventArgs.Result;
                        }
                        // On this path the completion callback runs on the STA thread.
                        process.RunWorkerCompleted?.Invoke(process, processCompletedEventArgs);
                        OnProgressRequestFinishLabelUpdate?.Invoke(null, EventArgs.Empty);
                        ExecuteOpenLonBehavior(process);
                    }, CancellationToken.None, TaskCreationOptions.None);

                    // The window is requested before the task starts.
                    if (e.ShowWindow)
                    {
                        ShowProgressWindow();
                    }
                    task.Start(scheduler);
                }
                else
                {
                    var worker = new System.ComponentModel.BackgroundWorker();
                    worker.WorkerSupportsCancellation = process.AllowCancelation;
                    worker.DoWork += (obj, args) =>
                    {
                        RegisterStartProcessMessage(process);
                        // DoWork gets the same stored arguments. An exception thrown here is
                        // captured by BackgroundWorker into args.Error.
                        process.DoWork(process, Dictionary[process.Id].EventArgs);
                        // Cancel set by DoWork becomes args.Cancelled in the completed handler.
                        args.Cancel = Dictionary[process.Id].EventArgs.Cancel;
                        args.Result = Dictionary[process.Id].EventArgs.Result;
                    };
                    // BackgroundWorker raises this through the SynchronizationContext captured at
                    // RunWorkerAsync, so a start from a UI thread completes on that thread.
                    worker.RunWorkerCompleted += (obj, args) =>
                    {
                        process.EndDateTime = DateTime.Now;
                        process.Status = args.Cancelled ? ProcessStatus.Canceled : ProcessStatus.Finish;
                        RegisterEndProcessMessage(process, args.Error != null);
                        ProcessCompletedEventArgs processCompletedEventArgs = new ProcessCompletedEventArgs()
                        {
                            Cancelled = args.Cancelled,
                            Error = args.Error,
                            Result = null,
                        };
                        // The result is passed only when the run was not cancelled.
                        if (!args.Cancelled)
                            processCompletedEventArgs.Result = args.Result;

                        process.RunWorkerCompleted?.Invoke(process, processCompletedEventArgs);

                        if (OnProgressRequestFinishLabelUpdate != null)
                            OnProgressRequestFinishLabelUpdate(null, EventArgs.Empty);
                        ExecuteOpenLonBehavior(process);
                    };
                    if (e.ShowWindow)
                    {
                        ShowProgressWindow();
                    }
                    worker.RunWorkerAsync();
                }
                #endregion
            }
            else
            {
                ShowProgressWindow();
            }
        }

        private static void RegisterStartProcessMessage(BackgroundProcess process)
        {
            if (process.AllowLog)
                process.AddLog(BackgroundProcess.DetailLogType.Info, Language.Translate(45536, DateTime.Now.ToString()));
        }

        /// <summary>
        /// A cancel outranks errors when choosing the end entry, and nothing is written unless
        /// AllowLog is set.
        /// </summary>
        private static void RegisterEndProcessMessage(BackgroundProcess process, bool hasErrors)
        {
            if (process.AllowLog)
            {
                if (process.Status == ProcessStatus.Canceled)
                {
                    process.AddLog(BackgroundProcess.DetailLogType.Warning, Language.Translate(45537, DateTime.Now.ToString()));
                }
                else if (hasErrors)
                {
                    process.AddLog(BackgroundProcess.DetailLogType.Error, Language.Translate(45538, DateTime.Now.ToString()));
                }
                else
                {
                    process.AddLog(BackgroundProcess.DetailLogType.Info, Language.Translate(45539, DateTime.Now.ToString()));
                }
            }
        }

        /// <summary>
        /// Manually, or any other value, opens nothing. The item is looked up by id to run its
        /// show-log command.
        /// </summary>
        private static void ExecuteOpenLonBehavior(BackgroundProcess process)
        {
            switch (process.OpenLogBehavior)
            {
                case BackgroundProcess.OpenLogBehaviors.IfErrorExist:
                    if (process.DetailLogList == null || !process.DetailLogList.Exists(x => x.Type == BackgroundProcess.DetailLogType.Error))
                        break;
                    Dictionary[process.Id].ShowLogCommand?.Execute(null);
                    break;
                case BackgroundProcess.OpenLogBehaviors.IfWarningExist:
                    if (process.DetailLogList != null && process.DetailLogList.Exists(x => x.Type == BackgroundProcess.DetailLogType.Error || x.Type == BackgroundProcess.DetailLogType.Warning))
                        Dictionary[process.Id].ShowLogCommand?.Execute(null);
                    break;
                case BackgroundProcess.OpenLogBehaviors.Always:
                    Dictionary[process.Id].ShowLogCommand?.Execute(null);
                    break;
            }
        }
        #endregion

    }
}
