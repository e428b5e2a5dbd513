/*
 * Builds the competence-adjustment group for one item, putting the summed state and municipal tax
 * values into vIBS and the federal value into vCBS, both at two decimals, and tagging it with the
 * assessment period from DFeIssueData.
 */
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;

public class CompetenceAdjustmentGroupBuilder : IIbsCbsTaxationGroupBuilder
{
    public object BuildGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil)
    {
        var ibsStateTaxValue = ibsCbsTaxes.StateTax.TaxValue;
        var ibsMunicipalTaxValue = ibsCbsTaxes.MunicipalTax.TaxValue;
        var cbsFederalTaxValue = ibsCbsTaxes.FederalTax.TaxValue;
        var ibsCbsAdjustment = new TAjusteCompet();
        // A null assessment period leaves competApur null; otherwise it is written as four-digit
        // year, hyphen, two-digit month.
        ibsCbsAdjustment.competApur = DFeIssueData.TaxAssessmentPeriod?.ToString("yyyy-MM");
        ibsCbsAdjustment.vIBS = FiscalFormatHelper.FormatDecimal(ibsStateTaxValue + ibsMunicipalTaxValue, 2);
        ibsCbsAdjustment.vCBS = FiscalFormatHelper.FormatDecimal(cbsFederalTaxValue, 2);
    
        return ibsCbsAdjustment;
    }
}
