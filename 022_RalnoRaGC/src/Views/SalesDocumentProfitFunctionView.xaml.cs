using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The profit function of a sales document (the document screen's request): its lines' costs, net values and
    /// profits with the document's totals; shown only.
    /// </summary>
    public partial class SalesDocumentProfitFunctionView : DXWindow
    {
        public SalesDocumentProfitFunctionView(RequestProfitFunctionEventArgs e)
        {
            InitializeComponent();
            Title = e.Document == null ? string.Empty : e.Document.DocumentKeyId + " " + e.Document.Number;
            DataContext = e;
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
