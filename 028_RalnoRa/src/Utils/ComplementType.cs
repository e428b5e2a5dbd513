namespace RalnoRa.Utils
{
    /// <summary>
    /// Associates aliases Ration (1). EcoTax, set to 4, also falls right after Alternative (3).
    /// </summary>
    public enum ComplementType
	{
		Normal, 
		Ration,
		Associates=Ration,
		Dosage,
		Alternative,

		EcoTax=4,
		Direct = 5
	}
}
