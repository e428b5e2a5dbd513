using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>The choices of a new PediZap payment match (PediZapConfigNewPaymentUI).</summary>
    public class PediZapPaymentMatchConfig : PaymentMatchConfig
    {
        public PediZapPaymentMatchConfig(List<PediZapPaymentMatch> existingMatches)
            : base(PediZapPaymentMatchTranslation.Types, PediZapPaymentMatchTranslation.Methods,
                PediZapPaymentMatchTranslation.Brands, PediZapPaymentMatchTranslation.GetMatches(),
                PediZapPaymentMatchTranslation.Na, PediZapPaymentMatchTranslation.Any,
                existingMatches.Select(x => Tuple.Create(x.PaymentType, x.PaymentMethod, x.PaymentBrand)))
        {
        }

        protected override bool IsCash(string methodKey)
        {
            return "dinheiro".Equals(methodKey, StringComparison.OrdinalIgnoreCase);
        }
    }
}
