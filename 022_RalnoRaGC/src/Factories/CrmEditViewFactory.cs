/*
 * Wraps the given view model in a new CrmEditView, appends the pair to the ViewManager supplied at
 * construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CrmEditViewFactory : ViewFactory
    {
        public CrmEditViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type, so the append
            // step is skipped.
            CrmEditView view = new CrmEditView((CrmEditViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

    }
}
