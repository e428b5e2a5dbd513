using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFSe.Messages;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// The NFS-e calls of the sale and void steps that work on the stored header and lines; the
    /// work is NFSeManager's.
    /// </summary>
    public static class NFSeBO
    {
        public static bool IsActive => NFSeManager.IsActive;

        /// <summary>
        /// Issues the NFS-e of the sale and returns the lot that was authorised; null when NFS-e is
        /// off. A null service description keeps the item's own text.
        /// </summary>
        public static NFSeDelivery Send(DbUniversal dbContext, DocumentHeaderBE header, List<DocumentBodyBE> bodyList, string serviceDescription)
        {
            if (!IsActive)
                return null;

            var document = new SalesDocumentProvider(dbContext).BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);
            return new NFSeManager(dbContext).Send(document, serviceDescription, out _);
        }

        /// <summary>
        /// A sale with no NFS-e record has nothing to cancel and counts as success. The header's
        /// StatusReason is not sent: the city service takes no reason.
        /// </summary>
        public static bool VoidDocument(DbUniversal dbContext, DocumentHeaderBE header, List<DocumentBodyBE> bodyList, SalesNFCeBE salesNFCe)
        {
            if (!IsActive)
                return false;

            if (salesNFCe == null)
                return true;

            var document = new SalesDocumentProvider(dbContext).BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);
            return new NFSeManager(dbContext).VoidDocument(document, salesNFCe);
        }
    }
}
