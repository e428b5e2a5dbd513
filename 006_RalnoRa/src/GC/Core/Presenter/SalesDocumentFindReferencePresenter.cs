using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The search of the documents a document may reference (the document reference screen's
    /// FindReferencePresenter): the criteria of the search (type, series, entity) and the kind of
    /// reference it is for.
    /// </summary>
    public class SalesDocumentFindReferencePresenter
    {
        public SalesDocumentFindReferencePresenter(DocumentSelectionCriteria criteria, DocumentRelationType relationType)
        {
            Criteria = criteria;
            RelationType = relationType;
        }

        public DocumentSelectionCriteria Criteria { get; }

        public DocumentRelationType RelationType { get; }
    }
}
