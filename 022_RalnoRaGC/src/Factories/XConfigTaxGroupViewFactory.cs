using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Appends the tax groups view; the view model must be a XConfigTaxGroupViewModel.
    /// </summary>
    public class XConfigTaxGroupViewFactory : ViewFactory
    {
        public XConfigTaxGroupViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new XConfigTaxGroupView((XConfigTaxGroupViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
