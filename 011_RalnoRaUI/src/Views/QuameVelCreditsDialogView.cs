/*
 * A modal DevExpress window that applies tool-window styling with its icon before loading its
 * XAML. Its confirm button ends the dialog with a true result, which ShowDialog hands back to the
 * caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.UI.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para RalnoRa.UI.Views.QuameVelCreditsDialogView.xaml
    /// </summary>
    public partial class QuameVelCreditsDialogView : DXWindow
    {
       
        public QuameVelCreditsDialogView()
        {
            // The icon is an absolute pack URI into the resources assembly, so IconPathType is set
            // to UriKind.Absolute to match.
            DXToolWindow dx = new DXToolWindow(this, new DXToolWindowStyle(){
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/phone_money.png", IconPathType = UriKind.Absolute});
                
            InitializeComponent();

            
        }

        private void uiConfirmBt_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = true;
        }
    }
}
