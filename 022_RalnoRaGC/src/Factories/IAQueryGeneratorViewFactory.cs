/*
 * Opens the query generator view as a modal dialog for an IAQueryGeneratorViewModel. The factory
 * reports itself as a dialog and appends no view.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class IAQueryGeneratorViewFactory : ViewFactory
    {
        public IAQueryGeneratorViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            throw new NotImplementedException();
        }

        public override bool IsDialog => true;

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // A view model of another type makes this a no-op instead of an error.
            if (viewModel is IAQueryGeneratorViewModel vm)
            {
                var view = new IAQueryGeneratorView(vm);
                view.ShowDialog();
            }
        }
    }
}
