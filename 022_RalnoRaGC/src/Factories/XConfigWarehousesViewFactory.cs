using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the warehouses view; the view model must be a XConfigWarehousesViewModel.
    /// </summary>
    public class XConfigWarehousesViewFactory : ViewFactory
    {
        public XConfigWarehousesViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new XConfigWarehousesView((XConfigWarehousesViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
