/*
 * Holds the counter state for one document and series pair: the running Counter, signature hash
 * and version, last increment and last OS dates, an exclusive terminal, a tax-included-prices
 * flag, and display-only holder strings. IsValidCheckSum builds a string from the document id, a
 * counter value, the series id and the client VAT, and checks it against the stored CheckSum with
 * SHA1 through Utils.Hash. Any exception during that check counts as invalid. HasChanges compares
 * GetHashCode against a snapshot taken in the constructor, and Clone makes a shallow copy.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(30966)]//Configuração dos documentos de venda
    [UniqueKeyId(new string[] { "Id" })]
    public class XConfigDocumentsCountersBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _id;
        private int _documentId;//tipo de documento FR TMP VD
        private int _serieId;//ano do documento e contador interno do software 
        private int _counter;
        private string _signatureHashPT;
        private int _signatureVersionPT;
        private DateTime _lastIncrementDate;
        private DateTime _lastOsDate;
        private int _exclusiveTerminal;
        private bool _hasTaxIncludedPrices;


        //Holders
        private string _documentShortDescriptionHolder;
        private string _documentDescriptionHolder;
        private string _documentSerieDescriptionHolder;


        public XConfigDocumentsCountersBE()
        {
            // Snapshot taken before any property is set; HasChanges compares against it.
            _initialHashCode = GetHashCode();
        }


        // Id is the property that the class-level UniqueKeyId attribute names as the key.
        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.DefaultReadOnly | BrowsableFlagTypes.InLayoutDesigner)]
        [DisplayNameLocalized(31665)]//Id
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31810)]//Documento associado
        public int DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; }
        }

        [DisplayNameLocalized(31811)]//Id da Série
        public int SerieId
        {
            get { return _serieId; }
            set { _serieId = value; }
        }

        // Read-only in default views but settable in code. IsValidCheckSum reads it, so changing
        // Counter without recomputing CheckSum changes the string the checksum is checked against.
        [DisplayNameLocalized(31812)]//Contador
        [BrowsableFlags(BrowsableFlagTypes.DefaultReadOnly | BrowsableFlagTypes.InLayoutDesigner)]
        public int Counter
        {
            get { return _counter; }
            set { _counter = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public string SignatureHashPT
        {
            get { return _signatureHashPT; }
            set { _signatureHashPT = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int SignatureVersionPT
        {
            get { return _signatureVersionPT; }
            set { _signatureVersionPT = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public int ExclusiveTerminal
        {
            get { return _exclusiveTerminal; }
            set { _exclusiveTerminal = value; }
        }

        // The holder strings take no part in the checksum string and only carry display text for
        // lists.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31666)]//Sigla
        [ColumnWidth(200)]
        public string DocumentShortDescriptionHolder
        {
            get { return _documentShortDescriptionHolder; }
            set { _documentShortDescriptionHolder = value; }
        }

        [ColumnWidth(200)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31667)]//Designação
        public string DocumentDescriptionHolder
        {
            get { return _documentDescriptionHolder; }
            set { _documentDescriptionHolder = value; }
        }

        [DisplayNameLocalized(31668)]//Designação da série
        [ColumnWidth(200)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string DocumentSerieDescriptionHolder
        {
            get { return _documentSerieDescriptionHolder; }
            set { _documentSerieDescriptionHolder = value; }
        }

        [DisplayNameLocalized(31813)]//Data de incremento
        public DateTime LastIncrementDate
        {
            get { return _lastIncrementDate; }
            set { _lastIncrementDate = value; }
        }

        [DisplayNameLocalized(31814)]//Última data de registo
        public DateTime LastOsDate
        {
            get { return _lastOsDate; }
            set { _lastOsDate = value; }
        }

        [DisplayNameLocalized(31669)]//Preços com IVA
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public bool HasTaxIncludedPrices
        {
            get { return _hasTaxIncludedPrices; }
            set { _hasTaxIncludedPrices = value; }
        }

        // Stored and serialized as given. IsValidCheckSum verifies it against the current
        // DocumentId, Counter and SerieId each time it is read.
        public string CheckSum { get; set; }

        #region FNC's

        public XConfigDocumentsCountersBE Clone()
        {
            // Shallow copy that also copies CheckSum and the hash snapshot.
            return (XConfigDocumentsCountersBE)MemberwiseClone();
        }

        // JsonIgnore keeps this computed value out of Newtonsoft.Json output, so it is never
        // round-tripped, only recomputed on read.
        [JsonIgnore]
        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public bool IsValidCheckSum
        {
            get
            {
                bool IsValid = false;
                string CheckSumString;
                try
                {
                    // With Counter 1, the counter itself is used; any other value uses the
                    // previous number. With DocumentId 3 and SerieId 12, Counter 5 gives 3412 and
                    // Counter 0 gives 3-112, and both Counter 1 and Counter 2 give 3112, each
                    // followed by ClientVat.
                    if (_counter == 1)
                         CheckSumString = _documentId.ToString() + _counter.ToString() + _serieId.ToString() + Utils.SolroMex.ClientVat;
                    else
                        CheckSumString = _documentId.ToString() + (_counter - 1).ToString() + _serieId.ToString() + Utils.SolroMex.ClientVat;
                    // The parts are joined with no separators, then Utils.Hash.CheckHash compares
                    // the built string with CheckSum using SHA1. Its boolean result is the answer
                    // unless it throws.
                    IsValid = Utils.Hash.CheckHash(CheckSumString, CheckSum, Utils.Hash.HashType.SHA1, null);
                }
                catch
                {
                    // Any exception while building or checking is swallowed and reported as an
                    // invalid checksum rather than propagating to the caller.
                    IsValid = false;
                }
                return IsValid;
            }
        }
        public bool HasChanges()
        {
            // Reports a change only when GetHashCode now differs from the constructor snapshot.
            if (_initialHashCode != GetHashCode()) return true;
            return false;

        }
        #endregion
    }
}
