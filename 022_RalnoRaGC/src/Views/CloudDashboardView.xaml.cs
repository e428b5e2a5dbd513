/*
 * Document view for editing a cloud dashboard and its widget records; it implements IView, so a
 * host can show it, close it and track it by ViewId. The view model drives three UI-only actions
 * through events: writing the owner id into a text box, clearing the grid's focused row, and
 * focusing the widget type editor. ConfigParams does the main work. It finds the factory for the
 * selected record's widget type and builds that widget's report parameters, prefilled from the
 * record's saved ParametersConfig. It then shows a configuration dialog and, if confirmed,
 * replaces the saved configuration.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    public partial class CloudDashboardView : IView<CloudDashboardViewModel>
    {
        private CloudDashboardViewModel _viewModel;
        /// <summary>
        /// Factories are keyed by the Name of each provider key, so widget records are matched
        /// through their WidgetTypeName text; two keys with the same Name would make ToDictionary
        /// throw when the view is created.
        /// </summary>
        private Dictionary<string, ICloudWidgetFactory> _widgetTypes = CloudWidgetService.ServiceProviders.ToDictionary(x => x.Key.Name, y => y.Value);

        public CloudDashboardView(CloudDashboardViewModel viewModel)
        {
            this._viewModel = viewModel;
            this._viewModel.SetOwnerId += SetOwnerId;
            this._viewModel.CleanSelectedWidget += CleanSelectedWidget;
            this._viewModel.SetWidgetTypeFocus += SetWidgetTypeFocus;
            InitializeComponent();
        }

        #region Methods

        private void SetBinding()
        {
            this.DataContext = this._viewModel;
        }

        private void SetOwnerId(object sender, EventArgs e)
        {
            // The owner id is pushed in as text on the view model's request rather than through a
            // binding.
            this.uiOwner.SetValue(TextEditBase.TextProperty, this._viewModel.Dashboard.OwnerId.ToString());
        }

        private void SelectedRecordWidgetTypeChanged(object sender, RoutedEventArgs e)
        {
            this._viewModel.SelectedRecordWidgetTypeChanged();
        }

        private void ConfigParams(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a record is selected, its type name is non-empty, and a
            // factory is registered under that name.
            if (this._viewModel.SelectedWidgetRecord != null && !String.IsNullOrEmpty(this._viewModel.SelectedWidgetRecord.WidgetTypeName) && this._widgetTypes.ContainsKey(this._viewModel.SelectedWidgetRecord.WidgetTypeName))
            {
                var widgetFactory = this._widgetTypes[this._viewModel.SelectedWidgetRecord.WidgetTypeName];
                var widget = widgetFactory.CreateWidgetData(this._viewModel.SelectedWidgetRecord);

                var list = new List<ReportParameterConfigHelper>();

                // Only widgets deriving from CloudWidgetBase are configured; any other widget type
                // makes the click do nothing.
                if (widget is CloudWidgetBase cw)
                { 
                    if (cw.Report == null)
                    { 
                        MessageDispatcher.ViewMessage(ViewMessageImage.Stop, RalnoRa.Utils.Localization.Language.Translate(40492), RalnoRa.Utils.Localization.Language.Translate(40493));
                        return; 
                    }

                    foreach (ReportParameterGroup item in cw.Report.ParameterGroups) 
                    { //percorre todos os grupos da lista de preferences do report   
                      //se tiver parametros
                      if (item.Parameters != null) 
                        { //percore todos os parametros do grupo
                            foreach (ReportParameter param in item.Parameters) 
                            {
                                if (param.Name != null) 
                                { 
                                    // A parameter is offered if it is visible and configurable, or
                                    // if it is marked visible on the widget; for example IsVisible
                                    // true, AllowConfig false, IsVisibleOnWidget false is skipped.
                                    if ((param.IsVisible && param.AllowConfig) || param.IsVisibleOnWidget) 
                                    { 
                                        if (this._viewModel.SelectedWidgetRecord.ParametersConfig != null && this._viewModel.SelectedWidgetRecord.ParametersConfig.ContainsKey(param.Name))
                                        { //verifica se já salvou para preencher do que foi salvo
                                            if (this._viewModel.SelectedWidgetRecord.ParametersConfig[param.Name].IsFunction)
                                            {
                                                DateTimeFunctions someEnum = default(DateTimeFunctions);
                                                // IsDefined matches the stored text against member
                                                // names exactly; if it does not match, the helper
                                                // keeps the enum's default value.
                                                if (Enum.IsDefined(typeof(DateTimeFunctions), this._viewModel.SelectedWidgetRecord.ParametersConfig[param.Name].Value))
                                                {
                                                    Enum.TryParse(this._viewModel.SelectedWidgetRecord.ParametersConfig[param.Name].Value, out someEnum);
                                                }
                                                list.Add(new ReportParameterConfigHelper(param) { DateTimeFunction = someEnum, DefaultValueType = ParamDefaultValue.DateTimeFunction });
                                            }
                                            else
                                            {
                                                // The saved fixed value is written back into the
                                                // report parameter before wrapping it, so the dialog
                                                // opens showing that value.
                                                param.SetParameterValue(this._viewModel.SelectedWidgetRecord.ParametersConfig[param.Name].Value, reverseParameter: true);
                                                list.Add(new ReportParameterConfigHelper(param) { DefaultValueType = ParamDefaultValue.FixedValue });
                                            }
                                        }
                                        else { list.Add(new ReportParameterConfigHelper(param) { DefaultValueType = ParamDefaultValue.FunctionParamSelectorValue }); }
                                    }
                                }
                            }
                        }
                    }

                    // A report with no configurable parameter shows a stop message instead of an
                    // empty dialog.
                    if (list.Count == 0) 
                    { 
                        MessageDispatcher.ViewMessage(ViewMessageImage.Stop, RalnoRa.Utils.Localization.Language.Translate(40492), RalnoRa.Utils.Localization.Language.Translate(40494)); 
                        return; 
                    }

                    var viewModel = new ReportParameterConfigViewModel(list);
                    var view = new ReportParameterConfigView(viewModel);

                    if (view.ShowDialog() ?? false)
                    {
                        // Only a confirmed dialog touches the record, and it starts from a fresh
                        // dictionary, so entries for parameters not chosen this time are dropped.
                        this._viewModel.SelectedWidgetRecord.ParametersConfig = new Dictionary<string, WidgetReportParameter>();

                        foreach (ReportParameterConfigHelper item in viewModel.Parameters)
                        {
                            // Selector-mode items are not stored, so on the next open they have no
                            // saved entry and come back in selector mode again.
                            if (item.DefaultValueType != ParamDefaultValue.FunctionParamSelectorValue)
                            {
                                // Fixed values are keyed by the report parameter's name, and
                                // function choices by the function parameter's name with
                                // IsFunction set; Dictionary.Add throws if two items produce the
                                // same key.
                                if (item.DefaultValueType == ParamDefaultValue.FixedValue) { this._viewModel.SelectedWidgetRecord.ParametersConfig.Add(item.Parameter.Name, new WidgetReportParameter { Value = item.Parameter.ParamValue }); }
                                else { this._viewModel.SelectedWidgetRecord.ParametersConfig.Add(item.FunctionParam.Name, new WidgetReportParameter { IsFunction = true, Value = item.FunctionParam.ParamValue }); }
                            }
                        }
                    }
                }
            }
        }

        private void CleanSelectedWidget(object sender, EventArgs e)
        {
            // Clearing the focused row leaves the grid with no selected widget.
            this.WidgetsGrid.View.FocusedRow = null;
        }

        private void SetWidgetTypeFocus(object sender, EventArgs e)
        {
            this.uiWidgetType.Focus();
        }

        #endregion

        #region "Toolbar Events"

        private void btWidgetNewClick(object sender, RoutedEventArgs e)
        { 
            this._viewModel.WidgetNew(); 
        }
        private void btWidgetSaveClick(object sender, RoutedEventArgs e)
        { 
            // Saving and deleting are delegated to the view model.
            this._viewModel.WidgetSave(false); 
        }
        private void btWidgetDeleteClick(object sender, RoutedEventArgs e)
        { 
            this._viewModel.WidgetDelete(); 
        }

        #endregion

        #region IView Members

        /// <summary>
        /// Cloud Dashboard ViewModel
        /// </summary>
        public CloudDashboardViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return this._viewModel.ViewId; }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }

        /// <summary>
        /// Evento do IView. Notifica Views Canceladas
        /// </summary>
		public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Show()
        {
            // Showing without an entity is the same as asking for a new dashboard.
            this.Show(null);
        }

        public void Show(object Entity)
        {
            // If the current record may not be closed, binding and record are left as they are,
            // but the view is still made visible below.
            if (this._viewModel.CanCloseRecord())
            {
                SetBinding();

                // An entity of any other type is treated like null and starts a new dashboard.
                if (Entity != null && Entity is CloudDashboard)
                {
                    this._viewModel.Dashboard = (CloudDashboard)Entity;
                }
                else
                {
                    this._viewModel.NewEntity(null);
                }
            }

            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // When hosted in a ContentPresenter inside a docking DocumentPanel, the panel is
            // marked closed. The view model is then notified, and subscribers of ViewClosed
            // receive the view id.
            ContentPresenter parentContent = this.Parent as ContentPresenter;
            if (parentContent != null)
            {
                DevExpress.Xpf.Docking.DocumentPanel parentDocumentPanel = parentContent.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                if (parentDocumentPanel != null)
                {
                    parentDocumentPanel.Closed = true;
                }
            }

            this._viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                ViewClosedEventArgs eventArgs = new ViewClosedEventArgs(this._viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }

        /// <summary>
        /// The untyped IView property returns the same view model as the typed one.
        /// </summary>
        RalnoRa.Framework.ViewModelBase RalnoRa.Framework.IView.ViewModel
        {
            get { return this._viewModel; }
        }
        #endregion
    }
}
