/*
 * Describes one fixed expense or revenue entry: its account, amount and currency, document link
 * and recurrence settings, all exposed as plain get/set properties. Change tracking works by
 * hashing the field values. The constructor stores a hash of the starting state, and HasChanges
 * recomputes the hash and compares the two. Every backing field except _initialHashCode feeds that
 * hash, so a new field is tracked only once it is added to ComputeStateHash.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	[ClassTranslation(35325)]
	[UniqueKeyId("Id")]
	public class FixedExpensesAndRevenues : ExtendableObject
	{
		#region Fields

		/// <summary>
		/// Hash of the field values taken at construction. HasChanges compares against it, and
		/// nothing in this class updates it afterwards, so the baseline is the all-default state.
		/// </summary>
		private int _initialHashCode;

		private int _id;
		private int _businessAccountId;
		private string _name;
		private DateTime _creationDate;
		private DateTime _paymentDate;
		private int _entityType;
		private string _entityKeyId;
		private int _accountHeadingId;
		private int _accountCategoryId;
		private int _balanceType;
		private decimal _amount;
		private int _currencyId;
		private decimal _currencyRate;
		private string _docReferences;
		private int _documentTypeId;
		private int _documentSerieId;
		private int _documentNumber;
		private bool _isPending;
		private bool _hasDocument;
		private bool _isPaused;
		private bool _isPeriodic;
		private DateTime _lastMovementDate;
		private DateTime _nextMovementDate;
		private int _recurrenceType;
		private DateTime _initialDate; 
		private DateTime _finalDate;
		private int _dailyValue;
		private int _onEach;

		#endregion


		#region Constructors

		/// <summary>
		/// No value is set here, so every date stays at DateTime.MinValue and every number at zero
		/// until a property is assigned. The baseline for HasChanges is taken from these values.
		/// </summary>
		public FixedExpensesAndRevenues()
		{
			_initialHashCode = ComputeStateHash();
		}

		#endregion

		/// <summary>
		/// Id
		/// </summary>
		[DisplayNameLocalized(14264)]
		[BrowsableFlags(BrowsableFlagTypes.InQuicksearches)]
		public int Id
		{
			get { return _id; }
			// Like every setter here, this one only stores the value; changes are found later,
			// when HasChanges recomputes the hash.
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// BusinessAccountId
		/// </summary>
		[BusinessAccountCellTemplate()]
		[ColumnWidth(150)]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(35302)]
		public int BusinessAccountId
		{
			get { return _businessAccountId; }
			set
			{
				_businessAccountId = value;
			}
		}

		/// <summary>
		/// Name
		/// </summary>
		[DisplayNameLocalized(827)]
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[ColumnWidth(200)]
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// AccountHeadingId
		/// </summary>
		[AccountHeadingCellTemplate()]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[ColumnWidth(150)]
		[DisplayNameLocalized(31456)]
		public int AccountHeadingId
		{
			get { return _accountHeadingId; }
			set
			{
				_accountHeadingId = value;
			}
		}

		/// <summary>
		/// AccountCategoryId
		/// </summary>
		[AccountCategoryCellTemplate()]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[ColumnWidth(150)]
		[DisplayNameLocalized(31457)]
		public int AccountCategoryId
		{
			get { return _accountCategoryId; }
			set
			{
				_accountCategoryId = value;
			}
		}

		/// <summary>
		/// CreationDate
		/// </summary>
		[DateCellTemplate(false)]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(35216)]
		public DateTime CreationDate
		{
			get { return _creationDate; }
			set
			{
				_creationDate = value;
			}
		}

		/// <summary>
		/// PaymentDate
		/// </summary>
		[DateCellTemplate(false)]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(35059)]
		public DateTime PaymentDate
		{
			get { return _paymentDate; }
			set
			{
				_paymentDate = value;
			}
		}

		/// <summary>
		/// LastMovementDate
		/// </summary>
		public DateTime LastMovementDate
		{
			get { return _lastMovementDate; }
			set
			{
				_lastMovementDate = value;
			}
		}

		/// <summary>
		/// NextMovementDate
		/// </summary>
		public DateTime NextMovementDate
		{
			get { return _nextMovementDate; }
			set
			{
				_nextMovementDate = value;
			}
		}

		/// <summary>
		/// EntityType
		/// </summary>
		public int EntityType
		{
			get { return _entityType; }
			set
			{
				_entityType = value;
			}
		}

		/// <summary>
		/// EntityKeyId
		/// </summary>
		public string EntityKeyId
		{
			get { return _entityKeyId; }
			set
			{
				_entityKeyId = value;
			}
		}

		/// <summary>
		/// BalanceType
		/// </summary>
		[BalanceTypeCellTemplate()]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[ColumnWidth(150)]
		[DisplayNameLocalized(20056)]
		public int BalanceType
		{
			get { return _balanceType; }
			set
			{
				_balanceType = value;
			}
		}

		/// <summary>
		/// Amount
		/// </summary>
		[AmountCellTemplate(IsPrice=true)]
		[BrowsableFlags(BrowsableFlagTypes.InLists)]
		[DisplayNameLocalized(14467)]
		public decimal Amount
		{
			get { return _amount; }
			set
			{
				_amount = value;
			}
		}

		/// <summary>
		/// CurrencyId
		/// </summary>
		public int CurrencyId
		{
			get { return _currencyId; }
			set
			{
				_currencyId = value;
			}
		}

		/// <summary>
		/// CurrencyRate
		/// </summary>
		public decimal CurrencyRate
		{
			get { return _currencyRate; }
			set
			{
				_currencyRate = value;
			}
		}

		/// <summary>
		/// DocReferences
		/// </summary>
		public string DocReferences
		{
			get { return _docReferences; }
			set
			{
				_docReferences = value;
			}
		}

		/// <summary>
		/// DocumentTypeId
		/// </summary>
		public int DocumentTypeId
		{
			get { return _documentTypeId; }
			set
			{
				_documentTypeId = value;
			}
		}

		/// <summary>
		/// DocumentSerieId
		/// </summary>
		public int DocumentSerieId
		{
			get { return _documentSerieId; }
			set
			{
				_documentSerieId = value;
			}
		}

		/// <summary>
		/// DocumentNumber
		/// </summary>
		public int DocumentNumber
		{
			get { return _documentNumber; }
			set
			{
				_documentNumber = value;
			}
		}

		/// <summary>
		/// IsPending
		/// </summary>
		public bool IsPending
		{
			get { return _isPending; }
			set
			{
				_isPending = value;
			}
		}

		/// <summary>
		/// HasDocument
		/// </summary>
		public bool HasDocument
		{
			get { return _hasDocument; }
			set
			{
				_hasDocument = value;
			}
		}

		/// <summary>
		/// IsPeriodic
		/// </summary>
		[ColumnWidth(100)]
		[DisplayNameLocalized(31485)]
		[BrowsableFlags( BrowsableFlagTypes.InLists)]
		public bool IsPeriodic
		{
			get { return _isPeriodic; }
			set
			{
				_isPeriodic = value;
			}
		}

		public bool IsPaused
		{
			get { return _isPaused; }
			set
			{
				_isPaused = value;
			}
		}

		/// <summary>
		/// RecurrenceType
		/// </summary>
		public int RecurrenceType
		{
			get { return _recurrenceType; }
			set
			{
				_recurrenceType = value;
			}
		}

		/// <summary>
		/// InitialDate
		/// </summary>
		public DateTime InitialDate
		{
			get { return _initialDate; }
			set
			{
				_initialDate = value;
			}
		}

		/// <summary>
		/// FinalDate
		/// </summary>
		public DateTime FinalDate
		{
			get { return _finalDate; }
			set
			{
				_finalDate = value;
			}
		}

		/// <summary>
		/// DailyValue
		/// </summary>
		public int DailyValue
		{
			get { return _dailyValue; }
			set
			{
				_dailyValue = value;
			}
		}

		/// <summary>
		/// OnEach
		/// </summary>
		public int OnEach
		{
			get { return _onEach; }
			set
			{
				_onEach = value;
			}
		}


		#region Methods

		/// <summary>
		/// Returns a copy of the FixedExpensesAndRevenues object
		/// </summary>
		/// <returns></returns>
		public FixedExpensesAndRevenues Clone()
		{
			// Shallow copy that also copies _initialHashCode, so the clone reports changes against
			// the original's construction-time state, not against the moment of cloning.
			FixedExpensesAndRevenues cloneObject = (FixedExpensesAndRevenues)this.MemberwiseClone();
			return cloneObject;
		}

		/// <summary>
		/// Returns true when the recomputed hash differs from the construction-time one. Setting a
		/// field and then restoring its old value reads as unchanged, and so do two different
		/// states that happen to hash alike.
		/// </summary>
		public bool HasChanges()
		{
			if (_initialHashCode != ComputeStateHash())
			{ 
				return true;
			}
			return false;
		}

		/// <summary>
		/// Folds each field into one int by multiplying the running value by 31 and adding the
		/// field's hash. Starting from 17, Id 5 gives 17*31+5 = 532, and BusinessAccountId 2 then
		/// gives 532*31+2 = 16494.
		/// </summary>
		private int ComputeStateHash()
		{
			// The multiplications overflow quickly, and unchecked makes them wrap around instead
			// of throwing when the project is built with overflow checking.
			unchecked
			{
				int hash = 17;
				// Ints are added as they are, since an int's hash is its own value.
				hash = hash * 31 + _id;
				hash = hash * 31 + _businessAccountId;
				// A null string adds 0, because calling GetHashCode on null would throw.
				hash = hash * 31 + (_name == null ? 0 : _name.GetHashCode());
				hash = hash * 31 + _creationDate.GetHashCode();
				hash = hash * 31 + _paymentDate.GetHashCode();
				hash = hash * 31 + _entityType;
				hash = hash * 31 + (_entityKeyId == null ? 0 : _entityKeyId.GetHashCode());
				hash = hash * 31 + _accountHeadingId;
				hash = hash * 31 + _accountCategoryId;
				hash = hash * 31 + _balanceType;
				// Decimal hashes follow the numeric value, so changing Amount from 1.0 to 1.00
				// does not count as a change.
				hash = hash * 31 + _amount.GetHashCode();
				hash = hash * 31 + _currencyId;
				hash = hash * 31 + _currencyRate.GetHashCode();
				hash = hash * 31 + (_docReferences == null ? 0 : _docReferences.GetHashCode());
				hash = hash * 31 + _documentTypeId;
				hash = hash * 31 + _documentSerieId;
				hash = hash * 31 + _documentNumber;
				// Booleans hash as 1 for true and 0 for false.
				hash = hash * 31 + _isPending.GetHashCode();
				hash = hash * 31 + _hasDocument.GetHashCode();
				hash = hash * 31 + _isPaused.GetHashCode();
				hash = hash * 31 + _isPeriodic.GetHashCode();
				hash = hash * 31 + _lastMovementDate.GetHashCode();
				hash = hash * 31 + _nextMovementDate.GetHashCode();
				hash = hash * 31 + _recurrenceType;
				hash = hash * 31 + _initialDate.GetHashCode();
				hash = hash * 31 + _finalDate.GetHashCode();
				hash = hash * 31 + _dailyValue;
				hash = hash * 31 + _onEach;
				return hash;
			}
		}

		#endregion
	}
}
