/*
 * Lists B2B document operations from the history table, joining in the related document header,
 * entity and user. The constructor registers four filters: initial and final dates, operation
 * type, and entity. GetQuery builds the optional filter fragments into the query's WhereClause,
 * and the Sql text marks where that clause belongs with ReportQuery.WHERE_CLAUSE. Refresh executes
 * the query, maps the rows by column name through GetValuesFromDataTable, and raises
 * ReportRefreshed; any failure there is logged and rethrown. The data class turns the raw
 * operation and status enums into display text through OperationHolder and Status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// Report data class for B2B document operations listing.
    /// </summary>
    [ClassTranslation(47000)]
    public class B2BDocumentOperationsReportData
    {
        /// <summary>
        /// Document type identifier (hidden, used for link).
        /// </summary>
        [Browsable(false)]
        public int DocumentTypeId { get; set; }

        /// <summary>
        /// Document serie identifier (hidden, used for link).
        /// </summary>
        [Browsable(false)]
        public int SerieId { get; set; }

        /// <summary>
        /// Document number (hidden, used for link).
        /// </summary>
        [Browsable(false)]
        public int Number { get; set; }

        /// <summary>
        /// Document GUID (hidden, used for link).
        /// </summary>
        [Browsable(false)]
        public string DocumentGuid { get; set; }

        /// <summary>
        /// Document identifier (type + serie + number) with link.
        /// </summary>
        [DisplayNameLocalized(35268)]
        [EntityLinkCellTemplate("DocumentKeyId", DocTypeField.HeaderIdGuid, "DocumentGuid")]
        [ColumnWidth(50)]
        public string DocumentIdentifier { get; set; }

        /// <summary>
        /// External document identifier (from B2B entity).
        /// </summary>
        [DisplayNameLocalized(47291)]
        [ColumnWidth(50)]
        public string ExternalDocumentIdentifier { get; set; }

        /// <summary>
        /// Entity KeyId for linking to entity details.
        /// </summary>
        [EntityType(typeof(Entity), "EntityKeyId")]
        [EntityLinkCellTemplate(typeof(Entity))]
        [DisplayNameLocalized(35016)]
        [ColumnWidth(70)]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringToIntSort)]
        public string EntityKeyId { get; set; }

        /// <summary>
        /// Entity name with sensitive data control.
        /// </summary>
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Name), "EntityKeyId")]
        [DisplayNameLocalized(35017)]
        [ColumnWidth(150)]
        public string EntityName { get; set; }

        /// <summary>
        /// Operation type (hidden, used for display conversion).
        /// </summary>
        [Browsable(false)]
        public B2BDocumentOperationType Operation { get; set; }

        /// <summary>
        /// Operation display description.
        /// </summary>
        [DisplayNameLocalized(47292)]
        [ColumnWidth(120)]
        public string OperationHolder
        {
            // Computed on every read from Operation, so it always reflects whatever value the
            // mapping stored there.
            get { return EnumExtensions.GetEnumDisplayName(Operation); }
        }

        /// <summary>
        /// Operation date and time.
        /// </summary>
        [DisplayNameLocalized(47293)]
        [DateCellTemplate(true, false)]
        [ColumnWidth(150)]
        public DateTime OperationDate { get; set; }

        /// <summary>
        /// User display name.
        /// </summary>
        [DisplayNameLocalized(47297)]
        [ColumnWidth(150)]
        public string UserName { get; set; }

        /// <summary>
        /// Operation status (hidden, used for display conversion).
        /// </summary>
        [Browsable(false)]
        public B2BDocumentOperationStatus StatusId { get; set; }

        /// <summary>
        /// Operation status display description.
        /// </summary>
        [DisplayNameLocalized(47295)]
        [ColumnWidth(120)]
        public string Status
        {
            get
            {
                // A Done status is worded according to the operation type. A Done operation
                // outside Update, Make and Remove breaks out of the switch and gets the same
                // fallback text as any status other than Done, Error or Queued.
                switch (StatusId)
                {
                    case B2BDocumentOperationStatus.Done:
                        switch (Operation)
                        {
                            case B2BDocumentOperationType.Update: return Language.Translate(47285);
                            case B2BDocumentOperationType.Make: return Language.Translate(47286);
                            case B2BDocumentOperationType.Remove: return Language.Translate(47287);
                        }
                        break;
                    case B2BDocumentOperationStatus.Error:
                        return Language.Translate(47288);
                    case B2BDocumentOperationStatus.Queued:
                        return Language.Translate(47289);
                }
                return Language.Translate(47290);
            }
        }

        /// <summary>
        /// Terminal identifier.
        /// </summary>
        [DisplayNameLocalized(47294)]
        [ColumnWidth(25)]
        public int TerminalId { get; set; }
    }

    /// <summary>
    /// Report class for B2B document operations listing from xdb2bdocumentoperationshistory.
    /// </summary>
    [ClassTranslation(47298)]
    [ReportDataType(typeof(B2BDocumentOperationsReportData))]
    public class B2BDocumentOperationsReport : ReportBase
    {
        /// <summary>
        /// Built once in the constructor from the attributes of B2BDocumentOperationsReportData and
        /// returned unchanged by Columns.
        /// </summary>
        private ObservableCollection<Column> _columns;

        /// <summary>
        /// Initial date filter parameter.
        /// </summary>
        private ReportParameter<RalnoRa.Framework.Date> _initialDate;

        /// <summary>
        /// Final date filter parameter.
        /// </summary>
        private ReportParameter<RalnoRa.Framework.Date> _finalDate;

        /// <summary>
        /// Operation type filter parameter.
        /// </summary>
        private ReportParameterList<int> _operationType;

        /// <summary>
        /// Entity filter parameter.
        /// </summary>
        private ReportParameterLookup<string, Entity> _entity;

        /// <summary>
        /// Report values collection.
        /// </summary>
        private List<B2BDocumentOperationsReportData> _values = new List<B2BDocumentOperationsReportData>();

        public B2BDocumentOperationsReport()
        {
            // The parameter fields must exist before GetQuery runs, and GetQuery dereferences
            // _operationType and _entity.
            SetupParameters();
            _columns = typeof(B2BDocumentOperationsReportData).GetColumns();
        }

        private void SetupParameters()
        {
            // The default range runs from one month before now up to now. The placeholder names
            // here are written literally into WhereClause, so renaming one means changing the
            // other as well.
            _initialDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "InitialDate",
                Description = Language.Translate(32989),
                Caption = Language.Translate(32970),
                Value = DateTime.Now.AddMonths(-1),
                ParamHolder = "@p_initialDate",
                Dynamic = false,
                ShowOnWidget = true
            };

            _finalDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "FinalDate",
                Description = Language.Translate(32990),
                Caption = Language.Translate(32971),
                Value = DateTime.Now,
                ParamHolder = "@p_finalDate",
                Dynamic = false,
                ShowOnWidget = true
            };
            // The date group lists the two dates. The operation-type and entity filters go into a
            // second, uncaptioned group further down.
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972))
            {
                Parameters = new List<ReportParameter>(2) { _initialDate, _finalDate }
            });

            // Operation type filter
            _operationType = new ReportParameterList<int>()
            {
                Name = "OperationType",
                Description = Language.Translate(47303),
                Caption = Language.Translate(47303),
                ParamHolder = "@p_operationType",
                Value = 0,
                Dynamic = false,
                ValueList = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(0, Language.Translate(47299)),
                    new KeyValuePair<int, string>((int)B2BDocumentOperationType.Make, Language.Translate(47300)),
                    new KeyValuePair<int, string>((int)B2BDocumentOperationType.Update, Language.Translate(47301)),
                    new KeyValuePair<int, string>((int)B2BDocumentOperationType.Remove, Language.Translate(47302))
                },
                ShowOnWidget = true
            };

            // Entity filter
            _entity = new ReportParameterLookup<string, Entity>()
            {
                Name = "Entity",
                Caption = Language.Translate(33025),
                Value = string.Empty,
                ParamHolder = "@p_entityKeyId",
                Dynamic = false,
                ShowOnWidget = true
            };

            // A value of 0 for the operation type and an empty entity key each switch off their
            // own filter in GetQuery, so the default settings apply only the date range.
            ParameterGroups.Add(new ReportParameterGroup()
            {
                Parameters = new List<ReportParameter>(2) { _operationType, _entity }
            });
        }

        public override string Name
        {
            get { return Language.Translate(47298); }
        }

        public override string ReportGuid
        {
            get { return "F7D8650D-A54E-4900-8707-80AF5F5DCFBB"; }
        }

        public override IList Values
        {
            get { return _values; }
        }

        public override Type ValuesType
        {
            get { return typeof(B2BDocumentOperationsReportData); }
        }

        public override ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public override void Refresh()
        {
            // Errors from GetQuery, the provider or the mapping are logged and then rethrown, so
            // the caller still sees them, and ReportRefreshed is skipped in that case. A null
            // table keeps the previous rows but still raises the event.
            try
            {
                var dataTable = ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);

                if (dataTable != null)
                {
                    _values = (List<B2BDocumentOperationsReportData>)GetValuesFromDataTable(dataTable);
                }

                ReportRefreshed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception er)
            {
                Log.Write("B2BDocumentOperationsReport: Error refreshing report", er, nameof(B2BDocumentOperationsReport));
                throw;
            }
        }

        public override ReportQuery GetQuery()
        {
            // The fragment is added only when the value is greater than 0, so 0 ("all operations")
            // adds nothing. It names @p_operationType literally rather than reading
            // _operationType.ParamHolder.
            string operationFilter = _operationType.Value > 0
                ? " AND oh.OperationId = @p_operationType "
                : string.Empty;

            // A null or empty entity key leaves the entity condition out, so every entity is
            // listed.
            string entityFilter = !string.IsNullOrEmpty(_entity.Value)
                ? " AND oh.EntityKeyId = @p_entityKeyId "
                : string.Empty;

            // The LEFT JOINs keep history rows even when the document, entity or user is missing;
            // those rows carry nulls that the mapping replaces with fallbacks. Results are sorted
            // by operation date in ascending order. The column aliases must match the names read
            // in GetValuesFromDataTable.
            var query = new ReportQuery
            {
                Sql = $@" SELECT

     dh.Guid,
     dh.DocumentTypeId,
     dh.SerieId,
     dh.Number,
     oh.ExternalDocumentIdentifier,
     oh.OperationDate,
     oh.OperationId,
     oh.StatusId,
     oh.TerminalId,
     e.KeyId AS EntityKeyId,
     e.Name AS EntityName,
     u.Name AS UserName

 FROM 
     xdb2bdocumentoperationshistory AS oh
     LEFT JOIN documentsheaders     AS dh ON dh.Guid = oh.DocumentGuid
     LEFT JOIN entities             AS e  ON e.KeyId = oh.EntityKeyId
     LEFT JOIN users                AS u  ON u.Id = oh.UserId

 {ReportQuery.WHERE_CLAUSE}

 ORDER BY 
     oh.OperationDate;
",
                WhereClause = $@"    WHERE 
         DATE(oh.OperationDate) BETWEEN @p_initialDate AND @p_finalDate
         {operationFilter}
         {entityFilter}",
                DataTableName = nameof(B2BDocumentOperationsReport),
            };

            return query;
        }

        /// <summary>
        /// Reads every column by name, so column order is irrelevant. A null table gives an empty
        /// list. If a row fails to parse, the rows mapped before it are kept and returned after the
        /// error is logged.
        /// </summary>
        public override IList GetValuesFromDataTable(System.Data.DataTable dataTable)
        {
            var ret = new List<B2BDocumentOperationsReportData>();

            if (dataTable == null) return ret;

            try
            {
                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    var item = new B2BDocumentOperationsReportData();

                    // Row data
                    item.DocumentGuid = row.GetValueOrFallback<string>("Guid");
                    item.DocumentTypeId = row.GetValueOrFallback<int>("DocumentTypeId");
                    item.SerieId = row.GetValueOrFallback<int>("SerieId");
                    item.Number = row.GetValueOrFallback<int>("Number");

                    // Document Identifier generation
                    if (item.DocumentTypeId > 0 && item.SerieId > 0 && item.Number > 0)
                    {
                        // Built only when type, serie and number are all positive. For a history
                        // row with no matching header, DocumentIdentifier stays null and the other
                        // fields keep their fallbacks.
                        item.DocumentIdentifier = new DocumentIdentifier(item.DocumentTypeId, item.SerieId, item.Number).ToString();
                    }

                    // External Identifier and Navigation
                    item.ExternalDocumentIdentifier = row.GetValueOrFallback<string>("ExternalDocumentIdentifier");
                    item.EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId");
                    item.EntityName = row.GetValueOrFallback<string>("EntityName");

                    // Operation & Status
                    item.Operation = (B2BDocumentOperationType)row.GetValueOrFallback<int>("OperationId");
                    item.OperationDate = row.GetValueOrFallback<DateTime>("OperationDate");
                    item.UserName = row.GetValueOrFallback<string>("UserName");
                    // The raw ints are cast to the enums without any range check. An unknown
                    // status code therefore gets the fallback text from Status.
                    item.StatusId = (B2BDocumentOperationStatus)row.GetValueOrFallback<int>("StatusId");
                    item.TerminalId = row.GetValueOrFallback<int>("TerminalId");

                    ret.Add(item);
                }
            }
            catch (Exception ex)
            {
                Log.Write("B2BDocumentOperationsReport: Error parsing data table", ex, nameof(B2BDocumentOperationsReport));
            }

            return ret;
        }

        public override void SetValues(IList values)
        {
            // The cast requires a List<B2BDocumentOperationsReportData>; any other IList type
            // throws.
            _values = (List<B2BDocumentOperationsReportData>)values;
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }
    }
}
