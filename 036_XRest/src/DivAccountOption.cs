namespace XRest
{
	/// <summary>
	/// How the bill of a table is split (DivAccountUI): into equal parts, by the value each part
	/// pays, or by the quantities of the lines each part takes (chosen in DivAccountOptionsUI).
	/// </summary>
	public enum DivAccountOption
	{
		Equal,
		ByValue,
		ByQuantity,
		Value = ByValue,
		Quantity = ByQuantity
	}
}
