/*
 * Recomputes stored VAT, discount and total figures for sales documents with raw SQL, and offers
 * helpers for payments, reserved consumption items, order-file names, a protection warning and XLS
 * export. FixDocumentsVat first copies header values down to body lines, then rebuilds each line's
 * totals, then sums lines into headers, using MySQL-specific statements or a generic form picked
 * by IniFile.DbType. The reserved-item helpers write a price onto item "9002" or "9016" before
 * ItemsSelectionWT adds that item to a board. Several helpers read or temporarily change shared
 * state in GlobalVars and IniFile. Most helpers log failures and return a fallback value instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Gdk;
using Gtk;

using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Data;
using static RalnoRa.Data.DbContexts;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Web;
using System.Xml.Serialization;
using System.IO;
using Excel;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel;
using System.Security.Principal;
using System.Security.AccessControl;
using GemBox.Spreadsheet;
using RalnoRa.License;

using System.Drawing.Imaging;

namespace XRest
{
    public static partial class Function
    {
        /// <summary>
        /// Restricts the work to one document when documentTypeId is positive (serieId and number
        /// then form its key). Otherwise it covers documents created on or after initialDate.
        /// Statements run one after another, each through its own ExecuteCommand, and later ones
        /// read columns earlier ones wrote.
        /// </summary>
        public static void FixDocumentsVat(DateTime initialDate, int documentTypeId, int serieId, int number)
        {
            // Used only in the date filters; when a document key is given, the date plays no part.
            DateTime curDate = initialDate;

            // Each of the two branches writes its own SQL dialect: MySQL uses UPDATE ... JOIN and
            // order-dependent SET lists, and the other branch uses correlated subqueries and
            // separate statements.
            if (IniFile.DbType == DatabaseType.MySQL)
            {
                try
                {
                    string u = "";
                    string sql = "";
                    // Normalises empty or NULL discount text to '0', because the total formulas
                    // below CAST discount to a decimal. When documentTypeId is positive the
                    // document key is appended to the condition; otherwise the statement ends with
                    // no further filter.
                    u = "update documentsbodys set discount = '0' where ltrim(rtrim(discount)) = '' or discount is null ";
                    if (documentTypeId > 0)
                        u += " and (DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "and SerieId = <<SERIEID>> "
                            + "and Number = <<NUMBER>>);";
                    else
                        u += ";";

                    sql += u;

                    // The same four replacements follow every statement; a placeholder missing
                    // from a statement just leaves that statement unchanged, so <<CURDATE>> does
                    // nothing here.
                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Copies each header's DiscountValue (0 when no header matches) and
                    // EntityKeyId (the body's own value when no header matches) onto its body
                    // lines. The LEFT JOIN keeps bodies without a header in the update.
                    sql = "update documentsbodys "
                        + "left join documentsHeaders on	"
                        + "DocumentsBodys.DocumentTypeid = DocumentsHeaders.DocumentTypeId and "
                        + "DocumentsBodys.SerieId = DocumentsHeaders.SerieId and "
                        + "DocumentsBodys.Number = DocumentsHeaders.Number "
                        + "set "
                        + "DocumentsBodys.DiscountValue = ifnull(DocumentsHeaders.DiscountValue,0), "
                        + "DocumentsBodys.EntityKeyId = ifnull(DocumentsHeaders.EntityKeyId,DocumentsBodys.EntityKeyId) ";
                    u = "";
                    if (documentTypeId > 0)
                        u += " where DocumentsBodys.DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "and DocumentsBodys.SerieId = <<SERIEID>> "
                            + "and DocumentsBodys.Number = <<NUMBER>>;";
                    else
                        u += ";";
                    sql += u;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // MySQL applies single-table SET assignments left to right, so each second
                    // assignment reads the value just written. Example: Quantity 2, RetailPrice
                    // 12.30, tax 23+0, discount '10', DiscountValue 0: gross 24.60, TotalIncome
                    // 24.60/1.23=20.00 then 20.00-2.00=18.00; TotalTaxes 4.60-0.46=4.14;
                    // TotalDiscounts 2.46+(24.60-2.46)*0=2.46; Total 22.14. The header
                    // DiscountValue is applied to gross minus the line discount.
                    sql = "UPDATE   DocumentsBodys SET   TotalIncome = (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue) / 100)),   TotalIncome = TotalIncome - round((TotalIncome * (cast(discount as decimal(18,6))) / 100),2),   TotalTaxes = (Quantity * RetailPrice) - (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue) / 100)),   TotalTaxes = TotalTaxes - (TotalTaxes * (cast(Discount as decimal(18,6)) / 100)),   TotalDiscounts = (Quantity * RetailPrice) * (cast(discount as decimal(18,6)) / 100),   TotalDiscounts = TotalDiscounts + ((Quantity * RetailPrice) - TotalDiscounts) * (ifnull(DiscountValue,0) / 100),   Total = TotalIncome + TotalTaxes ";
                    // Scope: the one document, or body lines whose creation date is on or after
                    // curDate.
                    u = "WHERE ";
                    if (documentTypeId > 0)
                        u += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND SerieId = <<SERIEID>> "
                            + "AND Number = <<NUMBER>>; ";
                    else
                        u += "  DATE(creationdate) >= DATE(<<CURDATE>>); ";
                    sql += u;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Sets each header's three totals to the sums over its body lines, matched on
                    // Number, SerieId and DocumentTypeId. It needs the line totals from the
                    // previous statement. A header with no body lines gets NULL, since SUM over no
                    // rows is NULL.
                    sql = "update DocumentsHeaders "
                        + "    set TotalIncome = ( "
                        + "            select sum(totalIncome) from documentsbodys "
                        + "            where "
                        + "                   DocumentsBodys.Number = DocumentsHeaders.Number and "
                        + "                DocumentsBodys.SerieId = DocumentsHeaders.SerieId and "
                        + "                DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId "
                        + "                ), "
                        + "        TotalTaxes = ( "
                        + "            select sum(totaltaxes) from documentsbodys "
                        + "            where "
                        + "                   DocumentsBodys.Number = DocumentsHeaders.Number and "
                        + "                DocumentsBodys.SerieId = DocumentsHeaders.SerieId and "
                        + "                DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId "
                        + "                ), "
                        + "        TotalDiscounts = ( "
                        + "            select sum(totaldiscounts) from documentsbodys "
                        + "            where "
                        + "                   DocumentsBodys.Number = DocumentsHeaders.Number and "
                        + "                DocumentsBodys.SerieId = DocumentsHeaders.SerieId and "
                        + "                DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId "
                        + "                ) ";
                    u = "WHERE ";
                    if (documentTypeId > 0)
                        u += "  DocumentsHeaders.DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND DocumentsHeaders.SerieId = <<SERIEID>> "
                            + "AND DocumentsHeaders.Number = <<NUMBER>>; ";
                    else
                        u += "  date(DocumentsHeaders.CreationDate) >= date(<<CURDATE>>); ";
                    sql += u;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Canceled body lines are not recomputed, only rounded to six decimals in the
                    // same scope.
                    sql = "update DocBodysCanceled "
                        + "    set "
                        + "        TotalIncome = Round(TotalIncome,6), "
                        + "        TotalTaxes = Round(TotalTaxes,6), "
                        + "        TotalDiscounts = Round(TotalDiscounts,6) ";
                    u = " WHERE ";
                    if (documentTypeId > 0)
                        u += "  DocBodysCanceled.DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND DocBodysCanceled.SerieId = <<SERIEID>> "
                            + "AND DocBodysCanceled.Number = <<NUMBER>>; ";
                    else
                        u += "        date(DocBodysCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    sql += u;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Same six-decimal rounding for canceled headers; the key columns are
                    // unqualified here because only one table is involved.
                    sql = "update DocHeadersCanceled "
                        + "    set "
                        + "        TotalIncome = Round(TotalIncome,6), "
                        + "        TotalTaxes = Round(TotalTaxes,6), "
                        + "        TotalDiscounts = Round(TotalDiscounts,6) ";
                    u = "WHERE ";
                    if (documentTypeId > 0)
                        u += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND SerieId = <<SERIEID>> "
                            + "AND Number = <<NUMBER>>; ";
                    else
                        u += "  date(DocHeadersCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    sql += u;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + curDate.ToString("yyyy-MM-dd") + "'");
                    Db.CurrentDatabase.ExecuteCommand(sql);
                }
                catch (Exception ex)
                {
                    // A failing statement stops the rest, and nothing in this method reverts
                    // statements already run by earlier ExecuteCommand calls.
                    throw ex;
                }
            }
            else
            {
                // Non-MySQL path; it runs the same phases in a different order: header values to
                // lines, line totals, header sums, then canceled lines.
                try
                {
                    // Rounds quantity to six places and pulls DiscountValue (0 if the header lacks
                    // one) and EntityKeyId from the matching header through correlated subqueries.
                    // A body with no header gets a NULL EntityKeyId.
                    string sql = "UPDATE documentsbodys"
                        + "					SET "
                        + "					quantity = round( quantity, 6 ) + 0.000000,"
                        + "					DiscountValue = ifnull((select DiscountValue from DocumentsHeaders "
                        + "						where "
                        + "							DocumentsBodys.Number = DocumentsHeaders.Number and "
                        + "							DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and "
                        + "							DocumentsBodys.SerieId = DocumentsHeaders.SerieId),0),"
                        + "					EntityKeyId = (select EntityKeyId from DocumentsHeaders "
                        + "						where "
                        + "							DocumentsBodys.Number = DocumentsHeaders.Number and "
                        + "							DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and "
                        + "							DocumentsBodys.SerieId = DocumentsHeaders.SerieId)";
                    // The where clause ends with ';', which also ends the statement it is appended
                    // to.
                    string where = " WHERE ";
                    if (documentTypeId > 0)
                    {
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND SerieId = <<SERIEID>> "
                            + "AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        where = where + " date(creationdate) >= date('" + curDate.ToString("yyy-MM-dd") + "');";
                    }
                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());
                    Db.CurrentDatabase.ExecuteCommand(sql + where);

                    // Four statements in one command, each closed by the ';' of the shared where
                    // clause. Order matters: Total needs TotalIncome and TotalTaxes, and the last
                    // statement adds DiscountValue percent of Total onto TotalDiscounts. Example:
                    // 2 x 12.30, discount 10, tax 23: net of discount 22.14, TotalIncome 18.00,
                    // TotalTaxes 18.00*0.23=4.14, Total 22.14, TotalDiscounts 2.46; with
                    // DiscountValue 5 it becomes 2.46+1.107=3.567.
                    sql = "UPDATE DocumentsBodys"
                                + "					   SET TotalIncome =( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + secondtaxvalue) / 100.000 ) ),"
                                + "					       TotalTaxes = ( ( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + secondtaxvalue) / 100.000 ) ))*( (TaxValue + SecondTaxValue) / 100.000 )"
                                + "								<<WHERE>>"
                                + "					"
                                + "					UPDATE DocumentsBodys"
                                + "					   SET Total = round(( TotalIncome + 0.000000 ) +( TotalTaxes + 0.000000 ), 4) + 0.00 "
                                + "					<<WHERE>>"
                                + "					"
                                + "					UPDATE DocumentsBodys"
                                + "					   SET TotalDiscounts = (quantity * retailPrice) * ((cast(discount as decimal(12,6) )/ 100.000))"
                                + "					<<WHERE>>"
                            + "   "
                                + "					UPDATE DocumentsBodys"
                                + "					   SET TotalDiscounts = TotalDiscounts + (Total * (  ( DiscountValue + 0.000 ) / 100.000 ))"
                                + "					<<WHERE>>";
                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                                + "AND SerieId = <<SERIEID>> "
                                + "AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        where = where + " date(creationdate) >= date('" + curDate.ToString("yyy-MM-dd") + "');";
                    }
                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());

                    // All four <<WHERE>> tokens take the same clause, so every step touches the
                    // same rows.
                    sql = sql.Replace("<<WHERE>>", where);
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Header totals are rebuilt from the line totals written above, per document
                    // key; a header without lines gets NULL sums.
                    sql = " UPDATE documentsheaders"
                                + "					   SET totalincome =( "
                                + "					           SELECT sum( totalincome )"
                                + "					             FROM documentsbodys"
                                + "					            WHERE number = documentsheaders.Number "
                                + "					                  AND"
                                + "					                  serieid = documentsheaders.SerieId "
                                + "					                  AND"
                                + "					                  documenttypeid = documentsheaders.DocumentTypeId "
                                + "					       ),"
                                + "					       totaltaxes =( "
                                + "					           SELECT sum( totaltaxes )"
                                + "					             FROM documentsbodys"
                                + "					            WHERE number = documentsheaders.Number "
                                + "					                  AND"
                                + "					                  serieid = documentsheaders.SerieId "
                                + "					                  AND"
                                + "					                  documenttypeid = documentsheaders.DocumentTypeId "
                                + "					       ),"
                                + "						totaldiscounts =( "
                                + "					           SELECT sum( totaldiscounts )"
                                + "					             FROM documentsbodys"
                                + "					            WHERE number = documentsheaders.Number "
                                + "					                  AND"
                                + "					                  serieid = documentsheaders.SerieId "
                                + "					                  AND"
                                + "					                  documenttypeid = documentsheaders.DocumentTypeId) ";
                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                                + "AND SerieId = <<SERIEID>> "
                                + "AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        where = where + " date( DocumentsHeaders.creationdate ) >= date('" + curDate.ToString("yyy-MM-dd") + "'); ";
                    }
                    sql += where;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    Db.CurrentDatabase.ExecuteCommand(sql);

                    // Brings canceled body lines in line with their canceled headers (quantity
                    // rounding, DiscountValue, EntityKeyId). In this branch no totals are
                    // recomputed for canceled documents.
                    sql = "UPDATE docbodysCanceled"
                                + "					   SET quantity = round( quantity, 6 ) + 0.000000,"
                                + "						DiscountValue = ifnull ((select DiscountValue from DocHeadersCanceled "
                                + "						where "
                                + "							docbodysCanceled.Number = DocHeadersCanceled.Number and "
                                + "							docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and "
                                + "							docbodysCanceled.SerieId = DocHeadersCanceled.SerieId),6),"
                                + "						EntityKeyId = (select EntityKeyId from DocHeadersCanceled "
                                + "						where "
                                + "							docbodysCanceled.Number = DocHeadersCanceled.Number and "
                                + "							docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and "
                                + "							docbodysCanceled.SerieId = DocHeadersCanceled.SerieId)"
                                + " <<WHERE>> ";
                    where = " where ";
                    if (documentTypeId > 0)
                    {
                        where += "  DocumentTypeId = <<DOCUMENTTYPEID>> "
                            + "AND SerieId = <<SERIEID>> "
                            + "AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        where = where + " date(creationdate) >= date('" + curDate.ToString("yyy-MM-dd") + "');";
                    }
                    where = where.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    where = where.Replace("<<SERIEID>>", serieId.ToString());
                    where = where.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<WHERE>>", where);
                    Db.CurrentDatabase.ExecuteCommand(sql);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Returns one past the largest EndSerie in GlobalListSeriesDiscount, plus the terminal
        /// number.
        /// </summary>
        public static int GetDiscoTempTable()
        {
            try
            {
                // Example: largest EndSerie 500, Terminal 3 gives 500+1+3=504.
                return (GlobalVars.GlobalListSeriesDiscount.Max(o => o.EndSerie) + (1 + IniFile.Terminal));
            }
            catch (Exception ex)
            {
                // An empty list makes Max throw; that failure and any other are logged and turned
                // into int.MaxValue.
                Log.Write(ex);
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Loads one invoice's payment rows with the matching payment type and currency columns,
        /// ordered by detail Id.
        /// </summary>
        public static DataTable GetPaymentsDataTable(int number, int serieId, int documentTypeId)
        {
            try
            {
                // Values are concatenated straight into the text. "IsChange <> 1" also leaves out
                // rows whose IsChange is NULL, since a comparison with NULL is never true.
                string sql = "SELECT "
                            + "* "
                            + " FROM InvoicePaymentDetails "
                            + " LEFT JOIN XConfigPaymentTypes "
                            + " ON InvoicePaymentDetails.PaymentTypeId = XConfigPaymentTypes.Id "
                            + " LEFT JOIN XConfigcurrency "
                            + " ON InvoicePaymentDetails.CurrencyId = XConfigcurrency.Id "
                            + " WHERE "
                            + "InvoiceNumber = " + number + " AND "
                            + " SerieId = " + serieId + " AND "
                            + " DocumentTypeId = " + documentTypeId + " AND IsChange <> 1 "
                            + " ORDER BY InvoicePaymentDetails.Id;";
                return PrinterOrder.GetDataTable(sql);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // On any failure the error is logged and an empty table returned, so callers can't
                // tell an error from an invoice without payments.
                return new DataTable();
            }
        }

        /// <summary>
        /// Linear search over GlobalListPaymentType; only the first entry with a matching Id is
        /// considered.
        /// </summary>
        public static string GetPaymentMechanism(int paymentTypeId)
        {
            for (int i = 0; i < GlobalVars.GlobalListPaymentType.Count; i++)
            {
                if (paymentTypeId == GlobalVars.GlobalListPaymentType[i].Id)
                {
                    if (!string.IsNullOrEmpty(GlobalVars.GlobalListPaymentType[i].PaymentMechanism))
                    {
                        return GlobalVars.GlobalListPaymentType[i].PaymentMechanism;
                    }
                    // A matching type with an empty or null mechanism falls back to TB.
                    return RalnoRa.Utils.PaymentMechanism.TB.ToString();
                }
            }
            // NA means no payment type had this Id.
            return RalnoRa.Utils.PaymentMechanism.NA.ToString();
        }

        /// <summary>
        /// Removes items of ItemType 8 whose KeyId begins with an underscore. The backslash makes
        /// '_' a literal character instead of the one-character wildcard, and PostgreSQL is told
        /// that backslash is the escape character.
        /// </summary>
        public static void DeleteKitchenMessages(DbUniversal dbContext)
        {
            if (IniFile.DbType == DatabaseType.PostgreSQL)
                dbContext.ExecuteCommand("delete from Items where ItemType = 8 and KeyId like '\\_%' escape '\\';");
            else
                dbContext.ExecuteCommand("delete from Items where ItemType = 8 and KeyId like '\\_%';");
        }

        public static void InsertEntryPriceForConsumption(int boardNumber, int employeeNumber, SeriesDiscountBE serie, bool externalFunction, DbUniversal dbContext)
        {
            SeriesDiscountProvider seriesDiscountProvider = new SeriesDiscountProvider(dbContext);
            // Adds the entry-price line only for a positive EntryPrice that is not marked as
            // consumption, and only when VerifyEntryPrice returns false for this board and the
            // series' PrepaidCards.
            if (serie.EntryPrice > 0 && !serie.EntryPriceAsConsumption && !seriesDiscountProvider.VerifyEntryPrice(boardNumber, serie.PrepaidCards))
                InsertEntryPriceForConsumption(boardNumber, employeeNumber, serie.EntryPrice, externalFunction, dbContext);
        }

        /// <summary>
        /// Insere o preço mínimo de consumo no documento.
        /// </summary>
        public static void InsertMinimumConsumptionPrice(int boardNumber, int employeeNumber, decimal price, bool externalFunction, DbUniversal dbContext)
        {
            // The price must be stored on item "9002" before ITEM_N adds that item to the board.
            SetMinimumConsumptionPrice(dbContext, price);
            ItemsSelectionWT.GetInstance().ITEM_N(boardNumber, employeeNumber, "9002", externalFunction, dbContext);
        }
        /// <summary>
        /// Writes entryPrice onto reserved item "9016", then adds that item to the board through
        /// ITEM_N.
        /// </summary>
        public static void InsertEntryPriceForConsumption(int boardNumber, int employeeNumber, decimal entryPrice, bool externalFunction, DbUniversal dbContext)
        {
            SetEntryPriceForConsumption(dbContext, entryPrice);
            if(externalFunction){
                ItemsSelectionWT.GetInstance().ITEM_N(boardNumber, employeeNumber, "9016", externalFunction, dbContext);
            }
            else{
                // For non-external calls the shared quantity and offer flags are set to 1 and
                // false for the duration of ITEM_N, and the caller's values are put back right
                // after.
                double tmpQuantity = GlobalVars.GlobalQuantity;
                bool tmpOfer = GlobalVars.GlobalItemOffer;
                GlobalVars.GlobalQuantity = 1;
                GlobalVars.GlobalItemOffer = false;
                ItemsSelectionWT.GetInstance().ITEM_N(boardNumber, employeeNumber, "9016", externalFunction, dbContext);
                GlobalVars.GlobalQuantity = tmpQuantity;
                GlobalVars.GlobalItemOffer = tmpOfer;
            }
        }

        public static void SetMinimumConsumptionPrice(DbUniversal dbContext, decimal newPrice)
        {
            // Creates or updates item "9002" with the translated name 2070, the given price and
            // the tax from GetDiscountTaxes.
            XConfigTaxesBE tax0 = new TaxProvider(dbContext).GetDiscountTaxes();
            ItemProvider.CreateOrUpdateReservedItem(dbContext, "9002", Language.Translate(2070), newPrice, tax0);
        }
        public static void SetEntryPriceForConsumption(DbUniversal dbContext, decimal newPrice)
        {
            XConfigTaxesBE tax0 = new TaxProvider(dbContext).GetDiscountTaxes();
            // If "9016" is already loaded, its current Tax1 is kept by passing a tax object
            // holding only that Id; otherwise the discount tax is used.
            if (GlobalVars.GlobalDictionaryItems.ContainsKey("9016"))
            {
                tax0 = new XConfigTaxesBE();
                tax0.Id = GlobalVars.GlobalDictionaryItems["9016"].Tax1;
            }
            ItemProvider.CreateOrUpdateReservedItem(dbContext, "9016", "VALOR DE ENTRADA", newPrice, tax0);
        }

        public static string GetApplicationVersionInfo()
        {
            // With AO electronic invoicing configured, the text shows the environment instead of
            // product and version.
            if (GlobalVars.IsElectronicInvoiceAOConfigured)
            {
                if (!GlobalVars.GlobalAGTSettings.IsBaseUrl)
                {
                    // IsBaseUrl false gives "FE:Homologação", true gives "FE:Produção".
                    return "FE:" + "Homologação";
                }
                else
                {
                    return "FE:" + "Produção";
                }
            }

            // Otherwise: the product name in the configured language, a space, then the
            // application version.
            return RalnoRa.License.Converter.ProductToName(SolroMex.XDProduct, IniFile.Lang, true) + " " + Constant.ApplicationVersion;
        }

        /// <summary>An order's number in an order file name: three digits at least ("007").</summary>
        private static string GetFormatedNumber(int number)
        {
            // Longer numbers keep every digit, and negatives keep their sign in front: -7 gives
            // "-007".
            return number.ToString("000");
        }

        /// <summary>
        /// Example: terminal 2, document 7, board 15, employee 4 gives
        /// "PEDIDO2-007-15-4-&lt;&lt;PRECO&gt;&gt;.xml".
        /// </summary>
        public static string GetXmlOrderName(int terminal, int docNumber, int boardNumber, int employeeNumber)
        {
            string formattedDocNumber = GetFormatedNumber(docNumber);
            // The "<<PRECO>>" token is left in the returned name as-is; this method doesn't fill
            // it.
            return "PEDIDO" + terminal.ToString() + "-" + formattedDocNumber + "-" + boardNumber.ToString() + "-" + employeeNumber.ToString() +  "-<<PRECO>>" + ".xml";
        }

        /// <summary>
        /// Finds the lowest order number from 1 to 100 with no file yet for this terminal in
        /// Constant.PathXml and returns the order name for it, using the current board and
        /// employee. A missing directory makes GetFiles throw, and nothing here catches it.
        /// </summary>
        public static string GetXmlOrderFirstName()
        {
            string xmlName = "";
            DirectoryInfo directory = new DirectoryInfo(Constant.PathXml);
            for (int i = 1; i <= 100; i++)
            {
                string formattedDocNumber = GetFormatedNumber(i);
                // The hyphen after the terminal keeps terminal 2's pattern "PEDIDO2-001*" from
                // matching terminal 21's files.
                string fileNameExpression = "PEDIDO" + IniFile.Terminal.ToString() + "-" + formattedDocNumber + "*";
                FileInfo[] files = directory.GetFiles(fileNameExpression, SearchOption.TopDirectoryOnly);
                xmlName = GetXmlOrderName(IniFile.Terminal, i, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
                if (files.Length == 0)
                {
                    // Adding 100 pushes i past the bound, so the loop ends with the free number's
                    // name in xmlName.
                    i += 100;
                }
                else
                {
                    // The number is taken, so the name is cleared; if all 100 are taken the method
                    // returns an empty string.
                    xmlName = "";
                }
            }
            return xmlName;
        }

        public static void ShowActiveProtectionWarnings(Gtk.Window parentWindow)
        {
            // The OPENSOURCE and FACTURACAO business models never show the warning.
            if (SolroMex.BusinessModel == XDBusinessModels.OPENSOURCE || SolroMex.BusinessModel == XDBusinessModels.FACTURACAO)
            {
                return;
            }

            // Only clients whose ClientCountryCode is 351 get the warning.
            if (SolroMex.ClientCountryCode == 351)
            {
                ActiveProtectionWarningUI activeProtectionObj = null;
                try
                {
                    activeProtectionObj = new ActiveProtectionWarningUI(parentWindow);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

                // Nothing uses the object after construction returns: it is destroyed and disposed
                // straight away. If the constructor threw, the error is already logged and there
                // is nothing to release.
                if (activeProtectionObj != null)
                {
                    activeProtectionObj.Destroy();
                    activeProtectionObj.Dispose();
                }
            }
        }

        /// <summary>
        /// Save a stock in xls version.
        /// </summary>
        /// <typeparam name="T">Type of the stock list.</typeparam>
        /// <param name="fullPath">Full file path for save xls.</param>
        /// <param name="stockList">The stock list.</param>
        /// <returns>TRUE if save with success, otherwise False</returns>
        public static bool SaveXls<T>(string fullPath, List<T> stockList)
        {
            try
            {
                // This catch covers failures in the list-to-table conversion; the DataTable
                // overload handles its own write errors and returns false.
                DataTable dt = Collections.ToDataTable(stockList);

                return SaveXls(fullPath, dt);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Save a datatable in xls version.
        /// </summary>
        /// <param name="fullPath">Full file path for save xls.</param>
        /// <param name="dt">The datatable for saving in xls.</param>
        /// <returns>TRUE if save with success, otherwise False</returns>
        public static bool SaveXls(string fullPath, DataTable dt)
        {
            try
            {
                // Writes a single worksheet named "sheet1" in the older XLS format, with the table
                // starting at cell A1 and the true flag asking for column headers. Any failure is
                // logged and reported as false.
                ExcelFile xFile = new ExcelFile();
                ExcelWorksheet xSheet = xFile.Worksheets.Add("sheet1");
                xSheet.InsertDataTable(dt, "A1", true);
                xFile.SaveXls(fullPath);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
    }
}
