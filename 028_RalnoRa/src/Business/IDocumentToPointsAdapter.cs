/*
 * Declares points calculation: CalculatePointsFor a document with parameters, then read GetPoints.
 */
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public interface IDocumentToPointsAdapter
    {
        void CalculatePointsFor(ItemTransactionDocument document, object[] parameters);
        decimal GetPoints();
    }
}
