/*
 * Builds a per-terminal income list for the controller's selected session date.
 * RetrieveTerminalsOnlineIncomeList chooses a history or live table name by comparing the selected
 * and current session dates, then passes it to RetrieveTerminalsOnlineIncomeDataTable. That method
 * opens the controller's Database, runs one query, closes the connection and returns the rows.
 * Only rows with a positive total become TotbyTerminalStruct entries, rounded to two decimals.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace VelteNex
{
    public class TerminalsOnlineIncomeController
    {
        private MainController controller;

        public TerminalsOnlineIncomeController (MainController controller)
        {
            this.controller = controller;
        }

        public List<TotbyTerminalStruct> RetrieveTerminalsOnlineIncomeList()
        {
            List<TotbyTerminalStruct> list = new List<TotbyTerminalStruct>();
            DataTable dt;
            // A session date other than the current one is read from the history table; the
            // current session is read from the live table.
            if (controller.SessionDate != controller.CurrentSessionDate)
                dt = RetrieveTerminalsOnlineIncomeDataTable("xconfigsalezonesareaobjectshistory");
            else
                dt = RetrieveTerminalsOnlineIncomeDataTable("xconfigsalezonesareaobjects");
                
            if (dt != null) {
                
                for (int i = 0; i < dt.Rows.Count; i++) 
                {
                    // Rows whose total is zero or negative are skipped. Math.Round on a decimal
                    // rounds to even by default, so 12.345 becomes 12.34.
                    if (Convert.ToDecimal (dt.Rows[i][1].ToString()) > 0)
                    {
                        list.Add (new TotbyTerminalStruct() { 
                                    Number = Convert.ToInt32(dt.Rows[i][0].ToString()), 
                                    Total = Math.Round (Convert.ToDecimal (dt.Rows[i][1].ToString()), 2) 
                        });
                    }
                }
            }
            return list;
        }

        public DataTable RetrieveTerminalsOnlineIncomeDataTable(string xcardDataTable)
        {
            DataTable dataTable;
            Database dbHelper = controller.Database;

            dbHelper.OpenConnection ();

            // Only the history table adds a session-date condition on the joined rows; for the
            // live table the string is empty.
            string session = (xcardDataTable == "xconfigsalezonesareaobjectshistory") ? " AND date(XC.SessionDate) = date('" + controller.SessionDate.ToString ("yyyy-MM-dd") + "')" : "";
            string sql;
            // The type check is exact, so a subclass of SQLite would take the other branch.
            if (dbHelper.GetType().Equals(typeof(SQLite)))
            {
                sql = "SELECT DH.Terminal, SUM(DH.Total) FROM DocumentsHeaders as DH LEFT JOIN " + xcardDataTable + " as XC " +
                "ON XC.Id = DH.SaleZoneAreaObjectId " +
                "LEFT JOIN XConfigDocumentsTypes dt on DH.DocumentTypeId = dt.Id " +
                "WHERE dt.CashierFlow = 1 and date(CreationDate) = date('" + controller.SessionDate.ToString ("yyyy-MM-dd") + "') " + session +
                " Group by DH.Terminal ";
            } else
            {
                // The columns are read by position, so Cashier lands in Number and Total in Total.
                sql = "select Cashier, Total from zenvevel_totalsbycashier where date(SessionDate) = date('" + controller.SessionDate.ToString("yyyy-MM-dd") + "');";
            }

            dataTable = dbHelper.GetDataTable (sql);
            dbHelper.CloseConnection ();
            return dataTable;
        }

        public struct TotbyTerminalStruct
        {
            public Int32 Number{get;set;}
            public Decimal Total{get;set;}
            /// <summary>
            /// For example, a Total of 5 is shown as "5.00"; the decimal separator follows the
            /// current culture.
            /// </summary>
            public string TotalHolder{get{return Total.ToString("0.00");}}
        }
    }
}
