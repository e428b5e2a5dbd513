/*
 * Holds the data behind the distribute-costs slide: the sales document lines, the total extra cost
 * to spread, the settings that pick the method, and the grid's column layout and amount format.
 * ApplyDistributeCostsOption splits TotalCost across the lines in proportion to net amount (option
 * 0) or quantity (option 1). Each share is rounded to four decimals, and whatever rounding leaves
 * over goes to the last line. IsValid compares the sum of the lines with TotalCost before the
 * slide may move on. Assigning DistributeCostsSettings while ShipmentCost is selected distributes
 * at once, so TotalCost and AllDetails should already be set.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Data;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Model;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.UI;
    using RalnoRa.GC.Views.Wizard;

    public class DistributeCostsDetailsObject : IWizardObject, INotifyPropertyChanged
    {
        #region Members
        private DistributeCostsSettings _settings;
        private ObservableCollection<Column> _columns;
        private ObservableCollection<SalesDocumentDetail> _allDetails;
        private decimal _totalCost;
        private string _amountDisplayFormat;
        private string _labelTotalCost;
        private DistributeCostsWizardOption _selectedOption;
        private string _keyId = "";
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DistributeCostsDetailsObject(WizardBarItem barItem)
        {
            _keyId = barItem.KeyId;
            BarItem = barItem;

            FillColumns();
            
            _amountDisplayFormat = string.Format("###,###,###,###,###,##0.{0}", new string('0', 4));
            _amountDisplayFormat = string.Format("###,###,###,###,###,##0.{0}", new string('0', 4));
            // The format uses group separators and four fixed decimals, e.g. 1234.5 shows as
            // "1,234.5000". The backslash makes the format treat the symbol's first character
            // literally. SymbolPosition 0 puts the symbol before the number; any other value puts
            // it after.
            if (GlobalVars.GlobalCurrency.SymbolPosition == 0)
                _amountDisplayFormat = string.Format("{1} {0}", _amountDisplayFormat, "\\" + GlobalVars.GlobalCurrency.Symbol);
            else
                _amountDisplayFormat = string.Format("{0} {1}", _amountDisplayFormat, "\\" + GlobalVars.GlobalCurrency.Symbol);
        }

        #endregion
        #region Properties

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public ObservableCollection<SalesDocumentDetail> AllDetails
        {
            get
            {
                return _allDetails;
            }
            set
            {
                _allDetails = value;
                RaisePropertyChanged("AllDetails");
            }
        }

        public decimal TotalCost
        {
            get { return _totalCost; }
            set
            {
                _totalCost = value;
                RaisePropertyChanged("TotalCost");
            }
        }

        /// <summary>
        /// Distribute costs settings entity
        /// </summary>
        public DistributeCostsSettings DistributeCostsSettings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                if (_settings != null)
                {
                    // Only the ShipmentCost option distributes automatically when settings arrive;
                    // with any other option, the amounts wait for an explicit apply.
                    if (_selectedOption == DistributeCostsWizardOption.ShipmentCost)
                    {
                        ApplyDistributeCostsOption();
                    }
                }
            }
        }

        public int SelectedDistributeCostsOption
        {
            // Reads and writes go straight through to the settings entity, so
            // DistributeCostsSettings must be assigned before this is bound.
            get
            {
                return _settings.DistributeCostsOption;
            }
            set
            {
                _settings.DistributeCostsOption = value;
            }
        }
        
        public string AmountDisplayFormat
        {
            get { return _amountDisplayFormat; }
        }

        public string LabelTotalCost
        {
            get { return _labelTotalCost; }
            set
            {
                _labelTotalCost = value;
            }
        }
        
        public DistributeCostsWizardOption SelectedOption
        {
            get { return _selectedOption; }
            set
            {
                // The label text follows the option, and the change is announced for
                // LabelTotalCost only.
                _selectedOption = value;

                if (_selectedOption == DistributeCostsWizardOption.ShipmentCost)
                {
                    _labelTotalCost = Language.Translate(40439);
                }
                else
                {
                    _labelTotalCost = Language.Translate(40440);
                }
                RaisePropertyChanged("LabelTotalCost");
            }
        }

        public bool IsShipmentCost
        {
            get { return _selectedOption == DistributeCostsWizardOption.ShipmentCost; }
        }

        public bool UpdateItemPrice
        {
            get { return _settings.UpdateItemPrice; }
            set { _settings.UpdateItemPrice = value; }
        }
        #endregion
        #region Methods

        private void FillColumns()
        {
            // Five columns, each bound by field name to a SalesDocumentDetail property. ExtraCost
            // is the only one passing false as the third argument, and the only one with a seventh
            // argument.
            _columns = new ObservableCollection<Column>
            {
                new Column("ItemKeyId",            Language.Translate(40441),        true, null,                               200, true),
                new Column("DescriptionHolder",    Language.Translate(40442),         true, null,                               385, true),
                new Column("Quantity",             Language.Translate(40443),         true, new QuantityCellTemplateAttribute(),    90, true),
                new Column("TotalNetAmount",       Language.Translate(40444),    true, new AmountCellTemplateAttribute(), 120, true),
                new Column("ExtraCost",            Language.Translate(40445),    false, new AmountCellTemplateAttribute(4), 120, true, true)
            };
        }

        /// <summary>
        /// Check to see if TotalCost <> Sum(extra cost)
        /// </summary>
        public bool IsValid()
        {
            // There are three outcomes. With no lines, an alert is shown and false returned. If
            // the sum matches TotalCost, the user is asked to confirm, with Yes as the default,
            // and the answer decides. If it does not match, an alert reports the difference and
            // false is returned.
            if (_allDetails != null && _allDetails.Count > 0)
            {
                decimal sumExtraCost = _allDetails.Sum(x => x.ExtraCost);
                if (_totalCost == sumExtraCost)
                {
                    if (MessageDispatcher.Show(Language.Translate(40446),
                                               Language.Translate(40447), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    // The difference is the distributed sum minus the target, so a positive value
                    // means too much was spread. For example, lines summing to 100.5 against a
                    // TotalCost of 100 report 0.5.
                    decimal diff = Math.Round(sumExtraCost - _totalCost, 4);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(40448),
                                              Language.Translate(40449) + " " + diff.ToString() + " " + GlobalVars.GlobalCurrency.Symbol);
                }
            }
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(40448),
                                              Language.Translate(40450));
            return false;
        }
        
        public void ApplyDistributeCostsOption()
        {
            // Any option value other than 0 or 1 leaves the lines unchanged.
            if(_settings.DistributeCostsOption == 0)
            {
                ApplyDistributeCostsByValue();
            }
            else if(_settings.DistributeCostsOption == 1)
            {
                ApplyDistributeCostsByQuantity();
            }
        }

        private void ApplyDistributeCostsByValue()
        {
            if(_allDetails != null && _allDetails.Count > 0)
            {
                decimal rate;

                // A zero sum of net amounts leaves the lines as they are, because decimal division
                // by zero throws.
                decimal totalNetAmount = _allDetails.Sum(x => x.TotalNetAmount);
                if (totalNetAmount == 0)
                    return;
                foreach(SalesDocumentDetail detail in _allDetails)
                {
                    rate = detail.TotalNetAmount / totalNetAmount;
                    // Rounding happens per line, and midpoint values round away from zero. For
                    // example, a TotalCost of 100 over three equal net amounts gives 33.3333 per
                    // line.
                    detail.ExtraCost = Math.Round(_totalCost * rate, 4, MidpointRounding.AwayFromZero);
                }

                decimal sumExtraCost = _allDetails.Sum(x => x.ExtraCost);
                if (_totalCost != sumExtraCost)
                {
                    decimal difference = _totalCost - sumExtraCost;
                    // The rounding leftover goes entirely to the last line. In the 100 over three
                    // example the sum is 99.9999, so the last line becomes 33.3334 and the total
                    // matches exactly.
                    _allDetails.Last().ExtraCost += difference;
                }

                // The collection instance is unchanged, so this notification alone may not refresh
                // the grid; the slide also calls RefreshData after applying.
                RaisePropertyChanged("AllDetails");
            }
        }

        private void ApplyDistributeCostsByQuantity()
        {
            if (_allDetails != null && _allDetails.Count > 0)
            {
                decimal rate;

                // A zero sum of quantities leaves the lines as they are, because decimal division
                // by zero throws.
                decimal sumQuantity = _allDetails.Sum(x => x.Quantity);
                if (sumQuantity == 0)
                    return;
                foreach (SalesDocumentDetail detail in _allDetails)
                {
                    rate = detail.Quantity / sumQuantity;
                    // For example, a TotalCost of 10 with quantities 2 and 1 gives 6.6667 and
                    // 3.3333. Their sum is already 10, so no adjustment follows.
                    detail.ExtraCost = Math.Round(_totalCost * rate, 4, MidpointRounding.AwayFromZero);
                }

                decimal sumExtraCost = _allDetails.Sum(x => x.ExtraCost);
                if (_totalCost != sumExtraCost)
                {
                    decimal difference = _totalCost - sumExtraCost;
                    _allDetails.Last().ExtraCost += difference;
                }

                RaisePropertyChanged("AllDetails");
            }
        }

        #endregion


        #region IWizardObject Members

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public WizardBarItem BarItem { get; set; }

        public IWizardSlide CreateNew()
        {
            // Every slide created here shares this same object, so entered amounts and settings
            // carry over when the wizard rebuilds the slide.
            return new DistributeCostsDetails(KeyId, this);
        }

        public Type GetSlideType()
        {
            return typeof(DistributeCostsDetails);
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
