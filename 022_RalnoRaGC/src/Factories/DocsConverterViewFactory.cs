/*
 * Wraps a DocsConverterViewModel in a new DocsConverterView, appends the pair to the ViewManager,
 * and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DocsConverterViewFactory<T> : ViewFactory where T : Entities.ItemTransactionDocument
    {
        public DocsConverterViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The type parameter T takes no part in building the view; the cast throws for any
            // other view model type.
            DocsConverterView view = new DocsConverterView((DocsConverterViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

    }
}
