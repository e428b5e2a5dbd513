/*
 * Creates a TreasuryConfigView for a TreasuryConfigViewModel, appends the pair to the view manager
 * and returns the view; other view model types make the explicit cast throw.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class TreasuryConfigViewFactory : ViewFactory
    {
        public TreasuryConfigViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new TreasuryConfigView((TreasuryConfigViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
