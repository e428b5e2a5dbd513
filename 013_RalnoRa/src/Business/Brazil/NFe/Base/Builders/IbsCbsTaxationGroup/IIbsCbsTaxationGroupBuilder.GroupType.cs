using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;

public partial interface IIbsCbsTaxationGroupBuilder
{
    /// <summary>
    /// Returns object so each layout can supply its own group type.
    /// </summary>
}
