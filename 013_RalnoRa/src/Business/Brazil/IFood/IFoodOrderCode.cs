namespace RalnoRa.Business.Brazil.IFood
{
	/// <summary>
	/// Short forms of the leading values of IFoodOrderFullCode.
	/// </summary>
	public enum IFoodOrderCode
	{
		// The merchant has set a duplicated order code 
		INV,
		// The merchant has successfully placed a valid order
		PLC,
		// The order was successfully cancelled by the merchant
		CAN
	}
}
