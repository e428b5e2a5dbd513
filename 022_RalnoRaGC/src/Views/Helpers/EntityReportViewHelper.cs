/*
 * Opens a report as a locked tab in a DevExpress TabbedGroup and tidies up when that tab is
 * closed. CreateReportView gets a view from the view factory registered for ViewModelBase<> closed
 * over the generic arguments of the report view model's base type. It wraps that view in a
 * LayoutPanel with dragging, floating, hiding and similar options turned off, and adds the panel
 * to args.Container. The panel's CloseCommand keeps the container, the arguments and the view. On
 * close it removes the panel, drops the report from the active list, unsubscribes the report from
 * its parent view model and saves settings.
 */
using DevExpress.Xpf.Docking;
using System;
using System.Windows.Input;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Views.Helpers
{
    public class EntityReportViewHelper
    {
        public static void CreateReportView(ReportGeneratorArguments args)
        {
            // Example: a view model derived from ViewModelBase<R> gives types = {R} and then
            // ViewModelBase<R>; a non-generic base type gives an empty array, on which
            // MakeGenericType throws.
            Type[] types = args.ReportViewModel.GetType().BaseType.GetGenericArguments();
            Type genericViewModelType = typeof(ViewModelBase<>).MakeGenericType(types);
            var view = ViewFactoryService.GetService(genericViewModelType).CreateOrAppendView(args.ReportViewModel);
            string panelName = args.ReportId;
            // Dynamic reports are named from their guid, which may not be a valid panel name as it
            // stands, so it is converted; other reports use the id.
            if(args.ReportType == RalnoRa.Utils.GCReportType.DynamicReport)
            {
                panelName = Utils.DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(args.ReportGuid);
            }
            LayoutPanel panel = new LayoutPanel
            {
                Name = panelName,
                Caption = args.ReportCaption,
                Content = view,
                Tag = args,
                CloseCommand = new ClosePanelCommand((TabbedGroup)args.Container, args, view),
                AllowDrag = false,
                AllowMaximize = false,
                AllowMinimize = false,
                AllowMove = false,
                AllowDockToCurrentItem = false,
                AllowHide = false,
                AllowFloat = false
            };
            if (args.Container != null)
            {
                (args.Container as TabbedGroup).Items.Add(panel);
            }
        }

        /// <summary>
        /// CanExecute always returns true and CanExecuteChanged is never raised, so closing is
        /// never disabled.
        /// </summary>
        private class ClosePanelCommand : ICommand
        {
            private IView _iView;
            private TabbedGroup _reportsPanel;
            private ReportGeneratorArguments _reportArgs;

            public ClosePanelCommand(TabbedGroup reportsPanel, ReportGeneratorArguments reportArgs, IView iView)
            {
                _iView = iView;
                _reportsPanel = reportsPanel;
                _reportArgs = reportArgs;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                // The command parameter must be the LayoutPanel being closed; any other object
                // makes this cast throw.
                LayoutPanel panel = (LayoutPanel)parameter;
                _reportsPanel.Remove(panel);

                // eliminamos el guid encontrado del lista de reportes activos
                _reportArgs.RemoveReport(_reportArgs.ReportGuid, _reportArgs.ReportType);

                // BaseModel is cast to ReportBase to reach the parameter groups whose handlers
                // were subscribed to the parent.
                ReportBase selectedReport = (ReportBase)_reportArgs.ReportViewModel.BaseModel;

                //eliminamos suscripciones a los delegados

                if (_reportArgs.ParentViewModel != null)
                {
                    // Removing every parameter's UpdateParameter and the report's RefreshRequest
                    // stops the parent view model from calling into the closed report.
                    for (int i = 0; i < selectedReport.ParameterGroups.Count; i++)
                    {
                        ReportParameterGroup parameterGroup = selectedReport.ParameterGroups[i];
                        for (int j = 0; j < parameterGroup.Parameters.Count; j++)
                        {
                            ReportParameter param = parameterGroup.Parameters[j];
                            _reportArgs.ParentViewModel.BaseModelUpdated -= param.UpdateParameter;
                        }
                    }
                    _reportArgs.ParentViewModel.RefreshReport -= selectedReport.RefreshRequest;

                    ConfigProvider configProvider = new ConfigProvider();
                    // The parent's report settings are saved only when a parent exists, but view
                    // settings below are saved whenever the view implements IViewConfig.
                    configProvider.Save(_reportArgs.ParentViewModel.ReportSettings);
                }
                if (_iView is IViewConfig)
                {
                    (_iView as IViewConfig).SaveSettings();
                }
            }
        }
    }
}
