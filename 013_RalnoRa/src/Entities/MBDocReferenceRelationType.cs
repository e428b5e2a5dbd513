namespace RalnoRa.Entities
{
    /// <summary>
    /// What the RelatedGuid of an MB reference points at (stored as MBReferences.RelationType).
    /// </summary>
    public enum MBDocReferenceRelationType
    {
        None = 0,
        Document = 1,
        SalesDocument = Document,
        Receipt = 2
    }
}
