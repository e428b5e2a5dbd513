/*
 * Contract for turning a calculated IBS/CBS result plus item tax data into a schema group,
 * returned untyped.
 */
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;

public partial interface IIbsCbsTaxationGroupBuilder {
    object BuildGroup(IbsCbsTaxCalculator.IbsCbsCalculationResult ibsCbsTaxes, ItemTaxesBrazil taxesBrazil);
}
