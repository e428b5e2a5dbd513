using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes document types (table XConfigDocumentsTypes), column by column from the
    /// properties of the same name.
    /// </summary>
    public class DocumentTypeProvider : IEntityProvider<XConfigDocumentsTypesBE>
    {
        private const string Table = "XConfigDocumentsTypes";

        private readonly DbUniversal _currentDb;

        public DocumentTypeProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DocumentTypeProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public XConfigDocumentsTypesBE Get(int id)
        {
            return First("WHERE Id = @p_key", id);
        }

        /// <summary>
        /// The document type with this key (e.g. FT), or null.
        /// </summary>
        public XConfigDocumentsTypesBE Get(string keyId)
        {
            return First("WHERE KeyId = @p_key", keyId);
        }

        /// <summary>The types of one invoice type (RBC: the bank remittances).</summary>
        public List<XConfigDocumentsTypesBE> GetAll(string invoiceType)
        {
            return GetAll().FindAll(x => x.InvoiceType == invoiceType);
        }

        public List<XConfigDocumentsTypesBE> GetAll()
        {
            List<XConfigDocumentsTypesBE> types = new List<XConfigDocumentsTypesBE>();
            DataTable table = _currentDb.GetDataTable("SELECT * FROM " + Table + " ORDER BY DocumentOrder, Id;");

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    types.Add(DataRowMapper.Fill<XConfigDocumentsTypesBE>(row));
                }
            }
            return types;
        }

        /// <summary>
        /// The document types the POS issues: sales types that are not inactive, in the types' order.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetXDOnlyTypes()
        {
            return GetAll().FindAll(x => x.DocumentType == (int)EDocumentType.Sales && !x.Inactive);
        }

        /// <summary>
        /// Every sales document type (inactive ones included), in the types' order.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetAllSalesDocuments()
        {
            return GetAll().FindAll(x => x.DocumentType == (int)EDocumentType.Sales);
        }

        /// <summary>
        /// The stock document types that set an inventory (stock flow "inventory"), in the types' order.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetInventoryDocumentsList()
        {
            return GetAll().FindAll(x => x.DocumentType == (int)EDocumentType.Stock && x.StockFlow == (int)StockFlow.inventory && !x.Inactive);
        }

        /// <summary>
        /// Creates the inventory document type INV, for a database that has none.
        /// </summary>
        public void CreateDefaultInventoryDocuments()
        {
            Save(new XConfigDocumentsTypesBE
            {
                KeyId = "INV",
                InvoiceType = "",
                Description = "Inventário",
                DocumentType = (int)EDocumentType.Stock,
                StockFlow = (int)StockFlow.inventory
            }, true);
        }

        /// <summary>
        /// The Id of the document type the POS closes a table's entry charge with (the type whose key is
        /// "ADE"), or 0 when there is none, so that the usual type is taken.
        /// </summary>
        public int GetADEId()
        {
            XConfigDocumentsTypesBE type = Get("ADE");
            return type != null && !type.Inactive ? type.Id : 0;
        }

        public void Fill(XConfigDocumentsTypesBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Inserts the type when loginfo (a new type), else updates it.
        /// </summary>
        public bool Save(XConfigDocumentsTypesBE Entity, bool loginfo)
        {
            return ColumnMapper.Save(_currentDb, Table, Entity, "Id", loginfo) > 0;
        }

        public bool Delete(XConfigDocumentsTypesBE Entity)
        {
            return _currentDb.ExecuteCommand("DELETE FROM " + Table + " WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", Entity.Id)) > 0;
        }

        /// <summary>
        /// How many documents of this type were issued.
        /// </summary>
        public int CountDocumentTypes(int documentTypeId)
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsHeaders WHERE DocumentTypeId = @p_type;", _currentDb.CreateParameter("@p_type", documentTypeId));
            return count == null || count == DBNull.Value ? 0 : Convert.ToInt32(count);
        }

        /// <summary>
        /// Stores the order of the list as the order the types are shown in (the first is 1).
        /// </summary>
        public void UpdateDocumentsOrder(List<XConfigDocumentsTypesBE> documentsOrder)
        {
            for (int i = 0; i < documentsOrder.Count; i++)
            {
                _currentDb.ExecuteCommand("UPDATE " + Table + " SET DocumentOrder = @p_order WHERE Id = @p_id;",
                    _currentDb.CreateParameter("@p_order", i + 1),
                    _currentDb.CreateParameter("@p_id", documentsOrder[i].Id));
            }
        }

        private XConfigDocumentsTypesBE First(string where, object key)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM " + Table + " " + where + ";", _currentDb.CreateParameter("@p_key", key));
            return row == null ? null : DataRowMapper.Fill<XConfigDocumentsTypesBE>(row);
        }
    

        /// <summary>
        /// True when a document type already has this key.
        /// </summary>
        public bool CheckIfExists(string keyId)
        {
            return Get(keyId) != null;
        }
    }
}
