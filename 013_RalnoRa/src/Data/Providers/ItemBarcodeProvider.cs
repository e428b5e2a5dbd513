using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The alternative barcodes of the items (table ItemsBarcodes): each one may carry its own
    /// description, pack quantity and prices.
    /// </summary>
    public class ItemBarcodeProvider : IEntityProvider<ItemBarcodeBE, int>
    {
        private readonly DbUniversal _currentDb;

        private const string SelectColumns = "Select * From ItemsBarcodes";

        public ItemBarcodeProvider() => _currentDb = Db.CurrentDatabase;

        public ItemBarcodeProvider(DbUniversal context) => _currentDb = context;

        /// <summary>
        /// Every barcode of every item.
        /// </summary>
        public List<ItemBarcodeBE> GetAll()
        {
            return Read(_currentDb.GetDataTable(SelectColumns + " Order By ItemKeyId, Id;"));
        }

        /// <summary>
        /// The barcodes loaded at start-up into the barcode dictionary.
        /// </summary>
        public List<ItemBarcodeBE> GetAllBarcodes()
        {
            return GetAll();
        }

        public List<ItemBarcodeBE> GetAll(string itemKeyId)
        {
            IDbDataParameter[] parameters = { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) };
            return Read(_currentDb.GetDataTable(SelectColumns + " Where ItemKeyId = @p_itemKeyId Order By Id;", parameters));
        }

        /// <summary>
        /// The item a barcode belongs to: the item's own barcode or one of its alternative barcodes
        /// (compared trimmed, ignoring case); null when none has it.
        /// </summary>
        public ItemBE GetItemWithBarcode(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return null;

            IDbDataParameter[] parameters = { _currentDb.CreateParameter("@p_barcode", barcode.Trim().ToUpperInvariant()) };
            DataRow row = _currentDb.GetDataRow("Select KeyId From Items Where UPPER(TRIM(Barcode)) = @p_barcode;", parameters)
                          ?? _currentDb.GetDataRow("Select ItemKeyId As KeyId From ItemsBarcodes Where UPPER(TRIM(Barcode)) = @p_barcode Order By Id;", parameters);
            if (row == null || row.IsNull("KeyId"))
                return null;

            string keyId = row["KeyId"].ToString();
            if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(keyId, out ItemBE loaded) && loaded != null)
                return loaded;
            return new ItemProvider(_currentDb).Get(keyId);
        }

        /// <summary>
        /// A new EAN-13 barcode starting with prefix (the country prefix when the prefix is empty or
        /// not a number of up to 12 digits) that no item uses yet, as far as a few tries find one.
        /// </summary>
        public string GenerateEAN13Barcode(string prefix)
        {
            if (string.IsNullOrEmpty(prefix) || prefix.Length > 12 || !StringUtils.ContainsDigitsOnly(prefix))
                prefix = BarcodeGenerator.CountryBarCodePrefix().ToString();

            string code = BarcodeGenerator.Generate(BarCodeFormat.EAN_13, prefix);
            for (int i = 0; i < 10 && prefix.Length < 12 && GetItemWithBarcode(code) != null; i++)
            {
                System.Threading.Thread.Sleep(1);
                code = BarcodeGenerator.Generate(BarCodeFormat.EAN_13, prefix);
            }
            return code;
        }

        /// <summary>
        /// The code itself when it is a valid EAN-13 barcode; otherwise one completed from its digits
        /// (12 digits get their check digit) or generated anew.
        /// </summary>
        public string GetEAN13Barcode(string code)
        {
            return StringUtils.ContainsDigitsOnly(code) && BarcodeGenerator.Verify(BarCodeFormat.EAN_13, code) ? code : GenerateEAN13Barcode(code);
        }

        public bool Save(ItemBarcodeBE barcode, bool isNew)
        {
            string sql = isNew
                ? "Insert Into ItemsBarcodes (ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, NetPrice, UseItemPrice, ItemAttributeCode, SyncStamp) " +
                  "Values (@p_itemKeyId, @p_barcode, @p_barcodeType, @p_description, @p_quantity, @p_retailPrice, @p_netPrice, @p_useItemPrice, @p_itemAttributeCode, @p_syncStamp);"
                : "Update ItemsBarcodes Set ItemKeyId = @p_itemKeyId, Barcode = @p_barcode, BarcodeType = @p_barcodeType, Description = @p_description, " +
                  "Quantity = @p_quantity, RetailPrice = @p_retailPrice, NetPrice = @p_netPrice, UseItemPrice = @p_useItemPrice, ItemAttributeCode = @p_itemAttributeCode, SyncStamp = @p_syncStamp " +
                  "Where Id = @p_id;";
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_id", barcode.id),
                _currentDb.CreateParameter("@p_itemKeyId", barcode.ItemKeyId),
                _currentDb.CreateParameter("@p_barcode", barcode.Barcode),
                _currentDb.CreateParameter("@p_barcodeType", barcode.BarcodeType),
                _currentDb.CreateParameter("@p_description", barcode.Description),
                _currentDb.CreateParameter("@p_quantity", barcode.Quantity),
                _currentDb.CreateParameter("@p_retailPrice", barcode.RetailPrice),
                _currentDb.CreateParameter("@p_netPrice", barcode.NetPrice),
                _currentDb.CreateParameter("@p_useItemPrice", barcode.UseItemPrice),
                _currentDb.CreateParameter("@p_itemAttributeCode", barcode.ItemAttributeCode),
                _currentDb.CreateParameter("@p_syncStamp", DateTime.Now)
            };
            try
            {
                return _currentDb.ExecuteCommand(sql, parameters) > 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>The barcode with this Id; null when there is none.</summary>
        public ItemBarcodeBE Get(int id)
        {
            IDbDataParameter[] parameters = { _currentDb.CreateParameter("@p_id", id) };
            List<ItemBarcodeBE> found = Read(_currentDb.GetDataTable(SelectColumns + " Where Id = @p_id;", parameters));
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>The item's barcode with this code (compared trimmed, ignoring case); null when it has none.</summary>
        public ItemBarcodeBE Get(string itemKeyId, string barcode)
        {
            return GetAll(itemKeyId).Find(x => string.Equals(x.Barcode?.Trim(), barcode?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public bool Delete(ItemBarcodeBE barcode)
        {
            IDbDataParameter[] parameters = { _currentDb.CreateParameter("@p_id", barcode.id) };
            return _currentDb.ExecuteCommand("Delete From ItemsBarcodes Where Id = @p_id;", parameters) > 0;
        }

        public bool DeleteByItemKeyId(string itemKeyId)
        {
            IDbDataParameter[] parameters = { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) };
            try
            {
                _currentDb.ExecuteCommand("Delete From ItemsBarcodes Where ItemKeyId = @p_itemKeyId;", parameters);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        private static List<ItemBarcodeBE> Read(DataTable table)
        {
            List<ItemBarcodeBE> list = new List<ItemBarcodeBE>();
            if (table == null)
                return list;
            foreach (DataRow row in table.Rows)
            {
                list.Add(new ItemBarcodeBE
                {
                    id = Convert.ToInt32(row["Id"]),
                    ItemKeyId = row["ItemKeyId"].ToString(),
                    Barcode = row["Barcode"].ToString(),
                    BarcodeType = row.IsNull("BarcodeType") ? 0 : Convert.ToInt32(row["BarcodeType"]),
                    Description = row["Description"].ToString(),
                    Quantity = row.IsNull("Quantity") ? 0 : Convert.ToDecimal(row["Quantity"]),
                    RetailPrice = row.IsNull("RetailPrice") ? 0 : Convert.ToDecimal(row["RetailPrice"]),
                    NetPrice = row.IsNullOrNotExists("NetPrice") ? 0 : Convert.ToDecimal(row["NetPrice"]),
                    UseItemPrice = !row.IsNullOrNotExists("UseItemPrice") && Convert.ToBoolean(row["UseItemPrice"]),
                    ItemAttributeCode = row["ItemAttributeCode"].ToString()
                });
            }
            return list;
        }
    }
}
