/*
 * Builds a ServiceOrderView for a ServiceOrderViewModel and appends it to the view manager, then
 * writes a ServiceOrder module entry through TorveVoModuleLogger, so each view created here logs
 * one entry.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.Utils;

namespace RalnoRa.GC.Factories
{
    public class ServiceOrderViewFactory : ViewFactory
    {
        public ServiceOrderViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ServiceOrderView((ServiceOrderViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ServiceOrder);
            return view;
        }
    }
}
