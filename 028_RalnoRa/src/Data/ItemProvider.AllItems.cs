/*
 * Fetches all items for this provider by handing off to one of two loading routines, picked by a
 * flag.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemProvider : IEntityProvider<ItemBE>
    {

        public List<ItemBE> GetAll(bool useDataTable = false)
        {
            // Omitting the argument selects GetAllWithDataReader.
            if (useDataTable)
            {
                return GetAllWithDataTable();
            }
            else
            {
                return GetAllWithDataReader();
            }
        }
    }
}
