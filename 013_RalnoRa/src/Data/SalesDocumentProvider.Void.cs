using System;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Voids the stored sale with this guid on the current database (see <see cref="Void"/>);
        /// false when there is no such document or it cannot be voided.
        /// </summary>
        public static bool VoidSalesDocument(Guid documentGuid)
        {
            var provider = new SalesDocumentProvider();
            var header = new DocumentHeaderProvider(provider._currentDb).Get(documentGuid, "DocumentsHeaders");
            if (header == null)
                return false;

            var document = provider.BuildFromOldEntities<SalesDocument>(header, provider.GetAllDocumentBodyOf(documentGuid, "DocumentsBodys"));
            return document != null && provider.Void(document);
        }
    }
}
