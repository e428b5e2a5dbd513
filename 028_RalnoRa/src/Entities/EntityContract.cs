/*
 * Holds one contract record as plain fields: the contract entity, group and type references, three
 * money amounts, a date period, three hour counts, notes, a covenant id and a canceled flag. Every
 * property is a bare getter and setter with no validation, so nothing here keeps the dates in
 * order or the hours in step. Two read-only string properties read through ContractEntity and are
 * left out of JSON serialization.
 */
namespace RalnoRa.Entities
{
	#region Using Directives

	using RalnoRa.Utils;
	using System;
	using Newtonsoft.Json;
	

	#endregion

	/// <summary>
	/// UniqueKeyId names Id as the single key property for this type; the integers given to
	/// ClassTranslation and DisplayNameLocalized are passed to those attributes as-is.
	/// </summary>
	[ClassTranslation(37492, 37492)]
	[UniqueKeyId(new String[] {"Id"})]
	public class EntityContract : ExtendableObject
	{
		#region Class Variables

		private Int32 _id;
		private Entity _contractEntity;
		private EntityContractGroup _contractGroup;
		private EntityContractType _contractType;
		// Money amounts default to 0 and are kept as entered; nothing here relates ContractValue,
		// ContractValueRP and ContractCostValue to one another.
		private Decimal _contractValue;
		private Decimal _contractValueRp;
		private Decimal _contractCostValue;
		// Both dates stay at DateTime.MinValue until assigned, so an unset period reads as the
		// minimum date rather than null.
		private DateTime _startDate;
		private DateTime _endDate;
		private Decimal _totalHours;
		private Decimal _availableHours;
		private Decimal _usedHours;
		private String _observation;
		// Holds Guid.Empty until assigned; no lookup is made from it in this class.
		private Guid _covenantId;
		private Boolean _canceled;

		#endregion

		public EntityContract()
		{
			
		}

		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[DisplayNameLocalized(37415)]
		[ColumnWidth(50)]
		public Int32 Id {
			get { return _id; }
			set { _id = value; }
		}

		// The reference itself is marked IgnoreInList; its KeyId and Name are exposed as separate
		// read-only properties that carry the list flags.
		[ColumnWidth(50)]
		[DisplayNameLocalized(37485)]
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public Entity ContractEntity {
			get { return _contractEntity; }
			set { _contractEntity = value;}
		}

		
		// Reads through the contract entity; a contract without an entity yields null here.
		[ColumnWidth(120)]
		[DisplayNameLocalized(4251)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[JsonIgnore]
		[EntityModelIgnore]
		public String ContractEntityKeyId {
			get { return _contractEntity == null ? null : _contractEntity.KeyId; }
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(4256)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[JsonIgnore]
		[EntityModelIgnore]
		public String ContractEntityName {
			// Same as ContractEntityKeyId: yields null when ContractEntity is null.
			get { return _contractEntity == null ? null : _contractEntity.Name; }
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(37490)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public EntityContractGroup ContractGroup {
			get { return _contractGroup; }
			set { _contractGroup = value;}
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(37491)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public EntityContractType ContractType {
			get { return _contractType; }
			set { _contractType = value;}
		}

		[ColumnWidth(75)]
		[AmountCellTemplate]
		[DisplayNameLocalized(36929)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Decimal ContractValue {
			get { return _contractValue; }
			set { _contractValue = value;}
		}

		[ColumnWidth(75)]
		[AmountCellTemplate]
		[DisplayNameLocalized(33905)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Decimal ContractValueRP {
			get { return _contractValueRp; }
			set { _contractValueRp = value;}
		}

		[ColumnWidth(75)]
		[AmountCellTemplate]
		[DisplayNameLocalized(37534)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Decimal ContractCostValue {
			get { return _contractCostValue; }
			set { _contractCostValue = value;}
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(31842)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public DateTime StartDate {
			get { return _startDate; }
			set { _startDate = value;}
		}

		// There is no check against StartDate, so an EndDate earlier than StartDate is stored as
		// given.
		[ColumnWidth(75)]
		[DisplayNameLocalized(31843)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public DateTime EndDate {
			get { return _endDate; }
			set { _endDate = value;}
		}

		// The three hour values are independent fields with no attributes, and AvailableHours is
		// not derived from TotalHours minus UsedHours. A caller that changes one must update the
		// others: for example, 40 total and 12 used stay beside whatever AvailableHours was last
		// set.
		public Decimal TotalHours {
			get { return _totalHours; }
			set { _totalHours = value;}
		}

		public Decimal UsedHours {
			get { return _usedHours; }
			set { _usedHours = value;}
		}

		public Decimal AvailableHours {
			get { return _availableHours; }
			set { _availableHours = value;}
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(32897)]
		[BrowsableFlags(BrowsableFlagTypes.Searchable | BrowsableFlagTypes.Editable | BrowsableFlagTypes.AllowEnlarge)]
		public String Observation {
			get { return _observation; }
			set { _observation = value;}
		}

		// A plain flag, false by default; setting it changes no other field.
		[ColumnWidth(75)]
		[DisplayNameLocalized(12209)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Boolean Canceled {
			get { return _canceled; }
			set { _canceled = value;}
		}

		public Guid CovenantId {
			get { return _covenantId; }
			set { _covenantId = value;}
		}
	}
}
