namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// Kind of document a print job of a mobile device (smart connection) is for. Mobile print jobs
    /// carry it as its number, and each device keeps one job configuration per kind.
    /// </summary>
    public enum PrintJobDocumentType
    {
        Sales,
        DocumentType,
        Billing,
        SubBilling,
        SubTotal,
        FiscalDocument1,
        Invoice,
        SubTotalCoupon,
        InvoiceCoupon
    }
}
