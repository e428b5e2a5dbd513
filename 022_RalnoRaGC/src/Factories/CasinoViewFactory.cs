/*
 * Wraps the given view model in a new CasinoView, appends the pair to the ViewManager supplied at
 * construction, then returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CasinoViewFactory : ViewFactory
    {
        public CasinoViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // A view model of any type other than CasinoViewModel makes this cast throw before
            // anything is appended.
            var view = new CasinoView((CasinoViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
