namespace XRest
{
    /// <summary>
    /// The lines of the sale documents (table DocumentsBodys).
    /// </summary>
    public static class DocumentsBodys
    {
        /// <summary>
        /// The item types of the lines as the bills count them (the values the invoice's counts
        /// test): lines of these types other than Services and Promotions are no sold items;
        /// a Services line counts once whatever its quantity; the lines under a Promotions line
        /// are its detail.
        /// </summary>
        public enum ItemTypes
        {
            Services = 1,
            PropertySearches = 5,
            Taxes = 9,
            Shipments = 10,
            Payments = 12,
            Discount = 13,
            ServiceTime = 14,
            ServiceMoney = 15,
            Promotions = 18,
            Others = 22
        }
    }
}
