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
        SIBS = 15,
        /// <summary>Waiter devices of the POS that take orders through the orders module (036's name).</summary>
        XD_ORDERS = XDOrders,
        MobileOrders = XDOrders,
        /// <summary>Another POS terminal connected to this one.</summary>
        POS_TERMINAL = 16,
        /// <summary>A device connected without the orders module.</summary>
        SMART_CONNECT = 17,
        /// <summary>The manager app reading the POS remotely.</summary>
        ManagerApp = 18,
        REMOTE_MANAGER = ManagerApp,
        Qero = 19,
        RalnoRaCorporateConnection = 20,
        /// <summary>Levels of a corporate (Qero) account the credentials belong to.</summary>
        COMPANY = 21,
        BRANCH = 22,
        GROUP = 23,
        USER = 24,
        /// <summary>The XD Web API service (installed and credentialed from the smart connections screen).</summary>
        XDWEBAPI = 25,
        WebAPI = XDWEBAPI,
        /// <summary>The smart connections screen's names of the items app, the kitchen screen and the AI document importer.</summary>
        XDServiceItems = XDItems,
        XDService_KitchenScreen = KitchenDisplay,
        IADocumentImporter = IAInvoice,
        /// <summary>The SMS service account (XD SMS).</summary>
        QUAMEVEL = 26
    }

    public enum SmartConnectionServer
    {
        /// <summary>
        /// Zero means no server, the default for an unset field.
        /// </summary>
        None = 0,
        XDPOS = 1,
        XDGC = 2,
        /// <summary>The POS's own server for waiter devices (036's name).</summary>
        WAITER_APP = XDPOS,
        /// <summary>The server the manager app talks to.</summary>
        MANAGER_APP = 3
    }
}
