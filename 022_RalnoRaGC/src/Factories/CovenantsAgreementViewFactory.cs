/*
 * Wraps the given view model in a new CovenantsAgreementView, appends the pair to the ViewManager
 * supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CovenantsAgreementViewFactory : ViewFactory
    {
        public CovenantsAgreementViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any view model not of type
            // CovenantsAgreementViewModel, before any append happens.
            CovenantsAgreementView view = new CovenantsAgreementView((CovenantsAgreementViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
