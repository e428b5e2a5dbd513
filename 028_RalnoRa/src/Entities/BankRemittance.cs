/*
 * Holds one bank remittance: its numbering, date, total, deleted and exported flags, bank account,
 * copy count and the list of bank receipts it contains. Display attributes (visibility flags,
 * localized names and column widths) mark which properties are shown read-only and which are kept
 * out of lists. Setting Type also looks up the matching document type entity in GlobalVars, and
 * DocumentIdentifier builds a display key from that entity, the series and the number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(36347)]
    public class BankRemittance
    {
        /// <summary>
        /// Given a new value in the constructor, so each instance has its own identity until a
        /// caller overwrites it.
        /// </summary>
        private Guid _guid;

        /// <summary>
        /// Stays false unless a caller sets it; the constructor does not mark new objects as new.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// Filled by the Type setter from the global list or set directly through TypeEntity; it is
        /// null when no configured type has the given Id.
        /// </summary>
        private XConfigDocumentsTypesBE _typeEntity;

        private List<BankReceipt> _listBankReceipt;

        /// <summary>
        /// Starts as a separate empty list, so adding receipts to ListBankReceipt does not change
        /// it.
        /// </summary>
        private List<BankReceipt> _originalListBankReceipt;

        private int _bankId;

        private int _number;


        private int _serie;

        private int _type;

        private DateTime _date;

        private decimal _total;

        private string _observations;

        private bool _deleted;

        private bool _exported;

        private BankAccount _bankAccount;
        private int _numCopies;
		private SepaSequenceType _sequenceType;
		private LocalInstrumentCode _localInstrumentCode;

        /// <summary>
        /// Both receipt lists start empty, so they can be enumerated without a null check unless a
        /// caller assigns null.
        /// </summary>
        public BankRemittance()
        {
            _guid = Guid.NewGuid();

            _listBankReceipt = new List<BankReceipt>();
            _originalListBankReceipt = new List<BankReceipt>();
        }

        [System.ComponentModel.Browsable(false)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public List<BankReceipt> ListBankReceipt
        {
            get { return _listBankReceipt; }
            set { _listBankReceipt = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public List<BankReceipt> OriginalListBankReceipt
        {
            get { return _originalListBankReceipt; }
            set { _originalListBankReceipt = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public virtual XConfigDocumentsTypesBE TypeEntity
        {
            get
            {
                return _typeEntity;
            }

            set
            {
                _typeEntity = value;
            }
        }

        [DisplayNameLocalized(36348)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [ColumnWidth(150)]
        public string DocumentIdentifier
        {
            // Reading this throws if TypeEntity is not set; for example, KeyId RB, Serie 2 and
            // Number 15 give RB 2/15.
            get { return TypeEntity.KeyId + " " + Serie + "/" + Number; }
        }

        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [DisplayNameLocalized(36349)]
        public int BankId
        {
            get { return _bankId; }
            set { _bankId = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public BankAccount BankAccount
        {
            get
            {
                return _bankAccount;
            }
            set
            {
                _bankAccount = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }


        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Serie
        {
            get { return _serie; }
            set { _serie = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                // FirstOrDefault returns null when no configured type has this Id, which leaves
                // TypeEntity null and makes DocumentIdentifier throw.
                _typeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == _type);
            }
        }

        [ColumnWidth(130)]
        [DisplayNameLocalized(36350)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [ColumnWidth(150)]
        [DisplayNameLocalized(36351)]
        public decimal Total
        {
            get { return _total; }
            set { _total = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string Observations
        {
            get { return _observations; }
            set { _observations = value; }
        }

        [ColumnWidth(90)]
        [DisplayNameLocalized(36352)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        [ColumnWidth(90)]
        [DisplayNameLocalized(36353)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        public bool Exported
        {
            get { return _exported; }
            set { _exported = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int NumCopies {
            get {
                return _numCopies;
            }

            set {
                _numCopies = value;
            }
        }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public SepaSequenceType SequenceType {
			get {
				return _sequenceType;
			}

			set {
				_sequenceType = value;
			}
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public LocalInstrumentCode LocalInstrumentCode {
			get {
				return _localInstrumentCode;
			}

			set {
				_localInstrumentCode = value;
			}
		}
    }
}
