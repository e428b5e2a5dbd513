/*
 * Builds the IBS/CBS tax group for one item at a time and keeps, across calls, the calculation
 * results and credit-reversal groups the item totals need. For each item it looks up the tax
 * classification and CST indicators, runs IbsCbsTaxCalculator, and lets a factory-chosen group
 * builder fill the group. GetIbsCbsTotal later passes everything collected to IbsCbsTotalBuilder.
 * The lists are only ever appended to, so one instance covers one document's items.
 */
using System.Collections.Generic;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;
using static RalnoRa.Business.Brazil.NFe.Base.TaxCalculators.IbsCbsTaxCalculator;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class NFeIbsCbsDetailsBuilder
    {
        private readonly List<TEstornoCred> _allCreditReversals = new();
        private readonly List<IbsCbsCalculationResult> _allIbsCbsCalculations = new();
        private readonly IbsCbsTotalBuilder _ibsCbsTotalBuilder = new();
        private readonly CreditReversalGroupBuilder _creditReversalGroupBuilder = new();

        public TTribNFe GetIbsCbsDetails(ItemTaxesBrazil taxesBrazil, decimal baseValue)
        {
            // Codes are zero-padded to fixed widths. For example, CST 0 becomes "000" and
            // classification 1 becomes "000001".
            var ibsCbs = new TTribNFe
            {
                CST = taxesBrazil.IbsCbsCstCode.ToString().PadLeft(3, '0'),
                cClassTrib = taxesBrazil.IbsCbsClassificationCode.ToString().PadLeft(6, '0')
            };
            var ibsCbsTaxClassification = IbsCbsTaxClassificationManager.GetIbsCbsTaxClassification(taxesBrazil.IbsCbsCstCode, taxesBrazil.IbsCbsClassificationCode);
            var ibsCbsCstIndicator = IbsCbsCstIndicator.GetIndicators(taxesBrazil.IbsCbsCstCode);

            var calculator = new IbsCbsTaxCalculator();
            var calculationResult = calculator.CalculateIbsCbsTaxes(ibsCbsTaxClassification, ibsCbsCstIndicator,taxesBrazil, baseValue);

            var groupBuilder = IbsCbsTaxationGroupBuilderFactory.Create(ibsCbsCstIndicator);
            // When the factory returns no builder for the CST indicators, Item is left null.
            ibsCbs.Item = groupBuilder?.BuildGroup(calculationResult, taxesBrazil);

            // Only calculations whose group came out as TCIBS are kept for the IBSCBSTot totals.
            // Other group types still return their detail but do not count toward the totals.
            if (ibsCbs.Item is TCIBS)
            {
                _allIbsCbsCalculations.Add(calculationResult);
            }

            // monta gEstornoCred e guarda os vIBS/vCBS para consolidar em IBSCBSTot.gEstornoCred
            ibsCbs.gEstornoCred = _creditReversalGroupBuilder.BuildGroup(ibsCbsTaxClassification, calculationResult);
            // Items without a credit reversal get a null gEstornoCred and add nothing to the
            // reversal list.
            if (ibsCbs.gEstornoCred != null)
            {
                _allCreditReversals.Add(ibsCbs.gEstornoCred);
            }

            return ibsCbs;
        }

        /// <summary>
        /// Gives totals over every item processed so far, so it must be called after all items have
        /// gone through GetIbsCbsDetails.
        /// </summary>
        public TIBSCBSMonoTot GetIbsCbsTotal()
        {
            // Delega ao IbsCbsTotalBuilder a montagem do IBSCBSTot.
            return _ibsCbsTotalBuilder.BuildTotal(new IbsCbsTotalBuilder.IbsCbsTotalData
            {
                AllIbsCbsDetails = _allIbsCbsCalculations,
                AllCreditReversals = _allCreditReversals
            });
        }
    }
}
