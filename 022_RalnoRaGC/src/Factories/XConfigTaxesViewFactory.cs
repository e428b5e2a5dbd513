using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the taxes view; the view model must be a XConfigTaxesViewModel.
    /// </summary>
    public class XConfigTaxesViewFactory : ViewFactory
    {
        public XConfigTaxesViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new XConfigTaxesView((XConfigTaxesViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
