/*
 * Builds an EntityReportView around a ReportViewModel with false as its second argument and
 * returns it without calling the ViewManager.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class EntityReportViewFactory : ViewFactory
    {
        public EntityReportViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type.
            var view = new EntityReportView((ReportViewModel)ViewModel, false);
            return view;
        }
    }
}
