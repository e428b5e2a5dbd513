/*
 * Creates the document series view for an XConfigDocumentsSeriesViewModel, registers it with the
 * view manager under that view model and returns it. A view model of any other type makes the cast
 * throw.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class XConfigDocumentsSeriesFacory : ViewFactory
    {
        public XConfigDocumentsSeriesFacory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            XConfigDocumentsSeriesView View = new XConfigDocumentsSeriesView((XConfigDocumentsSeriesViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, (IView)View);
            return (IView)View;
        }
    }
}
