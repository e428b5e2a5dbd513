/*
 * Collects one date, or two when multipleDates is set, in a non-modal window. It hands them to
 * subscribers of OnDateFilterRequest when OK is pressed. The picker change handlers keep the two
 * private properties in step with the editors. OK reads those properties rather than the editors.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class DateFilterView
    {
        private DateTime FilterDatePickerValue1 { get; set; }
        private DateTime FilterDatePickerValue2 { get; set; }
        public delegate void DateFilterRequestEventArgs(DateTime initialDate, DateTime finaldate);
        public event DateFilterRequestEventArgs OnDateFilterRequest;
        public DateFilterView(Window owner, bool multipleDates = false)
        {
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // This style has no owner flag, unlike the one DataRequestView sets; ownership here
            // comes from the Owner assignment above.
            new DXToolWindow(this, new DXToolWindowStyle());

            InitializeComponent();

            FilterDatePickerValue1 = DateTime.Now;
            FilterDatePickerValue2 = DateTime.Now;
            DatePicker1.DateTime = FilterDatePickerValue1;
            DatePicker2.DateTime = FilterDatePickerValue2;
            // With a single date, the second picker is hidden, but its value still starts at
            // DateTime.Now and is still passed to subscribers.
            DatePicker2.Visibility = multipleDates ? Visibility.Visible : Visibility.Collapsed;

            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            // Show is non-modal and returns at once, so callers can subscribe to
            // OnDateFilterRequest after construction and still receive the OK result.
            this.Show();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (OnDateFilterRequest != null)
            {
                // Both values are passed exactly as picked. For example, choosing 10 March then 2
                // March delivers them in that order.
                OnDateFilterRequest(FilterDatePickerValue1, FilterDatePickerValue2);
            }
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel closes without raising OnDateFilterRequest, so subscribers hear nothing.
            this.Close();
        }

        private void DatePicker1_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            FilterDatePickerValue1 = (sender as DateEdit).DateTime;
        }

        private void DatePicker2_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            FilterDatePickerValue2 = (sender as DateEdit).DateTime;

        }
    }
}
