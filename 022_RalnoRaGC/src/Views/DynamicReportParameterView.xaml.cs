/*
 * Edits one report parameter in a dialog built on DynamicReportParameterViewModel, which holds the
 * parameter and is the DataContext. The window binds the SQL query editor to the view model and
 * gives it syntax highlighting. It switches the Value column editor of the available-values grid
 * to match the chosen type, and resets existing values whenever the type changes after the first
 * time. Apply saves through the view model and closes with true only when saving succeeds; the
 * caller then reads ReportParameter.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.IO;
using System.Windows;
using System.Xml;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.GC.Reports.Model;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.GC.Core.Model;
using System;
using DevExpress.Xpf.Editors;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Xpf.Core;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Grid;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DynamicReportParameterView.xaml
    /// </summary>
    public partial class DynamicReportParameterView : DXWindow
    {
        DynamicReportParameterViewModel _viewModel;
        /// <summary>
        /// True until the first type-change event; that first call only sets the Value column
        /// editor, while later calls also overwrite every value in the list.
        /// </summary>
        bool _first = true;

        public DynamicReportParameterView(DynamicReportParameter parameter)
        {
            DXToolWindowStyle dxToolWindow = new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = UriKind.Absolute
            };
            DXToolWindow cp = new DXToolWindow(this, dxToolWindow);
            InitializeComponent();

            // The view model is assigned after InitializeComponent, so handlers raised while the
            // XAML loads can see it as null.
            this._viewModel = new DynamicReportParameterViewModel(parameter);
            this.DataContext = _viewModel;
            SetAvalonTextEditorControl();
            // Column settings are applied once the grid has loaded.
            this.uiAvailableValuesGrid.Loaded += UiAvailableValuesGrid_Loaded;
        }

        private void SetAvalonTextEditorControl()
        {
            this.myEditorDevQuery.ButtonEditControl.AllowDefaultButton = true;
            this.myEditorDevQuery.PopupHeader = RalnoRa.Utils.Localization.Language.Translate(34742);
            this.myEditorDevQuery.PopupTitle = "Query";
            this.myEditorDevQuery.OpenMaximized = true;
            this.myEditorDevQuery.AllowPopupResize = true;

			// A two-way binding with the PropertyChanged trigger updates DynamicParameterQuery on
			// every text change, not only when the editor loses focus.
			System.Windows.Data.BindingOperations.SetBinding(myEditorDevQuery.AvalonTextEditorControl, AvalonTextEditor.DocumentTextProperty, new Binding(nameof(_viewModel.DynamicParameterQuery))
            {
                Source = _viewModel,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // Load our custom highlighting definition
            using (System.IO.Stream s = RalnoRa.Resources.ResourceManager.GetStream("SyntaxAvalon.SQL.xshd", "RalnoRa.Resources"
                ))
            {
                // The XSHD definition is parsed from the embedded resource stream, with
                // HighlightingManager.Instance resolving any definitions it references; both
                // stream and reader are disposed once loading ends.
                using (XmlTextReader reader = new XmlTextReader(s))
                {
                    this.myEditorDevQuery.AvalonTextEditorControl.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }
        }

        private void UiAvailableValuesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run once, since Loaded can fire again when the grid
            // re-enters the visual tree; columns added later do not get the setting.
            this.uiAvailableValuesGrid.Loaded -= UiAvailableValuesGrid_Loaded;
            foreach (GridColumn col in this.uiAvailableValuesGrid.Columns)
            {
                col.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
            }
        }

        public DynamicReportParameter ReportParameter
        {
            get
            {
                // Read by the caller after the dialog returns true.
                return _viewModel.ReportParameter;
            }
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // If SaveParameter fails, the dialog stays open.
            if (_viewModel.SaveParameter())
                DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void typeCombo_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Text editing is the default for string and for any type not listed below. The masks
            // are standard format strings: "d" shows whole numbers for int, "f" shows fixed-point
            // for decimal, "G" shows full date and time for DateTime, and "d" shows a short date
            // for Date.
            BaseEditSettings settings = new TextEditSettings();
            if (_viewModel.ParameterType == typeof(int))
                settings = new SpinEditSettings()
                {
                    MaskType = DevExpress.Xpf.Editors.MaskType.Numeric,
                    Mask = "d",
                    MaskUseAsDisplayFormat = true
                };
            else if (_viewModel.ParameterType == typeof(decimal))
                settings = new SpinEditSettings()
                {
                    MaskType = DevExpress.Xpf.Editors.MaskType.Numeric,
                    Mask = "f",
                    MaskUseAsDisplayFormat = true
                };
            else if (_viewModel.ParameterType == typeof(bool))
                settings = new CheckEditSettings();
            else if (_viewModel.ParameterType == typeof(DateTime))
                settings = new DateEditSettings()
                {
                    Mask = "G",
                    MaskUseAsDisplayFormat = true
                };
            else if (_viewModel.ParameterType == typeof(Date))
                settings = new DateEditSettings()
                {
                    Mask = "d",
                    MaskUseAsDisplayFormat = true
                };

            // The editor is applied only if a column bound to Value exists; the value reset below
            // runs either way.
            var colValue = this.uiAvailableValuesGrid.Columns.GetColumnByFieldName("Value");
            if (colValue != null)
                colValue.EditSettings = settings;

            if (!_first)
            {
                // Each value becomes the new type's default: switching to bool, for example, sets
                // every item to false, and DateTime stamps the current time. RefreshData then
                // redraws the grid.
                foreach (ParamListValue item in _viewModel.ReportParameter.AvailableValuesList)
                {
                    //set default value setting
                    if (_viewModel.ReportParameter.ParameterType == typeof(string))
                        item.Value = string.Empty;
                    else if (_viewModel.ReportParameter.ParameterType == typeof(int))
                        item.Value = 0;
                    else if (_viewModel.ReportParameter.ParameterType == typeof(decimal))
                        item.Value = 0;
                    else if (_viewModel.ReportParameter.ParameterType == typeof(bool))
                        item.Value = false;
                    else if (_viewModel.ReportParameter.ParameterType == typeof(DateTime))
                        item.Value = DateTime.Now;
                    else if (_viewModel.ReportParameter.ParameterType == typeof(Date))
                        item.Value = Date.Today;
                    else
                        item.Value = null;
                }
                this.uiAvailableValuesGrid.RefreshData();
            }
            else
                _first = false;
        }        
        private void btInfo_DeleteItemSupplier(object sender, RoutedEventArgs e)
        {
            // On the new-item row, cancelling the edit discards the unsaved row; otherwise the
            // view model's selected value is removed from ValuesList.
            if (uiAvailableValuesGrid.View.FocusedRowHandle == DataControlBase.NewItemRowHandle)
            {
                uiAvailableValuesGrid.View.CancelRowEdit();
            }
            else
            {
                _viewModel.ValuesList.Remove(_viewModel.SelectedListValue);
            }

        }

        private void uiExecute_Click(object sender, RoutedEventArgs e)
        {
            // A successful query switches to the second tab to show its result.
            if (_viewModel.ExecuteQuery())
                this.uiQueryResultTab.SelectedIndex = 1;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tab 0 holds the list of values; any other available-value type shows tab 1.
            if (_viewModel.ReportParameter.AvailableValueType == ParamAvailableValue.ListOfValues)
                this.uiAvailableValueTabControl.SelectedIndex = 0;
            else
                this.uiAvailableValueTabControl.SelectedIndex = 1;
        }

        private void uiTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            // Opening the third tab rebuilds the default parameter; the null check covers
            // selection changes raised during InitializeComponent, before the view model exists.
            if (e.NewSelectedIndex == 2 && _viewModel != null)
                _viewModel.BuildDefaultParameter();

        }
    }
}
