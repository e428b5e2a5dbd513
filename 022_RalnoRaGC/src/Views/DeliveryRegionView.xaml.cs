/*
 * Edits delivery regions through a DeliveryRegionViewModel bound as DataContext. On the grid's
 * first selection change, the "Value" column gets a non-editable button editor whose button calls
 * the view model's Delete. The _flag field makes that setup run once per window.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{

    public partial class DeliveryRegionView
    {
        /// <summary>
        /// Set after the first selection change so the column editor is built only once.
        /// </summary>
        private bool _flag;
        private DeliveryRegionViewModel _viewModel = new DeliveryRegionViewModel();

        public DeliveryRegionView()
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/address_book-gear.png",
                IconPathType = System.UriKind.Absolute
            });
            InitializeComponent();
            DataContext = _viewModel;
            // Focus is set after InitializeComponent because the named element exists only once
            // the XAML has loaded.
            uiDescriptionValue.Focus();

        }

        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            // Deletion itself is left to the view model; the view passes no selected item.
            this._viewModel.Delete();
        }

        private void gcDeliveryRegion_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!_flag)
            {
                var CommandButton = new ButtonInfo();
                CommandButton.GlyphKind = GlyphKind.Apply;
                CommandButton.Content = RalnoRa.Utils.Localization.Language.Translate(28);
                CommandButton.Click += btInfo_Click;
                ButtonEditSettings settings = new ButtonEditSettings();

                settings.AllowDefaultButton = false;
                // Text entry is turned off so the cell acts only as a host for the button.
                settings.IsTextEditable = false;
                settings.Buttons.Add(CommandButton);

                GridColumn column = gcDeliveryRegion.Columns.GetColumnByFieldName("Value");

                if (column != null)
                {
                    column.EditSettings = settings;
                }

                // Set even when the "Value" column was not found, so a missing column is never
                // looked up again.
                _flag = true;
            }
        }
    }
}
