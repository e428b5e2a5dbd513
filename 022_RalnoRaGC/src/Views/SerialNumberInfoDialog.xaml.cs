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
    /// The serial numbers of a document's lines (one per unit), asked for before the document is saved.
    /// </summary>
    public partial class SerialNumberInfoDialog : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields
        private SerialNumberInfoUC serialNumberInfo = null;
        private bool _isAutoFill = false;
        #endregion

        public SerialNumberInfoDialog(ItemSerialNumberInfoEventArgs args)
        {
            DXToolWindow dxToolWindow = new DXToolWindow(this,
                    new DXToolWindowStyle()
                    {
                        IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/barcode.png",
                        IconPathType = UriKind.Absolute
                    });
            // Screen size is read before the layout is built so that MaxHeight leaves a 40-unit
            // margin below the screen height.
            var screenSize = dxToolWindow.GetScreenFrom(this);
            this.MaxWidth = 1200;
            this.MaxHeight = screenSize.Item2 - 40;

            this.InitializeComponent();
            // Serial numbers can only be filled in when they are asked for an edit.
            if (!args.AllowEdit)
            {
                uiAutoFill.Visibility = Visibility.Collapsed;
            }
            serialNumberInfo = new SerialNumberInfoUC(args);
            Grid.SetRow(serialNumberInfo, 0);
            this.uiGrid.Children.Add(serialNumberInfo);
            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing += SerialNumberInfoDialog_Closing;
            this.SizeChanged += SerialNumberInfoDialog_SizeChanged;
        }

        /// <summary>
        /// Re-centres the dialog in the work area while it is shorter than its maximum height, or
        /// once right after an auto-fill.
        /// </summary>
        private void SerialNumberInfoDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(this.ActualHeight < this.MaxHeight || this._isAutoFill)
            {
                var workingArea = System.Windows.SystemParameters.WorkArea;
                this.Left = (workingArea.Width - this.Width) / 2 + workingArea.Left;
                this.Top = (workingArea.Height - this.ActualHeight) / 2 + workingArea.Top;
                // The auto-fill flag is cleared here so that only the first resize after an
                // auto-fill forces re-centring.
                this._isAutoFill = false;
            }
        }

        private void SerialNumberInfoDialog_Closing(object sender, CancelEventArgs e)
        {
            // The shortcut handler is detached on closing because it lives on the app-wide
            // ShortcutKeyManager.
            this.PreviewKeyDown -= App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing -= SerialNumberInfoDialog_Closing;
        }

        private void uiApllyBt_Click(object sender, RoutedEventArgs e)
        {
            FunctionResponse response = serialNumberInfo.Validate();
            // Errors are shown only when the response actually lists some; a failure with no
            // listed errors closes nothing and stays silent.
            response.CanShowErrorMessage = true;
            if (response.Success)
            {
                serialNumberInfo.Save();
                // Setting DialogResult closes the dialog, so no explicit Close call is needed.
                this.DialogResult = true;
                return;
            }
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
            this.serialNumberInfo.AutoFill();
            this._isAutoFill = true;
        }
    }
}
