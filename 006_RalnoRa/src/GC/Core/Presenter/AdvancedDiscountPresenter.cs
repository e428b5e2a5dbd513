using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter of the advanced discounts screen: the discounts the configuration screens share in
    /// AdvancedDiscountManager.Discounts (read on first use), saved and deleted through the provider.
    /// </summary>
    public class AdvancedDiscountPresenter : GlobalListPresenter<AdvancedDiscount>
    {
        private readonly AdvancedDiscountProvider _provider = new AdvancedDiscountProvider();

        protected override List<AdvancedDiscount> List => AdvancedDiscountManager.Discounts;

        protected override bool Same(AdvancedDiscount a, AdvancedDiscount b) => a.Id == b.Id;

        protected override bool SaveToDatabase(AdvancedDiscount value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(AdvancedDiscount value) => _provider.Delete(value);
    }
}
