/*
 * Defines a report that sums quantity, sales amount and commission per creating user over document
 * lines closed within a date and time window. The constructor sets up the six grid columns and one
 * combo parameter that chooses where each line's commission rate comes from. GetQuery picks SQLite
 * or MySQL text based on the configured database type. Both dialects read the parameter value and
 * the document type at the moment the query is built. In each dialect, mode 0 resolves the rate
 * from the item, its group or the user, and mode 1 uses the rate stored on the document line.
 */
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    #region v2 Versions
    /// <summary>
    /// Each result row is one user, with signed totals in which return flows count negatively.
    /// </summary>
    [ClassTranslation(10767)]
    public class TotalUserCommissionSyvoVan : SyvoVanBase
    {
        #region Attributes

        /// <summary>
        /// The column names must match the aliases produced by the SQL, because the grid binds to
        /// them by name.
        /// </summary>
        readonly List<Settings> _gridColumns = new List<Settings>();
        /// <summary>
        /// Interpolated as an integer into every query to filter
        /// xconfigdocumentstypes.DocumentType.
        /// </summary>
        private RalnoRa.Entities.EDocumentType _documentType;
        /// <summary>
        /// Its Value is read again at every GetQuery call: 0 selects the rate lookup through item,
        /// group and user, and 1 selects the rate stored on each document line.
        /// </summary>
        private ReportParameterList<int> _comission;

        #endregion

        #region Constructor

        public TotalUserCommissionSyvoVan()
        {
            // Typed as string because every query casts CreationUserId to char(11).
            _gridColumns.Add(new Settings("CreationUserId", typeof(string), true, false) { Caption = Language.Translate(6006), HorizontalAlignment = HAlignment.right });

            _gridColumns.Add(new Settings("CreationUserName", typeof(string), true, false) { Caption = Language.Translate(103) });
            // The "0" format shows the summed quantity with no decimal places, although the value
            // itself stays decimal.
            _gridColumns.Add(new Settings("Quantity", typeof(decimal), true, false) { Caption = Language.Translate(10302), Format = "0" });

            // TotalFormat comes from the base class and is shared by the three money columns.
            _gridColumns.Add(new Settings("TotalAmount", typeof(decimal), true, false) { Caption = Language.Translate(10752), Format = TotalFormat });
            _gridColumns.Add(new Settings("CommissionAmount", typeof(decimal), true, false) { Caption = Language.Translate(10765), Format = TotalFormat });
            _gridColumns.Add(new Settings("CommissionNetAmount", typeof(decimal), true, false) { Caption = Language.Translate(10487), Format = TotalFormat });

            // Starts at 0, so the item, group and user lookup is the default until the value is
            // changed. Only the keys 0 and 1 are offered.
            _comission = new ReportParameterList<int>()
            {
                Name = "Comission",
                Caption = Language.Translate(10768),
                Value = 0,
                ValueList = new List<KeyValuePair<int, string>>()
                {
                    new KeyValuePair<int, string>(0, Language.Translate(10769)),
                    new KeyValuePair<int, string>(1, Language.Translate(10770))
                },
                ViewType = ReportParameter.ParameterViewType.Combo
            };

            // Added as its own group so that the combo appears alongside whatever groups the base
            // class already holds.
            ParameterGroups.Add(new ReportParameterGroup()
            {
                Parameters =
                    new List<ReportParameter>() { _comission }
            });
        }

        #endregion

        #region Overrided methods

        public override string Name => Language.Translate(10767);

        public override List<Settings> GridColumns => _gridColumns;

        /// <summary>
        /// Any database type other than SQLite gets the MySQL dialect.
        /// </summary>
        public override ReportQuery GetQuery()
        {

            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery() { Sql = GetSqlLite() };
            else
                return new ReportQuery() { Sql = GetMySql() };
        }

        /// <summary>
        /// CashierFlow 1 rows add to every sum, while CashierFlow 2 rows (returns) subtract their
        /// quantity, amount and commission; any other flow, or a missing document type,
        /// contributes zero.
        /// </summary>
        private string GetMySql()
        {
            // Mode 0 first resolves each line's rate inside a derived table: the item's Commission
            // if it is above zero, else the item group's, else the user's, else 0. The outer WHERE
            // then drops lines whose rate is 0. When PaymentDivisionDiscount is positive, Total
            // replaces TotalAmount and TotalIncome rounded to 2 places replaces TotalNetAmount.
            // For example, a rate of 5 on an amount of 200 gives a CommissionAmount of 10. The
            // time test keeps lines whose date is within the range and whose time falls in either
            // [@initialTime, @initialSecondTime] or [@finalSecondTime, @finalTime]. The @
            // parameters must be bound by the code that runs the query.
            if (_comission.Value == 0)
                return $@"SELECT 	cast(CreationUserId as char(11)) as CreationUserId,    
	CreationUserName,   
	sum(CASE  	WHEN CashierFlow = 1 THEN ( Quantity ) 	WHEN CashierFlow = 2 THEN ( -1 * Quantity ) 	ELSE 0.000000 	END) AS Quantity,  
	sum(CASE  	WHEN CashierFlow = 1 THEN ( TotalAmount ) 	WHEN CashierFlow = 2 THEN ( -1 * TotalAmount ) 	ELSE 0.000000 	END) AS TotalAmount,  
	sum(CASE  	WHEN CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalAmount ) 	WHEN CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalAmount ) ) 	ELSE 0.000000 	END) AS CommissionAmount,  
	sum(CASE    WHEN CashierFlow = 1 THEN ( ( Commission / 100 ) * TotalNetAmount )    
	WHEN CashierFlow = 2 THEN ( -1 * ( ( Commission / 100 ) * TotalNetAmount ) )  ELSE 0.000000  END) AS CommissionNetAmount 
	FROM ( 	SELECT 		CreationUserId, 
	usr.Name AS CreationUserName,  
	Quantity, 
	case when (PaymentDivisionDiscount > 0) then Total else TotalAmount end as TotalAmount, 
	( CASE 			WHEN IFNULL(it.Commission, 0) >  + 0.000000 THEN it.Commission 			WHEN IFNULL(itg.Commission,0) >  + 0.000000 THEN itg.Commission 			WHEN IFNULL(usr.Commission,0) >  + 0.000000 THEN usr.Commission 			ELSE 0 		END ) AS Commission, 
	case when (PaymentDivisionDiscount > 0) then round(TotalIncome,2) else TotalNetAmount end as TotalNetAmount,        
	xconfigdocumentstypes.CashierFlow as CashierFlow 	
	FROM documentsbodys AS doc	
	LEFT JOIN Items AS it 		   ON It.KeyId = doc.ItemKeyId 	
	LEFT JOIN ItemsGroups AS itg 		   ON itg.Id = doc.ItemGroupId 		
	LEFT JOIN Users AS usr 		   ON usr.Id = doc.CreationUserId    
	LEFT JOIN xconfigdocumentstypes           ON xconfigdocumentstypes.id = doc.documenttypeid 
	WHERE  (  	(DATE(doc.CloseDate) >= DATE(@initialDate) AND DATE(doc.CloseDate) <= DATE(@finalDate)) 
	AND   	(  		TIME(doc.CloseDate) >= TIME(@initialTime) and TIME(doc.CloseDate) <= TIME(@initialSecondTime) 
	OR  		
	TIME(doc.CloseDate) >= TIME(@finalSecondTime) and TIME(doc.CloseDate) <= TIME(@finalTime)  	))  
	AND xconfigdocumentstypes.DocumentType = {(int)_documentType}
	AND Deleted = 0 and it.KeyId <> '9000') AS docs WHERE 	docs.Commission <> 0 GROUP BY CreationUserId;";

            else
                return $@"
                            SELECT cast(doc.CreationUserId as char(11)) AS CreationUserId,
                                   usr.Name           AS CreationUserName,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( Quantity )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * Quantity )
                                         ELSE 0.000000
                                       end)           AS Quantity,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN ( Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN ( TotalAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( -1 * Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( -1 * TotalAmount )
                                         ELSE 0.000000
                                       end)           AS TotalAmount,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN (( doc.Commission / 100 ) * Total )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN (( doc.Commission / 100 ) * TotalAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( -1 * ( ( doc.Commission /100 ) * Total ) )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( -1 * ( ( doc.Commission /100 ) * TotalAmount ) )
                                         ELSE 0.000000
                                       end)           AS CommissionAmount,
                                   Sum(CASE
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount > 0 THEN (( doc.Commission / 100 ) * round(TotalIncome,2) )
                                         WHEN xconfigdocumentstypes.CashierFlow = 1 AND PaymentDivisionDiscount <= 0 THEN (( doc.Commission / 100 ) * TotalNetAmount )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount > 0 THEN ( -1 * (( doc.Commission / 100 ) * round(TotalIncome,2) ) )
                                         WHEN xconfigdocumentstypes.CashierFlow = 2 AND PaymentDivisionDiscount <= 0 THEN ( -1 * (( doc.Commission / 100 ) * TotalNetAmount ) )
                                         ELSE 0.000000
                                       end)           AS CommissionNetAmount
                                    FROM   documentsbodys AS doc 	LEFT JOIN Users AS usr 		   ON usr.Id = doc.CreationUserId    LEFT JOIN xconfigdocumentstypes           ON xconfigdocumentstypes.id = doc.documenttypeid WHERE  (  	(DATE(doc.CloseDate) >= DATE(@initialDate) AND DATE(doc.CloseDate) <= DATE(@finalDate)) 	AND   	(  		TIME(doc.CloseDate) >= TIME(@initialTime) and TIME(doc.CloseDate) <= TIME(@initialSecondTime) 		OR  		TIME(doc.CloseDate) >= TIME(@finalSecondTime) and TIME(doc.CloseDate) <= TIME(@finalTime)  	)  ) 	AND xconfigdocumentstypes.DocumentType = {(int)_documentType}
	AND doc.Commission <> 0 	AND doc.Deleted = 0 GROUP BY doc.CreationUserId;";
        }

        /// <summary>
        /// Produces the same two modes and the same time window as GetMySql, but uses TotalAmount
        /// and TotalNetAmount as stored. Adding 0.000 and dividing by 100.00 forces real
        /// arithmetic, because SQLite truncates integer division. For example, a rate of 5 gives
        /// 5.0 / 100.00 = 0.05 instead of 5 / 100 = 0.
        /// </summary>
        private string GetSqlLite()
        {
            // Inside this interpolated string, {0} inserts the constant 0, so each rate in the
            // item, group and user chain is compared with zero. For example, item rate 0, group
            // rate 3 and user rate 7 resolve to 3.
            if (_comission.Value == 0)
                return $@"SELECT cast(docs.CreationUserId as char(11)) AS CreationUserId,        docs.CreationUserName AS CreationUserName,  sum(CASE  	WHEN CashierFlow = 1 THEN ( Quantity + 0.000000 ) 	WHEN CashierFlow = 2 THEN ( -1 * ( Quantity + 0.000000) ) 	ELSE 0.000000 	END) AS Quantity,  sum(CASE  	WHEN CashierFlow = 1 THEN ( TotalAmount + 0.000000 ) 	WHEN CashierFlow = 2 THEN ( -1 * ( TotalAmount + 0.000000) ) 	ELSE 0.000000 	END) AS TotalAmount,  sum(CASE  	WHEN CashierFlow = 1 THEN ( ( (Commission + 0.000) / 100.00 ) * TotalAmount + 0.000000 ) 	WHEN CashierFlow = 2 THEN ( -1 * ( ( (Commission + 0.000) / 100.00 ) * TotalAmount + 0.000000 ) ) 	ELSE 0.000000 	END) AS CommissionAmount,  sum(CASE    WHEN CashierFlow = 1 THEN ( ( (Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) 
    WHEN CashierFlow = 2 THEN ( -1 * ( ( (Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) )  ELSE 0.000000  END) AS CommissionNetAmount FROM ( 	SELECT 		CreationUserId,        usr.Name AS CreationUserName,  		Quantity, 		TotalAmount, 		( CASE 			WHEN IFNULL(it.Commission, 0) > {0} THEN it.Commission 			WHEN IFNULL(itg.Commission,0) > {0} THEN itg.Commission 			WHEN IFNULL(usr.Commission,0) > {0} THEN usr.Commission 			ELSE 0 		END ) AS Commission, 		TotalNetAmount,        xconfigdocumentstypes.CashierFlow as CashierFlow 	FROM documentsbodys AS doc	LEFT JOIN Items AS it 		   ON It.KeyId = doc.ItemKeyId 	LEFT JOIN ItemsGroups AS itg 		   ON itg.Id = doc.ItemGroupId 	LEFT JOIN Users AS usr 		   ON usr.Id = doc.CreationUserId     LEFT JOIN xconfigdocumentstypes          ON xconfigdocumentstypes.id = doc.documenttypeid WHERE  (  	(DATE(doc.CloseDate) >= DATE(@initialDate) AND DATE(doc.CloseDate) <= DATE(@finalDate))  	AND   	(  		TIME(doc.CloseDate) >= TIME(@initialTime) and TIME(doc.CloseDate) <= TIME(@initialSecondTime)  		OR  		TIME(doc.CloseDate) >= TIME(@finalSecondTime) and TIME(doc.CloseDate) <= TIME(@finalTime)  	)  ) 	AND xconfigdocumentstypes.DocumentType = {(int)_documentType}
		AND Deleted = 0 ) AS docs WHERE 	docs.Commission <> 0 GROUP BY docs.CreationUserId;";
            else
                return $@"SELECT 	cast(doc.CreationUserId as char(11)) AS CreationUserId,    usr.Name AS CreationUserName,   sum(CASE  	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( Quantity + 0.000000 ) 	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( Quantity + 0.000000) ) 	ELSE 0.000000 	END) AS Quantity,  sum(CASE  	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( TotalAmount + 0.000000 ) 	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( TotalAmount + 0.000000) ) 	ELSE 0.000000 	END) AS TotalAmount,  sum(CASE  	WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( ( (doc.Commission + 0.00) / 100.00 ) * TotalAmount + 0.000000 ) 	WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( ( (doc.Commission + 0.00) / 100.00 ) * TotalAmount + 0.000000 ) ) 	ELSE 0.000000 	END) AS CommissionAmount,  sum(CASE    WHEN xconfigdocumentstypes.CashierFlow = 1 THEN ( ( ( doc.Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) 
    WHEN xconfigdocumentstypes.CashierFlow = 2 THEN ( -1 * ( ( (doc.Commission + 0.000) / 100.00 ) * TotalNetAmount + 0.000000 ) )  ELSE 0.000000  END) AS CommissionNetAmount FROM documentsbodys AS doc LEFT JOIN Users AS usr 	   ON usr.Id = doc.CreationUserId LEFT JOIN xconfigdocumentstypes       ON xconfigdocumentstypes.id = doc.documenttypeid WHERE  (  	(DATE(doc.CloseDate) >= DATE(@initialDate) AND DATE(doc.CloseDate) <= DATE(@finalDate))  	AND   	(  		TIME(doc.CloseDate) >= TIME(@initialTime) and TIME(doc.CloseDate) <= TIME(@initialSecondTime)  		OR  		TIME(doc.CloseDate) >= TIME(@finalSecondTime) and TIME(doc.CloseDate) <= TIME(@finalTime)  	)  ) 	AND xconfigdocumentstypes.DocumentType = {(int)_documentType}
	AND doc.Commission <> 0 	AND doc.Deleted = 0  GROUP BY CreationUserId;";
        }

        #endregion
    }
    #endregion
}
