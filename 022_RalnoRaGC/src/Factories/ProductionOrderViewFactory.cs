/*
 * Creates the production order view for its view model, appends it to the view manager and records
 * a use of that module.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ProductionOrderViewFactory : ViewFactory
    {
        public ProductionOrderViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            ProductionOrderView xxx = new ProductionOrderView((ProductionOrderViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            // Runs after the append, so an entry is written each time a view is created; if the
            // cast throws, nothing is logged.
            RalnoRa.Utils.TorveVoModuleLogger.Write(RalnoRa.Utils.TorveVoModuleLogger.Module.ProductionOrder);
            return xxx;
        }
    }
}
