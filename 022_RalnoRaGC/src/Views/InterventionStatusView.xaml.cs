/*
 * Lets the user manage a list of intervention statuses in a DevExpress window, passing each UI
 * event to an InterventionStatusViewModel built from the list the caller supplies. The view model
 * is the window's DataContext. On the first grid selection change, the Status column's editor is
 * swapped for a non-editable button editor whose button deletes. A grid double-click edits, the
 * value editor's button or Return saves, and OK closes the window. Afterwards the caller reads the
 * result through ListInterventionStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class InterventionStatusView : DXWindow
    {
        private readonly InterventionStatusViewModel _viewModel;

        /// <summary>
        /// Becomes true once the Status column's editor has been replaced, so later selection
        /// changes do not build and attach a new button editor each time.
        /// </summary>
        private bool _flag;

        /// <summary>
        /// ToList builds a new list on every read, so callers get a snapshot rather than the view
        /// model's own collection.
        /// </summary>
        public List<InterventionStatus> ListInterventionStatus => _viewModel.InterventionStatusList.ToList();

        public InterventionStatusView(List<InterventionStatus> interventionStatuses)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/status.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();
            _viewModel = new InterventionStatusViewModel(interventionStatuses);
            DataContext = _viewModel;
            // Puts the cursor in the value editor, so a status can be typed as soon as the window
            // opens.
            uiInterventionStatusValue.Focus();
        }

        private void gcInterventionStatus_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!_flag)
            {
                // Starts from default text settings, so the mask values copied below still exist
                // when the column has no text editor of its own.
                var settings = new TextEditSettings();
                var columnByFieldName = gcInterventionStatus.Columns.GetColumnByFieldName("Status");
                if (columnByFieldName != null && columnByFieldName.EditSettings != null && columnByFieldName.EditSettings is TextEditSettings)
                {
                    settings = (TextEditSettings)columnByFieldName.EditSettings;
                }
                var item = new ButtonInfo
                {
                    GlyphKind = GlyphKind.Refresh,
                    Content = RalnoRa.Utils.Localization.Language.Translate(35549),
                };
                item.Click += btInfo_Click;
                var buttonEditSettings = new ButtonEditSettings
                {
                    AllowDefaultButton = false,
                    IsTextEditable = false,
                    Mask = settings.Mask,
                    MaskType = settings.MaskType,
                    MaskUseAsDisplayFormat = settings.MaskUseAsDisplayFormat
                };
                buttonEditSettings.Buttons.Add(item);
                // Returns before _flag is set, so a grid without a Status column retries this
                // setup on every selection change.
                if (columnByFieldName == null)
                {
                    return;
                }
                columnByFieldName.EditSettings = buttonEditSettings;
                _flag = true;
            }
        }

        private void btInfo_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Delete();
        }

        private void gcInterventionStatus_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.EditSelectedStatus();
        }

        private void uiInterventionStatusValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveInterventionStatus();
        }

        private void uiInterventionStatusValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return saves, just like the editor's button. Other keys reach the editor unchanged.
            if (e.Key == Key.Return)
            {
                _viewModel.SaveInterventionStatus();
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
