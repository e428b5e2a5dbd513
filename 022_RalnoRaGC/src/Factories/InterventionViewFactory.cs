/*
 * Two factories for interventions. The main factory builds an InterventionMainView, appends it to
 * the view manager and returns it; the dialog factory wraps an InterventionViewModel in dialog
 * arguments and shows the resulting view with ShowDialog.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class InterventionMainViewFactory : ViewFactory
    {
        public InterventionMainViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new InterventionMainView((InterventionMainViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }

    public class InterventionDialogViewFactory : ViewFactory
    {
        public InterventionDialogViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new InterventionDialogView(new InterventionDialogViewArguments((InterventionViewModel)ViewModel));
            view.ShowDialog();

            // Returns null once ShowDialog returns, so callers receive no view and the dialog is
            // never appended to the view manager.
            return null;
        }
    }
}
