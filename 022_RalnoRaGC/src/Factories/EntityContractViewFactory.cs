/*
 * Wraps an EntityContractViewModel in a new EntityContractView, appends both to the view manager
 * and returns the view; the explicit cast throws for any other view model type.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class EntityContractViewFactory : ViewFactory
    {
        public EntityContractViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new EntityContractView((EntityContractViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
