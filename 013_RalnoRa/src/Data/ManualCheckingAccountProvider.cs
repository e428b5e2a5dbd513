using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Manual checking-account documents (ManualCheckingAccountManager) are written as document
    /// headers, so they are found as sales documents are (GetId by Guid or by type, series and number).
    /// </summary>
    public class ManualCheckingAccountProvider : SalesDocumentProvider
    {
        public ManualCheckingAccountProvider()
        {
        }

        public ManualCheckingAccountProvider(DbUniversal context) : base(context)
        {
        }

        public ManualCheckingAccount Get(Guid guid) => ToDocument(new DocumentHeaderProvider(CurrentDb).Get(guid, DocumentHeaderProvider.DocumentsHeaders));

        public ManualCheckingAccount Get(int id) => ToDocument(new DocumentHeaderProvider(CurrentDb).Get(id, DocumentHeaderProvider.DocumentsHeaders));

        public ManualCheckingAccount Get(int type, int series, int number) => ToDocument(new DocumentHeaderProvider(CurrentDb).Get(number, series, type, DocumentHeaderProvider.DocumentsHeaders));

        /// <summary>
        /// The documents the criteria select; with EntityType 0 (customers) or 1 (suppliers) only
        /// those whose type is not meant for the other kind of entity.
        /// </summary>
        public List<ManualCheckingAccount> GetAll(DocumentSelectionCriteria criteria)
        {
            var documents = (GetAllHeaders(criteria) ?? new List<DocumentHeaderBE>()).Select(ToDocument).Where(x => x != null);
            if (criteria != null && (criteria.EntityType == 0 || criteria.EntityType == 1))
                documents = documents.Where(x => x.TypeEntity == null || x.TypeEntity.DefaultEntityType != 1 - criteria.EntityType);
            return documents.ToList();
        }

        private ManualCheckingAccount ToDocument(DocumentHeaderBE header)
        {
            if (header == null)
                return null;

            Entity entity = null;
            if (!string.IsNullOrEmpty(header.EntityKeyId) && (GlobalVars.GlobalDictionaryEntities == null || !GlobalVars.GlobalDictionaryEntities.TryGetValue(header.EntityKeyId, out entity)))
                entity = new EntityProvider(CurrentDb).Get(header.EntityKeyId);

            return new ManualCheckingAccount
            {
                Id = header.Id, Guid = header.Guid, IsNew = false, Deleted = header.Deleted, StatusReason = header.StatusReason,
                Type = header.DocumentTypeId, TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == header.DocumentTypeId),
                Series = header.SerieId, SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == header.SerieId), Number = header.Number,
                Entity = entity, Account = (Account)entity ?? new Account { KeyId = header.EntityKeyId, Name = header.EntityDescription },
                TotalAmount = header.Total, DueValue = header.DueValue, CheckingAccountFlow = header.CheckingAccountFlow,
                CreateDate = header.CreationDate, DueDate = header.DueDate, SalesmanId = header.CreationUserId,
                PaymentMode = GlobalVars.GlobalListPaymentMode?.FirstOrDefault(x => x.Id == header.PaymentModeId),
                ExtraDocReference = header.ExtraDocReference, Observation = header.Obs
            };
        }
    }
}
