/*
 * Holds one object placed in a sale zone area, such as a table. It keeps its identity and parent
 * area, description, status, running total and discount, twenty printer flags, default series and
 * document type, session, login and logout times, two linked object ids, transfer and user
 * restrictions, and a scheduler resource. Apart from the constructor, the CustomerKeyId getter,
 * Clone and HasChanges, the members only store and return their fields. Change detection works by
 * recording GetHashCode() when the object is built and comparing against it later.
 */
using System;

namespace RalnoRa.Entities
{
    public partial class SaleZoneAreaObjectBE
    {
        /// <summary>
        /// Written once, in the constructor, and read by HasChanges. Clone copies it, so a clone
        /// carries the original's baseline.
        /// </summary>
        private int _initialHashCode;
        private int _id;
        private int _saleZoneAreaId;
        private string _description;
        private int _status;
        /// <summary>
        /// Money values use decimal, so sums of amounts like 0.10 stay exact.
        /// </summary>
        private decimal _total;
        private string _subTotalReference;
        /// <summary>
        /// The twenty printer flags are independent booleans, each with its own field and property.
        /// </summary>
        private bool _xPrinter1;
        private bool _xPrinter2;
        private bool _xPrinter3;
        private bool _xPrinter4;
        private bool _xPrinter5;
        private bool _xPrinter6;
        private bool _xPrinter7;
        private bool _xPrinter8;
        private bool _xPrinter9;
        private bool _xPrinter10;
        private bool _xPrinter11;
        private bool _xPrinter12;
        private bool _xPrinter13;
        private bool _xPrinter14;
        private bool _xPrinter15;
        private bool _xPrinter16;
        private bool _xPrinter17;
        private bool _xPrinter18;
        private bool _xPrinter19;
        private bool _xPrinter20;
        private int _scontaPrinterId;
        private int _fcontaPrinterId;
        private int _defaultSerieId;
        private int _defaultDocumentTypeId;
        private bool _serviceTxCanceled;
        private bool _serviceTxSuspended;
        private int _terminal;
        private decimal _discount;
        private string _invoiceObs;
        /// <summary>
        /// Date fields other than _syncStamp hold DateTime.MinValue until they are set.
        /// </summary>
        private DateTime _sessionDate;
        private int _numberPersons;
        private string _customerKeyId;
        private DateTime _loginDate;
        private DateTime _logoutDate;
        private DateTime _syncStamp;
        private bool _freeTable;
        private int _cardSerieId;
        /// <summary>
        /// These two ids have no underscore prefix, unlike the other fields, and are reached
        /// through SaleZoneAreaObjectId1 and SaleZoneAreaObjectId2.
        /// </summary>
        private int saleZoneAreaObjectId1;
        private int saleZoneAreaObjectId2;
        private bool _inactive;
        private bool _blockTransferTo;
        private bool _blockTransferFrom;
        private bool _initialUserOnly;
        private int _initialUser;
        private bool _isSchedulerResource;
        /// <summary>
        /// Holds Guid.Empty until it is set.
        /// </summary>
        private Guid _schedulerResource;
        private int _publicRelationsId;

        public SaleZoneAreaObjectBE()
        {
            // The baseline hash is taken first, before _description, _subTotalReference and
            // _syncStamp get their starting values.
            _initialHashCode = GetHashCode();
            // Description and SubTotalReference start as empty strings. InvoiceObs, RequestObs and
            // the stored customer key start as null.
            _description = "";
            _subTotalReference = "";
            // The sync stamp starts at the local creation time from DateTime.Now, not UTC.
            _syncStamp = DateTime.Now;
        }

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }

        public int SaleZoneAreaId
        {
            set { _saleZoneAreaId = value; }
            get { return _saleZoneAreaId; }
        }

        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        public int Status
        {
            set { _status = value; }
            get { return _status; }
        }

        public decimal Total
        {
            set { _total = value; }
            get { return _total; }
        }

        public string SubTotalReference
        {
            set { _subTotalReference = value; }
            get { return _subTotalReference; }
        }

        public bool XPrinter1
        {
            set { _xPrinter1 = value; }
            get { return _xPrinter1; }
        }

        public bool XPrinter2
        {
            set { _xPrinter2 = value; }
            get { return _xPrinter2; }
        }

        public bool XPrinter3
        {
            set { _xPrinter3 = value; }
            get { return _xPrinter3; }
        }

        public bool XPrinter4
        {
            set { _xPrinter4 = value; }
            get { return _xPrinter4; }
        }

        public bool XPrinter5
        {
            set { _xPrinter5 = value; }
            get { return _xPrinter5; }
        }

        public bool XPrinter6
        {
            set { _xPrinter6 = value; }
            get { return _xPrinter6; }
        }

        public bool XPrinter7
        {
            set { _xPrinter7 = value; }
            get { return _xPrinter7; }
        }

        public bool XPrinter8
        {
            set { _xPrinter8 = value; }
            get { return _xPrinter8; }
        }

        public bool XPrinter9
        {
            set { _xPrinter9 = value; }
            get { return _xPrinter9; }
        }

        public bool XPrinter10
        {
            set { _xPrinter10 = value; }
            get { return _xPrinter10; }
        }

        public bool XPrinter11
        {
            set { _xPrinter11 = value; }
            get { return _xPrinter11; }
        }

        public bool XPrinter12
        {
            set { _xPrinter12 = value; }
            get { return _xPrinter12; }
        }

        public bool XPrinter13
        {
            set { _xPrinter13 = value; }
            get { return _xPrinter13; }
        }

        public bool XPrinter14
        {
            set { _xPrinter14 = value; }
            get { return _xPrinter14; }
        }

        public bool XPrinter15
        {
            set { _xPrinter15 = value; }
            get { return _xPrinter15; }
        }

        public bool XPrinter16
        {
            set { _xPrinter16 = value; }
            get { return _xPrinter16; }
        }

        public bool XPrinter17
        {
            set { _xPrinter17 = value; }
            get { return _xPrinter17; }
        }

        public bool XPrinter18
        {
            set { _xPrinter18 = value; }
            get { return _xPrinter18; }
        }

        public bool XPrinter19
        {
            set { _xPrinter19 = value; }
            get { return _xPrinter19; }
        }

        public bool XPrinter20
        {
            set { _xPrinter20 = value; }
            get { return _xPrinter20; }
        }

        /// <summary>
        /// Holds a plain integer id, with no check here that it matches any of the XPrinter flags.
        /// </summary>
        public int SContaPrinterId
        {
            set { _scontaPrinterId = value; }
            get { return _scontaPrinterId; }
        }

        public int FContaPrinterId
        {
            set { _fcontaPrinterId = value; }
            get { return _fcontaPrinterId; }
        }

        public int DefaultSerieId
        {
            set { _defaultSerieId = value; }
            get { return _defaultSerieId; }
        }

        public int DefaultDocumentTypeId
        {
            set { _defaultDocumentTypeId = value; }
            get { return _defaultDocumentTypeId; }
        }

        public bool ServiceTxCanceled
        {
            set { _serviceTxCanceled = value; }
            get { return _serviceTxCanceled; }
        }

        public bool ServiceTxSuspended
        {
            set { _serviceTxSuspended = value; }
            get { return _serviceTxSuspended; }
        }

        public int Terminal
        {
            set { _terminal = value; }
            get { return _terminal; }
        }

        public decimal Discount
        {
            set { _discount = value; }
            get { return _discount; }
        }

        public string InvoiceObs
        {
            set { _invoiceObs = value; }
            get { return _invoiceObs; }
        }

        /// <summary>
        /// Notes on the table's request, printed on its kitchen orders.
        /// </summary>
        public string RequestObs { get; set; }

        /// <summary>
        /// The table's orders are printed (sent to the kitchen) when its account is closed, as the
        /// terminal's TerminalMisc.PrintOrderOnCloseAccount does for every table.
        /// </summary>
        public bool PrintOrderOnCloseAccount { get; set; }

        public DateTime SessionDate
        {
            set { _sessionDate = value; }
            get { return _sessionDate; }
        }

        public int NumberPersons
        {
            set { _numberPersons = value; }
            get { return _numberPersons; }
        }

        public string CustomerKeyId
        {
            set { _customerKeyId = value; }
            // Null and empty both read back as "", while the field keeps whatever was assigned. So
            // setting null and then reading gives "", never null.
            get { return !String.IsNullOrEmpty(_customerKeyId) ? _customerKeyId : ""; }
        }

        public DateTime LoginDate
        {
            set { _loginDate = value; }
            get { return _loginDate; }
        }

        public DateTime LogoutDate
        {
            set { _logoutDate = value; }
            get { return _logoutDate; }
        }

        public DateTime SyncStamp
        {
            set { _syncStamp = value; }
            get { return _syncStamp; }
        }

        public bool FreeTable
        {
            set { _freeTable = value; }
            get { return _freeTable; }
        }

        public int CardSerieId
        {
            set { _cardSerieId = value; }
            get { return _cardSerieId; }
        }

        public int SaleZoneAreaObjectId1
        {
            set { saleZoneAreaObjectId1 = value; }
            get { return saleZoneAreaObjectId1; }
        }

        public int SaleZoneAreaObjectId2
        {
            set { saleZoneAreaObjectId2 = value; }
            get { return saleZoneAreaObjectId2; }
        }

        public bool Inactive
        {
            set { _inactive = value; }
            get { return _inactive; }
        }

        public bool BlockTransferTo
        {
            set { _blockTransferTo = value; }
            get { return _blockTransferTo; }
        }

        public bool BlockTransferFrom
        {
            set { _blockTransferFrom = value; }
            get { return _blockTransferFrom; }
        }

        public bool InitialUserOnly
        {
            set { _initialUserOnly = value; }
            get { return _initialUserOnly; }
        }

        public int InitialUser
        {
            set { _initialUser = value; }
            get { return _initialUser; }
        }

        public bool IsSchedulerResource
        {
            set { _isSchedulerResource = value; }
            get { return _isSchedulerResource; }
        }

        /// <summary>
        /// A Guid stored alongside the IsSchedulerResource flag. Nothing here checks that the two
        /// agree.
        /// </summary>
        public Guid SchedulerResource
        {
            set { _schedulerResource = value; }
            get { return _schedulerResource; }
        }

        public int PublicRelationsId
        {
            set { _publicRelationsId = value; }
            get { return _publicRelationsId; }
        }

        /// <summary>
        /// Every field is a value type, a Guid, a DateTime or an immutable string, so the shallow
        /// copy shares no mutable state. The copied baseline hash means HasChanges on the clone
        /// measures against the original's starting hash.
        /// </summary>
        public SaleZoneAreaObjectBE Clone()
        {
            SaleZoneAreaObjectBE entity = (SaleZoneAreaObjectBE)this.MemberwiseClone();

            return entity;
        }

        /// <summary>
        /// True when GetHashCode() now differs from the value recorded at construction. Only
        /// changes that alter GetHashCode are detected, and setting a value and then restoring it
        /// reads as unchanged when the hash returns to the same number.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != GetHashCode())
            {
                return true;
            }
            return false;
        }
    }
}
