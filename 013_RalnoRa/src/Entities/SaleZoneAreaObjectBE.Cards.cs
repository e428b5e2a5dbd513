using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A card (a numbered "table" of a night club's session) as the entrance terminal (024) lists
    /// it: its customer's name and the texts of its grid columns.
    /// </summary>
    public partial class SaleZoneAreaObjectBE
    {
        /// <summary>The name of the customer holding the card (CustomerKeyId), when the list reads it.</summary>
        public string CustomerName { get; set; } = string.Empty;

        /// <summary>The time of the entrance, HH:mm (empty before it).</summary>
        public string LoginDateTimeString => LoginDate == System.DateTime.MinValue ? string.Empty : LoginDate.ToString("HH:mm");

        /// <summary>The day of the entrance, yyyy-MM-dd (empty before it).</summary>
        public string LoginDateDateString => LoginDate == System.DateTime.MinValue ? string.Empty : LoginDate.ToString("yyyy-MM-dd");

        /// <summary>The total, two decimals.</summary>
        public string TotalString => Total.ToString("N2");

        /// <summary>The POS's name of the card's state (Status as a BoardStatus).</summary>
        public string StatusReference => ((BoardStatus)Status).GetEnumDisplayName();
    }
}
