/*
 * Creates the GDPR manager view for a GDPR manager view model, appends it to the view manager and
 * returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class GDPRManagerViewFactory : ViewFactory
    {
        public GDPRManagerViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type, so nothing is appended then.
            GDPRManagerView xxx = new GDPRManagerView((GDPRManagerViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}   
