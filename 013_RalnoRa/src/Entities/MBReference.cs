using System;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One Multibanco payment reference: entity, reference number and amount, the document or
    /// receipt it belongs to, and what the payment service reported about it.
    /// </summary>
    public class MBReference
    {
        public MBReference()
        {
            Guid = Guid.NewGuid();
            CreateDate = DateTime.Now;
        }

        /// <summary>
        /// A reference still to be numbered, for this entity, sub-entity and amount.
        /// </summary>
        public MBReference(int entity, int subEntity, decimal amount) : this()
        {
            Entity = entity;
            SubEntity = subEntity;
            Amount = amount;
        }

        /// <summary>
        /// A reference as a payment service reports it; an empty guid gets a new one.
        /// </summary>
        public MBReference(Guid guid, int entity, int reference, decimal amount, DateTime createDate, DateTime paymentDate)
        {
            Guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
            Entity = entity;
            Reference = reference;
            Amount = amount;
            CreateDate = createDate;
            PaymentDate = paymentDate;
        }

        public Guid Guid { get; set; }

        public int Entity { get; set; }

        public int SubEntity { get; set; }

        /// <summary>
        /// The nine digits the customer types, check digits included; 0 while not numbered.
        /// </summary>
        public int Reference { get; set; }

        public decimal Amount { get; set; }

        /// <summary>The symbol of the currency the amount is in (the program's current currency).</summary>
        public string CurrencySymbol => RalnoRa.Utils.GlobalVars.GlobalActualCurrency?.Symbol;

        public int Serie { get; set; }

        public MBDocReferenceRelationType RelationType { get; set; }

        /// <summary>
        /// The document the reference was made for.
        /// </summary>
        public Guid RelatedGuid { get; set; }

        /// <summary>
        /// The receipt that settled the reference.
        /// </summary>
        public Guid ReceiptGuid { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public DateTime PaymentDate { get; set; }

        public string ValidationError { get; set; }

        public string ValidationMotive { get; set; }

        public string HashCode { get; set; }

        /// <summary>
        /// Sets HashCode from entity, sub-entity, amount and related document, so the same request
        /// made twice gives the same code.
        /// </summary>
        public void GenerateHashCode()
        {
            string text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}|{2:0.00}|{3}", Entity, SubEntity, Amount, RelatedGuid);

            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                HashCode = BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        public override string ToString()
        {
            return Reference.ToString("000 000 000");
        }
    }
}
