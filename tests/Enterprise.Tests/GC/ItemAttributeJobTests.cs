using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The item attributes screen (ItemAttributeViewModel, as the ribbon opens it): an attribute
    /// saved with values typed in the grid and one moved up is stored and cached with the values in
    /// that order; once an item uses a value, that value can no longer be changed or removed.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemAttributeJobTests
    {
        [Fact]
        public void AnAttributeIsStoredWithItsValuesInOrderAndAUsedValueIsKept()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            // The program's attributes cache is static: the SQLite tests after this one must not see this database's attribute.
            var attributes = new Dictionary<int, ItemAttribute>(GlobalVars.GlobalDicItemAttribute);
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new ItemAttributeViewModel();
                    screen.ItemAttribute.Name = "Size";
                    foreach (string text in new[] { "S", "M", "L" })
                    {
                        // The grid's new row: added to the values, then given its id.
                        var value = new ItemAttributeValue { Value = text };
                        screen.ItemAttribute.Values.Add(value);
                        screen.SelectedItemAttributeValue = value;
                        screen.NewItemAttributeValue();
                    }
                    screen.ItemAttributeOrderUp();
                    screen.SaveEntity(null);

                    ItemAttribute stored = GlobalVars.GlobalDicItemAttribute[screen.ItemAttribute.Id];
                    Assert.Equal(new[] { "S", "L", "M" }, stored.Values.Select(x => x.Value));
                    Assert.Equal(new[] { 1, 3, 2 }, stored.Values.Select(x => x.Id));

                    Db.CurrentDatabase.ExecuteCommand("INSERT INTO ItemAttributeMapping (ItemKeyId, AttributeId, AttributeValueId) VALUES ('T1', @a, 3)",
                        Db.CurrentDatabase.CreateParameter("@a", stored.Id));
                    var reopened = new ItemAttributeViewModel();
                    reopened.SetItemAttribute(stored);
                    reopened.SelectedItemAttributeValue = reopened.ItemAttribute.Values[1];
                    Assert.False(reopened.CanEditDeleteAttributeValue());
                    reopened.SelectedItemAttributeValue = reopened.ItemAttribute.Values[0];
                    Assert.True(reopened.CanEditDeleteAttributeValue());
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
                GlobalVars.GlobalDicItemAttribute = attributes;
            }
        }

        [Fact]
        public void PreloadingTheAttributesScreenBuildsNoItemScreen()
        {
            using (new SalesDatabase())
            {
                // As the view manager preloads a cached screen (ViewHelper.CreateEntityView): through the factory the program registers.
                var factory = new RalnoRa.GC.Factories.ItemAttributeViewFactory(null);
                Assert.Null(factory.PreloadView(new ItemAttributeViewModel()));
            }
        }
    }
}
