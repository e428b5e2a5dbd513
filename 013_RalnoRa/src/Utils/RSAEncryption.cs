using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa.Utils
{
    /// <summary>
    /// RSA with the issuer's public key: Decrypt reads what the issuer encrypted with its private key
    /// (PKCS#1 type 1 blocks, base64), Verify checks an RSA/SHA-256 signature (base64). The key is a
    /// PEM public key (SubjectPublicKeyInfo or PKCS#1), an RSAKeyValue XML key, or the path of a file
    /// holding one. Without a usable key both fail: Decrypt throws and Verify returns false.
    /// </summary>
    public static class RSAEncryption
    {
        public static string Decrypt(string publicKey, string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;
            RSAParameters key = ReadKey(publicKey);
            BigInteger modulus = ToBigInteger(key.Modulus);
            BigInteger exponent = ToBigInteger(key.Exponent);
            int blockSize = key.Modulus.Length;
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length == 0 || data.Length % blockSize != 0) throw new CryptographicException("Bad cipher text length.");
            using (MemoryStream plain = new MemoryStream())
            {
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    byte[] block = new byte[blockSize];
                    Array.Copy(data, offset, block, 0, blockSize);
                    BigInteger c = ToBigInteger(block);
                    if (c >= modulus) throw new CryptographicException("Bad cipher block.");
                    byte[] message = ToBytes(BigInteger.ModPow(c, exponent, modulus), blockSize);
                    // 00 01 FF..FF 00 message
                    if (message[0] != 0 || message[1] != 1) throw new CryptographicException("Bad padding.");
                    int i = 2;
                    while (i < message.Length && message[i] == 0xFF) i++;
                    if (i < 10 || i >= message.Length || message[i] != 0) throw new CryptographicException("Bad padding.");
                    plain.Write(message, i + 1, message.Length - i - 1);
                }
                return Encoding.UTF8.GetString(plain.ToArray());
            }
        }

        public static bool Verify(string data, string signature, string publicKey)
        {
            try
            {
                if (data == null || string.IsNullOrWhiteSpace(signature)) return false;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(ReadKey(publicKey));
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signature));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static RSAParameters ReadKey(string publicKey)
        {
            if (string.IsNullOrWhiteSpace(publicKey)) throw new CryptographicException("No public key.");
            string text = publicKey.Trim();
            if (!text.StartsWith("-----") && !text.StartsWith("<") && File.Exists(text)) text = File.ReadAllText(text).Trim();
            if (text.StartsWith("<"))
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(text);
                    return rsa.ExportParameters(false);
                }
            }
            bool pkcs1 = text.Contains("BEGIN RSA PUBLIC KEY");
            string base64 = string.Concat(text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----")));
            byte[] der = Convert.FromBase64String(base64);
            int pos = 0;
            if (!pkcs1)
            {
                // SubjectPublicKeyInfo: SEQUENCE { SEQUENCE { algorithm }, BIT STRING { RSAPublicKey } }
                ReadHeader(der, ref pos, 0x30);
                int algLength = ReadHeader(der, ref pos, 0x30);
                pos += algLength;
                ReadHeader(der, ref pos, 0x03);
                pos++; // unused bits
            }
            // RSAPublicKey: SEQUENCE { INTEGER modulus, INTEGER exponent }
            ReadHeader(der, ref pos, 0x30);
            byte[] modulus = ReadInteger(der, ref pos);
            byte[] exponent = ReadInteger(der, ref pos);
            return new RSAParameters { Modulus = modulus, Exponent = exponent };
        }

        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag) throw new CryptographicException("Bad key.");
            int length = der[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | der[pos++];
            }
            return length;
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            int start = pos;
            pos += length;
            while (length > 1 && der[start] == 0) { start++; length--; }
            byte[] value = new byte[length];
            Array.Copy(der, start, value, 0, length);
            return value;
        }

        private static BigInteger ToBigInteger(byte[] bigEndian)
        {
            return new BigInteger(Enumerable.Reverse(bigEndian).Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] ToBytes(BigInteger value, int length)
        {
            byte[] little = value.ToByteArray();
            byte[] result = new byte[length];
            for (int i = 0; i < little.Length && i < length; i++) result[length - 1 - i] = little[i];
            return result;
        }
    }
}
