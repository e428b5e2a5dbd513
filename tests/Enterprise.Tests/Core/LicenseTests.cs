using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class LicenseTests
    {
        private static string Sign(RSACryptoServiceProvider key, string data)
        {
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256")));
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
