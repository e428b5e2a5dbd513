/*
 * Lists every document in the date and time range that carries a discount, one row per user and
 * document, with header-level and line-level discount amounts and the document total. The query
 * unions document headers, credited to the closing user, with document lines, credited to the
 * creating user. It then groups by user and document and drops groups whose summed discount is not
 * above zero. GetQuery picks the SQLite or MySQL text by database type, and both texts filter by
 * the integer value of the document type and, when the terminal sets one, by series certification
 * number.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
namespace XRest
{
    /// <summary>
    /// Discount by user.
    /// </summary>
    [ClassTranslation( 203 )]
	public class DescountByUserSyvoVan : SyvoVanBase
	{
		#region Private members

        /// <summary>
        /// Its integer value is written into both SQL texts as the only document type kept.
        /// </summary>
        private EDocumentType _documentType;
        private List<Settings> _gridColumns = new List<Settings>( );

        #endregion //Private members


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DescountByUserSyvoVan"/> class.
        /// </summary>
        public DescountByUserSyvoVan ( )
		{
            _gridColumns.Add( new Settings( "UserId", typeof( string ), true, false ) {
                Caption = Language.Translate( 6006 ),
                HorizontalAlignment = HAlignment.right
            } );
            _gridColumns.Add( new Settings( "UserName", typeof( string ), true, false ) {
                Caption = Language.Translate( 10012 )
            } );
            _gridColumns.Add( new Settings( "DocumentId", typeof( string ), true, false ) {
                Caption = Language.Translate( 10412 ),
                HorizontalAlignment = HAlignment.center
            } );
            // The captions append the current currency symbol, read when the report object is
            // constructed.
            _gridColumns.Add( new Settings( "TotalDiscount", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 4287 ) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")",
                Format = TotalFormat
            } );
            _gridColumns.Add( new Settings( "OtherDiscountTotal", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 14192 ) + " " + Language.Translate( 20088 ) + "(" + GlobalVars.GlobalActualCurrency.Symbol + ")",
                Format = TotalFormat
            } );

            // DocumentTotal comes only from the header part of the union, so line totals are not
            // added on top of the document total.
            _gridColumns.Add( new Settings( "DocumentTotal", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 10202 ) + "(" + GlobalVars.GlobalActualCurrency.Symbol + ")",
                Format = TotalFormat
            } );
        }
		#endregion //Constructors

		/// <summary>
		/// Gets the report name.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
            get { return Language.Translate( 203 ); }
		}

        public override List<Settings> GridColumns { get { return _gridColumns; } }

        public override ReportQuery GetQuery ( ) {
            if( IniFile.DbType == DbTypes.SQLITE ) {
                return new ReportQuery( ) { Sql = GetSqlLite( ) };
            }

            return new ReportQuery( ) { Sql = GetMySql( ) };
        }


        /// <summary>
        /// For a header, p = DiscountValue - PaymentDivisionDiscount is used as a percentage, and
        /// the discount value reduces to (TotalTaxes + TotalIncome) * p / 100. With 200 and p = 10
        /// that gives 20, and OtherDiscountTotal is |Total - 180|, so a Total of 170 gives 10. For
        /// a line, the value is RetailPrice * Quantity * Discount / 100, so 5 * 2 at 10 gives 1. A
        /// document whose lines were created by a user other than the closing user yields one row
        /// per user.
        /// </summary>
        private string GetMySql ( ) {

            // The whole text is wrapped in parentheses, so .Replace acts on the full statement. A
            // null or empty series criteria removes the placeholder; otherwise its raw text is
            // compared with XConfigDocumentsSeries.CertificationNumber. LIKE 'Header' has no
            // wildcard, so it matches only the header rows of the union.
            return
(@"SELECT 
    cast(Docs.UserId as char(11)) AS UserId,
    Usr.Name AS UserName,
    CONCAT( docType.KeyId, ' ', Docs.SerieId, '/', Docs.Number ) AS DocumentId,
    SUM(Docs.DiscountValue) AS TotalDiscount,
    SUM(Docs.OtherDiscountTotal) AS OtherDiscountTotal,
    SUM(CASE WHEN IsFrom LIKE 'Header' THEN Docs.Total ELSE 0 END) AS DocumentTotal
  FROM ( SELECT 
    'Header' as IsFrom,
    DocumentTypeId,
    SerieId,
    Number,
    CloseUserId AS UserId,
    (DiscountValue - PaymentDivisionDiscount) AS Discount, 
	 (TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))) as DiscountValue,
    Abs(Total - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))))  as OtherDiscountTotal,
    Total 
  FROM DocumentsHeaders 
 WHERE  
 (
	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
 ) 
 UNION ALL 
SELECT 
    'Body' as IsFrom,
    DocumentTypeId,
    SerieId,
    Number,
    CreationUserId AS UserId,
    Discount, 
    ((RetailPrice * Quantity) * ( cast(discount as decimal(18,6)) / 100.00) ) AS DiscountValue, 
        0 as OtherDiscountTotal,
    Total 
  FROM DocumentsBodys 
 WHERE  
 (
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
 ) 
 ) AS Docs 
 LEFT JOIN XConfigDocumentsTypes AS docType
        ON docType.Id = Docs.DocumentTypeId

 LEFT JOIN XConfigDocumentsSeries
         ON XConfigDocumentsSeries.Id = Docs.SerieId 
 LEFT JOIN Users AS Usr
        ON Usr.Id = Docs.UserId 

 WHERE DocType.DocumentType = " + ((int)(_documentType)).ToString() + " <<CERTIFICATIONNUMBER>> " + @"
 GROUP BY Docs.UserId, Docs.DocumentTypeId, Docs.SerieId, Docs.Number  
      HAVING SUM(Docs.DiscountValue) > 0; ").Replace( "<<CERTIFICATIONNUMBER>>" , !string.IsNullOrEmpty( IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria ) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "" );
        }


        /// <summary>
        /// Matches GetMySql except for SQLite syntax. Here || concatenates the document id, and
        /// adding 0.000000 makes SQLite return a REAL result even where the stored values are whole
        /// numbers.
        /// </summary>
        private string GetSqlLite ( ) {

            return
(@"SELECT 
    cast(Docs.UserId as char(11)) AS UserId,
    Usr.Name AS UserName,
    ( docType.KeyId || ' ' || Docs.SerieId || '/' || Docs.Number ) AS DocumentId,
    SUM(Docs.DiscountValue) AS TotalDiscount,
    SUM(Docs.OtherDiscountTotal) AS OtherDiscountTotal,
    SUM(CASE WHEN IsFrom LIKE 'Header' THEN Docs.Total ELSE 0 END) AS DocumentTotal
  FROM ( SELECT 
    'Header' as IsFrom,
    DocumentTypeId,
    SerieId,
    Number,
    CloseUserId AS UserId,
    ((DiscountValue - PaymentDivisionDiscount) + 0.000000) AS Discount,
    (TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))) + 0.000000 as DiscountValue,
    Abs(Total - ((TotalTaxes + TotalIncome) - ((TotalTaxes + TotalIncome) * ((DiscountValue - PaymentDivisionDiscount) / 100.00))))  as OtherDiscountTotal,
    Total 
  FROM DocumentsHeaders 
 WHERE  
 (
	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
 ) 
 UNION ALL 
SELECT 
    'Body' as IsFrom,
    DocumentTypeId,
    SerieId,
    Number,
    CreationUserId AS UserId,
    Discount, 
    ((RetailPrice * Quantity) * ( (cast(discount as decimal(18,6)) + 0.000000) / 100.00) ) AS DiscountValue, 
        0 as OtherDiscountTotal,
    Total 
  FROM DocumentsBodys 
 WHERE  
 (
	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))
	AND 
	(
		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)
	)
 ) 
 ) AS Docs 
 LEFT JOIN XConfigDocumentsTypes AS docType
        ON docType.Id = Docs.DocumentTypeId
 LEFT JOIN XConfigDocumentsSeries 
          ON XConfigDocumentsSeries.Id = Docs.SerieId 
 LEFT JOIN Users AS Usr
        ON Usr.Id = Docs.UserId 

 WHERE DocType.DocumentType = " + ((int)(_documentType)).ToString() + " <<CERTIFICATIONNUMBER>> " + @"
 GROUP BY Docs.UserId, Docs.DocumentTypeId, Docs.SerieId, Docs.Number  
      HAVING SUM(Docs.DiscountValue) > 0; ").Replace( "<<CERTIFICATIONNUMBER>>" , !string.IsNullOrEmpty( IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria ) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "" );
        }
    }
}
