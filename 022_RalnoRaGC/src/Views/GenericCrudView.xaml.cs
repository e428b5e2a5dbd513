using System.Windows;
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The editor of a simple list (GenericCrudViewModel): one column, the entry's
    /// [GenericCrudProperty]; new entries and changes are stored on OK, a deleted entry at once.
    /// On OK the current row is the view model's selected entry.
    /// </summary>
    public partial class GenericCrudView : DevExpress.Xpf.Core.DXWindow
    {
        private readonly GenericCrudViewModel _viewModel;

        public GenericCrudView(GenericCrudViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            Owner = Application.Current?.MainWindow;
            uiDataGrid.Columns.Add(new GridColumn { FieldName = viewModel.PropertyName });
            uiDataGrid.ItemsSource = viewModel.Items;
            uiDataGrid.CurrentItem = viewModel.SelectedItem;
        }

        private void Refresh()
        {
            uiDataGrid.ItemsSource = null;
            uiDataGrid.ItemsSource = _viewModel.Items;
        }

        private void NewClick(object sender, RoutedEventArgs e)
        {
            object item = _viewModel.AddNew();
            Refresh();
            uiDataGrid.CurrentItem = item;
        }

        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            object item = uiDataGrid.CurrentItem;
            if (item != null && _viewModel.Delete(item))
                Refresh();
        }

        private void CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            _viewModel.MarkChanged(e.Row);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.Save())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, "The list could not be stored.");
                return;
            }
            _viewModel.SelectedItem = uiDataGrid.CurrentItem;
            DialogResult = true;
        }
    }
}
