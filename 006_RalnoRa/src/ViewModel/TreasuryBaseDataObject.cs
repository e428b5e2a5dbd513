namespace RalnoRa.ViewModel
{
    /// <summary>
    /// A starter record of the treasury module (TreasuryBaseData): a name (for a rule, the pattern
    /// the movement's text must match), its description (for a rule, the category or heading it
    /// gives), what kind of record it is and, for an account, the name of its account type.
    /// </summary>
    public class TreasuryBaseDataObject
    {
        public TreasuryBaseDataObject(string name, string description, EnumTreasuryBaseData type, string accountType = null)
        {
            AccountType = accountType;
            Name = name;
            Description = description;
            Type = type;
        }

        public string Name { get; }

        public string Description { get; }

        public EnumTreasuryBaseData Type { get; }

        public string AccountType { get; }

        /// <summary>Picked in the selection of starter records to create (BusinessAccountBaseDataSelectionView).</summary>
        public bool Ispicked { get; set; }
    }
}
