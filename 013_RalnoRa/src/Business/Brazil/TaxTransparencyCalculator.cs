using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business.Brazil
{
    public static class TaxTransparencyCalculator
    {
        /// <summary>
        /// calcula o valor estimado de impostos e o percentual de impostos de uma transação, considerando os itens do ncm desses itens
        /// </summary>
        public static (decimal taxValue, decimal taxPercentage) Calculate(DocumentHeaderBE document, List<DocumentBodyBE> details)
        {
            ItemBE itemEntity;
            decimal percentageToBeUsed = 0;
            decimal totalTaxes = 0;

            foreach (var doc in details)
            {
                // Find returns null when no item matches the key; such a line adds no tax.
                itemEntity = Utils.GlobalVars.GlobalListItemBE.Find(i => i.KeyId == doc.ItemKeyId);
                if (itemEntity == null)
                    continue;
                var ncm = Utils.GlobalVars.GlobalListNcmBE?.Find(l => l.Code == itemEntity.NcmCode);

                if (ncm != null)
                {
                    // NcmRegion 0 takes the national rate; every other region takes the imported
                    // rate.
                    percentageToBeUsed = itemEntity.NcmRegion == 0 ? ncm.NationalTax : ncm.ImportedTax;
                    // Rates are percentages, so a line total of 200 at 13.45 adds 26.90.
                    totalTaxes += (doc.Total * percentageToBeUsed / 100);
                }
                else
                {
                    totalTaxes += Decimal.Zero;
                }
            }

            // The result is a fraction, not a percentage: 26.90 over a total of 200 gives 0.1345.
            // A zero or negative total yields zero instead of dividing by zero.
            var taxPercentage = document.Total <= 0 ? Decimal.Zero : totalTaxes / document.Total;

            return (totalTaxes, taxPercentage);
        }
    }
}
