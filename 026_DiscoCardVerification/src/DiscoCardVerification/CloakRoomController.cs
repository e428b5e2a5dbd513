/*
 * Loads the whole CloakRoom table into a list of CloakRoomBE objects, one per row, copying the Id,
 * CardNumber and EmployeeId columns as integers.
 */
using System;
using System.Collections.Generic;

namespace DiscoCardVerification
{
    public class CloakRoomController
    {
        private Database database;

        public CloakRoomController(Database database)
        {
            this.database = database;
        }

        public List<CloakRoomBE> GetCloakRoomList()
        {
            this.database.OpenConnection();
            System.Data.DataTable table = this.database.GetDataTable("select * from CloakRoom;");
            List<CloakRoomBE> cloakRoomList = new List<CloakRoomBE>();

            // A null table yields an empty list rather than null. A null or non-numeric value in
            // any of the three columns makes Convert.ToInt32 throw a FormatException.
            if (table != null)
            {
                CloakRoomBE cloakRoom;
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    cloakRoom = new CloakRoomBE();
                    cloakRoom.Id = Convert.ToInt32(table.Rows[i]["Id"].ToString());
                    cloakRoom.CardNumber = Convert.ToInt32(table.Rows[i]["CardNumber"].ToString());
                    cloakRoom.EmployeeId = Convert.ToInt32(table.Rows[i]["EmployeeId"].ToString());
                    cloakRoomList.Add(cloakRoom);
                }
            }
            this.database.CloseConnection();

            return cloakRoomList;
        }
    }
}
