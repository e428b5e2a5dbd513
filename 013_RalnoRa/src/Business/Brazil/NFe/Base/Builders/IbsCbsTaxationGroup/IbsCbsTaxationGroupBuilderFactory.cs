/*
 * Chooses the IBS/CBS group builder for a CST indicator. The full group takes precedence when both
 * flags are set, competence adjustment comes second, and null means no group is built.
 */
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders.IbsCbsTaxationGroup;

public static class IbsCbsTaxationGroupBuilderFactory
{
    public static IIbsCbsTaxationGroupBuilder Create(IbsCbsCstIndicator cstIndicator) =>
        cstIndicator switch {
            { IsIbsCbsGroup: true } => new IbsCbsGroupBuilder(),
            { HasCompetenceAdjustment: true } => new CompetenceAdjustmentGroupBuilder(),
            _ => null,
        };
}
