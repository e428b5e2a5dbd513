using System.Security.Cryptography.X509Certificates;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements
{
    /// <summary>
    /// Holds shared certificate and environment settings and stamps them onto every message it
    /// creates.
    /// </summary>
    public class NFeElementFactory
    {
        private NFCeVersion _version;
        private X509Certificate2 _certificate;
        private TAmb _ambientType;
        private TCodUfIBGE _cUF;
        private int _timeout;

        /// <summary>
        /// Construtor básico apenas com a instância de um X509Certificate.
        /// </summary>
        public NFeElementFactory(X509Certificate2 certificate, TAmb ambientType, TCodUfIBGE cUF, NFCeVersion version, int timeout)
        {
            //Instanciar o certificado.
            this._certificate = certificate;
            this._ambientType = ambientType;
            this._cUF = cUF;
            this._version = version;
            this._timeout = timeout;
        }

        /// <summary>
        /// The state comes from the fiscal configuration, the rest from the document type's own
        /// configuration. The enum values are cast directly from the configs, so the config
        /// numbers must match the schema enum values. Outside Brazil the configs are not loaded
        /// (null), and the NFC-e manager that builds this factory is inactive: the values are left
        /// unset.
        /// </summary>
        public NFeElementFactory(BrazilFiscalConfigBE fiscalConfig, NFCeConfigBE config)
            : this(config?.Certificate, (TAmb)(config?.AmbientType ?? 0), (TCodUfIBGE)(fiscalConfig?.UFCode ?? 0), config?.ServerVersion ?? NFCeVersion.v400, config?.Timeout ?? 0)
        {
        }

        public NFeElementFactory(BrazilFiscalConfigBE fiscalConfig, NFeConfigBE config)
            : this(config.Certificate, (TAmb)config.AmbientType, (TCodUfIBGE)fiscalConfig.UFCode, config.ServerVersion, config.Timeout)
        {
        }

        public NFeElementFactory(BrazilFiscalConfigBE fiscalConfig, NFSeConfigBE config)
            : this(config.Certificate, (TAmb)config.AmbientType, (TCodUfIBGE)fiscalConfig.UFCode, NFCeVersion.v400, config.Timeout)
        {
        }

        /// <summary>
        /// Each created message shares the same certificate instance held by this factory.
        /// </summary>
        public Z Create<T, Z>() where Z : NFeElementContext<T>, new()
        {
            Z e = new Z();
            e.Certificate = this._certificate;
            e.UFCode = this._cUF;
            e.AmbientType = this._ambientType;
            e.Version = _version;
            e.Timeout = _timeout;

            return e;
        }
    }
}
