/*
 * Builds a service tax report with one row per service tax user per close day. GetQuery picks
 * SQLite or MySQL text that groups document lines by ServiceTaxUserId and DATE(CloseDate). Each
 * group sums a signed service tax and a signed line total: CashierFlow 1 adds, 2 subtracts, and
 * any other value adds zero. Only lines with a positive ServiceTaxValue and a SaleZoneAreaObjectId
 * below 1000000 are counted, within the date range and the two daily time windows. The grid column
 * names match the SQL aliases, so renaming one side breaks the mapping.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.XDctrGridViewColumn;
using System.Data;

namespace XRest
{
    /// <summary>
    /// Informe de servicios 
    /// </summary>
    [ClassTranslation(13552)]
    public class ServiceTaxReportSyvoVan : SyvoVanBase
    {
        #region Miembros

        /// <summary>
        /// Its integer value is interpolated into both SQL texts as the DocType.DocumentType
        /// filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Field names here equal the query aliases UserId, UserName, CloseDate, ServiceTax and
        /// SalesTotal.
        /// </summary>
        private readonly List<Settings> _gridColumns = new List<Settings>();

        #endregion

        #region cTor

        public ServiceTaxReportSyvoVan()
        {
            _gridColumns.Add(new Settings("UserId", typeof(int))
            {
                Caption = Language.Translate(10325),
                HorizontalAlignment =  HAlignment.right,
            });
            
            _gridColumns.Add(new Settings("UserName", typeof(string))
            {
                Caption = Language.Translate(103),
            });
            // Shows dd-MM-yyyy when GlobalIsBrazil is set, and the inherited DateFormat otherwise.
            _gridColumns.Add(new Settings("CloseDate", typeof(DateTime))
            {
                Caption = Language.Translate(10151),
                Format = GlobalVars.GlobalIsBrazil ? "dd-MM-yyyy" : ServiceTaxReportSyvoVan.DateFormat,
            });
            _gridColumns.Add(new Settings("ServiceTax", typeof(decimal))
            {
                Caption = Language.Translate(43154),
                Format = TotalFormat,
            });
            _gridColumns.Add(new Settings("SalesTotal", typeof(decimal))
            {
                Caption = Language.Translate(43155),
                Format = TotalFormat,
            });
        }

        #endregion

        #region Propietarios

        public override string Name => Language.Translate(13552);
        public override List<Settings> GridColumns => _gridColumns;

        #endregion

        #region Métodos

        /// <summary>
        /// Only SQLITE selects the SQLite text. Every other DbType gets the MySQL text.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            return IniFile.DbType == DbTypes.SQLITE 
                ? new ReportQuery { Sql = GetSqlLite() }
                : new ReportQuery { Sql = GetMySql() };
        }

        #endregion

        #region Métodos Privados


        /// <summary>
        /// Sums the raw ServiceTaxValue and Total values per user and day, and orders by user id
        /// only, so the order of days within one user is left to the database. The certification
        /// placeholder becomes a CertificationNumber condition only when
        /// TerminalAplicationSeriesCriteria is non-empty.
        /// </summary>
        private string GetMySql()
        {
            //Enviar como parametros las fechas para el uso de indices.
            return
                $@"SELECT 
    DocumentsBodys.ServiceTaxUserId AS UserId, 
    usr.Name As UserName,  
    DATE(CloseDate) AS CloseDate,   
    SUM(CASE 
        WHEN DocType.CashierFlow = 1  THEN( DocumentsBodys.ServiceTaxValue )
        WHEN DocType.CashierFlow = 2  THEN( -1 * DocumentsBodys.ServiceTaxValue )
        ELSE 0.00000
    END) AS ServiceTax, 
    SUM(CASE 
        WHEN DocType.CashierFlow = 1 THEN( DocumentsBodys.Total )
        WHEN DocType.CashierFlow = 2 THEN( -1 * DocumentsBodys.Total )
        ELSE 0.00000
    END) AS SalesTotal
FROM DocumentsBodys
    LEFT JOIN XConfigDocumentsTypes AS DocType 
            ON DocType.Id = DocumentsBodys.DocumentTypeId 
     LEFT JOIN XConfigDocumentsSeries 
           ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId 
     LEFT JOIN Users AS usr 
            ON usr.Id = DocumentsBodys.ServiceTaxUserId
   WHERE 	(
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
)
 AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>  
 AND  
    DocumentsBodys.ServiceTaxValue > 0
    AND DocumentsBodys.SaleZoneAreaObjectId < 1000000
GROUP BY 
    DocumentsBodys.ServiceTaxUserId, DATE(CloseDate)
ORDER BY 
    DocumentsBodys.ServiceTaxUserId; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        /// <summary>
        /// Same grouping and filters as GetMySql, but each line value is rounded to 2 decimals
        /// before summing, through ROUND(x * 100) / 100. Example: 1.235 becomes ROUND(123.5) / 100
        /// = 1.24, then gets its sign. The added 0.000000 keeps the results fractional.
        /// </summary>
        private string GetSqlLite()
        {
            //Enviar como parametros las fechas para el uso de indices.

            return
                $@"SELECT 
    DocumentsBodys.ServiceTaxUserId AS UserId, 
    usr.Name As UserName,  
    DATE(CloseDate) AS CloseDate,   
    SUM(CASE 
        WHEN DocType.CashierFlow = 1  THEN( ROUND(DocumentsBodys.ServiceTaxValue * 100.00) / 100.000 ) + 0.000000
        WHEN DocType.CashierFlow = 2  THEN( ( -1 ) * ( ( ROUND(DocumentsBodys.ServiceTaxValue * 100.000 ) / 100.000 ) + 0.000000 ) )
        ELSE 0.00000
    END) AS ServiceTax, 
    SUM(CASE 
        WHEN DocType.CashierFlow = 1 THEN( ( ROUND(DocumentsBodys.Total * 100.000 ) / 100.000 ) + 0.000000)
        WHEN DocType.CashierFlow = 2 THEN( ( -1 ) * ( ROUND(DocumentsBodys.Total * 100.000 ) / 100.000 ) + 0.000000 )
        ELSE 0.00000
    END) AS SalesTotal
FROM DocumentsBodys
    LEFT JOIN XConfigDocumentsTypes AS DocType 
            ON DocType.Id = DocumentsBodys.DocumentTypeId 
     LEFT JOIN XConfigDocumentsSeries 
           ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
    LEFT JOIN Users AS usr 
           ON usr.Id = DocumentsBodys.ServiceTaxUserId
   WHERE 	(
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
)
 AND DocType.DocumentType = {(int)_documentType} <<CERTIFICATIONNUMBER>>  
 AND  
    DocumentsBodys.ServiceTaxValue > 0
    AND DocumentsBodys.SaleZoneAreaObjectId < 1000000
GROUP BY 
    DocumentsBodys.ServiceTaxUserId, DATE(CloseDate)
ORDER BY 
    DocumentsBodys.ServiceTaxUserId; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        #endregion
    }
}
