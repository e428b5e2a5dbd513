namespace RalnoRa.Utils
{
    /// <summary>
    /// Associates aliases Ration (1). EcoTax, set to 4, also falls right after Alternative (3). The
    /// names after Observation are other names of the earlier members.
    /// </summary>
    public enum ComplementType
	{
		Normal, 
		Ration,
		Associates=Ration,
		Dosage,
		Alternative,

		EcoTax=4,
		Direct = 5,
		Allergies = 6,
		Observation = 7,

		// The names the POS's screens give the same kinds of link: the complements proper, the
		// optional ones offered beside them, and those added with the item at once.
		NORMAL = Normal,
		COMPLEMENT = Normal,
		Complements = Normal,
		Standard = Normal,
		Required = Normal,
		Mandatory = Normal,
		None = Normal,
		TabItem = Normal,
		RATION = Ration,
		Rations = Ration,
		DOSAGE = Dosage,
		Dosages = Dosage,
		Optional = Alternative,
		AddonOptional = Alternative,
		Option = Alternative,
		TabPizza = Alternative,
		ECO = EcoTax,
		Both = Direct
	}
}
