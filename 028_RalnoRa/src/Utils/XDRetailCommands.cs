/*
 * Names the commands a shortcut can run, numbered 0 to 31 with no gaps. Each value carries an
 * EnumDisplayName attribute holding a numeric identifier for the name it shows.
 */
namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers shortcut's command.
	/// </summary>
	public enum XDRetailCommands
	{
		/// <summary>
		/// The display identifiers do not follow the value order (0 has 38558, 4 has 38560, 2 has
		/// 38564), so sorting by value and by identifier differ.
		/// </summary>
		[EnumDisplayName(38558)]
			NewCommand					= 0,
		[EnumDisplayName(38559)]
			SaveCommand					= 1,
		[EnumDisplayName(38564)]
			SaveCreditCommand			= 2,
		[EnumDisplayName(38565)]
			ShowDiscountCommand			= 3,
		[EnumDisplayName(38560)]
			PrintCommand				= 4,
		[EnumDisplayName(38567)]
			PrintTicketsCommand			= 5,
		[EnumDisplayName(38667)]
			QuantityRequestCommand		= 6,
		[EnumDisplayName(38668)]
			PriceRequestCommand			= 7,
		[EnumDisplayName(38671)]
			DeleteRowCommand			= 8,
		[EnumDisplayName(38659)]
			ShowDocInfoCommand			= 9,
		[EnumDisplayName(38669)]
			SaveTempTicketCommand		= 10,
		[EnumDisplayName(38672)]
			IssueReceiptCommand			= 11,
		[EnumDisplayName(38665)]
			LoadDocumentCommand			= 12,
		[EnumDisplayName(38795)]
			DeleteCommand				= 13,
		[EnumDisplayName(38662)]
			ConvertCommand				= 14,
		[EnumDisplayName(38663)]
			DocReferenceCommand			= 15,
		[EnumDisplayName(38923)]
			TerminalTotalsCommand		= 16,
		[EnumDisplayName(31119)]
			ShowShortcutConfigCommand	= 17,
		[EnumDisplayName(38661)]
			LockWindowCommand			= 18,
		[EnumDisplayName(38664)]
			ShowBackofficeCommand		= 19,
		/// <summary>
		/// From EditItem on the names drop the Command suffix, but the values stay consecutive.
		/// </summary>
		[EnumDisplayName(37152)]
			EditItem					= 20,
		[EnumDisplayName(38316)]
			SaveSuspended				= 21,
		[EnumDisplayName(38317)]
			OpenSuspended				= 22,
		[EnumDisplayName(33826)]
			ImportInventory				= 23,
		[EnumDisplayName(38862)]
			ImportPDT					= 24,
		[EnumDisplayName(39360)]
			ManualCheckingAccount		= 25,
		[EnumDisplayName(32684)]
			BusinessAccountLedger		= 26,
		[EnumDisplayName(39433)]
			ProfitFunction				= 27,
		[EnumDisplayName(39506)]
			OpenCashier					= 28,
		[EnumDisplayName(39507)]
			CloseCashier				= 29,
		[EnumDisplayName(39509)]
			ConfigRubyMaxima			= 30,
		/// <summary>
		/// AttributeSearch holds the highest value, 31; a command appended after it continues the
		/// run at 32.
		/// </summary>
		[EnumDisplayName(39657)]
			AttributeSearch 			= 31
	}
}
