using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    public partial class PosSessionJobTests
    {
        /// <summary>
        /// A promotion on sale lines made on the POS's promotions screen (SalesDiscountsPromosConfigUI), its line template's
        /// type row 1 ("%") at 10, saved, then read back as the next start reads the promotions: it takes 10% of a line
        /// (2.00 of 2 x 10.00), on SQLite and on MariaDB.
        /// </summary>
        [Fact]
        public void LineTemplatePromotionIsReadBackAsTheScreenSavedIt()
        {
            try
            {
                _db.CheckAlsoOnMariaDb(database =>
                {
                    AdvancedDiscountManager.Discounts = null;
                    var screen = new SalesDiscountsPromosConfigUI(null, null);
                    Field<ComboBox>(screen, "_cmbModel").Active = AdvancedDiscountManager.DiscountTemplates.IndexOf(typeof(DiscountInDocumentLineTemplate));
                    DiscountInDocumentLineTemplateView template = Widgets(screen).OfType<DiscountInDocumentLineTemplateView>().Single();
                    Field<ComboBox>(template, "_cmbType").Active = 1;
                    Field<EntryXD>(template, "_entryDiscount").Text = "10";
                    Field<EntryXD>(screen, "_entryDescription").Text = "Ten percent";
                    Field<CheckButton>(screen, "_cbActive").Active = true;
                    screen.FormButtonSave.Click();

                    AdvancedDiscountManager.LoadDiscounts();
                    var header = new DocumentHeaderBE { HasTaxIncludedPrices = true, OriginalCurrency = new DocumentCurrencyBE { DecimalItemPlaces = 2 } };
                    var line = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "A", Quantity = 2, RetailPrice = 10m };
                    AdvancedDiscountSettings discount = Assert.Single(new AdvancedDiscountManager().ApplyLineDiscounts(header, new List<DocumentBodyBE> { line }));
                    Assert.True(discount.Amount == 2m, database + ": " + discount.Amount);
                });
            }
            finally
            {
                AdvancedDiscountManager.Discounts = null;
            }
        }

        /// <summary>
        /// On the campaigns screen (SalesPromoUI) of the started POS, a campaign for terminal 1 on item A from in 5 days to in
        /// 10 days is saved while campaign 1, for the same terminal and item, runs until in 2 days: the two never meet, so it
        /// is stored, not refused as overlapping.
        /// </summary>
        [Fact]
        public void CampaignStartingAfterARunningOneEndsIsSaved()
        {
            var main = StartPos();
            DateTime today = GlobalVars.GlobalXConfigBE.SessionDate.Date;
            var campaigns = new RalnoRa.Data.CampaignProvider();
            campaigns.Save(new SalesPromoBE { Id = 1, Description = "Running", InitialDate = today.AddDays(-5), EndDate = today.AddDays(2), TerminalList = new[] { "1" },
                PromoItems = new List<PromoItemBE> { new PromoItemBE { Id = "A", Type = PromoType.Item, Percentage = 10 } } }, true, true);
            List<SalesPromoBE> loaded = GlobalVars.GlobalListCampaign;
            var screen = new SalesPromoUI(main);
            try
            {
                Field<EntryXD>(screen, "txPromoDescription").Text = "Next week";
                Field<XDctrDateCalendarWT>(screen, "clPromoInitialDate").Value = today.AddDays(5);
                Field<XDctrDateCalendarWT>(screen, "clPromoEndDate").Value = today.AddDays(10);
                Field<SalesPromoBE>(screen, "currentSale").TerminalList = new[] { "1" };
                Field<global::DalnoTo.DataGridList<PromoItemBE>>(screen, "gridItems").AddDocument(new PromoItemBE { Id = "A", Type = PromoType.Item, Percentage = 20 });
                Field<XDctrButtonWT>(screen, "btSave").Click();
                Assert.True(campaigns.Get(2)?.Description == "Next week", string.Join("|", _messages));
            }
            finally
            {
                // The screen loads the campaigns into the program's list; the next tests sell A without them.
                screen.Destroy();
                GlobalVars.GlobalListCampaign = loaded;
            }
        }

        /// <summary>
        /// A line promotion of 2.00 off each unit (the line template's amount type) on 3 units of an item at 1.50: the
        /// 6.00 it would take is more than the line's 4.50, so the line keeps its discount (none), not 133.33%, which
        /// would make its price negative.
        /// </summary>
        [Fact]
        public void AmountOffEachUnitAboveTheItemsPriceLeavesTheLineUndiscounted()
        {
            var template = new DiscountInDocumentLineTemplate { SelectedCalcType = AdvancedDiscountSettings.ChangeType.DiscountAmount, Discount = 2m };
            var header = new DocumentHeaderBE { HasTaxIncludedPrices = true, OriginalCurrency = new DocumentCurrencyBE { DecimalItemPlaces = 2 } };
            var line = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "A", Quantity = 3, RetailPrice = 1.5m, TotalAmount = 4.5m, Discount = "0" };
            AdvancedDiscountSettings setting = Assert.Single(template.ApplyDiscount(header, new List<DocumentBodyBE> { line }));

            Assert.False(AdvancedDiscountSettingsChanges.DetailDiscountAmountAdvancedDiscount(header, line, setting));
            Assert.Equal("0", line.Discount);
        }
    }
}
