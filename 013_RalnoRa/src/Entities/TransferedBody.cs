/*
 * Pairs a Guid with a DocumentBodyBE. Both are set only by the constructor, though the body object
 * itself can still be changed.
 */
namespace RalnoRa.Entities
{
    public struct TransferedBody
    {
        public TransferedBody(System.Guid originalGuid, DocumentBodyBE body) {
            this.OriginalGuid = originalGuid;
            this.Body = body;
        }

        public System.Guid OriginalGuid { get; }
        public DocumentBodyBE Body { get; }
    }
}
