using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Plugins;
using RalnoRa.Plugins.Manager;
using RalnoRa.Data;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    [Collection(CoreSettingsCollection.Name)]
    public class AutoPluginTests
    {
        /// <summary>
        /// The vehicles plug-in in plugins/ as the back office loads it: the core's PluginLoader
        /// passes over it while it is not authorized; behind that check, a MEF catalog of the
        /// plug-in gives its entry point, which (business area 1) puts its report first among the
        /// ribbon's other reports and registers the vehicle lookup. Its command refuses a licence
        /// without the Vehicles line. Its document extension keeps the vehicle's mileage.
        /// </summary>
        [Fact]
        public void HostLoadsThePlugInAndItJoinsTheRibbon()
        {
            string previous = Directory.GetCurrentDirectory();
            string folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            IMessageDispatcher dispatcher = MessageDispatcher.Dispatcher;
            using (new SalesDatabase())
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(folder, "plugins"));
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalnoRa.GC.Auto.dll"), Path.Combine(folder, "plugins", "RalnoRa.GC.Auto.dll"));
                    Directory.SetCurrentDirectory(folder);
                    Assert.Empty(new PluginLoader().LoadPlugins().Parts);

                    var otherReports = new SplitMenuButton("OtherReportsGroup", "Other reports");
                    var reportsGroup = new MenuGroup("ReportsGroup", "Reports");
                    reportsGroup.Items.Add(otherReports);
                    var reportsMenu = new MenuGroup("ReportsMenu", "Reports");
                    reportsMenu.Items.Add(reportsGroup);
                    var ribbon = new MenuGroups();
                    ribbon.Items.Add(reportsMenu);
                    MainWindowViewModel.GetMainMenuDelegate = () => ribbon;
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea = 1;

                    // The plug-in's dialog is a WPF window, a type Mono cannot load, so the catalog takes the
                    // plug-in's other types (the host's DirectoryCatalog reads them all). The same build is
                    // loaded from the test's folder, which outlives this one (scripts compile against it).
                    var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalnoRa.GC.Auto.dll"));
                    Type[] types;
                    try { types = plugin.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(type => type != null).ToArray(); }
                    // Its icons are pack addresses, a scheme WPF knows (the core registers it without WPF).
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RalnoRa.Resources.ResourceManager).TypeHandle);
                    var container = new CompositionContainer(new TypeCatalog(types));
                    GCAddinEntryPoint entryPoint = container.GetExportedValues<IEntryPoint>().Single().GetEntryPoint();
                    Assert.Equal("XDAutoDetailSalesReport", ((MenuButton)otherReports.Items[0]).Key);
                    Assert.NotNull(Services.EntityLookupService.GetService(typeof(Vehicle)));

                    var messages = new PlainMessageDispatcher();
                    MessageDispatcher.Dispatcher = messages;
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea = 0;
                    entryPoint.ExecuteCommand.Execute(null);
                    Assert.Contains("licença não permite", messages.Messages.Single());

                    // A document saved with a vehicle's mileage moves the vehicle's mileage onward (its extension, handed
                    // to the screens as the host hands the plug-in's extensions); a lower reading leaves it.
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea = 1;
                    DocumentExtensionManager.EntityPlugins = container.GetExports<IEntityExtensions>();
                    Db.CurrentDatabase.ExecuteCommand("CREATE TABLE extrainfo_xdfree01_extrafields (xdfree01_keyid VARCHAR(25), kms INT); INSERT INTO extrainfo_xdfree01_extrafields VALUES ('V1', 1000)");
                    var extensions = new EntityExtensionManager<ItemTransactionDocument>();
                    foreach (string kms in new[] { "1500", "1200" })
                    {
                        var document = new SalesDocument();
                        document["ExtraTableReferences.XDfree01.KeyId"] = "V1";
                        document["ReceptionAuto.Kms"] = kms;
                        extensions.OnSaved(document, true);
                    }
                    Assert.Equal(1500, Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand("SELECT kms FROM extrainfo_xdfree01_extrafields")));
                }
                finally
                {
                    GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea = 0;
                    MainWindowViewModel.GetMainMenuDelegate = null;
                    DocumentExtensionManager.EntityPlugins = null;
                    // Its report assembly holds the WPF dialog too, which Mono cannot list for later reports.
                    ((System.Collections.Generic.List<Assembly>)typeof(RalnoRa.GC.Reports.Utils.ReportManager).GetField("_probeAssemblies", BindingFlags.NonPublic | BindingFlags.Static)
                        .GetValue(null)).RemoveAll(assembly => assembly.GetName().Name == "RalnoRa.GC.Auto");
                    MessageDispatcher.Dispatcher = dispatcher;
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The vehicles plug-in and the Sage importer both installed: the main window loads them (behind the
        /// authorization check, from their catalog) into its add-ins tab, and each button runs its own plug-in's
        /// command: the vehicles one refuses the licence, the Sage one builds its wizard (whose WPF base Mono cannot load).
        /// </summary>
        [Fact]
        public void EachAddInButtonRunsItsOwnPlugIn()
        {
            IMessageDispatcher dispatcher = MessageDispatcher.Dispatcher;
            var messages = new PlainMessageDispatcher();
            var documentPlugins = DocumentExtensionManager.DocumentPlugins;
            var entityPlugins = DocumentExtensionManager.EntityPlugins;
            using (new SalesDatabase())
            {
                var addIns = new MenuGroup("AddinsMenu", "Add-ins");
                try
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    MessageDispatcher.Dispatcher = messages;
                    var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                    // Their dialogs are WPF types, which Mono cannot load: the catalog takes their entry points (with pack icons).
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RalnoRa.Resources.ResourceManager).TypeHandle);
                    var catalog = new TypeCatalog(typeof(RalnoRa.GC.Auto.ExportManagerEntryPoint), typeof(global::GardeRel.EntryPoint));
                    typeof(MainWindowViewModel).GetMethod("LoadAllPlugins", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { addIns, catalog });
                    var buttons = ((MenuGroup)addIns.Items.Single()).Items.Cast<MenuButton>().ToDictionary(x => x.Caption);

                    MenuButton auto = buttons["Ativar RENRELOR Auto"], sage = buttons["Conversor Sage Gestão Comercial"];
                    CommandBroker.Command(auto.CommandID).Execute(auto.CommandParameter);
                    Assert.Contains("licença não permite", messages.Messages.Single());
                    Exception wizard = Record.Exception(() => CommandBroker.Command(sage.CommandID).Execute(sage.CommandParameter));
                    Assert.Contains("WizardManager", wizard.Message);
                }
                finally
                {
                    foreach (MenuButton button in addIns.Items.OfType<MenuGroup>().SelectMany(x => x.Items).OfType<MenuButton>())
                        CommandBroker.UnregisterCommand(button.CommandID);
                    MainWindowViewModel.GetMainMenuDelegate = null;
                    DocumentExtensionManager.DocumentPlugins = documentPlugins;
                    DocumentExtensionManager.EntityPlugins = entityPlugins;
                    MessageDispatcher.Dispatcher = dispatcher;
                }
            }
        }
    }
}
