/*
 * Builds the full IBS/CBS taxation group for one item. BuildGroup calls three private helpers, one
 * each for the state, municipal and federal subgroups, and nests their output in a TCIBS together
 * with the base value. Each subgroup takes its rate from ItemTaxesBrazil and its tax value and
 * reduction group from the calculation result. The state and municipal helpers also hand back
 * their raw decimal tax value, so the combined vIBS can be summed before formatting.
 */
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;

public class IbsCbsGroupBuilder : IIbsCbsTaxationGroupBuilder
{
    public object BuildGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil)
    {
        var IbsStateGroupResult = BuildStateTaxGroup(ibsCbsTaxes, taxesBrazil);
        var IbsMunicipalGroupResult = BuildMunicipalTaxGroup(ibsCbsTaxes, taxesBrazil);
        var cbsFederalGroup = BuildFederalTaxGroup(ibsCbsTaxes, taxesBrazil);
        // Rates are formatted to four decimals and monetary values to two throughout this group.
        var ibsCbsTaxGroup = new TCIBS() {
            vBC = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.BaseValue, 2),
            gIBSUF = IbsStateGroupResult.Group,
            gIBSMun = IbsMunicipalGroupResult.Group,
            vIBS = FiscalFormatHelper.FormatDecimal(IbsStateGroupResult.TaxValue + IbsMunicipalGroupResult.TaxValue, 2),
            gCBS = cbsFederalGroup, 
        };
    
        return ibsCbsTaxGroup;
    }

    /// <summary>
    /// Returns the formatted state subgroup together with its unformatted tax value, which
    /// BuildGroup needs for the vIBS total.
    /// </summary>
    private IbsStateGroupResult BuildStateTaxGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil)
    {
        var taxGroup = new TCIBSGIBSUF() {
            pIBSUF = FiscalFormatHelper.FormatDecimal(taxesBrazil.IbsStateRate, 4),
            vIBSUF = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.StateTax.TaxValue, 2),
            gRed = ibsCbsTaxes.StateTax.ReductionGroup
        };

        return new IbsStateGroupResult { Group = taxGroup, TaxValue = ibsCbsTaxes.StateTax.TaxValue };
    }

    /// <summary>
    /// Same as the state helper, but for the municipal share of IBS.
    /// </summary>
    private IbsMunicipalGroupResult BuildMunicipalTaxGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil)
    {
        var taxGroup = new TCIBSGIBSMun() {
            pIBSMun = FiscalFormatHelper.FormatDecimal(taxesBrazil.IbsMunicipalityRate, 4),
            vIBSMun = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.MunicipalTax.TaxValue, 2),
            gRed = ibsCbsTaxes.MunicipalTax.ReductionGroup,
        };

        return new IbsMunicipalGroupResult { Group = taxGroup, TaxValue = ibsCbsTaxes.MunicipalTax.TaxValue };
    }
    
    /// <summary>
    /// CBS has no sibling to sum with, so only the schema group is returned.
    /// </summary>
    private TCIBSGCBS BuildFederalTaxGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil)
    {
        return new TCIBSGCBS() {
            pCBS = FiscalFormatHelper.FormatDecimal(taxesBrazil.CbsFederalRate, 4),
            vCBS = FiscalFormatHelper.FormatDecimal(ibsCbsTaxes.FederalTax.TaxValue, 2),
            gRed = ibsCbsTaxes.FederalTax.ReductionGroup,
        };
    }

    /// <summary>
    /// Pairs the schema group with the decimal it was built from, so callers can do arithmetic
    /// without parsing formatted strings.
    /// </summary>
    private sealed class IbsStateGroupResult
    {
        public TCIBSGIBSUF Group { get; set; }

        public decimal TaxValue { get; set; }
    }

    private sealed class IbsMunicipalGroupResult
    {
        public TCIBSGIBSMun Group { get; set; }

        public decimal TaxValue { get; set; }
    }
}
