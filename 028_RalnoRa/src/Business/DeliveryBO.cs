/*
 * Reads and writes delivery records and checks whether tables exist in the configured database.
 * Single-record insert, update, delete and select go straight to the static Db class. The two list
 * methods build their own SELECT on the Delivery table, run it through
 * Db.CurrentDatabase.GetDataTable, and map each row into a DeliveryBE column by column.
 * TableExists uses the same GetDataTable path against INFORMATION_SCHEMA. Errors in these three
 * methods are written with Log.Write and turned into a return value instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class DeliveryBO
    {
		#region Declarations
		
		private static DeliveryBO _instance;

        #endregion

        #region Constructors

        public DeliveryBO()
		{
		}
		
		#endregion
		
		#region Class Methods

		/// <summary>
		/// Creates the shared instance on the first call and returns the same object afterwards.
		/// The constructor stays public, so separate instances can still be made.
		/// </summary>
		public static DeliveryBO GetInstance()
		{
			if (_instance == null)
				_instance = new DeliveryBO();
			return _instance;
		}
			
		#endregion
		
		#region Data Methods

		/// <summary>
		/// This method and the three below pass the entity or id straight to Db and return its
		/// result unchanged.
		/// </summary>
		public int DbInsert(DeliveryBE delivery)
		{			
			return Db.DeliveryInsert(delivery);
		}

		public int DbUpdate(DeliveryBE delivery)
		{			
			return Db.DeliveryUpdate(delivery);
		}

		public int DbDelete(DeliveryBE delivery)
		{			
			return Db.DeliveryDelete(delivery);
		}

		public DeliveryBE DbSelect(int deliveryId)
		{			
			return Db.DeliverySelect(deliveryId);
		}

        /// <summary>
        /// Returns an empty list when GetDataTable gives no table or the table has no rows.
        /// Otherwise it returns one DeliveryBE per row. If anything throws, it returns null, so
        /// callers must check for both null and empty.
        /// </summary>
        public List<DeliveryBE> GetAllClosedDeliverys()
        {  
            List<DeliveryBE> deliveryList = new List<DeliveryBE>();
            try
            { 
                // Both list methods select the same columns and differ only in this Status filter.
                // A row whose Status is NULL matches neither query, because a comparison with NULL
                // is never true in SQL.
                string cmdText = "Select Id,TerminalId, CustomerId, EmployeeId, DeliveryEmployeeId, DocumentNumber, Total, CreationDate, CloseDate , DeliveryTaxItemId, Status, DocumentTypeId, SerieId " +
                        " From Delivery WHERE Status = 2";

                DataTable table = new DataTable();

                table = Db.CurrentDatabase.GetDataTable(cmdText);

                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        DeliveryBE delivery = new DeliveryBE();
                        DataRow myRow = table.Rows[i];

                        // Each column is copied only when it is not NULL, so a NULL column leaves
                        // the property at its DeliveryBE default. Values go through ToString
                        // before Convert, so a value that cannot be parsed throws. The catch below
                        // then discards the whole list, not just that row.
                        if (!myRow.IsNull("Id"))
                            delivery.Id = Convert.ToInt32(myRow["Id"].ToString());

                        if (!myRow.IsNull("TerminalId"))
                            delivery.TerminalId = Convert.ToInt32(myRow["TerminalId"].ToString());

                        // CustomerId is kept as a string, unlike the other id columns, which are
                        // converted to int.
                        if (!myRow.IsNull("CustomerId"))
                            delivery.CustomerId = myRow["CustomerId"].ToString();

                        if (!myRow.IsNull("EmployeeId"))
                            delivery.EmployeeId = Convert.ToInt32(myRow["EmployeeId"].ToString());

                        if (!myRow.IsNull("DeliveryEmployeeId"))
                            delivery.DeliveryEmployeeId = Convert.ToInt32(myRow["DeliveryEmployeeId"].ToString());

                        if (!myRow.IsNull("DocumentNumber"))
                            delivery.DocumentNumber = Convert.ToInt32(myRow["DocumentNumber"].ToString());

                        // Total is parsed with the StringToDecimal extension from RalnoRa.Utils
                        // rather than Convert.
                        if (!myRow.IsNull("Total"))
                            delivery.Total = myRow["Total"].ToString().StringToDecimal();

                        if (!myRow.IsNull("CreationDate"))
                            delivery.CreationDate = Convert.ToDateTime(myRow["CreationDate"].ToString());

                        if (!myRow.IsNull("CloseDate"))
                            delivery.CloseDate = Convert.ToDateTime(myRow["CloseDate"].ToString());

                        if (!myRow.IsNull("DeliveryTaxItemId"))
                            delivery.DeliveryTaxItemId = Convert.ToInt32(myRow["DeliveryTaxItemId"].ToString());

                        if (!myRow.IsNull("Status"))
                            delivery.Status = Convert.ToInt32(myRow["Status"].ToString());

                        if (!myRow.IsNull("DocumentTypeId"))
                            delivery.DocumentTypeId = Convert.ToInt32(myRow["DocumentTypeId"].ToString());

                        if (!myRow.IsNull("SerieId"))
                            delivery.SerieId = Convert.ToInt32(myRow["SerieId"].ToString());

                        deliveryList.Add(delivery);
                    }
                    return deliveryList;
                }
                else
                    return deliveryList;
                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Same query and mapping as GetAllClosedDeliverys, with the Status filter reversed.
        /// Because the row-to-entity code is duplicated, a new or renamed column must be changed in
        /// both methods.
        /// </summary>
        public List<DeliveryBE> GetAllOpenDeliverys()
        {
            List<DeliveryBE> deliveryList = new List<DeliveryBE>();
            try
            {
                string cmdText = "Select Id,TerminalId, CustomerId, EmployeeId, DeliveryEmployeeId, DocumentNumber, Total, CreationDate, CloseDate , DeliveryTaxItemId, Status, DocumentTypeId, SerieId " +
                        " From Delivery WHERE Status <> 2";

                DataTable table = new DataTable();

                table = Db.CurrentDatabase.GetDataTable(cmdText);

                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        DeliveryBE delivery = new DeliveryBE();
                        DataRow myRow = table.Rows[i];

                        if (!myRow.IsNull("Id"))
                            delivery.Id = Convert.ToInt32(myRow["Id"].ToString());

                        if (!myRow.IsNull("TerminalId"))
                            delivery.TerminalId = Convert.ToInt32(myRow["TerminalId"].ToString());

                        if (!myRow.IsNull("CustomerId"))
                            delivery.CustomerId = myRow["CustomerId"].ToString();

                        if (!myRow.IsNull("EmployeeId"))
                            delivery.EmployeeId = Convert.ToInt32(myRow["EmployeeId"].ToString());

                        if (!myRow.IsNull("DeliveryEmployeeId"))
                            delivery.DeliveryEmployeeId = Convert.ToInt32(myRow["DeliveryEmployeeId"].ToString());

                        if (!myRow.IsNull("DocumentNumber"))
                            delivery.DocumentNumber = Convert.ToInt32(myRow["DocumentNumber"].ToString());

                        if (!myRow.IsNull("Total"))
                            delivery.Total = myRow["Total"].ToString().StringToDecimal();

                        if (!myRow.IsNull("CreationDate"))
                            delivery.CreationDate = Convert.ToDateTime(myRow["CreationDate"].ToString());

                        if (!myRow.IsNull("CloseDate"))
                            delivery.CloseDate = Convert.ToDateTime(myRow["CloseDate"].ToString());

                        if (!myRow.IsNull("DeliveryTaxItemId"))
                            delivery.DeliveryTaxItemId = Convert.ToInt32(myRow["DeliveryTaxItemId"].ToString());

                        if (!myRow.IsNull("Status"))
                            delivery.Status = Convert.ToInt32(myRow["Status"].ToString());

                        if (!myRow.IsNull("DocumentTypeId"))
                            delivery.DocumentTypeId = Convert.ToInt32(myRow["DocumentTypeId"].ToString());

                        if (!myRow.IsNull("SerieId"))
                            delivery.SerieId = Convert.ToInt32(myRow["SerieId"].ToString());

                        deliveryList.Add(delivery);
                    }
                    return deliveryList;
                }
                else
                    return deliveryList;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Any returned row means the table exists. A null table and an exception both give false,
        /// so a failed query looks the same as a missing table. The schema name comes from
        /// IniFile.DbName.
        /// </summary>
        public bool TableExists(string tableName)
        {  
            DataTable table = new DataTable();
            string cmdText = "SELECT 1 FROM INFORMATION_SCHEMA.Tables " +
                              "    where\n        TABLE_NAME = '<<TABLENAME>>' AND Table_Type='BASE TABLE' and table_schema = '" + IniFile.DbName + "';";
            // Null becomes an empty string, then backslashes and single quotes are doubled so the
            // name stays inside its quoted literal. For example, a'b becomes a''b.
            string safeTableName = (tableName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
            cmdText = cmdText.Replace("<<TABLENAME>>", safeTableName);
            try
            {
                table = Db.CurrentDatabase.GetDataTable(cmdText);

                if (table != null)
                {
                    if (table.Rows.Count > 0)
                        return true;
                    else
                        return false;
                }
                else
                    return false;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        #endregion
    }
}
