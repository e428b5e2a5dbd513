/*
 * User control for the family details of a points configuration. Each handler casts DataContext to
 * PointsViewModel and calls into it, so the control works only with that view model type. After an
 * add or remove changes the family list, GridListDetails is refreshed so the grid reflects the
 * change. A second combo box shows or hides the STEachY element according to the view model's
 * selected formula base.
 */
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalnoRa.GC.Views
{
    public partial class PointsConfigDetailFamilyView : UserControl
    {
        public PointsConfigDetailFamilyView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Requires a PointsViewModel DataContext. Enter with an empty code clears the family. Focus
        /// moves on only when the code matches a family, so an unknown code leaves the cursor in
        /// the box.
        /// </summary>
        private void uiFamilyIdValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(this.uiFamilyIdValue.Text))
                {
                    (this.DataContext as PointsViewModel).SetFamily(null);
                    return;
                }

                if ((this.DataContext as PointsViewModel).SetFamilyById(this.uiFamilyIdValue.Text))
                {
                    RalnoRa.GC.Utils.Utils.FocusNext();
                }
            }
        }

        private void uiAddDetailIndividual_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // familyCode stays null when the sender is not a TextButtonBox or has no EditValue.
            // SetFamily(null) then clears the family, just as Enter on an empty code does.
            string familyCode = null;
            if (sender != null && sender is TextButtonBox && ((TextButtonBox)sender).EditValue != null)
            {
                familyCode = ((TextButtonBox)sender).EditValue.ToString();
            }
            (this.DataContext as PointsViewModel).SetFamily(familyCode);
        }

        private void uiRemoveDetail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as PointsViewModel).RemoveFamily();
            // RefreshData redraws the grid after the view model changes the family list.
            this.GridListDetails.RefreshData();
        }

        private void uiAddDetail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (this.DataContext as PointsViewModel).FindFamily();
            // The grid is refreshed after FindFamily in the same way as after a removal.
            this.GridListDetails.RefreshData();
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // A selection change only redraws the detail grid; it does not call the view model.
            this.GridListDetails.RefreshData();
        }

        private void ComboBoxEdit_SelectedIndexChanged_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The index is read from the view model property, not from the combo box that raised
            // the event.
            int selectedIndex = (this.DataContext as PointsViewModel).SelectedFormulaBaseFamily;
            // Index 1 shows STEachY. Any other value, including 0 or -1, collapses it so it takes
            // no layout space.
            if (selectedIndex == 1)
            {
                this.STEachY.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.STEachY.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
