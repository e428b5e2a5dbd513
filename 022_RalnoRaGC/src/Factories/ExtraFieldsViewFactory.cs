/*
 * Builds the extra fields view for an extra fields view model. Creating a view appends it to the
 * view manager, while preloading only builds it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class ExtraFieldsViewFactory : ViewFactory
    {
        public ExtraFieldsViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // A hard cast, so any other view model type throws InvalidCastException here.
            ExtraFieldsView xxx = new ExtraFieldsView((ExtraFieldsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }

        public override IView PreloadView(ViewModelBase ViewModel)
        {
            // The view manager is not called here, so it is not told of the preloaded view.
            return new ExtraFieldsView((ExtraFieldsViewModel)ViewModel);
        }
    }
}
