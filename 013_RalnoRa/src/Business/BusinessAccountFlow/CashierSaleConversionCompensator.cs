/*
 * Adds compensating business-account ledger entries when a sale converts lines from earlier
 * documents that already have ledger rows. The transaction's conversion references are grouped by
 * origin document, keeping only origins that have ledger rows. For each origin, the converted
 * value is priced from the lines' unit prices. That value is then spread in turn over the origin's
 * totals per account and payment type. Each entry posts the inverse balance type, until the value
 * is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.BusinessAccountFlow
{
    public class CashierSaleConversionCompensator
    {
        private readonly BusinessAccountLedgerProvider _ledgerProvider;
        private readonly DateTime _sessionDate;

        public CashierSaleConversionCompensator(DbUniversal dbContext)
        {
            _ledgerProvider = new BusinessAccountLedgerProvider(dbContext);
            // Uses DateTime.MinValue when there is no config row for the current config id.
            _sessionDate = new XConfigMemoryHelper(dbContext).Get(IniFile.ConfigID)?.SessionDate ?? DateTime.MinValue;
        }

        public void CompensateCashierSaleConversions(ItemTransactionDocument transaction)
        {
            // Origins with no ledger rows are dropped here, so a converted document without them
            // produces no entries.
            var detailsWithConversionsGroupedByOriginGuid = GetSaleDetailsWithConversionReferences(transaction)
                .Where(d => OriginDocumentGeneratedCashierSale(d.DocumentReference.OriginDocumentGuid))
                .GroupBy(d => d.DocumentReference.OriginDocumentGuid);

            if (!detailsWithConversionsGroupedByOriginGuid.Any())
                return;

            // ToList runs the lazy enumeration for an origin to the end before the first Save. All
            // of that origin's entries are therefore computed from the ledger as it was read
            // before saving.
            foreach (var detailWithConversionsGroup in detailsWithConversionsGroupedByOriginGuid)
                GetCompensationsForDocument(transaction, detailWithConversionsGroup)
                    .ToList()
                    .ForEach(c => _ledgerProvider.Save(c, forceAppend: true));
        }

        private List<(SalesDocumentDetail DocumentDetail, DocumentReferenceBE DocumentReference)>
            GetSaleDetailsWithConversionReferences(ItemTransactionDocument transaction)
        {
            return transaction.Details
                .Where(d => d.DetailReferences?.Count > 0)
                .SelectMany(d => d.DetailReferences
                    .Where(r => r.RelationType == DocumentRelationType.Conversion)
                    .Select(r => (DocumentDetail: d, DocumentReference: r)))
                .ToList();
        }

        private IEnumerable<BusinessAccountLedgerBE> GetCompensationsForDocument(
                ItemTransactionDocument transaction,
                IGrouping<Guid, (SalesDocumentDetail DocumentDetail, DocumentReferenceBE DocumentReference)> detailWithConversionsGroup)
        {
            var originDocumentGuid = detailWithConversionsGroup.Key;

            var ledger = _ledgerProvider.GetAllByDocumentGuid(originDocumentGuid);
            var ledgerConvertionCompensations = _ledgerProvider.GetLedgerConvertionCompensations(originDocumentGuid);

            // Original rows and earlier conversion compensations are combined and grouped per
            // account and payment type before summing.
            var accountPayments = ledger.Concat(ledgerConvertionCompensations)
                .GroupBy(l => new { l.BusinessAccountId, l.PaymentTypeId });

            decimal amountToCompensate = detailWithConversionsGroup
                .Sum(d =>
                {
                    // A detail of 30 for quantity 3 gives a unit price of 10, so 2 converted units
                    // give 20, rounded to the currency's item places away from zero. A detail
                    // quantity of zero throws DivideByZeroException.
                    decimal unitPrice = d.DocumentDetail.TotalAmount / d.DocumentDetail.Quantity;
                    return Math.Round(d.DocumentReference.Quantity * unitPrice,
                        transaction.Currency.DecimalItemPlaces,
                        MidpointRounding.AwayFromZero);
                });

            foreach (var accountPayment in accountPayments)
            {
                // With 20 to compensate, an account total of 15 yields an entry of 15 and leaves
                // 5. The next total of 12 is capped at 5, and the loop then stops.
                if (amountToCompensate <= decimal.Zero)
                    break;

                // Totals are taken as absolute values, and totals of zero produce no entry.
                var paidAmount = Math.Abs(accountPayment.Sum(x => x.GetConvertedAmount()));
                if (paidAmount == decimal.Zero)
                    continue;

                if (paidAmount > amountToCompensate)
                    paidAmount = amountToCompensate;

                // The group's row for the origin document itself supplies the document id, the
                // balance type and the transfer id. First throws if the group has no such row.
                var accountPaymentSale = accountPayment.First(s => s.DocumentGuid == originDocumentGuid);
                var documentId = new DocumentIdentifier(
                    accountPaymentSale.DocumentTypeId,
                    accountPaymentSale.DocumentSerieId,
                    accountPaymentSale.DocumentNumber).ToString();

                // The entry posts the inverse of the origin row's balance type and links back to
                // that row through OriginalTransferId. Under GC the session date is left at
                // MinValue.
                var ledgerToSave = new BusinessAccountLedgerBE
                {
                    Amount = paidAmount,
                    BusinessAccountId = accountPayment.Key.BusinessAccountId,
                    PaymentTypeId = accountPayment.Key.PaymentTypeId,
                    BalanceType = accountPaymentSale.BalanceType.GetInverse(),
                    CreationDate = DateTime.Now,
                    PaymentDate = DateTime.Now,
                    ApplicationSessionDate = SolroMex.IsGC ? DateTime.MinValue : _sessionDate,
                    Comments = Language.Translate(47174, documentId, transaction.DocumentIdentifier),
                    CurrencyId = GlobalVars.GlobalCurrency.Id,
                    CurrencyRate = GlobalVars.GlobalCurrency.EuroConvertionRate,
                    CreatedBy = Hash.GetHash(SystemSettings.CurrentUser.Name, Hash.HashType.SHA1),
                    EntityKeyId = transaction.Entity?.KeyId,
                    EntityType = transaction.TypeEntity?.EntityType ?? (int)EDocumentType.NotDefined,
                    MovementType = CashierMovementType.sales,
                    Terminal = IniFile.Terminal,
                    DocumentGuid = transaction.Guid,
                    OriginalTransferId = accountPaymentSale.Id,
                    CreationUserId = SystemSettings.CurrentUser.Id
                };

                amountToCompensate -= paidAmount;

                yield return ledgerToSave;
            }
        }

        /// <summary>
        /// Comparing with true treats a null ledger result the same as an empty one.
        /// </summary>
        private bool OriginDocumentGeneratedCashierSale(Guid originDocumentGuid)
        {
            return _ledgerProvider.GetAllByDocumentGuid(originDocumentGuid)?.Any() == true;
        }
    }
}
