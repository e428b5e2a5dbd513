/*
 * Creates an EntityContractGroupView from an EntityContractGroupViewModel, appends the view
 * together with its view model to the view manager and returns it; other view model types fail at
 * the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class EntityContractGroupViewFactory : ViewFactory
    {
        public EntityContractGroupViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new EntityContractGroupView((EntityContractGroupViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
