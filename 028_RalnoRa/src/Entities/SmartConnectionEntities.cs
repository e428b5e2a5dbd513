namespace RalnoRa.Entities
{
    public enum SmartConnectionType
    {
        /// <summary>
        /// Starts at one, so zero is no valid connection type.
        /// </summary>
        XDOrders = 1,
        XDItems = 2,
        KitchenDisplay = 3,
        XDService = 4,
        XDSAT = 5,
        XDCloud = 6,
        XDSoba = 7,
        IAInvoice = 8,
        ZENSALIA = 9,
        Scale = 10,
        CardReader = 11,
        CashDrawer = 12,
        CashMoneySelfPayment = 13,
        CashMoneyChangeSaloio = 14,
        SIBS = 15
    }

    public enum SmartConnectionServer
    {
        /// <summary>
        /// Zero means no server, the default for an unset field.
        /// </summary>
        None = 0,
        XDPOS = 1,
        XDGC = 2
    }
}
