using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The advanced discounts screen (ribbon AdvancedDiscount): a new offer (buy 3 of item A, get 1)
    /// on every day for terminal 1, saved from the screen, is among the discounts the program uses
    /// and is stored with its offer.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class AdvancedDiscountJobTests
    {
        [Fact]
        public void AnOfferSavedOnTheScreenIsStoredAndUsed()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    AdvancedDiscountManager.Discounts = null;
                    var screen = new AdvancedDiscountViewModel();
                    screen.NewEntity();
                    AdvancedDiscount offer = screen.Model;
                    offer.Description = "3 for 2";
                    offer.WeekDaysAvailability = (WeekDay)0x7F;
                    offer.IncludedTerminals = new[] { 1 };
                    var template = (OffersTemplate)offer.Object;
                    template.TriggerAmount = 3;
                    template.OfferAmount = 1;
                    template.EligibleIdList = new List<string> { "A" };
                    screen.SaveEntity(new CommandParameter("save"));

                    Assert.Contains(AdvancedDiscountManager.Discounts, x => x.Id == offer.Id);
                    AdvancedDiscount stored = Assert.Single(new AdvancedDiscountProvider().GetAll());
                    Assert.Equal("3 for 2", stored.Description);
                    Assert.Equal(new object[] { 3m, 1m, "A" }, new object[] { ((OffersTemplate)stored.Object).TriggerAmount, ((OffersTemplate)stored.Object).OfferAmount, ((OffersTemplate)stored.Object).EligibleIdList.Single() });
                }
            }
            finally
            {
                AdvancedDiscountManager.Discounts = null;
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// Buy 2, get 1 on item A: four units hold one whole group of three, so one unit is offered.
        /// </summary>
        [Fact]
        public void AnOfferGivesOnlyWholeGroupsFreeUnits()
        {
            Dictionary<string, ItemBE> items = GlobalVars.GlobalDictionaryItems;
            GlobalVars.GlobalDictionaryItems = new Dictionary<string, ItemBE>(StringComparer.InvariantCultureIgnoreCase) { { "A", new ItemBE { KeyId = "A" } } };
            try
            {
                var template = new OffersTemplate { TriggerAmount = 2, OfferAmount = 1, EligibleIdList = new List<string> { "A" } };
                var line = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "A", Quantity = 4 };
                AdvancedDiscountSettings offered = Assert.Single(template.ApplyDiscount(new DocumentHeaderBE(), new List<DocumentBodyBE> { line }));
                Assert.Equal(1m, offered.Amount);
            }
            finally
            {
                GlobalVars.GlobalDictionaryItems = items;
            }
        }
    }
}
