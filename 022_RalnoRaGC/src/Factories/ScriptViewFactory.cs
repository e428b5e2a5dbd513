/*
 * Creates a ScriptView for a ScriptViewModel, appends it with its view model to the view manager
 * and returns it; any other view model type makes the cast throw.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class ScriptViewFactory : ViewFactory
    {
        public ScriptViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ScriptView((ScriptViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
