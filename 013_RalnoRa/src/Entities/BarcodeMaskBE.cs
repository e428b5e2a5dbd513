using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A barcode mask: how a scanned code is read (an item, a table, a user, a customer, a function,
    /// a card, or an item with attributes); masks are tried by MaskOrder. Each mask is one
    /// configuration record (Id "BarcodeMask", its own id as the secondary id).
    /// </summary>
    public class BarcodeMaskBE : IConfig
    {
        public BarcodeMaskBE()
        {
            Active = true;
        }

        /// <summary>The mask's own number (the record's secondary id).</summary>
        public int MaskId { get; set; }

        /// <summary>The mask's number under its older name.</summary>
        [JsonIgnore]
        public int Id
        {
            get { return MaskId; }
            set { MaskId = value; }
        }

        public int MaskOrder { get; set; }

        public string MaskName { get; set; }

        /// <summary>
        /// The pattern: ? one character kept, * the rest kept, # a digit, A a non-digit, % a
        /// percent sign; or, with ExplicitValue, the exact code.
        /// </summary>
        public string Mask { get; set; }

        /// <summary>What a code read through the mask is.</summary>
        public MaskTypes MaskType { get; set; }

        public bool Active { get; set; }

        /// <summary>The mask is a whole code: the code equal to it (ignoring case) gives MaskOrder.</summary>
        public bool ExplicitValue { get; set; }

        /// <summary>Generic codes: the prefix that starts the code.</summary>
        public string Prefix { get; set; }

        /// <summary>Generic codes: the length of the item key in the code.</summary>
        public int VariableLength { get; set; }

        /// <summary>Generic codes: the code ends with a check digit.</summary>
        public bool UseCheckDigit { get; set; }

        [JsonIgnore]
        public string MaskTypeCaption
        {
            get { return MaskType.ToString(); }
        }

        [JsonIgnore]
        public string ActiveString
        {
            get { return Active ? Localization.Language?.Translate(312) ?? "Yes" : string.Empty; }
        }

        string IConfig.Id => "BarcodeMask";

        string IConfig.SecondaryId => MaskId.ToString();

        public BarcodeMaskBE Clone()
        {
            return (BarcodeMaskBE)MemberwiseClone();
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
