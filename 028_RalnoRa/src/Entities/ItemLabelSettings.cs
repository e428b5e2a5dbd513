/*
 * Adds a batch, a serial number and a barcode quantity to what ItemAttributesHolder already holds.
 */
using System.Xml.Serialization;

namespace RalnoRa.Entities {
    public class ItemLabelSettings : ItemAttributesHolder {

        public ItemLabelSettings() : base() {
        }

        public ItemBatch ItemBatch { get; set; }
        public ItemSerialNumber ItemSerialNumber { get; set; }
        public decimal BarcodeQuantity { get; set; }

    }
}
