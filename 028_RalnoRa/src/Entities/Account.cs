/*
 * Holds the data of an account: its key and name, contact email and balance, together with its
 * contacts, addresses and bank accounts. The attributes mark the scalar fields for quick searches
 * with localized display names and keep the lists out of list views.
 */
using System.Collections.Generic;
using RalnoRa.Utils;
namespace RalnoRa.Entities
{
	public class Account : ExtendableObject
	{
		[DisplayNameLocalized(32085, null), BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
		public virtual string KeyId
		{
			get;
			set;
		}
		[BrowsableFlags(BrowsableFlagTypes.InQuicksearches), DisplayNameLocalized(32086, null)]
		public virtual string Name
		{
			get;
			set;
		}
		/// <summary>
		/// The constructor does not create these lists, so they stay null until they are assigned.
		/// </summary>
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public virtual List<EntityContactsBE> ContactList
		{
			get;
			set;
		}
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public virtual List<EntityAddress> AddressList
		{
			get;
			set;
		}
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public virtual List<BankAccount> AccountList
		{
			get;
			set;
		}
		[DisplayNameLocalized(32087, null), BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
		public virtual string ContactEmail
		{
			get;
			set;
		}
		[DisplayNameLocalized(32088, null), BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
		public virtual decimal Balance
		{
			get;
			set;
		}
		public Account()
		{
		}
	}
}
