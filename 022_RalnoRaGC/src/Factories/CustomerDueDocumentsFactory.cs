/*
 * Builds a CustomerMailingView around a CustomerMailingViewModel and returns it after registering
 * the view alone with the ViewManager.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CustomerDueDocumentsFactory : ViewFactory
    {
        public CustomerDueDocumentsFactory(IViewManager manager)
            : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            CustomerMailingView view = new CustomerMailingView((CustomerMailingViewModel)ViewModel);
            // RegisterView receives only the view, unlike AppendView in the sibling factories,
            // which also takes the view model.
            ViewManager.RegisterView(view);
            return view;
        }
    }
}
