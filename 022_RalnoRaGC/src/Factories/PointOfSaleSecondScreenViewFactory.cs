/*
 * Opens the point-of-sale second screen view for a second screen view model. The factory reports
 * itself as a dialog and appends no view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.POS;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class PointOfSaleSecondScreenViewFactory : ViewFactory
    {
        public PointOfSaleSecondScreenViewFactory(IViewManager viewManager)
            : base(viewManager) { }

        public override IView CreateOrAppendView(ViewModelBase viewModel)
        {
            throw new NotImplementedException();
        }

        public override bool IsDialog { get { return true; } }

        public override void ShowDialog(ViewModelBase viewModel)
        {
            // Other view model types return without opening anything.
            if (!(viewModel is SecondScreenViewModel vm)) return;
            var view = new PointOfSaleSecondScreenView(vm);
            // Calls Show rather than ShowDialog, unlike the other dialog factories in this folder.
            view.Show();
        }
    }
}
