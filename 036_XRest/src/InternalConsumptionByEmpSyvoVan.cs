/*
 * Totals document lines per entity and item. Each document body line is joined to its header by
 * document type, series and number. The lines are then filtered by close date, time windows and
 * document type, and grouped. GetQuery chooses between two SQL texts based on the configured
 * database type, and both texts apply the same filters and grouping. The grid columns repeat the
 * grouped aliases, so the summed Quantity and Total appear beside the entity and item they belong
 * to.
 */
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	[ClassTranslation(14434)]
	public class InternalConsumptionByEmpSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Its integer value is written into both queries as the xt.DocumentType that rows must
		/// match.
		/// </summary>
		RalnoRa.Entities.EDocumentType _documentType;
		#region Constructors

		public InternalConsumptionByEmpSyvoVan() : base()
		{
			_gridColumns.Add(new XDctrGridViewColumn.Settings("EntityKeyId", typeof(string), true)
			{
				Caption = Language.Translate(4255),
				HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("EntityDescription", typeof(string), true)
			{
				Caption = Language.Translate(4256),
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string), true)
			{
				Caption = Language.Translate(14043),
				HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string), true)
			{
				Caption = Language.Translate(1102),
			});
			// Quantity and Total show the grouped sums from the query, not single line values.
			_gridColumns.Add(new XDctrGridViewColumn.Settings("Quantity", typeof(decimal), true)
			{
				Caption = Language.Translate(10302),
				Format = QuantityFormat
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true)
			{
				Caption = Language.Translate(10752),
				Format = TotalFormat
			});
		}

		#endregion

		public override string Name
		{
			get { return Language.Translate(14434); }
		}

		private readonly System.Collections.Generic.List<XDctrGridViewColumn.Settings> _gridColumns =
			new System.Collections.Generic.List<XDctrGridViewColumn.Settings>();
		public override System.Collections.Generic.List<XDctrGridViewColumn.Settings> GridColumns
		{
			get { return _gridColumns; }
		}

		/// <summary>
		/// Both branches return a query with the same column aliases, so the grid columns fit
		/// either database.
		/// </summary>
		public override ReportQuery GetQuery()
		{
			if(IniFile.DbType == DbTypes.SQLITE)
				return new ReportQuery() { Sql = GetSqlLite()};
			else
				return new ReportQuery() { Sql = GetMySql()};
		}

		/// <summary>
		/// Grouping on entity key and description plus item key and description gives one row per
		/// entity and item pair. An entity consuming the same item across several documents
		/// therefore yields a single summed row.
		/// </summary>
		private string GetMySql()
		{
			// Each line total is rounded to 2 decimals before summing, so three lines of 0.333
			// give 0.99 rather than 1.00. Because the WHERE clause tests dh and xt columns, body
			// lines without a header or type row are dropped despite the left joins. The close
			// date must fall in the date range and its time in one of the two windows. A series
			// condition on CertificationNumber is added only when TerminalAplicationSeriesCriteria
			// is non-empty, and the header's DocumentTypeId must equal the configured
			// ICDocumentTypeId.
			return $@"
									select
										EntityKeyId,
										EntityDescription,
										ItemKeyId,
										ItemDescription,
										sum(Quantity) as Quantity,
										sum(round(total,2)) as Total
										from
										(
											select
												xt.KeyId,
												dh.SerieId,
												dh.Number,
												dh.EntityKeyId as EntityKeyId,
												dh.EntityDescription as EntityDescription,
												db.CreationDate,
												db.ItemKeyId as ItemKeyId,
												db.ItemDescription as ItemDescription,
												db.Quantity as Quantity,
												db.TotalAmount as Total
												from DocumentsBodys db
												left join DocumentsHeaders dh on
													db.DocumentTypeId = dh.DocumentTypeId and
													db.SerieId = dh.SerieId and
													db.Number = dh.Number
												left join XConfigDocumentsTypes xt on
													dh.DocumentTypeId = xt.Id
												left join XConfigDocumentsSeries on
													dh.SerieId = XConfigDocumentsSeries.Id
												WHERE  
												 ( 
												 	(DATE(db.CloseDate) >= DATE(@initialDate) AND DATE(db.CloseDate) <= DATE(@finalDate)) 
												 	AND  
												 	( 
												 		TIME(db.CloseDate) >= TIME(@initialTime) and TIME(db.CloseDate) <= TIME(@initialSecondTime) 
												 		OR 
												 		TIME(db.CloseDate) >= TIME(@finalSecondTime) and TIME(db.CloseDate) <= TIME(@finalTime) 
												 	) 
												 ) 
												 AND xt.DocumentType = {(int)_documentType} {(!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "")} 
												 AND dh.DocumentTypeId = {GlobalVars.GlobalXConfigBE.ICDocumentTypeId} 
										) as Tabx
										group by
											EntityKeyId,
											EntityDescription,
											ItemKeyId,
											ItemDescription";
		}

		private string GetSqlLite()
		{
			// Same selection, filters and grouping as GetMySql, except the line total is read as
			// TotalAmount without the db alias and the series join is written with its condition
			// reversed.
			return $@"
									select
										EntityKeyId,
										EntityDescription,
										ItemKeyId,
										ItemDescription,
										sum(Quantity) as Quantity,
										sum(round(total,2)) as Total
										from
										(
											select
												xt.KeyId,
												dh.SerieId,
												dh.Number,
												dh.EntityKeyId as EntityKeyId,
												dh.EntityDescription as EntityDescription,
												db.CreationDate,
												db.ItemKeyId as ItemKeyId,
												db.ItemDescription as ItemDescription,
												db.Quantity as Quantity,
												TotalAmount as Total
												from DocumentsBodys db
												left join DocumentsHeaders dh on
													db.DocumentTypeId = dh.DocumentTypeId and
													db.SerieId = dh.SerieId and
													db.Number = dh.Number
												left join XConfigDocumentsTypes xt on
													dh.DocumentTypeId = xt.Id
												LEFT JOIN XConfigDocumentsSeries 
												        ON XConfigDocumentsSeries.Id = dh.SerieId 
												 WHERE  
												 ( 
												 	(DATE(db.CloseDate) >= DATE(@initialDate) AND DATE(db.CloseDate) <= DATE(@finalDate)) 
												 	AND  
												 	( 
												 		TIME(db.CloseDate) >= TIME(@initialTime) and TIME(db.CloseDate) <= TIME(@initialSecondTime) 
												 		OR 
												 		TIME(db.CloseDate) >= TIME(@finalSecondTime) and TIME(db.CloseDate) <= TIME(@finalTime) 
												 	) 
												 ) 
												 AND xt.DocumentType = {(int)_documentType} {(!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "")} 
												 AND dh.DocumentTypeId = {GlobalVars.GlobalXConfigBE.ICDocumentTypeId}
										) as Tabx
										group by
											EntityKeyId,
											EntityDescription,
											ItemKeyId,
											ItemDescription";
		}

	}
}
