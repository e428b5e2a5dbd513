/*
 * Shows the password selection view modally for a password selection view model. It appends no
 * view to the view manager.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class PasswordSelectionViewFactory : ViewFactory
    {
        public PasswordSelectionViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            throw new NotImplementedException();
        }

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // The namespace qualifier picks the Core view model type; any other type returns
            // without showing anything.
            if (!(viewModel is Core.ViewModel.PasswordSelectionViewModel vm)) return;
            var result = new PasswordSelectionView(vm);
            result.ShowDialog();
        }
    }
}
