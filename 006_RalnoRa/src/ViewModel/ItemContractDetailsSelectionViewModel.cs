/*
 * Backs a dialog that lists the contract sales-document detail lines carried by an
 * ItemContractDetailsSelectionEventArgs and lets each line be ticked or unticked. The constructor
 * marks every line as checked and exposes the args' own list as ItemContractDetails. The grid
 * columns are built lazily on first read. The header check state starts as true to match the
 * all-checked rows. The menu, presenter and model slots of the base class are left null, so this
 * view model holds no entity of its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Presenter;

using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class ItemContractDetailsSelectionViewModel : ViewModelBase
    {
        #region TEXT

        public string TextMessage
        {
            get {
                 return Language.Translate(40027);
            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Holds the same list instance as Args.ContractDetails, not a copy, so ticking a row in
        /// the grid changes the caller's items directly.
        /// </summary>
        public List<ItemContractSalesDocumentDetailHolder> ItemContractDetails { get; set; }

        private ObservableCollection<Column> _itemContractDetailsTableViewColumns;
        public ObservableCollection<Column> ItemContractDetailsTableViewColumns
        {
            get
            {
                // The columns are created on the first read and reused afterwards, so the
                // translated headers and the decimal setting are fixed at that first read.
                if (_itemContractDetailsTableViewColumns == null)
                    LoadColumns();
                return _itemContractDetailsTableViewColumns;
            }
        }

        public Action<object, System.EventArgs> RequestOkButton { get; set; }

        public Action<object, System.EventArgs> RequestGridUpdate { get; set; }

        public ItemContractDetailsSelectionEventArgs Args { get; set; }

        /// <summary>
        /// Starts as true because the constructor checks every row, so the header begins consistent
        /// with the rows.
        /// </summary>
        private bool? _gridHeaderIsChecked = true;
        public bool? GridHeaderIsChecked
        {
            get
            {
                return _gridHeaderIsChecked;
            }
            set
            {
                _gridHeaderIsChecked = value;
                RaisePropertyChanged("GridHeaderIsChecked");
            }
        }

        public bool GridHeaderChangedByCode { get; set; }


        #endregion


        #region CONSTRUCTOR

        public ItemContractDetailsSelectionViewModel(ItemContractDetailsSelectionEventArgs e)
        {
            Args = e;

            // Every incoming line is preselected before it is exposed, so a caller who confirms
            // without touching the grid gets all lines; this writes IsChecked on the caller's
            // objects.
            e.ContractDetails.ForEach(item => item.IsChecked = true);
            ItemContractDetails = e.ContractDetails;
            this.RaisePropertyChanged("ItemContractDetails");
        }

        #endregion

        /// <summary>
        /// Builds a column for IsChecked with an empty header and a width of 5, the only editable
        /// column, followed by read-only columns with translated headers. The quantity column takes
        /// its decimal places from the global sales configuration, and the amount column uses the
        /// amount cell template.
        /// </summary>
        private void LoadColumns()
        {
            _itemContractDetailsTableViewColumns = new ObservableCollection<Column>();
            _itemContractDetailsTableViewColumns.Add(new Column("IsChecked", "") { Editable = true, Width = 5 });
            _itemContractDetailsTableViewColumns.Add(new Column("DocumentIdentifier", Language.Translate(43778)) { Editable = false });
            _itemContractDetailsTableViewColumns.Add(new Column("ContractDescription", Language.Translate(37492)) { Editable = false });
            _itemContractDetailsTableViewColumns.Add(new Column("ItemKeyId", Language.Translate(14181)) { Editable = false });
            _itemContractDetailsTableViewColumns.Add(new Column("ItemDescription", Language.Translate(70)) { Editable = false });
            _itemContractDetailsTableViewColumns.Add(new Column("DetailQuantiy", Language.Translate(10302), cellTemplateAttribute: new QuantityCellTemplateAttribute() { DecimalPlaces = GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces }) { Editable = false });
            _itemContractDetailsTableViewColumns.Add(new Column("DetailTotalAmount", Language.Translate(33581), cellTemplateAttribute: new AmountCellTemplateAttribute()) { Editable = false });
        }

        /// <summary>
        /// Every command is allowed, whatever its parameter.
        /// </summary>
        protected override bool CanExecute(CommandParameter param) { return true; }

        public override Type ModelType
        {
            get { return typeof(ItemContractSalesDocumentDetailHolder) ; }
        }

        public override string Title
        {
            get { return Language.Translate(40028); }
        }
        public override MenuGroups Menu
        {
            get { return null; }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }
    }

}
