using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The transport documents (TransportDocumentsViewModel): the document's header.
    /// </summary>
    public partial class TransportDocumentsView : ScreenViewBase, IView<TransportDocumentsViewModel>
    {
        public TransportDocumentsView(TransportDocumentsViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public new TransportDocumentsViewModel ViewModel
        {
            get { return (TransportDocumentsViewModel)base.ViewModel; }
        }
    }
}
