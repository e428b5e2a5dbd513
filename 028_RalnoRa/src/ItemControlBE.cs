/*
 * Holds one item movement of a sale (area, date, number, item, quantity, unit, user and movement
 * type) and detects edits by comparing a content hash taken at construction with one computed on
 * demand. The constructor runs before any property is set, so the baseline is the hash of the
 * all-default object.
 */
namespace RalnoRa
{
	public class ItemControlBE
	{
		/// <summary>
		/// Baseline from construction; Clone copies it too, so a clone compares against the same
		/// default-state baseline.
		/// </summary>
		private int _initialHashCode;
		private string saleArea;
		private string saleDate;
		private int saleNumber;
		private string itemKeyId;
	    private string itemDescription;
	    private decimal itemQuantity;
	    private string itemUnit;
	    private int userId;
		private string userName;
		private string movementType;

		public ItemControlBE()
		{
			_initialHashCode = ComputeContentHash();
		}

		public string SaleArea
		{
			get { return saleArea; }
			set { saleArea = value;}
		}

		public string SaleDate
		{
			get { return saleDate; }
			set { saleDate = value;}
		}

		public int SaleNumber
		{
			get { return saleNumber; }
			set { saleNumber = value;}
		}

		public string ItemKeyId
		{
			get { return itemKeyId; }
			set { itemKeyId = value;}
		}

		public string ItemDescription
		{
			get { return itemDescription; }
			set { itemDescription = value;}
		}

		public decimal ItemQuantity
		{
			get { return itemQuantity; }
			set { itemQuantity = value;}
		}

		public string ItemUnit
		{
			get { return itemUnit; }
			set { itemUnit = value;}
		}

		public int UserId
		{
			get { return userId; }
			set { userId = value;}
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value;}
		}

		public string MovementType
		{
			get { return movementType; }
			set { movementType = value;}
		}

		public ItemControlBE Clone()
		{
			return (ItemControlBE)this.MemberwiseClone();
		}

		public bool HasChanges()
		{
			// Equal hashes count as unchanged, so setting a field and restoring it gives false,
			// and different contents whose hashes collide also give false.
			if(_initialHashCode != ComputeContentHash()) return true;
			return false;
		}

		/// <summary>
		/// Combines fields as h = h * 31 + fieldHash starting at 17, wrapping on overflow, with 0
		/// for null strings; string hashes can differ between process runs, so values are only
		/// comparable within one process.
		/// </summary>
		private int ComputeContentHash()
		{
			unchecked
			{
				int h = 17;
				h = h * 31 + (saleArea == null ? 0 : saleArea.GetHashCode());
				h = h * 31 + (saleDate == null ? 0 : saleDate.GetHashCode());
				h = h * 31 + saleNumber.GetHashCode();
				h = h * 31 + (itemKeyId == null ? 0 : itemKeyId.GetHashCode());
				h = h * 31 + (itemDescription == null ? 0 : itemDescription.GetHashCode());
				h = h * 31 + itemQuantity.GetHashCode();
				h = h * 31 + (itemUnit == null ? 0 : itemUnit.GetHashCode());
				h = h * 31 + userId.GetHashCode();
				h = h * 31 + (userName == null ? 0 : userName.GetHashCode());
				h = h * 31 + (movementType == null ? 0 : movementType.GetHashCode());
				return h;
			}
		}
	}
}
