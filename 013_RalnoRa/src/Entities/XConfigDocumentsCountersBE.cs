/*
 * Holds one document counter row, keyed by document type and series, with its running number,
 * dates, signature fields and a SHA1 checksum. Setting DocumentId looks the type up in the global
 * document-type list. It caches the matching entity, the enum type and the invoice type, which
 * Nature, DocumentType, IsRequiredCommunicate and DocumentTypeKeyId then read.
 * SetUpDocumentCounter either starts a fresh counter at 1 and writes its checksum, or advances an
 * existing counter by 1. IsValidCheckSum rebuilds the hashed text from the current fields to check
 * the stored checksum. HasChanges compares the hash code taken in the constructor with the current
 * one.
 */
using Newtonsoft.Json;
using RalnoRa.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Document counter for document type (series)
    /// </summary>
    [UniqueKeyId(new string[] { "Id" })]
    [ClassTranslation(30966)]
    public class XConfigDocumentsCountersBE : ExtendableObject
    {
        // Hash code captured once in the constructor; HasChanges uses it as the baseline.
        int _initialHashCode;

        int _id;
        int _documentId;
        int _serieId;
        int _counter;
        string _signatureHashPT;
        int _signatureVersionPT;
        DateTime _lastIncrementDate;
        DateTime _lastOsDate;
        // Backs DocumentSeriesId; it starts as an empty string rather than null.
        string _atcud = string.Empty;

        // Stays NotDefined until DocumentId matches an entry in the global document-type list.
        EDocumentType _documentType = EDocumentType.NotDefined;

        int _exclusiveTerminal;

        SeriesCommunicationState _atSeriesState = SeriesCommunicationState.Undefined;
        bool _hasTaxIncludedPrices;

        string _documentShortDescriptionHolder;
        string _documentDescriptionHolder;
        string _documentSerieDescriptionHolder;

        string _invoiceType;

        // Document-type entity cached by the DocumentId setter; it is null when no match was
        // found, and every property derived from it checks for that.
        XConfigDocumentsTypesBE _xCDocType;

        /// <summary>
        /// Constructor class
        /// </summary>
        public XConfigDocumentsCountersBE()
        {
            // HasChanges reports a change only when GetHashCode later returns a value other than
            // the one captured here.
            _initialHashCode = GetHashCode();
        }

     

        /// <summary>
        /// Id
        /// </summary>
        [DisplayNameLocalized(31665)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [SwiftImportIgnoreField]
        [ColumnWidth(50)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }

        }

        /// <summary>
        /// documentID
        /// </summary>
        [DisplayNameLocalized(31810)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int DocumentId
        {
            get
            {
                return _documentId;
            }
            set
            {
                // The id is stored before the lookup so the lambda below compares against the new
                // value.
                _documentId = value;

                // Fill the document type data (to avoid multiple searches...)
                var documentType = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == _documentId);
                // A null global list (through ?.) and an unknown id both land in the else branch.
                // It clears the cached entity and resets the type to NotDefined and the invoice
                // type to an empty string, so data from a previous id never survives.
                if (documentType != null)
                {
                    _xCDocType = documentType;
                    // Fill the utlility data
                    _documentType = (EDocumentType)documentType.DocumentType;
                    _invoiceType = documentType.InvoiceType;
                }
                else
                {
                    _xCDocType = null;

                    _documentType = EDocumentType.NotDefined;
                    _invoiceType = "";

                }
            }
        }


        /// <summary>
        /// Returns DocumentDescription
        /// </summary>
        [DisplayNameLocalized(35000)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        public string DocumentShortDescriptionHolder
        {
            get { return _documentShortDescriptionHolder; }
            set { _documentShortDescriptionHolder = value; }
        }


        /// <summary>
        /// Returns Nature
        /// </summary>
        [DisplayNameLocalized(40048)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string Nature
        {
            get
            {
                // Reads the cached entity each time, unlike InvoiceType, which keeps the value
                // copied when DocumentId was last set.
                if (_xCDocType == null)
                    return "";
                return _xCDocType.InvoiceType;
            }
        }

        /// <summary>
        /// XConfigDocumentsSeriesBE Id
        /// </summary>
        [DisplayNameLocalized(31811)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int SerieId
        {
            get { return _serieId; }
            set { _serieId = value; }
        }


        /// <summary>
        /// Counter
        /// </summary>
        [DisplayNameLocalized(31812)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [SwiftImportIgnoreField]
        public int Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }



        /// <summary>
        /// Signature hash Portugal
        /// </summary>
        [Browsable(false)]
        [SwiftImportIgnoreField]
        public string SignatureHashPT
        {
            get { return _signatureHashPT; }
            set { _signatureHashPT = value; }
        }


        /// <summary>
        /// Signature version Portugal
        /// </summary>
        [Browsable(false)]
        [SwiftImportIgnoreField]
        public int SignatureVersionPT
        {
            get { return _signatureVersionPT; }
            set { _signatureVersionPT = value; }
        }


        /// <summary>
        /// Checksum of the counter
        /// </summary>
        [Browsable(false)]
        public string CheckSum { get; set; }


        /// <summary>
        ///Exclusive terminal to the serie
        /// </summary>
        [Browsable(false)]

        public int ExclusiveTerminal
        {
            get
            {
                return _exclusiveTerminal;
            }
            set
            {
                _exclusiveTerminal = value;
            }
        }


        /// <summary>
        /// DocumentSeriesId
        /// </summary>
        [DisplayNameLocalized(40744)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string DocumentSeriesId
        {
            get { return _atcud; }
            set { _atcud = value; }
        }

        /// <summary>
        /// Document type
        /// </summary>
        [DisplayNameLocalized(31839)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [EnumCellTemplate(typeof(EDocumentType))]
        public EDocumentType DocumentType => _documentType;

        /// <summary>
        /// Document type Invoice, NC, Rec
        /// </summary>
        [Browsable(false)]
        public string InvoiceType => _invoiceType;


        /// <summary>
        /// Document's the serie descriptiption
        /// </summary>
        [DisplayNameLocalized(31668)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        [SwiftImportIgnoreField]
        public string DocumentSerieDescriptionHolder
        {
            get { return _documentSerieDescriptionHolder; }
            set { _documentSerieDescriptionHolder = value; }
        }


        /// <summary>
        /// Document's description
        /// </summary>
        [DisplayNameLocalized(31667)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(200)]
        [SwiftImportIgnoreField]
        public string DocumentDescriptionHolder
        {
            get { return _documentDescriptionHolder; }
            set { _documentDescriptionHolder = value; }
        }


        /// <summary>
        /// Last increment date
        /// </summary>
        [DisplayNameLocalized(31813)]
        [SwiftImportIgnoreField]
        public DateTime LastIncrementDate
        {
            get { return _lastIncrementDate; }
            set { _lastIncrementDate = value; }
        }

        /// <summary>
        /// Last operating system date
        /// </summary>
        [DisplayNameLocalized(31814)]
        [SwiftImportIgnoreField]
        public DateTime LastOsDate
        {
            get { return _lastOsDate; }
            set { _lastOsDate = value; }
        }

        /// <summary>
        /// Has TaxIncluded Prices
        /// </summary>
        [DisplayNameLocalized(31669)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [SwiftImportIgnoreField]
        public bool HasTaxIncludedPrices
        {
            get { return _hasTaxIncludedPrices; }
            set { _hasTaxIncludedPrices = value; }
        }


        /// <summary>
        /// Is ATCUD/AT document
        /// </summary>
        public bool IsRequiredCommunicate => this._xCDocType != null && this._xCDocType.IsATCUDDocument() && !this._xCDocType.Inactive;

        /// <summary>
        /// DocumentsTypes KeyId
        /// </summary>
        public string DocumentTypeKeyId => this._xCDocType != null ? this._xCDocType.KeyId : "";

        /// <summary>
        /// Clone the counters
        /// </summary>
        /// <returns></returns>
        public XConfigDocumentsCountersBE Clone() => (XConfigDocumentsCountersBE)MemberwiseClone();

        /// <summary>
        /// Validates the document counter checkSum, for protection purposes
        /// </summary>
        [JsonIgnore]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        [Browsable(false)]
        public bool IsValidCheckSum
        {
            get
            {
                try
                {
                    string text;
                    // The hashed text is the plain concatenation of document id, a counter value,
                    // series id and client VAT, with no separators. A counter of 1 is used as is,
                    // and any other counter is used as counter minus 1, so counters 1 and 2 both
                    // use 1. Example: DocumentId 7, Counter 5, SerieId 3 gives "7" + "4" + "3" +
                    // ClientVat.
                    if (_counter == 1)
                        text = _documentId.ToString() + _counter.ToString() + _serieId.ToString() +
                               SolroMex.ClientVat;
                    else
                        text = _documentId.ToString() + (_counter - 1).ToString() + _serieId.ToString() +
                               SolroMex.ClientVat;

                    return Hash.CheckHash(text, CheckSum, Hash.HashType.SHA1);
                }
                catch
                {
                    // Any exception from building the text or from Hash.CheckHash ends here and is
                    // reported as an invalid checksum rather than propagated.
                    return false;
                }
            }
        }

        /// <summary>
        /// AT Series State
        /// </summary>
        [Browsable(false)]
        public SeriesCommunicationState ATSeriesState
        {
            get
            {
                return _atSeriesState;
            }
            set
            {
                _atSeriesState = value;
            }
        }


        /// <summary>
        /// Document type entity
        /// </summary>
        public XConfigDocumentsTypesBE DocumentTypeEntity => _xCDocType;

        /// <summary>
        /// Returns if the BE has changes since this was instanciated
        /// </summary>
        /// <returns></returns>
        public bool HasChanges()
        {

            // Equal hash codes count as unchanged, so two different states that happen to hash
            // alike are not reported.
            if (_initialHashCode != GetHashCode())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Increment the counter...
        /// </summary>
        /// <param name="documentTypeId"></param>
        /// <param name="documentSerieId"></param>
        /// <param name="sessionDate"></param>
        public void SetUpDocumentCounter(int documentTypeId, int documentSerieId, DateTime sessionDate)
        {
            bool isNew;

            // A counter whose Counter, SerieId and DocumentId are all zero is treated as never set
            // up. If any of them is nonzero, the counter is only incremented, and the passed type
            // and series ids are ignored.
            if (this != null && this.Counter == 0 && this.SerieId == 0 && this.DocumentId == 0)
                isNew = true;
            else
                isNew = false;

            // A global current document date other than DateTime.MinValue overrides the passed
            // session date; in both cases only the date part is kept.
            sessionDate = GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue
                    ? GlobalVars.GlobalCurrentDocumentDate.Date
                    : sessionDate.Date;

            if (!isNew)
            {
                // An existing counter only advances by one and restamps its dates; CheckSum keeps
                // the value written when the counter was created.
                Counter = Counter + 1;
                LastIncrementDate = sessionDate.Date;
                // LastOsDate keeps the machine's local date and time, while LastIncrementDate
                // holds the date only.
                LastOsDate = DateTime.Now;
            }

            else
            {
                // Assigning through the property runs the document-type lookup, so the type data
                // is filled in before the checksum below is built.
                DocumentId = documentTypeId;
                SerieId = documentSerieId;
                Counter = 1;
                LastIncrementDate = sessionDate.Date;
                LastOsDate = DateTime.Now;

                // Same concatenation that IsValidCheckSum rebuilds for a counter of 1; DocumentId
                // 7 and SerieId 3 give "713" followed by ClientVat, hashed with SHA1 over its
                // UTF-8 bytes.
                string str = DocumentId.ToString() + Counter.ToString() + SerieId.ToString() + SolroMex.ClientVat;
                CheckSum = Hash.GetHash(str, Hash.HashType.SHA1, Encoding.UTF8);

            }
        }

    }
}
