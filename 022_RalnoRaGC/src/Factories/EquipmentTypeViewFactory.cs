/*
 * Builds an EquipmentTypeView for an EquipmentTypeViewModel, appends the pair to the view manager
 * and returns the view; passing any other view model type makes the cast throw.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class EquipmentTypeViewFactory : ViewFactory
    {
        public EquipmentTypeViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new EquipmentTypeView((EquipmentTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
