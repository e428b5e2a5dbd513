/*
 * Holds the per-line fields of an imported item: key, description, quantity, prices, batch and
 * serial number, each kept in a private field behind a plain property. The property attributes
 * choose where each field appears; for example, Quantity shows only in edit views and both prices
 * only in lists. DescriptionHolder and GetUniqueKey combine these fields with attribute data from
 * the ItemAttributesHolder base. A separate ItemDetailReportMapping class keeps mapping settings
 * and has no logic.
 */
using RalnoRa.Utils;
using System.ComponentModel;

namespace RalnoRa.Entities
{
	public partial class ItemDetailImport : ItemAttributesHolder
	{
		string _keyId;
		string _description;
		decimal? _quantity;
		decimal? _netPrice;
		decimal? _retailPrice;
		string _batch;
		string _serialNumber;
		
		public ItemDetailImport()
			: base() { }


		[DisplayNameLocalized(TransKey.Item)]
		[ColumnWidth(150)]
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEditViews)]
		[SwiftImportField(true)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEditViews)]
		[SwiftImportField(false)]
		[DisplayNameLocalized(TransKey.Description)]
		[ColumnWidth(230)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[Browsable(false)]
		public string DescriptionHolder
		{
			get 
			{
				// Appends the attribute text on a new line only when HasAttributes() is true;
				// "Shirt" with attribute text "Blue" gives "Shirt\nBlue". A null description
				// concatenates as empty.
				if(this.HasAttributes())
					return this._description + "\n" + this.AttributesDescription;
				
				return this._description;
			}
		}

		[BrowsableFlags(BrowsableFlagTypes.InEditViews)]
		[QuantityCellTemplate]
		public decimal? Quantity
		{
			get { return _quantity; }
			set { _quantity = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[AmountCellTemplate(true)]
		[DisplayNameLocalized(TransKey.TotalV)]
		public decimal? NetPrice
		{
			get { return _netPrice; }
			set { _netPrice = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(TransKey.SuggestedRetailPrice)]
		[AmountCellTemplate(true)]
		[Browsable(true)]
		public decimal? RetailPrice
		{
			get { return _retailPrice; }
			set { _retailPrice = value; }
		}

		/// <summary>
		/// Key of the batch given on the imported line.
		/// </summary>
		public string Batch
		{
			get { return _batch; }
			set { _batch = value; }
		}

		/// <summary>
		/// Serial number given on the imported line.
		/// </summary>
		public string SerialNumber
		{
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}

		internal string GetUniqueKey()
		{
			// KeyId "A1" with AttributeCode "RED" gives "A1_RED", while a null or empty
			// AttributeCode leaves "A1". Lines that differ only in their attributes therefore get
			// separate keys.
			string key = _keyId;
			if (!string.IsNullOrEmpty(AttributeCode))
			{
				key = key + "_" + AttributeCode;
			}
			return key;
		}
	}

	public class ItemDetailReportMapping
	{
		public ItemDetailReportMapping()
		{}

		public string ItemProperty { get; set; }

		/// <summary>
		/// Members take the values 0 to 3 in declaration order, so a new mapping defaults to
		/// ItemKeyId, and reordering the members changes their numeric values.
		/// </summary>
		public enum EntityFieldMapping
		{
			ItemKeyId,
			ItemBE,
			Barcode,
			ItemBarcodeBE
		}

		public EntityFieldMapping ItemTypeProperty{ get; set; }

		public string AttributesCodeProperty { get; set; }

		public string QuantityProperty { get; set; }

		public string PriceProperty { get; set; }
	}
}
