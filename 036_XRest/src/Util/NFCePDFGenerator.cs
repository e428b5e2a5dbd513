using RalnoRa.Entities.Brazil;

namespace XRest.Util
{
    /// <summary>
    /// The DANFE NFC-e: the PDF of an NFC-e, an NF-e of model 65 with the same XML, written from its XML file as the
    /// DANFE of an NF-e is; its extracts are the NFC-e ones.
    /// </summary>
    public class NFCePDFGenerator : DANFEPDFGenerator
    {
        public override BRDocumentType DocumentType => BRDocumentType.NFCe;
    }
}
