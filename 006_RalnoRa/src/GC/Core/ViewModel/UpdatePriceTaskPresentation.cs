/*
 * Wraps scheduled price updates and temporary item prices as grid rows, with attributes choosing
 * which properties appear as columns, their titles by localized text id and their widths.
 * UpdatePriceTaskPresentation forwards each visible value to its wrapped UpdatePricesTask, so that
 * task must be assigned before any of them is read or written. ItemTempPricesPresentation reads
 * its key and description from the wrapped ItemTempPrices but keeps its five prices and tax option
 * in its own fields. Both add an IsSelected flag whose setter notifies a listener through
 * ValueSelected.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class UpdatePriceTaskPresentation
    {
        private bool _isSelected = false;
        private UpdatePricesTask _updatePricesTask = null;

        /// <summary>
        /// A public delegate field rather than an event, so any holder can assign or invoke it; it
        /// is raised on every IsSelected set, even when the value does not change.
        /// </summary>
        public EventHandler ValueSelected;

        /// <summary>
        /// Bool column with an empty header and a fixed width of 30.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DisplayNameLocalized("")]
        [ColumnWidth(30)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                _isSelected = value;
                // The null check skips notification when no handler is attached.
                if (ValueSelected != null)
                {
                    ValueSelected(this, EventArgs.Empty);
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DisplayNameLocalized(32819, null)]
        [ColumnWidth(150)]
        public string Description
        {
            // Reads and writes go straight to the wrapped task, so edits change the task object
            // itself and throw if it was never assigned.
            get { return _updatePricesTask.Description; }
            set { _updatePricesTask.Description = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DateCellTemplate(true, false)]
        [DisplayNameLocalized(32820, null)]
        [ColumnWidth(120)]
        public DateTime ExecutionDate
        {
            get { return _updatePricesTask.ExecutionDate; }
            set { _updatePricesTask.ExecutionDate = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [EnumCellTemplate(typeof(AppTaskStatus), false, false)]
        [DisplayNameLocalized(32822, null)]
        [ColumnWidth(100)]
        public AppTaskStatus Status
        {
            get { return _updatePricesTask.Status; }
            set { _updatePricesTask.Status = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DisplayNameLocalized(32821, null)]
        [ColumnWidth(75)]
        public bool IsNotify
        {
            get { return _updatePricesTask.IsNotify; }
            set { _updatePricesTask.IsNotify = value; }
        }

        /// <summary>
        /// AlwaysHide keeps the wrapped task out of the columns while code can still reach it.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.AlwaysHide)]
        public UpdatePricesTask UpdatePricesTask
        {
            get { return _updatePricesTask; }
            set { _updatePricesTask = value; }
        }
    }

    public class ItemTempPricesPresentation
    {
        private bool _isSelected = false;
        private string _price1;
        private string _price2;
        private string _price3;
        private string _price4;
        private string _price5;
        private int _priceTaxOption = 0;
        private ItemTempPrices _itemTempPrices = null;

        /// <summary>
        /// Same contract as in UpdatePriceTaskPresentation: invoked on every IsSelected set when a
        /// handler is attached.
        /// </summary>
        public EventHandler ValueSelected;


        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DisplayNameLocalized("")]
        [ColumnWidth(30)]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                if (ValueSelected != null)
                {
                    ValueSelected(this, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// Hidden with the standard Browsable attribute instead of BrowsableFlags; read-only and
        /// taken from the wrapped prices.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string ItemKeyId 
        {
            get { return _itemTempPrices.ItemKeyId; }
        }


        [BrowsableFlags(BrowsableFlagTypes.VisibleInColumnOption)]
        [DisplayNameLocalized(31311, null)]
        [ColumnWidth(150)]
        public String ItemDescriptionHolder
        {
            get { return _itemTempPrices.DescriptionHolder; }
        }


        /// <summary>
        /// Marked VisibleInItemOption, unlike the VisibleInColumnOption used above, and shown with
        /// the amount template; the value is held as a string in this object's own field, apart
        /// from ItemTempPrices.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.VisibleInItemOption)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32854, null)]
        public string Price1
        {
            get { return _price1; }
            set { _price1 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInItemOption)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32855, null)]
        public string Price2
        {
            get { return _price2; }
            set { _price2 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInItemOption)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32856, null)]
        public string Price3
        {
            get { return _price3; }
            set { _price3 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInItemOption)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32857, null)]
        public string Price4
        {
            get { return _price4; }
            set { _price4 = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.VisibleInItemOption)]
        [AmountCellTemplate(true)]
        [DisplayNameLocalized(32858, null)]
        public string Price5
        {
            get { return _price5; }
            set { _price5 = value; }
        }


        /// <summary>
        /// Hidden integer option that starts at 0 and changes only through its setter.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.AlwaysHide)]
        public int PriceTaxOption
        {
            get { return _priceTaxOption; }
            set { _priceTaxOption = value; }
        }


        /// <summary>
        /// Must be set before ItemKeyId or ItemDescriptionHolder is read, since both dereference it
        /// without a null check.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.AlwaysHide)]
        public ItemTempPrices ItemTempPrices
        {
            get { return _itemTempPrices; }
            set { _itemTempPrices = value; }
        }
    }
}
