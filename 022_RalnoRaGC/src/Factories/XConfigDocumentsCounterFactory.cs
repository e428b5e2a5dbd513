/*
 * Creates the document counters view for an XConfigDocumentsCountersViewModel, registers it with
 * the view manager under that view model and returns it. A view model of any other type makes the
 * cast throw.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class XConfigDocumentsCounterFactory : ViewFactory
    {
        public XConfigDocumentsCounterFactory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            XConfigDocumentsCountersView View = new XConfigDocumentsCountersView((XConfigDocumentsCountersViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, (IView)View);
            return (IView)View;
        }
    }
}
