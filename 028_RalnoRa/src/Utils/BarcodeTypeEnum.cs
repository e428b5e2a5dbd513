namespace RalnoRa.Utils
{
    /// <summary>
    /// Attributes reuses text 4188 of Normal, so the two show the same label.
    /// </summary>
    public enum BarcodeTypeEnum
    {
		[EnumDisplayName (4188)]
        Normal=0,
		[EnumDisplayName (4189)]
        Value=1,
		[EnumDisplayName (4190)]
        Quantity=2,
		[EnumDisplayName (14415)]
        Total=3,
		[EnumDisplayName (4188)]
        Attributes=4,

		// The delivery screen's names of the same kinds of barcode: a plain code, one with the
		// price in it, one with the weight, one with the total.
		BarcodeTypeUnitary = Normal,
		BarcodeTypeUnitaryValued = Value,
		BarcodeTypeWeight = Quantity,
		BarcodeTypeWeightValued = Total
    }
   
}
