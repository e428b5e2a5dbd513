/*
 * Shows STEachY only when the view model's SelectedFormulaBaseHeader is 1 and collapses it for any
 * other value. The view expects a PointsViewModel to have been set as its DataContext elsewhere.
 */
namespace RalnoRa.GC.Views
{
    using System.Windows;

    /// <summary>
    /// Lógica de interacción para PointsConfigHeaderView.xaml
    /// </summary>
    public partial class PointsConfigHeaderView
    {
        public PointsConfigHeaderView()
        {
            this.InitializeComponent();
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as GC.Core.ViewModel.PointsViewModel).SelectedFormulaBaseHeader == 1)
                this.STEachY.Visibility = Visibility.Visible;
            else
                this.STEachY.Visibility = Visibility.Collapsed;
        }
    }
}
