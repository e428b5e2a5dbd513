/*
 * Manages warehouses stored in XConfigWarehouses. Single-record operations pass to Db, while
 * GetList, GetNextSugestedId and WarehouseInUse query the database directly through
 * Db.CurrentDatabase. GetList builds a list of warehouses that can be headed by a placeholder
 * entry. WarehouseInUse searches five document tables for references to a warehouse. The Warehouse
 * property only holds an object given to the constructor or setter; none of the database methods
 * read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class WarehouseBO
    {
        private WarehouseBE _warehouse;

        /// <summary>
        /// Shared instance from GetInstance, built with the parameterless constructor, so its
        /// Warehouse starts null.
        /// </summary>
        static WarehouseBO _instance;
        public WarehouseBO()
        {
        }

        public WarehouseBO(WarehouseBE warehouse)
        {
            _warehouse = warehouse;
        }
        public static WarehouseBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new WarehouseBO();
            }
            return _instance;
        }

        public WarehouseBE Warehouse
        {
            get { return _warehouse; }
            set { _warehouse = value; }
        }

        public int DbInsert(WarehouseBE warehouse)
        {
            return Db.WarehouseInsert(warehouse);
        }

        public int DbUpdate(WarehouseBE warehouse)
        {
            return Db.WarehouseUpdate(warehouse);
        }

        public int DbDelete(WarehouseBE warehouse)
        {
            return Db.WarehouseDelete(warehouse);
        }

        public WarehouseBE DbSelect(int warehouseId)
        {
            return Db.WarehouseSelect(warehouseId);
        }

        /// <summary>
        /// With addEmpty, a placeholder with Id 0 and description "(Nenhum)" comes first, so real
        /// warehouses start at index 1. If the query or a conversion throws, the error is logged
        /// and the list built so far is returned, which may hold only the placeholder or part of
        /// the rows.
        /// </summary>
        public List<WarehouseBE> GetList(bool addEmpty)
        {
            WarehouseBE st;

            DataTable dt;
            List<WarehouseBE> _warehouseList = new List<WarehouseBE>();

            string sql = "select id,Description,AllowWarningMinStock,AllowNegativeStock, ShowNegativeStockWarning from XConfigWarehouses;";
            if (addEmpty)
            {
                st = new WarehouseBE();
                st.Id = 0;
                st.Description = "(Nenhum)";
                _warehouseList.Add(st); 
            }
            try
            {
                dt = Db.CurrentDatabase.GetDataTable(sql);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    st = new WarehouseBE();
                    st.Id = Convert.ToInt32((dt.Rows[i]["id"]).ToString());
                    st.Description = dt.Rows[i]["Description"].ToString();
                    // Convert.ToBoolean on the text accepts only "True" or "False" in any letter
                    // case; other text such as "1" throws and ends the loop through the catch
                    // below.
                    st.AllowWarningMinStock = Convert.ToBoolean((dt.Rows[i]["AllowWarningMinStock"]).ToString());
                    st.AllowNegativeStock = Convert.ToBoolean((dt.Rows[i]["AllowNegativeStock"]).ToString());
                    st.ShowNegativeStockWarning = Convert.ToBoolean((dt.Rows[i]["ShowNegativeStockWarning"]).ToString());

                    _warehouseList.Add(st);
                }

            }
            catch(Exception ex) {
                RalnoRa.Utils.Log.Write(ex); 
            }

            return _warehouseList;
        }

        /// <summary>
        /// Suggests one past the largest Id: with Ids 1, 2 and 5 it returns 6, and with an empty
        /// table it returns 1. It returns 0 only when no row comes back, and it does not reserve
        /// the Id.
        /// </summary>
        public int GetNextSugestedId()
        {
            string sql = "select ifnull(max(id),0) + 1 as Id from XConfigWarehouses;"; 
            DataRow datarow = Db.CurrentDatabase.GetDataRow(sql);
            if (datarow != null)
            {
                return Convert.ToInt32(datarow[0].ToString());
            }
            return 0;
        }


        /// <summary>
        /// Returns true as soon as any of five document tables has a row naming the warehouse as
        /// origin or destination. The checks run in order and stop at the first hit.
        /// </summary>
        public bool WarehouseInUse(int id)
        {
            try
            {
                // The Id is compared as a quoted text value against both warehouse columns.
                DataRow datarow = Db.CurrentDatabase.GetDataRow("select 1 from DocumentsBodys where originWarehouse = '" + id.ToString() + "' or destinationWarehouse= '" + id.ToString() + "'");
                if (datarow != null) return true;

                datarow = Db.CurrentDatabase.GetDataRow("select 1 from DocumentsBodysSub where originWarehouse = '" + id.ToString() + "' or destinationWarehouse= '" + id.ToString() + "'");
                if (datarow != null) return true;

                datarow = Db.CurrentDatabase.GetDataRow("select 1 from DocumentsBodysDeleted where originWarehouse = '" + id.ToString() + "' or destinationWarehouse= '" + id.ToString() + "'");
                if (datarow != null) return true;

                datarow = Db.CurrentDatabase.GetDataRow("select 1 from DocBodysManual where originWarehouse = '" + id.ToString() + "' or destinationWarehouse= '" + id.ToString() + "'");
                if (datarow != null) return true;

                datarow = Db.CurrentDatabase.GetDataRow("select 1 from TmpDocumentsTables where originWarehouse = '" + id.ToString() + "' or destinationWarehouse= '" + id.ToString() + "'");
                if (datarow != null) return true;

                return false;
            }
            catch(Exception ex){
                RalnoRa.Utils.Log.Write(ex);
                // A failed query is logged and the warehouse is reported as in use rather than
                // free.
                return true;
            }
        }
    }
}
