using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// The fiscal document records (salesnfce) of the NF-e, NFC-e and NFS-e, read and written by
    /// SalesNFCeBO through this provider's own database context.
    /// </summary>
    public class SalesNFCeProvider : SalesNFCeBO
    {
        public SalesNFCeProvider() : base(Db.CurrentDatabase)
        {
        }

        public SalesNFCeProvider(DbUniversal dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Saves an existing record (an update).
        /// </summary>
        public int Save(SalesNFCeBE sale)
        {
            return Save(sale, false);
        }

        /// <summary>
        /// The records still waiting to be sent (Pending), as CountPending counts them.
        /// </summary>
        public new List<SalesNFCeBE> GetAll()
        {
            return GetAll((int)BRFiscalDocumentStatus.Pending);
        }

        /// <summary>
        /// Pending or archived-with-error records in this provider's database.
        /// </summary>
        public new bool HasPendingDocs()
        {
            return CountPendingAndArchivedError() > 0;
        }

        public new bool HasAnything()
        {
            return CountAll() > 0;
        }
    }
}
