/*
 * Builds a grid report of document body lines, each joined to its header, document type and
 * series, keeping lines closed within a date range and inside either of two daily time windows.
 * The constructor fixes the grid columns, whose names must match the aliases of the select, and
 * registers the series parameter only when one is configured. GetQuery returns SQL for the
 * configured database engine, and both variants sort rows by entity key, then creation date. The
 * document type and header type id are written into the SQL text, while the series criteria travel
 * as @seriesCriteria.
 */
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(14435)]
    public class InternalConsumptionDetailSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and written straight into the WHERE clause of both queries as the
        /// xt.DocumentType filter.
        /// </summary>
        EDocumentType _documentType;
        /// <summary>
        /// Column definitions in display order; each name must equal a select alias so the grid can
        /// bind it, and each type must match what the query returns, which is why SerieId and
        /// Number are cast to char there.
        /// </summary>
        private System.Collections.Generic.List<XDctrGridViewColumn.Settings> _gridColumns = new System.Collections.Generic.List<XDctrGridViewColumn.Settings>();

        /// <summary>
        /// Value is read once from the terminal configuration when the report object is created; a
        /// null or empty value turns the series filter off.
        /// </summary>
        ReportParameter<string> _seriesCriteria = new ReportParameter<string>()
        {
            ParamHolder = "@seriesCriteria",
            Value = IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
        };

        public InternalConsumptionDetailSyvoVan()
        {

            _gridColumns.Add(new XDctrGridViewColumn.Settings("Document", typeof(string)) { Caption = Language.Translate(4256), Visible = false });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("DocumentType", typeof(string)) { Caption = Language.Translate(5041) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("SerieId", typeof(string)) { Caption = Language.Translate(10449) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Number", typeof(string)) { Caption = Language.Translate(20064) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("EntityKeyId", typeof(string)) { Caption = Language.Translate(4255), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("EntityDescription", typeof(string)) { Caption = Language.Translate(4256) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("CreationDate", typeof(System.DateTime)) { Caption = Language.Translate(13016), Format = DateFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string)) { Caption = Language.Translate(14043) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string)) { Caption = Language.Translate(1102) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Quantity", typeof(decimal)) { Caption = Language.Translate(10302), Format = QuantityFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal)) { Caption = Language.Translate(10752), Format = TotalFormat });

            // Registering the parameter only when HasSeriesCriteria is true keeps it in step with
            // the SQL, which emits the @seriesCriteria placeholder under the same test.
            if (HasSeriesCriteria)
                ExtraParams.Add(_seriesCriteria);
        }

        public override string Name
        {
            get
            {
                return Language.Translate(14435);
            }

        }

        public override System.Collections.Generic.List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        private bool HasSeriesCriteria => !string.IsNullOrEmpty(_seriesCriteria.Value);

        public override ReportQuery GetQuery()
        {

            // Any DbType other than SQLite falls back to the MySQL text.
            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery() { Sql = GetSqlLite() };

            return new ReportQuery() { Sql = GetMySql() };
        }

        private string GetMySql() =>
                $@"
						select
                            CONCAT(xt.KeyId, ' ', dh.SerieId, '/', dh.Number) AS Document,
							xt.KeyId as DocumentType,
							cast(dh.SerieId as char(11)) as SerieId,
							cast(dh.Number as char(11)) as Number,
							dh.EntityKeyId,
							dh.EntityDescription,
							db.CreationDate AS CreationDate,
							db.ItemKeyId,
							db.ItemDescription,
							db.Quantity,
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
								 AND xt.DocumentType = {(int)_documentType} {(HasSeriesCriteria ? " and xconfigdocumentsseries.CertificationNumber = @seriesCriteria" : "")}  AND dh.DocumentTypeId = {GlobalVars.GlobalXConfigBE.ICDocumentTypeId}
							order by
								dh.EntityKeyId,
								db.CreationDate;";

        /// <summary>
        /// Same columns, filters and order as GetMySql, with || in place of CONCAT; change both
        /// texts together, since the grid binds to the same aliases.
        /// </summary>
        private string GetSqlLite() =>
                $@"
						select
                            (xt.KeyId || ' ' || dh.SerieId || '/' || dh.Number) as Document,
							xt.KeyId as DocumentType,
							cast(dh.SerieId as char(11)) as SerieId,
							cast(dh.Number as char(11)) as Number,
							dh.EntityKeyId,
							dh.EntityDescription,
							db.CreationDate,
							db.ItemKeyId,
							db.ItemDescription,
							db.Quantity,
							db.TotalAmount as Total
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
								 AND xt.DocumentType = {(int)_documentType} {(HasSeriesCriteria ? " and xconfigdocumentsseries.CertificationNumber = @seriesCriteria" : "")}  AND dh.DocumentTypeId = {GlobalVars.GlobalXConfigBE.ICDocumentTypeId}
							order by
								dh.EntityKeyId,
								db.CreationDate;";

    }
}
