/*
 * Describes one background job for the process manager: its identity, status, timings, progress,
 * log, and the delegates that do the work and receive the outcome. Start only raises the internal
 * OnProcessStart event, which the manager subscribes to in Register, so a process has to be
 * registered before it can run. The manager then drives Status, StartDateTime and EndDateTime
 * through their internal setters. Status, timing, progress and log changes are announced through
 * PropertyChanged so a bound progress view can refresh.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;

namespace RalnoRa.Utils.BackgroundProcess
{
    public class BackgroundProcess : INotifyPropertyChanged   
    {
        /// <summary>
        /// Set only by the constructors, so the id cannot change after construction; the manager
        /// uses it as the dictionary key for this process.
        /// </summary>
        private Guid _id;
        public Guid Id { get => _id; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ErrorDisplayMessage { get; set; }    
        /// <summary>
        /// Starts as New; the manager moves it to Registered, then Running, then Finish or
        /// Canceled.
        /// </summary>
        private ProcessStatus _status; 
        public event PropertyChangedEventHandler PropertyChanged;
        public ProcessStatus Status
        {
            get => _status;
            // StatusString is derived from the same field, so a change to it is raised here as
            // well.
            internal set { _status = value; ReisPropertyChange("Status"); ReisPropertyChange("StatusString"); }
        }

        public string StatusString
        {
            get
            {
                // Maps the five known states to fixed Portuguese labels; any other value falls
                // through to the default label.
                switch (_status) {
                    case ProcessStatus.Canceled:
                        return "Cancelado";
                    case ProcessStatus.Finish:
                        return "Acabou";
                    case ProcessStatus.New:
                        return "Novo";
                    case ProcessStatus.Registered:
                        return "Registado";
                    case ProcessStatus.Running:
                        return "Correndo";
                    default:
                        return "Desconhecido";
                }
            }
        }

        /// <summary>
        /// Assigning CurrentProgress or MaxProgress directly raises no change notification;
        /// UpdateCurrentProcessValue and UpdateMaxProcessValue do.
        /// </summary>
        public int CurrentProgress { get; set; }
        public int MaxProgress { get; set; }
        public bool AllowCancelation { get; set; } 
        /// <summary>
        /// Called by the manager on a worker thread with the ProcessEventArgs stored for this run.
        /// It can poll CancellationPending and set Result, and on the BackgroundWorker path it can
        /// set Cancel to report a cancelled run.
        /// </summary>
        public ProcessDelegate DoWork { get; set; }
        /// <summary>
        /// Invoked by the manager after the final Status and EndDateTime are set, with the error,
        /// cancel flag and result of the run.
        /// </summary>
        public ProcessCompletedDelegate RunWorkerCompleted { get; set; }
        
        private DateTime _startDateTime;
        public DateTime StartDateTime
        {
            get => _startDateTime;
            internal set { _startDateTime = value; ReisPropertyChange("StartDateTime"); }
        }

        private DateTime _endDateTime;
        public DateTime EndDateTime
        {
            get => _endDateTime;
            // Duration is computed from this value, so its change is raised too.
            internal set { _endDateTime = value; ReisPropertyChange("EndDateTime"); ReisPropertyChange("Duration"); }
        }

        public string Duration { 
            get
            {
                // The span is EndDateTime minus StartDateTime, and each unit is appended only when
                // its own component is above zero. For example, 1 h 0 min 5 s appends only the
                // hour and second parts, and a run under one second gives an empty string.
                TimeSpan ts = _endDateTime.Subtract(_startDateTime);
                string strSec = String.Format("{0:%s} segundo(s)", ts);
                string strMin = String.Format("{0:%m} minuto(s)", ts);
                string strHor = String.Format("{0:%h} hora(s)", ts);
                string strDays = String.Format("{0:%d} day(s)", ts);

                string ret = "";
                //  output time string
                if (ts.Days > 0)
                {
                    ret += strDays;
                }
                if (ts.Hours > 0)
                {
                    ret += strHor;
                }
                if (ts.Minutes > 0)
                {
                    ret += strMin;
                }
                if (ts.Seconds > 0)
                {
                    ret += strSec;
                }
                return ret;
            }
        }

        /// <summary>
        /// Set only by UpdateCurrentProcessValue.
        /// </summary>
        public string EstimatedAmountOfTime {
            get;
            internal set;
        }

        /// <summary>
        /// The log list is deprecated, please use AddLog method instead oor acess the log list in 'DetailLogList'.
        /// </summary>
        [Obsolete("Log is deprecated, please use AddLog method instead oor acess the log list in 'DetailLogList'.")]
        public List<string> Log { get; set; } = new List<string>();
        /// <summary>
        /// The manager checks this only before writing its own start and end entries; AddLog itself
        /// does not check it.
        /// </summary>
        public bool AllowLog { get; set; }

        /// <summary>
        /// Stays null until the first AddLog call.
        /// </summary>
        public List<DetailLog> DetailLogList { get; set; }

        /// <summary>
        /// Read by the manager after a run ends. The default is Manually, the first member, so the
        /// log is not opened automatically.
        /// </summary>
        public OpenLogBehaviors OpenLogBehavior { get; set; }    

        private string _progressDescription;
        public string ProgressDescription {
            get => _progressDescription;
            set
            {
                _progressDescription = value;
                ReisPropertyChange("ProgressDescription");
            }
        }
        public bool IsInfiniteProgressBar { get; set; }

        public delegate void ProcessDelegate(object sender, ProcessEventArgs e);
        public delegate void ProcessCompletedDelegate(object sender, ProcessCompletedEventArgs e);

        public BackgroundProcess()
        {
            this._id = Guid.NewGuid();
            this._status = ProcessStatus.New;
            // A composite format with two placeholders; this class never formats it itself.
            this._progressDescription = "{0} de {1}";
            this.Name = "Process Name";
            this.Description = "Process Description";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
        }
        /// <summary>
        /// this() runs first, so the generated Guid is replaced by processId.
        /// </summary>
        public BackgroundProcess(Guid processId) : this()
        {
            this._id = processId;
        }
        public BackgroundProcess(Guid processId, ProcessDelegate doWork, ProcessCompletedDelegate runWorkerCompleted) : this()
        {
            this._id = processId;
            this.DoWork = doWork;
            this.RunWorkerCompleted = runWorkerCompleted;
        }

        /// <summary>
        /// Only a Registered process starts: it raises OnProcessStart with fresh arguments whose
        /// cancel flags are false. If nothing has subscribed, no run happens. Every other state
        /// throws, so a Finished or Canceled process cannot be run again through this method.
        /// </summary>
        public void Start(object argument = null, bool showWindow = true)
        {
            if (_status == ProcessStatus.Registered)
            {
                if (OnProcessStart != null)
                    OnProcessStart(this, new ProcessEventArgs() { Argument = argument, Cancel = false, Result = null, CancellationPending = false, ShowWindow = showWindow });
            }
            else if (_status == ProcessStatus.Running)
            {
                throw new BackgroundProcessException($"This process is currently running !");
            }
            else if (_status == ProcessStatus.New)
            {
                throw new BackgroundProcessException($"This process is not register in the process manager !\n Use the method to register this as a new process");
            }
            else if (_status == ProcessStatus.Canceled || _status == ProcessStatus.Finish)
            {
                throw new BackgroundProcessException($"This process ({Name}) ended at {_endDateTime.ToString("yyyy-MM-dd HH:mm:ss")} with the following status: {_status.ToString()}");
            }
            else
            {
                throw new BackgroundProcessException($"This process is not register in the process manager !\n Use the method to register this as a new process");
            }
        }

        /// <summary>
        /// The manager subscribes its start handler here in Register.
        /// </summary>
        internal event EventHandler<ProcessEventArgs> OnProcessStart;

        public void UpdateCurrentProcessValue(int currentProcessValue)
        {
            // Estimates the remaining time by assuming a constant rate since StartDateTime. For
            // example, MaxProgress 100, 30 s elapsed and current value 20 give 100*30/20 - 30 =
            // 120 s remaining.
            TimeSpan TimeElapsed = DateTime.Now.Subtract(StartDateTime);
            // A current value of 0 is treated as 1 to avoid dividing by zero.
            double TimeMissing = (MaxProgress * TimeElapsed.TotalSeconds / (currentProcessValue == 0 ? 1 : currentProcessValue)) - TimeElapsed.TotalSeconds;
            // A negative estimate, as when the current value exceeds MaxProgress, is clamped to
            // zero.
            TimeSpan AddTime = TimeSpan.FromSeconds(TimeMissing < 0 ? 0 : TimeMissing);

            string part1 = Language.Translate(38092); //Faltam cerca de
            string part2 = Language.Translate(10338); //dias
            string part3 = Language.Translate(5045); //horas
            string part4 = Language.Translate(15052); //minutos
            string part5 = Language.Translate(15051); //segundos

            var end = DateTime.Now.Add(AddTime);

            // Picks the largest unit that is at least 1. The first number is the whole remaining
            // span in that unit, formatted with at least two digits; the second is taken from the
            // clock time of the estimated end. For 120 s, TotalMinutes is 2, so " 02 " minutes is
            // followed by end.Second.
            if (AddTime.TotalDays >= 1)
                EstimatedAmountOfTime = part1 + AddTime.TotalDays.ToString(@" 00 ") + part2 + end.Hour.ToString("00 ") + part3;
            else if (AddTime.TotalHours >= 1)
                EstimatedAmountOfTime = part1 + AddTime.TotalHours.ToString(@" 00 ") + part3 + end.Minute.ToString(@" 00 ") + part4;
            else if (AddTime.TotalMinutes >= 1)
                EstimatedAmountOfTime = part1 + AddTime.TotalMinutes.ToString(@" 00 ") + part4 + end.Second.ToString(@" 00 ") + part5;
            else
                EstimatedAmountOfTime = part1 + AddTime.TotalSeconds.ToString(@" 00 ") + part5;

            // Progress is stored after the estimate, and both are then announced together.
            CurrentProgress = currentProcessValue;
            ReisPropertyChange("CurrentProgress");
            ReisPropertyChange("EstimatedAmountOfTime");
        }

        public void UpdateMaxProcessValue(int maxProcessValue)
        {
            // Changing the maximum does not recompute EstimatedAmountOfTime; that only happens on
            // the next progress update.
            MaxProgress = maxProcessValue;
            ReisPropertyChange("MaxProgress");
        }

        private void ReisPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Manually never opens the log; IfWarningExist also opens it on errors; Always opens it
        /// after every run.
        /// </summary>
        public enum OpenLogBehaviors
        {
            Manually,
            IfErrorExist,
            IfWarningExist,
            Always
        }

        /// <summary>
        /// Shorthand that logs the message as Info.
        /// </summary>
        public void AddLog(string message)
        {
            AddLog(DetailLogType.Info, message);
        }

        /// <summary>
        /// The list is created on first use. DetailLogList is raised after each addition even
        /// though the list instance stays the same.
        /// </summary>
        public void AddLog(DetailLogType type, string message)
        {
            if (DetailLogList == null)
                DetailLogList = new List<DetailLog>();

            DetailLogList.Add(new DetailLog() { Type = type, Message = message });
            ReisPropertyChange("DetailLogList");
        }

        public enum DetailLogType
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// A row in the log grid. Its attributes hide Type and set the headers, widths and cell
        /// templates of the other columns.
        /// </summary>
        public class DetailLog
        {
            /// <summary>
            /// Esta propriedade não aparece no grid
            /// </summary>
            [Browsable(false)]
            public DetailLogType Type { get; set; }
            /// <summary>
            /// Esta Propriedade é usada para mostrar um icon de processo/função conforme DetailLogType
            /// </summary>
            [ImageTemplate(typeof(Uri))]
            [ColumnWidth(28, true)]
            [DisplayName("")]
            public Uri Icon
            {
                get
                {
                    // Chooses a pack image address per log type through ResourceManager.GetImage;
                    // an undefined type gives no icon.
                    switch (Type)
                    {
                        case DetailLogType.Info:
                            return RalnoRa.Resources.ResourceManager.GetImage(@"16x16/info.png");
                        case DetailLogType.Warning:
                            return RalnoRa.Resources.ResourceManager.GetImage(@"16x16/warning.png");
                        case DetailLogType.Error:
                            return RalnoRa.Resources.ResourceManager.GetImage(@"16x16/exclamation2.png");
                        default:
                            return null;
                    }
                }
            }
            /// <summary>
            /// Esta é a Mensagem do Log
            /// </summary>
            [DisplayNameLocalized(8514)]
            public string Message { get; set; }
            /// <summary>
            /// Esta é a data do Log
            /// </summary>
            [DisplayNameLocalized(10152)]
            [DateCellTemplate(true, true)]
            [ColumnWidth(50, true)]
            public DateTime Date { get; set; } = DateTime.Now;
        }
    }

}
