using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Document types that an installation lacks until a job needs them, created on that job's
    /// database: the manual checking-account types that imported balances and bills are written as.
    /// </summary>
    public static class UpdateScripts
    {
        /// <summary>
        /// CCC "Cobrança diversa", a customer's debit (what the customer owes), and CCF "Pagamento
        /// diverso", a supplier's credit (what is owed to the supplier).
        /// </summary>
        public static void CreateManualCheckingAccountDocTypes(DbUniversal db)
        {
            CreateManualCheckingAccountDocType(db, "CCC", "Cobrança diversa", EntityTypes.CUSTOMER, BalanceTypes.debit);
            CreateManualCheckingAccountDocType(db, "CCF", "Pagamento diverso", EntityTypes.SUPPLIER, BalanceTypes.credit);
        }

        /// <summary>
        /// The opposite movements: CCD, a customer's credit, and CFC, a supplier's debit.
        /// </summary>
        public static void CreateMoreManualCheckingAccountDocTypes(DbUniversal db)
        {
            CreateManualCheckingAccountDocType(db, "CCD", "Crédito de cliente", EntityTypes.CUSTOMER, BalanceTypes.credit);
            CreateManualCheckingAccountDocType(db, "CFC", "Débito de fornecedor", EntityTypes.SUPPLIER, BalanceTypes.debit);
        }

        private static void CreateManualCheckingAccountDocType(DbUniversal db, string keyId, string description, int entityType, BalanceTypes flow)
        {
            var provider = new DocumentTypeProvider(db);
            if (provider.Get(keyId) != null)
                return;
            provider.Save(new XConfigDocumentsTypesBE
            {
                Id = System.Convert.ToInt32(db.ExecuteScalarCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM XConfigDocumentsTypes;")),
                KeyId = keyId, InvoiceType = "CC", Description = description, DocumentType = (int)EDocumentType.ManualCheckingAccount,
                EntityType = entityType, DefaultEntityType = entityType, CheckingAccountFlow = (int)flow
            }, true);
            if (GlobalVars.GlobalListXConfigDocumentsTypes != null && !GlobalVars.GlobalListXConfigDocumentsTypes.Any(x => x.KeyId == keyId))
                GlobalVars.GlobalListXConfigDocumentsTypes.Add(provider.Get(keyId));
        }
    }
}
