using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities.Brazil.IFood
{
    /// <summary>The choices of a new iFood payment match (IFoodConfigNewPaymentUI).</summary>
    public class IFoodPaymentMatchConfig : PaymentMatchConfig
    {
        public IFoodPaymentMatchConfig(List<IFoodPaymentMatch> existingMatches)
            : base(IFoodPaymentMatchTranslation.GetTypes(), IFoodPaymentMatchTranslation.GetMethods(),
                IFoodPaymentMatchTranslation.GetBrands(), IFoodPaymentMatchTranslation.GetMatches(),
                IFoodPaymentMatchTranslation.Na, IFoodPaymentMatchTranslation.Any,
                existingMatches.Select(x => Tuple.Create(x.IFoodPaymentType, x.IFoodPaymentMethod, x.IFoodPaymentBrand)))
        {
        }

        protected override bool IsCash(string methodKey)
        {
            return "CASH".Equals(methodKey, StringComparison.OrdinalIgnoreCase);
        }
    }
}
