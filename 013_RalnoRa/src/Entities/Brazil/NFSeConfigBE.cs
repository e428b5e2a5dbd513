/*
 * Holds NFS-e settings that Serialize stores as JSON and Deserialize restores in place, by parsing
 * a new instance and copying its values onto this one. The Certificate property uses the embedded
 * base64 data when it is present. Otherwise it looks the certificate up in the store by serial
 * number and keeps the result in a static cache that all instances share until
 * ResetCertificateCache clears it. Clone gives a shallow copy.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities;

namespace RalnoRa.Entities.Brazil
{
    public class NFSeConfigBE : IConfig
    {
        /// <summary>
        /// These defaults matter when the JSON lacks a field: the parsed instance starts with them,
        /// so for example a missing Timeout stays 10 and is then copied here.
        /// </summary>
        private int _ambientType = 2;
        private Guid _certificateGuid;
        private string _certificateBase64;
        private string _certificateSerialNumber;
        private string _certificateKey;
        private string _backupLocation;
        private int _timeout = 10;
        private int _im;
        private bool sendMonthlyExtract = false;
        private bool sendWeeklyExtract = false;

        public string Id
        {
            get { return "NFSeConfig"; }
        }

        public string SecondaryId
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Newtonsoft writes the readable public properties, so get-only ones such as Id and
        /// CertificateType also appear in the JSON, while Certificate is kept out by JsonIgnore.
        /// </summary>
        public string Serialize()
        {
            return (this != null) ? JsonConvert.SerializeObject(this) : "";
        }

        public bool Deserialize(string objectString)
        {
            NFSeConfigBE deserialized;

            // A parse error returns false and leaves this instance unchanged, and JSON that parses
            // to null also returns false below.
            try
            {
                deserialized = JsonConvert.DeserializeObject<NFSeConfigBE>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            if (deserialized != null)
            {
                // Every persisted value, CertificateGuid included, is copied onto this instance.
                this._ambientType = deserialized.AmbientType;
                this._certificateGuid = deserialized.CertificateGuid;
                this._certificateSerialNumber = deserialized.CertificateSerialNumber;
                this._certificateKey = deserialized.CertificateKey;
                this._certificateBase64 = deserialized.CertificateBase64;
                this._backupLocation = deserialized.BackupLocation;
                this._timeout = deserialized.Timeout;
                this._im = deserialized.IM;
                this.sendMonthlyExtract = deserialized.SendMonthlyExtract;
                this.sendWeeklyExtract = deserialized.SendWeeklyExtract;
                this.ServiceUrl = deserialized.ServiceUrl;
                return true;
            }
            return false;
        }
        public int AmbientType
        {
            get { return _ambientType; }
            set { _ambientType = value; }
        }
        public Guid CertificateGuid
        {
            get { return _certificateGuid; }
            set { _certificateGuid = value; }
        }
        public string CertificateKey
        {
            get { return _certificateKey; }
            set { _certificateKey = value; }
        }
        public string CertificateSerialNumber
        {
            get { return _certificateSerialNumber; }
            set { _certificateSerialNumber = value; }
        }
        public string CertificateBase64
        {
            get { return _certificateBase64; }
            set { _certificateBase64 = value; }
        }

        /// <summary>
        /// Decided only by whether CertificateBase64 is null: any embedded data, even an empty
        /// string, reports A1.
        /// </summary>
        public string CertificateType => CertificateBase64 == null ? "A3" : "A1";

        public string BackupLocation
        {
            get { return _backupLocation; }
            set { _backupLocation = value; }
        }
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        public int IM
        {
            get { return _im; }
            set { _im = value; }
        }

        /// <summary>
        /// Address of the municipality's NFS-e web service (São Paulo: the lot service, lotenfe).
        /// </summary>
        public string ServiceUrl { get; set; }
        public bool SendMonthlyExtract
        {
            get { return sendMonthlyExtract; }
            set { sendMonthlyExtract = value; }
        }
        public bool SendWeeklyExtract
        {
            get { return sendWeeklyExtract; }
            set { sendWeeklyExtract = value; }
        }

        [JsonIgnore]
        public X509Certificate2 Certificate
        {
            get
            {
                // Embedded data takes priority over the store, and each read builds a new
                // certificate from it with CertificateKey as the password, without touching the
                // cache.
                if (!string.IsNullOrEmpty(_certificateBase64))
                {
                    return new X509Certificate2(Convert.FromBase64String(_certificateBase64), _certificateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                }

                // The store lookup runs only while the cache is empty, so later reads return the
                // cached certificate even after the serial number changes. With no serial number,
                // no embedded data and an empty cache, the result is null.
                if (CertificateCache == null && !string.IsNullOrEmpty(_certificateSerialNumber))
                {
                    CertificateCache = NFCeBO.Certificate.GetFromStore(_certificateSerialNumber, _certificateKey);
                }

                return CertificateCache;
            }
        }

        /// <summary>
        /// Because this field is static, one instance's store lookup serves every NFSeConfigBE in
        /// the process.
        /// </summary>
        public static X509Certificate2 CertificateCache;

        /// <summary>Drops the cached certificate, so the next read opens the stored one again.</summary>
        public static void ResetCertificateCache()
        {
            CertificateCache = null;
        }


        /// <summary>
        /// MemberwiseClone copies the instance fields one level deep, and the copy reads the same
        /// static certificate cache as the original.
        /// </summary>
        public NFSeConfigBE Clone()
        {
            return this.MemberwiseClone() as NFSeConfigBE;
        }
    }
}
