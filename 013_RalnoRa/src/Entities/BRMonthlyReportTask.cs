/*
 * A stored, recurring task that emails a report covering the whole previous calendar month, then
 * moves itself one month ahead and saves itself. TaskData carries the report type as an integer
 * string, and ExtractPDFGenerators is passed straight to BRReportTaskMail.Send. Execute hands the
 * work to DoAction, either directly or through the given BackgroundWorker. The Holder properties
 * turn status, date and notify flag into display text, while the overridden task properties carry
 * the list and report column attributes.
 */
using System;
using System.ComponentModel;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class BRMonthlyReportTask : BaseAppTask
    {
        private Guid _taskGuid;
        private string _taskData;
        private string _description;
        private AppTaskStatus _status;
        private DateTime _executionDate;
        private bool _isNotify;
        private bool _isExecuting;
        private bool _isNotifying;
        private bool _isNew;


        /// <summary>
        /// Error, Executing and Executed each get their own localized text; any other status, such
        /// as NotExecuted, falls through to text 364.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string StatusHolder
        {
            get {
                switch (_status)
                {
                    case AppTaskStatus.Error:
                        return Localization.Language.Translate(32859);
                    case AppTaskStatus.Executing:
                        return Localization.Language.Translate(32860);
                    case AppTaskStatus.Executed:
                        return Localization.Language.Translate(32861);
                    default:
                        return Localization.Language.Translate(364);
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string ExecutionDateHolder
        {
            get
            {
                // Year first, then 24-hour hours and minutes; seconds are dropped.
                return _executionDate.ToString("yyyy-MM-dd HH:mm");
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string NotifyHolder
        {
            get
            {
                // Text 23 is shown when notification is off and 22 when it is on.
                if (!_isNotify)
                    return Localization.Language.Translate(23);
                else
                    return Localization.Language.Translate(22);
            }
        }

        #region IAppTask

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override Guid TaskGuid
        {
            get
            {
                return _taskGuid;
            }
            set
            {
                _taskGuid = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override Type TaskType
        {
            get
            {
                return typeof(BRMonthlyReportTask);
            }
        }

        /// <summary>
        /// Must hold a whole number: DoAction parses it with Int32.Parse, so null or non-numeric
        /// data throws before any mail is sent, and the number goes to Send as the report type.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override string TaskData
        {
            get
            {
                return _taskData;
            }
            set
            {
                _taskData = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InReports)]
        [DisplayNameLocalized(32819), ColumnWidth(150)]
        public override string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InReports)]
        [EnumCellTemplate(typeof(AppTaskStatus)), DisplayNameLocalized(32822), ColumnWidth(100)]
        public override AppTaskStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InReports)]
        [DateCellTemplate]
        [DisplayNameLocalized(32820), ColumnWidth(120)]
        public override DateTime ExecutionDate
        {
            get
            {
                return _executionDate;
            }
            set
            {
                _executionDate = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InReports)]
        [DisplayNameLocalized(32821), ColumnWidth(75)]
        public override bool IsNotify
        {
            get
            {
                return _isNotify;
            }
            set
            {
                _isNotify = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsNotifying
        {
            get
            {
                return _isNotifying;
            }
            set
            {
                _isNotifying = value;
            }
        }

        /// <summary>
        /// Always true, matching DoAction, which saves the task after every completed run.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsPersistent
        {
            get { return true; }
        }

        /// <summary>
        /// The PDF extract generators of the fiscal documents, given by the POS at start; with them the
        /// mail carries the documents' files and their extracts (BRReportTaskMail).
        /// </summary>
        [Browsable(false)]
        public System.Collections.Generic.List<RalnoRa.Interfaces.IBRExtractPDFGenerator> ExtractPDFGenerators { get; set; }

        /// <summary>
        /// When the worker is already busy, DoAction runs synchronously on the caller's thread with
        /// fresh event args whose Result nothing reads. Otherwise a handler is attached to DoWork
        /// and the worker is started, so the Description put in e.Result reaches the worker's
        /// completion event.
        /// </summary>
        public override void Execute(BackgroundWorker bw)
        {
            _isExecuting = true;
            if (bw.IsBusy)
                DoAction(new DoWorkEventArgs(null));
            else
            {
                bw.DoWork +=
                    delegate (object sender, DoWorkEventArgs e)
                    {
                        DoAction(e);
                    };
                bw.RunWorkerAsync();
            }
        }

        private void DoAction(DoWorkEventArgs e)
        {
            // The provider works on a clone of the current database object, not the shared
            // instance.
            AppTaskProvider appTaskProvider = new AppTaskProvider(Db.CurrentDatabase.Clone());
            int typeTask = Int32.Parse(TaskData);

            // AddMonths(-1) picks the previous month before its first and last day are taken, so a
            // run in January reports December of the prior year. A run on the 31st clamps to the
            // previous month's last day and still lands in that month.
            BRReportTaskMail.Send(typeTask, DateTimeExtensions.FirstDayOfTheMonth(DateTime.Now.AddMonths(-1)),
                DateTimeExtensions.LastDayOfTheMonth(DateTime.Now.AddMonths(-1)), ExtractPDFGenerators);
            e.Result = Description;
            // Steps from the stored date rather than from now, keeping its day and time; if
            // several months were missed, each run advances only one. A date on day 31 becomes day
            // 30, 29 or 28 after a shorter month and stays there.
            ExecutionDate = ExecutionDate.AddMonths(1);
            // If Send throws, this line and the save are skipped, so the date and status stay
            // unchanged and nothing is stored.
            Status = AppTaskStatus.NotExecuted;
            appTaskProvider.Save(this, false);
        }

        #endregion


    }
}
