/*
 * Holds the settings of one batch type as plain properties over private fields: a description,
 * whether expiration and production dates apply, minimum expiration days, and a movement type and
 * suggestion. The attributes supply UI metadata, with every property flagged for both search and
 * grid and given a column width and a localized display-name key. The class is partial, so other
 * declarations of BatchType can add members.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	[ClassTranslation(39519)]
	public partial class BatchType
	{
		[BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid)]
		[ColumnWidth(50), DisplayNameLocalized(39543, null)]
		public int Id
		{
			get{ return this._id; }
			set{ this._id = value; }
		}

		[ColumnWidth(100), BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid), DisplayNameLocalized(39520, null)]
		public string Description
		{
			get{ return this._description; }
			set{ this._description = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid), ColumnWidth(100), DisplayNameLocalized(39521, null)]
		public bool HasExpirationDate
		{
			get{ return this._hasExpirationDate; }
				set{ this._hasExpirationDate = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid), ColumnWidth(100), DisplayNameLocalized(39522, null)]
		public bool HasProductionDate
		{
			get{ return this._hasProductionDate; }
			set{ this._hasProductionDate = value; }
		}

		[DisplayNameLocalized(39523, null), BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid), ColumnWidth(120)]
		public int MinimumExpirationDays
		{
			get{ return this._minimumExpirationDays; }
			set{ this._minimumExpirationDays = value; }
		}

		/// <summary>
		/// EnumCellTemplate repeats the property's own enum type, so changing one requires changing
		/// the other.
		/// </summary>
		[DisplayNameLocalized(39524, null), ColumnWidth(100), BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid), EnumCellTemplate(typeof(ItemMovementType), false, false)]
		public ItemMovementType MovementType
		{
			get{ return this._movementType; }
			set{ this._movementType = value; }
		}

		[ColumnWidth(100), EnumCellTemplate(typeof(BatchMovementSuggestion), false, false), DisplayNameLocalized(39525, null), BrowsableFlags(BrowsableFlagTypes.Search | BrowsableFlagTypes.Grid)]
		public BatchMovementSuggestion MovementSuggestion
		{
			get{ return this._movementSuggestion; }
			set{ this._movementSuggestion = value; }
		}

		/// <summary>
		/// Unassigned fields keep CLR defaults: 0 for Id and MinimumExpirationDays, null for
		/// Description, and false for both date flags.
		/// </summary>
		private int _id;

		private string _description;

		private bool _hasExpirationDate;

		private bool _hasProductionDate;

		private int _minimumExpirationDays;

		/// <summary>
		/// A new BatchType starts with Entry and FIFO set by these initializers, whichever enum
		/// member has value zero.
		/// </summary>
		private ItemMovementType _movementType = ItemMovementType.Entry;

		private BatchMovementSuggestion _movementSuggestion = BatchMovementSuggestion.FIFO;
	}
}
