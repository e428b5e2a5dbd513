/*
 * Works only as a dialog factory: IsDialog is true, CreateOrAppendView returns null, and
 * ShowDialog opens a SecondScreenConfigurationView for a SecondScreenConfigViewModel.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SecondScreenConfigurationViewFactory : ViewFactory
    {
        public SecondScreenConfigurationViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            return null;
        }

        public override bool IsDialog
        {
            get
            {
                return true;
            }
        }

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // The as cast yields null for any other view model type, so the call then does nothing
            // instead of throwing.
            var vm = viewModel as SecondScreenConfigViewModel;

            if (vm != null)
            {
                var view = new SecondScreenConfigurationView(vm);

                view.ShowDialog();
            }
        }
    }
}
