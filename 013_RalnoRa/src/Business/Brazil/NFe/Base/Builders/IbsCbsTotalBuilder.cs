/*
 * Adds up the per-item IBS/CBS results and credit reversal groups of a document into a single
 * total group. Item amounts are summed as decimals. Reversal amounts are read back from the
 * formatted strings the reversal groups hold. Every sum is then formatted to two places. Deferral,
 * return and presumed-credit fields are always written as a fixed zero string. The reversal total
 * group is attached only when at least one reversal exists.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class IbsCbsTotalBuilder
    {
        private const string ZERO_VALUE = "0.00";
        public TIBSCBSMonoTot BuildTotal(IbsCbsTotalData ibsCbsTotalData)
        {
            // The per-item tax values were already rounded to two places by the calculator, so
            // each total equals the sum of the rounded item figures; an empty list gives 0 and a
            // null list makes Sum throw ArgumentNullException.
            decimal totalBaseValue = ibsCbsTotalData.AllIbsCbsDetails.Sum(x => x.BaseValue);
            decimal totalIbsState = ibsCbsTotalData.AllIbsCbsDetails.Sum(x => x.StateTax.TaxValue);
            decimal totalIbsMunicipal = ibsCbsTotalData.AllIbsCbsDetails.Sum(x => x.MunicipalTax.TaxValue);
            // IBS is reported both split and combined, e.g. state 10.00 plus municipal 5.00 gives
            // vIBS 15.00.
            decimal totalIbsTaxValue = totalIbsState + totalIbsMunicipal;
            decimal totalCbsValue = ibsCbsTotalData.AllIbsCbsDetails.Sum(x => x.FederalTax.TaxValue);

            // TEstornoCred stores its amounts as strings, so they are parsed back to decimal here
            // before summing.
            decimal totalCreditReversalIbs = ibsCbsTotalData.AllCreditReversals.Sum(x => FiscalFormatHelper.TryParseFiscalDecimal(x.vIBSEstCred));
            decimal totalCreditReversalCbs = ibsCbsTotalData.AllCreditReversals.Sum(x => FiscalFormatHelper.TryParseFiscalDecimal(x.vCBSEstCred));

            var total = new TIBSCBSMonoTot
            {
                vBCIBSCBS = FiscalFormatHelper.FormatDecimal(totalBaseValue, 2),
                gIBS = new TIBSCBSMonoTotGIBS
                {
                    gIBSUF = new TIBSCBSMonoTotGIBSGIBSUF
                    {
                        vIBSUF = FiscalFormatHelper.FormatDecimal(totalIbsState, 2),
                        vDif = ZERO_VALUE,
                        vDevTrib = ZERO_VALUE,
                    },
                    gIBSMun = new TIBSCBSMonoTotGIBSGIBSMun
                    {
                        vIBSMun = FiscalFormatHelper.FormatDecimal(totalIbsMunicipal, 2),
                        vDif = ZERO_VALUE,
                        vDevTrib = ZERO_VALUE,
                    },
                    vIBS = FiscalFormatHelper.FormatDecimal(totalIbsTaxValue, 2),
                    vCredPres = ZERO_VALUE,
                    vCredPresCondSus = ZERO_VALUE
                },
                gCBS = new TIBSCBSMonoTotGCBS
                {
                    vCBS = FiscalFormatHelper.FormatDecimal(totalCbsValue, 2),
                    vDif = ZERO_VALUE,
                    vDevTrib = ZERO_VALUE,
                    vCredPres = ZERO_VALUE,
                    vCredPresCondSus = ZERO_VALUE
                },

            };

            // An empty reversal list leaves gEstornoCred unset instead of writing zero amounts,
            // although the zero sums above are still computed.
            if (ibsCbsTotalData.AllCreditReversals.Any())
            {
                total.gEstornoCred = new TIBSCBSMonoTotGEstornoCred
                {
                    vCBSEstCred = FiscalFormatHelper.FormatDecimal(totalCreditReversalCbs, 2),
                    vIBSEstCred = FiscalFormatHelper.FormatDecimal(totalCreditReversalIbs, 2)
                };
            }

            return total;
        }

        /// <summary>
        /// Input bag for BuildTotal; both lists must be set, since each is enumerated without a
        /// null check.
        /// </summary>
        public class IbsCbsTotalData
        {
            public List<IbsCbsTaxCalculator.IbsCbsCalculationResult> AllIbsCbsDetails { get; set; }
            public List<TEstornoCred> AllCreditReversals { get; set; }
        }
    }
}
