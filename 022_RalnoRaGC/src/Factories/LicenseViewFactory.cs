/*
 * Creates the license view and registers it through RegisterView, which, unlike AppendView, is not
 * given the view model.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class LicenseViewFactory : ViewFactory
    {
        public LicenseViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type.
            LicenseView xxx = new LicenseView((LicenseViewModel)ViewModel);
            ViewManager.RegisterView(xxx);
            return xxx;
        }
    }
}
