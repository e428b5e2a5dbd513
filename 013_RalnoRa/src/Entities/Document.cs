using System;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Base of every numbered document (sales and purchase documents, points discounts, manual
    /// checking-account movements): its key (type, series, number), dates, currency and totals.
    /// Type and TypeEntity, Series and SeriesEntity are kept separately: the managers set both.
    /// </summary>
    public abstract class Document : ExtendableObject
    {
        private int _number;
        private XConfigDocumentsTypesBE _typeEntity;

        protected Document()
        {
            Guid = Guid.NewGuid();
        }

        public Guid Guid { get; set; }

        public virtual int Number
        {
            get => _number;
            set => _number = value;
        }

        public int Type { get; set; }

        public virtual XConfigDocumentsTypesBE TypeEntity
        {
            get => _typeEntity;
            set => _typeEntity = value;
        }

        public int Series { get; set; }

        public XConfigDocumentsSeriesBE SeriesEntity { get; set; }

        public abstract Account Account { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// System entry date and time of the document.
        /// </summary>
        public DateTime OsDate { get; set; }

        public DateTime LastChange { get; set; }

        public DocumentCurrencyBE Currency { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal TotalNetAmount { get; set; }

        public decimal TotalTaxAmount { get; set; }

        public decimal GrossTotalAmount { get; set; }

        public decimal GrossTotalNetAmount { get; set; }

        public decimal HoldingTaxAmount { get; set; }

        public decimal HoldingTaxPercentage { get; set; }

        public decimal PaidAmount { get; set; }

        public decimal PaymentAmount { get; set; }

        public int NumbersCopies { get; set; }

        /// <summary>
        /// "KEY series/number", e.g. "FT 3/15"; empty while the document has no type.
        /// </summary>
        public string DocumentIdentifier
        {
            get
            {
                if (TypeEntity == null) {
                    return string.Empty;
                }
                return Entities.DocumentIdentifier.GenerateIdentifier(TypeEntity.KeyId, Series, Number);
            }
        }

        public DocumentIdentifier GetIdentifier()
        {
            return new DocumentIdentifier(TypeEntity, Series, Number) { CreationDate = CreateDate };
        }
    }
}
