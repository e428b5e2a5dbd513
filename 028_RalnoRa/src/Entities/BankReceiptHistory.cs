namespace RalnoRa.Entities
{
    using System;
    using RalnoRa.Utils;

    /// <summary>
    /// Defines a bank receipt historic
    /// </summary>
    public class BankReceiptHistory
    {
        /// <summary>
        /// The id
        /// </summary>
        private int _id;

        /// <summary>
        /// The unique identifier
        /// </summary>
        private Guid _guid;

        /// <summary>
        /// The movimentation date
        /// </summary>
        private DateTime _movimentationDate;

        /// <summary>
        /// The movimentation hour
        /// </summary>
        private string _movimentationHour;

        /// <summary>
        /// The status
        /// </summary>
        private BankReceiptStatus _status;

        /// <summary>
        /// The new status
        /// </summary>
        private BankReceiptStatus _newStatus;

        /// <summary>
        /// The remittance unique identifier
        /// </summary>
        private Guid _remittanceGuid;

        /// <summary>
        /// The remittance document identidier
        /// </summary>
        private string _remittanceDocumentIdentidier;

        /// <summary>
        /// The observations
        /// </summary>
        private string _observations;

        /// <summary>
        /// Initializes a new instance of the <see cref="BankReceiptHistory"/> class.
        /// </summary>
        public BankReceiptHistory()
        {
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id
        {
            // Database key of the history row; zero until the row has been read back, since Save
            // and AppendHistory let the database assign it.
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public Guid Guid
        {
            // Guid of the receipt's document; every history row of one receipt shares it, which is
            // how GetAllHistory groups them.
            get { return this._guid; }
            set { this._guid = value; }
        }

        /// <summary>
        /// Gets or sets the movimentation date.
        /// </summary>
        /// <value>
        /// The movimentation date.
        /// </value>
        public DateTime MovimentationDate
        {
            // Holds only the day part; the time of day is kept apart in MovimentationHour.
            get { return this._movimentationDate; }
            set { this._movimentationDate = value; }
        }

        /// <summary>
        /// Gets or sets the movimentation hour.
        /// </summary>
        /// <value>
        /// The movimentation hour.
        /// </value>
        public string MovimentationHour
        {
            // Text in "HH:mm:ss" form with two-digit fields, for example "09:05:07", so that
            // ordering by this column as text also orders by time.
            get { return this._movimentationHour; }
            set { this._movimentationHour = value; }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public BankReceiptStatus Status
        {
            // Status the receipt had before this change.
            get { return this._status; }
            set { this._status = value; }
        }

        /// <summary>
        /// Gets or sets the new status.
        /// </summary>
        /// <value>
        /// The new status.
        /// </value>
        public BankReceiptStatus NewStatus
        {
            // Status the receipt moved to with this change.
            get { return this._newStatus; }
            set { this._newStatus = value; }
        }

        /// <summary>
        /// Gets or sets the remittance unique identifier.
        /// </summary>
        /// <value>
        /// The remittance unique identifier.
        /// </value>
        public Guid RemittanceGuid
        {
            // Guid.Empty means no remittance; readers then show "ND" as the document identifier.
            get { return this._remittanceGuid; }
            set { this._remittanceGuid = value; }
        }

        /// <summary>
        /// Gets or sets the remittance document identidier.
        /// </summary>
        /// <value>
        /// The remittance document identidier.
        /// </value>
        public string RemittanceDocumentIdentidier
        {
            // Not a stored column; filled on read as "KeyId serie/number", for example "RB 1/25",
            // or "ND" when there is no remittance.
            get { return this._remittanceDocumentIdentidier; }
            set { this._remittanceDocumentIdentidier = value; }
        }

        /// <summary>
        /// Gets or sets the observations.
        /// </summary>
        /// <value>
        /// The observations.
        /// </value>
        public string Observations
        {
            // Free text from the status change message; AppendHistory stores an empty string
            // instead of null.
            get { return this._observations; }
            set { this._observations = value; }
        }
    }
}
