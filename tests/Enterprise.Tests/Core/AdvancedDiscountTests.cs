using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class AdvancedDiscountTests
    {
        private static readonly DateTime Today = new DateTime(2026, 3, 11);
        private const int Terminal = 4;

        public AdvancedDiscountTests()
        {
            // The program loads its phrases at start; the discount templates read them.
            if (Localization.Language == null)
                Localization.Language = new Languages();
        }

        private static AdvancedDiscount LineDiscount(int order, string item, decimal percentage, bool cumulative = true)
        {
            return new AdvancedDiscount
            {
                Id = Guid.NewGuid(),
                Active = true,
                IncludedTerminals = new[] { Terminal },
                WeekDaysAvailability = (WeekDay)0x7F,
                StartDate = Today.AddDays(-1),
                EndDate = Today.AddDays(1),
                Order = order,
                Cumulative = cumulative,
                AppliedTo = AdvancedDiscount.AppliesTo.Line,
                Object = new DiscountInDocumentLineTemplate
                {
                    EligibleIdList = new List<string> { item },
                    SelectedCalcType = AdvancedDiscountSettings.ChangeType.DiscountPercentage,
                    Discount = percentage
                }
            };
        }

        private static readonly DocumentHeaderBE Header = new DocumentHeaderBE
        {
            HasTaxIncludedPrices = true,
            OriginalCurrency = new DocumentCurrencyBE { DecimalItemPlaces = 2 }
        };

        private static DocumentBodyBE Line(string item, decimal quantity, decimal price)
        {
            return new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = item, Quantity = quantity, RetailPrice = price };
        }

        [Fact]
        public void LineDiscountValidHereAndTodayTakesItsPercentageOfItsItemsLines()
        {
            AdvancedDiscount expired = LineDiscount(1, "A", 50);
            expired.EndDate = Today.AddDays(-1);
            AdvancedDiscount otherTerminal = LineDiscount(2, "A", 40);
            otherTerminal.IncludedTerminals = new[] { Terminal + 1 };
            AdvancedDiscountManager.Discounts = new List<AdvancedDiscount> { expired, otherTerminal, LineDiscount(3, "A", 10) };

            DocumentBodyBE coffee = Line("A", 3, 9.99m);
            List<AdvancedDiscountSettings> settings = new AdvancedDiscountManager(Today, Terminal)
                .ApplyLineDiscounts(Header, new List<DocumentBodyBE> { coffee, Line("B", 1, 5m) });

            AdvancedDiscountSettings setting = Assert.Single(settings);
            Assert.Equal(coffee.Guid, setting.AffectedObjectId);
            Assert.Equal(2.997m, setting.Amount);
        }

        [Fact]
        public void CustomerFilteredDiscountAppliesOnlyToItsCustomersAndANonCumulativeOneEndsTheRun()
        {
            AdvancedDiscount forLisbon = LineDiscount(1, "A", 20, cumulative: false);
            forLisbon.TargetObject = new FilterCriteriaGroup
            {
                Criterias = new List<FilterCriteria> { new FilterCriteriaOperator { VariableName = "City", Operation = "==", Value = "Lisboa" } }
            };
            AdvancedDiscountManager.Discounts = new List<AdvancedDiscount> { forLisbon, LineDiscount(2, "A", 10) };
            var lines = new List<DocumentBodyBE> { Line("A", 1, 10m) };

            var manager = new AdvancedDiscountManager(Today, Terminal);
            manager.LoadDiscountsForTarget(new AdvancedDiscountTarget { City = "Porto" });
            Assert.Equal(new[] { 1m }, manager.ApplyLineDiscounts(Header, lines).Select(x => x.Amount));

            manager.LoadDiscountsForTarget(new AdvancedDiscountTarget { City = "Lisboa" });
            Assert.Equal(new[] { 2m }, manager.ApplyLineDiscounts(Header, lines).Select(x => x.Amount));
        }
    }
}
