/*
 * Scheduled task that applies staged price and tax changes to items. Execute reads the temporary
 * price rows stored under this task's TaskGuid, loads each referenced item and copies the new
 * values onto it. It then passes the whole list to ItemManager.UpdateItemsPrices together with the
 * BackgroundWorker. Finally it reloads the global item list and broadcasts a reload message for
 * ItemBE through NetworkSyncUtils. Unlike the tax task, all work runs synchronously on the calling
 * thread with default-constructed providers, and TaskData is stored as given.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    public class UpdatePricesTask : BaseAppTask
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

        public UpdatePricesTask()
        {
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
            get { return typeof (UpdatePricesTask); }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override string TaskData
        {
            // Stored and returned unchanged; Execute does not read it, because its input is the
            // temporary price rows.
            get { return _taskData; }
            set { _taskData = value; }
        }

        [DisplayNameLocalized(32819)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [ColumnWidth(150)]
        public override string Description
        {
            get { return _description; }
            set { _description = value; }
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

        public string ExecutionDateHolder
        {
            // 24-hour date and time to the minute.
            get { return _executionDate.ToString("yyyy-MM-dd HH:mm"); }
        }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [EnumCellTemplate(typeof (AppTaskStatus), false, false)]
        [DisplayNameLocalized(32822)]
        [ColumnWidth(100)]
        public override AppTaskStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string StatusHolder
        {
            get
            {
                // Status values other than the three listed give the literal "unknown".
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

        [DisplayNameLocalized(32821)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.IgnoreInGrid)]
        [ColumnWidth(75)]
        public override bool IsNotify
        {
            get { return _isNotify; }
            set { _isNotify = value; }
        }

        public string NotifyHolder
        {
            // Text id 22 when IsNotify is true, 23 otherwise.
            get { return !_isNotify ? Language.Translate(23) : Language.Translate(22); }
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

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public override bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// Runs on the calling thread; bw is only passed on to UpdateItemsPrices. _isExecuting is
        /// raised first and cleared only after the reload message has been sent.
        /// </summary>
        public override void Execute(BackgroundWorker bw)
        {
            _isExecuting = true;

            var itemProv = new ItemProvider();
            var itemMan = new ItemManager();
            var taxCodeProv = new TaxCodeProvider();

            var itemTempPricesProv = new ItemTempPricesProvider();
            var updateItems = new List<ItemBE>();

            // Temporary rows are looked up by the string form of the TaskGuid.
            var itemTempPricesToUpdate = itemTempPricesProv.GetAllFromTask(_taskGuid.ToString());

            foreach (var itemTempPrice in itemTempPricesToUpdate)
            {
                // A row whose ItemKeyId finds no item gets no values copied.
                var dbItemReference = itemProv.Get(itemTempPrice.ItemKeyId);
                if (dbItemReference != null)
                {

                    // A new tax replaces Tax1 only when it is non-zero and GetPrimaryTax finds it
                    // for the configured region; otherwise the item keeps its current tax.
                    if (itemTempPrice.NewTax != 0 && taxCodeProv.GetPrimaryTax(itemTempPrice.NewTax,GlobalVars.GlobalXConfigBE.RegionId) != null)
                        dbItemReference.Tax1 = itemTempPrice.NewTax;

                    // Each of the five tiers copies its net and retail prices together unless that
                    // tier's Ignore flag is set. Example: with IgnorePrice2 true and the others
                    // false, tiers 1, 3, 4 and 5 are replaced while tier 2 keeps its stored
                    // prices.
                    if (!itemTempPrice.IgnorePrice1)
                    {
                        dbItemReference.NetPrice1 = itemTempPrice.NetPrice1;
                        dbItemReference.RetailPrice1 = itemTempPrice.RetailPrice1;
                    }
                    if (!itemTempPrice.IgnorePrice2)
                    {
                        dbItemReference.NetPrice2 = itemTempPrice.NetPrice2;
                        dbItemReference.RetailPrice2 = itemTempPrice.RetailPrice2;
                    }
                    if (!itemTempPrice.IgnorePrice3)
                    {
                        dbItemReference.NetPrice3 = itemTempPrice.NetPrice3;
                        dbItemReference.RetailPrice3 = itemTempPrice.RetailPrice3;
                    }
                    if (!itemTempPrice.IgnorePrice4)
                    {
                        dbItemReference.NetPrice4 = itemTempPrice.NetPrice4;
                        dbItemReference.RetailPrice4 = itemTempPrice.RetailPrice4;
                    }
                    if (!itemTempPrice.IgnorePrice5)
                    {
                        dbItemReference.NetPrice5 = itemTempPrice.NetPrice5;
                        dbItemReference.RetailPrice5 = itemTempPrice.RetailPrice5;
                    }
                }

                updateItems.Add(dbItemReference);
            }

            // Saves all collected items in one call, with the worker passed along.
            itemMan.UpdateItemsPrices(updateItems, bw, true, true);

            // The in-memory item list is rebuilt and a reload message for ItemBE is sent, so
            // cached item data reflects the new prices.
            GlobalVars.LoadListItemBE();
            NetworkSyncUtils.SendReloadDataListMessage(typeof(ItemBE));

            _isExecuting = false;
        }
    }
}
