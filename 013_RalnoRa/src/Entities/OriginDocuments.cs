namespace RalnoRa.Entities
{
    /// <summary>
    /// Type values of a document's single origin reference (OriginReference.Type): None while no
    /// origin is set.
    /// </summary>
    public static class OriginDocuments
    {
        public const int None = 0;
    }
}
