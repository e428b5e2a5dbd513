/*
 * Passes basic insert, update, delete and select-by-id calls for receipt tax detail entities to
 * the static Db layer. It also works out, for each tax, how much of an existing document is still
 * outstanding once its receipts are counted. Those figures come from one SQL query that merges the
 * document's body lines with the tax details of its non-deleted receipts and groups the rows by
 * tax. The list method runs that query and maps each row into a new entity. None of the methods
 * read the held entity, so they can be called on an instance built with the parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Language;
using RalnoRa.Services;

using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ReceiptTaxDetailBO
    {
        #region Constructors

        /// <summary>
        /// Set through the constructor or the property only. Every method below works from its own
        /// arguments and ignores this field.
        /// </summary>
        private ReceiptTaxDetailBE _receiptTaxDetail;
        public ReceiptTaxDetailBO() { }

        public ReceiptTaxDetailBO(ReceiptTaxDetailBE receiptTaxDetail)
        {
            _receiptTaxDetail = receiptTaxDetail;
        }

        public ReceiptTaxDetailBE ReceiptTaxDetail
        {
            get
            {
                return _receiptTaxDetail;
            }

            set
            {
                _receiptTaxDetail = value;
            }
        }

        #endregion Constructors

        #region Public Methods

        public int DbInsert(ReceiptTaxDetailBE receiptTaxDetail)
        {
            return Db.ReceiptTaxDetailInsert(receiptTaxDetail);
        }

        public int DbUpdate(ReceiptTaxDetailBE receiptTaxDetail)
        {
            return Db.ReceiptTaxDetailUpdate(receiptTaxDetail);
        }

        public int DbDelete(ReceiptTaxDetailBE receiptTaxDetail)
        {
            return Db.ReceiptTaxDetailDelete(receiptTaxDetail);
        }

        public ReceiptTaxDetailBE DbSelect(Int32 receiptTaxDetailId)
        {
            return Db.ReceiptTaxDetailSelect(receiptTaxDetailId);
        }

        // Esta función devuelve, agrupados por impuesto, los valores pendientes de un documento existente
        // (Total, TotalTaxes, TotalIncome y DueValue), descontando lo ya aplicado en cobros no borrados.
        // El signo se invierte cuando el flujo de cuenta corriente del tipo de documento coincide
        // con el indicado.
        public DataTable GetDocumentTaxPreviousDetailsDataTable(int number, int serieId,
            int documentTypeId, int ReceiptCheckingAccountFlow)
        {
            // The query has three layers. An inner UNION ALL gathers the rows for one document, an
            // outer SELECT sums them per tax, and CASE expressions set the sign of each sum from
            // the document type's configured flow.
            string sqlCommand;

            // In the inner union, document body rows supply their net, tax and total amounts with
            // zeros in the receipt columns. Receipt tax detail rows supply income, taxes and net
            // amount with zeros in the document columns, so summing each column per tax keeps the
            // two sources apart. Receipt values pass through Abs and ifnull, so a stored 50 or -50
            // both subtract 50 and a null subtracts nothing. Receipt rows whose header has a null
            // deleted flag are kept. A detail with no matching body row is dropped because the
            // WHERE tests body columns.
            sqlCommand = " SELECT tabx.taxid AS TaxId, " +
                        "        tabx.Taxvalue AS TaxValue, " +
                        "        tabx.currencyid AS CurrencyId, " +
                        "        tabx.currencyrate AS CurrencyRate, " +
                        "        CASE " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} " +
                        "                 THEN sum( tabx.TotalNetAmount ) - sum( ifnull( Abs( tabx.TotalIncome ) , 0 ) " +
                        "                 ) " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN( -1 ) " +
                        " " +
                        "                 *( sum( tabx.TotalNetAmount ) - sum( ifnull( Abs( tabx.TotalIncome ) , 0 ) " +
                        "                 ) " +
                        "                 ) " +
                        "             ELSE 0.0000 " +
                        "         END AS TotalIncome, " +
                        "        CASE " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} " +
                        "                 THEN sum( tabx.TotalTaxAmount ) - sum( ifnull( Abs( tabx.TotalTaxes ) , 0 ) " +
                        "                 ) " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN( -1 ) " +
                        " " +
                        "                 *( sum( tabx.TotalTaxAmount ) - sum( ifnull( Abs( tabx.TotalTaxes ) , 0 ) " +
                        "                 ) " +
                        "                 ) " +
                        "             ELSE 0.0000 " +
                        "         END AS TotalTaxes, " +
                        "        CASE " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} " +
                        "                 THEN sum( tabx.Total ) - sum( ifnull( Abs( tabx.NetAmount ) , 0 ) " +
                        "                 ) " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN( -1 ) * ( " +
                        "                 sum( tabx.Total ) - sum( ifnull( Abs( tabx.NetAmount ) , 0 ) " +
                        "                 ) " +
                        "                 ) " +
                        "             ELSE 0.0000 " +
                        "         END AS DueValue, " +
                        "        CASE " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow <> {0} " +
                        "                 THEN sum( tabx.Total ) " +
                        "             WHEN xconfigdocumentstypes.CheckingAccountFlow = {0} THEN( -1 ) " +
                        " * " +
                        "                 sum( tabx.Total ) " +
                        "             ELSE 0.0000 " +
                        "         END AS Total " +
                        "   FROM ( " +
                        "      SELECT documentsbodys.DocumentTypeId, " +
                        "            documentsbodys.Serieid, " +
                        "            documentsbodys.Number, " +
                        "            documentsbodys.Taxid, " +
                        "            documentsbodys.taxvalue, " +
                        "            documentsbodys.currencyid, " +
                        "            documentsbodys.currencyrate, " +
                        "            documentsbodys.TotalNetAmount, " +
                        "            0 AS TotalIncome, " +
                        "            documentsbodys.TotalTaxAmount, " +
                        "            0 AS TotalTaxes, " +
                        "            documentsbodys.totalAmount AS Total, " +
                        "            0 AS netamount " +
                        "       FROM documentsbodys " +
                        "      WHERE documentsbodys.number = <<NUMBER>> " +
                        "             AND " +
                        "            documentsbodys.serieid = <<SERIEID>> " +
                        "             AND " +
                        "            documentsbodys.documenttypeid = <<DOCUMENTTYPEID>> " +
                        "     UNION ALL " +
                        "     SELECT receiptsbodys.Documenttypeid, " +
                        "            receiptsbodys.serieid, " +
                        "            receiptsbodys.number, " +
                        "            receiptstaxdetails.taxid, " +
                        "            receiptstaxdetails.taxvalue, " +
                        "            receiptstaxdetails.currencyid, " +
                        "            receiptstaxdetails.currencyrate, " +
                        "            0 AS TotalNetamount, " +
                        "            receiptstaxdetails.TotalIncome, " +
                        "            0 AS TotalTaxAmount, " +
                        "            receiptstaxdetails.TotalTaxes, " +
                        "            0 AS total, " +
                        "            receiptstaxdetails.netamount " +
                        "       FROM receiptstaxdetails " +
                        "            LEFT JOIN receiptsbodys " +
                        "                   ON receiptsbodys.id = receiptstaxdetails.idbody " +
                        "            LEFT JOIN receiptsheaders " +
                        "                   ON receiptsheaders.id = receiptsbodys.idheader " +
                        "      WHERE receiptsbodys.number = <<NUMBER>> " +
                        "             AND " +
                        "            receiptsbodys.serieid = <<SERIEID>> " +
                        "             AND " +
                        "            receiptsbodys.documenttypeid = <<DOCUMENTTYPEID>> " +
                        "             AND " +
                        "            ifnull( receiptsheaders.deleted, 0 ) = 0 " +
                        "  )  " +
                        "  AS tabx " +
                        "        LEFT JOIN xconfigdocumentstypes " +
                        "               ON xconfigdocumentstypes.id = tabx.DocumentTypeId " +
                        "  GROUP BY tabx.taxid; " +
            " ";

            // string.Format fills every {0} with the flow value, so any literal brace later added
            // to the SQL must be doubled or Format throws. Example: one tax has document lines of
            // net 100, tax 23 and total 123, and one receipt of income 50, taxes 11.5 and net
            // 61.5. A different flow gives TotalIncome 50, TotalTaxes 11.5, DueValue 61.5 and
            // Total 123. An equal flow gives -50, -11.5, -61.5 and -123. A document type with no
            // config row has a null flow, so both WHEN tests fail and every value is 0.
            sqlCommand = string.Format(sqlCommand, ReceiptCheckingAccountFlow.ToString());

            // Each placeholder appears in both halves of the union, and Replace swaps every
            // occurrence. The document lines and its receipts are therefore filtered by the same
            // number, series and type.
            sqlCommand = sqlCommand.Replace("<<NUMBER>>", number.ToString());
            sqlCommand = sqlCommand.Replace("<<SERIEID>>", serieId.ToString());
            sqlCommand = sqlCommand.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());

            // Returns one row per tax id found in the document or its receipts. A document with no
            // body lines and no matching receipts yields no rows. A tax that appears only on
            // receipts gets negative remainders, because its document sums are zero.
            return Db.CurrentDatabase.GetDataTable(sqlCommand);
        }

        // Devuelve los impuestos y valores pendientes de un documento como una lista de ReceiptTaxDetailBE
        public List<ReceiptTaxDetailBE> GetDocumentTaxPreviousDetailsList(int number, int serieId, 
            int documentTypeId, int ReceiptCheckingAccountFlow)
        {
            // Takes the same four arguments as the query, and the flow value sets the sign of
            // every amount mapped below.
            DataTable TempDataTable = GetDocumentTaxPreviousDetailsDataTable(number, serieId, documentTypeId,
                ReceiptCheckingAccountFlow);
            List<ReceiptTaxDetailBE> TempDocumentTaxPreviousDetailsList = new List<ReceiptTaxDetailBE>();

            //Completo la lista obtenida
            if (TempDataTable != null)
            {
                // A null table leaves the list empty rather than null, so callers can loop over
                // the result without a null check.
                foreach (DataRow row in TempDataTable.Rows)
                {
                    ReceiptTaxDetailBE NewReceiptTaxDetailBE = new ReceiptTaxDetailBE();
                    // Each column is copied only when it is not DBNull; a null leaves that
                    // property as the new entity set it. Values pass through ToString before
                    // conversion, and Convert.ToInt32 throws if the text is not an integer.
                    if (!row.IsNull("CurrencyId"))
                    {
                        NewReceiptTaxDetailBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                    }
                    if (!row.IsNull("CurrencyRate"))
                    {
                        NewReceiptTaxDetailBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                    }
                    if (!row.IsNull("TaxId"))
                    {
                        NewReceiptTaxDetailBE.TaxId = Convert.ToInt32(row["TaxId"].ToString());
                    }
                    if (!row.IsNull("TaxValue"))
                    {
                        NewReceiptTaxDetailBE.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());
                    }
                    // The four amounts below are the signed per-tax figures from the query. Total
                    // is the document total alone, while TotalIncome, TotalTaxes and DueValue are
                    // what remains after the receipts.
                    if (!row.IsNull("Total"))
                    {
                        NewReceiptTaxDetailBE.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                    }
                    if (!row.IsNull("TotalIncome"))
                    {
                        NewReceiptTaxDetailBE.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                    }
                    if (!row.IsNull("TotalTaxes"))
                    {
                        NewReceiptTaxDetailBE.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                    }
                    if (!row.IsNull("DueValue"))
                    {
                        NewReceiptTaxDetailBE.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString());
                    }
                    // Adds one entity per row, in the order the table returns them. No entity id
                    // or body link is set here.
                    TempDocumentTaxPreviousDetailsList.Add(NewReceiptTaxDetailBE);
                }
            }

            return TempDocumentTaxPreviousDetailsList;
        }
        #endregion Public Methods
    }
}
