using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Framework;

namespace  RalnoRa.Utils.BackgroundProcess
{
    /// <summary>
    /// Class that represents the background process manager that controls the back ground running process of the system
    /// </summary>
    public static class BackgroundProcessManager
    {

        /// <summary>
        /// Event that can be subscribed and is triggered when a Progress 
        /// window is requested, this is the way to display the progress window
        /// either automaticly when a background process is fired or by explicity
        /// calling the <see cref="BackgroundProcessManager.ShowProgressWindow()"/> method
        /// </summary>
        public static event EventHandler<ViewProgressRequestEventArgs> OnViewProgressRequest;

        /// <summary>
        /// Event that can be subscribed and is triggered when a background process was completed
        /// but not yet removed from the list, so that a UI can update if the progress window in view
        /// at the time the background process finish to update for instance the Duration and the status
        /// of the <see cref="BackgroundProcess"/>
        /// </summary>
        public static event EventHandler<EventArgs> OnProgressRequestFinishLabelUpdate;

        /// <summary>
        /// The observable list feeds the UI and the dictionary gives lookup by Id; Register and
        /// Remove keep the two in step.
        /// </summary>
        private static ObservableCollection<BackgroundProcessItem> _obsCollection = new ObservableCollection<BackgroundProcessItem>();
        private static Dictionary<Guid, BackgroundProcessItem> _processes = new Dictionary<Guid, BackgroundProcessItem>();

        /// <summary>
        /// A observable list of <see cref="BackgroundProcess"/> in order to represent the current running process on
        /// the computer using the windows UI with ease, because this is a observable collection any changes will
        /// be automatically shown to the collection viewer (ex. a WPF TabControl or ListControl)
        /// </summary>
        public static ObservableCollection<BackgroundProcessItem> Processes
        { 
            get { return _obsCollection; }
        }

        /// <summary>
        /// Registers a background process in the process manager
        /// </summary>
        public static void Register(BackgroundProcess process)
        { 
            // A duplicate Id is ignored silently, so a second Register neither resets the status
            // nor subscribes the start handler again.
            if(!_processes.ContainsKey(process.Id))
            {
                process.Status = ProcessStatus.Registered;
                process.OnProcessStart += new EventHandler<ProcessEventArgs>(OnProcessStart);

                var bp = new BackgroundProcessItem(process);

                _processes.Add(process.Id, bp);

                _obsCollection.Add(bp);
            }
        }

        /// <summary>
        /// Request the progress window (if in place and subscribed) to be shown
        /// </summary>
        public static void ShowProgressWindow()
        {
            if (BackgroundProcessManager.OnViewProgressRequest != null)
            {
                BackgroundProcessManager.OnViewProgressRequest(null, new ViewProgressRequestEventArgs(_obsCollection));
            }
        }

        /// <summary>
        /// Removes a background process, by code, use this in a advance way
        /// </summary>
        public static void Remove(BackgroundProcessItem processItem)
        {
            // An unknown item is ignored and no update event is raised.
            if (_processes.ContainsKey(processItem.Process.Id))
            {
                _obsCollection.Remove(processItem);
                _processes.Remove(processItem.Process.Id);

                if (BackgroundProcessManager.OnProgressRequestFinishLabelUpdate != null)
                {
                    BackgroundProcessManager.OnProgressRequestFinishLabelUpdate(null, new EventArgs());
                }
            }
        }


        /// <summary>
        /// Gets the number of processes running independently of the status.
        /// </summary>
        public static int GetProcessCount()
        {
            return _obsCollection.Count();
        }

        /// <summary>
        /// Gets the number of processes running for a particular status.
        /// </summary>
        public static int GetProcessCount(ProcessStatus status)
        {
            // Counts items whose process currently has the given status.
            return _obsCollection.Count(x => x.Process.Status == status);
        }


        /// <summary>
        /// Check if a process is flagged to cancel, which means, when the process check for this state
        /// the process should stop right there and change the <see cref="ProcessEventArgs.ProcessEventArgs"/> flag <see cref="ProcessEventArgs.ProcessEventArgs"/>
        /// </summary>
        public static bool IsCancellationPending(Guid processId)
        {
            bool isCancelled = false;

            // False until the process has started, since EventArgs is only set at start.
            if (_processes.ContainsKey(processId) && _processes[processId].EventArgs != null)
            {
                isCancelled = _processes[processId].EventArgs.CancellationPending;
            }

            return isCancelled;
        }

        /// <summary>
        /// Cancel a process using its given Guid Id
        /// </summary>
        public static bool CancelProcess(Guid processId)
        {
            //If the key is not found, the exception message does not provide a clear enough description of the problem.
            if (_processes.ContainsKey(processId) && _processes[processId].EventArgs != null)
            {
                _processes[processId].EventArgs.CancellationPending = true;
                return true;
            }
            
            throw new KeyNotFoundException("the given process id (Guid) wasn't found in the registered processes");
        } 

        /// <summary>
        /// Gets the <see cref="BackgroundProcess.Log"/> of a process identified by his Guid Id
        /// </summary>
        /// <param name="processId">Guid Id of the process</param>
        /// <returns>a value of <see cref="List&lt;string&gt;"/> </returns>
        public static List<string> GetProcessLog(Guid processId)
        {
            // Throws KeyNotFoundException if the Id is not registered.
            return _processes[processId].Process.Log;
        }

        /// <summary>
        /// Gets the <see cref="BackgroundProcessItem"/> of a process identified by his Guid Id
        /// </summary>
        public static BackgroundProcessItem GetProcessItem(Guid processId)
        {
            return _processes[processId];
        }


        #region Internal Use

        /// <summary>
        /// Runs when BackgroundProcess.Start is called on a registered process. It stores the start
        /// arguments, marks the process Running and runs DoWork on a BackgroundWorker.
        /// </summary>
        private static void OnProcessStart(object sender, ProcessEventArgs e)
        {
            BackgroundProcess _process = sender as BackgroundProcess;

            if (_processes.ContainsKey(_process.Id) && _process.Status != ProcessStatus.Running)
            {
                // These start arguments are the object that both DoWork and the cancel command
                // see, so cancellation checks go through it.
                _processes[_process.Id].EventArgs = e;

                _process.Status = ProcessStatus.Running;
                _process.StartDateTime = DateTime.Now;
                BackgroundWorker worker = new BackgroundWorker();
                // The BackgroundWorker never has CancelAsync called on it; cancellation comes only
                // from DoWork setting Cancel on the shared arguments.
                worker.WorkerSupportsCancellation = _process.AllowCancelation;
                worker.DoWork += (object obj, DoWorkEventArgs args) =>
                {
                    if (_process.AllowLog)
                        _process.Log.Add("INFO : Processo Iniciado - " + DateTime.Now.ToString());

                    //run the delegate worker
                    _process.DoWork(_process, _processes[_process.Id].EventArgs);    
                
                    // Copying Cancel into the worker arguments is what makes args.Cancelled true,
                    // and so the final status Canceled.
                    args.Cancel = _processes[_process.Id].EventArgs.Cancel;
                    args.Result = _processes[_process.Id].EventArgs.Result;
                };


                // Runs on the thread that called RunWorkerAsync when that thread has a
                // synchronization context, such as the UI thread.
                worker.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs args) =>
                {
                    // Status and end time are set before logging and callbacks, so handlers see
                    // the final state and duration.
                    _process.Status = args.Cancelled ? ProcessStatus.Canceled : ProcessStatus.Finish;
                    _process.EndDateTime = DateTime.Now;

                    if(_process.AllowLog){
                        if (_process.Status == ProcessStatus.Canceled)
                        {
                            _process.Log.Add("WARNING : Processo Cancelado pelo Utilizador as " + DateTime.Now.ToString());
                        }
                        else if (args.Error != null)
                        {
                            _process.Log.Add("ERROR : Processo Finalizo com um erro, mais informações no Errorlog " + DateTime.Now.ToString());
                            
                            //Writes the exception to the error file.
                            Log.Write(args.Error);

                        }
                        else
                        {
                            _process.Log.Add("INFO : Processo Finalizado - " + DateTime.Now.ToString());
                        }
                    }

                    var eventArgs = new ProcessCompletedEventArgs
                    {
                        Cancelled = args.Cancelled,
                        Error = args.Error
                    };
                      
                    // Reading Result rethrows when the worker ended in error, so on error the
                    // result is null.
                    try
                    {
                        if (!args.Cancelled)
                        {
                            eventArgs.Result = args.Result;
                        }
                    }
                    catch
                    {
                        eventArgs.Result = null;
                    }

                    //Signal the completed delegate.
                    if (_process.RunWorkerCompleted != null)
                    {
                        _process.RunWorkerCompleted(_process, eventArgs);
                    }
                    //Triggers the UI refresh, because of the finished state
                    if (BackgroundProcessManager.OnProgressRequestFinishLabelUpdate != null)
                    {
                        BackgroundProcessManager.OnProgressRequestFinishLabelUpdate(_process, new EventArgs());
                    }
                };

                // The window is requested before the worker starts, so the new Running item is
                // already listed.
                if (e.ShowWindow)
                {
                    ShowProgressWindow();
                }

                worker.RunWorkerAsync();
            }
            else
            { 
                //Process already started we just want the user to see the current state of that process
                ShowProgressWindow();
            }
        }

        #endregion

    }

    /// <summary>
    /// A UI row for one registered process, with commands to dismiss, cancel and view its log.
    /// </summary>
    public class BackgroundProcessItem
    {
        public BackgroundProcessItem(BackgroundProcess process)
        {
            this.Process = process;
            this.DismissCommand = new DelegateCommand<CommandParameter>("", DismissCommandAction);
            this.CancelCommand = new DelegateCommand<CommandParameter>("", CancelCommandAction);
            this.ShowLogCommand = new DelegateCommand<CommandParameter>("", ShowLogCommandAction);
        }

        public DelegateCommand<CommandParameter> DismissCommand { get; private set; }
        public DelegateCommand<CommandParameter> CancelCommand { get; private set; }
        public DelegateCommand<CommandParameter> ShowLogCommand { get; private set; }

        public BackgroundProcess Process { get; set; }
        /// <summary>
        /// Null until the process starts; this is the same object that is passed to DoWork.
        /// </summary>
        public ProcessEventArgs EventArgs { get; set; }

        private void DismissCommandAction(CommandParameter obj)     
        {
            // Only finished or canceled processes can be dismissed, which removes them from both
            // of the manager's collections.
            if (this.Process.Status == ProcessStatus.Finish || this.Process.Status == ProcessStatus.Canceled)
            {
                BackgroundProcessManager.Remove(this);
            }
        }

        private void CancelCommandAction(CommandParameter obj)
        {
            // Only raises the flag; DoWork must poll CancellationPending, through the arguments or
            // IsCancellationPending, and set Cancel itself. Before start EventArgs is null.
            if (this.EventArgs != null)
                this.EventArgs.CancellationPending = true;
        }

        private void ShowLogCommandAction(CommandParameter obj)
        {
            MessageDispatcher.ShowMessageList<string>(this.Process.Name ,Localization.Language.Translate(38091),  this.Process.Log);
        }
    }

    public class ViewProgressRequestEventArgs : EventArgs
    {
        public ViewProgressRequestEventArgs(ObservableCollection<BackgroundProcessItem> processToShow)
        {
            this.ProcessToShow = processToShow;
        }

        public ObservableCollection<BackgroundProcessItem> ProcessToShow { get; private set; }
    }
}
