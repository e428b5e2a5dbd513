/*
 * Builds the ecotax report. It lists each document line that has an ecotax child line for one
 * chosen ecotax item, created within a date range. SetupParams, run by the constructor, registers
 * the ecotax lookup and a start and end date pair that defaults to the previous calendar quarter.
 * Refresh runs GetQuery through ReportDataProvider.GetInstance() with ParameterGroups, whose
 * ParamHolder names match the placeholders in the filter. It then maps each row through
 * GetValuesFromDataTable into _values and raises ReportRefreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    [ClassTranslation((int)CoreTranslationTable.Classes_EcotaxValues)]
    [ReportDataType(typeof(EcotaxReportData))]
    public class EcoTaxReport : ReportBase
    {
        /// <summary>
        /// Starts empty so Values is not null before the first Refresh. Refresh and SetValues
        /// replace the whole list rather than adding to it.
        /// </summary>
        private List<EcotaxReportData> _values = new List<EcotaxReportData>();
        private ObservableCollection<Column> _columns;
        /// <summary>
        /// The parameter fields are kept so that GetQuery can read their ParamHolder strings when
        /// it builds the filter.
        /// </summary>
        private ReportParameterLookup<string, RalnoRa.Entities.ItemEcoTax> _ecotaxParam;
        private ReportParameter<Date> _startDateParam;
        private ReportParameter<Date> _endDateParam;

        public EcoTaxReport()
        {
            _columns = typeof(EcotaxReportData).GetColumns();
            AutoGenerate = true;
            // SetupParams must run here so the parameter fields are set before GetQuery reads
            // them.
            SetupParams();
        }

        private void SetupParams()
        {
            _ecotaxParam = new ReportParameterLookup<string, RalnoRa.Entities.ItemEcoTax>
            {
                Caption = Language.Translate((int)EcoTaxTranslationTable.ECOTAX),
                ParamHolder = "@ecotax",
                Dynamic = false,
                ShowOnWidget = true
            };

            ParameterGroups.Add(new ReportParameterGroup("Ecotaxa")
            {
                Parameters = new List<ReportParameter>
                {
                    _ecotaxParam
                }
            });

            Date todayDate = Date.Today;
            // Gives the index of the quarter before the current one. For a day in May, (4 / 3 + 1)
            // - 1 = 1, the first quarter; for a day in February it gives 0.
            int trimester = ((todayDate.Month - 1) / 3 + 1) - 1;
            int year = todayDate.Year;

            // A result of 0 means today falls in the first quarter, so the previous quarter is the
            // fourth quarter of last year.
            if (trimester < 1)
            {
                trimester = 4;
                year--;
            }

            // Gives the first month of that quarter: quarter 4 gives (4 - 1) * 3 + 1 = 10, so the
            // range starts on October 1.
            int monthStart = ((trimester - 1) * 3) + 1;
            DateTime startDate = new DateTime(year, monthStart, 1);
            // Adding three months and stepping back one day gives the quarter's last day whatever
            // the month lengths, e.g. October 1 gives December 31.
            DateTime endDatetime = startDate.AddMonths(3).AddDays(-1);

            _startDateParam = new ReportParameter<Date>
            {
                Name = "startDate",
                Caption = Language.Translate((int)CoreTranslationTable.Common_StartDate),
                Value = (Date)startDate,
                ParamHolder = "@startDate",
                Dynamic = false,
                ShowOnWidget = true
            };

            _endDateParam = new ReportParameter<Date>
            {
                Name = "endDate",
                Caption = Language.Translate((int)CoreTranslationTable.Common_EndDate),
                Value = (Date)endDatetime,
                ParamHolder = "@endDate",
                Dynamic = false,
                ShowOnWidget = true
            };

            ParameterGroups.Add(new ReportParameterGroup("Período")
            {
                Parameters = new List<ReportParameter>
                {
                    _startDateParam,
                    _endDateParam
                }
            });
        }

        public override string Name => Language.Translate((int)EcoTaxTranslationTable.MODULE_NAME_NAV);

        public override IList Values => _values;

        public override Type ValuesType => typeof(EcotaxReportData);

        public override ObservableCollection<Column> Columns => _columns;

        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        /// <summary>
        /// If the provider returns null, the earlier _values stay. ReportRefreshed is raised either
        /// way.
        /// </summary>
        public override void Refresh()
        {
            var data = Data.ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);

            if (data != null)
            {
                _values = (List<EcotaxReportData>)GetValuesFromDataTable(data);
            }

            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public override ReportQuery GetQuery()
        {
            ReportQuery query = new ReportQuery();

            // Each row pairs a document line with a child line of ItemType 15 through ParentGuid.
            // The inner joins drop lines that have no such child or no matching item, and a line
            // with two such children appears twice. The left join keeps items that have no
            // complement of type 4, leaving ItemTax null. UnitPrice is derived per line, e.g. a
            // net total of 30 over quantity 3 gives 10.
            query.Sql = @"SELECT
                    line.CreationDate as CreateDate,
                    eco.ItemKeyId as EcoItemKeyId,
                    xcdt.KeyId as DocumentTypeKeyId,
                    line.serieid as SerieId,
                    line.number as Number,
                    line.itemkeyId as ItemKeyId,
                    line.Quantity as Quantity,
                    line.TotalNetAmount as TotalNetAmount,
                    line.TotalNetAmount/line.Quantity as UnitPrice,
                    items.capacity as Capacity,
                    ic.quantity as ItemTax,
                    eco.TotalNetAmount as EcotaxValue,
                    line.Documentguid AS DocumentGuid
                FROM
                    documentsbodys AS line
                    INNER JOIN documentsbodys AS eco ON eco.ParentGuid = line.guid AND eco.ItemType = 15
                    INNER JOIN items ON items.KeyId = line.ItemkeyId
                    LEFT JOIN itemsComplements as ic ON ic.ItemKeyId = items.KeyId and ic.complementType = 4
                    INNER JOIN xconfigdocumentstypes as xcdt ON line.DocumentTypeId = xcdt.id " + ReportQuery.WHERE_CLAUSE + @" ORDER BY line.CreationDate";

            // Casting CreationDate to DATE makes both bounds whole days, so a line created late on
            // the end date is still included.
            query.WhereClause = "WHERE eco.ItemKeyId = " + _ecotaxParam.ParamHolder
                + " AND CAST(line.CreationDate AS DATE) >= " + _startDateParam.ParamHolder
                + " AND CAST(line.CreationDate AS DATE) <= " + _endDateParam.ParamHolder;

            query.DataTableName = "EcotaxReport";

            return query;
        }

        /// <summary>
        /// Field&lt;T&gt; throws on DBNull for the non-nullable columns, so such a row sends the
        /// whole load to the catch. Only ItemTax is tested for null first.
        /// </summary>
        public override IList GetValuesFromDataTable(DataTable data)
        {
            List<EcotaxReportData> retVal = new List<EcotaxReportData>();

            try
            {
                if (data != null)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        var reportLine = new EcotaxReportData()
                        {
                            CreateDate = row.Field<DateTime>("CreateDate"),
                            EcoItemKeyId = row["EcoItemKeyId"].ToString(),
                            DocumentTypeKeyId = row["DocumentTypeKeyId"].ToString(),
                            SerieId = row["SerieId"].ToString(),
                            Number = row.Field<int>("Number"),
                            ItemKeyId = row["ItemKeyId"].ToString(),
                            Quantity = row.Field<decimal>("Quantity"),
                            TotalNetAmount = row.Field<decimal>("TotalNetAmount"),
                            UnitPrice = row.Field<decimal>("UnitPrice"),
                            Capacity = row.Field<decimal>("Capacity"),
                            ItemTax = row.IsNull("ItemTax") ? null : row.Field<decimal?>("ItemTax"),
                            EcotaxValue = row.Field<decimal>("EcotaxValue"),
                            DocumentGuid = row["DocumentGuid"].ToString()
                        };

                        // DocShortName is built only when the type key is non-empty, SerieId
                        // parses to a positive integer and Number is positive. Otherwise it stays
                        // unset; for example, a SerieId of "0" or "A" skips it.
                        if (!string.IsNullOrEmpty(reportLine.DocumentTypeKeyId)
                            && int.TryParse(reportLine.SerieId, out int serieId)
                            && serieId > 0
                            && reportLine.Number > 0)
                        {
                            reportLine.DocShortName = RalnoRa.Entities.DocumentIdentifier.GenerateIdentifier(reportLine.DocumentTypeKeyId, serieId, reportLine.Number);
                        }

                        retVal.Add(reportLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and null is returned instead of the rows read so far.
                RalnoRa.Utils.Log.Write(ex);

                return null;
            }

            return retVal;
        }

        /// <summary>
        /// The cast needs a List&lt;EcotaxReportData&gt; or null; any other IList throws
        /// InvalidCastException.
        /// </summary>
        public override void SetValues(IList values)
        {
            _values = (List<EcotaxReportData>)values;
        }

        public override string ReportGuid => "171BAD17-9A63-439B-85FE-604C99C50EAD";
    }
}
