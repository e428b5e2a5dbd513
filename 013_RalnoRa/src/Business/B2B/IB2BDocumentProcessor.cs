/*
 * Processes an item transaction document for an entity and returns the outcome as a function
 * response.
 */
using RalnoRa.Entities;

namespace RalnoRa.Business.B2B
{
	public interface IB2BDocumentProcessor
	{
		FunctionResponse<ItemTransactionDocument> ProcessDocument(Entity entity, ItemTransactionDocument document);
	}
}
