/*
 * Recreates an incoming SalesDocument as a local Purchase document. Items are matched by key, then
 * barcode. When neither matches and the manager allows it, a new default item is built from the
 * origin line. After the base line handling, every detail's supplier info is updated.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.B2B
{
    public class B2BSalesDocumentProcessor : B2BDocumentProcessor
    {
        protected override EDocumentType TargetDocumentType => EDocumentType.Purchase;

        public B2BSalesDocumentProcessor()
            : this(Db.CurrentDatabase)
        { }

        public B2BSalesDocumentProcessor(DbUniversal context)
            : base(context)
        { }

        protected override FunctionResponse ManageDetails()
        {
            // The supplier-info loop runs even when the base result failed, covering the lines
            // added before the failure.
            var result = base.ManageDetails();
            foreach (var detail in _documentManager.CurrentDocument.Details)
            {
                _documentManager.UpdateDetailSupplierInfo(detail);
            }

            return result;
        }

        protected override bool SetItem(SalesDocumentDetail detail)
        {
            var detailManager = _documentManager.DetailManager;

            var itemDetailAdditionFlags = ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.updateStock | ItemDetailAdditionFlags.force;
            string attrKeyId = null;
            var item = detailManager.HandleItemKeyId(detail.Item.KeyId, ref attrKeyId);
            if (item == null && !string.IsNullOrWhiteSpace(detail.Item.Barcode))
                item = detailManager.HandleItemKeyId(detail.Item.Barcode, ref attrKeyId, true);

            // Auto-creation copies only the key, description and barcode from the origin line onto
            // the manager's default item.
            if (item == null && _documentManager.AllowItemAutoCreation)
            {
                item = _documentManager.NewDefaultItem();
                item.KeyId = detail.Item.KeyId;
                item.Description = detail.Item.Description;
                item.Barcode = detail.Item.Barcode;
                // The detail is marked NewItem because its item was created here rather than
                // found.
                detail.SetStatus(ObjectStatus.NewItem);
            }

            // Reached only when both lookups failed and auto-creation is not allowed.
            if (item == null)
            {
                // Erro não encontrámos o artigo
                return false;
            }

            var setItemResult = detailManager.SetItem(item, ItemAttributeElement.FromKey(attrKeyId), itemDetailAdditionFlags);

            return setItemResult.Success;
        }
    }
}
