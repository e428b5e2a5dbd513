/*
 * Creates the manual checking account view for its view model, appends it to the view manager
 * under that view model and returns the view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ManualCheckingAccountViewFactory : ViewFactory
    {
        public ManualCheckingAccountViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws InvalidCastException for any other view model type.
            ManualCheckingAccountView xxx = new ManualCheckingAccountView((ManualCheckingAccountViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
