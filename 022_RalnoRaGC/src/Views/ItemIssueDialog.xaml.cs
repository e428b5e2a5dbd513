/*
 * Wraps an item-issue editor control in a tool window that keeps itself centred on the desktop and
 * caps its height to the screen. While open, it forwards key presses to the application's shortcut
 * manager. It closes with a true result only after the control validates and saves.
 */
using DevExpress.Xpf.Core;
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
    /// Interaction logic for ItemIssueDialog.xaml
    /// </summary>
    public partial class ItemIssueDialog : DXWindow
    {
        ItemIssueUC _itemIssueInfo;

        public ItemIssueDialog(RequestItemIssueInfoEventArgs args)
        {
            var dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle() {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png",
                IconPathType = UriKind.Absolute
            });

            var screen = dxToolWindow.GetScreenFrom(this);
            MaxWidth = 1200;
            // Height is capped at 40 below the second value GetScreenFrom returns; width is capped
            // at 1200.
            MaxHeight = screen.Item2 - 40;

            InitializeComponent();

            _itemIssueInfo = new ItemIssueUC(args);

            Grid.SetRow(_itemIssueInfo, 0);
            uiGrid.Children.Add(_itemIssueInfo);

            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing += ItemIssueDialog_Closing;

            this.SizeChanged += ItemIssueDialog_SizeChanged;
        }

        private void ItemIssueDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recentring happens only while the window is shorter than its cap. Horizontal
            // centring uses Width, not ActualWidth: for a work area 1920 wide at Left 0 and a
            // Width of 800, Left becomes 560.
            if (ActualHeight < MaxHeight)
            {
                var desktopWorkingArea = SystemParameters.WorkArea;
                this.Left = (desktopWorkingArea.Width - Width) / 2 + desktopWorkingArea.Left;
                this.Top = (desktopWorkingArea.Height - ActualHeight) / 2 + desktopWorkingArea.Top;
            }
        }

        private void ItemIssueDialog_Closing(object sender, CancelEventArgs e)
        {
            // Both handlers are detached so the shared shortcut manager keeps no reference to this
            // window after it closes.
            this.PreviewKeyDown -= App.ShortcutKeyManager.KeyDownShortcut;
            this.Closing -= ItemIssueDialog_Closing;
        }

        private void uiApllyBt_Click(object sender, RoutedEventArgs e)
        {
            var response = _itemIssueInfo.Validate();
            response.CanShowErrorMessage = true;
            // If validation fails but ErrorList is null or empty, the dialog stays open without
            // showing any message.
            if (response.Success)
            {
                // Setting DialogResult on a window shown with ShowDialog closes it, so Save runs
                // first.
                _itemIssueInfo.Save();
                this.DialogResult = true;
            }
            else if (response.ErrorList != null && response.ErrorList.Count > 0)
                response.ShowErrorMessage(true, false);
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
