/*
 * Implicit values: DocumentRelationAnyDiretion is 0 and the default, AsOrigin 1, AsDestination 2.
 */
namespace RalnoRa.Entities
{
    public enum DocumentRelationDirection
    {
        DocumentRelationAnyDiretion,
        DocumentRelationAsOrigin,
        DocumentRelationAsDestination
    }
}
