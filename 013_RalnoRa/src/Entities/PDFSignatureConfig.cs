using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// How the back office signs the PDF files it exports: which documents (all, or the fiscal sales
    /// documents only), whether listings too, and the certificate (a PKCS#12 file) they are signed
    /// with. Stored as JSON in Config under "PDFSignatureConfig".
    /// </summary>
    public class PDFSignatureConfig : IConfig
    {
        public PDFSigningOption PDFSigningOption { get; set; } = PDFSigningOption.FiscalOnly;

        public bool SignListings { get; set; }

        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public string Reason { get; set; }

        public string Location { get; set; }

        public string Id { get { return "PDFSignatureConfig"; } }

        public string SecondaryId { get { return ""; } }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
