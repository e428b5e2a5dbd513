/*
 * A dialog for editing payment-type counts, bound to the PaymentTypeCountViewModel the caller
 * passes in. OK pushes the edited values into that view model according to its payment-type group
 * and closes with true. Cancel closes with false and pushes nothing.
 */
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Core;
using System;
using System.Windows.Controls;
using DevExpress.XtraPrinting;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentTypeCountView.xaml
    /// </summary>
    public partial class PaymentTypeCountView : DXWindow
    {
        RalnoRa.ViewModel.PaymentTypeCountViewModel _viewModel;
        RalnoRa.GC.Utils.DXToolWindow dXTool = null;
        public PaymentTypeCountView(RalnoRa.ViewModel.PaymentTypeCountViewModel viewModel)
        {
            // The tool-window wrapper is created before InitializeComponent, and the reference is
            // kept in a field for the life of the window.
            dXTool = new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            _viewModel = viewModel;
            // The data context is assigned after the XAML is loaded, so bindings resolve against
            // the view model once it is set.
            this.DataContext = _viewModel;

        }


        /// <summary>
        /// The Cash group updates currency values, and every other group goes through the
        /// card/other update. Either way the dialog then closes with true.
        /// </summary>
        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
             if (_viewModel.PaymentTypeGroup == RalnoRa.Utils.PaymentTypeGroup.Cash)
             {
                _viewModel.UpdateCurrencyValues();
             } else
             {
                _viewModel.UpdateCardOtherValues();
             }
             
             this.DialogResult = true;
             
        }



        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return false.
            this.DialogResult = false;
        }

    }
}
