using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>The kinds of dynamic reports (the ReportType column of table DynamicReport).</summary>
    public enum DynamicReportType
    {
        Undefined,
        Sales
    }

    /// <summary>
    /// A report that the users write themselves, kept in table DynamicReport (its Guid, name, type and owner in columns,
    /// the rest as JSON in ReportData). Visibility follows PermissionType: 0 everyone, 1 the owner (UserId), 2 the
    /// groups in AssetsGroupPermissions.
    /// </summary>
    public abstract class DynamicReportBase
    {
        public string Guid { get; set; } = System.Guid.NewGuid().ToString();

        public string Name { get; set; }

        public string Description { get; set; }

        public int ReportType { get; set; }

        public int UserId { get; set; }

        public int PermissionType { get; set; }
    }

    /// <summary>A dynamic report: its SQL, the columns it gives and the parameters the SQL names.</summary>
    public class DynamicReportData : DynamicReportBase, ICloneable
    {
        public ReportQuery Query { get; set; } = new ReportQuery();

        public List<DynamicReportField> Fields { get; set; } = new List<DynamicReportField>();

        public List<DynamicReportParameter> Parameters { get; set; } = new List<DynamicReportParameter>();

        /// <summary>The connection the query runs on; empty for the current database.</summary>
        public string DataAccess { get; set; }

        /// <summary>The POS lists the report among its own.</summary>
        public bool ShowInPos { get; set; }

        /// <summary>What the pins of the report's map show (set in the map settings).</summary>
        public DynamicReportMapQualifier MapQualifier { get; set; } = new DynamicReportMapQualifier();

        /// <summary>The groups that see the report when it is given to groups (kept in AssetsGroupPermissions).</summary>
        [JsonIgnore]
        public List<RalnoRa.Entities.UserGroupBE> PermissionGroups { get; set; } = new List<RalnoRa.Entities.UserGroupBE>();

        public object Clone()
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, settings), GetType(), settings);
        }
    }

    /// <summary>The map of a dynamic report: the column each pin is qualified by and the column of its tooltip.</summary>
    public class DynamicReportMapQualifier
    {
        public string QualifierField { get; set; }

        public string ToolTipDataField { get; set; }
    }

    /// <summary>A column of a dynamic report.</summary>
    public class DynamicReportField
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        /// <summary>The type of the column's values; null takes the type the query gives.</summary>
        public Type FieldType { get; set; }

        /// <summary>The entity whose key the column holds, if any.</summary>
        public Type EntityType { get; set; }

        /// <summary>The display format of the values.</summary>
        public string Formatting { get; set; }

        /// <summary>The columns that identify the document (or service or production order) the column links to.</summary>
        public RalnoRa.Utils.EntityLinkParameters EntityLink { get; set; }

        /// <summary>Where a pivot report puts the column.</summary>
        public RalnoRa.Framework.PivotFieldArea Area { get; set; }
    }

    /// <summary>Where the values a dynamic report parameter may take come from.</summary>
    public enum ParamAvailableValue
    {
        None,
        Values,
        ListOfValues,
        Query
    }

    /// <summary>One of the values a dynamic report parameter may take.</summary>
    public class ParamListValue
    {
        public object Value { get; set; }

        public string Description { get; set; }
    }

    /// <summary>A parameter of a dynamic report's SQL (Name is its placeholder, e.g. "@p_from").</summary>
    public class DynamicReportParameter : ICloneable
    {
        public ParamAvailableValue AvailableValueType { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<ParamListValue> AvailableValuesList { get; set; } = new System.Collections.ObjectModel.ObservableCollection<ParamListValue>();

        /// <summary>The SQL whose rows are the values (key, description) when AvailableValueType is Query.</summary>
        public string Query { get; set; }

        public DynamicReportParameter Clone()
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            return JsonConvert.DeserializeObject<DynamicReportParameter>(JsonConvert.SerializeObject(this, settings), settings);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public string Name { get; set; }

        public string Caption { get; set; }

        public Type ParameterType { get; set; } = typeof(string);

        /// <summary>The entity whose key the parameter takes, if any.</summary>
        public Type EntityType { get; set; }

        public ParamDefaultValue DefaultValueType { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>The report parameter the user fills in for this one.</summary>
        private ReportParameter _reportParameter;

        /// <summary>The report parameter of this parameter, made once (a widget sets its value through it).</summary>
        [JsonIgnore]
        public ReportParameter ReportParameter => _reportParameter ?? (_reportParameter = GetReportParameter());

        /// <summary>
        /// The report parameter of this one for its default value's editor: with withValues it offers its list
        /// or query values (the editor's combo or grid), else it is a plain field of its type; an index above 0
        /// numbers its name.
        /// </summary>
        public ReportParameter GetReportParameter(int index, bool withValues)
        {
            var source = withValues ? this : new DynamicReportParameter { Name = Name, Caption = Caption, ParameterType = ParameterType, DefaultValue = DefaultValue };
            ReportParameter parameter = source.GetReportParameter();
            if (index > 0)
                parameter.Name += index;
            return parameter;
        }

        public ReportParameter GetReportParameter()
        {
            Type type = ParameterType ?? typeof(string);
            ReportParameter parameter;
            if (AvailableValueType == ParamAvailableValue.Query && !string.IsNullOrEmpty(Query))
            {
                parameter = (ReportParameter)Activator.CreateInstance(typeof(ReportParameterQuery<>).MakeGenericType(type));
                parameter.GetType().GetProperty("Query").SetValue(parameter, new ReportQuery { Sql = Query });
            }
            else if (AvailableValueType != ParamAvailableValue.None && AvailableValuesList != null && AvailableValuesList.Count > 0)
            {
                parameter = (ReportParameter)Activator.CreateInstance(typeof(ReportParameterList<>).MakeGenericType(type));
                var listType = typeof(List<>).MakeGenericType(typeof(KeyValuePair<,>).MakeGenericType(type, typeof(string)));
                var list = (System.Collections.IList)Activator.CreateInstance(listType);
                foreach (ParamListValue item in AvailableValuesList)
                    list.Add(Activator.CreateInstance(typeof(KeyValuePair<,>).MakeGenericType(type, typeof(string)), ReportParameter.ConvertValue(item.Value, type), item.Description ?? Convert.ToString(item.Value)));
                parameter.GetType().GetProperty("ValueList").SetValue(parameter, list);
            }
            else
                parameter = (ReportParameter)Activator.CreateInstance(typeof(ReportParameter<>).MakeGenericType(type));
            parameter.Name = Name;
            parameter.Caption = string.IsNullOrEmpty(Caption) ? Name : Caption;
            parameter.ParamHolder = Name;
            if (DefaultValue != null)
                parameter.SetParameterValue(DefaultValue, false);
            return parameter;
        }
    }
}
