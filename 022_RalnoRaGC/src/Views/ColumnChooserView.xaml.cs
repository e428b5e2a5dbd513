/*
 * Provides a column chooser panel with two grids. The constructor that takes arguments sets the
 * view model, fixes the size at 800 by 400, and shows itself inside a generic dialog. That
 * dialog's two callbacks write true or false into e.Handle and then close it. Move buttons
 * delegate to the view model, and after reordering the visible list grid is refreshed. Cells of
 * the Editable and EnterKeyFocusable columns cannot be edited for read-only columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// http://documentation.devexpress.com/#WPF/CustomDocument9639
    /// </summary>
    public partial class ColumnChooserView : UserControl
    {
        private ColumnChooserViewModel _viewModel;

        #region Ctor

        public ColumnChooserView()
        {
            InitializeComponent();
            this.tableView.UseLightweightTemplates = UseLightweightTemplates.None;
            this.tableView2.UseLightweightTemplates = UseLightweightTemplates.None;
        }

        public ColumnChooserView(ColumnChooserViewModelArgs e) : this()
        {
            this.ViewModel = e.ViewModel;
            this.Width = 800;
            this.Height = 400;
            // The first callback records acceptance (Handle true) and the second records refusal
            // (Handle false); the caller reads the outcome from the same args object it passed in.
            var genericDialog = new GenericDialogView(this, RalnoRa.Utils.Localization.Language.Translate(35566),
                                delegate(DevExpress.Xpf.Core.DXWindow dialog)
                                {
                                    e.Handle = true;
                                    dialog.Close();
                                },
                                delegate(DevExpress.Xpf.Core.DXWindow dialog)
                                {
                                    e.Handle = false;
                                    dialog.Close();
                                }, null, true, false);
            genericDialog.ResizeMode = ResizeMode.NoResize;
            genericDialog.Show();
        }

        #endregion

        #region Methods

        public ColumnChooserViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // Assigning the property also replaces the DataContext, so every binding in the
                // panel follows the new view model.
                this.DataContext = _viewModel;
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveColumnUp();
            // The reorder happens in the view model, and the visible list is refreshed afterwards
            // so the grid shows the new order; the visibility moves do no refresh here.
            this.VisibleColumnList.RefreshData();
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MoveColumnDown();
            this.VisibleColumnList.RefreshData();
        }

        private void MoveRight_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetVisible();
        }

        private void MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SetHidden();
        }

        private void TableView_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            // Columns are matched by field name text, and editing of every other column is left
            // allowed.
            if (e.Column.FieldName == "Editable")
            {
                // Enable/disable the state column's cell editor 
                e.Cancel = (e.Row as RalnoRa.Framework.Column).ReadOnly;
            }
            else if (e.Column.FieldName == "EnterKeyFocusable")
            {
                e.Cancel = (e.Row as RalnoRa.Framework.Column).ReadOnly;
            }
        }

        #endregion
    }
}
