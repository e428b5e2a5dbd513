/*
 * Produces the references from the NF-e being issued to earlier fiscal documents. One of two
 * mutually exclusive paths applies, selected by ShouldFillRelatedDFe from the debit-note type in
 * DFeIssueData. Debit notes of the listed types get one DFeReferenciado per item through
 * GetRelatedDFeDetail, and GetNRef then yields null. All other documents get a header-level NFref
 * list that gathers NFC-e, SAT and manually entered access keys. All lookups run through providers
 * on the shared database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.NFe.Enum;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class RelatedDocumentBuilder
    {
        private readonly DbUniversal _dbContext;
        private readonly SalesNFCeProvider _salesNFCeProvider;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        private readonly SalesDocument _salesDocument;
        /// <summary>
        /// Caches origin document bodies by origin document Guid, so items referencing the same
        /// origin load its bodies only once per builder.
        /// </summary>
        private readonly Dictionary<Guid, List<DocumentBodyBE>> _originBodiesByReferencedDocument;

        public RelatedDocumentBuilder(DbUniversal dbContext, SalesDocument salesDocument)
        {
            _dbContext = dbContext;
            _salesNFCeProvider = new SalesNFCeProvider(dbContext);
            _salesDocumentProvider = new SalesDocumentProvider(dbContext);
            _salesDocument = salesDocument;
            _originBodiesByReferencedDocument = new Dictionary<Guid, List<DocumentBodyBE>>();
        }
        
        public TNFeInfNFeDetDFeReferenciado GetRelatedDFeDetail(SalesDocumentDetail detail)
        {
            // A null or empty reference list yields null, as does a debit-note type that does not
            // take per-item references.
            if(detail.DetailReferences?.Any() != true || !ShouldFillRelatedDFe()) return null;

            // Value is read only after ShouldFillRelatedDFe has confirmed it is set.
            return DFeIssueData.DebitNoteType.Value switch
            {
                DebitNoteType.UnprocessedInvoicesDebit
                    => GetRelatedDFeDetailForUnprocessedInvoicesDebit(detail),
                
                DebitNoteType.InventoryLoss => 
                    GetRelatedDFeDetailForInventoryLoss(detail),
                
                _ => null
            };
        }

        public List<TNFeInfNFeIdeNFref> GetNRef()
        {
            // This is the inverse of GetRelatedDFeDetail, so items that carry their own references
            // get no header references.
            if (ShouldFillRelatedDFe()) return null;

            var accessKeys = GetRelatedNFeAccessKeys();
            accessKeys.AddRange(GetRelatedSATAccessKeys());
            
            var manualAccessKeys = DFeIssueData.ManualAccessKeys ?? new HashSet<string>();
            accessKeys.AddRange(manualAccessKeys);
            
            // Clears null or blank keys from every source, including manual entries, before they
            // are counted.
            accessKeys.RemoveAll(string.IsNullOrEmpty);

            // An empty result gives null rather than an empty list.
            if(accessKeys?.Count <= 0) return null;
            return accessKeys.Select(accessKey => new TNFeInfNFeIdeNFref() 
            {
                Item = accessKey,
                ItemElementName = ItemChoiceType1.refNFe
            }).ToList();
        }

        TNFeInfNFeDetDFeReferenciado GetRelatedDFeDetailForUnprocessedInvoicesDebit(SalesDocumentDetail detail) => 
        new()
        {
            chaveAcesso = GetRelatedAccessKey(detail)
        };

        /// <summary>
        /// Inventory loss also needs the item's position within the origin document.
        /// </summary>
        TNFeInfNFeDetDFeReferenciado GetRelatedDFeDetailForInventoryLoss(SalesDocumentDetail detail) => new()
        {
            chaveAcesso = GetRelatedAccessKey(detail),
            nItem = GetNItemForDetail(detail).ToString(),
        };

        string GetRelatedAccessKey(SalesDocumentDetail detail)
        {
            // Only the first reference is used, and the key comes from the last NFC-e record
            // returned for the origin document.
            var reference = detail.DetailReferences.FirstOrDefault();
            var referencedNFCeList = _salesNFCeProvider.Get(reference.OriginDocumentGuid);

            if (referencedNFCeList is null) return null;
            return referencedNFCeList.LastOrDefault()?.AccessKey;
        }

        int GetNItemForDetail(SalesDocumentDetail detail)
        {
            var reference = detail.DetailReferences.FirstOrDefault();
            // A null reference maps to Guid.Empty for the cache lookup.
            if (!_originBodiesByReferencedDocument.TryGetValue(reference?.OriginDocumentGuid ?? Guid.Empty, out var pastDocumentBodys))
            {
                pastDocumentBodys = _salesDocumentProvider.GetAllDocumentBodyOf(reference.OriginDocumentGuid, "DocumentsBodys");
                _originBodiesByReferencedDocument.Add(reference.OriginDocumentGuid, pastDocumentBodys);
            }
            
            // Item numbers come from ordering the origin bodies by Guid, starting at one. For
            // example, bodies sorted as A, B, C with the reference pointing at C give index 2, so
            // nItem is 3. A body that is not found gives index -1, so nItem is 0.
            var sortedDocumentBodys = pastDocumentBodys.OrderBy(d => d.Guid).ToList();
            
            const int minNItem = 1;

            return sortedDocumentBodys.FindIndex(b => reference.OriginBodyGuid == b.Guid) + minNItem;
        }
        
        List<string> GetRelatedNFeAccessKeys()
        {
            if (_salesDocument.DocumentReferences is null || _salesDocument.DocumentReferences.Count <= 0)
                return new List<string>();
            
            // Grouping by origin means each origin document is looked up once.
            var groupedReferences = _salesDocument.DocumentReferences.GroupBy(d => d.OriginDocumentGuid);
            var documentsRelationsProvider = new DocumentsRelationsProvider(_dbContext);
            var salesNFCeProvider = new SalesNFCeProvider(_dbContext);
            var accessKeys = documentsRelationsProvider.GetRelatedNFCeDocumentsAccessKey(_salesDocument.Number, 
                _salesDocument.Series, _salesDocument.Type);

            // Appends, for each origin document, the key of the last NFC-e record returned, after
            // the keys found by number, series and type.
            accessKeys = new List<IEnumerable<string>>() {
                accessKeys,
                groupedReferences.Select(r => salesNFCeProvider.Get(r.Key)?.LastOrDefault()?.AccessKey)
            }.SelectMany(x => x).ToList();

            accessKeys.RemoveAll(string.IsNullOrEmpty);

            return accessKeys;
        }

        List<string> GetRelatedSATAccessKeys()
        {
            var documentsProvider = new DocumentsRelationsProvider(_dbContext);
            var accessKeys = documentsProvider.GetRelatedSATDocumentsAccessKey(_salesDocument.Number,
                _salesDocument.Series, _salesDocument.Type);

            // Without document references, only the SAT keys found by number, series and type are
            // returned.
            if (_salesDocument.DocumentReferences is null || _salesDocument.DocumentReferences.Count <= 0) 
                return accessKeys.ToList();
            
            var groupedReferences = _salesDocument.DocumentReferences.GroupBy(d => d.OriginDocumentGuid);
            var salesSATProvider = new SalesSatProvider(_dbContext);
            // Appends the SAT key for each distinct origin document header.
            accessKeys = new List<IEnumerable<string>>() {
                accessKeys,
                groupedReferences.Select(r => salesSATProvider.GetByDocumentHeaderGuid(r.Key)?.AccessKey)
            }.SelectMany(x => x).ToList();

            accessKeys.RemoveAll(string.IsNullOrEmpty);

            return accessKeys;
        }

        bool ShouldFillRelatedDFe()
        {
            // Only these two debit-note types carry per-item related-document references.
            var debitNoteTypesThatRequireFillingRelatedDFe = new[]
            {
                DebitNoteType.UnprocessedInvoicesDebit, DebitNoteType.InventoryLoss
            };

            return DFeIssueData.DebitNoteType is not null &&
                   debitNoteTypesThatRequireFillingRelatedDFe.Contains(DFeIssueData.DebitNoteType.Value);
        }
    }
}
