namespace RalnoRa.Utils
{
	/// <summary>
	/// Values start at 1, so 0 matches no member.
	/// </summary>
	public enum BankAccountType
	{
		Account = 1,
		Entity = 2,
		// The bulk payments wizard's names: the company's own banks (paid from) and the accounts
		// of the entities (paid to).
		Banco = Account,
		BankAccounts = Entity
	}
}
