/*
 * Hosts the window for managing filter rules for one entity type and document type. The
 * constructor builds the view model and fills the filter editor with one column per entity column.
 * It then loads the slide storyboards and may hook a right-click spy action. The toolbar and
 * button handlers call the view model's NewRule, EditRule, Delete, ValidateRule and Save. They
 * play the forward or undo storyboard to switch between the rule list and the rule editor.
 */
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalnoRa.Framework;
using Framework = RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for FilterRulesManagerView.xaml
    /// </summary>
    public partial class FilterRulesManagerView : DXWindow
    {
        /// <summary>
        /// Storyboards read from window resources in the constructor; the handlers below start them
        /// to slide between the list and the editor.
        /// </summary>
        private Storyboard navigationFrameAnimationRun;
        private Storyboard navigationFrameUndoAnimationRun;
        private Storyboard NavigationFramePermissionsRun;
        private Storyboard NavigationFramePermissionsUndoRun;
        private FilterRulesManagerViewModel _viewModel;

        public FilterRulesManagerView(Type entityType, Entities.EDocumentType docType)

        {

            
            // Only SAIDA and OS_COLABORADOR document types get a built window; any other type
            // calls Close before InitializeComponent, so no view model or filter columns are set.
            if (docType == Entities.EDocumentType.SAIDA || docType == Entities.EDocumentType.OS_COLABORADOR)
            {
                DXToolWindow window = new DXToolWindow(this, new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/notepad_open-warn.png",
                    IconPathType = UriKind.Absolute
                });
                InitializeComponent();
                _viewModel = new FilterRulesManagerViewModel(entityType, docType);
                DataContext = _viewModel;
                var columns = new List<Framework.Column>();
                columns.AddRange(entityType.GetColumns());

                var list = new List<FilterColumn>();
                // For each column, the converter first tries the column's cell template attribute.
                // If that yields null or anything that is not BaseEditSettings, the "as" cast
                // gives null and settings are chosen from the property type instead.
                var conv = new CellTemplateAtributeToColumnEditSettings();
                foreach (var column in columns)
                {
                    var columnType = column.PropertyType;
                    var settings = conv.Convert(column.CellTemplateAttribute) as BaseEditSettings;

                    if (settings == null)
                    {
                        settings = conv.GetEditSettingsByPropertyType(columnType);
                    }
                    
                    // Field name, caption, type and editor settings together let the filter editor
                    // offer each entity property as a criterion with a matching value editor.
                    list.Add(new FilterColumn { FieldName = column.FieldName, ColumnCaption = column.FieldCaption, ColumnType = columnType, EditSettings = settings });
                }

                filterControl.FilterColumns = list;

                navigationFrameAnimationRun = (DXWindow.Resources["NavigationFrame"] as Storyboard);
                navigationFrameUndoAnimationRun = (DXWindow.Resources["NavigationFrameUndo"] as Storyboard);
                NavigationFramePermissionsRun = (DXWindow.Resources["NavigationFramePermissions"] as Storyboard);
                NavigationFramePermissionsUndoRun = (DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard);

                // Runs after InitializeComponent and the view model setup, so the window exists
                // when the right-click handler is attached.
                VerifySpyPlugin();
                return;
            }
            this.Close();

        }
        private void VerifySpyPlugin()
        {
            // Reads the .config file belonging to the executing assembly, not necessarily the
            // application's default configuration.
            var configFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            var spyEnable = false;
            try
            {
                if (configFile.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = Convert.ToBoolean(configFile.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                // Any failure while reading or converting "Spy Enable" leaves the feature off.
                spyEnable = false;
            }
            if (spyEnable)
            {
                // This relative path resolves against the process's current directory. The handler
                // is attached only when the setting is true and the DLL exists there.
                if (File.Exists($"plugins{Path.DirectorySeparatorChar}RalnoRa.Localize.Custom.dll"))
                {                    
                    // Assumes the main window's DataContext is a MainWindowViewModel; each right
                    // click forwards to its SpyEvent.
                    this.MouseRightButtonDown += delegate
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }

        #region Binds

        private void listItemDoubleClick(object sender, RoutedEventArgs e)
        {
            // Reuses the edit handler, which ignores its arguments, so a double-click behaves like
            // the Edit button, including the null-selection check.
            editRule_ItemClick(null, null);
        }

        private void newRule_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.NewRule();
            navigationFrameAnimationRun.Begin();
            RuleDescription.Focus();
        }

        private void editRule_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedRule != null)
            {
                _viewModel.EditRule();
                navigationFrameAnimationRun.Begin();
                RuleDescription.Focus();
            }
        }

        private void deleteRule_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedRule != null)
            {
                _viewModel.Delete();
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // Applies the criteria being edited in the filter control before ValidateRule checks
            // the rule.
            filterControl.ApplyFilter();

            string message = _viewModel.ValidateRule();
            // A null or empty message means the rule is valid. Otherwise an error dialog shows the
            // message and the editor stays open.
            if (String.IsNullOrEmpty(message))
            {
                _viewModel.Save(); 
                navigationFrameUndoAnimationRun.Begin();
            }
            else
            {
                Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Error, Language.Translate(33468), message);
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Slides back to the list without calling Save.
            navigationFrameUndoAnimationRun.Begin();

        }
        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window shown with ShowDialog and returns false
            // to the caller.
            this.DialogResult = false;
        }
        #endregion
    }
}
