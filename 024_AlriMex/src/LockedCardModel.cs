namespace AlriMex {
	/// <summary>
	/// Looks up whether a card number is locked and returns the matching LockedCardBE.
	/// </summary>
	public interface LockedCardModel
	{
		LockedCardBE IsCardLocked(int cardNumber);
	}
}
