/*
 * Opens the document importer account recovery view as a modal dialog. The factory reports itself
 * as a dialog and appends no view to the view manager.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    class IADocumentImporterAccountRecoveryViewFactory : ViewFactory
    {
        public IADocumentImporterAccountRecoveryViewFactory(IViewManager viewManager) : base(viewManager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            throw new NotImplementedException();
        }

        public override bool IsDialog => true;

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // Any other view model type is ignored, and nothing is shown.
            if (viewModel is IADocumentImporterAccountRecoveryViewModel vm)
            {
                var view = new DocumentImporterAccountRecoveryView(vm);
                view.ShowDialog();
            }
        }
    }
}
