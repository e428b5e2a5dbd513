/*
 * Forwards weekday check box changes from a daily recurrence control to its view model, using each
 * check box's Tag as the weekday number.
 */
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    public partial class RecurrenceDailyControl : UserControl
    {
        public RecurrenceDailyControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;

            // The exact type test skips any other DataContext, including subclasses. The Tag must
            // hold a boxed int, or the cast throws.
            if (DataContext.GetType() == typeof(GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel))
                ((GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel)DataContext).AddWeekdaysSelected((int)checkBox.Tag);
            if (DataContext.GetType() == typeof(GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel))
                ((GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel)DataContext).AddWeekdaysSelected((int)checkBox.Tag);
        }

        private void UncheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;

            // Unchecking mirrors the checked handler, passing the same Tag value to
            // RemoveWeekdaysSelected.
            if (DataContext.GetType() == typeof(GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel))
                ((GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel)DataContext).RemoveWeekdaysSelected((int)checkBox.Tag);
            if (DataContext.GetType() == typeof(GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel))
                ((GC.Core.ViewModel.FixedExpensesAndRevenuesViewModel)DataContext).RemoveWeekdaysSelected((int)checkBox.Tag);
        }
    }
}
