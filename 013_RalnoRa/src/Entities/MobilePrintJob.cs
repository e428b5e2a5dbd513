namespace RalnoRa.Entities
{
    /// <summary>
    /// A print job sent to a mobile printer: the printed content, the device and credentials it is
    /// for, and the kind of document (PrintJobDocumentType as its number).
    /// </summary>
    public class MobilePrintJob
    {
        public string Content { get; set; }
        public string DeviceId { get; set; }
        public string CredentialsId { get; set; }
        public int DocumentType { get; set; }
    }
}
