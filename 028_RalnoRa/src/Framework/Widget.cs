/*
 * Describes a dashboard widget by its specific kind, its broader category, its refresh and config
 * capabilities, its identity and its visual content. Subclasses supply the content, the
 * configuration and a Refresh event. WidgetFactory.BuildWidget creates a widget through a subclass
 * and then assigns the configuration it was given.
 */
using System;
using RalnoRa.Utils;
using RalnoRa.Entities;
using Newtonsoft.Json;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A widget wrapper exposes the public itens used by the displaying space
    /// which most likely would be a widget in a <see cref="Dashboard"/> 
    /// </summary>
    public abstract class Widget
    {
        public class WidgetException : Exception
        {
            public WidgetException(string message) : base(message) { }
        }

        /// <summary>
        /// Identifies the specific widget kind. The numbering starts at 3, and each member that has
        /// no explicit value takes the previous value plus one.
        /// </summary>
        public enum WidgetID : int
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
            DynamicChart = 24,
            DynamicReport = 25,
            MenuWidget = 26,
            TotalBalanceBusinessAccountWidget = 27,
            BusinessAccountLedgerToDepositWidget = 28,
            /// <summary>
            /// Has no explicit value, so it takes 29, one more than
            /// BusinessAccountLedgerToDepositWidget (28). That fits the gap before 30.
            /// </summary>
            BusinessAccountTopLedgersByHeadingWidget,
            BusinessAccountTopLedgersByCategoryWidget = 30,
            ServiceOrderReportWidget = 31,
            InterventionReportWidget = 32
        }

        /// <summary>
        /// This is the broader category used by WidgetFactory. Its member name becomes the
        /// factory's default key, and its number is stored in the default configurations.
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
            WebPage = 8
        }

        /// <summary>
        /// Subclasses raise this event to ask for the widget to be refreshed.
        /// </summary>
        public abstract event EventHandler<EventArgs> Refresh;
        public WidgetID Type { get; set; }
        public WidgetTypeId WidgetType { get; set; }
        public bool SupportsConfig { get; set; }
        public bool SupportsRefresh { get; set; }
        public Guid Id { get; set; }
        public virtual object Thumbnail { get; set; }
        /// <summary>
        /// Json.NET skips this property, so a serialized widget keeps its identity and settings but
        /// not its displayed content.
        /// </summary>
        [JsonIgnore]
        public abstract object Content { get; set; }
        public abstract IConfigExtended Configuration { get; set; }
        public string WidgetFactoryKey { get; set; }
    }
}
