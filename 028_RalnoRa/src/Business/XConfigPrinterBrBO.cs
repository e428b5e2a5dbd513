/*
 * Reads and updates one row of XConfigPrinterBr, chosen by Id. Update writes six integer settings
 * into an SQL command and returns the command's result. Select maps the row back into an entity,
 * or gives null when there is none. Both methods log and rethrow any error.
 */
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class XConfigPrinterBrBO
    {
        /// <summary>
        /// Set through the constructor only; Update and Select do not read it.
        /// </summary>
        private XConfigPrinterBrBE _xcofigTaxes;
        /// <summary>
        /// Built on the first GetInstance call and shared after that.
        /// </summary>
        private static XConfigPrinterBrBO _instance;
        public XConfigPrinterBrBO() { }

        public XConfigPrinterBrBO(XConfigPrinterBrBE xcofigTaxes)
        {
            _xcofigTaxes = xcofigTaxes;
        }

        public static XConfigPrinterBrBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XConfigPrinterBrBO();
            }
            return _instance;
        }

        /// <summary>
        /// The six settings are ints and are joined into the SQL text as plain numbers. The command
        /// only changes a row that already has this Id. The return value is ExecuteCommand's
        /// result, passed on unchanged.
        /// </summary>
        public int Update(XConfigPrinterBrBE xConfigPrinterBr)
        {
            string str;
            int result;
            try
            {
                str = @" UPDATE XConfigPrinterBr SET " +
                            " InformCpfBeforeInvoice = " + xConfigPrinterBr.InformCpfBeforeInvoice + ",  " +
                            " IncludeTaxWaiter = " + xConfigPrinterBr.IncludeTaxWaiter + ",  " +
                            " TaxWaiterType = " + xConfigPrinterBr.TaxWaiterType + ",  " +
                            " PaperCutAutomatically = " + xConfigPrinterBr.PaperCutAutomatically + ",  " +
                            " ReductionZonClosingDay = " + xConfigPrinterBr.ReductionZonClosingDay +",    " +
                            " IncludeOrderNumber = " + xConfigPrinterBr.IncludeOrderNumber +
                      " WHERE " +
                            " Id = " + xConfigPrinterBr.Id + ";";


                // Any error from the command is logged below and thrown on.
                result = Db.CurrentDatabase.ExecuteCommand(str);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;

            }
            return result;
        }

        public XConfigPrinterBrBE Select(int Id)
        {
            XConfigPrinterBrBE ex = null;
            DataTable dt;
            DataRow dr;
            try
            {
                ex = null;
                dt = Db.CurrentDatabase.GetDataTable("select * from XConfigPrinterBr where Id = " + Id + ";");
                // A null table or no rows gives null rather than an empty entity, so callers can
                // tell a missing row from a row of zeros.
                if (dt != null && dt.Rows.Count > 0)
                {
                    ex = new XConfigPrinterBrBE();
                    dr = dt.Rows[0];
                    // Id is copied from the argument, not read from the row.
                    ex.Id = Id;
                    // A null column leaves its property at the entity's default; only non-null
                    // values are converted.
                    if (!dr.IsNull("InformCpfBeforeInvoice"))
                    {
                        // Convert.ToInt32 on the text throws for anything that is not a whole
                        // number; the catch below logs the error and rethrows it.
                        ex.InformCpfBeforeInvoice = Convert.ToInt32(dr["InformCpfBeforeInvoice"].ToString());

                    }
                    if (!dr.IsNull("IncludeTaxWaiter"))
                    {
                        ex.IncludeTaxWaiter = Convert.ToInt32(dr["IncludeTaxWaiter"].ToString());

                    }
                    if (!dr.IsNull("TaxWaiterType"))
                    {
                        ex.TaxWaiterType = Convert.ToInt32(dr["TaxWaiterType"].ToString());

                    }
                    if (!dr.IsNull("PaperCutAutomatically"))
                    {
                        ex.PaperCutAutomatically = Convert.ToInt32(dr["PaperCutAutomatically"].ToString());

                    }
                    if (!dr.IsNull("ReductionZonClosingDay"))
                    {
                        ex.ReductionZonClosingDay = Convert.ToInt32(dr["ReductionZonClosingDay"].ToString());
                    }
                    if (!dr.IsNull("IncludeOrderNumber"))
                    {
                        ex.IncludeOrderNumber = Convert.ToInt32(dr["IncludeOrderNumber"].ToString());
                    }
                }
                return ex;
            }
            catch (Exception ex2)
            {
                Log.Write(ex2);
                throw ex2;
            }
        }
    }
}
