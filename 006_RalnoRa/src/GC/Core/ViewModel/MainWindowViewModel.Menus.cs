using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The groups of the ribbon built from what the user configured (the free tables, the dynamic charts,
    /// pivot reports and dashboards, the listings, the devices' configurations), each rebuilt in place when
    /// the window hears its group changed; and the ribbon's update, system test and certificate commands.
    /// </summary>
    public partial class MainWindowViewModel
    {
        private bool _apiUpdatesAvailable;

        /// <summary>
        /// The free tables (XDfree01 to 03) the configuration shows, each under its configured name, a button
        /// opening its list; none shown leaves the group empty.
        /// </summary>
        public void BuildXDFreeTables()
        {
            if (_xdfree == null)
                _xdfree = new MenuGroup("XDfreeGroup", "XDfree");
            ClearGroup(_xdfree);
            var config = GlobalVars.GlobalXConfigBE.OtherConfigurations;
            if (config.VisibleTable1)
                _xdfree.Items.Add(CreateMenuButton("XDfree01", config.NameTable1, new CommandParameter(typeof(EntityListViewModel), typeof(XDfreeViewModel01)), "16x16/table.png", "32x32/table.png", ShowView, null, true));
            if (config.VisibleTable2)
                _xdfree.Items.Add(CreateMenuButton("XDfree02", config.NameTable2, new CommandParameter(typeof(EntityListViewModel), typeof(XDfreeViewModel02)), "16x16/table.png", "32x32/table.png", ShowView, null, true));
            if (config.VisibleTable3)
                _xdfree.Items.Add(CreateMenuButton("XDfree03", config.NameTable3, new CommandParameter(typeof(EntityListViewModel), typeof(XDfreeViewModel03)), "16x16/table.png", "32x32/table.png", ShowView, null, true));
        }

        /// <summary>
        /// The Listings tab (the user shows entities directly): for each group of the tables tab, the entity
        /// lists of its buttons that open their entity straight away, each opening the list.
        /// </summary>
        private void BuildListingsMenu()
        {
            MenuGroup listings = _menu.FindGroup("Listings");
            MenuGroup tables = _menu.FindGroup("TablesMenu");
            if (listings == null || tables == null)
                return;
            foreach (MenuGroup group in tables.Items.OfType<MenuGroup>())
            {
                var lists = new MenuGroup("Listings_" + group.Key, group.Caption);
                var buttons = group.Items.OfType<MenuButton>().SelectMany(x => x is SplitMenuButton split ? new[] { x }.Concat(split.Items.OfType<MenuButton>()) : new[] { x });
                foreach (MenuButton button in buttons.Where(x => x.ShowEditViewDirectly && x.CommandParameter?.Parameter2 != null))
                {
                    MenuButton list = CreateMenuButton("Listings_" + button.Key, button.Caption, new CommandParameter(typeof(EntityListViewModel), button.CommandParameter.Parameter2), null, null, ShowView);
                    list.SmallIcon = button.SmallIcon;
                    list.Icon = button.Icon;
                    lists.Items.Add(list);
                }
                if (lists.Items.Count > 0)
                    listings.Items.Add(lists);
            }
        }

        /// <summary>
        /// The dynamic charts the user may see, each a button opening it on the chart screen, after a button
        /// that designs a new one; from the sixth on they go in a split button.
        /// </summary>
        public void BuildDynamicChartsMenu()
        {
            if (_dynamicChartsGroup == null)
                _dynamicChartsGroup = new MenuGroup("DynCharts", Localization.Language.Translate(31568));
            ClearGroup(_dynamicChartsGroup);
            _dynamicChartsGroup.Items.Add(CreateMenuButton("newDynamicChart", Localization.Language.Translate(31568), new CommandParameter(typeof(DynamicChartViewModel)),
                "charts/Bar.png", "charts/Bar.png", ShowUncachedView));
            var buttons = new DynamicChartPresenter().GetEntityList()
                .Select(x => CreateMenuButton("dynamicChart_" + x.Guid, x.Name, new CommandParameter(x.Guid) { ExtraData = x }, "charts/Bar.png", "charts/Bar.png", ShowDynamicChartView)).ToList();
            AddWithMore(_dynamicChartsGroup, buttons, "dynamicChartsButton");
        }

        /// <summary>Opens the dynamic chart of the button (ExtraData) on the chart screen.</summary>
        private void ShowDynamicChartView(CommandParameter param)
        {
            if (param.ExtraData is DynamicChartData chart)
                ShowNewView(new ChartReportViewModel(chart));
        }

        /// <summary>
        /// The dashboards: a button to design them, and one for each the user may see that was marked to be on
        /// the ribbon, opening it in the dashboard viewer.
        /// </summary>
        public void BuildDynamicDashboard()
        {
            if (_dynamicDashboardGroup == null)
                _dynamicDashboardGroup = new MenuGroup("DynamicDashboard", Localization.Language.Translate(30021));
            ClearGroup(_dynamicDashboardGroup);
            _dynamicDashboardGroup.Items.Add(CreateMenuButton("DynamicDashboardConfig", Localization.Language.Translate(30021), new CommandParameter(typeof(DynamicDashboardConfigViewModel)),
                "16x16/dashboard.png", "32x32/dashboard.png", ShowUncachedView));
            var buttons = new DynamicDashboardPresenter().GetEntityList().Where(x => x.AddToRibbon)
                .Select(x => CreateMenuButton("dynamicDashboard_" + x.Guid, x.Name, new CommandParameter(x.Guid) { ExtraData = x }, "16x16/dashboard.png", "32x32/dashboard.png", ShowDynamicDashboardView)).ToList();
            AddWithMore(_dynamicDashboardGroup, buttons, "dynamicDashboardsButton");
        }

        /// <summary>Opens the dashboard of the button (ExtraData) in the dashboard viewer.</summary>
        private void ShowDynamicDashboardView(CommandParameter param)
        {
            if (param.ExtraData is DynamicDashboardData dashboard)
                ShowNewView(new DefaultGenericDashboardViewModel(dashboard, false));
        }

        /// <summary>
        /// The dynamic pivot reports the user may see (everyone's, their own, their group's), each a button
        /// opening it on the pivot screen, after a button that writes a new dynamic report.
        /// </summary>
        public void BuildDynamicPivotReportsMenus()
        {
            if (_dynamicPivotReportsGroup == null)
                _dynamicPivotReportsGroup = new MenuGroup("DynamicPivotReportsGroup", Localization.Language.Translate(33126));
            ClearGroup(_dynamicPivotReportsGroup);
            _dynamicPivotReportsGroup.Items.Add(CreateMenuButton("newDynamicReport", Localization.Language.Translate(30362), new CommandParameter(typeof(DynamicReportViewModel)),
                "16x16/PivotGrid.png", "32x32/PivotGrid.png", ShowUncachedView));
            var reports = new DynamicReportProvider<DynamicReportData>().GetAll((int)GCReportType.DynamicPivotReport, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);
            var buttons = reports.Select(x => CreateMenuButton("dynamicPivotReport_" + x.Guid, x.Name, new CommandParameter(x.Guid) { ExtraData = x }, "16x16/PivotGrid.png", "32x32/PivotGrid.png", ShowDynamicPivotView)).ToList();
            AddWithMore(_dynamicPivotReportsGroup, buttons, "dynamicPivotReportsButton");
        }

        /// <summary>The user changed: the group gets the pivot reports of the new user.</summary>
        public void RefreshDynamicPivotReportsMenu()
        {
            BuildDynamicPivotReportsMenus();
        }

        /// <summary>Opens the dynamic pivot report of the button (ExtraData) on the pivot screen.</summary>
        private void ShowDynamicPivotView(CommandParameter param)
        {
            if (param.ExtraData is DynamicReportData report)
                ShowNewView(new PivotReportViewModel(report));
        }

        /// <summary>
        /// The devices' and integrations' settings of the Diverse tab: the cash machines (CashDro, Cashlogy),
        /// the Guita payments and the online shop with their modules, and the Ingenico card terminal's
        /// operations while this terminal uses it (the group is rebuilt when that is switched).
        /// </summary>
        public void BuildDiverseConfigGroup()
        {
            if (_diverseConfigGroup == null)
                _diverseConfigGroup = new MenuGroup("ConfigurationGroup", Localization.Language.Translate(36661));
            ClearGroup(_diverseConfigGroup);
            _diverseConfigGroup.Items.Add(CreateMenuButton("CashDroConfig", "CashDro", "", "16x16/money.png", "32x32/money.png", a => RequestCashDro?.Invoke(this, EventArgs.Empty)));
            _diverseConfigGroup.Items.Add(CreateMenuButton("CashlogyConfig", "Cashlogy", "", "16x16/money.png", "32x32/money.png", a => RequestCashlogy?.Invoke(this, EventArgs.Empty)));
            if (SolroMex.IsModuleActive(License.LicenseModules.Guita))
                _diverseConfigGroup.Items.Add(CreateMenuButton("GuitaSetting", "Guita", "", "16x16/gear.png", "32x32/gear.png", a => ShowGuitaSettingRequest?.Invoke(this, EventArgs.Empty)));
            if (SolroMex.IsModuleActive(License.LicenseModules.OnlineShopIntegration))
                _diverseConfigGroup.Items.Add(CreateMenuButton("OnlineShop", "Online shop", "", "16x16/gear.png", "32x32/gear.png", a => RequestOnlineShopView?.Invoke(this, EventArgs.Empty)));
            if (SolroMex.IsModuleActive(License.LicenseModules.TPAIngenico) && IniFile.TerminalConfiguration?.TerminalMisc?.TPAIngenicoConfig?.UseTPAConfiguration == true)
            {
                SplitMenuButton tpa = CreateSplitMenuButton("TPAIngenico", "TPA", "16x16/gear.png", "32x32/gear.png", a => TPAMenuRequest?.Invoke(this, EventArgs.Empty));
                tpa.Items.Add(CreateMenuButton("TPAOpenPeriod", TPAOperation.OpenAccountingPeriod.GetEnumDisplayName(), "", "16x16/gear.png", "32x32/gear.png", a => TPAOpenPeriodRequest?.Invoke(this, EventArgs.Empty)));
                tpa.Items.Add(CreateMenuButton("TPAClosePeriod", TPAOperation.CloseAccountingPeriod.GetEnumDisplayName(), "", "16x16/gear.png", "32x32/gear.png", a => TPAClosePeriodRequest?.Invoke(this, EventArgs.Empty)));
                _diverseConfigGroup.Items.Add(tpa);
            }
        }

        /// <summary>Five buttons in the group; from the sixth on they go in a split button (six fit without one).</summary>
        private void AddWithMore(MenuGroup group, List<MenuButton> buttons, string moreKey)
        {
            foreach (MenuButton button in buttons.Take(5))
                group.Items.Add(button);
            if (buttons.Count == 6)
                group.Items.Add(buttons[5]);
            else if (buttons.Count > 6)
            {
                SplitMenuButton more = CreateSplitMenuButton(moreKey, Localization.Language.Translate(33127), "16x16/report.png", "32x32/report.png");
                more.Items.AddRange(buttons.Skip(5));
                group.Items.Add(more);
            }
        }

        /// <summary>Shows the dialog the program registered under the button's action (GenericDialogFactoryService).</summary>
        private void ShowGenericDialog(CommandParameter param)
        {
            DialogFactory dialog = Services.GenericDialogFactoryService.GetService(param.Action);
            if (dialog == null)
            {
                MessageDispatcher.Show(Localization.Language.Translate(32287));
                return;
            }
            dialog.ShowDialog(null, out object result);
        }

        /// <summary>Shows what the program runs on: the system, the runtime, the machine and the database.</summary>
        private void OsTest(CommandParameter param)
        {
            string text = "OS: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " (64 bit)" : " (32 bit)") + Environment.NewLine
                + "Runtime: " + (Type.GetType("Mono.Runtime") != null ? "Mono " : ".NET ") + Environment.Version + (Environment.Is64BitProcess ? " (64 bit)" : " (32 bit)") + Environment.NewLine
                + "Machine: " + Environment.MachineName + ", " + Environment.ProcessorCount + " CPU" + Environment.NewLine
                + "Culture: " + System.Globalization.CultureInfo.CurrentCulture.Name + Environment.NewLine
                + "Folder: " + AppDomain.CurrentDomain.BaseDirectory + Environment.NewLine
                + "Database: " + IniFile.DbServer + ":" + IniFile.DbPort + " / " + IniFile.DbName;
            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Localization.Language.Translate(42004), text);
        }

        /// <summary>
        /// Prints the program's certification statement (the certificate number the documents carry, the
        /// licence's holder and number) through the system's print of an HTML page.
        /// </summary>
        private void printXDCertificate(CommandParameter param)
        {
            try
            {
                string file = Path.Combine(Path.GetTempPath(), "XDCertificate.html");
                File.WriteAllText(file, "<html><body><h2>" + Constant.ApplicationName + "</h2><p>" + Constant.FiscalData.TrimStart('-') + "</p><p>"
                    + SolroMex.ClientFiscalName + "</p><p>" + SolroMex.Number + "</p></body></html>");
                Process.Start(new ProcessStartInfo(file) { Verb = "print", UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), e.Message);
            }
        }

        /// <summary>Whether the update server has a newer version than this one (the update status button).</summary>
        public bool APIUpdatesAvailable
        {
            get { return _apiUpdatesAvailable; }
            set { SetProperty(ref _apiUpdatesAvailable, value, "APIUpdatesAvailable"); }
        }

        /// <summary>Asks the update service, off the window's thread, whether a newer version of the program is there.</summary>
        public void AreUpdatesAvailable()
        {
            Task.Run(() => UpdatesAvailable = new XDUpdateManager().IsUpdateAvailable());
        }

        /// <summary>Asks the updater's API, off the window's thread, for the current version against the installed one.</summary>
        public void AreAPIUpdatesAvailable()
        {
            Task.Run(async () =>
            {
                int serverVersion = await XDUpdaterLibrary.XDUpdaterAPI.GetServerVersion(XDUpdateManager.AppId);
                APIUpdatesAvailable = serverVersion > new XDUpdateManager().GetFileVersion();
            });
        }

        /// <summary>Starts the updater client on the API's update (the program is closed by the updater).</summary>
        public void LaunchAPIUpdate()
        {
            new XDUpdateManager().LaunchXDUpdate();
            APIUpdatesAvailable = false;
        }
    }
}
