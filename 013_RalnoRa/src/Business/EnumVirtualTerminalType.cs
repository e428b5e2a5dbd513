namespace RalnoRa.Business
{
    /// <summary>
    /// The services that take a virtual terminal number.
    /// </summary>
    public enum EnumVirtualTerminalType
    {
        XDOrders,
        TorleDor,
        Airmenu,
        Embedded_Delivery,
        Mobile,
        WebService,
        eCommerce
    }
}
