/*
 * Edits address types in a grid bound to AddressTypeViewModel. The description editor's button
 * adds an entry through the view model. A Minus button inside the Description column's cells
 * deletes through the view model. That button is installed on the first selection change, and
 * _flag makes sure this happens only once.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Entities;
using System;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Utils;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{

    public partial class AddressTypeView
    {
        AddressTypeViewModel _viewModel = new AddressTypeViewModel();
        /// <summary>
        /// Set to true once the delete button has been installed. Without it, each selection change
        /// would build new edit settings and attach another Click handler.
        /// </summary>
        bool _flag = false;

        public AddressTypeView()
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            { 
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/address_book-gear.png", 
                IconPathType = System.UriKind.Absolute
            });

            InitializeComponent();
            DataContext = _viewModel;

            uiDescriptionValue.Focus();
        }

        /// <summary>
        /// Delete is called with no arguments, so the view model decides which entry to remove.
        /// </summary>
        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Delete();
        }

        private void uiDescriptionValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Add();
        }

        private void gcAddressType_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!_flag)
            {
                ButtonInfo btInfo = new ButtonInfo
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Minus,
                    Content = RalnoRa.Utils.Localization.Language.Translate(28)
                };
                btInfo.Click += new RoutedEventHandler(btInfo_Click);
                ButtonEditSettings buttonSettings = new ButtonEditSettings()
                {
                    AllowDefaultButton = false,
                    IsTextEditable = false
                };
                buttonSettings.Buttons.Add(btInfo);
                var col = gcAddressType.Columns.GetColumnByFieldName("Description");
                // If the grid has no "Description" column, nothing is attached. _flag is still
                // set, so the install is not tried again.
                if (col != null) { col.EditSettings = buttonSettings; }
                _flag = true;
            }
        }

    }
}
