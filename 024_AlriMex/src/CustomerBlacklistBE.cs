using System;

namespace AlriMex
{
	/// <summary>
	/// One ban of a customer (a row of CustomersBlackList): who, on which card, from when, until
	/// when and why. An EndDate on 1900-01-01 marks a ban still in force; unbanning sets it.
	/// CustomerName is the customer's name, read with the list; the *String properties are what
	/// the blacklist grid shows.
	/// </summary>
	public class CustomerBlacklistBE : ICloneable
	{
		/// <summary>The end date of a ban still in force.</summary>
		public static readonly DateTime OpenEndDate = new DateTime(1900, 1, 1);

		public int Id { get; set; }
		public string CustomerKeyId { get; set; }
		public string CustomerName { get; set; }
		/// <summary>The card the customer held when banned, as typed (null is stored as -1).</summary>
		public string SaleZoneAreaObjectId { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; } = OpenEndDate;
		public string Reason { get; set; }

		public bool IsInForce => EndDate.Date == OpenEndDate;
		public string StartDateString => StartDate.ToString("yyyy-MM-dd HH:mm");
		/// <summary>Empty while the ban is in force.</summary>
		public string EndDateString => IsInForce ? string.Empty : EndDate.ToString("yyyy-MM-dd HH:mm");

		public CustomerBlacklistBE Clone()
		{
			return (CustomerBlacklistBE)MemberwiseClone();
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
