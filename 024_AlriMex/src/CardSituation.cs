namespace AlriMex
{
	/// <summary>
	/// The state of an entry card, as its Status column holds it (the numbers of the POS's card
	/// states: 0 never opened, 1 with consumption, 2 paid and closed, 3 subtotal, 4 activated at
	/// the entrance).
	/// </summary>
	public enum CardSituation
	{
		Free = 0,
		InUse = 1,
		Paid = 2,
		SubTotal = 3,
		Activated = 4
	}
}
