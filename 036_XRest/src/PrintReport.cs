/*
 * Turns a report model into a printable descriptor holding the report's name, its data, its layout
 * name and its coupon-printing flag. The implicit conversion takes the data from the report
 * itself, while GetViewPrintReport takes it from the caller. Either path picks one of three
 * shapes: SyvoVanBase, DynamicReport, or any other ReportBase. The DataTable property either holds
 * a table directly or builds one lazily from List and ListType. CanPrintCupponDebug can override
 * the coupon flag from a dictionary that is reloaded into shared global state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RalnoRa;
using RalnoRa.Data.Providers;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// Holds either a ready DataTable or a typed list that is turned into one on first read.
    /// </summary>
    public class PrintReport
    {
        #region Attributes

        /// <summary>
        /// Cached table; it is set directly by the conversions or filled lazily by the DataTable
        /// getter.
        /// </summary>
        DataTable _dataTable;

        #endregion

        #region Properties

        public string Name { get; set; }

        public IList List { get; set; }

        public System.Type ListType { get; set; }

        /// <summary>
        /// Looks only at the cached field, so a list-backed instance reports false until DataTable
        /// has been read once.
        /// </summary>
        public bool HasDataTable => _dataTable != null;

        public DataTable DataTable
        {
            get
            {
                // The conversion runs at most once while it succeeds; later changes to List are
                // not reflected. If ListType or List is null, the getter returns null and tries
                // again on the next read.
                if (_dataTable == null && ListType != null && List != null)
                    _dataTable = Collections.ToDataTable(ListType, List);

                return _dataTable;
            }
            // Assigning null clears the cache, so the next read rebuilds the table from List and
            // ListType if both are set.
            set => _dataTable = value;
        }

        #region IMasterDetailInfo

        /// <summary>
        /// Nome da Coluna que faz o link com os detalhes && Nome do Relatório que será vinculado
        /// </summary>
        public System.Tuple<string, string> MasterDetail { get; set; }
        #endregion

        public string DokName { get; set; }

        /// <summary>
        /// Report Path
        /// </summary>
        public string ReportUri
        {
            get
            {
                // DokName must be non-null here. For example, "sales" becomes "SALES", and the URI
                // is PathReportA4("SALES.xdr") followed by "SALES.xdr".
                var dokName = DokName.ToUpper();
                return Constant.PathReportA4(dokName + ".xdr") + dokName + ".xdr";
            }
        }

        public string ActionDate { get; set; }

        /// <summary>
        /// Filled from the report's ShowDateParameters flag.
        /// </summary>
        public bool HasBaseParameters { get; set; }

        /// <summary>
        /// Define se o relatório pode imprimir cupom (caso o relatório tenha a propriedade)
        /// </summary>
        public bool CanPrintCuppon { get; set; }

        public List<ReportParameterGroup> ParameterGroups { get; set; }

        public Dictionary<string, string> ExtraReportVars { get; set; }

        #endregion

        #region Cast

        /// <summary>
        /// SyvoVanBase is checked first, so a report that is both kinds gets layout values and
        /// master-detail data rather than the dynamic branch.
        /// </summary>
        public static implicit operator PrintReport(ReportBase report)
        {
            if (report is SyvoVanBase)
            {
                var r = (SyvoVanBase)report;
                // This branch supplies a finished table, so List and ListType stay null and the
                // lazy conversion never runs.
                return new PrintReport()
                {
                    Name = r.Name,
                    DataTable = r.LayoutValuesTable,
                    MasterDetail = r.MasterDetail,
                    DokName = r.DokName,
                    ActionDate = r.ActionDate,
                    HasBaseParameters = r.ShowDateParameters,
                    CanPrintCuppon = CanPrintCupponDebug(r.CanPrintCuppon, r.DokName),
                    ParameterGroups = r.ParameterGroups,
                    ExtraReportVars = r.ExtraReportVars
                };
            }
            else
            {
                // Reports other than SyvoVanBase use their class name as the layout name and
                // never allow coupon printing unless the debug switch is on.
                var dokName = report.GetType().Name;
                // DynamicReport also supplies a finished ValuesTable. Any other report passes its
                // raw Values and ValuesType, and the DataTable getter converts them later.
                if (report is DynamicReport)
                {
                    var r = (DynamicReport)report;
                    return new PrintReport()
                    {
                        Name = r.Name,
                        DataTable = r.ValuesTable,
                        DokName = dokName,
                        CanPrintCuppon = CanPrintCupponDebug(false, dokName),
                        ParameterGroups = r.ParameterGroups
                    };
                }
                else
                    return new PrintReport()
                    {
                        Name = report.Name,
                        List = report.Values,
                        ListType = report.ValuesType,
                        DokName = dokName,
                        CanPrintCuppon = CanPrintCupponDebug(false, dokName),
                        ParameterGroups = report.ParameterGroups
                    };
            }
        }

        /// <summary>
        /// Uses the same three-way split as the implicit conversion, but the data comes from the
        /// arguments. The dt argument is used for SyvoVanBase and DynamicReport and ignored for
        /// other reports; values is used only for other reports. A null argument leaves that data
        /// empty.
        /// </summary>
        public static PrintReport GetViewPrintReport(ReportBase report, DataTable dt = null, IList values = null)
        {
            if (report is SyvoVanBase)
            {
                var r = (SyvoVanBase)report;
                return new PrintReport()
                {
                    Name = r.Name,
                    DataTable = dt,
                    MasterDetail = r.MasterDetail,
                    DokName = r.DokName,
                    ActionDate = r.ActionDate,
                    HasBaseParameters = r.ShowDateParameters,
                    CanPrintCuppon = CanPrintCupponDebug(r.CanPrintCuppon, r.DokName),
                    ParameterGroups = r.ParameterGroups,
                    ExtraReportVars = r.ExtraReportVars
                };
            }
            else
            {

                var dokName = report.GetType().Name;

                if (report is DynamicReport)
                {
                    var r = (DynamicReport)report;
                    return new PrintReport()
                    {
                        Name = r.Name,
                        DataTable = dt,
                        DokName = dokName,
                        CanPrintCuppon = CanPrintCupponDebug(false, dokName),
                        ParameterGroups = r.ParameterGroups
                    };
                }
                else
                    return new PrintReport()
                    {
                        Name = report.Name,
                        List = values,
                        ListType = report.ValuesType,
                        DokName = dokName,
                        CanPrintCuppon = CanPrintCupponDebug(false, dokName),
                        ParameterGroups = report.ParameterGroups
                    };
            }
        }

        /// <summary>
        /// If the DokDebug setting equals "on" in any letter case, the report's own flag is
        /// ignored. The result is true only when the "reports.dok" entry contains dokName, either
        /// lower-cased or as given. Otherwise cupponValidated is returned unchanged.
        /// </summary>
        public static bool CanPrintCupponDebug(bool cupponValidated, string dokName)
        {
            if (!string.IsNullOrEmpty(RalnoRa.Utils.IniFile.DokDebug) &&
                RalnoRa.Utils.IniFile.DokDebug.ToUpper() == "ON")
            {
                // Each call reloads the dictionary and overwrites the shared global, so other
                // readers of GlobalDictDok see the fresh copy.
                RalnoRa.Utils.GlobalVars.GlobalDictDok = new DocumentsPrintersProvider().GetDokDictionary();

                return RalnoRa.Utils.GlobalVars.GlobalDictDok != null && RalnoRa.Utils.GlobalVars.GlobalDictDok.ContainsKey("reports.dok") &&
                       (RalnoRa.Utils.GlobalVars.GlobalDictDok["reports.dok"].Contains(dokName.ToLower()) ||
                        RalnoRa.Utils.GlobalVars.GlobalDictDok["reports.dok"].Contains(dokName));
            }
            else
                return cupponValidated;
        }

        #endregion
    }
}
