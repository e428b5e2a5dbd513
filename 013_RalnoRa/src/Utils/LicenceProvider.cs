/*
 * Turns a JSON licence into LicenceData by decrypting each field with Constant.TorveVoPublicKey,
 * then rebuilds the signed text from the decrypted values and checks it with RSAEncryption.Verify.
 * Get reads a file and keeps its raw text, while GetFromJson takes the text directly.
 * JsonLicenseToLicenceData decides the licence version from which optional fields are present, and
 * that version controls how much is appended to the signed text. GetModules turns the
 * semicolon-separated module list into Module objects.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.License;

namespace RalnoRa.Utils {
    /// <summary>
    /// Builds LicenceData from a JSON licence whose fields are each RSA-decrypted with
    /// Constant.TorveVoPublicKey, then verifies the signature over the decrypted values.
    /// </summary>
    public class LicenceProvider {
        /// <summary>
        /// Deserialization errors reach the caller. Decryption or conversion failures come back as
        /// a LicenceData with ValidLicense false, because JsonLicenseToLicenceData catches them;
        /// JSON text "null" ends up the same way.
        /// </summary>
        internal LicenceData GetFromJson(string licenceText) {
            try {
                JsonLicense jsLicence = JsonConvert.DeserializeObject<JsonLicense>(licenceText);
                return JsonLicenseToLicenceData(jsLicence);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null both for a missing file and for any read or JSON error, which is printed to
        /// the console. LicenseFileContent keeps the exact file text.
        /// </summary>
        public LicenceData Get(string licencePath) {
            try {
                if (!File.Exists(licencePath)) return null;
                string json = System.IO.File.ReadAllText(licencePath);
                JsonLicense jsLicence = JsonConvert.DeserializeObject<JsonLicense>(json);
                LicenceData licenceData = JsonLicenseToLicenceData(jsLicence);
                licenceData.LicenseFileContent = json;
                return licenceData;
            } catch (Exception ex) {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// The version level starts at VERSION_1 and each optional group raises it. Groups are
        /// checked in order, so the last group present wins; for example, XDLicenseVersion alone
        /// gives VERSION_3 even without BusinessModel.
        /// </summary>
        private LicenceData JsonLicenseToLicenceData(JsonLicense jsonLic) {
            XDLicenseVersions versionToConsider = XDLicenseVersions.VERSION_1;
            var licenceData = new LicenceData();
            try {
                licenceData.Number = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.Number);
                licenceData.CreationDate = Convert.ToDateTime(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.CreationDate));
                // A missing Product is not decrypted and becomes product 0.
                licenceData.Product = (XDProducts)Convert.ToInt32(jsonLic.Product==null ? "0" : RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.Product));
                licenceData.DateWork = Convert.ToDateTime(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.XDDateWork));
                licenceData.ActiveProtectionDate = Convert.ToDateTime(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.XDActiveProtectionDate));
                licenceData.ActiveProtectionType = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.XDActiveProtectionType));
                licenceData.MaxTerminalNumber = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.MaxTerminalNumber));
                licenceData.MaxTableNumber = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.MaxTableNumber));
                licenceData.ComercialName = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientComercialName);
                licenceData.FiscalName = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientFiscalName);
                licenceData.Address = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientAddress);
                licenceData.PostalCode = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientPostalCode);
                licenceData.City = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientCity);
                licenceData.State = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientState);
                licenceData.CountryCode = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientCountryCode));
                licenceData.Vat = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ClientVat);
                licenceData.PhoneNumber = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, string.IsNullOrEmpty(jsonLic.ClientPhoneNumber) ? "" : jsonLic.ClientPhoneNumber);
                licenceData.Email = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, string.IsNullOrEmpty(jsonLic.ClientEmail) ? "" : jsonLic.ClientEmail);
                licenceData.ModulesString = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.Modules);
                licenceData.IsDemo = Convert.ToBoolean(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.IsDemo));
                licenceData.PartnerKeyId = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.AgentKeyId);
                licenceData.PartnerName = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.AgentName);
                licenceData.SubPartnerKeyId = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.SubAgentKeyId);
                licenceData.SubPartnerName = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.SubAgentName);

                if (jsonLic.BusinessModel != null) {
                    versionToConsider = XDLicenseVersions.VERSION_2;
                    licenceData.BusinessModel = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.BusinessModel));
                    licenceData.Revision = Convert.ToInt32(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.Revision));
                    licenceData.RevisionDate = Convert.ToDateTime(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.RevisionDate));
                }

                if (jsonLic.XDLicenseVersion != null) {
                    versionToConsider = XDLicenseVersions.VERSION_3;
                    licenceData.XDLicenseVersion = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.XDLicenseVersion);
                    licenceData.VersionKey = new Guid(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.VersionKey));
                }

                if (jsonLic.ParentLicenseNumber != null) {
                    versionToConsider = XDLicenseVersions.VERSION_4;
                    licenceData.ParentLicenseNumber = RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.ParentLicenseNumber);
                    licenceData.Boot004 = Convert.ToBoolean(RSAEncryption.Decrypt(Constant.TorveVoPublicKey, jsonLic.Boot004));
                }

                // The signed text is every field concatenated without separators. Dates use
                // "yyyy-MM-dd HH:mm:ss" and booleans print "True" or "False". Phone and email come
                // last here, unlike their decryption order above. Any change in order or format
                // breaks verification of existing licences.
                StringBuilder str = new StringBuilder();
                str.Append(licenceData.Number);
                str.Append(licenceData.CreationDate.ToString("yyyy-MM-dd HH:mm:ss"));
                str.Append(Convert.ToInt32(licenceData.Product).ToString());
                str.Append(licenceData.DateWork.ToString("yyyy-MM-dd HH:mm:ss"));
                str.Append(licenceData.ActiveProtectionDate.ToString("yyyy-MM-dd HH:mm:ss"));
                str.Append(licenceData.ActiveProtectionType.ToString());
                str.Append(licenceData.MaxTerminalNumber.ToString());
                str.Append(licenceData.MaxTableNumber.ToString());
                str.Append(licenceData.ComercialName);
                str.Append(licenceData.FiscalName);
                str.Append(licenceData.Address);
                str.Append(licenceData.PostalCode);
                str.Append(licenceData.City);
                str.Append(licenceData.State);
                str.Append(licenceData.CountryCode.ToString());
                str.Append(licenceData.Vat);
                str.Append(licenceData.ModulesString);
                str.Append(licenceData.IsDemo.ToString());
                str.Append(licenceData.PartnerKeyId);
                str.Append(licenceData.PartnerName);
                str.Append(licenceData.SubPartnerKeyId);
                str.Append(licenceData.SubPartnerName);
                str.Append(licenceData.PhoneNumber);
                str.Append(licenceData.Email);

                // The >= checks rely on XDLicenseVersions values rising with the version. A
                // VERSION_3 licence therefore also appends the VERSION_2 fields, whatever their
                // values.
                if (versionToConsider >= XDLicenseVersions.VERSION_2) {
                    str.Append(licenceData.BusinessModel.ToString());
                    str.Append(licenceData.Revision.ToString());
                    str.Append(licenceData.RevisionDate.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                if (versionToConsider >= XDLicenseVersions.VERSION_3) {
                    str.Append(licenceData.XDLicenseVersion.ToString());
                    str.Append(licenceData.VersionKey.ToString());
                }

                if (versionToConsider >= XDLicenseVersions.VERSION_4) {
                    str.Append(licenceData.ParentLicenseNumber.ToString());
                    str.Append(licenceData.Boot004.ToString());
                }

                // An exception anywhere before this leaves ValidLicense false and Modules unset,
                // with later fields at their defaults.
                licenceData.ValidLicense = RSAEncryption.Verify(str.ToString(), jsonLic.Signature, Constant.TorveVoPublicKey);
                licenceData.Modules = GetModules(licenceData.ModulesString);
            } catch {
                licenceData.ValidLicense = false;
            }

            return licenceData;
        }

        /// <summary>
        /// For example, "A;B;A;X" gives Modules A and B, where the repeated A is dropped by KeyId
        /// and an unrecognised X is logged and skipped. Text without ';' is treated as one item, an
        /// empty string gives an empty list, and a null string throws and is caught, returning an
        /// empty list.
        /// </summary>
        public static List<Module> GetModules(string modules) {
            try {
                string[] modulesArray = new string[] { };

                List<Module> modulesList = new List<Module>();

                if (modules.Contains(';')) {
                    modulesArray = modules.Split(';');
                }

                if (modules.Length > 0 && modulesArray.Length == 0) {
                    modulesArray = new string[] { modules };
                }

                LicenseModules enumModule;
                for (var i = 0; i < modulesArray.Length; i++) {
                    if (!string.IsNullOrEmpty(modulesArray[i])) {
                        Module activeModule;
                        // Enum.TryParse also accepts numeric text, and IsDefined rejects numbers
                        // with no named value, such as "999". The Module is built from the text
                        // exactly as written.
                        if (Enum.TryParse(modulesArray[i], out enumModule) && Enum.IsDefined(typeof(LicenseModules), enumModule)) {
                            activeModule = new Module(modulesArray[i]);
                        } else {
                            Log.Write("Módulo não reconhecido: " + modulesArray[i]);
                            continue;
                        }

                        activeModule.Active = true;
                        if (!modulesList.Exists(x => x.KeyId == activeModule.KeyId))
                            modulesList.Add(activeModule);
                    }
                }

                return modulesList;
            } catch (Exception ex) {
                Console.WriteLine(ex);
                return new List<Module>();
            }
        }
    }
}
