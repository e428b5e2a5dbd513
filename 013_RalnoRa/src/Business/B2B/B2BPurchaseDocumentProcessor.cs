/*
 * Recreates an incoming PurchaseDocument as a local Sales document. Items are matched by supplier
 * item key, then item key, then barcode. No item is ever created here, so an unmatched line fails
 * the whole document.
 */
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business.B2B
{
    public class B2BPurchaseDocumentProcessor : B2BDocumentProcessor
    {
        protected override EDocumentType TargetDocumentType => EDocumentType.Sales;

        public B2BPurchaseDocumentProcessor()
            : this(Db.CurrentDatabase)
        { }

        public B2BPurchaseDocumentProcessor(DbUniversal context)
            : base(context)
        { }

        protected override bool SetItem(SalesDocumentDetail detail)
        {
            var detailManager = _documentManager.DetailManager;

            var itemDetailAdditionFlags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.force;
            ItemBE item = null;
            string attrKeyId = null;
            // The supplier item key is tried first, and only when present.
            if (!string.IsNullOrEmpty(detail.SupplierItemKeyId))
            {
                item = detailManager.HandleItemKeyId(detail.SupplierItemKeyId, ref attrKeyId);
            }

            if (item == null)
            {
                item = detailManager.HandleItemKeyId(detail.Item.KeyId, ref attrKeyId);
            }

            // The barcode is tried last and only when it is not blank; the extra true argument is
            // passed only for this lookup.
            if (item == null && !string.IsNullOrWhiteSpace(detail.Item.Barcode))
                item = detailManager.HandleItemKeyId(detail.Item.Barcode, ref attrKeyId, true);

            if (item == null)
            {
                // Erro não encontrámos o artigo
                return false;
            }

            // attrKeyId is the attribute key as left by the lookup calls above, since the same
            // variable is passed by ref to each one.
            var setItemResult = detailManager.SetItem(item, ItemAttributeElement.FromKey(attrKeyId), itemDetailAdditionFlags);

            return setItemResult.Success;
        }
    }
}
