/*
 * Creates the receipt document view for a ReceiptDocumentViewModel, appends it to the view manager
 * under that view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ReceiptDocumentViewFactory : ViewFactory
    {
        public ReceiptDocumentViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws InvalidCastException for any other view model type.
            ReceiptDocumentView xxx = new ReceiptDocumentView((ReceiptDocumentViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
