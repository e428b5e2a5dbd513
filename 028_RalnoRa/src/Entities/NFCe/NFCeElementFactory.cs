using System.Security.Cryptography.X509Certificates;
using RalnoRa.Entities.NFCe.SchemaClasses;

namespace RalnoRa.Entities.NFCe
{
    /// <summary>
    /// Holds shared certificate and environment settings and stamps them onto every message it
    /// creates.
    /// </summary>
    public class NFCeElementFactory
    {
        private string _version;
        private X509Certificate2 _certificate;
        private TAmb _ambientType;
        private TCodUfIBGE _cUF;

        public NFCeElementFactory(string certificateLocation, string certificatePassword, TAmb ambientType, TCodUfIBGE cUF, string version)
        {
            //Instanciar o certificado.
            this._certificate = new X509Certificate2(certificateLocation, certificatePassword);
            this._ambientType = ambientType;
            this._cUF = cUF;
            this._version = version;
        }

        public NFCeElementFactory(byte[] certificateData, string certificatePassword, TAmb ambientType, TCodUfIBGE cUF, string version)
        {
            //Instanciar o certificado.
            this._certificate = new X509Certificate2(certificateData, certificatePassword);
            this._ambientType = ambientType;
            this._cUF = cUF;
            this._version = version;
        }

        /// <summary>
        /// Construtor básico apenas com a instância de um X509Certificate.
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="ambientType"></param>
        /// <param name="cUF"></param>
        /// <param name="version"></param>
        public NFCeElementFactory(X509Certificate2 certificate, TAmb ambientType, TCodUfIBGE cUF, string version)
        {
            //Instanciar o certificado.
            this._certificate = certificate;
            this._ambientType = ambientType;
            this._cUF = cUF;
            this._version = version;
        }

        public NFCeElementFactory(NFCeConfigBE config)
        {
            // The enum values are cast directly from config, so the config numbers must match the
            // schema enum values.
            this._certificate = config.Certificate;
            this._ambientType = (TAmb)config.AmbientType;
            this._cUF = (TCodUfIBGE)config.UFCode;
            this._version = config.Version;
        }

        /// <summary>
        /// Each created message shares the same certificate instance held by this factory.
        /// </summary>
        public Z Create<T, Z>() where Z : NFCeElementContext<T>, new()
        {
            Z e = new Z();
            e.Certificate = this._certificate;
            e.UFCode = this._cUF;
            e.AmbientType = this._ambientType;
            e.Version = _version;

            return e;
        }
    }
}
