/*
 * Loads and stores the extra printers configured per terminal for the current configuration.
 * Single-record operations pass to Db. GetList reads every XConfigExtraPrinters row whose ConfigId
 * is IniFile.ConfigID and turns each into an XConfigExtraPrintersBE. There is no shared instance,
 * so callers construct the class themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class XConfigExtraPrintersBO
    {
        private XConfigExtraPrintersBE _xConfigExtraPrinter;

        public XConfigExtraPrintersBO()
        {
        }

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

        /// <summary>
        /// Returns an empty list when the query yields no table, with rows ordered by FunctionName
        /// and then Id. Exceptions are not caught here and reach the caller.
        /// </summary>
        public List<XConfigExtraPrintersBE> GetList()
        {
            List<XConfigExtraPrintersBE> resultList = new List<XConfigExtraPrintersBE>();
            XConfigExtraPrintersBE retVal;

            // ifnull turns a missing Driver, Port, FunctionName or Report into empty text and a
            // missing PrinterId into 0, so the conversions below receive usable values for those
            // columns.
            DataTable dtResult = Db.CurrentDatabase.GetDataTable("select  \tId, TerminalId, ifnull(Driver,'') as Driver, ifnull(Port,'') as Port, ifnull(FunctionName,'') as FunctionName \t, ifnull(Report,'') as Report, ifnull(PrinterId, 0) as PrinterId \tfrom XConfigExtraPrinters Where \tConfigId = " + IniFile.ConfigID.ToString() + " Order by \tFunctionName,Id;");

            if (dtResult != null)
            {
                for (int i = 0; i < dtResult.Rows.Count; i++)
                {
                    retVal = new XConfigExtraPrintersBE();
                    retVal.Id = Convert.ToInt32(dtResult.Rows[i]["Id"].ToString());
                    // ConfigId is taken from IniFile rather than from the row; the WHERE clause
                    // already limits rows to that value.
                    retVal.ConfigId = IniFile.ConfigID;
                    retVal.TerminalId = Convert.ToInt32(dtResult.Rows[i]["TerminalId"].ToString());
                    retVal.Driver = dtResult.Rows[i]["Driver"].ToString();
                    retVal.Port = dtResult.Rows[i]["Port"].ToString();
                    retVal.FunctionName = dtResult.Rows[i]["FunctionName"].ToString();
                    retVal.Report = dtResult.Rows[i]["Report"].ToString();
                    retVal.PrinterId = Convert.ToInt32(dtResult.Rows[i]["PrinterId"].ToString());
                    resultList.Add(retVal);
                }
            }

            return resultList;
        }
    }
}
