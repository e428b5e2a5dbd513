/*
 * Creates a generic view for any view model, appends it to the view manager under that view model
 * and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class GenericViewFactory : ViewFactory
    {
        public GenericViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // No cast here, so every view model type is accepted.
            GenericView xxx = new GenericView(ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
