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

        // How a statement line (a row copied from the bank's statement, cells split by tabs) is
        // read: the column (1-based, 0 when the statement has none) of each field.
        public int CreationDateColumn { get; set; }

        public int DescriptionColumn { get; set; }

        /// <summary>A column telling debits from credits (with TypeAmountRegex) when Amount holds both.</summary>
        public int AmountTypeColumn { get; set; }

        /// <summary>One column for both kinds: a negative amount (or one whose type matches TypeAmountRegex) is a debit.</summary>
        public int AmountColumn { get; set; }

        public int DebtColumn { get; set; }

        public int CreditColumn { get; set; }

        public int PaymentDateColumn { get; set; }

        /// <summary>Matches the amount type of a debit (money out of the account).</summary>
        public string TypeAmountRegex { get; set; }

        /// <summary>A statement row the mapping was made on (shown next to each column).</summary>
        public List<string> ExampleData { get; set; } = new List<string>();

        /// <summary>Heading and category of a line no pattern matches.</summary>
        public int DefaultHeadingId { get; set; }

        public int DefaultCategoryId { get; set; }

        /// <summary>A date column and an amount (one column, or debit and credit columns) are mapped.</summary>
        [JsonIgnore]
        public bool IsMapped => CreationDateColumn > 0 && (AmountColumn > 0 || DebtColumn > 0 || CreditColumn > 0);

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
            CreationDateColumn = stored.CreationDateColumn;
            DescriptionColumn = stored.DescriptionColumn;
            AmountTypeColumn = stored.AmountTypeColumn;
            AmountColumn = stored.AmountColumn;
            DebtColumn = stored.DebtColumn;
            CreditColumn = stored.CreditColumn;
            PaymentDateColumn = stored.PaymentDateColumn;
            TypeAmountRegex = stored.TypeAmountRegex;
            ExampleData = stored.ExampleData ?? new List<string>();
            DefaultHeadingId = stored.DefaultHeadingId;
            DefaultCategoryId = stored.DefaultCategoryId;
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
