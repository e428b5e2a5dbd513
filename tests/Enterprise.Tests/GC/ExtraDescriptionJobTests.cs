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
    /// An item's extra descriptions (ExtraDescriptionViewModel, as the item screen opens them): a
    /// title and text per language are stored together; reopened, a language edited again replaces
    /// its text and a removed one is gone once saved.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExtraDescriptionJobTests
    {
        [Fact]
        public void AnItemsDescriptionsPerLanguageAreStoredAndEditedAgain()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                var screen = new ExtraDescriptionViewModel("A1", ExtraDescriptionType.Item);
                foreach (string language in new[] { "pt", "en" })
                {
                    screen.CurrentDescription.IsoCode = language;
                    screen.CurrentDescription.Title = "Title " + language;
                    screen.SaveItemDescription();
                }
                Assert.True(screen.Save());

                var reopened = new ExtraDescriptionViewModel("A1", ExtraDescriptionType.Item);
                reopened.SelectedDescription = reopened.Translations.Single(x => x.IsoCode == "en");
                reopened.SetItemDescription();
                reopened.CurrentDescription.Title = "Coffee";
                reopened.SaveItemDescription();
                reopened.SelectedDescription = reopened.Translations.Single(x => x.IsoCode == "pt");
                reopened.DeleteItemDescription();
                Assert.True(reopened.Save());

                ItemDescription stored = new ItemDescriptionProvider().GetAllItemDescriptionsForKey("A1", ExtraDescriptionType.Item).Single();
                Assert.Equal("en", stored.IsoCode);
                Assert.Equal("Coffee", stored.Title);
            }
        }
    }
}
