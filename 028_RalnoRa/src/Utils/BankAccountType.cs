namespace RalnoRa.Utils
{
	/// <summary>
	/// Values start at 1, so 0 matches no member.
	/// </summary>
	public enum BankAccountType
	{
		Account = 1,
		Entity = 2
	}
}
