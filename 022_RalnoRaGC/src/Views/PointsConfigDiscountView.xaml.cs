/*
 * Runs a tool window for configuring points discounts, and creates its own
 * PointsConfigDiscountViewModel as the DataContext. Enter moves through the fields by a two-stage
 * handshake. The value box's PreviewKeyDown saves the entry and clears _doFocusNext, so the
 * window's KeyDown for that same key press does not also move focus. The first change of grid
 * selection swaps the Value column's editor for a read-only button editor, whose info button calls
 * the view model's Delete.
 */
namespace RalnoRa.GC.Views
{
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.Grid;
    using System.Windows;
    using System.Windows.Input;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using static RalnoRa.Utils.Localization;
    using Key = System.Windows.Input.Key;

    /// <summary>
    /// Lógica de interacción para PointsConfigDiscountView.xaml
    /// </summary>
    public partial class PointsConfigDiscountView
    {
        /// <summary>
        /// The view creates this view model and owns it, and it serves as the DataContext for the
        /// view's whole lifetime.
        /// </summary>
        private PointsConfigDiscountViewModel _viewModel = new PointsConfigDiscountViewModel();
        /// <summary>
        /// Set once the Value column's editor has been replaced, so later selection changes keep
        /// that editor instead of building another one.
        /// </summary>
        private bool _flag = false;

        public PointsConfigDiscountView()
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/coupon.png", IconPathType = System.UriKind.Absolute });

            this.InitializeComponent();
            this.DataContext = this._viewModel;

            this.uiPointsValue.Focus();
        }

        /// <summary>
        /// Handles the info button placed in the Value column. Which configuration gets deleted is
        /// left to the view model.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.Delete();
        }

        private void gcPointsDiscount_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!_flag)
            {
                DevExpress.Xpf.Editors.Settings.TextEditSettings textEdit = new TextEditSettings();

                // If the Value column already uses TextEditSettings, its mask settings are copied
                // so the new button editor formats values the same way. Otherwise the defaults of
                // a fresh TextEditSettings are used.
                var mask = this.gcPointsDiscount.Columns.GetColumnByFieldName("Value");

                if (mask != null && mask.EditSettings != null && mask.EditSettings is TextEditSettings)
                {
                    textEdit = (TextEditSettings)mask.EditSettings;
                }

                ButtonInfo buttonInfo = new ButtonInfo();
                buttonInfo.GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Info;
                buttonInfo.Content = RalnoRa.Utils.Localization.Language.Translate(36056);
                buttonInfo.Click += new RoutedEventHandler(btInfo_Click);

                // The editor has no default button and no text editing, so the cell shows the
                // formatted value and offers only the info button.
                ButtonEditSettings Editor = new ButtonEditSettings();
                Editor.AllowDefaultButton = false;
                Editor.IsTextEditable = false;
                Editor.Mask = textEdit.Mask;
                Editor.MaskType = textEdit.MaskType;
                Editor.MaskUseAsDisplayFormat = textEdit.MaskUseAsDisplayFormat;
                Editor.Buttons.Add(buttonInfo);
                mask.EditSettings = Editor;

                _flag = true;
            }
        }

        /// <summary>
        /// The value box's Enter handler clears this flag so that the window skips one focus move.
        /// Every KeyDown resets it to true, so only that single key press is affected.
        /// </summary>
        private bool _doFocusNext = true;

        private void DXWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return && _doFocusNext)
                RalnoRa.GC.Utils.Utils.FocusNext();

            _doFocusNext = true;
        }

        /// <summary>
        /// This PreviewKeyDown runs before the window's bubbling KeyDown for the same Enter. When
        /// the save succeeds, focus returns to the points field, ready for the next entry.
        /// </summary>
        private void uiValueValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (_viewModel.SaveConfigDiscount())
                    uiPointsValue.Focus();

                _doFocusNext = false;
            }
        }

        /// <summary>
        /// Copies the selected row's Points into the view model's Points property. Nothing happens
        /// when no row is selected.
        /// </summary>
        private void gcPointsDiscount_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_viewModel.SelectedRowConfigDiscount != null)
                _viewModel.Points = _viewModel.SelectedRowConfigDiscount.Points;
        }
    }
}
