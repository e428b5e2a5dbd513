/*
 * Handles the buttons, key presses and combo boxes of the points detail grid by passing each
 * action to the PointsViewModel that the view takes from its DataContext. The view never sets that
 * DataContext itself, so each handler needs a PointsViewModel to have been assigned beforehand.
 * Adding or removing a detail also refreshes GridListDetails, so the grid shows the changed list.
 */
namespace RalnoRa.GC.Views
{
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using System.Windows;
    using System.Windows.Input;
    using RalnoRa.GC.Utils;

    /// <summary>
    /// Lógica de interacción para PointsConfigDetailItemView.xaml
    /// </summary>
    public partial class PointsConfigDetailItemView
    {
        public PointsConfigDetailItemView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// FindItem runs before RefreshData, so the grid redraws after the view model has changed
        /// its detail collection.
        /// </summary>
        private void uiAddDetail_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as GC.Core.ViewModel.PointsViewModel).FindItem();
            (this.GridListDetails as GridControl).RefreshData();
        }

        private void uiRemoveDetail_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as GC.Core.ViewModel.PointsViewModel).RemoveItem();
            (this.GridListDetails as GridControl).RefreshData();
        }

        /// <summary>
        /// Sends SetItem the button box's current value as text, or null when the sender is not a
        /// TextButtonBox or holds no value.
        /// </summary>
        private void uiAddDetailIndividual_Click(object sender, RoutedEventArgs e)
        {
            string KeyIem = null;

            if (sender != null && sender is TextButtonBox && (sender as TextButtonBox).EditValue != null)
                KeyIem = (sender as TextButtonBox).EditValue.ToString();

            (this.DataContext as GC.Core.ViewModel.PointsViewModel).SetItem(KeyIem);
        }

        /// <summary>
        /// On Enter with empty text, SetItem(null) is called and the handler stops. Otherwise
        /// SetItemByKeyId looks up the typed key, and focus moves on only when that lookup returns
        /// true, so a failed key leaves the cursor in the box.
        /// </summary>
        private void uiItemKeyIdValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(this.uiItemKeyIdValue.Text))
                {
                    (this.DataContext as GC.Core.ViewModel.PointsViewModel).SetItem(null);
                    return;
                }

                if ((this.DataContext as GC.Core.ViewModel.PointsViewModel).SetItemByKeyId(this.uiItemKeyIdValue.Text))
                    RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            this.GridListDetails.RefreshData();
        }

        /// <summary>
        /// STEachY is shown only when SelectedFormulaBase is exactly 1. Any other value, such as 0
        /// or 2, collapses it.
        /// </summary>
        private void ComboBoxEdit_SelectedIndexChanged_1(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as GC.Core.ViewModel.PointsViewModel).SelectedFormulaBase == 1)
                this.STEachY.Visibility = Visibility.Visible;
            else
                this.STEachY.Visibility = Visibility.Collapsed;
        }
    }
}
