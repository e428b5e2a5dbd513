/*
 * Holds one pending tax code change for an item within a task, with attributes such as
 * BrowsableFlags, ColumnWidth and DisplayNameLocalized attached for display. Two read-only
 * properties build display text from global lists. DescriptionHolder looks the item up in
 * GlobalVars.GlobalListItemBE by KeyId, and NewTaxHolder looks the tax up in
 * GlobalVars.GlobalListTaxesCodes by Id.
 */
using System;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ItemTempTaxCode
    {
        #region UI Definitions

        Guid _appTaskGuid;
        string _itemKeyId;
        bool _isTaxIncluded;
        int _newTaxCode;

        /// <summary>
        /// Referência da tarefa
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Guid AppTaskGuid { get { return _appTaskGuid; } set { _appTaskGuid = value; } }

        /// <summary>
        /// KeyId do artigo
        /// </summary>
        [ColumnWidth(100)]
        [DisplayNameLocalized(35134, null)]
        [EntityType(typeof(ItemBE), "KeyId", true)]
        [RalnoRa.Utils.EntityLinkCellTemplate(typeof(ItemBE))]
        public string ItemKeyId { get { return _itemKeyId; } set { _itemKeyId = value; } }

        /// <summary>
        /// Valor que indica se a taxa associada ao artigo é incluída ou não
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsTaxIncluded { get { return _isTaxIncluded; } set { _isTaxIncluded = value; } }

        /// <summary>
        /// Nova taxa 
        /// </summary>
        [DisplayNameLocalized(38337, null)]
        [BrowsableFlags(BrowsableFlagTypes.IsColumn | BrowsableFlagTypes.IsField)]
        [TaxCellTemplate()]
        public int NewTaxCode { get { return _newTaxCode; } set { _newTaxCode = value; } }

        /// <summary>
        /// Not stored: every read searches the list again and returns the first item whose KeyId
        /// equals ItemKeyId, or "" when none matches.
        /// </summary>
        [ColumnWidth(150)]
        [DisplayNameLocalized(32239, null)]
        [BrowsableFlags(BrowsableFlagTypes.IsColumn | BrowsableFlagTypes.IsField)]
        public string DescriptionHolder
        {
            get
            {
                ItemBE tempItem = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == _itemKeyId);
                if (tempItem != null)
                    return tempItem.Description;
                else
                    return "";
            }
        }


        /// <summary>
        /// Code 23 whose entry has description "Normal" gives "23 - Normal", and an Id absent from
        /// the list gives "23 - Código Inválido".
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string NewTaxHolder
        {
            get
            {
                XConfigTaxCodeBE tempTax = RalnoRa.Utils.GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == _newTaxCode);
                if (tempTax != null)
                    return _newTaxCode.ToString() + " - " + tempTax.Description;
                else
                    return _newTaxCode.ToString() + " - Código Inválido";
            }
        }

        #endregion
    }

}
