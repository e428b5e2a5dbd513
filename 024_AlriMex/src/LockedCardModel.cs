using RalnoRa.Entities;
namespace AlriMex {
	/// <summary>
	/// Looks up whether a card number is locked and returns the matching LockedCardsBE.
	/// </summary>
	public interface LockedCardModel
	{
		LockedCardsBE IsCardLocked(int cardNumber);
	}
}
