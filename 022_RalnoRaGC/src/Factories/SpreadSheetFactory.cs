/*
 * Builds a SpreadSheetView for a SpreadSheetViewModel, typed as IView, appends it with its view
 * model to the view manager and returns it; other view model types throw at the cast.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.Spreadsheet;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class SpreadSheetFactory : ViewFactory
    {
        public SpreadSheetFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            IView view = new SpreadSheetView((SpreadSheetViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
