/*
 * Builds a CRMWebView around a given CRMWebViewModel and registers the pair with the view manager
 * before returning the view.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Views
{
    public class CRMWebViewFactory : ViewFactory
    {
        public CRMWebViewFactory(IViewManager manager)
            : base(manager)
        { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException when the supplied view model is not a
            // CRMWebViewModel.
            CRMWebView view = new CRMWebView((CRMWebViewModel)ViewModel);
            this.ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
