/*
 * Scheduled task that applies a new tax code to items. The items and the target code are stored as
 * temporary tax-code rows under this task's TaskGuid, and Execute hands them to
 * ItemTempTaxCodesManager. Execute builds its providers on a clone of the current database. It
 * then runs the work inline when the given BackgroundWorker is already busy, or attaches the work
 * to DoWork and starts the worker. On success the status is written back as Executed through
 * AppTaskProvider, and the Holder properties give display text for status, date and notification.
 */
using System;
using System.ComponentModel;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    public class UpdateItemsTaxesTask : BaseAppTask
    {

        private Guid _taskGuid;
        private string _description;
        private AppTaskStatus _status;
        private DateTime _executionDate;
        private bool _isNotify;
        private bool _isExecuting;
        private bool _isNotifying;
        private bool _isNew;
        /// <summary>
        /// Filled during a run from the first temporary row, not from TaskData.
        /// </summary>
        bool _isTaxIncluded;
        int _newTaxCode;

        public UpdateItemsTaxesTask()
        {
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsTaxIncluded
        {
            get { return _isTaxIncluded; }
            set { _isTaxIncluded = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int NewTaxCode
        {
            get { return _newTaxCode; }
            set { _newTaxCode = value; }
        }

        /// <summary>
        /// Maps the three known statuses to translated text ids; any other value shows "unknown".
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string StatusHolder
        {
            get
            {
                switch (_status)
                {
                    case AppTaskStatus.NotExecuted:
                        return Language.Translate(32859);
                    case AppTaskStatus.Executing:
                        return Language.Translate(32860);
                    case AppTaskStatus.Executed:
                        return Language.Translate(32861);
                    default:
                        return "unknown";
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string ExecutionDateHolder
        {
            // 24-hour time to the minute, with no seconds.
            get { return _executionDate.ToString("yyyy-MM-dd HH:mm"); }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string NotifyHolder
        {
            // Text id 22 when notification is on, 23 when it is off.
            get { return !_isNotify ? Language.Translate(23) : Language.Translate(22); }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override Guid TaskGuid
        {
            get { return _taskGuid; }
            set { _taskGuid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override Type TaskType
        {
            get { return typeof(UpdateItemsTaxesTask); }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override string TaskData
        {
            // The task keeps no serialized data: reads give an empty string and writes are
            // discarded. Its input lives in the temporary tax-code rows instead.
            get { return ""; }
            set
            {
            }
        }

        [DisplayNameLocalized(32819)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [ColumnWidth(150)]
        public override string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [EnumCellTemplate(typeof(AppTaskStatus), false, false)]
        [DisplayNameLocalized(32822)]
        [ColumnWidth(100)]
        public override AppTaskStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        [DisplayNameLocalized(32820)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [DateCellTemplate(true, false)]
        [ColumnWidth(120)]
        public override DateTime ExecutionDate
        {
            get { return _executionDate; }
            set { _executionDate = value; }
        }

        [DisplayNameLocalized(32821)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [ColumnWidth(75)]
        public override bool IsNotify
        {
            get { return _isNotify; }
            set { _isNotify = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsExecuting
        {
            get { return _isExecuting; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsNotifying
        {
            get { return _isNotifying; }
            set { _isNotifying = value; }
        }

        public override void Execute(BackgroundWorker bw)
        {

            _isExecuting = true;

            var _itemTempTaxCodesMgr = new ItemTempTaxCodesManager();

            // Both providers share one cloned connection rather than Db.CurrentDatabase itself.
            var db = Db.CurrentDatabase.Clone();
            var taskProvider = new AppTaskProvider(db);
            var _itemTempTaxCodeProv = new ItemTempTaxCodesProvider(db);


            // A busy BackgroundWorker cannot be started again, because RunWorkerAsync would throw,
            // so the update then runs synchronously on the calling thread. Otherwise it is
            // attached to DoWork, and RunWorkerAsync returns at once.
            if (bw.IsBusy)
            {
                UpdateTaxesTask(_itemTempTaxCodesMgr, taskProvider, _itemTempTaxCodeProv);
            }
            else
            {
                bw.DoWork += (sender, e) =>
                {
                    UpdateTaxesTask(_itemTempTaxCodesMgr, taskProvider, _itemTempTaxCodeProv);
                };
                bw.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Reads the temporary rows for this TaskGuid and applies the first row's NewTaxCode and
        /// IsTaxIncluded to all of them in one call. With no rows nothing is updated, but the task
        /// is still marked Executed. An exception is printed and logged, and the status is left as
        /// it was.
        /// </summary>
        private void UpdateTaxesTask(ItemTempTaxCodesManager _itemTempTaxCodesMgr, AppTaskProvider taskProvider,
            ItemTempTaxCodesProvider _itemTempTaxCodeProv)
        {
            try
            {
                var itemTempTaxCodes = _itemTempTaxCodeProv.GetAllFromTask(_taskGuid);

                if (itemTempTaxCodes.Count > 0)
                {
                    var itemTempTax = itemTempTaxCodes[0];
                    _newTaxCode = itemTempTax.NewTaxCode;
                    _isTaxIncluded = itemTempTax.IsTaxIncluded;
                    _itemTempTaxCodesMgr.UpdateItemsTaxCodes(itemTempTaxCodes, _newTaxCode, _isTaxIncluded);
                }

                // The status is set on this object and then persisted through AppTaskProvider,
                // keyed by the TaskGuid string.
                Status = AppTaskStatus.Executed;
                taskProvider.SetStatus(_taskGuid.ToString(), Status);

                Console.WriteLine("Task Completed!");
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR APPTASK!" + e.Message);
                Log.Write(e);
            }
        }
    }
}
