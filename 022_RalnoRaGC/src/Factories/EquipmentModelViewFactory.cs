/*
 * Builds an EquipmentModelView for an EquipmentModelViewModel, appends it with its view model to
 * the view manager and returns it; a view model of another type throws at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class EquipmentModelViewFactory : ViewFactory
    {
        public EquipmentModelViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new EquipmentModelView((EquipmentModelViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
