/*
 * Records one link from a line of an origin document to a line of a destination document. Each
 * side is identified by a document Guid and a body Guid, and the link also holds a relation type
 * and quantities. Both full constructors copy the origin quantity into Quantity and
 * OriginalQuantity. Otherwise the Quantity setter fills OriginalQuantity the first time a non-zero
 * quantity arrives. Clone gives a shallow copy.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class DocumentReferenceBE
    {
        private Guid _originDocumentGuid;
        private Guid _originBodyGuid;
        private decimal _quantity;
        private decimal _originalQuantity;
        private Guid _destinationDocumentGuid;
        private Guid _destinationBodyGuid;
        private DocumentRelationType _relationType;
        private DocumentIdentifier _originDocIdentifier;
        private DocumentIdentifier _destinationDocIdentifier;
        /// <summary>
        /// Starts as an empty string rather than null, and no constructor changes it.
        /// </summary>
        private string _externalDocIdentifier = string.Empty;

        #region Constructors
        public DocumentReferenceBE() { }

        /// <summary>
        /// The destination document Guid comes from destinationDoc, not from destinationDetail. The
        /// two identifiers and ExternalDocIdentifier keep their defaults.
        /// </summary>
        public DocumentReferenceBE(SalesDocumentDetail originDetail, ItemTransactionDocument destinationDoc, SalesDocumentDetail destinationDetail, DocumentRelationType relationType) 
        {
            this._originDocumentGuid = originDetail.DocumentGuid;
            this._originBodyGuid = originDetail.Guid;
            this._destinationDocumentGuid = destinationDoc.Guid;
            this._destinationBodyGuid = destinationDetail.Guid;
            this._relationType = relationType;
            this._quantity = originDetail.Quantity;
            this._originalQuantity = originDetail.Quantity;
        }
        /// <summary>
        /// Same as the constructor above but built from raw Guids; originQuantity fills both
        /// quantities.
        /// </summary>
        public DocumentReferenceBE(Guid originDocumentGuid, Guid originDetailGuid, decimal originQuantity, Guid destinationDocGuid, Guid destinationDetailGuid, DocumentRelationType relationType) 
        {
            this._originDocumentGuid = originDocumentGuid;
            this._originBodyGuid = originDetailGuid;
            this._destinationDocumentGuid = destinationDocGuid;
            this._destinationBodyGuid = destinationDetailGuid;
            this._relationType = relationType;
            this._quantity = originQuantity;
            this._originalQuantity = originQuantity;
        }
        #endregion

        #region Getters/Setters
        [BrowsableFlags(BrowsableFlagTypes.IgnoreNotBrowsable)]
        public Guid OriginDocumentGuid
        {
            get { return _originDocumentGuid; }
            set { _originDocumentGuid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreNotBrowsable)]
        public Guid OriginBodyGuid
        {
            get { return _originBodyGuid; }
            set { _originBodyGuid = value; }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            // OriginalQuantity is captured only while it is still zero. Example: setting Quantity
            // to 5 and then 3 leaves OriginalQuantity at 5. Setting 0 first captures nothing, so a
            // later 4 still becomes the original.
            set { _quantity = value; if (_originalQuantity == 0 && _quantity != 0) { _originalQuantity = _quantity; } }
        }

        /// <summary>
        /// Hidden from property browsing by Browsable(false). Setting it back to 0 lets the next
        /// non-zero Quantity capture a new value.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public decimal OriginalQuantity
        {
            get { return _originalQuantity; }
            set { _originalQuantity = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreNotBrowsable)]
        public Guid DestinationDocumentGuid
        {
            get { return _destinationDocumentGuid; }
            set { _destinationDocumentGuid = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreNotBrowsable)]
        public Guid DestinationBodyGuid
        {
            get { return _destinationBodyGuid; }
            set { _destinationBodyGuid = value; }
        }



        public DocumentRelationType RelationType
        {
            get { return _relationType; }
            set { _relationType = value; }
        }



        public DocumentIdentifier OriginDocIdentifier
        {
            get
            {
                return _originDocIdentifier;
            }
            set
            {
                _originDocIdentifier = value;
            }
        }

        public DocumentIdentifier DestinationDocIdentifier
        {
            get
            {
                return _destinationDocIdentifier;
            }
            set
            {
                _destinationDocIdentifier = value;
            }
        }

        public string ExternalDocIdentifier
        {
            get { return _externalDocIdentifier; }
            set
            {
                _externalDocIdentifier = value;
            }
        }
        #endregion

        /// <summary>
        /// MemberwiseClone copies each field value, so any object a field refers to is shared with
        /// the original, not duplicated.
        /// </summary>
        public DocumentReferenceBE Clone()
        {
            return (DocumentReferenceBE)this.MemberwiseClone();
        }

    }
}
