/*
 * Carries label data for an item on top of the inherited item attributes: batch, serial number,
 * barcode quantity, extra barcode text and two GUID strings, all as unchecked auto-properties that
 * callers set directly.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities;

public class ItemLabelSettings : ItemAttributesHolder
{
	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(46013)]
	public ItemBatch ItemBatch
	{
		get; set;
	}

	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(46016)]
	public ItemSerialNumber ItemSerialNumber
	{
		get; set;
	}

	/// <summary>
	/// Decimal allows fractional quantities; it stays 0 until a caller sets it, just as the string
	/// properties stay null.
	/// </summary>
	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(46015)]
	public decimal BarcodeQuantity
	{
		get; set;
	}

	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(31346)]
	public string BarcodeExtraDescription
	{
		get; set;
	}

	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(31810)]
	public string DocumentGuid
	{
		get; set;
	}

	[BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
	[DisplayNameLocalized(33695)]
	public string DetailGuid
	{
		get; set;
	}
}
