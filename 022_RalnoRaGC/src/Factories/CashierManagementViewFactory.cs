/*
 * Wraps the given view model in a new CashierManagementView, appends that pair to the ViewManager
 * passed at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CashierManagementViewFactory : ViewFactory
    {
        public CashierManagementViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException when any other view model type is passed; a
            // null reference gets through the cast unchanged.
            CashierManagementView view = new CashierManagementView((CashierManagementViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
