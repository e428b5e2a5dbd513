using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The manual match of one entity: its pending sales documents and purchase documents side by
    /// side; the documents ticked on each side, with the amount each pays, offset each other. The
    /// match holds when both sides pay the same amount, above zero.
    /// </summary>
    public partial class ReceiptsMatchForMatchingAccountsWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>
        /// A pending document offered for the match: ticking it pays what it owes, up to what the
        /// other side still pays more (the whole when the other side pays nothing yet); unticking
        /// pays nothing. Each change is told to its side's list.
        /// </summary>
        public class CheckableReceiptBodyBE : INotifyPropertyChanged
        {
            private readonly Action _listChanged;
            private readonly Func<decimal> _remaining;
            private bool _isChecked;
            private decimal _payValue;

            public CheckableReceiptBodyBE(ReceiptBodyBE receipt, Action listChanged, Func<decimal> remaining)
            {
                Receipt = receipt;
                _listChanged = listChanged;
                _remaining = remaining;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public ReceiptBodyBE Receipt { get; }

            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    if (_isChecked == value)
                        return;
                    _isChecked = value;
                    decimal remaining = _remaining != null ? _remaining() : 0;
                    _payValue = !value ? 0 : remaining > 0 ? Math.Min(Receipt.DueValue, remaining) : Receipt.DueValue;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PayValue)));
                    _listChanged?.Invoke();
                }
            }

            /// <summary>What the document pays (at most what it owes; typed in or set on ticking).</summary>
            public decimal PayValue
            {
                get => _payValue;
                set
                {
                    _payValue = Math.Min(value, Receipt.DueValue);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PayValue)));
                    _listChanged?.Invoke();
                }
            }
        }

        private List<CheckableReceiptBodyBE> _salesReceipts = new List<CheckableReceiptBodyBE>();
        private List<CheckableReceiptBodyBE> _purchasesReceipts = new List<CheckableReceiptBodyBE>();

        public ReceiptsMatchForMatchingAccountsWizardSlide(ReceiptsMatchForMatchingAccountsWizardObject obj)
        {
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        /// <summary>The entity matched.</summary>
        public Entity Entity { get; set; }

        /// <summary>False when the lists given keep an earlier selection of the entity.</summary>
        public bool LoadDefaults { get; set; } = true;

        public List<CheckableReceiptBodyBE> SalesReceipts
        {
            get => _salesReceipts;
            set
            {
                _salesReceipts = value ?? new List<CheckableReceiptBodyBE>();
                uiSales.ItemsSource = _salesReceipts;
                UpdateTotals();
            }
        }

        public List<CheckableReceiptBodyBE> PurchasesReceipts
        {
            get => _purchasesReceipts;
            set
            {
                _purchasesReceipts = value ?? new List<CheckableReceiptBodyBE>();
                uiPurchases.ItemsSource = _purchasesReceipts;
                UpdateTotals();
            }
        }

        /// <summary>What the ticked sales documents pay.</summary>
        public decimal SalesPayValue => _salesReceipts.Where(x => x.IsChecked).Sum(x => x.PayValue);

        /// <summary>What the ticked purchase documents pay.</summary>
        public decimal PurchasesPayValue => _purchasesReceipts.Where(x => x.IsChecked).Sum(x => x.PayValue);

        /// <summary>Both sides pay the same amount, above zero.</summary>
        public bool IsMatchValid => SalesPayValue > 0 && SalesPayValue == PurchasesPayValue;

        /// <summary>A sales document was ticked, unticked or its amount changed.</summary>
        public void CheckSalesListEvent()
        {
            UpdateTotals();
        }

        /// <summary>A purchase document was ticked, unticked or its amount changed.</summary>
        public void CheckPurchasesListEvent()
        {
            UpdateTotals();
        }

        /// <summary>What the purchases pay more than the sales.</summary>
        public decimal GetSalesRemainingEvent()
        {
            return PurchasesPayValue - SalesPayValue;
        }

        /// <summary>What the sales pay more than the purchases.</summary>
        public decimal GetPurchasesRemainingEvent()
        {
            return SalesPayValue - PurchasesPayValue;
        }

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => IsMatchValid;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            UpdateTotals();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return IsMatchValid;
        }

        private void UpdateTotals()
        {
            uiSalesTotal.Text = SalesPayValue.ToString("N2");
            uiPurchasesTotal.Text = PurchasesPayValue.ToString("N2");
        }
    }
}
