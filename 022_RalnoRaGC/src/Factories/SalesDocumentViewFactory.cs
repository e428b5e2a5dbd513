/*
 * Builds a SalesDocumentView for a SalesDocumentViewModel on two paths: CreateOrAppendView appends
 * it to the view manager, while PreloadView hands it to the manager's PreloadView instead, and
 * both return the view.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SalesDocumentViewFactory : ViewFactory
    {
        public SalesDocumentViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new SalesDocumentView((SalesDocumentViewModel)ViewModel);     
            ViewManager.AppendView(ViewModel, view);

            return view;
        }

        /// <summary>
        /// Constructs a fresh view on every call; it does not reuse a view built earlier by
        /// CreateOrAppendView.
        /// </summary>
        public override IView PreloadView(ViewModelBase ViewModel)
        {
            var view = new SalesDocumentView((SalesDocumentViewModel)ViewModel);
            ViewManager.PreloadView(ViewModel, view);

            return view;
        }
    }
}
