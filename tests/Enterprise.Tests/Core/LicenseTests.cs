using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.License;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    [Collection(CoreSettingsCollection.Name)]
    public class LicenseTests
    {
        private static string Sign(RSACryptoServiceProvider key, string data)
        {
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256")));
        }

        /// <summary>A field as an issuer writes it: a PKCS#1 type 1 block raised to its private exponent.</summary>
        private static string IssuerField(RSAParameters key, string text)
        {
            int size = key.Modulus.Length;
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] block = Enumerable.Repeat((byte)0xFF, size).ToArray();
            block[0] = 0;
            block[1] = 1;
            block[size - data.Length - 1] = 0;
            Array.Copy(data, 0, block, size - data.Length, data.Length);
            Func<byte[], BigInteger> number = b => new BigInteger(Enumerable.Reverse(b).Concat(new byte[] { 0 }).ToArray());
            byte[] little = BigInteger.ModPow(number(block), number(key.D), number(key.Modulus)).ToByteArray();
            byte[] cipher = new byte[size];
            for (int i = 0; i < size && i < little.Length; i++) cipher[size - 1 - i] = little[i];
            return Convert.ToBase64String(cipher);
        }

        [Fact]
        public void StartRefusesAMissingOrForeignLicence()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var foreign = new RSACryptoServiceProvider(1024))
                {
                    RSAParameters key = foreign.ExportParameters(true);
                    var licence = new JsonLicense { Modules = IssuerField(key, "B2B;Batches"), IsDemo = IssuerField(key, "False"), Signature = Sign(foreign, "XD-0001") };
                    foreach (var field in typeof(JsonLicense).GetProperties().Where(p => p.GetValue(licence) == null))
                        field.SetValue(licence, IssuerField(key, field.Name.EndsWith("Date") || field.Name == "XDDateWork" ? "2025-01-01 00:00:00" : "1"));
                    File.WriteAllText(Path.Combine(folder, "foreign.lic"), JsonConvert.SerializeObject(licence));
                }

                SolroMex.Load(Path.Combine(folder, "foreign.lic"), XDProg.Null);
                Assert.False(SolroMex.ValidLicense);
                Assert.False(FunctionValidation.LicenseCanUseOption());

                // The programs load the licence path even when no file is there.
                SolroMex.Load(Path.Combine(folder, "xd.lic"));
                Assert.False(SolroMex.ValidLicense);
                Assert.False(SolroMex.IsModuleActive(LicenseModules.B2B));
                Assert.False(SolroMex.IsModuleActive(LicenseModules.Batches));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void LicenceSignatureIsRefusedWithoutTheIssuersKey()
        {
            using (var issuer = new RSACryptoServiceProvider(1024))
            using (var foreign = new RSACryptoServiceProvider(1024))
            {
                string keyFile = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(keyFile, issuer.ToXmlString(false));
                    string data = "XD-0001" + "2025-01-01 00:00:00";

                    Assert.True(RSAEncryption.Verify(data, Sign(issuer, data), keyFile));
                    Assert.False(RSAEncryption.Verify(data + "x", Sign(issuer, data), keyFile));
                    Assert.False(RSAEncryption.Verify(data, Sign(foreign, data), keyFile));
                    Assert.False(RSAEncryption.Verify(data, Sign(issuer, data), keyFile + ".missing"));
                    Assert.False(RSAEncryption.Verify(data, Sign(issuer, data), string.Empty));
                }
                finally { File.Delete(keyFile); }
            }
        }

        [Fact]
        public void LicenceFieldsDoNotOpenWithAMissingOrForeignKey()
        {
            using (var foreign = new RSACryptoServiceProvider(1024))
            {
                string field = Convert.ToBase64String(new byte[128]);
                Assert.ThrowsAny<Exception>(() => RSAEncryption.Decrypt(string.Empty, field));
                Assert.ThrowsAny<Exception>(() => RSAEncryption.Decrypt(foreign.ToXmlString(false), field));
            }
        }
    }
}
