/*
 * Creates the offline configuration view and registers it through RegisterView, which is not given
 * the view model, unlike AppendView.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class OfflineConfigurationViewFactory : ViewFactory
    {
        public OfflineConfigurationViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type.
            OfflineConfigurationView xxx = new OfflineConfigurationView((OfflineConfigurationViewModel)ViewModel);
            ViewManager.RegisterView(xxx);
            return xxx;
        }
    }
}
