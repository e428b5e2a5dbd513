using System;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A widget of a dashboard as the dashboards and the widget factories handle it.
    /// </summary>
    public interface IWidget
    {
        WidgetID Type { get; set; }
        WidgetTypeId WidgetType { get; set; }
        Guid Id { get; set; }
        object Content { get; set; }
        bool SupportsConfig { get; set; }
        bool SupportsRefresh { get; set; }
        IConfigExtended Configuration { get; set; }
        event EventHandler<EventArgs> Refresh;
        object Thumbnail { get; set; }
        string WidgetFactoryKey { get; set; }
    }

    /// <summary>
    /// Explicit values start at 3 and must not be renumbered, since they identify widget kinds
    /// and may be stored.
    /// </summary>
    public enum WidgetID
    {
        NewsFeed = 3,
        TotalSalesByMonthChartReport = 4,
        TotalSalesByFamilyChartReport = 5,
        TotalSalesBySalesmanChartReport = 6,
        Image = 7,
        TotalSalesByMonthForCustomerChartReport = 8,
        TotalSalesByYearChartReport = 9,
        TotalReceiptsByMonthForCustomerChartReport = 10,
        WebPage = 11,
        TopCustomersReport = 12,
        TopCustomersDebitReport = 13,
        TopCustomersReportByYearChart = 14,
        TopCustomersReportByYearReport = 15,
        TopCustomersDebitChartReport = 16,
        CustomerAgeBalanceChart = 17,
        CustomerAgeBalanceReport = 18,
        TotalMonthlySalesChartReport = 19,
        TopSuppliersDebitReport = 20,
        TopSuppliersReport = 21,
        TopSuppliersDebitChartReport = 22,
        TopSuppliersYearChartReport = 23,
        DynamicChart =24,
        DynamicReport = 25,
        MenuWidget = 26,
        TotalBalanceBusinessAccountWidget = 27,
        BusinessAccountLedgerToDepositWidget = 28,
        BusinessAccountTopLedgersByHeadingWidget = 29,
        BusinessAccountTopLedgersByCategoryWidget = 30,
        ServiceOrderReportWidget = 31,
        InterventionReportWidget = 32,
        // the names the dashboard screens give some of them
        ImageWidget = Image,
        WebPageWidget = WebPage,
        Url = WebPage,
        Feed = NewsFeed,
        Menu = MenuWidget,
        GlobalCustomerAgeBalanceReport = CustomerAgeBalanceReport,
        TotalBalanceBusinessAccount = TotalBalanceBusinessAccountWidget,
        LedgersToDeposit = BusinessAccountLedgerToDepositWidget,
        BusinessAccountTopLedgersByHeading = BusinessAccountTopLedgersByHeadingWidget,
        BusinessAccountTopLedgersByCategory = BusinessAccountTopLedgersByCategoryWidget,
        ServiceOrders = ServiceOrderReportWidget,
        Interventions = InterventionReportWidget
    }

    public abstract class Widget : IWidget
    {

        
        /// <summary>
        /// Type of Widget to be used
        /// Associated with the Factory of the same type to create new instances.
        /// </summary>
        public WidgetID Type { get; set; }
        /// <summary>
        /// Broad category of the widget, separate from the specific kind held in Type.
        /// </summary>
        public WidgetTypeId WidgetType { get; set; }
        /// <summary>
        /// This is the widget instance unique Id
        /// Will be defined in widget manager when added to the flow panel
        /// at design time.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// The widget content.
        /// </summary>
        [JsonIgnore]
        public abstract object Content { get; set; }
        /// <summary>
        /// gets or sets wether the widget content can be customized
        /// by the user, this is used to determine weter to show the
        /// customization button on the widget panel.
        /// <para>It is false by default.</para>
        /// </summary>
        public bool SupportsConfig { get; set; }
        /// <summary>
        /// Gets ors sets if the Content can be manually refreshed.
        /// This will show or hide the refresh button on the widget container.
        /// </summary>
        public bool SupportsRefresh { get; set; }
        /// <summary>
        /// Gets or sets the widget configuration object
        /// </summary>
        public abstract IConfigExtended Configuration { get; set; }

        /// <summary>
        /// Widget Config change event
        /// </summary>
        public abstract event EventHandler<EventArgs> Refresh;

        public virtual object Thumbnail { get; set; }

        public string WidgetFactoryKey { get; set; }

        /// <summary>
        /// Exception type for widget-specific failures, carrying only a message.
        /// </summary>
        public class WidgetException : Exception
        {
            public WidgetException(String message) : base(message) { }
        }
    }

    /// <summary>
    /// These category numbers do not line up with WidgetID; for example DynamicChart is 3 here
    /// but 24 there.
    /// </summary>
    public enum WidgetTypeId
    {
        Chart = 1,
        Report = 2,
        DynamicChart = 3,
        DynamicReport = 4,
        Image = 5,
        Menu = 6,
        NewsFeed = 7,
        WebPage = 8,
        // the names the factories and dashboard screens give them: a chart or a table report widget,
        // one of a dynamic (user written) chart or report, a feed, a web page
        ChartReport = Chart,
        ChartWithParams = Chart,
        ReportWidget = Chart,
        ReportWithParams = Report,
        GridWidget = Report,
        ChartDynamic = DynamicChart,
        ChartWithParam = DynamicChart,
        ChartWidget = DynamicChart,
        ReportDynamic = DynamicReport,
        ReportWithParam = DynamicReport,
        ReportWithParamWidget = DynamicReport,
        Feed = NewsFeed,
        Url = WebPage,
        // the groups of the widgets' permission tree: the chart and the report (table) widgets
        Charts = Chart,
        Reports = Report,
        // kinds of chart and ranking widgets with a group of their own in the permission tree
        BarChart = 9,
        PieChart = 10,
        DoubleAxisChart = 11,
        BubbleChart = 12,
        RankingReports = 13,
        GaugeBase = 14
    }
}
