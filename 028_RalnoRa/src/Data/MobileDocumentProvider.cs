/*
 * Stores mobile inventory documents in three tables: a header row in MobileInventory, line rows in
 * MobileInventoryItem keyed by InventoryGuid, and serial numbers in
 * MobileInventoryItemSerialNumbers keyed by both the header Guid and the line Guid. GetAll reads
 * the headers of one type and calls the line reader for each header; the line reader calls the
 * serial number reader for each line, so one call issues one query per header and one per line.
 * Save writes the header, then SaveItems and SaveItemSerialNumbers write the children, and
 * Delete(Guid) serves as cleanup when that fails. Every method goes through the single DbUniversal
 * held in _currentDb. The readers log and swallow exceptions, while the writers let them
 * propagate.
 */
using System; 
using System.Timers; 
using System.Data; 
using System.Data.SqlClient; 
using System.Collections.Generic; 
using System.Data.Common;
using MySql.Data.MySqlClient;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace RalnoRa.Data
{
    public class MobileDocumentProvider
    {
        #region Class members
        /// <summary>
        /// The database that every query and command goes through. A constructor sets it once and
        /// nothing replaces it.
        /// </summary>
        private DbUniversal _currentDb;

        #endregion
        #region Constructors / Destructorss

        public MobileDocumentProvider()
            : base()
        {
            // Falls back to the shared Db.CurrentDatabase, so an instance built this way uses
            // whatever database is current at construction time.
            _currentDb = Db.CurrentDatabase;
        }

        public MobileDocumentProvider(DbUniversal context)
        {
            // A null context is stored as is and fails only when a method first uses it.
            _currentDb = context;
        }
        #endregion

        #region Public methods for XDRetail
        /// <summary>
        /// Returns all headers of the given type ordered by Id, each with its lines and their
        /// serial numbers filled in. On an exception, the documents completed so far are returned,
        /// so a short or empty list does not prove the table holds no more; the error shows only in
        /// the log.
        /// </summary>
        public List<MobileDocument> GetAll(int type)
        {
            List<MobileDocument> documentList = new List<MobileDocument>();
            DbParameter[] parameters = new DbParameter[1];
            string command = null;
            DataTable documentTable;
            MobileDocument document;
            DataRow dataRow;
            int index;

            try
            {
                command = @"SELECT 
                                 Guid, 
                                 Id, 
                                 Name, 
                                 WarehouseId, 
                                 CreateDate, 
                                 CloseDate,
                                 Type,
                                 AdditionalInfo,
                                 EntityKeyId
                               FROM MobileInventory 
                               WHERE Type = @p_type 
                               ORDER by Id;";

                // The type is bound as a parameter, not joined into the SQL text.
                parameters[0] = _currentDb.CreateParameter("@p_type", type);

                documentTable = _currentDb.GetDataTable(command, parameters);

                for (index = 0; index < documentTable.Rows.Count; index++)
                {
                    dataRow = documentTable.Rows[index];

                    document = new MobileDocument();

                    // A column is copied only when it is not DBNull, so a null column leaves the
                    // property as the new MobileDocument had it. Values pass through ToString and
                    // Convert, so text that does not parse (for example "abc" in Id) throws
                    // FormatException, which ends the whole loop through the catch.
                    if (!dataRow.IsNull("Guid"))
                    {
                        document.Guid = new Guid(dataRow["Guid"].ToString());
                    }

                    if (!dataRow.IsNull("Id"))
                    {
                        document.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }

                    if (!dataRow.IsNull("Name"))
                    {
                        document.Name = dataRow["Name"].ToString();
                    }

                    if (!dataRow.IsNull("WarehouseId"))
                    {
                        document.WarehouseId = Convert.ToInt32(dataRow["WarehouseId"].ToString());
                    }

                    if (!dataRow.IsNull("CreateDate"))
                    {
                        // CreateDate and CloseDate are kept as 64-bit integers, not as DateTime
                        // values.
                        document.CreateDate = Convert.ToInt64(dataRow["CreateDate"].ToString());
                    }

                    if (!dataRow.IsNull("CloseDate"))
                    {
                        document.CloseDate = Convert.ToInt64(dataRow["CloseDate"].ToString());
                    }

                    if (!dataRow.IsNull("Type"))
                    {
                        document.Type = Convert.ToInt32(dataRow["Type"].ToString());
                    }

                    if (!dataRow.IsNull("AdditionalInfo"))
                    {
                        document.AdditionalInfo = dataRow["AdditionalInfo"].ToString();
                    }

                    if (!dataRow.IsNull("EntityKeyId"))
                    {
                        document.EntityKeyId = dataRow["EntityKeyId"].ToString();
                    }

                    // Overwrites the Type read from the row with the requested type; the two
                    // agree, because the WHERE clause filters on it.
                    document.Type = type;

                    // Runs one more query per header. A failure inside it is caught there, so this
                    // document is still added with whatever lines were read.
                    document.Items = GetAllMobileDocumentDetails(document.Guid);

                    documentList.Add(document);
                }

                return documentList;

            }
            catch (Exception exc)
            {
                Log.Write(exc);

                return documentList;
            }
        }

        /// <summary>
        /// Reads the lines of one header, earliest LastChange first, and attaches the serial
        /// numbers of each line. Like GetAll, it logs any exception and returns the lines finished
        /// before it.
        /// </summary>
        private List<MobileDocumentDetail> GetAllMobileDocumentDetails(Guid documentGuid)
        {
            List<MobileDocumentDetail> list = new List<MobileDocumentDetail>();
            DbParameter[] parameters = new DbParameter[1];
            string command = null;
            DataTable documentTable;
            MobileDocumentDetail document;
            DataRow dataRow;
            int index;

            try
            {
                command = @"SELECT 
                                Guid, 
                                InventoryId, 
                                ItemKeyId, 
                                Quantity, 
                                Price, 
                                LastChange,
                                AttributeCode
                              FROM MobileInventoryItem 
                              WHERE InventoryGuid = @p_inventoryGuid 
                              ORDER BY LastChange;";

                parameters[0] = _currentDb.CreateParameter("@p_inventoryGuid", documentGuid);

                documentTable = _currentDb.GetDataTable(command, parameters);

                for (index = 0; index < documentTable.Rows.Count; index++)
                {
                    dataRow = documentTable.Rows[index];

                    document = new MobileDocumentDetail();

                    // DocumentGuid comes from the argument, not from a column, because the query
                    // filters on that value.
                    document.DocumentGuid = documentGuid;

                    if (!dataRow.IsNull("Guid"))
                    {
                        document.Guid = new Guid(dataRow["Guid"].ToString());
                    }

                    if (!dataRow.IsNull("InventoryId"))
                    {
                        // The line's Id holds the InventoryId column, which is the header Id that
                        // SaveItems writes, not a per-line number.
                        document.Id = Convert.ToInt32(dataRow["InventoryId"].ToString());
                    }

                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        document.ItemId = dataRow["ItemKeyId"].ToString();
                    }

                    if (!dataRow.IsNull("Quantity"))
                    {
                        document.Quantity = Convert.ToDouble(dataRow["Quantity"].ToString());
                    }

                    if (!dataRow.IsNull("Price"))
                    {
                        document.Price = Convert.ToDouble(dataRow["Price"].ToString());
                    }

                    if (!dataRow.IsNull("LastChange"))
                    {
                        document.LastChange = Convert.ToInt64(dataRow["LastChange"].ToString());
                    }

                    if (!dataRow.IsNull("AttributeCode"))
                    {
                        document.AttributeCode = dataRow["AttributeCode"].ToString();
                    }
                    // Looks up serial numbers by this line's stored Guid, which is the one
                    // SaveItems generated, so a line read here can be passed to DeleteItem.
                    document.ItemSerialNumbers = GetAllItemSerialNumbersFromMobileDocumentDetail(document.Guid);

                    list.Add(document);
                }

                return list;

            }
            catch (Exception exc)
            {
                Log.Write(exc);

                return list;
            }
        }

        /// <summary>
        /// Reads the serial numbers of one line in whatever order the database returns them, since
        /// the query has no ORDER BY. The numeric SerialNumberType column is mapped to an object
        /// through GlobalVars.GlobalSerialNumberTypes.
        /// </summary>
        private List<ItemSerialNumber> GetAllItemSerialNumbersFromMobileDocumentDetail(Guid mobileDocumentDetail)
        {
            List<ItemSerialNumber> serialNumbers = new List<ItemSerialNumber>();
            DbParameter[] parameters = new DbParameter[1];
            string command;
            DataTable serialNumbersTable;
            ItemSerialNumber serialNumber;
            int intSerialNumberType = 0;
            DataRow dataRow;
            int index;

            try
            {
                command = @"SELECT 
                                Guid,
                                ItemKeyId, 
                                Identifier1, 
                                Identifier2, 
                                Identifier3, 
                                SerialNumberType, 
                                AttributeCode,
                                BatchGuid
                              FROM MobileInventoryItemSerialNumbers 
                              WHERE MobileInventoryItemGuid = @p_inventoryItemGuid;";

                parameters[0] = _currentDb.CreateParameter("@p_inventoryItemGuid", mobileDocumentDetail);

                serialNumbersTable = _currentDb.GetDataTable(command, parameters);

                for (index = 0; index < serialNumbersTable.Rows.Count; index++)
                {
                    dataRow = serialNumbersTable.Rows[index];

                    serialNumber = new ItemSerialNumber();
                    intSerialNumberType = 0;

                    if (!dataRow.IsNull("Guid"))
                    {
                        serialNumber.Guid = new Guid(dataRow["Guid"].ToString());
                    }

                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        serialNumber.ItemKeyId = dataRow["ItemKeyId"].ToString();
                    }

                    if (!dataRow.IsNull("Identifier1"))
                    {
                        serialNumber.Identifier1 = dataRow["Identifier1"].ToString();
                    }

                    if (!dataRow.IsNull("Identifier2"))
                    {
                        serialNumber.Identifier2 = dataRow["Identifier2"].ToString();
                    }

                    if (!dataRow.IsNull("Identifier3"))
                    {
                        serialNumber.Identifier3 = dataRow["Identifier3"].ToString();
                    }

                    if (!dataRow.IsNull("SerialNumberType"))
                    {
                        intSerialNumberType = Convert.ToInt32(dataRow["SerialNumberType"].ToString());
                        // An id missing from the dictionary is skipped without error. For example,
                        // type 7 with no entry 7 still adds the row, with SerialNumberType left as
                        // the new ItemSerialNumber had it.
                        if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(intSerialNumberType))
                        {
                            serialNumber.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[intSerialNumberType];
                        }
                    }

                    if (!dataRow.IsNull("AttributeCode"))
                    {
                        serialNumber.AttributeCode = dataRow["AttributeCode"].ToString();
                    }

                    if (!dataRow.IsNull("BatchGuid"))
                    {
                        // BatchGuid must hold text that Guid's constructor accepts. Anything else
                        // throws FormatException, and the method returns only the rows before it.
                        serialNumber.BatchGuid = new Guid(dataRow["BatchGuid"].ToString());
                    }

                    serialNumbers.Add(serialNumber);
                }

                return serialNumbers;

            }
            catch (Exception exc)
            {
                Log.Write(exc);

                return serialNumbers;
            }
        }

        /// <summary>
        /// Inserts the header, then replaces all of its lines. Nothing wraps the statements in a
        /// transaction; a failure while saving the lines removes the header, its lines and serial
        /// numbers again before the exception is rethrown. A
        /// Guid that already exists fails on the insert when the table enforces a unique key.
        /// </summary>
        public void Save(MobileDocument mobileInventory)
        {
            DbParameter[] parameters = new DbParameter[9];
            string command = null;

            command = @"Insert into MobileInventory
                    (
                        Guid, Id, Name, WarehouseId, CreateDate, CloseDate, Type, AdditionalInfo, EntityKeyId
                    )
                    values
                    (
                        @p_guid, @p_id, @p_name, @p_warehouseId, @p_createDate, @p_closeDate, @p_type, @p_additionalInfo, @p_entityKeyId
                    );";

            parameters[0] = _currentDb.CreateParameter("@p_guid", mobileInventory.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_id", mobileInventory.Id);
            parameters[2] = _currentDb.CreateParameter("@p_name", mobileInventory.Name);
            parameters[3] = _currentDb.CreateParameter("@p_warehouseId", mobileInventory.WarehouseId);
            parameters[4] = _currentDb.CreateParameter("@p_createDate", mobileInventory.CreateDate);
            parameters[5] = _currentDb.CreateParameter("@p_closeDate", mobileInventory.CloseDate);
            parameters[6] = _currentDb.CreateParameter("@p_type", mobileInventory.Type);
            // AdditionalInfo is the only field given a fallback: null becomes an empty string,
            // while the other values reach CreateParameter as they are.
            parameters[7] = _currentDb.CreateParameter("@p_additionalInfo", mobileInventory.AdditionalInfo ?? string.Empty);
            parameters[8] = _currentDb.CreateParameter("@p_entityKeyId", mobileInventory.EntityKeyId);


            // The header insert runs outside the try, so if it fails nothing has been written and
            // the exception reaches the caller with no Delete.
            _currentDb.ExecuteCommand(command, parameters);

            try
            {
                SaveItems(mobileInventory.Guid, mobileInventory.Id, mobileInventory.Items);
            }
            catch
            {
                // Delete(Guid) removes the header plus any lines and serial numbers already
                // written for this Guid. If Delete itself throws, that exception replaces the
                // original one.
                Delete(mobileInventory.Guid);
                throw;
            }
        }

        /// <summary>
        /// Replaces the lines of one header: it deletes the existing MobileInventoryItem rows, then
        /// inserts one row per entry of itemList. A null itemList throws at the foreach, after the
        /// delete, and Save answers that by removing the document.
        /// </summary>
        private void SaveItems(Guid inventoryGuid, int id,List<MobileDocumentDetail> itemList)
        {
            DbParameter[] itemParameters = new DbParameter[1];
            string itemCommand = null;

            itemCommand = "DELETE from MobileInventoryItem WHERE InventoryGuid = @p_inventoryGuid;";
            itemParameters[0] = _currentDb.CreateParameter("@p_inventoryGuid", inventoryGuid);

            _currentDb.ExecuteCommand(itemCommand, itemParameters);

            foreach (var item in itemList)
            {
                DbParameter[] parameters = new DbParameter[8];
                string command = null;

                command = "INSERT INTO MobileInventoryItem (Guid, InventoryGuid, InventoryId, ItemKeyId, Quantity, Price, LastChange, AttributeCode) values" +
                                                        "(@p_guid, @p_inventoryGuid, @p_inventoryId, @p_itemKeyId, @p_quantity, @p_price, @p_lastChange, @p_attributeCode);";

                // Each stored line gets a fresh Guid, and the Guid of the passed
                // MobileDocumentDetail is not written. The caller's objects therefore do not carry
                // the stored line Guid until they are read back through GetAll.
                Guid itemGuid = Guid.NewGuid();

                parameters[0] = _currentDb.CreateParameter("@p_guid", itemGuid);
                parameters[1] = _currentDb.CreateParameter("@p_inventoryGuid", inventoryGuid);
                parameters[2] = _currentDb.CreateParameter("@p_inventoryId", id);
                parameters[3] = _currentDb.CreateParameter("@p_itemKeyId", item.ItemId);
                parameters[4] = _currentDb.CreateParameter("@p_quantity", item.Quantity);
                parameters[5] = _currentDb.CreateParameter("@p_price", item.Price);
                parameters[6] = _currentDb.CreateParameter("@p_lastChange", item.LastChange);
                parameters[7] = _currentDb.CreateParameter("@p_attributeCode", item.AttributeCode);

                _currentDb.ExecuteCommand(command, parameters);

                // A line with a null or empty serial number list writes no serial rows.
                if (item.ItemSerialNumbers != null && item.ItemSerialNumbers.Count > 0)
                {
                    SaveItemSerialNumbers(inventoryGuid, itemGuid, item.ItemSerialNumbers);
                }
            }
        }

        /// <summary>
        /// Writes the serial numbers of one line: it removes rows already linked to
        /// inventoryItemGuid, then inserts each entry with a new Guid, linked to both the header
        /// and the line.
        /// </summary>
        private void SaveItemSerialNumbers(Guid inventoryGuid, Guid inventoryItemGuid, List<ItemSerialNumber> itemSerialNumbers)
        {
            DbParameter[] itemParameters = new DbParameter[1];
            string itemCommand = null;

            itemCommand = "DELETE from MobileInventoryItemSerialNumbers WHERE MobileInventoryItemGuid = @p_inventoryItemGuid;";

            itemParameters[0] = _currentDb.CreateParameter("@p_inventoryItemGuid", inventoryItemGuid);

            _currentDb.ExecuteCommand(itemCommand, itemParameters);

            foreach (var serialNumber in itemSerialNumbers)
            {
                DbParameter[] parameters = new DbParameter[10];
                string command = null;

                command = @"INSERT INTO MobileInventoryItemSerialNumbers 
                                    (Guid,
                                     MobileInventoryGuid,
                                     MobileInventoryItemGuid, 
                                     ItemKeyId, 
                                     Identifier1, 
                                     Identifier2, 
                                     Identifier3, 
                                     SerialNumberType, 
                                     AttributeCode,
                                     BatchGuid)
                              VALUES
                                    (@p_guid,
                                     @p_mobileInventoryGuid,
                                     @p_mobileInventoryItemGuid, 
                                     @p_itemKeyId, 
                                     @p_identifier1, 
                                     @p_identifier2, 
                                     @p_identifier3, 
                                     @p_serialNumberType, 
                                     @p_attributeCode,
                                     @p_batchGuid);";

                parameters[0] = _currentDb.CreateParameter("@p_guid", Guid.NewGuid());
                parameters[1] = _currentDb.CreateParameter("@p_mobileInventoryGuid", inventoryGuid);
                parameters[2] = _currentDb.CreateParameter("@p_mobileInventoryItemGuid", inventoryItemGuid);
                parameters[3] = _currentDb.CreateParameter("@p_itemKeyId", serialNumber.ItemKeyId);
                parameters[4] = _currentDb.CreateParameter("@p_identifier1", serialNumber.Identifier1);
                parameters[5] = _currentDb.CreateParameter("@p_identifier2", serialNumber.Identifier2);
                parameters[6] = _currentDb.CreateParameter("@p_identifier3", serialNumber.Identifier3);
                // Stores only the numeric Id of SerialNumberType, the same key the reader looks up
                // in GlobalVars.GlobalSerialNumberTypes.
                parameters[7] = _currentDb.CreateParameter("@p_serialNumberType", serialNumber.SerialNumberType.Id);
                parameters[8] = _currentDb.CreateParameter("@p_attributeCode", serialNumber.AttributeCode);
                parameters[9] = _currentDb.CreateParameter("@p_batchGuid", serialNumber.BatchGuid);

                _currentDb.ExecuteCommand(command, parameters);
            }
        }

        /// <summary>
        /// Deletes a header, its lines and their serial numbers through one command text holding
        /// three statements, all matched on the header Guid (MobileInventoryGuid for serial
        /// numbers). A Guid with no rows deletes nothing and raises no error.
        /// </summary>
        public void Delete(MobileDocument mobileInventory)
        {
            DbParameter[] parameters = new DbParameter[1];
            string command = null;

            command = "DELETE FROM MobileInventory WHERE Guid = @p_inventoryGuid ;" +
                                       "DELETE FROM MobileInventoryItem WHERE InventoryGuid = @p_inventoryGuid ;" +
                                       "DELETE FROM MobileInventoryItemSerialNumbers WHERE MobileInventoryGuid = @p_inventoryGuid ;";

            parameters[0] = _currentDb.CreateParameter("@p_inventoryGuid", mobileInventory.Guid);

            _currentDb.ExecuteCommand(command, parameters);
            
        }

        /// <summary>
        /// Runs the same three deletes as the overload taking a document, driven by a bare Guid.
        /// Save uses this overload to undo a partial write.
        /// </summary>
        public void Delete(Guid guid)
        {
            DbParameter[] parameters = new DbParameter[1];
            string command = null;

            command = "DELETE FROM MobileInventory WHERE Guid = @p_guid ;" +
                                       "DELETE FROM MobileInventoryItem WHERE InventoryGuid = @p_guid ;" +
                                       "DELETE FROM MobileInventoryItemSerialNumbers WHERE MobileInventoryGuid = @p_guid ;";

            parameters[0] = _currentDb.CreateParameter("@p_guid", guid);

            _currentDb.ExecuteCommand(command, parameters);

        }

        public void DeleteItem(MobileDocumentDetail item)
        {
            // Uses the detail's Guid, which matches a stored row only when the detail came from
            // GetAll, because SaveItems generates new line Guids.
            DeleteItem(item.Guid);
        }

        /// <summary>
        /// Removes one line and the serial numbers linked to it by MobileInventoryItemGuid; the
        /// header and its other lines stay.
        /// </summary>
        public void DeleteItem(Guid itemGuid)
        {
            DbParameter[] parameters = new DbParameter[1];
            string command = null;

            command = "DELETE from MobileInventoryItem WHERE Guid = @p_guid ;" +
                                       "DELETE FROM MobileInventoryItemSerialNumbers WHERE MobileInventoryItemGuid = @p_guid ;";

            parameters[0] = _currentDb.CreateParameter("@p_guid", itemGuid);

            _currentDb.ExecuteCommand(command, parameters);

        }


        /// <summary>
        /// Removes every header that has no row in MobileInventoryItem: the left join to the
        /// distinct InventoryGuid values leaves Items.InventoryGuid null for such headers. The
        /// "DELETE table.* FROM ... JOIN" form is MySQL multi-table syntax. Example: with headers A
        /// and B and lines only for A, B is deleted.
        /// </summary>
        public void DeleteEmptyInventories()
        {
            string command = @"DELETE MobileInventory . * FROM MobileInventory
                                LEFT join
                            (select distinct
                                InventoryGuid
                            from
                                MobileInventoryItem) AS Items ON MobileInventory.Guid = Items.InventoryGuid 
                        WHERE
                            Items.InventoryGuid is null;";
            _currentDb.ExecuteCommand(command);
        }
        #endregion
    }
}
