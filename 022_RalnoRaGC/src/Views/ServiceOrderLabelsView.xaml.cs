using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Prints the labels of the service order of the screen: the label layout chosen, as many copies as asked.
    /// </summary>
    public partial class ServiceOrderLabelsView : DXWindow
    {
        private readonly ServiceOrderViewModel _viewModel;

        public ServiceOrderLabelsView(ServiceOrderViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            Title = Language.Translate("Imprimir");
            uiPrint.Content = Language.Translate("Imprimir");
            uiCancel.Content = Language.Translate(25);
            uiLayouts.ItemsSource = new LayoutProvider().GetLayoutsForPath(RalnoRa.GC.Core.Utils.Extensions.GetLayoutPath(typeof(ServiceOrder)), false, true, true, true, true)
                .Where(x => x.EntityType == typeof(ServiceOrderLabel) && !x.Inactive).ToList();
            uiLayouts.SelectedIndex = 0;
        }

        private void uiPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!(uiLayouts.SelectedItem is Layout layout) || _viewModel.ServiceOrder == null)
                return;
            PrintEngine.Print(new ServiceOrderLabel(_viewModel.ServiceOrder), layout, new PrintingSetting { PrintMode = PrintingMode.Print, CopyNumber = (int)uiCopies.Value });
            DialogResult = true;
        }
    }
}
