using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The item categories list the item screen opens (GenericCrudViewModel over its presenter, as
    /// GenericCrudView drives it): a category typed in is stored on OK and read back by the next
    /// list; one deleted is gone from the database.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemCategoriesListJobTests
    {
        [Fact]
        public void ACategoryIsStoredOnOkAndDeletedAtOnce()
        {
            using (new SalesDatabase())
            {
                var list = new GenericCrudViewModel<ItemCategories>(new ItemCategoriesPresenter());
                var added = (ItemCategories)list.AddNew();
                added.Description = "Organic";
                Assert.True(list.Save());

                var again = new GenericCrudViewModel<ItemCategories>(new ItemCategoriesPresenter());
                ItemCategories stored = again.Data.Single(x => x.Description == "Organic");
                Assert.Equal("Description", again.PropertyName);

                Assert.True(again.Delete(stored));
                Assert.DoesNotContain(new ItemCategoriesPresenter().GetEntityList(), x => x.Description == "Organic");
            }
        }
    }
}
