using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The original prices of the lines fitted into menus (table MenuAuxiliaryData, one row per
    /// line Guid with the table the line belongs to), kept while the menu is open so that it can be
    /// repriced or undone.
    /// </summary>
    public class MenuAuxiliaryDataProvider
    {
        private readonly DbUniversal _currentDb;

        public MenuAuxiliaryDataProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public MenuAuxiliaryDataProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public MenuAuxiliaryData Get(Guid guid)
        {
            DataRow row = _currentDb.GetDataRow("SELECT * FROM MenuAuxiliaryData WHERE Guid=@p_guid;",
                _currentDb.CreateParameter("@p_guid", guid));
            return row == null ? null : FromRow(row);
        }

        public List<MenuAuxiliaryData> GetAll()
        {
            return GetList("SELECT * FROM MenuAuxiliaryData;");
        }

        public List<MenuAuxiliaryData> GetAll(int tableId)
        {
            return GetList("SELECT * FROM MenuAuxiliaryData WHERE TableId=@p_tableId;", _currentDb.CreateParameter("@p_tableId", tableId));
        }

        /// <summary>
        /// Stores the line's original price; a line that has a row already gets it replaced.
        /// </summary>
        public bool Save(MenuAuxiliaryData data, bool isNew = true)
        {
            if (!isNew || Get(data.Guid) != null)
            {
                Delete(data.Guid);
            }

            return _currentDb.ExecuteCommand("INSERT INTO MenuAuxiliaryData (Guid, NetPrice, TaxIncludedPrice, TableId) VALUES (@p_guid, @p_netPrice, @p_taxIncludedPrice, @p_tableId);",
                _currentDb.CreateParameter("@p_guid", data.Guid),
                _currentDb.CreateParameter("@p_netPrice", data.Price.NetPrice),
                _currentDb.CreateParameter("@p_taxIncludedPrice", data.Price.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_tableId", data.TableId)) > 0;
        }

        public void Delete(Guid guid)
        {
            _currentDb.ExecuteCommand("DELETE FROM MenuAuxiliaryData WHERE Guid=@p_guid;", _currentDb.CreateParameter("@p_guid", guid));
        }

        /// <summary>
        /// Drops the rows of the menu line and of the lines fitted into it.
        /// </summary>
        public void DeleteMenu(DocumentBodyBE menu)
        {
            Delete(menu.Guid);
            if (menu.ChildrenMenu != null)
            {
                foreach (DocumentBodyBE child in menu.ChildrenMenu)
                {
                    Delete(child.Guid);
                }
            }
        }

        public void DeleteAll()
        {
            _currentDb.ExecuteCommand("DELETE FROM MenuAuxiliaryData;");
        }

        public void DeleteAll(int tableId)
        {
            _currentDb.ExecuteCommand("DELETE FROM MenuAuxiliaryData WHERE TableId=@p_tableId;", _currentDb.CreateParameter("@p_tableId", tableId));
        }

        /// <summary>
        /// The menu line followed by the lines fitted into it, each of these with the original
        /// price stored for it (lines without a row keep theirs), ready to be worked out again.
        /// </summary>
        public List<DocumentBodyBE> AssignOriginalPrice(DocumentBodyBE menu)
        {
            var bodies = new List<DocumentBodyBE> { menu };
            if (menu.ChildrenMenu == null)
            {
                return bodies;
            }

            foreach (DocumentBodyBE child in menu.ChildrenMenu)
            {
                MenuAuxiliaryData data = Get(child.Guid);
                if (data != null)
                {
                    child.OriginalRetailPrice = data.Price.TaxIncludedPrice;
                }
                bodies.Add(child);
            }

            return bodies;
        }

        private List<MenuAuxiliaryData> GetList(string query, params IDbDataParameter[] parameters)
        {
            DataTable table = _currentDb.GetDataTable(query, parameters);
            return table == null ? new List<MenuAuxiliaryData>() : table.Rows.Cast<DataRow>().Select(FromRow).ToList();
        }

        private static MenuAuxiliaryData FromRow(DataRow row)
        {
            var data = new MenuAuxiliaryData
            {
                Guid = new Guid(row["Guid"].ToString()),
                TableId = Convert.ToInt32(row["TableId"])
            };
            data.Price.NetPrice = Convert.ToDecimal(row["NetPrice"]);
            data.Price.TaxIncludedPrice = Convert.ToDecimal(row["TaxIncludedPrice"]);
            return data;
        }
    }
}
