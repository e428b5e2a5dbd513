/*
 * Reads and writes the extra printer entries that belong to the current configuration. Single-row
 * work goes straight to the Db methods. GetList runs its own query, filtered by IniFile.ConfigID
 * and ordered by FunctionName and then Id, and turns each row into an entity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class XConfigExtraPrintersBO
    {
        /// <summary>
        /// Set through the constructor or the property; the database methods work only on the
        /// argument they are given.
        /// </summary>
        private XConfigExtraPrintersBE _xConfigExtraPrinter;

        public XConfigExtraPrintersBO() { }

        public XConfigExtraPrintersBO(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            _xConfigExtraPrinter = xConfigExtraPrinter;
        }

        public XConfigExtraPrintersBE XConfigExtraPrinters
        {
            get { return _xConfigExtraPrinter; }
            set { _xConfigExtraPrinter = value; }
        }

        public int DbInsert(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            return Db.XConfigExtraPrintersInsert(xConfigExtraPrinter);
        }
        public int DbUpdate(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            return Db.XConfigExtraPrintersUpdate(xConfigExtraPrinter);
        }
        public int DbDelete(XConfigExtraPrintersBE xConfigExtraPrinter)
        {
            return Db.XConfigExtraPrintersDelete(xConfigExtraPrinter);
        }
        public XConfigExtraPrintersBE DbSelect(int xConfigExtraPrinterId)
        {
            return Db.XConfigExtraPrintersSelect(xConfigExtraPrinterId);
        }

        public List<XConfigExtraPrintersBE> GetList()
        {
            List<XConfigExtraPrintersBE> list = new List<XConfigExtraPrintersBE>();
            XConfigExtraPrintersBE xConfigExtraP;

            // ifnull turns null Driver, Port, FunctionName and Report into empty strings and a
            // null PrinterId into 0, so the conversions below see plain values for those columns.
            // Id and TerminalId get no such default. The config id is an int and is joined into
            // the SQL text as digits.
            DataTable dt = Db.CurrentDatabase.GetDataTable("select "
                                + " \tId, TerminalId, ifnull(Driver,'') as Driver, ifnull(Port,'') as Port, ifnull(FunctionName,'') as FunctionName "
                                + "\t, ifnull(Report,'') as Report, ifnull(PrinterId, 0) as PrinterId "
                                + "\tfrom XConfigExtraPrinters Where "
                                + "\tConfigId = " + IniFile.ConfigID.ToString() + " Order by "
                                + "\tFunctionName,Id;");

            // A null table gives an empty list, not null, so callers can loop over the result
            // without a null check.
            if (dt != null)
            {
                for (int row = 0; row < dt.Rows.Count; row++)
                {
                    xConfigExtraP = new XConfigExtraPrintersBE();
                    xConfigExtraP.Id = Convert.ToInt32(dt.Rows[row]["Id"].ToString());
                    // ConfigId is not one of the selected columns. It is filled from
                    // IniFile.ConfigID, the same value the WHERE clause filtered on.
                    xConfigExtraP.ConfigId = IniFile.ConfigID;
                    xConfigExtraP.TerminalId = Convert.ToInt32(dt.Rows[row]["TerminalId"].ToString());
                    xConfigExtraP.Driver = dt.Rows[row]["Driver"].ToString();
                    xConfigExtraP.Port = dt.Rows[row]["Port"].ToString();
                    xConfigExtraP.FunctionName = dt.Rows[row]["FunctionName"].ToString();
                    xConfigExtraP.Report = dt.Rows[row]["Report"].ToString();
                    // A PrinterId of 0 can come from a null column, because of the ifnull default
                    // in the query.
                    xConfigExtraP.PrinterId = Convert.ToInt32(dt.Rows[row]["PrinterId"].ToString());
                    list.Add(xConfigExtraP);
                }
            }
            return list;
        }
    }
}
