/*
 * Holds mobile documents and their detail lines for display in grids and forms. Attributes decide
 * where each property shows. Dates are stored as long Unix values, and read-only Holder properties
 * turn them into DateTime. Setting EntityKeyId also looks up a display name in
 * GlobalVars.GlobalDictionaryEntities. A detail line turns its attribute list to and from one key
 * string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    [ClassTranslation(32271)]
    public class MobileDocument {
        /// <summary>
        /// Backing field; its setter also fills _entityNme.
        /// </summary>
        private string _entityKeyId;
        /// <summary>
        /// Cached entity name, read through EntityName and written only by the EntityKeyId setter.
        /// </summary>
        private string _entityNme;

        public MobileDocument() {
            // Each new document gets a fresh Guid, which callers may later overwrite.
            Guid = System.Guid.NewGuid();
        }

        [Browsable(false)]
        public Guid Guid { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(32265)]
        public int Id { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(32266)]
        public string Name { get; set; }

        [WarehouseCellTemplate]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(32267)]
        public int WarehouseId { get; set; }

        /// <summary>
        /// Raw Unix value; CreateDateHolder is the DateTime view shown in the UI.
        /// </summary>
        [Browsable(false)]
        public long CreateDate { get; set; }

        /// <summary>
        /// Computed on each read from CreateDate with the FromUnix extension; it has no setter, so
        /// changes must go through CreateDate.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(32268)]
        public DateTime CreateDateHolder { get { return default(DateTime).FromUnix(CreateDate); } }

        [Browsable(false)]
        public long CloseDate { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(32269)]
        public DateTime CloseDateHolder { get { return default(DateTime).FromUnix(CloseDate); } }



        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(32270)]
        public int Type { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string AdditionalInfo { get; set; }



        /// <summary>
        /// Hidden from display; holds the detail lines.
        /// </summary>
        [Browsable(false)]
        public List<MobileDocumentDetail> Items { get; set; }

        [WarehouseCellTemplate]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInGrids | BrowsableFlagTypes.IgnoreInForms)]
        [DisplayNameLocalized(39428)]
        public int DestinationWarehouseId { get; set; }


        public string EntityKeyId {
            get { return _entityKeyId; }
            // The name is refreshed only when the new key is non-empty and found in the
            // dictionary. A null, empty or unknown key leaves the earlier name in place.
            set {
                _entityKeyId = value;
                if (!String.IsNullOrEmpty(EntityKeyId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(_entityKeyId)) {
                    _entityNme = GlobalVars.GlobalDictionaryEntities[_entityKeyId].Name;
                }
            }
        }

        /// <summary>
        /// Read-only; it holds whatever the last successful EntityKeyId lookup found.
        /// </summary>
        public string EntityName {
            get {
                return _entityNme;
            }
        }


    }

    /// <summary>
    /// One line of a MobileDocument; unlike the parent, its Guid is not set in the constructor and
    /// stays empty until assigned.
    /// </summary>
    public class MobileDocumentDetail {

        public MobileDocumentDetail() {
        }

        public Guid Guid { get; set; }
        public Guid DocumentGuid { get; set; }
        public int Id { get; set; }
        public int InventoryId { get; set; }
        public string ItemId { get; set; }
        public double Quantity { get; set; }
        public double Price { get; set; }
        public bool Continuous { get; set; }
        public long LastChange { get; set; }
        public List<ItemBatch> Batches { get; set; }

        /// <summary>
        /// Computed from LastChange the same way as the parent's Holder dates.
        /// </summary>
        public DateTime LastChangeHolder {
            get { return default(DateTime).FromUnix(LastChange); }
        }

        public List<ItemAttributeElement> Attributes { get; set; }
        /// <summary>
        /// Has no field of its own. The getter builds a key from Attributes with
        /// ItemAttributeElement.GetKey, and the setter replaces Attributes with the list parsed by
        /// FromKey.
        /// </summary>
        public string AttributeCode {
            get { return ItemAttributeElement.GetKey(Attributes); }
            set { Attributes = ItemAttributeElement.FromKey(value); }
        }

        public List<ItemSerialNumber> ItemSerialNumbers { get; set; }
    }
}
