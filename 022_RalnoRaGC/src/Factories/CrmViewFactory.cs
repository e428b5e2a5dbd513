/*
 * Creates a CrmView for a CrmViewModel along two paths: CreateOrAppendView appends it to the
 * ViewManager, while PreloadView passes it to ViewManager.PreloadView. Both paths build a fresh
 * view on every call.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CrmViewFactory : ViewFactory
    {
        public CrmViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The GC.Views prefix is needed because this file imports no views namespace.
            GC.Views.CrmView view = new GC.Views.CrmView((CrmViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

        /// <summary>
        /// This mirrors CreateOrAppendView but hands the view to the manager's preload path instead
        /// of appending it.
        /// </summary>
        public override IView PreloadView(ViewModelBase ViewModel)
        {
            GC.Views.CrmView view = new GC.Views.CrmView((CrmViewModel)ViewModel);
            ViewManager.PreloadView(ViewModel, view);
            return view;

        }
    }
}
