/*
 * Hosts a batch information control in a dialog with apply, cancel and optional auto-fill buttons.
 * The dialog's height is capped by the screen size, and it re-centres itself when its size
 * changes. Apply validates and saves through the hosted control. A global shortcut handler is
 * attached while the dialog is open and removed when it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.UserControls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BatchInfoDialog.xaml
    /// </summary>
    public partial class BatchInfoDialog : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields
        private BatchInfoUC batchInfo = null;
        /// <summary>
        /// Set by AutoFill so that the next size change re-centres the window even when it has
        /// reached its maximum height.
        /// </summary>
        private bool _isAutoFill = false;
        #endregion

        public BatchInfoDialog(ItemBatchInfoEventArgs args)
        {
            DXToolWindow dxToolWindow = new DXToolWindow(this,
                    new DXToolWindowStyle()
                    {
                        IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png",
                        IconPathType = UriKind.Absolute
                    });
            var screenSize = dxToolWindow.GetScreenFrom(this);
            this.MaxWidth = 1200;
            // The height is capped at the second value returned for this window's screen, less 40,
            // so the dialog stays inside the screen.
            this.MaxHeight = screenSize.Item2 - 40;

            this.InitializeComponent();
            if (!args.AllowSugestion)
            {
                // Auto-fill is offered only when the arguments allow suggestions.
                uiAutoFill.Visibility = Visibility.Collapsed;
            }
            batchInfo = new BatchInfoUC(args);
            // The control is placed in the first row of the grid, above the rows defined in the
            // XAML.
            Grid.SetRow(batchInfo, 0);
            this.uiGrid.Children.Add(batchInfo);
            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing += BatchInfoDialog_Closing;
            this.SizeChanged += BatchInfoDialog_SizeChanged;
        }

        private void BatchInfoDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-centres within the work area; for example, a work area 1920 wide starting at 0
            // with a width of 1200 gives Left = 360. Clearing the flag means one AutoFill causes
            // at most one forced re-centre.
            if(this.ActualHeight < this.MaxHeight || this._isAutoFill)
            {
                var workingArea = System.Windows.SystemParameters.WorkArea;
                this.Left = (workingArea.Width - this.Width) / 2 + workingArea.Left;
                this.Top = (workingArea.Height - this.ActualHeight) / 2 + workingArea.Top;
                this._isAutoFill = false;
            }
        }

        private void BatchInfoDialog_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the shortcut handler that was added to the shared App.ShortcutKeyManager,
            // and then this handler itself.
            this.PreviewKeyDown -= App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing -= BatchInfoDialog_Closing;
        }

        private void uiApllyBt_Click(object sender, RoutedEventArgs e)
        {
            FunctionResponse response = batchInfo.Validate();
            response.CanShowErrorMessage = true;
            if (response.Success)
            {
                batchInfo.Save();
                // Setting DialogResult closes a window that was shown as a dialog; Save runs first
                // so the data is stored before the caller gets true.
                this.DialogResult = true;
                return;
            }
            // A failed validation with no listed errors leaves the dialog open without a message.
            if(response.ErrorList != null && response.ErrorList.Count > 0)
            {
                response.ShowErrorMessage();
            }
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void AutoFill(object sender, RoutedEventArgs e)
        {
            this.batchInfo.AutoFill();
            this._isAutoFill = true;
        }
    }
}
