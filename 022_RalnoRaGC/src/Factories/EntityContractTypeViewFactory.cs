/*
 * Creates an EntityContractTypeView for an EntityContractTypeViewModel, appends it with its view
 * model to the view manager and returns it; a view model of another type throws at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class EntityContractTypeViewFactory : ViewFactory
    {
        public EntityContractTypeViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new EntityContractTypeView((EntityContractTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
