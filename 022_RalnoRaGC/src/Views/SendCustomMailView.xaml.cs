using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The e-mail the point of sale writes to the document's customer: address, subject and text;
    /// OK sends it and closes, or shows why it was not sent.
    /// </summary>
    public partial class SendCustomMailView : DXWindow
    {
        private readonly SendCustomMailViewModel _viewModel;

        public SendCustomMailView(SendCustomMailViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle { Minimize = false, Maximize = false });
            _viewModel = viewModel;
            DataContext = _viewModel;
            InitializeComponent();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            FunctionResponse response = _viewModel.Send();
            if (response.Success)
                DialogResult = true;
            else
                MessageDispatcher.Show(response.GetErrorMessage(), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
