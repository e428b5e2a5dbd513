using System.IO;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The PDF signing screen: the certificate file (PKCS#12) the exported PDFs are signed with, kept
    /// in the stored PDFSignatureConfig (PDFSigningManager). Save refuses a file that doesn't exist.
    /// </summary>
    public class PDFSigningManagerViewModel : BindableBase
    {
        private readonly PDFSigningManager _manager = new PDFSigningManager();
        private readonly PDFSignatureConfig _config;

        public PDFSigningManagerViewModel()
        {
            _config = _manager.GetPDFSignatureConfig() ?? new PDFSignatureConfig();
        }

        public string CertificatePath
        {
            get { return _config.CertificatePath; }
            set { _config.CertificatePath = value; RaisePropertyChanged("CertificatePath"); }
        }

        /// <summary>No certificate: the exported PDFs are no longer signed once saved.</summary>
        public void DeleteCertificate()
        {
            CertificatePath = string.Empty;
            _config.CertificatePassword = string.Empty;
        }

        public bool Save()
        {
            if (!string.IsNullOrEmpty(_config.CertificatePath) && !File.Exists(_config.CertificatePath))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36109), _config.CertificatePath);
                return false;
            }
            return _manager.Save(_config);
        }
    }
}
