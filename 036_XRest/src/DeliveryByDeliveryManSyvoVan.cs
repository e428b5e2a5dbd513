/*
 * Builds a two-level delivery report with one summary row per delivery employee, each followed by
 * one row per delivery that employee made, carrying totals, discounts, delivery-tax and
 * service-tax amounts. Refresh runs the two statements from GetQuery in one batch, passing the
 * base class's parameter groups plus the delivery-tax group id that the constructor adds to
 * ExtraParams. GetTableValuesFromDataSet then turns both result sets into a single DataTable whose
 * Id and ParentId columns, named by MasterDetail, link each delivery row to its employee row.
 * GetQuery picks the SQLite or MySQL text from the configured database type.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
namespace XRest
{
    /// <summary>
    /// Delivery by delivery man.
    /// </summary>
    [ClassTranslation( 14060 )]
	public class DeliveryByDeliveryManSyvoVan : SyvoVanBase
	{
		#region Private members

        /// <summary>
        /// These name the two int key columns added to every result table. Employee rows carry
        /// their employee id in Id and 0 in ParentId, while delivery rows carry a generated Id and
        /// their employee's id in ParentId.
        /// </summary>
        private Tuple<string, string> _masterDetail = new Tuple<string, string>( "Id", "ParentId" );
        private List<Settings> _gridColumns = new List<Settings>( );
        private ReportParameter<int> _groupTax = new ReportParameter<int>( ) {
            ParamHolder = "@p_groupTaxId",
            Value = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.DeliveryTaxesGroupId
        };
        #endregion //Private members


        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryByDeliveryManSyvoVan"/> class.
        /// </summary>
        public DeliveryByDeliveryManSyvoVan ( )
		{
            // The Field names given here are the exact column names GetTableValuesFromDataSet
            // writes into, so renaming one needs the matching change there. The order here is also
            // the column order of the result table.
            _gridColumns.Add( new Settings( "UserId", typeof( string ), true, false ) {
                Caption = "Id",
                HorizontalAlignment = HAlignment.right
            } );
            _gridColumns.Add( new Settings( "UserName", typeof( string ), true, false ) {
                Caption = Language.Translate( 14059 )
            } );
            _gridColumns.Add( new Settings( "DeliveryId", typeof( string ), true, false ) {
                Caption = "Id",
                HorizontalAlignment = HAlignment.right
            } );
            _gridColumns.Add( new Settings( "Descount", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 4287 ),
                Format = TotalFormat
            } );
            _gridColumns.Add( new Settings( "DeliveryTax", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 363 ),
                Format = TotalFormat
            } );
            _gridColumns.Add( new Settings( "ServiceTax", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 12256 ),
                Format = TotalFormat
            } );
            _gridColumns.Add( new Settings( "Total", typeof( decimal ), true, false ) {
                Caption = Language.Translate( 10202 ),
                Format = TotalFormat
            } );

            // Refresh passes ExtraParams with the query, so this is what puts @p_groupTaxId among
            // the bound parameters.
            ExtraParams.Add( _groupTax );
		}
		#endregion //Constructors

		/// <summary>
		/// Gets the report name.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
            get { return Language.Translate( 14060 ); }
		}

        public override Tuple<string, string> MasterDetail { get { return _masterDetail; } }
        public override List<Settings> GridColumns { get { return _gridColumns; } }

        public override void Refresh ( ) {
            // Runs before the query executes, so ParameterGroups already holds whatever this sets
            // when it is passed below.
            RefreshParameters( );

            try {
                ValuesTable = GetTableValuesFromDataSet( ReportDataProvider.GetInstance( ).ExecuteMultipleQuery( GetQuery( ), this.ParameterGroups, ExtraParams ) );
                // The layout table is cleared with each new value table, so nothing built from the
                // previous data stays alongside it.
                _layoutValuesTable = null;
            }
            catch( Exception ex ) {
                // On failure both tables are cleared before the exception is passed on, so the
                // report keeps no result from an earlier run.
                ValuesTable = null;
                _layoutValuesTable = null;

                throw ex;
            }
        }


        /// <summary>
        /// Returns a table with the grid columns plus Id and ParentId. When result set 0 is missing
        /// or empty, the table has those columns and no rows.
        /// </summary>
        private System.Data.DataTable GetTableValuesFromDataSet ( System.Data.DataSet dataSet ) {
            System.Data.DataTable result = new System.Data.DataTable( );

            for( int i = 0; i < _gridColumns.Count; i++ ) {
                result.Columns.Add( _gridColumns[i].Field, _gridColumns[i].DataType );
            }

            result.Columns.Add( _masterDetail.Item1, typeof( int ) );
            result.Columns.Add( _masterDetail.Item2, typeof( int ) );


            if( dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 ) {
                try {
                    // When the first loop ends, this holds the largest employee id, so
                    // delivery-row ids can start above it.
                    int index = 0;
                    Dictionary<int, KeyValuePair<System.Data.DataRow, HashSet<System.Data.DataRow>>> pairs = new Dictionary<int, KeyValuePair<System.Data.DataRow, HashSet<System.Data.DataRow>>>( );

                    foreach( System.Data.DataRow row in dataSet.Tables[0].Rows ) {
                        var drId = Convert.ToInt32( row["DeliveryEmployeeId"] );

                        if( drId > index ) {
                            index = drId;
                        }

                        System.Data.DataRow firstRow = result.NewRow( );
                        firstRow["Id"] = drId;
                        // ParentId 0 marks a top-level row. The query keeps only employee ids
                        // above 0, so no employee row points at another employee row.
                        firstRow["ParentId"] = 0;
                        firstRow["UserId"] = row["DeliveryEmployeeId"].ToString( );
                        firstRow["UserName"] = row["DeliveryEmployeeName"];
                        firstRow["Total"] = row["Total"];
                        firstRow["Descount"] = row["Descount"];
                        firstRow["DeliveryTax"] = row["DeliveryTax"];
                        firstRow["ServiceTax"] = row["ServiceTax"];

                        // Each employee id appears once because the first statement groups by
                        // DeliveryEmployeeId. The empty set collects that employee's delivery rows
                        // in the next loop.
                        pairs.Add( drId, new KeyValuePair<System.Data.DataRow, HashSet<System.Data.DataRow>>( firstRow, new HashSet<System.Data.DataRow>( ) ) );
                    }

                    // Delivery-row Ids start one past the largest employee id, so no delivery row
                    // shares an Id with an employee row. For employees 3 and 7, the deliveries get
                    // Ids 8, 9, 10 and so on.
                    index++;

                    foreach( System.Data.DataRow row in dataSet.Tables[1].Rows ) {
                        var drId = Convert.ToInt32( row["MotoBoyId"] );

                        // Delivery rows leave UserId and UserName empty; the employee is shown
                        // only on the parent row.
                        System.Data.DataRow firstRow = result.NewRow( );
                        firstRow["Id"] = index++;
                        firstRow["ParentId"] = drId;
                        firstRow["DeliveryId"] = row["DeliveryId"];
                        firstRow["Total"] = row["Total"];
                        firstRow["Descount"] = row["Descount"];
                        firstRow["DeliveryTax"] = row["DeliveryTax"];
                        firstRow["ServiceTax"] = row["ServiceTax"];

                        // Both statements share the same date, time and employee filters, so the
                        // employee of each delivery row already has an entry from the first loop.
                        pairs[drId].Value.Add( firstRow );
                    }

                    // Rows are added to the table only here, each employee row followed directly
                    // by its own delivery rows, and the table keeps that order.
                    foreach( var pair in pairs ) {
                        result.Rows.Add( pair.Value.Key );

                        foreach( var value in pair.Value.Value ) {
                            result.Rows.Add( value );
                        }
                    }
                }
                catch {
                }
            }

            return result;
        }

        /// <summary>
        /// SQLITE selects the SQLite text; every other database type gets the MySQL text.
        /// </summary>
        public override ReportQuery GetQuery ( ) {
            if( IniFile.DbType == DbTypes.SQLITE ) {
                return new ReportQuery( ) { Sql = GetSqlLite( ) };
            }

            return new ReportQuery( ) { Sql = GetMySql( ) };
        }


        private string GetMySql ( ) {

            // Two statements are run in one batch. Result set 0 holds the per-employee totals and
            // result set 1 the per-delivery totals, and the reader above depends on that order.
            // The date and the time of day are checked separately, so a delivery counts only if
            // its time falls inside the hours on a day of the date range; hours that run over
            // midnight are taken in the two windows of SyvoVanBase.
            return
@"SELECT 
	  DL.DeliveryEmployeeId AS DeliveryEmployeeId, 
	  US.Name as DeliveryEmployeeName, 
	  SUM(bodys.Total) AS Total, 
	  SUM(bodys.TotalDiscounts) AS Descount, 
	  SUM(CASE WHEN bodys.ItemGroupId = @p_groupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
	  SUM(bodys.ServiceTaxValue) AS ServiceTax 
 FROM Delivery as DL  
   LEFT JOIN DocumentsBodys as bodys
         ON bodys.Number = DL.DocumentNumber 
	   AND bodys.SerieId = DL.SerieId
	   AND bodys.DocumentTypeId = DL.DocumentTypeId 
  LEFT JOIN Users as US
         ON DL.DeliveryEmployeeId = US.Id
WHERE DATE( DL.CreationDate ) >= DATE(@initialDate) 
      AND ( TIME( DL.CreationDate ) >= TIME(@initialTime) AND TIME( DL.CreationDate ) <= TIME(@initialSecondTime)
      OR TIME( DL.CreationDate ) >= TIME(@finalSecondTime) AND TIME( DL.CreationDate ) <= TIME(@finalTime) )
      AND 
      DATE( DL.CreationDate ) <= DATE(@finalDate) 
      AND DL.DeliveryEmployeeId > 0
GROUP BY DL.DeliveryEmployeeId;

SELECT  
	del.DeliveryEmployeeId AS MotoBoyId,
	del.Id AS DeliveryId,
	SUM(bodys.Total) AS Total, 
	SUM(bodys.TotalDiscounts) AS Descount, 
	SUM(CASE WHEN bodys.ItemGroupId = @p_groupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
	SUM(bodys.ServiceTaxValue) AS ServiceTax
FROM     documentsbodys AS bodys
	LEFT JOIN Delivery AS del
		 ON bodys.Number = del.DocumentNumber 
		AND bodys.SerieId = del.SerieId
		AND bodys.DocumentTypeId = del.DocumentTypeId
WHERE del.Id IS NOT NULL
      AND 
	   DATE( del.CreationDate ) >= DATE(@initialDate) 
      AND ( TIME( del.CreationDate ) >= TIME(@initialTime) AND TIME( del.CreationDate ) <= TIME(@initialSecondTime)
      OR TIME( del.CreationDate ) >= TIME(@finalSecondTime) AND TIME( del.CreationDate ) <= TIME(@finalTime) )
      AND 
      DATE( del.CreationDate ) <= DATE(@finalDate) 
      AND del.DeliveryEmployeeId > 0
GROUP BY del.Id; ";
        }


        /// <summary>
        /// Holds the same two statements as GetMySql, since the DATE and TIME functions they use
        /// exist in both databases. An edit to one must be repeated in the other to keep the result
        /// sets alike.
        /// </summary>
        private string GetSqlLite ( ) {

            return
@"SELECT 
	  DL.DeliveryEmployeeId AS DeliveryEmployeeId, 
	  US.Name as DeliveryEmployeeName, 
	  SUM(bodys.Total) AS Total, 
	  SUM(bodys.TotalDiscounts) AS Descount, 
	  SUM(CASE WHEN bodys.ItemGroupId = @p_groupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
	  SUM(bodys.ServiceTaxValue) AS ServiceTax 
 FROM Delivery as DL  
   LEFT JOIN DocumentsBodys as bodys
         ON bodys.Number = DL.DocumentNumber 
	   AND bodys.SerieId = DL.SerieId
	   AND bodys.DocumentTypeId = DL.DocumentTypeId 
  LEFT JOIN Users as US
         ON DL.DeliveryEmployeeId = US.Id
WHERE DATE( DL.CreationDate ) >= DATE(@initialDate) 
      AND ( TIME( DL.CreationDate ) >= TIME(@initialTime) AND TIME( DL.CreationDate ) <= TIME(@initialSecondTime)
      OR TIME( DL.CreationDate ) >= TIME(@finalSecondTime) AND TIME( DL.CreationDate ) <= TIME(@finalTime) )
      AND 
      DATE( DL.CreationDate ) <= DATE(@finalDate) 
      AND DL.DeliveryEmployeeId > 0
GROUP BY DL.DeliveryEmployeeId; 

SELECT  
	del.DeliveryEmployeeId AS MotoBoyId,
	del.Id AS DeliveryId,
	SUM(bodys.Total) AS Total, 
	SUM(bodys.TotalDiscounts) AS Descount, 
	SUM(CASE WHEN bodys.ItemGroupId = @p_groupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
	SUM(bodys.ServiceTaxValue) AS ServiceTax
FROM     documentsbodys AS bodys
	LEFT JOIN Delivery AS del
		 ON bodys.Number = del.DocumentNumber 
		AND bodys.SerieId = del.SerieId
		AND bodys.DocumentTypeId = del.DocumentTypeId
WHERE del.Id IS NOT NULL
      AND 
	   DATE( del.CreationDate ) >= DATE(@initialDate) 
      AND ( TIME( del.CreationDate ) >= TIME(@initialTime) AND TIME( del.CreationDate ) <= TIME(@initialSecondTime)
      OR TIME( del.CreationDate ) >= TIME(@finalSecondTime) AND TIME( del.CreationDate ) <= TIME(@finalTime) )
      AND 
      DATE( del.CreationDate ) <= DATE(@finalDate) 
      AND del.DeliveryEmployeeId > 0
GROUP BY del.Id; ";
        }
    }
}
