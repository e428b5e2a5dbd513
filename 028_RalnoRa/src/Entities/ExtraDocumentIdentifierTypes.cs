/*
 * Negative identifiers for service orders (-2) and production orders (-3).
 */
namespace RalnoRa.Entities
{
    public enum ExtraDocumentIdentifierTypes
    {
        ServiceOrder = -2,
        ProductionOrder = -3
    }
}
