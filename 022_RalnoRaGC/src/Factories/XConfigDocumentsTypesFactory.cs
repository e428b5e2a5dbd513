/*
 * Creates the document types view for an XConfigDocumentsTypesViewModel, registers it with the
 * view manager and returns it. The class is visible only inside its assembly, and any other view
 * model type makes the cast throw.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    internal class XConfigDocumentsTypesFactory : ViewFactory
    {
        public XConfigDocumentsTypesFactory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            XConfigDocumentsTypesView View = new XConfigDocumentsTypesView((XConfigDocumentsTypesViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, (IView)View);
            return (IView)View;
        }
    }
}
