/*
 * Extension checks on a document body line that read shared global dictionaries: one decides
 * whether the line may still be edited, the other whether its item allows grouping on an account.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class DocumentBodyExtensions
    {
        public static bool CanChange(this DocumentBodyBE body)
        {
            // A null references dictionary leaves every body editable; otherwise any body whose
            // Guid is a key is locked.
            return GlobalVars.GlobalDictionaryDocumentReferences is null || !GlobalVars.GlobalDictionaryDocumentReferences.ContainsKey(body.Guid);
        }

        public static bool CanGroupOnAccount(this DocumentBodyBE body)
        {
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(body.ItemKeyId))
            {
                ItemBE itemBE = GlobalVars.GlobalDictionaryItems[body.ItemKeyId];
                // Only top-level lines (SortLevel 1) of items without batch or serial tracking
                // pass.
                if (itemBE != null && itemBE.GroupOnAccount && itemBE.KeyId != "9017"
                    && !itemBE.IsInformativeEcoTax() && !itemBE.IsUndeductableEcoTax()
                    && itemBE.ItemType != (int)ItemType.Menu && itemBE.ItemType != (int)ItemType.Pizza && body.SortLevel == 1
                    && itemBE.BatchTypeId == 0 && itemBE.SerialNumberTypeId == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
