/*
 * Opens a non-modal window that collects a date range for a closure slip. The window title is the
 * display name of the view model's closure type. Both dates start at the current time, and each
 * date editor's change handler copies its value into a private property. OK passes the two stored
 * dates to the view model's ClosureSlip and closes the window, while Cancel only closes it.
 * Because the constructor calls Show itself, creating the view also displays it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Editors;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ClosureSlipView.xaml
    /// </summary>
    public partial class ClosureSlipView 
    {
        private DateTime FilterDatePickerValue1 { get; set; }
        private DateTime FilterDatePickerValue2 { get; set; }

        private ClosureSlipViewModel _model;

        public ClosureSlipView(ClosureSlipViewModel model) 
        {
            this._model = model;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent(); 

            this.Title = new EnumTypeConverter(typeof(TipoFecho)).GetDisplayName(this._model.ClosureType);

            // If OK is pressed without touching either editor, both ends of the range are the
            // moment the window opened.
            this.FilterDatePickerValue1 = DateTime.Now;
            this.FilterDatePickerValue2 = DateTime.Now;
            this.DatePicker1.DateTime = this.FilterDatePickerValue1;
            this.DatePicker2.DateTime = this.FilterDatePickerValue2;

            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;

            this.DataContext = _model;

            // Show, not ShowDialog, so the constructor returns at once and the caller does not
            // wait for the user's choice.
            this.Show();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The dates go out in editor order, first picker then second, as last set by the
            // change handlers.
            this._model.ClosureSlip(this.FilterDatePickerValue1, this.FilterDatePickerValue2);
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DatePicker1_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var result = new DateTime?((sender as DateEdit).DateTime);
            this.FilterDatePickerValue1 = result ?? DateTime.Now;
        }

        private void DatePicker2_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var result = new DateTime?((sender as DateEdit).DateTime);
            this.FilterDatePickerValue2 = result ?? DateTime.Now;
        }
    }
}
