using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Business.Retail;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// The customer data of the point of sale's document (or receipt): name, tax number (when it
    /// may change) and address; OK hands them back (Handled) for the document to take.
    /// </summary>
    public partial class CustomerInfo : DXWindow
    {
        private readonly DocumentEntityArgs _args;

        public CustomerInfo(DocumentEntityArgs args)
        {
            new DXToolWindow(this, new DXToolWindowStyle { Minimize = false, Maximize = false });
            _args = args;
            DataContext = _args;
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            _args.Handled = _args.Entity != null;
            DialogResult = _args.Handled;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _args.Handled = false;
            DialogResult = false;
        }
    }
}
