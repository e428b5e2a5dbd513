/*
 * Holds the NF-e settings, chiefly certificate, environment, timeout and service address values,
 * and turns them to and from JSON with Newtonsoft. Deserialize reads into a temporary instance and
 * copies its fields over only on success. Certificate builds the signing certificate from base64
 * data or fetches it from a store by serial number, caching the store result in a static field
 * shared by all instances until ResetCertificateCache clears it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil
{
    public class NFeConfigBE : IConfig
    {
        public NFeConfigBE()
        {
        }
        private Guid _certificateGuid;

        private NFCeVersion _serverVersion = NFCeVersion.v400;

        private int _ambientType = 2; // Default é Homologação

        private string _certificateBase64;
        private string _certificateSerialNumber;
        private string _certificateKey;

        private string _backupLocation;
        private string _responsible;

        /// <summary>
        /// The default here is 10, where NFCeConfigBE starts at 15.
        /// </summary>
        private int _timeout = 10;
        /// <summary>
        /// Separate from NFCeConfigBE.CertificateCache, although both are filled by the same store
        /// lookup.
        /// </summary>
        public static X509Certificate2 CertificateCache;

        /// <summary>Drops the cached certificate, so the next read opens the stored one again.</summary>
        public static void ResetCertificateCache()
        {
            CertificateCache = null;
        }

        private bool sendMonthlyExtract;
        private bool sendWeeklyExtract;

        private bool techRespEnabled;

        public string Id => "NFeConfig";
        /// <summary>
        /// Fixed as empty, unlike the settable SecondaryId of NFCeConfigBE, so Deserialize has
        /// nothing to copy for it.
        /// </summary>
        public string SecondaryId => "";

        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            return "";
        }
        public bool Deserialize(string objectString)
        {
            NFeConfigBE temp = null;
            // Any JSON error returns false before a field changes, and a null result returns false
            // as well.
            try { temp = JsonConvert.DeserializeObject<NFeConfigBE>(objectString); } catch (Exception) { return false; }
            if (temp != null)
            {
                // None of these setters normalises its value, so every value is copied exactly as
                // read; Certificate is excluded by JsonIgnore and never travels in the data.
                _ambientType = temp.AmbientType;
                _certificateGuid = temp.CertificateGuid;
                _certificateSerialNumber = temp.CertificateSerialNumber;
                _certificateKey = temp.CertificateKey;
                _certificateBase64 = temp.CertificateBase64;
                _backupLocation = temp.BackupLocation;
                _responsible = temp.Responsible;
                _serverVersion = temp.ServerVersion;
                _timeout = temp.Timeout;
                sendMonthlyExtract = temp.SendMonthlyExtract;
                sendWeeklyExtract = temp.SendWeeklyExtract;
                techRespEnabled = temp.TechRespEnabled;
                ServiceUrls = temp.ServiceUrls;
                return true;
            }
            return false;
        }
        public NFCeVersion ServerVersion { get => _serverVersion; set => _serverVersion = value; }
        public int AmbientType { get => _ambientType; set => _ambientType = value; } // Homologação (2) ou Produção (1)
        public Guid CertificateGuid { get => _certificateGuid; set => _certificateGuid = value; }
        public string CertificateKey { get => _certificateKey; set => _certificateKey = value; }
        public string CertificateSerialNumber { get => _certificateSerialNumber; set => _certificateSerialNumber = value; }
        public string CertificateBase64 { get => _certificateBase64; set => _certificateBase64 = value; }
        public string CertificateType => CertificateBase64 != null ? "A1" : "A3";
        public string BackupLocation { get => _backupLocation; set => _backupLocation = value; }
        public string Responsible { get => _responsible; set => _responsible = value; }
        public int Timeout { get => _timeout; set => _timeout = value; }
        public bool SendMonthlyExtract { get => sendMonthlyExtract; set => sendMonthlyExtract = value; }
        public bool SendWeeklyExtract { get => sendWeeklyExtract; set => sendWeeklyExtract = value; }

        public bool TechRespEnabled { get => techRespEnabled; set => techRespEnabled = value; }

        [JsonIgnore]
        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate
        {
            get
            {
                // This branch sits outside the try, so a bad key or malformed base64 throws to the
                // caller. A new certificate object is built on every read, and the cache is left
                // untouched.
                if (!String.IsNullOrEmpty(_certificateBase64))
                {
                    var certificate = new X509Certificate2(Convert.FromBase64String(_certificateBase64), _certificateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                    return certificate;
                }

                try
                {
                    if ((CertificateCache == null) && (!String.IsNullOrEmpty(_certificateSerialNumber)))
                    {
                        // Runs only while the cache is empty, so a later change of serial number
                        // is not seen until ResetCertificateCache is called.
                        CertificateCache = Business.Brazil.NFCeBO.Certificate.GetFromStore(_certificateSerialNumber, _certificateKey);
                    }
                    return CertificateCache;
                } catch (Exception ex)
                {
                    // Store lookup failures are logged and give null, while the cache keeps
                    // whatever it held before.
                    Log.Write(ex);
                    return null;
                }
            }
        }

        public Dictionary<NfeService, string> ServiceUrls { get; set; }

        public NFeConfigBE Clone()
        {
            // Shallow copy: the clone shares the ServiceUrls dictionary with the original.
            return this.MemberwiseClone() as NFeConfigBE;
        }
    }
}
