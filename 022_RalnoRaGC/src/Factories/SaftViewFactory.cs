/*
 * Builds a SaftView for a SaftViewModel and registers it through RegisterView, which, unlike the
 * append path used by the other factories, receives only the view and not the view model.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SaftViewFactory : ViewFactory
    {
        public SaftViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new SaftView((SaftViewModel)ViewModel);
            ViewManager.RegisterView(view);

            return view;
        }
    }
}
