using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The bank statement import settings of a business account (kept by ConfigProvider, one per
    /// account): the text patterns that give a statement line its heading or category, by heading
    /// or category id, and for headings the date (days) and amount tolerances of the match.
    /// </summary>
    public class XConfigExtractModel : IConfig
    {
        public string Id => "XConfigExtractModel";

        [JsonIgnore]
        public string SecondaryId => BusinessAccount.ToString();

        public int BusinessAccount { get; set; }

        public Dictionary<int, string> HeadingDictionary { get; set; } = new Dictionary<int, string>();

        public Dictionary<int, string> CategoryDictionary { get; set; } = new Dictionary<int, string>();

        public Dictionary<int, int> DateToleranceByHeading { get; set; } = new Dictionary<int, int>();

        public Dictionary<int, decimal> AmountToleranceByHeading { get; set; } = new Dictionary<int, decimal>();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            XConfigExtractModel stored = JsonConvert.DeserializeObject<XConfigExtractModel>(objectString ?? string.Empty);
            if (stored == null)
                return false;
            HeadingDictionary = stored.HeadingDictionary ?? new Dictionary<int, string>();
            CategoryDictionary = stored.CategoryDictionary ?? new Dictionary<int, string>();
            DateToleranceByHeading = stored.DateToleranceByHeading ?? new Dictionary<int, int>();
            AmountToleranceByHeading = stored.AmountToleranceByHeading ?? new Dictionary<int, decimal>();
            return true;
        }
    }

    /// <summary>What a BusinessAccountRegexViewModel edits: the heading patterns (1) or the category patterns (2).</summary>
    public enum RegexTypes
    {
        HEADING = 1,
        CATEGORY = 2
    }
}
