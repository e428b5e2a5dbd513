/*
 * Opens the QR code reader view modally for a DocumentImporterIAViewModel. The factory reports
 * itself as a dialog and appends no view.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class QRCodeViewFactory : ViewFactory
    {
        public QRCodeViewFactory(IViewManager viewManager) : base(viewManager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            throw new NotImplementedException();
        }

        public override bool IsDialog => true;

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // The view model type differs from the factory's name; any other type is ignored
            // without showing anything.
            if(viewModel is DocumentImporterIAViewModel vm)
            {
                var view = new QRCodeReaderView(vm);
                view.ShowDialog();
            }
        }
    }
}
