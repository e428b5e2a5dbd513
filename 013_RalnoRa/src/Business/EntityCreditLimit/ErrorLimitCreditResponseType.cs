namespace RalnoRa.Business.EntityCreditLimit
{
	/// <summary>
	/// A question lets the operator go on past the credit limit, while an error stops the
	/// operation.
	/// </summary>
	public enum ErrorLimitCreditResponseType
	{
		Question = 0,
		Error = 1,
		/// <summary>Neither asked nor refused by the limit itself (a message the caller adds).</summary>
		None = 2
	}
}
