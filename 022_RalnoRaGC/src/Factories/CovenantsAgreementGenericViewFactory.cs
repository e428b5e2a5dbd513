/*
 * Wraps the given view model in a new CovenantsAgreementGenericView, appends the pair to the
 * ViewManager supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CovenantsAgreementGenericViewFactory : ViewFactory
    {
        public CovenantsAgreementGenericViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any view model not of type
            // CovenantsAgreementGenericViewModel, before any append happens.
            CovenantsAgreementGenericView view = new CovenantsAgreementGenericView((CovenantsAgreementGenericViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
