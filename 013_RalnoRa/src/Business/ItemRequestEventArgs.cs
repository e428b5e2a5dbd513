/*
 * Carries the data for an item request: the imported document, its file paths, extra import
 * details and a flag for attaching digital archive files.
 */
namespace RalnoRa.Business
{
    using System;

    public class ItemRequestEventArgs : EventArgs
    {
        public  Entities.SwiftImportDocument InvoiceFile { get; set; }
        public string[] FilePaths { get; set; }
        public ImportDetailsExtraArgs ImportDetailsExtraParameters { get; set; }
        public bool AttachDigitalArchiveFiles { get; set; }
    }
}
