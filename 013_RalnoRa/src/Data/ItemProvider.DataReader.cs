using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemProvider
    {
        /// <summary>
        /// All items, read through a data reader (the MySQL path of GetAll); null when the read
        /// fails.
        /// </summary>
        private List<ItemBE> GetAllWithDataReader()
        {
            try
            {
                var result = new List<ItemBE>();
                var categoriesDict = new ItemCategoriesProvider(_currentDb).GetItemCategories();
                bool documentsEnabled = SolroMex.IsModuleActive(License.LicenseModules.Documents);

                using (DbDataReader reader = _currentDb.GetDataReader(GetSelectQuery(null, "order by items.id;")))
                using (var dataTable = new DataTable())
                {
                    // One row at a time through a table with the reader's columns and no keys: an
                    // item with two extra-field rows comes twice, as in the table path.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }

                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        DataRow row = dataTable.Rows.Add(values);
                        result.Add(GetFromDataRow(row, categoriesDict, documentsEnabled, false, false));
                        dataTable.Rows.Clear();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
