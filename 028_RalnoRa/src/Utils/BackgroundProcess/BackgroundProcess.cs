using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Utils.BackgroundProcess
{
    /// <summary>
    /// Represents a process to be run in the background.
    /// </summary>
    public class BackgroundProcess : INotifyPropertyChanged
    {
        public delegate void ProcessDelegate(object sender, ProcessEventArgs e);

        public delegate void ProcessCompletedDelagate(object sender, ProcessCompletedEventArgs e);

        /// <summary>
        /// The Id is fixed at construction; the manager uses it as the key, so registering the same
        /// instance again is ignored.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private string _name = "Process Name";
        private string _description = "Process Description";
        private string _errorDisplayMessage = null;
        private ProcessStatus _status = ProcessStatus.New;
        private int _currentProgress = 0;
        private int _maxProgress = 100;
        private bool _allowCancelation = false;
        private List<string> _log = new List<string>();
        private bool _allowProcessoLog = false;
        private ProcessDelegate processDelegate ;
        private ProcessCompletedDelagate ProcessComplitedDelegate;
        private DateTime _startDateTime;
        private DateTime _endDateTime;
        private string _estimatedAmountOfTime;
        /// <summary>
        /// Format string with two placeholders, presumably current and max progress.
        /// </summary>
        private string _progressDescription = "{0} de {1}";
        private TimeSpan _ts;

        // Declare the PropertyChanged event.
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Default Constructor of the <see cref="BackgroundProcess"/> class
        /// </summary>
        public BackgroundProcess()
        {
        }

        #region Public Properties
        
        /// <summary>
        /// Id of the Process
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }
        
        /// <summary>
        /// Process Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        /// <summary>
        /// Process Description
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }        
        
        /// <summary>
        /// Error message description to display to the user when an error is detected
        /// </summary>
        public string ErrorDisplayMessage
        {
            get { return _errorDisplayMessage; }
            set { _errorDisplayMessage = value; }
        }
        
        /// <summary>
        /// The current status of the process
        /// </summary>
        public ProcessStatus Status
        {
            get { return _status; }
            // Only the manager moves the status through New, Registered, Running, then Finish or
            // Canceled; each change notifies both Status and StatusString.
            internal set 
            { 
                _status = value;
                this.RaisPropertyChange("Status");
                this.RaisPropertyChange("StatusString");
            }
        }

        /// <summary>
        /// The current Status translated to string
        /// </summary>
        public string StatusString
        {
            get 
            {
                // Any status not matched below falls back to the unknown label.
                string val = "Desconhecido";

                if (_status == ProcessStatus.Canceled)
                { 
                    val = "Cancelado";
                }
                if (_status == ProcessStatus.Finish)
                {
                    val = "Acabou";
                }
                if (_status == ProcessStatus.New)
                {
                    val = "Novo";
                }
                if (_status == ProcessStatus.Registered)
                {
                    val = "Registado";
                }
                if (_status == ProcessStatus.Running)
                {
                    val = "Correndo";
                }

                return val;
            }
        }

        /// <summary>
        /// The current progress of the process run
        /// </summary>
        public int CurrentProgress
        {
            get { return _currentProgress; }
            // Setting this directly raises no change notification; UpdateCurrentProcessValue does.
            set { _currentProgress = value; }
        }
        
        /// <summary>
        /// Max progress value of the process in order to display in percentage to the user
        /// </summary>
        public int MaxProgress
        {
            get { return _maxProgress; }
            set { _maxProgress = value; }
        }
        
        /// <summary>
        /// Flag to indicate if the process can be Canceled by the user, this also enable the option to cancel the current process by 
        /// updating the <see cref="ProcessEventArgs.CancellationPending"/> property of the <see cref="ProcessEventArgs"/> object,
        /// in the process run, in the argument of the delegate 
        /// </summary>
        public bool AllowCancelation
        {
            get { return _allowCancelation; }
            set { _allowCancelation = value; }
        }
        
        /// <summary>
        /// Represents the run delegate of the process, that is the procedure to be run in the background
        /// </summary>
        public ProcessDelegate DoWork
        {
            get { return processDelegate; }
            set { processDelegate = value; }
        }
        
        /// <summary>
        /// Represents the Completed delegate of the process, that is the procedure to be run after the background process is done
        /// </summary>
        public ProcessCompletedDelagate RunWorkerCompleted
        {
            get { return ProcessComplitedDelegate; }
            set { ProcessComplitedDelegate = value; }
        }

        /// <summary>
        /// The date and time that the process was released to be run (excludes processes on the queue that are awaiting to be run)
        /// </summary>
        public DateTime StartDateTime 
        {
            get { return _startDateTime; }
            internal set 
            { 
                _startDateTime = value;
                this.RaisPropertyChange("StartDateTime");
            } 
        }

        /// <summary>
        /// The date and time the process finished
        /// </summary>
        public DateTime EndDateTime
        {
            get { return _endDateTime; }
            internal set 
            { 
                _endDateTime = value;
                this.RaisPropertyChange("EndDateTime");
                // Duration is derived from the end time, so its change is raised together with
                // EndDateTime.
                this.RaisPropertyChange("Duration");
            }
        }

        /// <summary>
        /// The duration of the process run
        /// </summary>
        public string Duration
        {
            get 
            {
                // Only units greater than zero are appended, and with no separator; for example 1
                // h 0 min 5 s gives "1 hora(s)5 segundo(s)", and a run shorter than a second gives
                // an empty string.
                var timeSpan = _endDateTime.Subtract(_startDateTime);
                string segundos = String.Format("{0:%s} segundo(s)", timeSpan);
                string minutos = String.Format("{0:%m} minuto(s)", timeSpan);
                string horas = String.Format("{0:%h} hora(s)", timeSpan);
                string dias = String.Format("{0:%d} day(s)", timeSpan);
                string duration = "";

                if (timeSpan.Days > 0)
                {
                    duration = duration + dias;
                }

                if (timeSpan.Hours > 0)
                {
                    duration = duration + horas;
                }
                
                if (timeSpan.Minutes > 0)
                {
                    duration = duration + minutos;
                }
                
                if (timeSpan.Seconds > 0)
                {
                    duration = duration + segundos;
                }

                return duration;
            }
        }

        /// <summary>
        /// The estimated amount of time of the process running in real time, this value is updated with the current progress
        /// </summary>
        public string EstimatedAmountOfTime
        {
            get { return _estimatedAmountOfTime; }
            // Refreshed only by UpdateCurrentProcessValue, which raises the change notification
            // itself.
            internal set { _estimatedAmountOfTime = value; }
        }

        /// <summary>
        /// Flag indicating if the process should log actions and errors
        /// </summary>
        public bool AllowLog
        {
            get { return _allowProcessoLog; }
            set { _allowProcessoLog = value; }
        }
        
        /// <summary>
        /// A list of strings that represent the process log (information, warning, error, etc)
        /// </summary>
        public List<string> Log
        {
            get { return _log; }
            // The log is appended to from the worker thread while it runs.
            set { _log = value; }
        }

        /// <summary>
        /// The current progress message in the format x out of y, ex. 3 de 10 (Portuguese), 3 out of 10(English)
        /// </summary>
        public string ProgressDescription
        {
            get { return _progressDescription; }
            set { 
                _progressDescription = value;
                this.RaisPropertyChange("ProgressDescription");
            }
        }

        #endregion

        #region Internal Events Handling

        /// <summary>
        /// Event triggered when calling the public Start method in the class
        /// </summary>
        internal event EventHandler<ProcessEventArgs> OnProcessStart;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the process, the process needs to already be registered in the process manager with the method <see cref="BackgroundProcessManager.Register(BackgroundProcess)"/> 
        /// in order to be run, if not then it will throw an exception
        /// </summary>
        public void Start(object argument = null, bool showWindow = true)
        {
            // Only a registered process can start; the start event hands it to the manager, which
            // creates the worker.
            if (_status == ProcessStatus.Registered)
            {
                // A fresh argument object is made for each start, and the manager keeps it so it
                // can be queried for cancellation.
                ProcessEventArgs args = new ProcessEventArgs();
                args.Argument = argument;
                args.Cancel = false;
                args.Result = null;
                args.CancellationPending = false;
                args.ShowWindow = showWindow;
                if (OnProcessStart != null)
                    OnProcessStart(this, args);            
            }
            else
            { 
                // A process runs only once; after Finish or Canceled it cannot be restarted, so a
                // new instance is needed.
                if (_status == ProcessStatus.Running)
                {
                    throw new Exception("This process is currently running !");
                }                

                // Status is New, which means it was never registered in the process manager
                else if (_status == ProcessStatus.New)
                {
                    throw new Exception("This process is not register in the process manager !\n Use the method to register this as a new process");
                }

                else if (_status == ProcessStatus.Canceled || _status == ProcessStatus.Finish)
                {
                    throw new Exception("This process Process (" + _name + ") ended at " + _endDateTime.ToString("yyyy-MM-dd HH:mm:ss") +
                        " with the following status: " + _status.ToString());
                }
                else
                {
                    throw new Exception("This process is not register in the process manager !\n Use the method to register this as a new process");
                }

            }
        }

        /// <summary>
        /// Updates the current process value in the progress manager.
        /// </summary>
        public void UpdateCurrentProcessValue(int currentProcessValue)
        {
            // The estimate assumes a constant rate since start: elapsed times max divided by
            // current gives the total time, and the remainder is what is left.
            _ts = DateTime.Now.Subtract(_startDateTime);
            // A current value of 0 is treated as 1 so there is no division by zero. For example,
            // with max 100, 20 s elapsed and current 25, the total is 80 s and 60 s remain.
            var _newts = _maxProgress * _ts.TotalSeconds / ((currentProcessValue == 0) ? 1 : currentProcessValue);
            var _tsRestante = _newts - _ts.TotalSeconds;
            // A negative remainder, when current is above max, is clamped to zero.
            TimeSpan esperar = TimeSpan.FromSeconds((_tsRestante < 0) ? 0 : _tsRestante);

            string prefix = Localization.Language.Translate(38092);
            string daySufix = Localization.Language.Translate(10338);
            string hourSufix = Localization.Language.Translate(5045);
            string minuteSufix = Localization.Language.Translate(15052);
            string seundsSufix = Localization.Language.Translate(15051);

            var finalDt = DateTime.Now.Add(esperar);

            // Shows the largest whole unit that applies; the second number is the component of the
            // expected finish time, not of the remaining span.
            if (esperar.TotalDays >= 1)
            {
                _estimatedAmountOfTime = prefix + esperar.TotalDays.ToString(" 00 ") + daySufix + finalDt.Hour.ToString("00 ") + hourSufix;
            }
            else if (esperar.TotalHours >= 1)
            {
                _estimatedAmountOfTime = prefix + esperar.TotalHours.ToString(" 00 ") + hourSufix + finalDt.Minute.ToString(" 00 ") + minuteSufix;
            }
            else if (esperar.TotalMinutes >= 1)
            {
                _estimatedAmountOfTime = prefix + esperar.TotalMinutes.ToString(" 00 ") + minuteSufix + finalDt.Second.ToString(" 00 ") + seundsSufix;
            }
            else
            {
                _estimatedAmountOfTime = prefix + esperar.TotalSeconds.ToString(" 00 ") + seundsSufix;
            }

            // The stored value and both notifications are updated only after the estimate is
            // computed.
            _currentProgress = currentProcessValue;
            this.RaisPropertyChange("CurrentProgress");
            this.RaisPropertyChange("EstimatedAmountOfTime");
        }

        /// <summary>
        /// Updates the max process value in the progress manager.
        /// </summary>
        public void UpdateMaxProcessValue(int maxProcessValue)
        {
            _maxProgress = maxProcessValue;
            this.RaisPropertyChange("MaxProgress");
        }

        #endregion

        /// <summary>
        /// Calling this with no subscribers does nothing.
        /// </summary>
        private void RaisPropertyChange(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
