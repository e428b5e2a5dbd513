/*
 * Obtains X.509 certificates from four sources: a user pick from the current user's personal
 * store, a lookup there by serial number, a PFX file, or a base64 PFX string. The store-based
 * methods open and close the store themselves. The serial lookup can also reopen the RSA key in
 * its CSP container with a given password. The file and base64 loaders place the private key in
 * the machine key set.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Utils
{
    public static class X509CertificatesUtil
    {
        /// <summary>
        /// Obtém o Certificado apartir do Store
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2 GetFromStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly makes Open throw instead of creating the store when it does not
            // exist.
            store.Open(OpenFlags.OpenExistingOnly | OpenFlags.MaxAllowed);

            // With validOnly true, only certificates that pass validation and are within their
            // validity period now are kept.
            X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
            X509Certificate2Collection selectedcertificate = new X509Certificate2Collection();

            selectedcertificate = X509Certificate2UI.SelectFromCollection(collection, Language.Translate(46735), Language.Translate(46736), X509SelectionFlag.SingleSelection);

            store.Close();
            // A cancelled dialog yields an empty collection, so null means nothing was chosen.
            if (selectedcertificate.Count == 0)
            {
                return null;
            }
            else
            {
                return selectedcertificate[0];
            }
        }

        /// <summary>
        /// Throws when the serial is empty or matches no certificate. With a password, the
        /// certificate comes back with its RSA key reopened to use that password.
        /// </summary>
        public static X509Certificate2 GetFromStore(string serialNumber, string password = null)
        {
            if (string.IsNullOrEmpty(serialNumber))
                throw new ArgumentNullException("serialNumber", "Serial number not specified");

            X509Certificate2 u2Certificate = null;

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.MaxAllowed);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    if (cert.SerialNumber == null)
                        continue;

                    // Matching ignores case, so "0a1b" and "0A1B" find the same certificate, and
                    // the first match wins.
                    if (cert.SerialNumber.ToUpper().Equals(serialNumber.ToUpper(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        u2Certificate = cert;
                        break;
                    }
                }
            }
            finally
            {
                store.Close();
            }

            if (u2Certificate == null)
            {
                throw new CryptographicException("Digital certificate with serial number " + serialNumber.ToUpper() + " not found!");
            }

            if (string.IsNullOrEmpty(password))
            {
                return u2Certificate;
            }

            try
            {
                RSACryptoServiceProvider privateKey = u2Certificate.PrivateKey as RSACryptoServiceProvider;
                // If the key is not an RSACryptoServiceProvider, the certificate is returned
                // untouched and the password is ignored.
                if (privateKey == null)
                {
                    return u2Certificate;
                }

                SecureString secStr = new SecureString();
                foreach (char c in password.ToCharArray())
                {
                    secStr.AppendChar(c);
                }

                var info = privateKey.CspKeyContainerInfo;
                // The parameters name the same provider, container and key number, so the new
                // provider opens the existing key rather than creating one, with KeyPassword
                // attached.
                CspParameters cp = new CspParameters(info.ProviderType, info.ProviderName, info.KeyContainerName)
                {
                    Flags = CspProviderFlags.UseExistingKey,
                    KeyNumber = (int)info.KeyNumber,
                    KeyPassword = secStr
                };

                // A key held in the machine store must be reopened there, or the container would
                // be looked up in the user store.
                if (info.MachineKeyStore)
                {
                    cp.Flags |= CspProviderFlags.UseMachineKeyStore;
                }

                RSACryptoServiceProvider amendedPrivateKey = new RSACryptoServiceProvider(privateKey.KeySize, cp);
                u2Certificate.PrivateKey = amendedPrivateKey;
            }
            catch (Exception ex)
            {
                // Any failure in this block, including reading the private key, is rethrown as
                // SecurityException with the original exception as inner.
                throw new SecurityException("Failed to set the private key with the provided password.", ex);
            }

            return u2Certificate;
        }

        /// <summary>
        /// Obtém o Certificado apartir de uma ficheiro
        /// </summary>
        /// <param name="file">localização do ficheiro</param>
        /// <param name="password">password do ficheiro</param>
        /// <returns></returns>
        public static X509Certificate2 GetFromFile(string file, string password)
        {
            if (!File.Exists(file))
                throw new ArgumentException("File " + file + " not found!");

            // MachineKeySet imports the private key into the machine key store rather than the
            // user profile.
            return new X509Certificate2(file, password, X509KeyStorageFlags.MachineKeySet);
        }

        /// <summary>
        /// Obtém o Certificado apartir de uma string base64 do certificado PFX
        /// </summary>
        /// <param name="base64Certificate">Ficheiro PFX codificado em base64</param>
        /// <param name="password">Password do ficheiro</param>
        /// <returns>Certificado X509</returns>
        public static X509Certificate2 GetFromBase64String(string base64Certificate, string password)
        {
            if (string.IsNullOrWhiteSpace(base64Certificate))
                throw new ArgumentNullException("base64Certificate", "Param base64Certificate not specified or invalid!");

            // Text that is not valid base64 throws FormatException here.
            byte[] rawData = Convert.FromBase64String(base64Certificate);

            // PersistKeySet keeps the imported key in the machine store after the certificate
            // object is gone, and Exportable allows it to be exported again.
            X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet
                                       | X509KeyStorageFlags.Exportable
                                       | X509KeyStorageFlags.PersistKeySet;

            return new X509Certificate2(rawData, password, flags);
        }

    }
}
