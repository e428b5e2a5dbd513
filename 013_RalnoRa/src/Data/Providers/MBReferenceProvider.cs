using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes MB references (table MBReferences).
    /// </summary>
    public class MBReferenceProvider
    {
        private const string SelectColumns = "SELECT Guid, Entity, SubEntity, Reference, Amount, Serie, RelationType, RelatedGuid, ReceiptGuid, CreateDate, ExpirationDate, PaymentDate, ValidationError, ValidationMotive, HashCode FROM MBReferences ";

        private readonly DbUniversal _currentDb;

        public MBReferenceProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public MBReferenceProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public MBReference Get(Guid guid)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", guid.ToString())));
        }

        /// <summary>
        /// The reference made for this document, or null.
        /// </summary>
        public MBReference GetForDocument(Guid documentGuid)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE RelatedGuid = @p_guid AND RelationType = @p_type ORDER BY CreateDate DESC LIMIT 1;",
                _currentDb.CreateParameter("@p_guid", documentGuid.ToString()),
                _currentDb.CreateParameter("@p_type", (int)MBDocReferenceRelationType.Document)));
        }

        /// <summary>
        /// The stored reference with this entity, number and amount, or null.
        /// </summary>
        public MBReference Find(int entity, int reference, decimal amount)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE Entity = @p_entity AND Reference = @p_reference AND ROUND(Amount, 2) = ROUND(@p_amount, 2) LIMIT 1;",
                _currentDb.CreateParameter("@p_entity", entity),
                _currentDb.CreateParameter("@p_reference", reference),
                _currentDb.CreateParameter("@p_amount", amount)));
        }

        public MBReference FindByHashCode(string hashCode)
        {
            return FromRow(_currentDb.GetDataRow(SelectColumns + "WHERE HashCode = @p_hash LIMIT 1;", _currentDb.CreateParameter("@p_hash", hashCode)));
        }

        /// <summary>
        /// The highest reference number stored for this entity between the two numbers, or 0.
        /// </summary>
        public int GetLastReference(int entity, int from, int to)
        {
            object value = _currentDb.ExecuteScalarCommand("SELECT MAX(Reference) FROM MBReferences WHERE Entity = @p_entity AND Reference BETWEEN @p_from AND @p_to;",
                _currentDb.CreateParameter("@p_entity", entity),
                _currentDb.CreateParameter("@p_from", from),
                _currentDb.CreateParameter("@p_to", to));

            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// Stores the reference. A reference that is already stored is updated, whatever isNew says,
        /// so a void mark on a document's reference does not make a second row.
        /// </summary>
        public bool Save(MBReference reference, bool isNew)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_guid", reference.Guid.ToString()),
                _currentDb.CreateParameter("@p_entity", reference.Entity),
                _currentDb.CreateParameter("@p_subEntity", reference.SubEntity),
                _currentDb.CreateParameter("@p_reference", reference.Reference),
                _currentDb.CreateParameter("@p_amount", reference.Amount),
                _currentDb.CreateParameter("@p_serie", reference.Serie),
                _currentDb.CreateParameter("@p_relationType", (int)reference.RelationType),
                _currentDb.CreateParameter("@p_relatedGuid", reference.RelatedGuid.ToString()),
                _currentDb.CreateParameter("@p_receiptGuid", reference.ReceiptGuid == Guid.Empty ? null : reference.ReceiptGuid.ToString()),
                _currentDb.CreateParameter("@p_createDate", reference.CreateDate),
                _currentDb.CreateParameter("@p_expirationDate", reference.ExpirationDate == DateTime.MinValue ? (object)null : reference.ExpirationDate),
                _currentDb.CreateParameter("@p_paymentDate", reference.PaymentDate == DateTime.MinValue ? (object)null : reference.PaymentDate),
                _currentDb.CreateParameter("@p_validationError", reference.ValidationError),
                _currentDb.CreateParameter("@p_validationMotive", reference.ValidationMotive),
                _currentDb.CreateParameter("@p_hashCode", reference.HashCode)
            };

            bool stored = !isNew || Get(reference.Guid) != null;

            if (stored && _currentDb.ExecuteCommand(@"UPDATE MBReferences SET Entity = @p_entity, SubEntity = @p_subEntity, Reference = @p_reference, Amount = @p_amount,
                    Serie = @p_serie, RelationType = @p_relationType, RelatedGuid = @p_relatedGuid, ReceiptGuid = @p_receiptGuid, CreateDate = @p_createDate,
                    ExpirationDate = @p_expirationDate, PaymentDate = @p_paymentDate, ValidationError = @p_validationError, ValidationMotive = @p_validationMotive,
                    HashCode = @p_hashCode WHERE Guid = @p_guid;", parameters) > 0)
            {
                return true;
            }

            return _currentDb.ExecuteCommand(@"INSERT INTO MBReferences (Guid, Entity, SubEntity, Reference, Amount, Serie, RelationType, RelatedGuid, ReceiptGuid,
                    CreateDate, ExpirationDate, PaymentDate, ValidationError, ValidationMotive, HashCode)
                    VALUES (@p_guid, @p_entity, @p_subEntity, @p_reference, @p_amount, @p_serie, @p_relationType, @p_relatedGuid, @p_receiptGuid,
                    @p_createDate, @p_expirationDate, @p_paymentDate, @p_validationError, @p_validationMotive, @p_hashCode);", parameters) > 0;
        }

        public bool Delete(MBReference reference)
        {
            return _currentDb.ExecuteCommand("DELETE FROM MBReferences WHERE Guid = @p_guid;", _currentDb.CreateParameter("@p_guid", reference.Guid.ToString())) > 0;
        }

        private static MBReference FromRow(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            return new MBReference
            {
                Guid = new Guid(row["Guid"].ToString()),
                Entity = Convert.ToInt32(row["Entity"] == DBNull.Value ? 0 : row["Entity"]),
                SubEntity = Convert.ToInt32(row["SubEntity"] == DBNull.Value ? 0 : row["SubEntity"]),
                Reference = Convert.ToInt32(row["Reference"] == DBNull.Value ? 0 : row["Reference"]),
                Amount = Convert.ToDecimal(row["Amount"] == DBNull.Value ? 0 : row["Amount"]),
                Serie = Convert.ToInt32(row["Serie"] == DBNull.Value ? 0 : row["Serie"]),
                RelationType = (MBDocReferenceRelationType)Convert.ToInt32(row["RelationType"] == DBNull.Value ? 0 : row["RelationType"]),
                RelatedGuid = row["RelatedGuid"] == DBNull.Value ? Guid.Empty : new Guid(row["RelatedGuid"].ToString()),
                ReceiptGuid = row["ReceiptGuid"] == DBNull.Value ? Guid.Empty : new Guid(row["ReceiptGuid"].ToString()),
                CreateDate = row["CreateDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["CreateDate"]),
                ExpirationDate = row["ExpirationDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["ExpirationDate"]),
                PaymentDate = row["PaymentDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["PaymentDate"]),
                ValidationError = row["ValidationError"] == DBNull.Value ? null : row["ValidationError"].ToString(),
                ValidationMotive = row["ValidationMotive"] == DBNull.Value ? null : row["ValidationMotive"].ToString(),
                HashCode = row["HashCode"] == DBNull.Value ? null : row["HashCode"].ToString()
            };
        }
    }
}
