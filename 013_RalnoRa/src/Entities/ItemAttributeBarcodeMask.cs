using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// How a variant barcode is read: an optional prefix, the item barcode (ItemKeyLength
    /// characters), then BarcodeDigits characters with the value id of each attribute, in the
    /// mask's order, and an optional check digit.
    /// </summary>
    public class ItemAttributeBarcodeMask : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ItemAttributeBarcodeMask()
        {
            IdAttributes = new List<int>();
            Attributes = new List<ItemAttribute>();
        }

        public int Id { get; set; }

        public string Description { get; set; }

        public string Prefix { get; set; }

        public int ItemKeyLength { get; set; }

        public bool UseCheckDigit { get; set; }

        /// <summary>
        /// The attributes of the mask, by id, as stored.
        /// </summary>
        public List<int> IdAttributes { get; set; }

        /// <summary>
        /// The attributes of the mask, filled from IdAttributes by FillListAttributes.
        /// </summary>
        [JsonIgnore]
        public List<ItemAttribute> Attributes { get; set; }

        /// <summary>
        /// Length of a barcode read with this mask.
        /// </summary>
        [JsonIgnore]
        public int TotalLength => ItemKeyLength + Attributes.Sum(x => x.BarcodeDigits) + (UseCheckDigit ? 1 : 0);

        /// <summary>
        /// Fills Attributes from the configured attributes; ids no longer configured are skipped.
        /// </summary>
        public void FillListAttributes()
        {
            Attributes = IdAttributes
                .Where(x => GlobalVars.GlobalDicItemAttribute != null && GlobalVars.GlobalDicItemAttribute.ContainsKey(x))
                .Select(x => GlobalVars.GlobalDicItemAttribute[x])
                .ToList();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
