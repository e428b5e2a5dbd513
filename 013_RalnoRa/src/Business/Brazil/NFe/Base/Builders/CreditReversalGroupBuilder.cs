using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Business.Brazil.NFe.Enum;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class CreditReversalGroupBuilder
    {
        /// <summary>
        /// Builds the credit reversal group when required
        /// </summary>
        /// <param name="ibsCbsTaxClassification">The tax classification</param>
        /// <param name="ibsCbsTaxes">The calculated taxes</param>
        /// <returns>Credit reversal group or null if not required</returns>
        public TEstornoCred BuildGroup(
            IbsCbsTaxClassification ibsCbsTaxClassification,
            IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes)
        {
            // The group is built when the classification requires it or the debit note is an
            // inventory loss; either condition alone is enough.
            if (!ibsCbsTaxClassification.IsCreditReversalGroupRequired && DFeIssueData.DebitNoteType != DebitNoteType.InventoryLoss)
                return null;

            // IBS reversal combines the state and municipal values, so a result with a null
            // StateTax or MunicipalTax throws here.
            return new TEstornoCred
            {
                vIBSEstCred = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.StateTax.TaxValue + ibsCbsTaxes.MunicipalTax.TaxValue, 2),
                vCBSEstCred = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.FederalTax.TaxValue, 2)
            };
        }
    }
}
