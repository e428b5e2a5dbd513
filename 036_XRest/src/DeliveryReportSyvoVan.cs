/*
 * Lists delivery-tax sales per delivery employee and close day. For closed documents of one
 * document type that have a DeliveryStatus row flagged as delivery tax, it sums the document
 * total, the paid amount and the delivery tax value. The class supplies only the grid columns, the
 * name and the query text, and the query's column aliases match the Field names of the grid
 * columns. GetQuery picks the SQLite or MySQL form by database type, and an optional
 * certification-number filter from the terminal configuration is spliced into either text.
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
    /// Delivery by delivery man.
    /// </summary>
    [ClassTranslation( 20166 )]
    public class DeliveryReportSyvoVan : SyvoVanBase
    {
        #region Private members

        /// <summary>
        /// Its integer value is written into both SQL texts as the document type the query keeps.
        /// </summary>
        private EDocumentType _documentType;
        private List<Settings> _gridColumns = new List<Settings>( );

        #endregion //Private members


        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryReportSyvoVan"/> class.
        /// </summary>
        public DeliveryReportSyvoVan( )
        {
            // UserId is a string column because both queries cast DeliveryEmployeeId to char(11).
            _gridColumns.Add( new Settings( "UserId", typeof( string ), true, false ) {
                Caption = Language.Translate( 10325 ),
                HorizontalAlignment = HAlignment.right
            } );
            _gridColumns.Add( new Settings( "UserName", typeof( string ), true, false ) {
                Caption = Language.Translate( 103 )
            } );
            _gridColumns.Add( new Settings( "CloseDate", typeof( DateTime ), true, false ) {
                Caption = Language.Translate( 10151 ),
                HorizontalAlignment = HAlignment.right
            } );
            // This column holds the summed DeliveryTaxValue of the matching delivery status rows.
            _gridColumns.Add( new Settings( "ServiceTax", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 43139 ),
                Format = TotalFormat
            } );
            // SalesTotal is the sum of document totals and Total the sum of paid amounts, so the
            // two can differ within one row.
            _gridColumns.Add( new Settings( "SalesTotal", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 43140 ),
                Format = TotalFormat
            } );
            _gridColumns.Add( new Settings( "Total", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 43144 ),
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
            get { return Language.Translate( 20166 ); }
        }

        public override List<Settings> GridColumns { get { return _gridColumns; } }

        public override ReportQuery GetQuery( )
        {
            if( IniFile.DbType == DbTypes.SQLITE )
            {
                return new ReportQuery( ) { Sql = GetSqlLite( ) };
            }

            return new ReportQuery( ) { Sql = GetMySql( ) };
        }

        /// <summary>
        /// Rows are grouped by employee and calendar day of CloseDate, so an employee active on
        /// three days in the range gets three rows. The .Replace binds only to the last string
        /// literal, the one holding the &lt;&lt;CERTIFICATIONNUMBER&gt;&gt; placeholder, so the
        /// placeholder must stay in that literal. When the terminal's series criteria is null or
        /// empty the placeholder is removed; otherwise a CertificationNumber comparison with the
        /// setting's raw text is added inside the document-type condition.
        /// </summary>
        private string GetMySql( )
        {

            return @"SELECT 
                            SUM(DH.Total) as SalesTotal,
                            SUM(DH.PaidAmount) as Total,
                            SUM(DS.DeliveryTaxValue) as ServiceTax,
                            cast(DS.DeliveryEmployeeId as char(11)) as UserId,
                            DS.DeliveryEmployeeName as UserName,
                            DH.CloseDate as CloseDate,
                            date_format(DH.CloseDate,'%Y-%m-%d') AS DATE
                            FROM DocumentsHeaders as DH
                            INNER JOIN DeliveryStatus as DS ON DS.HeaderGuid = DH.Guid
                            LEFT JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = DH.DocumentTypeId
                            LEFT JOIN XConfigDocumentsSeries ON XConfigDocumentsSeries.Id = DH.SerieId
                            WHERE 
                            (DS.IsDeliveryTax = 1) AND
                            (DATE(DH.Closedate) >= DATE(@initialDate) AND DATE(DH.Closedate) <= DATE(@finalDate)) AND
                            ( TIME(DH.CloseDate) >= TIME(@initialTime) and TIME(DH.CloseDate) <= TIME(@initialSecondTime) OR
                              TIME(DH.CloseDate) >= TIME(@finalSecondTime) and TIME(DH.CloseDate) <= TIME(@finalTime) ) AND
                            (DocType.DocumentType = " + ( (int)_documentType ).ToString() + " <<CERTIFICATIONNUMBER>>) \r\n                            GROUP BY DS.DeliveryEmployeeId, DATE(DH.CloseDate) ".Replace( "<<CERTIFICATIONNUMBER>>" , !string.IsNullOrEmpty( IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria ) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "" );
        }

        /// <summary>
        /// Same statement as GetMySql except that strftime builds the DATE column in place of
        /// date_format, so keep both texts in step.
        /// </summary>
        private string GetSqlLite( )
        {
            return @"SELECT 
                            SUM(DH.Total) as SalesTotal,
                            SUM(DH.PaidAmount) as Total,
                            SUM(DS.DeliveryTaxValue) as ServiceTax,
                            cast(DS.DeliveryEmployeeId as char(11)) as UserId,
                            DS.DeliveryEmployeeName as UserName,
                            DH.CloseDate as CloseDate,
                            strftime('%Y-%m-%d',DH.CloseDate) AS DATE
                            FROM DocumentsHeaders as DH
                            INNER JOIN DeliveryStatus as DS ON DS.HeaderGuid = DH.Guid
                            LEFT JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = DH.DocumentTypeId
                            LEFT JOIN XConfigDocumentsSeries ON XConfigDocumentsSeries.Id = DH.SerieId
                            WHERE 
                            (DS.IsDeliveryTax = 1) AND
                            (DATE(DH.Closedate) >= DATE(@initialDate) AND DATE(DH.Closedate) <= DATE(@finalDate)) AND
                            ( TIME(DH.CloseDate) >= TIME(@initialTime) and TIME(DH.CloseDate) <= TIME(@initialSecondTime) OR
                              TIME(DH.CloseDate) >= TIME(@finalSecondTime) and TIME(DH.CloseDate) <= TIME(@finalTime) ) AND
                            (DocType.DocumentType = " + ( (int)_documentType ).ToString() + " <<CERTIFICATIONNUMBER>>) \r\n                            GROUP BY DS.DeliveryEmployeeId, DATE(DH.CloseDate) ".Replace( "<<CERTIFICATIONNUMBER>>" , !string.IsNullOrEmpty( IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria ) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "" );


        }
    }
}
