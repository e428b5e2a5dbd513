using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Encrypts stored secrets (passwords, tokens) with a passphrase: AES with a key derived from
    /// the passphrase (PBKDF2), a random IV in front of the cipher text, the whole in base64.
    /// Empty text stays empty; text that was not made by Encrypt with the same passphrase throws.
    /// </summary>
    public static class SimpleCrypt
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("RalnoRa.SimpleCrypt");

        public static string Encrypt(string value, string passphrase)
        {
            if (string.IsNullOrEmpty(value)) return value;
            using (Aes aes = CreateAes(passphrase))
            {
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(value);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string passphrase)
        {
            if (string.IsNullOrEmpty(cipherText)) return cipherText;
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(passphrase))
            {
                int ivLength = aes.BlockSize / 8;
                if (data.Length <= ivLength) throw new CryptographicException("Cipher text too short.");
                byte[] iv = new byte[ivLength];
                Array.Copy(data, iv, ivLength);
                aes.IV = iv;
                using (MemoryStream input = new MemoryStream(data, ivLength, data.Length - ivLength))
                using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string passphrase)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase ?? string.Empty, Salt, 10000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
