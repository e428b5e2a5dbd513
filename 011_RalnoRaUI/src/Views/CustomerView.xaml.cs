using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.ViewModel;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// The scheduler's quick new customer (from the appointment form): a new customer of the customers' view model,
    /// saved as the customer screen saves it. The window it is shown in closes with true once it is saved; KeyId is
    /// then the new customer's code.
    /// </summary>
    public partial class CustomerView : UserControl
    {
        private readonly Window _container;
        private readonly CustomerViewModel _customerViewModel;

        public CustomerView(Window container, SchedulerViewModel viewModel)
        {
            _container = container;
            _customerViewModel = viewModel?.CustomerVM ?? new CustomerViewModel();
            _customerViewModel.SetNewEntity(false, null);
            DataContext = _customerViewModel;
            InitializeComponent();
        }

        /// <summary>The code of the customer saved here (null until it is saved).</summary>
        public string KeyId { get; private set; }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_customerViewModel.Save())
            {
                KeyId = _customerViewModel.SavedEntity?.KeyId ?? _customerViewModel.KeyId;
                _container.DialogResult = true;
                _container.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _container.DialogResult = false;
            _container.Close();
        }
    }
}
