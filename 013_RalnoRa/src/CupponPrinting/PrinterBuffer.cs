namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// One piece of a job for a printer that is sent bytes (ESC/POS, EPL): printed text
    /// (<see cref="BufferType"/> 0) or a device command (1). The pieces go to the port in order.
    /// </summary>
    public class PrinterBuffer
    {
        public int BufferType { get; set; }

        public byte[] BufferByte { get; set; }
    }
}
