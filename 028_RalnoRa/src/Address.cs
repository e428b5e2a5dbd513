/*
 * Holds a postal address with an identifier, an ordering index and optional GPS coordinates.
 * Attributes from Utils mark each property's display name and the list, edit and info-panel views
 * it is left out of. Clone gives a field-by-field copy, and GPSCoordinates is the plain latitude
 * and longitude pair the address points to.
 */
using System;
using System.ComponentModel;

namespace RalnoRa
{
	[Utils.ClassTranslation(32084)]
	public class Address
	{
		#region Propriedades
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList)]
		public Guid Id { get; set; }

		/// <summary>
		/// The address lines, city, state, postal code and country carry all three ignore flags,
		/// while Id and Index carry only IgnoreInList.
		/// </summary>
		[Utils.DisplayNameLocalized(32078)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string Line1 { get; set; }

		[Utils.DisplayNameLocalized(32079)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string Line2 { get; set; }

		[Utils.DisplayNameLocalized(32080)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string City { get; set; }

		[Utils.DisplayNameLocalized(32081)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string StateOrProvince { get; set; }

		[Utils.DisplayNameLocalized(32082)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string PostalCode { get; set; }

		[Utils.DisplayNameLocalized(32083)]
		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList|Utils.BrowsableFlagTypes.IgnoreInEdit|Utils.BrowsableFlagTypes.IgnoreInInfoPanel)]
		public string Country { get; set; }

		[Utils.BrowsableFlags(Utils.BrowsableFlagTypes.IgnoreInList)]
		public int Index { get; set; }
		
		/// <summary>
		/// Browsable(false) hides the coordinates from components that honour the standard
		/// ComponentModel attribute, such as a property grid.
		/// </summary>
		[Browsable(false)]
		public GPSCoordinates Coordinates { get; set; }
		#endregion

		public Address()
		{

		}
		
		public Address Clone()
		{
			Address addr=new Address();
			// MemberwiseClone is a shallow copy, so the clone shares the same GPSCoordinates
			// instance: changing Latitude through one address changes it for the other.
			addr=(Address)this.MemberwiseClone();
			return addr;
		}
	}
	
	public class GPSCoordinates
	{
		#region Propriedades
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		#endregion
		public GPSCoordinates()
		{

		}
		
	}
}
