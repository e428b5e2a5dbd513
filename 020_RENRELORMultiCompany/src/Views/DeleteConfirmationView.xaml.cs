using System.Windows;

namespace RENRELOR.MultiCompany.Views
{
    /// <summary>
    /// Asks before a company is removed: ShowDialog returns true on Remover.
    /// </summary>
    public partial class DeleteConfirmationView : Window
    {
        public DeleteConfirmationView()
        {
            InitializeComponent();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
