/*
 * Shows a caller-supplied list of extra PosCommand entries in a tool window bound to itself, and
 * closes on Escape or on any button wired to Button_Click.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// Interaction logic for XDRetailOthersCommandsView.xaml
    /// </summary>
    public partial class XDRetailOthersCommandsView : DXWindow
    {
        #region Members

        private List<PosCommand> _otherOptions;

        #endregion

        #region Constructors

        public XDRetailOthersCommandsView(List<PosCommand> otherOptions)
        {
            DXToolWindow dxWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/slide-gear.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();
            // The list is stored after InitializeComponent but before DataContext is set, so
            // bindings first evaluate with OtherOptions already filled.
            _otherOptions = otherOptions;
            DataContext = this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises no change notification, so replacing the list after construction does
        /// not refresh bindings.
        /// </summary>
        public List<PosCommand> OtherOptions
        {
            get { return _otherOptions; }
            set { _otherOptions = value; }
        }

        #endregion

        /// <summary>
        /// Uses the tunnelling preview event, so Escape closes the window whichever child has
        /// focus.
        /// </summary>
        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
