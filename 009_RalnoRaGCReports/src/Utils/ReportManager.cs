using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>
    /// A Manager class that manages the retrieval of data of a Report object 
    /// and the building of the DetailReport for the related Report
    /// </summary>
    public class ReportManager
    {
        /// <summary>
        /// Adds a Report Assembly
        /// </summary>
        /// <param name="assembly"></param>
        public static void AddReportAssembly(Assembly assembly)
        {
            // Assemblies added here take part in every later search; adding one twice makes its
            // reports appear twice in the non-distinct searches.
            _probeAssemblies.Add(assembly);
        }

        /// <summary>
        /// Assemblies that are searched for reports
        /// </summary>
        static List<Assembly> _probeAssemblies = new List<Assembly>()
        {
            Assembly.Load("RalnoRa.GC.Reports"),
            Assembly.Load("RalnoRa"),
        };

        /// <summary>
        /// Gets the Reports from an Entity Class
        /// </summary>
        /// <param name="type">The entity Class to get reports for</param>
        /// <returns>A List of Reports</returns>
        public static List<Type> GetReports(Type type)
        {
            return FindReports(true, type);
        }

        /// <summary>
        /// Gets the Reports related to a FormClass
        /// </summary>
        /// <param name="field">The Form Class for Reports.</param>
        /// <returns>A List of Reports with the given entity class</returns>
        public static List<Type> GetReports(string field)
        {
            return FindReports(true, field);
        }

        /// <summary>
        /// Finds the reports from the the formclass string and the given entity class.
        /// This Functin is overload by the Type version of FindReports
        /// </summary>
        /// <param name="inherit"></param>
        /// <param name="field"></param>
        /// <returns>A list of Report types</returns>
        private static List<Type> FindReports(bool inherit, string field)
        {
            var entityTypes = FindEntityTypes(true, field);

            List<Type> reports = new List<Type>();
            foreach (Assembly _assembly in _probeAssemblies)
            {
                foreach (var type in entityTypes)
                {
                    // GetTypes is called once per assembly for each entity type, so the cost grows
                    // with both counts; a report matching several entity types is added once per
                    // match.
                    var ls = _assembly.GetTypes()
                                .Where(typ => !typ.IsAbstract)
                                .SelectMany(typ => typ.GetCustomAttributes(typeof(ReportDataType), true).Cast<ReportDataType>(),
                                (typ, x) => new { typ, x })
                                .Where(a => a.x.Type.Equals(type))
                                .Select(a => a.typ);

                    reports.AddRange(ls);
                }
            }
            return reports;
        }

        /// <summary>
        /// Finds the reports from the type given.  Can be an Entity or Parameter type
        /// </summary>
        /// <param name="inherit"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static List<Type> FindReports(bool inherit, Type type)
        {
            var entityTypes = FindEntityTypes(true, type);
            List<Type> reports = new List<Type>();
            foreach (Assembly _assembly in _probeAssemblies)
            {
                foreach (var entityType in entityTypes)
                {
                    var ls = _assembly.GetTypes()
                                 .Where(typ => !typ.IsAbstract)
                                 .SelectMany(typ => typ.GetCustomAttributes(typeof(ReportDataType), true).Cast<ReportDataType>(),
                                 (typ, x) => new { typ, x })
                                 .Where(a => a.x.Type.Equals(entityType) && !a.x.Type.IsAbstract)
                                 .Select(a => a.typ);
                    reports.AddRange(ls);
                }
            }
            // Parameter types marked with ParameterEntityType for this type are appended after the
            // report types, so the result can mix both kinds and may hold duplicates.
            reports.AddRange(FindParamTypes(inherit, type));
            return reports;
        }

        /// <summary>
        /// Finds the entity types given a param type.
        /// </summary>
        /// <param name="inherit"></param>
        /// <param name="type"></param>
        /// <returns>The list of type that use the passed in type of param</returns>
        private static IEnumerable<Type> FindEntityTypes(bool inherit, Type type)
        {
            // Returns the declaring type of each property whose EntityType attribute names the
            // given type; a type with several such properties appears several times.
            return _probeAssemblies
            .SelectMany(_assembly => _assembly.GetTypes(),
                (_assembly, t) => new { _assembly, t })
            .SelectMany(a => a.t.GetProperties(),
                (a, p) => new { a, p })
            .SelectMany(a => a.p.GetCustomAttributes(typeof(EntityTypeAttribute), inherit).Cast<EntityTypeAttribute>(),
                (a, x) => new { a, x })
            .Where(a => a.x.EntityType.Equals(type))
            .Select(a => a.a.a.t);
        }
        /// <summary>
        /// Finds the Paramter Types from the passed in type (Entity Type)
        /// </summary>
        /// <param name="inherit"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static IEnumerable<Type> FindParamTypes(bool inherit, Type type)
        {
            return _probeAssemblies.SelectMany(_assembly => _assembly.GetTypes(),
                 (_assembly, t) => new { _assembly, t })
                 .SelectMany(a => a.t.GetCustomAttributes(typeof(ParameterEntityType), inherit).Cast<ParameterEntityType>(),
                 (a, x) => new { a, x })
                 .Where(a => a.x.Type.Equals(type))
                 .Select(a => a.a.t);
        }

        /// <summary>
        /// Finds entity types from teh field given (string type)
        /// </summary>
        /// <param name="inherit"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private static IEnumerable<Type> FindEntityTypes(bool inherit, string field)
        {
            return _probeAssemblies
            .SelectMany(_assembly => _assembly.GetTypes(),
                (_assembly, t) => new { _assembly, t })
            .SelectMany(a => a.t.GetProperties(),
                (a, p) => new { a, p })
            .SelectMany(a => a.p.GetCustomAttributes(typeof(EntityTypeAttribute), inherit).Cast<EntityTypeAttribute>(),
                (a, x) => new { a, x })
            .Where(a => a.x.KeyProperty.Equals(field))
            .Select(a => a.a.a.t);
        }

        /// <summary>
        /// Returns all ReportBase Types
        /// </summary>
        /// <returns></returns>
        public static List<Type> FindAllReports()
        {
            var ret = _probeAssemblies.SelectMany(assembly => assembly.GetTypes(),
            (assembly, type) => type)
            .Where(type => !type.IsAbstract
            && typeof(ReportBase).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null
                        && type.GetCustomAttributes(typeof(ReportDataType), true).OfType<ReportDataType>().Any())
            .Distinct()
            .ToList();

            return ret;
        }

        /// <summary>
        /// Updates the params from a Config file
        /// </summary>
        /// <param name="parametersConfig">Config file</param>
        /// <param name="parameterGroups">Grouped Parameters</param>
        public static void UpdateParametersFromConfig(ReportParametersConfig parametersConfig, List<ReportParameterGroup> parameterGroups)
        {
            foreach (ReportParameterConfig config in parametersConfig.Configs.Values)
            {
                var parameters = GetMatchingParameters(parameterGroups, config);
                foreach (var parameter in parameters)
                {
                    SetParameterValueFromConfig(parameter, config);
                }
            }
        }
        /// <summary>
        /// GEts the parameters that match a given list of parameters that already exist
        /// </summary>
        /// <param name="groups">The list of parameters passed in</param>
        /// <param name="config">The config</param>
        /// <returns></returns>
        private static IEnumerable<ReportParameter> GetMatchingParameters(List<ReportParameterGroup> groups, ReportParameterConfig config)
        {
            // A config applies to every parameter in every group whose name and type both match;
            // none matching means the config is ignored.
            return groups.SelectMany(g => g.Parameters)
                         .Where(p => p.Name == config.ParameterName && p.ParameterType == config.ParameterType);
        }

        /// <summary>
        /// Sets the Parameters value from teh config
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="config"></param>
        private static void SetParameterValueFromConfig(ReportParameter parameter, ReportParameterConfig config)
        {
            if (config.DefaultValueType == ParamDefaultValue.DateTimeFunction)
            {
                // A date-function default is resolved at the time the config is applied and
                // written back into the config, so the stored value is replaced by the computed
                // date.
                config.Value = config.ParameterType == typeof(RalnoRa.Framework.Date)
                                 ? (object)ReportUtils.GetDate(config.DateTimeFunction)
                                 : (object)ReportUtils.GetDateTime(config.DateTimeFunction);
            }
            // The value is set before SelectionChanged fires so handlers see the new value.
            parameter.SetParameterValue(config.Value, true);
            try
            {
                // A failing selection handler is logged and skipped so the remaining configs are
                // still applied.
                parameter.SelectionChanged?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
            }
        }

        /// <summary>
        /// Gets the report for the data.
        /// </summary>
        /// <param name="report">The Report to Build</param>
        /// <param name="visibleData">The Datathat the report should show</param>
        /// <param name="layoutEntityType">The entity type for the XtraReport</param>
        /// <returns>They Object that represents the DetailReport actual Data</returns>
        public static object GetReportDataInstance(ReportBase report, IEnumerable visibleData, out Type layoutEntityType)
        {
            // Values are sorted before any branch reads them, so every data shape handed to the
            // layout sees the sorted order.
            report.SortValues();
            object reportDataInstance;
            if (report.HasGenericReport)
            {
                GenericReport genericReport = report.GetGenericReport();
                layoutEntityType = genericReport.GetType();
                // The generic report shows only the rows currently visible, not the full Values
                // set.
                genericReport.Details = visibleData;
                reportDataInstance = genericReport;
            }
            else if (report.BindingDetailDescriptor != null && report.BindingDetailDescriptor.Count > 0 &&report.GetType() != typeof(ServiceOrdersReport))
            {
                // The layout binds to the element type of the Values list while the data is the
                // visible rows, so both must hold the same element type.
                layoutEntityType = EntityFiller.ListOfWhat(report.Values);
                reportDataInstance = visibleData;
            }
            else if (report.GetType() == typeof(DynamicReport))
            {
                layoutEntityType = report.Values != null ? report.Values.GetType() : report.GetType();
                // The type check above already guarantees a DynamicReport, so the else branch only
                // runs when Values is null; layoutEntityType then falls back to the report type,
                // since the report itself is the data.
                if (report is DynamicReport
                    && report.Values != null)
                {
                    // Take the filtered (selections we want) from the visible data (which are the columns we want)
                    // and make sure we only take the columns we want through the use of a dataview (from DynamicReport's Values Property)
                    var filteredSource = new DataView(((report.Values as DataView).Table.Clone()));
                    filteredSource.Table.Clear();

                    filteredSource.Table.TableName = "ReportData";
                    foreach (DataRowView item in visibleData)
                    {
                        // ImportRow copies each visible row into the cloned schema, keeping only
                        // the columns the clone has; every item in visibleData must be a
                        // DataRowView or the foreach cast throws.
                        filteredSource.Table.ImportRow(item.Row);
                    }

                    reportDataInstance = filteredSource;
                }
                else
                {
                    reportDataInstance = report;
                }
            }
            else
            {
                layoutEntityType = report.GetType();
                reportDataInstance = report;
            }
            return reportDataInstance;
        }
    }

}
