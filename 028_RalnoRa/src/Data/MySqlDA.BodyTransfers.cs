/*
 * Moves, rolls back and corrects document body lines stored in MySQL tables, as part of the
 * partial data-access class. AdjustMatchDocumentBody absorbs per-tax rounding differences into one
 * matching body line, and falls back to stepping by the currency's smallest unit when the whole
 * difference cannot be placed. RollBackDocumentsBodys copies a document's lines to another table
 * and deletes them from the source, or only deletes them. The two Move methods shift lines between
 * TmpDocumentsTables, a per-terminal TmpDocumentsBodys table and DocumentsBodysOpen.
 * GetMenuComposition reads lines by SortLevel into DocumentBodyBE objects. The copying methods
 * build their column list from GetTableColumns without Id and run SQL through Db.CurrentDatabase;
 * failures are logged and then rethrown, swallowed or turned into a null result depending on the
 * method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Npgsql;


namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region  Methods AdjustMatchDocumentBody
        /// <summary>
        /// For each tax with a nonzero net or total rounding difference, subtracts that difference
        /// from one body line of the given document and tax, recomputing the derived amount
        /// columns. If no line can take the whole difference, it retries one smallest currency unit
        /// at a time. In that case it reduces NetRoundValue and TotalRoundValue on the caller's
        /// TaxValue objects. The method has no try block, so database errors reach the caller;
        /// otherwise the result is always true.
        /// </summary>
        public bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
        {
            foreach (TaxValue taxValue in taxValueList)
            {
                // Taxes with nothing to correct produce no SQL at all.
                if (Math.Abs(taxValue.NetRoundValue) > 0 || Math.Abs(taxValue.TotalRoundValue) > 0)
                {
                    MySqlParameter[] p = new MySqlParameter[6];

                    // MySQL applies single-table SET assignments left to right using values
                    // already updated, so TotalTaxAmount and TaxAmount see the new totals, while
                    // TotalDiscounts still sees the old HeaderDiscountAmount. Example: Total
                    // 10.00, TotalAmount 9.50, HeaderDiscountAmount 0.50, TotalDiscounts 0.50 and
                    // a total difference of 0.01 give TotalAmount 9.49, TotalDiscounts (0.50 -
                    // 0.50) + (10.00 - 9.49) = 0.51 and HeaderDiscountAmount 0.51. The WHERE
                    // guards keep the resulting net and total above zero with net not above total,
                    // skip ItemKeyId '9017', and LIMIT 1 changes at most one line.
                    string sql = " UPDATE <<TABLENAME>>  "
                                 + "SET TotalAmount = TotalAmount -(@p_totalAmount),     "
                                 + "TotalNetAmount = TotalNetAmount -(@p_totalNetamount),     "
                                 + "TotalTaxAmount = TotalAmount - TotalNetAmount,     "
                                 + "TaxAmount = TotalTaxAmount - SecondTaxAmount,     "
                                 + "TotalDiscounts = (TotalDiscounts - HeaderDiscountAmount) + (Total - TotalAmount),     "
                                 + "HeaderDiscountAmount = Total - TotalAmount  "
                                 + "WHERE    DocumentTypeId = @p_documentTypeId "
                                 + "   and SerieId = @p_serieId  "
                                 + "	and Number = @p_number  "
                                 + "	and TaxId = @p_taxId  "
                                 + "	and TotalNetAmount - (@p_totalNetamount) > 0  "
                                 + "	and TotalAmount - (@p_totalAmount) > 0  "
                                 + "   and TotalNetAmount - (@p_totalNetamount) <= TotalAmount - (@p_totalAmount)   "
                                 + "   and ItemKeyId <> '9017' LIMIT 1; ";

                    // A table name cannot be a bound parameter, so it is spliced into the text;
                    // the caller decides which body table is adjusted.
                    sql = sql.Replace("<<TABLENAME>>", tableName);

                    p[0] = new MySqlParameter("@p_documentTypeId", header.DocumentTypeId);
                    p[1] = new MySqlParameter("@p_serieId", header.SerieId);
                    p[2] = new MySqlParameter("@p_number", header.Number);
                    p[3] = new MySqlParameter("@p_taxId", taxValue.Id);
                    p[4] = new MySqlParameter("@p_totalNetamount", taxValue.NetRoundValue);
                    p[5] = new MySqlParameter("@p_totalAmount", taxValue.TotalRoundValue);

                    // The result is compared with zero as the count of updated lines. Zero means
                    // no line of this tax met the guards for the full difference.
                    int result = Db.CurrentDatabase.ExecuteCommand(sql, p);

                    if (result == 0)
                    {
                        // Smallest unit of the document currency, 10 to the power of minus
                        // DecimalPlaces; for example 2 decimal places give 0.01.
                        decimal minvalue = (decimal)Math.Pow(10, (-1 * header.OriginalCurrency.DecimalPlaces));

                        // Each step carries the sign of its remaining difference, so -0.03 is
                        // worked off in steps of -0.01.
                        decimal minvaluenet = taxValue.NetRoundValue > 0 ? 1 * minvalue : -1 * minvalue;
                        decimal minvaluetotal = taxValue.TotalRoundValue > 0 ? 1 * minvalue : -1 * minvalue;

                        bool exec = false;
                        if (Math.Abs(taxValue.NetRoundValue) > 0 || Math.Abs(taxValue.TotalRoundValue) > 0)
                        {
                            exec = true;
                        }

                        // Each pass sends one unit for every side that still has a difference and
                        // reduces the remaining amount before the update runs. Example: net 0.02
                        // and total 0.03 send (0.01, 0.01), then (0.01, 0.01), then (0, 0.01), and
                        // stop when both reach zero.
                        while (exec)
                        {
                            if (Math.Abs(taxValue.NetRoundValue) > 0)
                            {
                                p[4] = new MySqlParameter("@p_totalNetamount", minvaluenet);
                                taxValue.NetRoundValue -= minvaluenet;
                            }
                            else
                            {
                                // Once the net side is used up it is sent as decimal zero, so that
                                // column stays unchanged while the total keeps stepping.
                                p[4] = new MySqlParameter("@p_totalNetamount", DbType.Decimal);
                                p[4].Value = 0m;
                            }

                            if (Math.Abs(taxValue.TotalRoundValue) > 0)
                            {
                                p[5] = new MySqlParameter("@p_totalAmount", minvaluetotal);
                                taxValue.TotalRoundValue -= minvaluetotal;
                            }
                            else
                            {
                                // Same as the net side: an exhausted total is sent as zero so only
                                // the net difference moves.
                                p[5] = new MySqlParameter("@p_totalAmount", DbType.Decimal);
                                p[5].Value = 0m;
                            }

                            // Without ORDER BY, each step may land on any line that passes the
                            // guards, so successive units can be spread over different lines.
                            result = Db.CurrentDatabase.ExecuteCommand(sql, p);

                            // Stops when both differences are used up or when no line accepts the
                            // current step; anything left stays on the TaxValue.
                            if ((Math.Abs(taxValue.NetRoundValue) <= 0
                                 && Math.Abs(taxValue.TotalRoundValue) <= 0)
                                || result <= 0)
                            {
                                exec = false;
                                break;
                            }
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region Methods RollBackDocumentsBodys
        /// <summary>
        /// Identifies a document's lines by type, series, number and Guid. If toTableName is given,
        /// it copies those lines there and then deletes them from fromTableName. If toTableName is
        /// empty, it only deletes them. Returns whether ExecuteCommand reported more than zero
        /// rows. Errors are logged and rethrown.
        /// </summary>
        public bool RollBackDocumentsBodys(string fromTableName, DocumentHeaderBE doc, string toTableName)
        {
            try
            {
                // Columns come from the source table, and the same list is used on both sides of
                // the INSERT, so the target table must have every one of them.
                List<string> cols = GetTableColumns(fromTableName);
                string colsStr = string.Empty;
                // Joins the names with commas and leaves out Id, so the inserted lines take new Id
                // values in the target. Example: Id, A, B gives "A,B".
                for (int i = 0; i < cols.Count; i++)
                {
                    if (cols[i] != "Id")
                    {
                        colsStr += cols[i];
                        if (i < cols.Count - 1)
                        {
                            colsStr += ",";
                        }
                    }
                }
                // Both statements go in one command, and the INSERT comes first so the lines are
                // copied before the DELETE removes them.
                string sql = "INSERT INTO <<TOTABLENAME>> ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;" +
                             "DELETE FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;";


                // Se o parametro que recebe a tabela de retorno é vazio, é eliminada a informação na tabela de origem
                if (string.IsNullOrEmpty(toTableName))
                {
                    sql = "DELETE FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;";
                }

                // Placeholders are plain text substitutions; in the delete-only text there is no
                // column or target placeholder to fill.
                sql = sql.Replace("<<BODYFILDS>>", colsStr);
                sql = sql.Replace("<<TOTABLENAME>>", toTableName);
                sql = sql.Replace("<<FROMTABLENAME>>", fromTableName);

                MySqlParameter[] p = new MySqlParameter[4];
                p[0] = new MySqlParameter("@p_documentTypeId", doc.DocumentTypeId);
                p[1] = new MySqlParameter("@p_serieId", doc.SerieId);
                p[2] = new MySqlParameter("@p_number", doc.Number);
                // The Guid is matched by its string form, the standard hyphenated 36-character
                // text that Guid.ToString produces.
                p[3] = new MySqlParameter("@p_documentGuid", doc.Guid.ToString());

                // For the two-statement text, the count is whatever ExecuteCommand reports for the
                // whole batch.
                return Db.CurrentDatabase.ExecuteCommand(sql, p) > 0;
            }
            catch (Exception er)
            {
                Log.Write(er);
                // Rethrown after logging, so unlike the Move methods the caller does see the
                // failure.
                throw er;
            }
        }
        #endregion

        #region Methods MoveTablesTmp
        /// <summary>
        /// Copies the lines present in TmpDocumentsTables at the start of the call into
        /// DocumentsBodysOpen and then deletes those lines from TmpDocumentsTables. Errors are
        /// logged and not raised, so the caller cannot tell if the move failed.
        /// </summary>
        public void MoveToDocumentsBodysOpen()
        {
            try
            {
                string dataTable = "TmpDocumentsBodys";

                // The column list comes from TmpDocumentsBodys with the terminal number from
                // IniFile appended, for example TmpDocumentsBodys3. Those columns are selected
                // from TmpDocumentsTables and inserted into DocumentsBodysOpen, so all three
                // tables must share them.
                List<string> cols = GetTableColumns(dataTable + IniFile.Terminal);
                string colsStr = string.Empty;
                for (int i = 0; i < cols.Count; i++)
                {
                    if (cols[i] != "Id")
                    {
                        colsStr += cols[i];
                        if (i < cols.Count - 1)
                        {
                            colsStr += ",";
                        }
                    }
                }

                // Taking MAX(Id) first bounds both statements by the same snapshot, so lines added
                // between the insert and the delete are neither copied nor deleted and are left
                // for a later call.
                DataTable maxData = Db.CurrentDatabase.GetDataTable("SELECT MAX(Id) FROM TmpDocumentsTables;");
                // An empty table yields one row holding NULL, which ends the call without running
                // either statement.
                if (maxData == null || maxData.Rows.Count == 0 || maxData.Rows[0].IsNull(0))
                {
                    return;
                }
                long maxId = Convert.ToInt64(maxData.Rows[0][0]);

                string sql = "INSERT INTO DocumentsBodysOpen ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM TmpDocumentsTables WHERE Id <= @p_maxId;";

                sql = sql.Replace("<<BODYFILDS>>", colsStr);

                // The bound is passed as a parameter, and the same value goes to the delete below
                // so exactly the copied range is removed.
                Db.CurrentDatabase.ExecuteCommand(sql, new MySqlParameter("@p_maxId", maxId));

                string delSql = "DELETE FROM TmpDocumentsTables WHERE Id <= @p_maxId;";

                Db.CurrentDatabase.ExecuteCommand(delSql, new MySqlParameter("@p_maxId", maxId));
            }
            catch (Exception er)
            {
                Log.Write(er);
            }
        }

        /// <summary>
        /// Moves every TmpDocumentsTables line whose SaleZoneAreaObjectId equals terminal into the
        /// table TmpDocumentsBodys followed by that number, then deletes those lines. The number
        /// serves both as table suffix and as filter value, and errors are only logged.
        /// </summary>
        public void MoveFromTablesToTmp(int terminal)
        {
            try
            {
                //mover para tabela de documentos do Terminal
                List<string> cols = GetTableColumns("TmpDocumentsBodys" + terminal);
                // Same Id-free comma list as the other copy methods, read from the per-terminal
                // target table.
                string colsStr = string.Empty;
                for (int i = 0; i < cols.Count; i++)
                {
                    if (cols[i] != "Id")
                    {
                        colsStr += cols[i];
                        if (i < cols.Count - 1)
                        {
                            colsStr += ",";
                        }
                    }
                }

                // Built by concatenation; for terminal 5 this reads INSERT INTO TmpDocumentsBodys5
                // ( cols ) SELECT cols FROM TmpDocumentsTables Where SaleZoneAreaObjectId = 5;
                // before the column placeholder is filled.
                string sql = "INSERT INTO TmpDocumentsBodys" +
                terminal + "  ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM TmpDocumentsTables Where SaleZoneAreaObjectId = " +
                terminal + ";";

                sql = sql.Replace("<<BODYFILDS>>", colsStr);

                Db.CurrentDatabase.ExecuteCommand(sql);

                //eliminar da tabela de Documentos
                string delSql = "DELETE FROM TmpDocumentsTables Where SaleZoneAreaObjectId = "+ terminal +";";
                // The delete repeats the insert's filter rather than an Id bound, so the filter is
                // evaluated again when it runs.
                Db.CurrentDatabase.ExecuteCommand(delSql);
            }
            catch (Exception er)
            {
                Log.Write(er);
            }
        }
        #endregion

        #region Methods GetMenuComposition

        /// <summary>
        /// Returns one DocumentBodyBE for each row of dataTable whose SortLevel equals menuId and
        /// whose ItemType is not 4. A null DataTable gives an empty list. Any exception is logged
        /// and gives null, so callers must handle both empty and null.
        /// </summary>
        public List<DocumentBodyBE> GetMenuComposition(string dataTable, int menuId)
        {
            try
            {
                // The table name and menuId are concatenated into the text. Every column read
                // below must exist in that table, because indexing a DataRow by a missing column
                // name throws, and that ends in the null result.
                string sql = "SELECT * FROM " + dataTable + " WHERE SortLevel = " + menuId + " and ItemType <> 4;";
                DataTable data = Db.CurrentDatabase.GetDataTable(sql);
                var result = new List<DocumentBodyBE>();
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        DocumentBodyBE body = new DocumentBodyBE();
                        DataRow row = data.Rows[i];

                        // Id is read without a NULL check, so every matching row must have one.
                        body.Id = Convert.ToInt32(row["Id"]);
                        // From here each column is copied only when it is not NULL, so a NULL
                        // leaves the DocumentBodyBE property at its default. Integers are parsed
                        // from the value's string form.
                        if (!row.IsNull("Session"))
                        {
                            body.Session = Convert.ToInt32(row["Session"].ToString());
                        }
                        if (!row.IsNull("Shift"))
                        {
                            body.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }

                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            body.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }

                        if (!row.IsNull("DocumentTypeId"))
                        {
                            body.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }
                        if (!row.IsNull("SerieId"))
                        {
                            body.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if (!row.IsNull("Number"))
                        {
                            body.Number = Convert.ToInt32(row["Number"].ToString());
                        }

                        if (!row.IsNull("SessionDate"))
                        {
                            // Dates go through their string form and Convert.ToDateTime, which
                            // parses with the current culture.
                            body.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString());
                        }

                        if (!row.IsNull("CreationUserId"))
                        {
                            body.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }

                        if (!row.IsNull("CloseUserId"))
                        {
                            body.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }

                        if (!row.IsNull("SortNumber"))
                        {
                            body.SortNumber = Convert.ToInt32(row["SortNumber"].ToString());
                        }

                        if (!row.IsNull("SortLevel"))
                        {
                            body.SortLevel = Convert.ToInt32(row["SortLevel"].ToString());
                        }

                        if (!row.IsNull("EntityKeyId"))
                        {
                            // EntityKeyId and ItemKeyId are kept as text, not converted to
                            // numbers.
                            body.EntityKeyId = (row["EntityKeyId"].ToString());
                        }

                        if (!row.IsNull("ItemKeyId"))
                        {
                            body.ItemKeyId = row["ItemKeyId"].ToString();
                        }


                        if (!row.IsNull("ItemGroupId"))
                        {
                            body.ItemGroupId = Convert.ToInt32(row["ItemGroupId"].ToString());
                        }

                        if (!row.IsNull("ItemDescription"))
                        {
                            body.ItemDescription = row["ItemDescription"].ToString();
                        }

                        if (!row.IsNull("ItemType"))
                        {
                            body.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                        }

                        if (!row.IsNull("Quantity"))
                        {
                            // Decimal columns are converted through StringUtils.StringToDecimal
                            // from the value's string form rather than cast directly.
                            body.Quantity = StringUtils.StringToDecimal(row["Quantity"].ToString());
                        }

                        if (!row.IsNull("RetailPrice"))
                        {
                            body.RetailPrice = StringUtils.StringToDecimal(row["RetailPrice"].ToString());
                        }

                        if (!row.IsNull("TaxId"))
                        {
                            body.TaxId = Convert.ToInt32(row["TaxId"].ToString());
                        }

                        if (!row.IsNull("TaxValue"))
                        {
                            body.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());
                        }

                        if (!row.IsNull("Discount"))
                        {
                            body.Discount = row["Discount"].ToString();
                        }

                        if (!row.IsNull("DiscountValue"))
                        {
                            body.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }

                        if (!row.IsNull("TotalIncome"))
                        {
                            body.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                        }

                        if (!row.IsNull("TotalTaxes"))
                        {
                            body.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                        }

                        if (!row.IsNull("TotalDiscounts"))
                        {
                            body.TotalDiscounts = StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
                        }

                        if (!row.IsNull("Total"))
                        {
                            body.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        }

                        if (!row.IsNull("PaymentType"))
                        {
                            body.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }

                        if (!row.IsNull("Deleted"))
                        {
                            // Deleted is passed to DbUtil.GetBoolean as the raw column value, not
                            // as a string.
                            body.Deleted = DbUtil.GetBoolean(row["Deleted"]);
                        }

                        if (!row.IsNull("OrderNumber"))
                        {
                            body.OrderNumber = Convert.ToInt32(row["OrderNumber"].ToString());
                        }

                        if (!row.IsNull("CreationDate"))
                        {
                            body.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }

                        if (!row.IsNull("CloseDate"))
                        {
                            // The column CloseDate fills the property named ClosedDate.
                            body.ClosedDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }

                        if (!row.IsNull("DeletedDate"))
                        {
                            body.DeletedDate = Convert.ToDateTime(row["DeletedDate"].ToString());
                        }

                        if (!row.IsNull("Terminal"))
                        {
                            body.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }

                        if (!row.IsNull("NumDocCX"))
                        {
                            body.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }

                        if (!row.IsNull("Bar"))
                        {
                            body.Bar = Convert.ToInt32(row["Bar"].ToString());
                        }

                        if (!row.IsNull("IdShop"))
                        {
                            body.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }

                        if (!row.IsNull("ReasonsCancellation"))
                        {
                            body.ReasonsCancellation = Convert.ToInt32(row["ReasonsCancellation"].ToString());
                        }

                        if (!row.IsNull("Observation"))
                        {
                            body.Observation = row["Observation"].ToString();
                        }

                        // The stored text maps "2" to Automatic and "1" to Manual; any other
                        // non-NULL text, including "0", maps to None. A NULL value leaves the
                        // default.
                        if (!row.IsNull("IsOffer"))
                        {
                            string value = row["IsOffer"].ToString();
                            if (value == "2")
                            {
                                body.IsOffer = OfferMethod.Automatic;
                            }
                            else if (value == "1")
                            {
                                body.IsOffer = OfferMethod.Manual;
                            }
                            else
                            {
                                body.IsOffer = OfferMethod.None;
                            }
                        }

                        if (!row.IsNull("SortKey"))
                        {
                            body.SortKey = Convert.ToInt32(row["SortKey"].ToString());
                        }

                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            body.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }

                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            body.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }
                        if (!row.IsNull("CurrencyId"))
                        {
                            body.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }

                        if (!row.IsNull("CurrencyRate"))
                        {
                            body.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }

                        if (!row.IsNull("PaymentDivisionDiscount"))
                        {
                            body.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        }

                        if (!row.IsNull("ServiceTaxValue"))
                        {
                            body.ServiceTaxValue = StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
                        }
                        if (!row.IsNull("ServiceTaxUserId"))
                        {
                            body.ServiceTaxUserId = Convert.ToInt32(row["ServiceTaxUserId"].ToString());
                        }
                        // Guid columns must be both non-NULL and non-empty to be parsed. Text that
                        // is not a valid Guid throws, which discards the whole result.
                        if (!row.IsNull("DocumentGuid") && !string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
                        {
                            body.DocumentGuid = new Guid(row["DocumentGuid"].ToString());
                        }
                        if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
                        {
                            body.Guid = new Guid(row["Guid"].ToString());
                        }
                        if (!row.IsNull("ParentGuid") && !string.IsNullOrEmpty(row["ParentGuid"].ToString()))
                        {
                            body.ParentGuid = new Guid(row["ParentGuid"].ToString());
                        }
                        if (!row.IsNull("NetPrice"))
                        {
                            body.NetPrice = StringUtils.StringToDecimal(row["NetPrice"].ToString());
                        }

                        if (!row.IsNull("OriginWarehouse"))
                        {
                            body.OriginWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
                        }

                        if (!row.IsNull("DestinationWarehouse"))
                        {
                            body.DestinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent1"))
                        {
                            body.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent2"))
                        {
                            body.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent3"))
                        {
                            body.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        }
                        if (!row.IsNull("TotalNetAmount"))
                        {
                            body.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }

                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            body.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }

                        if (!row.IsNull("TotalAmount"))
                        {
                            body.TotalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                        }
                        // TaxPointDate is the only column that gets a fallback value for NULL: 1
                        // January 1900.
                        if (!row.IsNull("TaxPointDate"))
                        {
                            body.TaxPointDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                        }
                        else
                        {
                            body.TaxPointDate = new DateTime(1900, 1, 1);
                        }

                        if (!row.IsNull("HeaderDiscountAmount"))
                        {
                            body.HeaderDiscountAmount = StringUtils.StringToDecimal(row["HeaderDiscountAmount"].ToString());
                        }

                        if (!row.IsNull("Commission"))
                        {
                            body.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                        }

                        if (!row.IsNull("StockFlow"))
                        {
                            body.StockFlow = Convert.ToInt32(row["StockFlow"].ToString());
                        }

                        if (!row.IsNull("StockBehavior"))
                        {
                            body.StockBehavior = Convert.ToInt32(row["StockBehavior"].ToString());
                        }

                        if (!row.IsNull("LastCostPrice"))
                        {
                            body.LastCostPrice = StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
                        }

                        if (!row.IsNull("AverageCostPrice"))
                        {
                            body.AverageCostPrice = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
                        }

                        if (!row.IsNull("TaxAmount"))
                        {
                            body.TaxAmount = StringUtils.StringToDecimal(row["TaxAmount"].ToString());
                        }

                        if (!row.IsNull("SecondTaxAmount"))
                        {
                            body.SecondTaxAmount = StringUtils.StringToDecimal(row["SecondTaxAmount"].ToString());
                        }

                        if (!row.IsNull("SecondTaxId"))
                        {
                            body.SecondTaxId = Convert.ToInt32(row["SecondTaxId"].ToString());
                        }
                        if (!row.IsNull("SecondTaxValue"))
                        {
                            body.SecondTaxValue = StringUtils.StringToDecimal(row["SecondTaxValue"].ToString());
                        }
                        if (!row.IsNull("Measure1"))
                        {
                            body.Measure1 = StringUtils.StringToDecimal(row["Measure1"].ToString());
                        }

                        if (!row.IsNull("Measure2"))
                        {
                            body.Measure2 = StringUtils.StringToDecimal(row["Measure2"].ToString());
                        }

                        if (!row.IsNull("Measure3"))
                        {
                            body.Measure3 = StringUtils.StringToDecimal(row["Measure3"].ToString());
                        }
                        // Rows are added in the order the DataTable returns them; the query has no
                        // ORDER BY.
                        result.Add(body);
                    }

                    return result;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception er)
            {
                Log.Write(er);
                // A conversion failure on any row discards every row already read, and the caller
                // gets null rather than a partial list.
                return null;
            }
        }

        #endregion
    }

}
