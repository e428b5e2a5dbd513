/*
 * Builds an EntityContactsView around an EntityContactsViewModel, appends the pair to the
 * ViewManager supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CustomerContactsFactory : ViewFactory
    {
        public CustomerContactsFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The view and view model types are generic entity types, not customer-specific ones;
            // any other view model type makes the cast throw.
            EntityContactsView view = new EntityContactsView((EntityContactsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
