namespace RalnoRa.Business
{
    /// <summary>
    /// Where an accepted delivery order goes to be handled.
    /// </summary>
    public enum DeliveryOrderRedirect
    {
        DeliveryUI,
        EXTENDER_UI,
        EVERY_ORDER,
        RalnoRa,
        POS,
        Printer,
        Table,
        MENU_SET,
        ROOM_SET
    }
}
