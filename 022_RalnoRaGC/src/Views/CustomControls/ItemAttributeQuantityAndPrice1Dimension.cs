/*
 * Holds one attribute value's id, name, quantity and price.
 */
namespace RalnoRa.GC.Views.CustomControls
{
	public class ItemAttributeQuantityAndPrice1Dimension
	{
		public int ValueId { get; set; }
		public string ValueName { get; set; }
		public decimal Quantity { get; set; }
		public decimal Price { get; set; }
	}
}
