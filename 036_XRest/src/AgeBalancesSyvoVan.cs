/*
 * Builds a per-customer aged-balance report. The constructor declares the grid columns and the
 * report parameters, and GetQuery returns one constant SQL statement, in the MySQL or SQLite
 * dialect, whose placeholders match the parameters' ParamHolder names. Each checking-account
 * movement up to the register date is reduced to an outstanding amount: the paid amount less
 * receipts up to that date. That amount is signed by its C or D type and summed per customer into
 * five buckets by days past expiration. A checkbox drives a hidden decimal parameter that the
 * HAVING clause compares against. GetQuery also rewrites the register date and the inherited
 * FinalDate each time it runs.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridView;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The key here is the same one Name passes to Language.Translate.
    /// </summary>
    [ClassTranslation(14021)]
    public class AgeBalancesSyvoVan : SyvoVanBase
    {
        private EDocumentType _documentType;
        /// <summary>
        /// Built once in the constructor and returned as-is by GridColumns. Each column's first
        /// argument matches an output alias of both SQL statements, so a rename on either side must
        /// be mirrored on the other.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();
        
        private ReportParameterLookup<String, Entity> _initialCustomer;

        private ReportParameterLookup<String, Entity> _finalCustomer;

        /// <summary>
        /// Visible checkbox, kept in step with _zeroBalance by the PropertyChanged handler attached
        /// in the constructor.
        /// </summary>
        private ReportParameter<bool> _zeroBalanceIncluded;

        private ReportParameter<Date> _registerDate;

        /// <summary>
        /// Hidden value that the HAVING clause compares each customer's rounded Total against. It
        /// is not shown and changes only through the checkbox handler.
        /// </summary>
        private ReportParameter<decimal> _zeroBalance;

        public AgeBalancesSyvoVan()
		{   
            // EntityKeyId is the only column here given an explicit alignment.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("EntityKeyId", typeof(System.String))
            {
                Caption = Language.Translate(33984),
                HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("EntityDescription", typeof(System.String))
			{
                Caption = Language.Translate(10417),
			});
            // SalesMan comes from the customer's Entities row and is cast to char(11) in SQL. The
            // LEFT JOIN keeps customers with no Entities row, leaving this column and the
            // description null.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("SalesMan", typeof(System.String))
            {
                Caption = Language.Translate(14080)
            });
            // The amount columns are decimals shown with TotalFormat, and their values come from
            // the SQL buckets described at GetMySql.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Period0", typeof(System.Decimal))
            {
                Caption = Language.Translate(33525),
                Format = TotalFormat
            });
            // Unexpired is computed in SQL as Period1 + Period2 + Period3 + Period4, rounded to
            // two places. It therefore leaves out Period0, the amounts whose expiration date is
            // after the register date.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Unexpired", typeof(System.Decimal))
            {
                Caption =  Language.Translate(35177),
                Format = TotalFormat
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Period1", typeof(System.Decimal))
            {
                Caption = Language.Translate(35178),
                Format = TotalFormat
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Period2", typeof(System.Decimal))
            {
                Caption = Language.Translate(35179),
                Format = TotalFormat
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Period3", typeof(System.Decimal))
            {
                Caption = Language.Translate(35180),
                Format = TotalFormat
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Period4", typeof(System.Decimal))
            {
                Caption = Language.Translate(35181),
                Format = TotalFormat
            });
            // The outer SELECT computes Total as Period0 through Period4 added together, so on
            // each row it equals the sum of the five bucket columns.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(System.Decimal))
            {
                Caption = Language.Translate(35182),
                Format = TotalFormat
            });

            _initialCustomer = new ReportParameterLookup<String, Entity> 
            {
                Name = "InitialCustomer",
                Caption = Language.Translate(33046),
                Value = "",
                ParamHolder = "@initialCustomer"			
            };

            _finalCustomer = new ReportParameterLookup<String, Entity> 
            {
                Name = "FinalCustomer",
                Caption = Language.Translate(33047),
                Value = "ZZZZZZZZZ",
                ParamHolder = "@finalCustomer"			
            };

            // Holds the two customer bounds together under one translated caption.
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(33021))
			{
                Parameters = new List<ReportParameter>
                {
                    _initialCustomer,
                    _finalCustomer
                }
			});

            // Starts from the inherited FinalDate. Because ShowDateParameters is false, this is
            // the only date the user sets, and GetQuery writes its day back into FinalDate.
            _registerDate = new ReportParameter<Date>
            {
                Name = "RegisterDate",
                Caption = Language.Translate(36884),
                Value = FinalDate,
                ParamHolder = "@registerDate"
            };

            // Defaults to true, matching _zeroBalance's starting value of int.MinValue, so by
            // default customers with a zero balance are listed.
            _zeroBalanceIncluded = new ReportParameter<bool>
            {
                Name = "ZeroBalanceIncluded",
                Caption = Language.Translate(14398) + ":",
                Value = true,
                ParamHolder = "@zeroBalanceIncluded"
            };

            // The lambda reads the fields when it runs, not when it is attached, so it sees
            // whatever _zeroBalance holds at that moment.
            _zeroBalanceIncluded.PropertyChanged += (sender, e) =>
            {
                // Other property notifications from the checkbox are ignored.
                if (e != null && e.PropertyName == "Value")
                {
                    // Checked gives int.MinValue, which HAVING round(Total, 2) <> @zeroBalance
                    // passes for any Total other than -2147483648.00, so zero balances stay.
                    // Unchecked gives 0, so a customer whose Total rounds to 0.00, such as 0.004,
                    // is dropped, while one at 0.01 or -0.01 is kept.
                    _zeroBalance.Value = _zeroBalanceIncluded.Value ? int.MinValue : 0;
                }
            };

            // Untitled group for the cutoff date and the checkbox.
            ParameterGroups.Add(new ReportParameterGroup()
            {
                Parameters = new List<ReportParameter>
                {
                    _registerDate,
                    _zeroBalanceIncluded
                }
            });

            // This is created after the PropertyChanged handler is attached, but the handler only
            // reads it when Value changes. If Value changes before this point, the handler
            // dereferences a null field. Its initial Value is int.MinValue, which matches the
            // checkbox's initial true state.
            _zeroBalance = new ReportParameter<decimal>
            {
                Name = "ZeroBalance",
                Value = int.MinValue,
                ParamHolder = "@zeroBalance",
                IsVisible = false
            };

            // A group with IsVisible false carries _zeroBalance alongside the other parameters
            // while keeping it off screen.
            ParameterGroups.Add(new ReportParameterGroup()
            {
                Parameters = new List<ReportParameter>
                {
                    _zeroBalance
                },
                IsVisible = false
            });
		}

		/// <summary>
		/// Report title, taken from the same translation key as the class attribute.
		/// </summary>
		public override String Name
		{
			get
			{
				return Language.Translate(14021);
			}
		}

        /// <summary>
        /// Returns the list itself, so a caller that changes it changes this report's columns.
        /// </summary>
        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        /// <summary>
        /// Hides the inherited date parameters; _registerDate serves as the single cutoff instead.
        /// </summary>
        public override Boolean ShowDateParameters
        {
            get
            {
                return false;
            }
        }

		/// <summary>
		/// Normalises the cutoff before choosing the SQL text. The SQL is constant, and every value
		/// reaches it through the placeholders.
		/// </summary>
		public override ReportQuery GetQuery()
        {
            // Takes the day from _registerDate and keeps FinalDate's hour and minute, dropping
            // seconds. For example, a chosen day with FinalDate at 18:30:45 yields that day at
            // 18:30:00. This assignment changes the inherited FinalDate, not only this report's
            // parameter.
            FinalDate = new DateTime(_registerDate.Value.Year, _registerDate.Value.Month, _registerDate.Value.Day, FinalDate.Hour, FinalDate.Minute, 0);
            // Reference time for the clamp below, read through DbUtil.GetSessionDateTime.
            DateTime sessionDateTime = RalnoRa.Data.DbUtil.GetSessionDateTime();

            // A cutoff later than the session time is moved to the session's day while keeping
            // FinalDate's hour and minute. For example, tomorrow at 18:30 becomes today at 18:30.
            // Only _registerDate is clamped; FinalDate keeps the later value. Both queries compare
            // only DATE(@registerDate), so the hour and minute do not change which rows are
            // picked.
            _registerDate.Value = FinalDate > sessionDateTime
                                ? new DateTime(sessionDateTime.Year, sessionDateTime.Month, sessionDateTime.Day, FinalDate.Hour, FinalDate.Minute, 0)
                                : FinalDate;

            // Only SQLite gets the julianday dialect; every other DbType value gets the MySQL
            // text.
            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery
                {
                    Sql = GetSqlLite()
                };
            else
                return new ReportQuery
                {
                    Sql = GetMySql()
                };
		}

        /// <summary>
        /// Reads from the innermost query outward. rb sums, per document type, serie and number,
        /// the absolute net amounts of receipt lines under receipt headers with Deleted = 0 created
        /// on or before the cutoff. View1 keeps each checking-account movement registered on or
        /// before the cutoff and gives it an outstanding Total. RE or PF documents with
        /// MovementType 1 get the paid amount minus the receipted amount, and RE or PF with any
        /// other MovementType get zero. Other documents matching a header get paid minus receipted,
        /// and zero when no header matches.
        /// </summary>
        private string GetMySql()
        {
            // The middle query groups View1 by customer key and skips key '0' and keys outside the
            // padded range. It negates type C amounts, keeps type D amounts, and adds zero for any
            // other Type. DATEDIFF(cutoff, ExpirationDate) picks the bucket: negative goes to
            // Period0, 0 to 30 to Period1, 31 to 60 to Period2, 61 to 90 to Period3 and above 90
            // to Period4. So a D movement of 100.00 that expired 45 days before the cutoff adds
            // 100.00 to Period2. A null ExpirationDate fails every bucket test, so its row counts
            // only toward the Total and InvoicedTotal sums.
            return @"SELECT 
                         EntityKeyId, 
                         EntityDescription,                          
                         cast(SalesMan as char(11)) as SalesMan, 
                         round((Period1 + Period2 + Period3 + Period4),2) as Unexpired, 
                         Period0, 
                         Period1, 
                         Period2, 
                         Period3, 
                         Period4, 
                         Period0 + Period1 + Period2 + Period3 + Period4 as Total                         
                         FROM 
                        (SELECT  
                        	view1.EntityKeyId, 
                        	cust.name as EntityDescription, 
                        	cust.Vat AS EntityVat, 
                        	cust.SalesMan AS SalesMan, 
                        	SUM(CASE 
                        		WHEN
                        			Type = 'C'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) < 0 
                        		THEN 
                        			round((View1.Total * (- 1)), 2) 
                        		WHEN 
                        			Type = 'D'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) < 0 
                        		THEN 
                        			round(View1.Total, 2)
                        		ELSE 0.000000
                        	END) AS Period0,
                        	SUM(CASE
                        		WHEN
                        			Type = 'C'
                        					AND DATEDIFF(DATE(@registerDate), ExpirationDate) >= 0 
                        			AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 30 
                        		THEN
                        			round((View1.Total * (- 1)), 2) 
                        		WHEN 
                        			Type = 'D' 
                        					AND DATEDIFF(DATE(@registerDate), ExpirationDate) >= 0 
                        			AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 30 
                        		THEN 
                        			round(View1.Total, 2) 
                        		ELSE 0.000000 
                        	END) AS Period1,
                        	SUM(CASE 
                        		WHEN 
                        			Type = 'C'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 30 
                        			AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 60 
                        		THEN 
                        			round((View1.Total * (- 1)), 2)
                        		WHEN 
                        			Type = 'D' 
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 30 
                        			AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 60 
                        		THEN 
                        			round(View1.Total, 2) 
                        		ELSE 0.000000 
                        	END) AS Period2, 
                        	SUM(CASE 
                        		WHEN 
                        			Type = 'C'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 60

                                    AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 90
                        		THEN
                        			round((View1.Total * (- 1)), 2)
                        		WHEN
                        			Type = 'D'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 60
                        			AND DATEDIFF(DATE(@registerDate), ExpirationDate) <= 90
                        		THEN
                        			round(View1.Total, 2)
                        		ELSE 0.000000
                        	END) AS Period3,
                        	SUM(CASE
                        		WHEN
                        			Type = 'C'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 90
                        		THEN
                        			round((View1.Total * (- 1)), 2)
                        		WHEN
                        			Type = 'D'
                        				AND DATEDIFF(DATE(@registerDate), ExpirationDate) > 90
                        		THEN
                        			round(View1.Total, 2)
                        		ELSE 0.00
                        	END) AS Period4,
                            SUM(CASE
                                WHEN Type = 'C' THEN ROUND((View1.caTotal * (- 1)), 2)
                                WHEN Type = 'D' THEN ROUND((View1.caTotal), 2)
                                ELSE 0.00
                            END) AS Total,
                            SUM(CASE
                                WHEN Type = 'C' THEN ROUND((View1.InvoicedTotal * (- 1)), 2)
                                WHEN Type = 'D' THEN ROUND((View1.InvoicedTotal), 2)
                                ELSE 0.00
                            END) AS InvoicedTotal
                        FROM
                        	( 
                        	SELECT
                        		CustomerKeyId as EntityKeyId,
                        		CustomerName as EntityDescription,                        	
                        		case
                                    when (xdt.invoicetype='RE' OR xdt.invoicetype='PF') AND ca.MovementType = 1 then dh.paidamount - IFNULL(rb.netamount, 0)
                                    when (xdt.invoicetype='RE' OR xdt.invoicetype='PF') AND ca.MovementType <> 1 then 0
                                    when dh.id is not null then dh.paidamount - IFNULL(rb.netamount, 0)
                                    else 0.000000
                                end as Total,                                
                        		ca.Total as caTotal,
                        		ca.DocumentTypeId,
                        		RegisterDate,
                        		ExpirationDate,
                        		Type,
                                dh.total as InvoicedTotal
                        	FROM
                        		checkingaccountcustomers as ca
                           LEFT JOIN xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid      
                           LEFT JOIN documentsheaders AS dh ON ca.docnumber = dh.number
                                    AND ca.documenttypeid = dh.documenttypeid
                                    AND ca.serieid = dh.serieid
                            LEFT JOIN (
                                SELECT 
                                        receiptsbodys.documenttypeid AS documenttypeid,
                                            receiptsbodys.serieid AS serieid,
                                            receiptsbodys.number AS number,
                                            SUM(ABS(receiptsbodys.netamount)) AS netamount
                                    FROM
                                        receiptsheaders
                                    LEFT JOIN receiptsbodys ON receiptsheaders.guid = receiptsbodys.documentguid
                                    WHERE
                                        receiptsheaders.Deleted = 0 and
                                        DATE(receiptsheaders.creationdate) <= Date(@registerDate)
                                    GROUP BY receiptsbodys.documenttypeid , receiptsbodys.serieid , receiptsbodys.number
                                ) AS rb ON dh.documenttypeid = rb.documenttypeid
                                    AND dh.serieid = rb.serieid
                                    AND dh.number = rb.number
                            WHERE DATE(ca.RegisterDate) <= Date(@registerDate)
                        ) AS View1
                        LEFT JOIN Entities as cust
                        	    ON cust.KeyId = View1.EntityKeyId 
                        WHERE View1.EntityKeyId <> '0' 
                            AND LPAD(View1.EntityKeyId,20,'0') >= LPAD(@initialCustomer,20,'0')
                            AND LPAD(View1.EntityKeyId,20,'0') <= LPAD(@finalCustomer,20,'0')
                        GROUP BY View1.EntityKeyId Having round(Total, 2) <> @zeroBalance
                         ) as View1
                        ORDER BY Total Desc; ";
        }

        /// <summary>
        /// Uses the same placeholders and nesting as GetMySql, and both statements end with an
        /// outer SELECT that adds the five buckets and orders by that sum, largest first. Example
        /// of the cast: with the cutoff at midnight, an ExpirationDate at 12:00 the same day gives
        /// -0.5. The Integer cast truncates that to 0, placing the row in Period1, which matches
        /// the 0 that DATEDIFF yields on date parts.
        /// </summary>
        private string GetSqlLite()
        {
            // The SQLite version takes the whole-day difference as julianday(date) -
            // julianday(ExpirationDate) cast to Integer, with the same bucket edges as the MySQL
            // query. The customer range left-pads keys and bounds to 20 with '0', as the MySQL
            // query does.
            return @"SELECT 
                         EntityKeyId, 
                         EntityDescription,                          
                         cast(SalesMan as char(11)) as SalesMan, 
                         round((Period1 + Period2 + Period3 + Period4),2) as Unexpired, 
                         Period0, 
                         Period1, 
                         Period2, 
                         Period3, 
                         Period4, 
                         Period0 + Period1 + Period2 + Period3 + Period4 as Total                         
                         FROM 
                        (SELECT  
                        	view1.EntityKeyId, 
                        	cust.name as EntityDescription, 
                        	cust.Vat AS EntityVat, 
                        	cust.SalesMan AS SalesMan, 
                        	SUM(CASE 
                        		WHEN
                        			Type = 'C'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) < 0 
                        		THEN 
                        			round((View1.Total * (- 1)), 2) 
                        		WHEN 
                        			Type = 'D'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) < 0 
                        		THEN 
                        			round(View1.Total, 2)
                        		ELSE 0.000000
                        	END) AS Period0,
                        	SUM(CASE
                        		WHEN
                        			Type = 'C'
                        					AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) >= 0 
                        			AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 30 
                        		THEN
                        			round((View1.Total * (- 1)), 2) 
                        		WHEN 
                        			Type = 'D' 
                        					AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) >= 0 
                        			AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 30 
                        		THEN 
                        			round(View1.Total, 2) 
                        		ELSE 0.000000 
                        	END) AS Period1,
                        	SUM(CASE 
                        		WHEN 
                        			Type = 'C'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 30 
                        			AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 60 
                        		THEN 
                        			round((View1.Total * (- 1)), 2)
                        		WHEN 
                        			Type = 'D' 
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 30 
                        			AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 60 
                        		THEN 
                        			round(View1.Total, 2) 
                        		ELSE 0.000000 
                        	END) AS Period2, 
                        	SUM(CASE 
                        		WHEN 
                        			Type = 'C'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 60

                                    AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 90
                        		THEN
                        			round((View1.Total * (- 1)), 2)
                        		WHEN
                        			Type = 'D'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 60
                        			AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) <= 90
                        		THEN
                        			round(View1.Total, 2)
                        		ELSE 0.000000
                        	END) AS Period3,
                        	SUM(CASE
                        		WHEN
                        			Type = 'C'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 90
                        		THEN
                        			round((View1.Total * (- 1)), 2)
                        		WHEN
                        			Type = 'D'
                        				AND ( CAST ( julianday( date(@registerDate) ) - ( julianday( ExpirationDate ) )  AS Integer )  ) > 90
                        		THEN
                        			round(View1.Total, 2)
                        		ELSE 0.00
                        	END) AS Period4,
                            SUM(CASE
                                WHEN Type = 'C' THEN ROUND((View1.caTotal * (- 1)), 2)
                                WHEN Type = 'D' THEN ROUND((View1.caTotal), 2)
                                ELSE 0.00
                            END) AS Total,
                            SUM(CASE
                                WHEN Type = 'C' THEN ROUND((View1.InvoicedTotal * (- 1)), 2)
                                WHEN Type = 'D' THEN ROUND((View1.InvoicedTotal), 2)
                                ELSE 0.00
                            END) AS InvoicedTotal
                        FROM
                        	( 
                        	SELECT
                        		CustomerKeyId as EntityKeyId,
                        		CustomerName as EntityDescription,                        	
                        		case
                                    when (xdt.invoicetype='RE' OR xdt.invoicetype='PF') AND ca.MovementType = 1 then dh.paidamount - IFNULL(rb.netamount, 0)
                                    when (xdt.invoicetype='RE' OR xdt.invoicetype='PF') AND ca.MovementType <> 1 then 0
                                    when dh.id is not null then dh.paidamount - IFNULL(rb.netamount, 0)
                                    else 0.000000
                                end as Total,                                
                        		ca.Total as caTotal,
                        		ca.DocumentTypeId,
                        		RegisterDate,
                        		ExpirationDate,
                        		Type,
                                dh.total as InvoicedTotal
                        	FROM
                        		checkingaccountcustomers as ca
                           LEFT JOIN xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid      
                           LEFT JOIN documentsheaders AS dh ON ca.docnumber = dh.number
                                    AND ca.documenttypeid = dh.documenttypeid
                                    AND ca.serieid = dh.serieid
                            LEFT JOIN (
                                SELECT 
                                        receiptsbodys.documenttypeid AS documenttypeid,
                                            receiptsbodys.serieid AS serieid,
                                            receiptsbodys.number AS number,
                                            SUM(ABS(receiptsbodys.netamount)) AS netamount
                                    FROM
                                        receiptsheaders
                                    LEFT JOIN receiptsbodys ON receiptsheaders.guid = receiptsbodys.documentguid
                                    WHERE
                                        receiptsheaders.Deleted = 0 and
                                        DATE(receiptsheaders.creationdate) <= Date(@registerDate)
                                    GROUP BY receiptsbodys.documenttypeid , receiptsbodys.serieid , receiptsbodys.number
                                ) AS rb ON dh.documenttypeid = rb.documenttypeid
                                    AND dh.serieid = rb.serieid
                                    AND dh.number = rb.number
                            WHERE DATE(ca.RegisterDate) <= Date(@registerDate)
                        ) AS View1
                        LEFT JOIN Entities as cust
                        	    ON cust.KeyId = View1.EntityKeyId 
                        WHERE View1.EntityKeyId <> '0' 
                            AND substr('00000000000000000000' || View1.EntityKeyId, -20, 20) >= substr('00000000000000000000' || @initialCustomer, -20, 20)
                            AND substr('00000000000000000000' || View1.EntityKeyId, -20, 20) <= substr('00000000000000000000' || @finalCustomer, -20, 20)
                        GROUP BY View1.EntityKeyId Having round(Total, 2) <> @zeroBalance
                        ) as View1
                        ORDER BY Total Desc; ";
        }
	}
}
