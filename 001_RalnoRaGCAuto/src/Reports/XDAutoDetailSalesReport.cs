/*
 * Builds a per-line sales report of documents tied to vehicle records and holds the rows, the
 * current selection and the vehicle summary shown beside them. The constructor registers the
 * filter parameters: plate, date range, customer key range, document type choice and whether
 * issued or cancelled line tables are read. Refresh copies the date and customer values into their
 * ParamValue fields, builds the SQL with GetQuery, runs it through ReportDataProvider and maps the
 * DataTable into rows with GetValuesFromDataTable. SelectedItem and ReportSummaryData share
 * _selectedItem and _vehicle, so picking a row for another vehicle makes the summary reload that
 * vehicle by plate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Auto.Reports
{
    /// <summary>
    /// Report over XDAutoDetailSalesData rows; each row is one document line joined with its
    /// customer, item group, payment type and vehicle data.
    /// </summary>
    [ReportDataType(typeof(XDAutoDetailSalesData))]
    [ClassTranslation(40471)]
    public class XDAutoDetailSalesReport : ReportBase
    {
        #region Properties

        /// <summary>
        /// Last row picked in the grid; ReportSummaryData reads its PlateNumber when no plate
        /// filter entity is chosen.
        /// </summary>
        private XDAutoDetailSalesData _selectedItem;
        private ObservableCollection<Column> _columns;

        private ReportParameter<RalnoRa.Framework.Date> _initialDate;
        private ReportParameter<RalnoRa.Framework.Date> _finalDate;
        private ReportParameterLookup<string, Entity> _initialCustomer;
        private ReportParameterLookup<string, Entity> _finalCustomer;
        private ReportParameterLookup<string, Vehicle> _vehicle;
        private ReportParameterList<int> _docs;
        private ReportParameterList<string> _bodyTable;
        /// <summary>
        /// Starts empty so Values never returns null before the first Refresh; replaced by Refresh
        /// when the query returns a table and by SetValues.
        /// </summary>
        private List<XDAutoDetailSalesData> _values = new List<XDAutoDetailSalesData>();

        #endregion

        #region Constructors
        public XDAutoDetailSalesReport()
        {
            // Groups are added in this order: plate, dates, customers, then documents; the column
            // list is read from the row type independently of the parameters.
            SetupParams();
            _columns = RalnoRa.Framework.Extensions.GetColumns(typeof(XDAutoDetailSalesData));
            SelectedItems = new ObservableCollection<object>();
        }
        #endregion

        #region Methods

        public override object SelectedItem
        {
            get => _selectedItem;
            set
            {
                XDAutoDetailSalesData temp = (XDAutoDetailSalesData)value;
                // Summary change is raised only when no plate entity is chosen in the filter, the
                // new row is not null, and either nothing was selected before or its VehicleId
                // differs; selecting two lines of vehicle 7 in a row raises it once.
                if (temp != null && _vehicle.SelectedEntity == null && (_selectedItem == null || (_selectedItem != null && temp.VehicleId != _selectedItem.VehicleId)))
                {
                    _selectedItem = temp;
                    RaisePropertyChanged("ReportSummaryData");
                }
                // The field is always updated, null included, but a null or same-vehicle selection
                // raises no notification.
                _selectedItem = temp;
            }
        }

        private void SetupParams()
        {
            // Empty Value means no plate condition; GetQuery adds the Matricula test only when
            // this Value is non-empty.
            this._vehicle = new ReportParameterLookup<string, Vehicle>
            {
                Name = "vehicle",
                ParamHolder = "@_vehicle",
                Caption = "Matrícula",
                Value = string.Empty
            };
            this.ParameterGroups.Add(new ReportParameterGroup("Tabela")
            {
                Parameters = new List<ReportParameter>() {
                    this._vehicle
                }
            });

            // Default range runs from one month before today up to today, both ends included by
            // the DATE comparisons in GetQuery.
            this._initialDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "InitialDate",
                Description = Language.Translate(32989),
                Caption = Language.Translate(32970),
                ParamHolder = "@initialDate",
                Value = RalnoRa.Framework.Date.Today.AddMonths(-1),
                Dynamic = false
            };
            this._finalDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "EndDate",
                Description = Language.Translate(32990),
                Caption = Language.Translate(32971),
                ParamHolder = "@finalDate",
                Value = RalnoRa.Framework.Date.Today,
                Dynamic = false
            };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972))
            {
                Parameters = new List<ReportParameter>(2) { _initialDate, _finalDate }
            });

            // Lower customer bound; it is compared with db.EntityKeyId by >=, so "0" as default
            // sits at the start of the range.
            _initialCustomer = new ReportParameterLookup<string, Entity>
            {
                Name = "InitialCustomer",
                Caption = Language.Translate(33019),
                Value = "0",
                ParamHolder = "@initialCustomer",
                Dynamic = false
            };

            // Upper customer bound; the default depends on the sort configuration flag: nine 9s
            // when set, nine Zs otherwise, compared with db.EntityKeyId by <=.
            _finalCustomer = new ReportParameterLookup<string, Entity>
            {
                Name = "FinalCustomer",
                Caption = Language.Translate(33020),
                Value = GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber ? "999999999" : "ZZZZZZZZZ",
                ParamHolder = "@finalCustomer",
                Dynamic = false
            };

            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(33021))
            {
                Parameters = new List<ReportParameter>(2) { _initialCustomer, _finalCustomer }
            });

            this._docs = new ReportParameterList<int>();
            this._docs.Caption = Language.Translate(33071);
            // Values 0, -1, -2 and -3 are special choices that GetQuery turns into document-type
            // conditions; configured document type ids follow and filter on one exact id.
            _docs.ValueList.Add(new KeyValuePair<int, string>(0, Language.Translate(33072)));
            _docs.ValueList.Add(new KeyValuePair<int, string>(-1, Language.Translate(32253)));
            _docs.ValueList.Add(new KeyValuePair<int, string>(-2, Language.Translate(37812)));
            _docs.ValueList.Add(new KeyValuePair<int, string>(-3, Language.Translate(32254)));
            foreach (XConfigDocumentsTypesBE vDoc in GlobalVars.GlobalListXConfigDocumentsTypes)
            {
                _docs.ValueList.Add(new KeyValuePair<int, string>(vDoc.Id, vDoc.Description));
            }
            // Zero is the default and adds no document-type condition at all.
            this._docs.Value = 0;

            _bodyTable = new ReportParameterList<string>();
            // The key of the chosen entry is written directly as the table name in the FROM clause
            // of GetQuery, so the two keys must be table names with the same columns.
            _bodyTable.ValueList.Add(new KeyValuePair<string, string>("documentsbodys", "Emitidos"));
            _bodyTable.ValueList.Add(new KeyValuePair<string, string>("docbodyscanceled", "Anulados"));
            // Issued lines are read by default.
            _bodyTable.Value = "documentsbodys";

            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(33070))
            {
                Parameters = new List<ReportParameter>() { _docs, _bodyTable }
            });
        }


        public override string Name
        {
            get
            {
                return "Análise de Consumos por Documento";
            }
        }

        public override IList Values
        {
            get
            {
                return _values;
            }
        }

        public override void Refresh()
        {
            // Dates become yyyy-MM-dd strings to match DATE(db.CloseDate) in the WHERE clause.
            _initialDate.ParamValue = _initialDate.Value.ToString("yyyy-MM-dd");
            _finalDate.ParamValue = _finalDate.Value.ToString("yyyy-MM-dd");
            // Customer bounds pass through unchanged as strings; the plate parameter's ParamValue
            // is not set here.
            _initialCustomer.ParamValue = _initialCustomer.Value;
            _finalCustomer.ParamValue = _finalCustomer.Value;

            // The query is rebuilt on every Refresh, so changes to the plate, document choice or
            // table take effect on the next run.
            var data = ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);
            if (data != null)
            {
                // When the provider returns null, the previous rows stay in _values.
                _values = (List<XDAutoDetailSalesData>)GetValuesFromDataTable(data);
            }

            // Listeners are notified even when no data came back.
            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public override Type ValuesType
        {
            get
            {
                return typeof(XDAutoDetailSalesData);
            }
        }

        public override ReportQuery GetQuery()
        {
            // Inner joins keep only lines whose header has an extra-field reference to an xdfree01
            // record; vehicle, reception and customer joins are LEFT, so missing data yields
            // DBNull columns that the mapper skips. The WHERE_CLAUSE marker takes the clause built
            // below.
            var Query = new ReportQuery
            {
                Sql = $@"SELECT
						DocType.KeyId AS DocumentTypeKeyId,
                        db.DocumentTypeId,
						DocType.Description AS DocumentTypeDescription,
						db.SerieId,
						db.Number,
                        BaseInfo.Marca,
                        BaseInfo.Modelo,
                        BaseInfo.Matricula,
                        ReceptionAuto.Kms As KmsEntrada,
                        extrainfo.Kms,
						db.Terminal,
						db.CloseDate,
						db.CreationUserId,
						CreationUser.Name AS CreationUserName,
						db.EntityKeyId,
                        Entity.Name AS CustomerName,
        				Entity.Vat AS CustomerVat,
						Entity.Address AS CustomerAddress,
						Entity.PostalCode AS CustomerPostalCode,
						Entity.City AS CustomerCity,
						Entity.State AS Entities,
						db.ItemKeyId,
						db.ItemDescription,
						db.ItemGroupId,
						ItemsGroups.Description AS ItemGroupDescription,
						db.ItemType,
						db.Quantity,
						db.RetailPrice,
						db.TaxValue,
						db.Discount,
						db.DiscountValue,
						db.TotalDiscounts,
						db.HoldingTaxValue,
						db.NetPrice,
						db.Total,
						db.TotalNetAmount,
						db.TotalTaxAmount,
						db.TotalAmount,
						db.TotalAmount + db.TotalDiscounts as TotalGrossAmount,
						db.PaymentType AS PaymentTypeId,
						XConfigPaymentTypes.Description AS PaymentTypeDescription,
						db.DiscountPercent1,
                        db.DiscountPercent2,
                        db.DiscountPercent3,
						db.Observation,
                        db.CurrencyId,
                        db.DocumentGuid,
                        Entity.SalesZoneId AS SalesZoneId,
                        ExtraTableRef.BaseTypeName,
                        ExtraTableRef.ExtraFieldRegistryId,
                        IF(saleszone.Description IS NULL, 'Sem Zona',saleszone.Description) AS SalesZoneName
					FROM {_bodyTable.Value} AS db
                    LEFT JOIN xconfigdocumentstypes AS DocType
                           ON DocType.Id = db.DocumentTypeId
					LEFT JOIN Users AS CreationUser
						   ON CreationUser.Id = db.CreationUserId
					LEFT JOIN ItemsGroups
						   ON ItemsGroups.Id = db.ItemGroupId
					LEFT JOIN XConfigPaymentTypes
						   ON XConfigPaymentTypes.Id = db.PaymentType 
                    LEFT JOIN Entities AS Entity 
                           ON db.EntityKeyId=Entity.KeyId
                    LEFT JOIN saleszone 
                           ON Entity.SalesZoneId = saleszone.Id 
                    INNER JOIN documentsHeaders as dh 
                           ON db.DocumentGuid = dh.guid
                    INNER JOIN documentextrafieldreference AS ExtraTableRef 
                           ON ExtraTableRef.DocGuid = dh.Guid 
					INNER JOIN (select id, keyid as VehicleId from xdfree01) as xdfree01
							ON ExtraTableRef.ExtraFieldRegistryId = xdfree01.id
                    LEFT JOIN baseinfo_xdfree01_extrafields AS BaseInfo 
                           ON BaseInfo.xdfree01_keyId = xdfree01.VehicleId
                    LEFT JOIN extrainfo_xdfree01_extrafields as extrainfo 
                           ON extrainfo.xdfree01_keyId = xdfree01.VehicleId
                    LEFT JOIN receptionauto_salesdocument_extrafields AS ReceptionAuto 
                           ON ReceptionAuto.SalesDocument_Guid = db.DocumentGuid {ReportQuery.WHERE_CLAUSE}
					ORDER BY db.CloseDate DESC, db.DocumentTypeId, db.SerieId, db.Number;",
                WhereClause = "<<WHERE>>",
                DataTableName = "DetailSalesReport"
            };
            // Only the ParamHolder names such as @initialDate are written into the text, not the
            // values; <<ID>> is a marker for the optional plate condition.
            string WhereClausePart1 = $@"WHERE(DATE(db.CloseDate) >= {_initialDate.ParamHolder} AND DATE(db.CloseDate ) <= {_finalDate.ParamHolder})
                            AND
                            (db.EntityKeyId >= {_initialCustomer.ParamHolder}) AND (db.EntityKeyId <= {_finalCustomer.ParamHolder})
                            AND
                            (ExtraTableRef.BaseTypeName = 'XDfree01') <<ID>> ";

            // A plate such as "AB-12-CD" replaces <<ID>> with an AND test on BaseInfo.Matricula;
            // an empty plate removes the marker.
            if (!string.IsNullOrEmpty(this._vehicle.Value))
            { 
                WhereClausePart1 = WhereClausePart1.Replace("<<ID>>", $" AND (BaseInfo.Matricula = {this._vehicle.ParamHolder})");
            } else
            {
                WhereClausePart1 = WhereClausePart1.Replace("<<ID>>", $"");
            }

            // The clause starts as the "<<WHERE>>" marker set above, so after this replace it
            // holds the full date, customer and vehicle condition.
            Query.WhereClause = Query.WhereClause.Replace("<<WHERE>>", WhereClausePart1);

            // Document choice -1 keeps types whose DocumentType is 0.
            if (_docs.Value == -1)
            {
                Query.WhereClause += " AND DocType.DocumentType = 0";
            }

            // Choice -2 keeps types whose InvoiceType is one of the listed codes.
            if (_docs.Value == -2)
            {
                Query.WhereClause += " AND DocType.InvoiceType IN ('FT','FS','FR','NC','ND')";
            }

            // Choice -3 keeps DocumentType 1; any positive value is a configured type id matched
            // exactly, and 0 falls through every branch with no extra condition.
            if (_docs.Value == -3)
            {
                Query.WhereClause += " AND DocType.DocumentType = 1";
            }
            else if (_docs.Value > 0)
            {
                Query.WhereClause += " AND db.DocumentTypeId = " + _docs.Value.ToString();
            }

            return Query;
        }

        public override ObservableCollection<Column> Columns => _columns;

        /// <summary>
        /// Each column is copied only when not DBNull, so absent values keep the row type's
        /// defaults; any exception is logged and the rows mapped before it are still returned.
        /// </summary>
        public override IList GetValuesFromDataTable(DataTable data)
        {
            List<XDAutoDetailSalesData> ret = new List<XDAutoDetailSalesData>();

            try
            {
                XDAutoDetailSalesData dsd;

                for (int i = 0; i < data.Rows.Count; i++)
                {
                    int iDocType = -1;

                    if (data != null)
                    {
                        var row = data.Rows[i];
                        dsd = new XDAutoDetailSalesData();
                        // DocumentGuid is read as a string and parsed into a Guid.
                        if (!row.IsNull("DocumentGuid")) dsd.Guid = new Guid(row.Field<string>("DocumentGuid"));
                        if (!row.IsNull("DocumentTypeKeyId")) dsd.TypeKeyId = row["DocumentTypeKeyId"].ToString();
                        if (!row.IsNull("SerieId")) dsd.Series = Convert.ToInt32(row["SerieId"]);
                        if (!row.IsNull("Number")) dsd.Number = Convert.ToInt32(row["Number"]);
                        // VehicleId holds the xdfree01 record id from the extra-field reference;
                        // SelectedItem compares it to decide whether the summary must reload.
                        if (!row.IsNull("ExtraFieldRegistryId")) dsd.VehicleId = Convert.ToInt32(row["ExtraFieldRegistryId"]);
                        if (!row.IsNull("Marca")) dsd.Brand = row["Marca"].ToString();
                        if (!row.IsNull("Modelo")) dsd.Model = row["Modelo"].ToString();
                        if (!row.IsNull("Matricula")) dsd.PlateNumber = row["Matricula"].ToString();
                        // KmsEntrada from the reception table goes to Kms, while the vehicle's own
                        // Kms goes to CurrentKms.
                        if (!row.IsNull("KmsEntrada")) dsd.Kms = Convert.ToInt32(row["KmsEntrada"]);
                        if (!row.IsNull("Kms")) dsd.CurrentKms = Convert.ToInt32(row["Kms"]);
                        if (!row.IsNull("Terminal")) dsd.Terminal = Convert.ToInt32(row["Terminal"]);
                        if (!row.IsNull("CloseDate")) dsd.CreateDate = Convert.ToDateTime(row["CloseDate"]);
                        if (!row.IsNull("CreationUserId")) dsd.CreationUserId = Convert.ToInt32(row["CreationUserId"]);
                        if (!row.IsNull("CreationUserName")) dsd.CreationUserName = row["CreationUserName"].ToString();
                        if (!row.IsNull("EntityKeyId")) dsd.EntityKeyId = row["EntityKeyId"].ToString();
                        if (!row.IsNull("CustomerName")) dsd.EntityDescription = row["CustomerName"].ToString();
                        if (!row.IsNull("CustomerVat")) dsd.EntityVat = row["CustomerVat"].ToString();
                        if (!row.IsNull("ItemKeyId")) dsd.ItemKeyId = row["ItemKeyId"].ToString();
                        if (!row.IsNull("ItemDescription")) dsd.ItemDescription = row["ItemDescription"].ToString();
                        if (!row.IsNull("ItemGroupId")) dsd.ItemGroupId = Convert.ToInt32(row["ItemGroupId"]);
                        if (!row.IsNull("ItemGroupDescription")) dsd.ItemGroupDescription = row["ItemGroupDescription"].ToString();
                        if (!row.IsNull("ItemType")) dsd.ItemType = Convert.ToInt32(row["ItemType"]);
                        if (!row.IsNull("Quantity")) dsd.Quantity = Convert.ToDecimal(row["Quantity"]);
                        if (!row.IsNull("RetailPrice")) dsd.RetailPrice = Convert.ToDecimal(row["RetailPrice"]);
                        if (!row.IsNull("TaxValue")) dsd.TaxValue = Convert.ToDecimal(row["TaxValue"]);
                        if (!row.IsNull("Discount")) dsd.Discount = row["Discount"].ToString();
                        if (!row.IsNull("DiscountPercent1")) dsd.DiscountPercent1 = Convert.ToDecimal(row["DiscountPercent1"]);
                        if (!row.IsNull("DiscountPercent2")) dsd.DiscountPercent2 = Convert.ToDecimal(row["DiscountPercent2"]);
                        if (!row.IsNull("DiscountPercent3")) dsd.DiscountPercent3 = Convert.ToDecimal(row["DiscountPercent3"]);
                        if (!row.IsNull("DiscountValue")) dsd.DiscountValue = Convert.ToDecimal(row["DiscountValue"]);
                        if (!row.IsNull("TotalDiscounts")) dsd.TotalDiscounts = Convert.ToDecimal(row["TotalDiscounts"]);
                        if (!row.IsNull("HoldingTaxValue")) dsd.HoldingTaxValue = Convert.ToDecimal(row["HoldingTaxValue"]);
                        if (!row.IsNull("NetPrice")) dsd.NetPrice = Convert.ToDecimal(row["NetPrice"]);
                        if (!row.IsNull("TotalNetAmount")) dsd.TotalNetAmount = Convert.ToDecimal(row["TotalNetAmount"]);
                        if (!row.IsNull("TotalTaxAmount")) dsd.TotalTaxAmount = Convert.ToDecimal(row["TotalTaxAmount"]);
                        if (!row.IsNull("TotalAmount")) dsd.TotalAmount = Convert.ToDecimal(row["TotalAmount"]);
                        if (!row.IsNull("Total")) dsd.Total = Convert.ToDecimal(row["Total"]);
                        if (!row.IsNull("TotalGrossAmount")) dsd.TotalGrossAmount = Convert.ToDecimal(row["TotalGrossAmount"]);
                        if (!row.IsNull("PaymentTypeId")) dsd.PaymentTypeId = Convert.ToInt32(row["PaymentTypeId"]);
                        if (!row.IsNull("PaymentTypeDescription")) dsd.PaymentTypeDescription = row["PaymentTypeDescription"].ToString();
                        if (!row.IsNull("Observation")) dsd.Observations = row["Observation"].ToString();
                        // Read by the name "SaleszoneId", while the query alias is SalesZoneId.
                        if (!row.IsNull("SaleszoneId")) dsd.SalesZoneId = Convert.ToInt32(row["SaleszoneId"]);
                        if (!row.IsNull("SalesZoneName")) dsd.SalesZoneName = row["SalesZoneName"].ToString();
                        if (!row.IsNull("CurrencyId")) dsd.CurrencyId = Convert.ToInt32(row["CurrencyId"]);
                        // Stays -1 when the type id is null, which blocks the short name below.
                        if (!row.IsNull("DocumentTypeId")) iDocType = row.Field<int>("DocumentTypeId");
                        // The short name is built only with a type id and positive series and
                        // number; type 3, series 1, number 42 gives DocumentIdentifier(3, 1, 42).
                        if (iDocType != -1 && dsd.Series > 0 && dsd.Number > 0)
                            dsd.DocShortName = new DocumentIdentifier(iDocType, dsd.Series, dsd.Number).ToString();
                        ret.Add(dsd);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return ret;
        }

        public override void SetValues(IList values)
        {
            // The cast requires a List<XDAutoDetailSalesData>; any other IList implementation
            // throws InvalidCastException.
            _values = (List<XDAutoDetailSalesData>)values;
        }

        /// <summary>
        /// Fixed identifier of this report; changing it makes it a different report to code that
        /// looks it up by this value.
        /// </summary>
        public override string ReportGuid => "AC8CC4BA-BA41-428C-AD65-29C098703394";


        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        /// <summary>
        /// A plate entity chosen in the filter takes precedence; otherwise the selected row's plate
        /// is looked up through VehicleProvider, and a failed lookup or no selection yields an
        /// empty Vehicle wrapping a new XDfree01, so the summary never gets null.
        /// </summary>
        public override object ReportSummaryData
        {
            get
            {
                if (this._vehicle.SelectedEntity == null)
                {
                    if(this._selectedItem != null)
                    {
                        VehicleProvider p = new VehicleProvider();
                        Vehicle veh = p.Get(this._selectedItem.PlateNumber);
                        if(veh == null)
                            return new Vehicle(new XDfree01());
                        else
                            return veh;
                    }
                    else
                        return new Vehicle(new XDfree01());
                }
                else
                    return this._vehicle.SelectedEntity;
            }
        }

        /// <summary>
        /// Resource dictionary holding the summary data template named below.
        /// </summary>
        public override string ReportSummaryDataURI => "/RalnoRa.GC.Auto;component/DataTemplates/ReportSummaryTemplates.xaml";

        /// <summary>
        /// Key of the template within that dictionary used to render the Vehicle returned by
        /// ReportSummaryData.
        /// </summary>
        public override string ReportSummaryDataTemplate => "XDAutoDetailSalesReport";

        #endregion
    }
}
