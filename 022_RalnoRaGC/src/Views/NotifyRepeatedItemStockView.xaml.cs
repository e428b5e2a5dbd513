/*
 * A dialog that binds to itself and shows an existing sales document detail next to a new one for
 * the same item, letting the user choose an OptionRepeatItemStock. The caller reads SelectedOption
 * and UseSameDefinition once DialogResult is set: OK sets it to true, while Cancel and Escape set
 * it to false.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for NotifyRepeatedItemStockView.xaml
    /// </summary>
    public partial class NotifyRepeatedItemStockView : DXWindow
    {
        public NotifyRepeatedItemStockView(SalesDocumentDetail currentDetail, SalesDocumentDetail newDetail)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment.png", IconPathType = UriKind.Absolute, CloseButton = false });
            // The window is its own DataContext, so the XAML binds directly to the properties
            // below.
            this.DataContext = this;

            _currentDetail = currentDetail;
            _newDetail = newDetail;
            // ReplaceOldItem is the default choice, and the two details are stored before
            // InitializeComponent builds the bound controls.
            _selectedOption = OptionRepeatItemStock.ReplaceOldItem;
            InitializeComponent();
            // Focusing Option2 also checks it, through its GotFocus handler.
            Option2.Focus();
        }

        private OptionRepeatItemStock _selectedOption;
        private bool _useSameDefinition;
        private SalesDocumentDetail _currentDetail;
        private SalesDocumentDetail _newDetail;

        /// <summary>
        /// These setters raise no change notification, so assigning them after the window is shown
        /// does not refresh bound controls.
        /// </summary>
        public SalesDocumentDetail CurrentDetail
        {
            get { return _currentDetail; }
            set { _currentDetail = value; }
        }
        public SalesDocumentDetail NewDetail
        {
            get { return _newDetail; }
            set { _newDetail = value; }
        }
        public OptionRepeatItemStock SelectedOption
        {
            get { return _selectedOption; }
            set { _selectedOption = value; }
        }
        public bool UseSameDefinition
        {
            get { return _useSameDefinition; }
            set { _useSameDefinition = value; }
        }

        public string AlertMessage
        {
            get
            {
                // Fills the translated template with five values in this order: the item key, the
                // current detail's tax point date and quantity, then the new detail's tax point
                // date and quantity. It reads both details, so both must be non-null.
                return string.Format(
                        Language.Translate(37710),
                        _currentDetail.ItemKeyId, _currentDetail.TaxPointDate, _currentDetail.Quantity,
                        _newDetail.TaxPointDate, _newDetail.Quantity
                    );
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// The three GotFocus handlers check whichever option gains focus, so moving through the
        /// options with the keyboard also selects them.
        /// </summary>
        private void Option2_GotFocus(object sender, RoutedEventArgs e)
        {
            Option2.IsChecked = true;
        }

        private void Option3_GotFocus(object sender, RoutedEventArgs e)
        {
            Option3.IsChecked = true;
        }

        private void Option4_GotFocus(object sender, RoutedEventArgs e)
        {
            Option4.IsChecked = true;
        }
    }
}
