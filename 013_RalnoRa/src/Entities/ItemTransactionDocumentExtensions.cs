using System;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Checks the back office's document screens make on the document being edited.
    /// </summary>
    public static class ItemTransactionDocumentExtensions
    {
        /// <summary>
        /// True when a line holds an item. Removed lines count only with includeRemoved; in covenant
        /// edition (the document shows the agreement's lines) only lines added or changed count.
        /// </summary>
        public static bool HasDetails(this ItemTransactionDocument document, bool forCovenantEdition, bool includeRemoved = false)
        {
            if (document?.Details == null)
                return false;

            return document.Details.Any(x => !string.IsNullOrEmpty(x.ItemKeyId)
                && (includeRemoved || x.State != DetailStateType.Removed)
                && (!forCovenantEdition || x.State == DetailStateType.New || x.State == DetailStateType.Changed));
        }

        /// <summary>
        /// True when the document differs from original (the document as loaded): another
        /// customer, type, series, date, notes or totals, or other lines (item, quantity, price,
        /// discount). Without an original, a document with lines has changes.
        /// </summary>
        public static bool HasChanges(this ItemTransactionDocument document, ItemTransactionDocument original)
        {
            if (document == null)
                return false;
            if (original == null)
                return document.HasDetails();

            if (!string.Equals(document.Account?.KeyId, original.Account?.KeyId, StringComparison.OrdinalIgnoreCase)
                || document.Type != original.Type
                || document.Series != original.Series
                || document.CreateDate != original.CreateDate
                || !string.Equals(document.Observation ?? string.Empty, original.Observation ?? string.Empty, StringComparison.Ordinal)
                || document.TotalAmount != original.TotalAmount)
                return true;

            var lines = (document.Details ?? new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>())
                .Where(x => !string.IsNullOrEmpty(x.ItemKeyId) && x.State != DetailStateType.Removed).ToList();
            var originalLines = (original.Details ?? new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>())
                .Where(x => !string.IsNullOrEmpty(x.ItemKeyId) && x.State != DetailStateType.Removed).ToList();
            if (lines.Count != originalLines.Count)
                return true;

            for (int i = 0; i < lines.Count; i++)
            {
                SalesDocumentDetail line = lines[i], before = originalLines[i];
                if (!string.Equals(line.ItemKeyId, before.ItemKeyId, StringComparison.OrdinalIgnoreCase)
                    || line.Quantity != before.Quantity
                    || line.UnitPrice != before.UnitPrice
                    || line.TotalDiscountPercent != before.TotalDiscountPercent
                    || !string.Equals(line.Description ?? string.Empty, before.Description ?? string.Empty, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
    }
}
