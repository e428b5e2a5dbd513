/*
 * Declares enumerations shared across the program: movement and error kinds, subscriber lookup
 * keys, loyalty point movements and reasons, discount permissions, email contact flags, series
 * communication states and operations, and session filters. Most carry EnumTypeConverter for
 * conversion. Many members carry EnumDisplayName with either a numeric key or literal text.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QeroMovementType
	{
		[EnumDisplayName(45042)]
		None = 0,
		[EnumDisplayName(45043)]
		Buy = 1,
		[EnumDisplayName(45044)]
		Return = 2,
		[EnumDisplayName(45045)]
		Hold = 3,
		[EnumDisplayName(45046)]
		Manual = 4,
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QeroErrorSource
	{
		[EnumDisplayName(30278)]
		Request = 0,
		[EnumDisplayName(45041)]
		Payload = 1,
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QeroGetSubscriberEnum
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 matches no member.
		/// </summary>
		SecondaryId = 1,
		Email = 2,
		TerciaryId = 3,
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum LoyaltyPointMovementType
	{
		/// <summary>
		/// Add is 0, so an unset value reads as Add.
		/// </summary>
		Add = 0,
		Remove = 1,
		Set = 2,
		/// <summary>Points spent on a voucher issued to the customer.</summary>
		Issue = 3
	}
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum LoyaltyManualPointMovementReason
	{
		User = 0,
		Integration = 1,
		Campaign = 2,
		Voucher = 3,
		XDPeopleResubmission = 4,
		/// <summary>An operator of the program acted for the customer (e.g. paid with points).</summary>
		LoyaltyOperatorAction = 5
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum PermissionDiscountProducts
	{
		RegisterProduct = 1,
		ChangePrice = 2,
		AddNoPrice = 3,
		ChangeQuantities = 4,
		Discount = 5,
		PlugUnplugDiscount = 6,
		Select = 7,
		/// <summary>
		/// This is an alias of value 2, so converting 2 to text may give either ChangePrice or
		/// ChangePrices.
		/// </summary>
		ChangePrices = ChangePrice
	}

	[Flags]
	public enum SendEmailContacts
	{
		None = 0,
		/// <summary>
		/// Each contact is its own bit, so choices combine with OR: ContactEmail | Email2 is 1 | 4
		/// = 5.
		/// </summary>
		ContactEmail = 1 << 0,
		Email1 = 1 << 1,
		Email2 = 1 << 2,
		/// <summary>Every contact: the representative's address and both of the entity's.</summary>
		All = ContactEmail | Email1 | Email2,
		/// <summary>The entity's own contact address (the converter's name for ContactEmail).</summary>
		Account = ContactEmail,
	}


	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SeriesCommunicationState : int
	{
		[EnumDisplayName("Sem Estado")]
		Undefined = (int)'U',
		[EnumDisplayName("Ativo")]
		Active = (int)'A',
		[EnumDisplayName("Anulado")]
		Canceled = (int)'N',
		[EnumDisplayName("Finalizado")]
		Finished = (int)'F',
		/// <summary>
		/// Aliases share their targets' values, so Communicated and Active compare equal, and
		/// parsing either name gives the same state.
		/// </summary>
		Ativa = Active,
		Communicated = Active,
		Cancelled = Canceled,
		Concluded = Finished,
		NotCommunicated = Undefined
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SeriesCommunicationOperation : int { Register = 1, Cancel = 2, Finish = 3, ChecksOperations = 4 }

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum SessionFilterParameters : int
	{
		[EnumDisplayName(45458)]
		OpenDate = 0,
		[EnumDisplayName(37506)]
		CloseDate = 1,
		[EnumDisplayName(46408)]
		BusinessAccount = 2,
		[EnumDisplayName(46935)]
		SessionId = 3,
		[EnumDisplayName(46936)]
		OpenUser = 4,
		[EnumDisplayName(46937)]
		CloseUser = 5,
		[EnumDisplayName(46938)]
		OpenSession = 6,
		/// <summary>
		/// Members from 7 on carry no display name.
		/// </summary>
		All = 7,
		Today = 8,
		Yesterday = 9,
		UserOnly = 10,
		UserAndDate = 11,
		AccountAndDate = 12,
		BySessionId = 13
	}
}
