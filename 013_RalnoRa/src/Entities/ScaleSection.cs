using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A section of a Maxima scale installation: which price line and PLU range it takes, what is
    /// sent to it when the scales are communicated, and the layout of its keyboard.
    /// </summary>
    public class ScaleSection
    {
        public ScaleSection()
        {
            KeyboardKeys = new Dictionary<int, MaximaPLUKey>();
            ItemGroups = new Dictionary<int, string>();
        }

        public int SectionNumber { get; set; }

        /// <summary>
        /// Highest PLU sent to the section.
        /// </summary>
        public int PlusLimit { get; set; }

        public int NumberOfIngredientsCharacters { get; set; }

        /// <summary>
        /// Price line (1 to 5) the section's items are sent with.
        /// </summary>
        public int UsedPrice { get; set; }

        public int OfferPrice { get; set; }

        public bool DeleteLogs { get; set; }

        public bool SendTicketHeaderConfiguration { get; set; }

        public bool SendAdvertisingConfiguration { get; set; }

        public bool SendBarcodeConfiguration { get; set; }

        public bool SendTaxesTable { get; set; }

        public bool SendFamiliesTable { get; set; }

        public bool SendSellersTable { get; set; }

        public bool SendItemsTable { get; set; }

        public bool SendItemIngredients { get; set; }

        public bool SendTableKeysItem { get; set; }

        public int ScaleKeyboardNumColumns { get; set; }

        public int ScaleKeyboardNumRows { get; set; }

        public int ScaleKeyboardKeyLevels { get; set; }

        public int ScaleKeyboardInitialKey { get; set; }

        public KeyOrientation ScaleKeyboardKeyOrientation { get; set; }

        /// <summary>
        /// The keys set up on the section's keyboard, by key number.
        /// </summary>
        public Dictionary<int, MaximaPLUKey> KeyboardKeys { get; set; }

        /// <summary>
        /// The item groups (id and description) whose items the section's keys are chosen from.
        /// </summary>
        public Dictionary<int, string> ItemGroups { get; set; }

        /// <summary>
        /// What lists show for the section.
        /// </summary>
        [JsonIgnore]
        public string ScaleSectionDescriptionHolder
        {
            get { return SectionNumber.ToString(); }
        }
    }
}
