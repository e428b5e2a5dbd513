using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Model;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// Entity templates (EntityModelManagerViewModel): an item saved as a new template is listed
    /// among the templates of items, and a new item made from it (as the sales document's automatic
    /// item creation makes one) carries its data; a template without a name is refused.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EntityModelJobTests
    {
        [Fact]
        public void AnItemSavedAsATemplateFillsANewItem()
        {
            using (new SalesDatabase())
            {
                ItemBE item = ItemBE.NewItem();
                item.Description = "Template item";
                var screen = new EntityModelManagerViewModel(item, EntityModelAction.New);
                Assert.False(screen.SaveModel());
                screen.Name = "Items of the shop";
                Assert.True(screen.SaveModel());

                EntityModel model = new EntityModelManagerViewModel(ItemBE.NewItem(), EntityModelAction.Update).EntityModelData.Single();
                Assert.Equal("Items of the shop", model.Name);
                ItemBE made = new EntityModelProvider().ApplyEntityModel(model, ItemBE.NewItem());
                Assert.Equal("Template item", made.Description);
            }
        }
    }
}
