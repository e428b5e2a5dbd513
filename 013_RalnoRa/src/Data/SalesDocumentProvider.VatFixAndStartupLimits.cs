/*
 * Computes the totals of one document line in memory, and runs SQL that recomputes and rounds the
 * stored line and header totals of sales documents. It also reads document data: counts per
 * document type, net sales against a startup limit for the current quarter or per year, recent
 * headers with their signature fields, and the creation dates of neighbouring document numbers.
 * CalculateBody reads the global currency precision and the global header discount percentage.
 * FixDocumentsVat chooses its SQL dialect from IniFile.DbType. In each dialect it first copies
 * header values onto the lines, then recomputes the line totals, then sums the lines into the
 * headers; the sums read what the earlier statements wrote. Most queries are built by replacing
 * placeholder tokens with integer text, and the rest pass DbParameters.
 */
using Dapper;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {

        #region CalculateBody
        /// <summary>
        /// Fills the derived amounts of one line from Quantity, RetailPrice, Discount, the two tax
        /// rates and the global header discount. Example with 2 decimal places, Quantity 2,
        /// RetailPrice 10, Discount "10", TaxValue 23, SecondTaxValue 0 and header discount 5:
        /// Total 18.00, item discount 2.00, TotalAmount 17.10, TotalNetAmount 13.90, TotalTaxAmount
        /// 3.20, TaxAmount 3.20, SecondTaxAmount 0, HeaderDiscountAmount 0.90, TotalDiscounts 2.90.
        /// </summary>
        public void CalculateBody(DocumentBodyBE body)
        {
            // A null line is ignored and nothing is thrown.
            if (body == null)
                return;
            // Lines with this item key are returned with all their amounts unchanged.
            if (body.ItemKeyId == "9017")
                return;

            decimal itemDiscount;

            // An empty or null Discount counts as 0 percent. Otherwise a comma becomes a dot
            // before parsing, so "12,5" and "12.5" reach TryGetDecimal in the same form. The
            // boolean result is not checked, so itemDiscount is whatever the out value holds.
            if (string.IsNullOrEmpty(body.Discount))
                itemDiscount = 0;
            else
                StringUtils.TryGetDecimal(body.Discount.Replace(",", "."), out itemDiscount);

            // Gross line value after the line discount, rounded to the currency's DecimalPlaces
            // with midpoints rounded away from zero (2.345 becomes 2.35).
            decimal grossTotal = Math.Round((body.Quantity * body.RetailPrice) - ((body.Quantity * body.RetailPrice) * (itemDiscount / 100)),
                GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            // The discount is taken as the rounded undiscounted value minus the rounded gross, so
            // grossTotal plus itemTotalDiscount always equals the rounded Quantity * RetailPrice.
            decimal itemTotalDiscount = Math.Round(body.Quantity * body.RetailPrice, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) - grossTotal;

            body.Total = grossTotal;
            body.DiscountPercent1 = itemDiscount;

            // The unit net price removes both tax rates combined and uses DecimalItemPlaces, the
            // unit-price precision, rather than the total precision. With price 10 and 23% it is
            // 10 / 1.23 = 8.13 at 2 places.
            body.NetPrice = Math.Round(body.RetailPrice / (1 + (body.TaxValue + body.SecondTaxValue) / 100),
                GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);

            // Income and taxes are kept at 8 decimals, before the header discount, so their sum
            // stays within rounding of Total (18 gives 14.63414634 + 3.36585366).
            body.TotalIncome = Math.Round(body.Total / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01M)), 8);
            body.TotalTaxes = Math.Round(body.Total / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01M)) * ((body.TaxValue + body.SecondTaxValue) * 0.01M), 8);

            //Header Discount
            body.TotalAmount = Math.Round(body.Total - (body.Total * (GlobalVars.GlobalDiscountPercentage / 100)),
                GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            //NET
            body.TotalNetAmount = Math.Round(body.TotalAmount / (1 + ((body.TaxValue + body.SecondTaxValue) * 0.01M)),
                GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            //TAXES
            body.TotalTaxAmount = body.TotalAmount - body.TotalNetAmount;

            // Only the first tax rate is removed here. The second tax gets what is left of
            // TotalTaxAmount, taken as an absolute value so it is never negative.
            body.TaxAmount = Math.Round(body.TotalAmount - (body.TotalAmount / (1 + body.TaxValue * 0.01M)), GlobalVars.GlobalActualCurrency
                .DecimalPlaces, MidpointRounding.AwayFromZero);

            body.SecondTaxAmount = Math.Abs(body.TotalTaxAmount - body.TaxAmount);

            //DISCOUNTS
            body.HeaderDiscountAmount = body.Total - body.TotalAmount;

            // Combines both discount kinds in currency units: the line discount from the item
            // percentage and the share removed by the header percentage.
            body.TotalDiscounts = itemTotalDiscount + body.HeaderDiscountAmount;
        }
        #endregion

        #region CountDocumentTypes
        /// <summary>
        /// Counts the documents of one type across the live, canceled, sub and manual header tables
        /// by summing four counts. It returns -1 only when the query yields no row.
        /// </summary>
        public int CountDocumentTypes(int documentTypeId)
        {
            const string query = @"
				select
				    sum(Contagem) as Contagem
				    from 
				    (
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeaders
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersCanceled
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeadersSub
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersManual
							where DocumentTypeId = <<TYPE>>
				    ) as TableX; ";

            // The type id is inserted as integer text in all four places where the token appears.
            string sql = query.Replace("<<TYPE>>", documentTypeId.ToString());

            DataRow row = _currentDb.GetDataRow(sql);
            // The first column holds the summed count. It is converted through its string form.
            if (row != null)
                return Convert.ToInt32(row[0].ToString());

            return -1;
        }
        #endregion

        #region FixDocumentsVat
        /// <summary>
        /// When documentTypeId &gt; 0, each statement is limited to the one document given by type,
        /// serie and number. Otherwise most statements cover documents created on or after
        /// initialDate. In the MySQL path the first two statements then cover every line. Each
        /// branch runs its statements in sequence, with no transaction in this code.
        /// </summary>
        public void FixDocumentsVat(DateTime initialDate, int documentTypeId, int serieId, int number)
        {

            // Only the date part is used, formatted into the <<CURDATE>> token or inlined in the
            // date filters.
            DateTime date = initialDate;

            #region MySQL
            // The MySQL path uses UPDATE with JOIN and depends on MySQL evaluating single-table
            // SET assignments from left to right, so a later assignment reads the value an earlier
            // one just wrote.
            if (IniFile.DbType == DbTypes.MySql)
            {
                #region normaliza Lines

                try
                {
                    string whereClause = "";
                    string sql = "";

                    // Blank or null discounts become '0' so that the later cast(discount as
                    // decimal) gives 0 instead of failing or giving NULL.
                    sql = "update documentsbodys set discount = '0' where ltrim(rtrim(discount)) = '' or discount is null ";
                    if (documentTypeId > 0)
                    {
                        whereClause += " and (DocumentTypeId = <<DOCUMENTTYPEID>> and SerieId = <<SERIEID>> and Number = <<NUMBER>>);";
                    }
                    else
                    {
                        whereClause += ";";
                    }
                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");


                    _currentDb.ExecuteCommand(sql);

                    // Copies the header's DiscountValue onto each line, or 0 when there is no
                    // header, and also the header's EntityKeyId. The left join keeps lines without
                    // a header, and those keep their own EntityKeyId.
                    sql = @"update documentsbodys
										left join documentsHeaders on	
											DocumentsBodys.DocumentTypeid = DocumentsHeaders.DocumentTypeId and
											DocumentsBodys.SerieId = DocumentsHeaders.SerieId and
											DocumentsBodys.Number = DocumentsHeaders.Number
										set
											DocumentsBodys.DiscountValue = ifnull(DocumentsHeaders.DiscountValue,0),
											DocumentsBodys.EntityKeyId = ifnull(DocumentsHeaders.EntityKeyId,DocumentsBodys.EntityKeyId) ";

                    whereClause = "";
                    if (documentTypeId > 0)
                    {
                        whereClause += " where DocumentsBodys.DocumentTypeId = <<DOCUMENTTYPEID>> and DocumentsBodys.SerieId = <<SERIEID>> and DocumentsBodys.Number = <<NUMBER>>;";
                    }
                    else
                    {
                        whereClause += ";";
                    }
                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");

                    _currentDb.ExecuteCommand(sql);

                    // Recomputes line totals in steps that read each other: TotalIncome is first
                    // the pre-tax gross and then has the line discount taken off, rounded to 2
                    // places. TotalTaxes is handled the same way. TotalDiscounts adds the header
                    // percentage of what remains after the line discount, and Total is TotalIncome
                    // + TotalTaxes. For Quantity 2, RetailPrice 10, discount 10, tax 23 and
                    // DiscountValue 5, TotalDiscounts is 2 + 18 * 0.05 = 2.9.
                    sql = @"UPDATE   DocumentsBodys SET   TotalIncome = (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue)/ 100)),   TotalIncome = TotalIncome - round((TotalIncome * (cast(discount as decimal(18,6))) / 100),2),   TotalTaxes = (Quantity * RetailPrice) - (Quantity * RetailPrice) / (1 + ((taxvalue + secondtaxvalue)/ 100)),   TotalTaxes = TotalTaxes - (TotalTaxes * (cast(Discount as decimal(18,6)) / 100)),   TotalDiscounts = (Quantity * RetailPrice) * (cast(discount as decimal(18,6)) / 100),   TotalDiscounts = TotalDiscounts + ((Quantity * RetailPrice) - TotalDiscounts) * (ifnull(DiscountValue,0) / 100),   Total = TotalIncome + TotalTaxes ";

                    whereClause = "WHERE ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        // Without a document key, only lines created on or after initialDate are
                        // recomputed.
                        whereClause += @"  DATE(creationdate) >= DATE(<<CURDATE>>); ";
                    }

                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");

                    _currentDb.ExecuteCommand(sql);

                    // Header totals become the sums of their lines, so this must run after the
                    // line recompute above. A header with no lines gets NULL, because SUM over no
                    // rows is NULL.
                    sql = @"update DocumentsHeaders     set TotalIncome = (             select sum(totalIncome) from documentsbodys             where                    DocumentsBodys.Number = DocumentsHeaders.Number and                 DocumentsBodys.SerieId = DocumentsHeaders.SerieId and                 DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId                 ),         TotalTaxes = (             select sum(totaltaxes) from documentsbodys             where                    DocumentsBodys.Number = DocumentsHeaders.Number and                 DocumentsBodys.SerieId = DocumentsHeaders.SerieId and                 DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId                 ),         TotalDiscounts = (             select sum(totaldiscounts) from documentsbodys             where                    DocumentsBodys.Number = DocumentsHeaders.Number and                 DocumentsBodys.SerieId = DocumentsHeaders.SerieId and                 DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId                 ) ";

                    whereClause = "WHERE ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentsHeaders.DocumentTypeId = <<DOCUMENTTYPEID>> AND DocumentsHeaders.SerieId = <<SERIEID>> AND DocumentsHeaders.Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += "  date(DocumentsHeaders.CreationDate) >= date(<<CURDATE>>); ";
                    }

                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");

                    _currentDb.ExecuteCommand(sql);

                    // Canceled lines are not recomputed. Their stored totals are only rounded to 6
                    // decimals.
                    sql = "update DocBodysCanceled     set          TotalIncome = Round(TotalIncome,6),         TotalTaxes = Round(TotalTaxes,6),         TotalDiscounts = Round(TotalDiscounts,6) ";

                    whereClause = " WHERE ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocBodysCanceled.DocumentTypeId = <<DOCUMENTTYPEID>> AND DocBodysCanceled.SerieId = <<SERIEID>> AND DocBodysCanceled.Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += @"        date(DocBodysCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    }

                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");

                    _currentDb.ExecuteCommand(sql);

                    // Canceled headers are also only rounded to 6 decimals, and are not summed
                    // again from their lines.
                    sql = "update DocHeadersCanceled     set         TotalIncome = Round(TotalIncome,6),         TotalTaxes = Round(TotalTaxes,6),         TotalDiscounts = Round(TotalDiscounts,6) ";
                    whereClause = "WHERE ";
                    if (documentTypeId > 0)
                    {
                        whereClause += @"  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += "  date(DocHeadersCanceled.CreationDate) >= date(<<CURDATE>>); ";
                    }

                    sql += whereClause;

                    sql = sql.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    sql = sql.Replace("<<SERIEID>>", serieId.ToString());
                    sql = sql.Replace("<<NUMBER>>", number.ToString());
                    sql = sql.Replace("<<CURDATE>>", "'" + date.ToString("yyyy-MM-dd") + "'");

                    _currentDb.ExecuteCommand(sql);
                }
                catch (Exception e)
                {
                    throw e;
                }
                #endregion
            }
            #endregion
            else

            #region Others

            {
                #region normaliza Lines

                try
                {
                    // The non-MySQL path uses correlated subqueries instead of a join. Quantity is
                    // rounded to 6 decimals. DiscountValue falls back to 0 when there is no
                    // header, and EntityKeyId becomes NULL because the subquery returns no row.
                    string sql = @"UPDATE documentsbodys
   									SET 
										quantity = round( quantity, 6 ) + 0.000000,
										DiscountValue = ifnull((
											select DiscountValue from DocumentsHeaders 
											where 
												DocumentsBodys.Number = DocumentsHeaders.Number and 
												DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and 
												DocumentsBodys.SerieId = DocumentsHeaders.SerieId),0),
										EntityKeyId = (
											select EntityKeyId from DocumentsHeaders 
											where 
												DocumentsBodys.Number = DocumentsHeaders.Number and 
												DocumentsBodys.DocumentTypeId = DocumentsHeaders.DocumentTypeId and 
												DocumentsBodys.SerieId = DocumentsHeaders.SerieId)";

                    string whereClause = " WHERE ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        // The date filter is written into the clause directly instead of through a
                        // token.
                        whereClause += @" date(creationdate) >= date('" + date.ToString("yyy-MM-dd") + @"');";
                    }

                    whereClause = whereClause.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    whereClause = whereClause.Replace("<<SERIEID>>", serieId.ToString());
                    whereClause = whereClause.Replace("<<NUMBER>>", number.ToString());

                    _currentDb.ExecuteCommand(sql + whereClause);

                    // Four updates share one where clause, and each ends with that clause's
                    // semicolon. Their order matters: Total reads the TotalIncome and TotalTaxes
                    // just written, and the header discount is added as a percentage of that new
                    // Total. The MySQL path instead takes it from the gross minus the line
                    // discount.
                    sql = @"UPDATE DocumentsBodys
									   SET TotalIncome =( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + SecondTaxValue) / 100.000 ) ),
									       TotalTaxes = ( ( ((Quantity + 0.000) * (RetailPrice + 0.000000 )) - (((Quantity + 0.000) * (RetailPrice + 0.000000) )*( (CAST ( Discount AS decimal(12,6) ) + 0.000000 )/ 100.000 ) )  ) / ( 1 +( (TaxValue + SecondTaxValue) / 100.000 ) ))*( (TaxValue + SecondTaxValue) / 100.000 )
										<<WHERE>>

										UPDATE DocumentsBodys
									   SET Total = round(( TotalIncome + 0.000000 ) +( TotalTaxes + 0.000000 ), 4) + 0.00 
										<<WHERE>>

										UPDATE DocumentsBodys
									   SET TotalDiscounts = (quantity * retailPrice) * ((cast(discount as decimal(12,6) )/ 100.000))
										<<WHERE>>
   
										UPDATE DocumentsBodys
									   SET TotalDiscounts = TotalDiscounts + (Total * (  ( DiscountValue + 0.000 ) / 100.000 ))
										<<WHERE>>";


                    whereClause = " where ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += @" date(creationdate) >= date('" + date.ToString("yyy-MM-dd") + @"');";
                    }


                    whereClause = whereClause.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    whereClause = whereClause.Replace("<<SERIEID>>", serieId.ToString());
                    whereClause = whereClause.Replace("<<NUMBER>>", number.ToString());

                    // Replace substitutes every occurrence, so all four statements get the same
                    // filter.
                    sql = sql.Replace("<<WHERE>>", whereClause);
                    _currentDb.ExecuteCommand(sql);


                    // Header totals are re-summed from the recomputed lines. As in the MySQL path,
                    // this has to follow the line updates.
                    sql = @" UPDATE documentsheaders
									   SET totalincome =( 
									           SELECT sum( totalincome )
									             FROM documentsbodys
									            WHERE number = documentsheaders.Number 
									                  AND
									                  serieid = documentsheaders.SerieId 
									                  AND
									                  documenttypeid = documentsheaders.DocumentTypeId 
									       ),
									       totaltaxes =( 
									           SELECT sum( totaltaxes )
									             FROM documentsbodys
									            WHERE number = documentsheaders.Number 
									                  AND
									                  serieid = documentsheaders.SerieId 
									                  AND
									                  documenttypeid = documentsheaders.DocumentTypeId 
									       ),
											totaldiscounts =( 
									           SELECT sum( totaldiscounts )
									             FROM documentsbodys
									            WHERE number = documentsheaders.Number 
									                  AND
									                  serieid = documentsheaders.SerieId 
									                  AND
									                  documenttypeid = documentsheaders.DocumentTypeId) ";

                    whereClause = " where ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += @" date( DocumentsHeaders.creationdate ) >= date('" + date.ToString("yyy-MM-dd") + @"'); ";
                    }


                    whereClause = whereClause.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    whereClause = whereClause.Replace("<<SERIEID>>", serieId.ToString());
                    whereClause = whereClause.Replace("<<NUMBER>>", number.ToString());

                    sql = sql + whereClause;

                    _currentDb.ExecuteCommand(sql);

                    // Copies header values onto canceled lines from the canceled headers. In this
                    // path canceled headers get no update of their own.
                    sql = @"UPDATE docbodysCanceled
   									   SET quantity = round( quantity, 6 ) + 0.000000,
											DiscountValue = ifnull ((
												select DiscountValue from DocHeadersCanceled 
												where 
													docbodysCanceled.Number = DocHeadersCanceled.Number and 
													docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and 
													docbodysCanceled.SerieId = DocHeadersCanceled.SerieId),6),
											EntityKeyId = (
												select EntityKeyId from DocHeadersCanceled 
												where 
													docbodysCanceled.Number = DocHeadersCanceled.Number and 
													docbodysCanceled.DocumentTypeId = DocHeadersCanceled.DocumentTypeId and 
													docbodysCanceled.SerieId = DocHeadersCanceled.SerieId)
										<<WHERE>> ";

                    whereClause = " where ";
                    if (documentTypeId > 0)
                    {
                        whereClause += "  DocumentTypeId = <<DOCUMENTTYPEID>> AND SerieId = <<SERIEID>> AND Number = <<NUMBER>>; ";
                    }
                    else
                    {
                        whereClause += @" date(creationdate) >= date('" + date.ToString("yyy-MM-dd") + @"');";
                    }

                    whereClause = whereClause.Replace("<<DOCUMENTTYPEID>>", documentTypeId.ToString());
                    whereClause = whereClause.Replace("<<SERIEID>>", serieId.ToString());
                    whereClause = whereClause.Replace("<<NUMBER>>", number.ToString());

                    sql = sql.Replace("<<WHERE>>", whereClause);
                    _currentDb.ExecuteCommand(sql);
                }
                catch (Exception e)
                {
                    throw e;
                }
                #endregion
            }
            #endregion
        }
        #endregion


        #region StartUpQuarterLimitPassed
        /// <summary>
        /// Returns true when the current quarter's net total is above StartupLimit. The total adds
        /// TotalNetAmount for 'FT', 'FR', 'FS' and 'ND' headers and subtracts it for 'NC'. Example:
        /// with limit 1000, FT 800 + FR 400 - NC 100 = 1100 &gt; 1000 gives true. With no matching
        /// documents there is no group, so the result is false. YEAR, QUARTER and CurDate are MySQL
        /// functions.
        /// </summary>
        public bool StartUpQuarterLimitPassed()
        {
            DbParameter[] parms = new DbParameter[1];
            parms[0] = _currentDb.CreateParameter("@p_limit", StartupLimit);

            string sql = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total,
                            YEAR(CreationDate) as Year,
                            QUARTER(CreationDate) as Quarter
    
                        FROM
                            documentsheaders
                        WHERE
                            InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND') AND 
                            YEAR(CreationDate) = YEAR(CurDate()) AND
                            QUARTER(CreationDate) = QUARTER(CurDate())
                        Group by Year, Quarter
                        Having Total>@p_limit;";

            // A row survives HAVING only when the total is above the limit, so any row means the
            // limit was passed.
            return _currentDb.GetDataTable(sql, parms).Rows.Count > 0;
        }
        #endregion

        #region StartUpYearLimitPassed
        /// <summary>
        /// Uses four times StartupLimit as a yearly limit. For example, 1000 gives 4000. There is
        /// no current-year filter, so it returns true when any calendar year in DocumentsHeaders
        /// has a net total above that limit.
        /// </summary>
        public bool StartUpYearLimitPassed()
        {
            DbParameter[] parms = new DbParameter[1];
            parms[0] = _currentDb.CreateParameter("@p_limit", StartupLimit * 4);

            string sql = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total,
                            YEAR(CreationDate) as Year
                        FROM DocumentsHeaders
                        WHERE InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND')
                        GROUP BY Year
                        HAVING Total > @p_limit;";
            return _currentDb.GetDataTable(sql, parms).Rows.Count > 0;
        }
        #endregion

        /// <summary>
        /// Returns up to limit headers of one type and serie from the live, canceled, manual and
        /// sub tables together, highest numbers first, with their signature hash and stamp.
        /// DocumentKeyId is set from the configured document type KeyId.
        /// </summary>
        public List<DocumentHeaderBE> GetHeadersForCheckCertificationProgram(
            int documentTypeId, int serieId, int limit)
        {

            #region sql
            string sql = @"
				select
	                dh.DocumentTypeId,
	                dh.SerieId,
	                dh.Number,
	                dh.CreationDate,
	                dh.OsDate,
	                dh.Total,
	                dh.SignatureHashPT,
	                dh.SignatureStampPT,
	                dt.KeyId as ShortDescription
	                from 
		                (
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from documentsheaders
		                union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from docheaderscanceled
						union all
			                select
				                DocumentTypeId,
				                SerieId,
				                Number,
				                CreationDate,
				                OsDate,
				                Total,
				                SignatureHashPT,
				                SignatureStampPT
				                from docheadersmanual
						union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from DocumentsHeadersSub
		                ) as dh
	                left join XConfigDocumentsTypes dt on
		                dh.DocumentTypeId = dt.Id
	                where
		                documenttypeid = <<TYPE>> and
		                serieid = <<SERIE>>
	                order by documenttypeid, serieid, number desc
	                limit <<LIMIT>>;";
            #endregion

            // The three values are inserted as integer text into the SQL.
            sql = sql.Replace("<<TYPE>>", documentTypeId.ToString());
            sql = sql.Replace("<<SERIE>>", serieId.ToString());
            sql = sql.Replace("<<LIMIT>>", limit.ToString());

            DataTable dt = _currentDb.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Capacity is set to the row count, since one header is built per row.
                List<DocumentHeaderBE> documents = new List<DocumentHeaderBE>(dt.Rows.Count);
                DocumentHeaderBE document = null;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    document = new DocumentHeaderBE();
                    document.DocumentTypeId = Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString());
                    document.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                    document.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                    document.CreationDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());
                    document.OsDate = Convert.ToDateTime(dt.Rows[i]["OsDate"].ToString());
                    document.Total = StringUtils.StringToDecimal(dt.Rows[i]["Total"].ToString());
                    document.SignatureHashPT = dt.Rows[i]["SignatureHashPT"].ToString();
                    document.SignatureStampPT = dt.Rows[i]["SignatureStampPT"].ToString();
                    // When no configuration row matches, the left join gives DBNull, and ToString
                    // turns it into an empty string.
                    document.DocumentKeyId = dt.Rows[i]["ShortDescription"].ToString();
                    documents.Add(document);
                }

                return documents;
            }


            // Returns an empty list, not null, when the table is null or has no rows.
            return new List<DocumentHeaderBE>();
        }

        #region GetLastAndNextCreateDates
        /// <summary>
        /// Finds the creation dates of the documents numbered one below and one above in the same
        /// type and serie, searching only DocumentsHeaders. A missing neighbour leaves
        /// DateTime.MinValue or DateTime.MaxValue, so the caller can treat that side as unbounded.
        /// Example: for number 10, rows 9 and 11 set previousDate and nextDate.
        /// </summary>
        public void GetLastAndNextCreateDates(ItemTransactionDocument document, out DateTime previousDate, out DateTime nextDate)
        {
            previousDate = DateTime.MinValue;
            nextDate = DateTime.MaxValue;

            DbParameter[] parms = new DbParameter[3];
            parms[0] = _currentDb.CreateParameter("@p_documentTypeId", document.Type);
            parms[1] = _currentDb.CreateParameter("@p_serieId", document.Series);
            parms[2] = _currentDb.CreateParameter("@p_number", document.Number);

            // The rows are ordered by id. If a neighbour number appears more than once, the loop
            // keeps the date from the last such row.
            string sql = "Select Number, CreationDate from DocumentsHeaders " +
                   "where DocumentTypeId=@p_documentTypeId and SerieId=@p_serieId " +
                   "and (number=@p_number-1 or number=@p_number+1) order by id;";

            DataTable dtItem = _currentDb.GetDataTable(sql, parms);
            if (dtItem != null && dtItem.Rows.Count > 0)
            {
                for (int i = 0; i < dtItem.Rows.Count; i++)
                {
                    int number = Convert.ToInt32(dtItem.Rows[i]["Number"].ToString());
                    DateTime creationDate = Convert.ToDateTime(dtItem.Rows[i]["CreationDate"].ToString());
                    if (number == (document.Number - 1))
                    {
                        // Only the date part is kept, so comparisons against these bounds are by
                        // day.
                        previousDate = creationDate.Date;
                    }
                    else if (number == (document.Number + 1))
                    {
                        nextDate = creationDate.Date;
                    }
                }
            }
        }
        #endregion
    }
}
