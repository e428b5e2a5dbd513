namespace RalnoRa.Entities
{
    /// <summary>
    /// A coupon printer of a terminal (table DokPrinters): the back office prints .dok layouts, such
    /// as the card terminal receipts, on it. DriverId is a Constant.DriversId value; Port is the
    /// printer name for the OS printer driver, else the port the printer is on.
    /// </summary>
    public class DokPrinter
    {
        public int Id { get; set; }
        public int TerminalId { get; set; }
        public string Description { get; set; }
        public int DriverId { get; set; }
        public string Port { get; set; }

        public DokPrinter Clone()
        {
            return (DokPrinter)MemberwiseClone();
        }
    }
}
