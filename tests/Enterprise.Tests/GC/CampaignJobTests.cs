using System;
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
    /// A campaign made on the back office's campaigns screen (as CampaignsView opens a new one): a
    /// week of 10% off item A on this terminal, saved with its line, is the campaign the POS loads
    /// for its terminal today.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CampaignJobTests
    {
        [Fact]
        public void ACampaignMadeOnTheScreenIsTheOneThePosFindsForItsTerminal()
        {
            using (new SalesDatabase())
            {
                GlobalVars.LoadListTerminals();
                GlobalVars.GlobalListCampaign = null;
                var screen = new CampaignsViewModel();
                screen.NewEntity(new CommandParameter("SalePromo"));
                screen.SalePromo.Description = "Week";
                screen.SalePromo.EndDate = DateTime.Today.AddDays(7);
                screen.PromoDetails.Add(new PromoItemBE { Type = PromoType.Item, Id = "A", Percentage = 10m });
                screen.CampaignTree.Single(x => x.Key == IniFile.Terminal.ToString()).IsChecked = true;
                screen.SaveEntity(null);

                SalesPromoBE campaign = Assert.Single(new CampaignProvider().GetAll(DateTime.Now, true));
                PromoItemBE line = Assert.Single(new CampaignProvider().GetAllForPromo(campaign.Id));
                Assert.Equal(new object[] { "Week", "A", 10m }, new object[] { campaign.Description, line.Id, line.Percentage });
            }
        }

        /// <summary>
        /// 10% off A from the third unit on an order of A lines of 1, 3 and 1: only the line that
        /// crosses the quantity is split (1 at the normal price, 2 at the campaign's); the last
        /// line stays whole.
        /// </summary>
        [Fact]
        public void AnAfterQuantityCampaignSplitsOnlyTheLineThatCrossesItsQuantity()
        {
            using (var database = new SalesDatabase())
            {
                ItemBE item = GlobalVars.GlobalDictionaryItems["A"];
                var campaign = new PromoItemBE { Type = PromoType.Item, Id = "A", Percentage = 10m, Quantity = 3m, AfterQuantity = true };
                var lines = new[] { 1m, 3m, 1m }.Select(quantity => new DocumentBodyBE { ItemKeyId = "A", SortLevel = 1, Quantity = quantity, RetailPrice = 10m }).ToList();

                new RalnoRa.Business.CampaignManager(database.Context).ApplyCampaignToList(campaign, item, ref lines);

                Assert.Equal(new[] { 1m, 1m, 1m, 2m }, lines.Select(body => body.Quantity));
            }
        }
    }
}
