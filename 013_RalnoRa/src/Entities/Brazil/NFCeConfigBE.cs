/*
 * Holds the NFC-e settings of an installation and turns them to and from JSON through Newtonsoft.
 * Serialize writes the public properties. Deserialize reads the string into a temporary instance,
 * whose setters normalise some values, and copies its fields over only when that read succeeds, so
 * a failed read leaves the current object unchanged. The Certificate property loads the signing
 * certificate in one of two ways: from stored base64 data with its key, or from a certificate
 * store by serial number. The store result is kept in a static cache shared by every instance
 * until ResetCertificateCache clears it, and Clone gives a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil
{
    public class NFCeConfigBE : IConfig
    {
        public NFCeConfigBE()
        {
        }

        private int _ambientType = 2; // Default é Homologação
        private NFCeVersion _serverVersion = NFCeVersion.v400;
        private int _timeout = 15;

        private TNFeInfNFeEmitCRT _codigoRegimeTributario = TNFeInfNFeEmitCRT.Item1; // Default é Simples Nacional

        private int _UFCode;
        private int _municipalCode;
        private string _xLgr;
        private string _nro;
        private string _xCpl;
        private string _xBairro;
        private string _xMun;
        private string _CEP;
        private string _fone;
        private string _IE;

        private string _CSC;
        private string _cIdToken;

        private bool _active;
        private bool _offlineEnabled;
        private bool _techRespEnabled;
        private bool _contingencyEnabled;

        private string _certificateBase64;
        private string _certificateSerialNumber;
        private string _certificateKey;

        private string _backupLocation;
        private bool sendMonthlyExtract;
        private bool sendWeeklyExtract;

        /// <summary>
        /// Static, so one cached certificate serves every NFCeConfigBE instance and every clone,
        /// while NFeConfigBE keeps its own separate cache. It is filled only by the store lookup in
        /// Certificate, never by the base64 path.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 CertificateCache;

        /// <summary>Drops the cached certificate, so the next read opens the stored one again.</summary>
        public static void ResetCertificateCache()
        {
            CertificateCache = null;
        }
        public string Id => "NFCeConfig";
        public string SecondaryId { get; set; } = "";

        public string Serialize()
        {
            // Certificate is skipped through JsonIgnore, but read-only properties such as Id,
            // CertificateType and CPFOrCNPJ are written, so serializing also reads the client VAT
            // value.
            if (this != null)
                return JsonConvert.SerializeObject(this);
            return "";
        }
        public bool Deserialize(string objectString)
        {
            NFCeConfigBE temp = null;
            // Any parse error ends here with false before a field is changed, including the
            // FormatException the UFCode setter throws for 100 or more, and so does a JSON null
            // that gives a null temp.
            try { temp = JsonConvert.DeserializeObject<NFCeConfigBE>(objectString); } catch (Exception) { return false; }
            if (temp != null)
            {
                // Because values come from temp, CEP and CIdToken arrive already normalised by
                // their setters; SecondaryId is not among the copied values and keeps its current
                // value.
                _active = temp.Active;
                _offlineEnabled = temp.OfflineEnabled;
                _contingencyEnabled = temp.ContingencyEnabled;

                _UFCode = temp.UFCode;
                _municipalCode = temp.MunicipalCode;
                _xLgr = temp.XLgr;
                _nro = temp.Nro;
                _xCpl = temp.XCpl;
                _xBairro = temp.XBairro;
                _xMun = temp.XMun;
                _CEP = temp.CEP;
                _fone = temp.Fone;

                _CSC = temp.CSC;
                _cIdToken = temp.CIdToken;

                _IE = temp.IE;
                _ambientType = temp.AmbientType;

                _certificateKey = temp.CertificateKey;
                _certificateBase64 = temp.CertificateBase64;
                _certificateSerialNumber = temp._certificateSerialNumber;

                _backupLocation = temp.BackupLocation;
                _serverVersion = temp.ServerVersion;
                _timeout = temp.Timeout;
                _codigoRegimeTributario = temp.CodigoRegimeTributario;
                _techRespEnabled = temp._techRespEnabled;
                sendMonthlyExtract = temp.SendMonthlyExtract;
                sendWeeklyExtract = temp.SendWeeklyExtract;
                // These three have no backing field and are set through their properties, and
                // ServiceUrls takes temp's dictionary object itself.
                Responsible = temp.Responsible;
                ServiceUrls = temp.ServiceUrls;
                QRCodeVersion = temp.QRCodeVersion;
                return true;
            }
            return false;
        }
        /// <summary>
        /// NFC-e issuing is switched on for this installation.
        /// </summary>
        public bool Active { get => _active; set => _active = value; }
        public bool OfflineEnabled { get => _offlineEnabled; set => _offlineEnabled = value; }
        public bool TechRespEnabled { get => _techRespEnabled; set => _techRespEnabled = value; }
        public bool ContingencyEnabled { get => _contingencyEnabled; set => _contingencyEnabled = value; }
        public int AmbientType { get => _ambientType; set => _ambientType = value; } // Homologação (2) ou Produção (1)
        public string CSC { get => _CSC; set => _CSC = value; }
        /// <summary>
        /// Null is stored as null; otherwise the value is left-padded with zeros to six characters,
        /// so "12" becomes "000012", and a value of six or more characters is kept as it is.
        /// </summary>
        public string CIdToken { get => _cIdToken; set { _cIdToken = value != null ? value.PadLeft(6, '0') : value; } }
        public string CertificateKey { get => _certificateKey; set => _certificateKey = value; }
        public string CertificateSerialNumber { get => _certificateSerialNumber; set => _certificateSerialNumber = value; }
        /// <summary>
        /// Any non-null CertificateBase64 counts as A1, an empty string included, while the
        /// Certificate getter treats an empty string as absent and answers from the store.
        /// </summary>
        public string CertificateType => CertificateBase64 != null ? "A1" : "A3";
        public string CertificateBase64 { get => _certificateBase64; set => _certificateBase64 = value; }
        public string BackupLocation { get => _backupLocation; set => _backupLocation = value; }
        public int Timeout { get => _timeout; set => _timeout = value; }
        public bool SendMonthlyExtract { get => sendMonthlyExtract; set => sendMonthlyExtract = value; }
        public bool SendWeeklyExtract { get => sendWeeklyExtract; set => sendWeeklyExtract = value; }

        /// <summary>
        /// Who answers for the NFC-e issue (name of the responsible person or office).
        /// </summary>
        public string Responsible { get; set; }

        public NFCeVersion ServerVersion { get => _serverVersion; set => _serverVersion = value; }

        [JsonIgnore]
        public X509Certificate2 Certificate
        {
            // A base64 certificate is decoded on every call and never cached, and its key is
            // not persisted in the machine key store. Otherwise the store lookup by serial number is
            // cached. Any exception is swallowed and the cached value is returned, which may be
            // null.
            get
            {
                try
                {
                    if (!String.IsNullOrEmpty(_certificateBase64))
                    {
                        // A wrong _certificateKey or malformed base64 throws here and is swallowed
                        // below, so the getter then returns the static cache, which may still hold
                        // a store certificate from an earlier read.
                        var certificate = new X509Certificate2(Convert.FromBase64String(_certificateBase64), _certificateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                        return certificate;
                    }
                    else
                    if ((CertificateCache == null) && (!String.IsNullOrEmpty(_certificateSerialNumber)))
                    {
                        // The lookup runs only while the cache is empty, so a later change of
                        // _certificateSerialNumber has no effect until ResetCertificateCache is
                        // called.
                        CertificateCache = Business.Brazil.NFCeBO.Certificate.GetFromStore(_certificateSerialNumber, _certificateKey);
                    }
                }
                catch (Exception)
                {
                }

                return CertificateCache;
                
            }
        }

        public Dictionary<NFCe.NfceService, string> ServiceUrls { get; set; }

        public NFCeQRCodeVersion QRCodeVersion { get; set; }

        /// <summary>
        /// Values below 100 are stored, negatives included, and 100 or more throws FormatException:
        /// 35 is kept, 135 is rejected.
        /// </summary>
        [Obsolete] public int UFCode { get => _UFCode; set { if (value < 100) { _UFCode = value; } else { throw new FormatException("Limitado a 2 caracteres"); } } }
        [Obsolete] public int MunicipalCode { get => _municipalCode; set => _municipalCode = value; }
        [Obsolete] public string XLgr { get => _xLgr; set => _xLgr = value; }
        [Obsolete] public string Nro { get => _nro; set => _nro = value; }
        [Obsolete] public string XCpl { get => _xCpl; set => _xCpl = value; }
        [Obsolete] public string XBairro { get => _xBairro; set => _xBairro = value; }
        [Obsolete] public string XMun { get => _xMun; set => _xMun = value; }
        /// <summary>
        /// Dots and dashes are removed, then shorter values are left-padded with zeros to eight
        /// characters and longer ones cut to their first eight: "12.345-678" gives "12345678",
        /// "1234-5" gives "00012345", "123456789" gives "12345678". Null is stored as null.
        /// </summary>
        [Obsolete] public string CEP { get => _CEP; set { if (value != null) { value = value.Replace("-", "").Replace(".", ""); if (value.Length < 8) { _CEP = value.PadLeft(8, '0'); } else { _CEP = value.Substring(0, 8); } } else { _CEP = value; } } }
        [Obsolete] public string Fone { get => _fone; set => _fone = value; }
        [Obsolete] public string IE { get => _IE; set => _IE = value; }
        [Obsolete] public string CPFOrCNPJ {
            get
            {
                // Built on each read from the shared client VAT value, trimmed and with dots,
                // slashes and dashes removed, so " 1.2/3-4 " becomes "1234".
                return RalnoRa.Utils.SolroMex.ClientVat.Trim().Replace(".","").Replace("/","").Replace("-","");
            }
        }
        [Obsolete]
        public TNFeInfNFeEmitCRT CodigoRegimeTributario
        {
            get => _codigoRegimeTributario;
            set => _codigoRegimeTributario = value;
        }

        public NFCeConfigBE Clone()
        {
            // MemberwiseClone copies field by field, so the clone shares the ServiceUrls
            // dictionary and other reference values with the original, and the static
            // CertificateCache is not part of the copy.
            return this.MemberwiseClone() as NFCeConfigBE;
        }
    }
}
