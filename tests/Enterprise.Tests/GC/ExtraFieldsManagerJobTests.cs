using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The extra fields manager (ExtraFieldsManagerViewModel, as the main window's
    /// ExtraFieldsManagerView drives it) on the test database: a table and its field are saved,
    /// reach the global dictionaries and the entity's lists, move in order and go with the table.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExtraFieldsManagerJobTests
    {
        [Fact]
        public void ATableAndItsFieldAreSavedOrderedAndDeleted()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    // The provider is static and keeps the context of the test that touched it first.
                    AssetsGroupsPermissionsProvider.SetDatabaseContext(Db.CurrentDatabase);
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var data = new SalesDocumentDetailExtraFieldsData(EDocumentType.Sales);
                    var manager = new ExtraFieldsManagerViewModel(data, false);
                    Assert.False(manager.NewExtraField());
                    foreach (string name in new[] { "Warranty", "Delivery" })
                    {
                        manager.NewTable();
                        manager.SelectedExtraTable.Name = name;
                        manager.SelectedExtraTable.Description = name;
                        manager.SaveTable();
                    }
                    Assert.Equal(new[] { "Warranty", "Delivery" }, manager.ExtraTables.Select(x => x.Name));

                    manager.SelectedExtraTable = manager.ExtraTables[0];
                    Assert.True(manager.NewExtraField());
                    manager.SelectedExtraField.Name = "Months";
                    Assert.True(manager.SaveExtraField());
                    Assert.Contains("Months", GlobalVars.GlobalDictionaryExtraFieldsByTable["Warranty"].Keys);
                    Assert.Contains(data.ExtraFieldsTables, x => x.Name == "Delivery");

                    manager.ExtraTableOrderDown();
                    var reopened = new ExtraFieldsManagerViewModel(data, false);
                    Assert.Equal(new[] { "Delivery", "Warranty" }, reopened.ExtraTables.Select(x => x.Name));
                    reopened.SelectedExtraTable = reopened.ExtraTables[1];
                    Assert.Equal("Months", reopened.ExtraFields.Single().Name);

                    reopened.DeleteTable();
                    Assert.Equal("Delivery", reopened.ExtraTables.Single().Name);
                    Assert.False(GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey("Warranty"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>A customer's extra table row is found by its Id, and an Id without a row is not.</summary>
        [Fact]
        public void AnExtraTablesRowExistsByItsId()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                Db.CurrentDatabase.ExecuteCommand("CREATE TABLE Warranty_Entity_extrafields (Id INT, Entity_KeyId VARCHAR(25), Months INT); INSERT INTO Warranty_Entity_extrafields VALUES (1, 'C1', 24)");
                var rows = new ExtraFieldsRegistryProvider("Warranty_Entity_extrafields", new System.Collections.Generic.List<string> { "Entity_KeyId" });
                Assert.Equal(new[] { true, false }, new[] { rows.Exists(1), rows.Exists(2) });
            }
        }
    }
}
