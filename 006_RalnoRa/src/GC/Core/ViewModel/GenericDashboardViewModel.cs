/*
 * Abstract base for dashboard views built from a stored DynamicDashboardData. The constructor
 * names the Dashboard, parses its Guid, and derives ViewId from the same Guid. It then reads the
 * JSON config with DynamicDashboardConfigsConverter and builds one widget per config entry through
 * the factory WidgetService returns for its key. A widget is built only when the current user has
 * the matching action permission. Subclasses get the loaded data, the widget key lists and the
 * saved layout text.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Model;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel {
    public abstract class GenericDashboardViewModel : ViewModelBase<DynamicDashboardData> {
        private GenericWidget _selectedWidget;
        private DynamicDashboardData _dashboardData;
        private bool _isDynamicDashboard = false;

        private Dashboard _dash = new Dashboard();

        public GenericDashboardViewModel(DynamicDashboardData dash) {
            AllowMultipleInstances = false;
            _dash.Name = dash.Name;
            // Guid.Parse throws on a string that is not a Guid, which stops construction before
            // anything is loaded.
            _dash.Id = Guid.Parse(dash.Guid);
            LoadDynamicDashData(dash); 
            ViewId = "DynamicDash_" + dash.Guid.ToString();
            IsDynamicDashboard = true;
        }

        /// <summary>
        /// If the JSON cannot be read, the exception is ignored and DashboardData stays unset.
        /// Widgets are then built only if dash.Config already held a value.
        /// </summary>
        private void LoadDynamicDashData(DynamicDashboardData dash) {
            try {
                dash.Config = JsonConvert.DeserializeObject<DynamicDashboardConfig>(dash.DashboardConfig, new DynamicDashboardConfigsConverter());
                DashboardData = dash;
            } catch (Exception) { }

            if (dash.Config == null) {
                return;
            }

            foreach (Guid gid in dash.Config.Configs.Keys) {
                // Each config entry maps a widget Guid to a pair: the factory key in Item1 and the
                // stored settings in Item2.
                String serviceKey = dash.Config.Configs[gid].Item1;

                IWidgetFactory serviceTest = WidgetService.GetService(serviceKey);

                // An entry is skipped when no factory is registered for its key, or the user lacks
                // the "Widget_" action for that factory's WidgetKeyId.
                if (serviceTest != null && SystemSettings.CurrentUser.CheckActionPermission("Widget_" + serviceTest.WidgetKeyId)) {
                    IWidget widget;
                    if (dash.Config.Configs.ContainsKey(gid)) {
                        widget = serviceTest.BuildWidget(dash.Config.Configs[gid].Item2,0,false);
                    } else {
                        widget = serviceTest.BuildWidget(0, false);
                    }
                    if (widget != null) {
                        // The widget takes its config key as its Id, so it keeps the identity
                        // stored in the dashboard config.
                        widget.Id = gid;
                        _dash.Widgets.Add(widget);
                    }
                }
            }
        }

        public GenericWidget SelectedWidget {
            get { return _selectedWidget; }
            set {
                _selectedWidget = value;
                RaisePropertyChanged("SelectedWidget");
            }
        }

        /// <summary>
        /// Set only when the config deserializes. Model and BaseModel both return this value.
        /// </summary>
        public DynamicDashboardData DashboardData {
            get { return _dashboardData; }
            set { _dashboardData = value; }
        }

        public Dashboard Dash {
            get { return _dash; }
            set { _dash = value; }
        }

        public override void ViewClosed() { }

        public override DynamicDashboardData Model {
            get { return _dashboardData; }
        }

        public override PresenterBase<DynamicDashboardData> Presenter {
            get { return null; }
        }

        protected override bool CanExecute(CommandParameter param) {
            return true;
        }

        public override Type ModelType {
            get { return typeof(DynamicDashboardData); }
        }

        public override MenuGroups Menu {
            get { return null; }
        }

        public override PresenterBase BasePresenter {
            get { return null; }
        }

        public override object BaseModel {
            get { return _dashboardData; }
        }

        public bool IsDynamicDashboard {
            get { return _isDynamicDashboard; }
            set { _isDynamicDashboard = value; }
        }

        public virtual List<String> DefaultWidgetsKeys {
            // Virtual so a subclass can supply its own set. A new list is returned on each read.
            get {
                return new List<string>{
                    //dynamicdashboard
                    "TotalSalesByFamilyChartReportWidget",
                    "TotalSalesBySalesmanChartReportWidget",
                    "TotalMonthlySalesChartReportWidget",
                    "TotalSalesByYearChartReportWidget",
                    "TopCustomersReportWidget",
                    "TotalSalesByMonthForCustomerChartReportWidget",
                    "TopCustomersDebitReportWidget"
                };
            }
        }

        public virtual List<String> AvailableWidgetsKeys {
            get {
                // Every key currently registered with WidgetService.
                return WidgetService.GetServiceKeys();
            }
        }


        public String LayoutSettings {
            get { 
                // Null and empty layouts both come back as null, so callers only need to test for
                // null.
                if(_dashboardData != null && _dashboardData.Config != null && _dashboardData.Config.LayoutSettings != null && _dashboardData.Config.LayoutSettings != string.Empty) {
                    return _dashboardData.Config.LayoutSettings;
                }
                return null;
            }
        }
    }
}
