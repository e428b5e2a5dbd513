/*
 * Creates the taxes code view for an XConfigTaxesCodeViewModel, registers it with the view manager
 * under that view model and returns it. A view model of any other type makes the cast throw.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class XConfigTaxesCodeViewFactory : ViewFactory
    {
        public XConfigTaxesCodeViewFactory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            XConfigTaxesCodeView View = new XConfigTaxesCodeView((XConfigTaxesCodeViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, (IView)View);
            return (IView)View;
        }
    }
}
