/*
 * Encrypts a string to Base64 with AES and reverses it. A 128-bit key is derived with PBKDF2
 * (Rfc2898DeriveBytes) from the fixed bytes IVa and a salt made by wrapping the caller's salt in
 * fixed text. Decrypt only recovers the text when given the same salt used by Encrypt. Because the
 * key and IV both come from these inputs alone, the same text and salt always yield the same
 * output. Both methods log any exception and return an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// AES encryption and decryption are symmetric (same key)
    /// </summary>
    public static class SimpleCrypt
    {

        /// <summary>
        /// Despite the name, these bytes are turned back into a string and used as the PBKDF2
        /// password, not as the IV.
        /// </summary>
        private static readonly byte[] IVa = Encoding.UTF8.GetBytes("YOUR_KEY_HERE");
        public static string Encrypt(string text, string salt)
        {
            try
            {
                using (Aes aes = new AesManaged())
                {
                    Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("YOUR_SALT_HERE" + salt + "YOUR_SALT_HERE"));
                    // The first 16 derived bytes give an AES-128 key.
                    aes.Key = rfc2898.GetBytes(16);
                    aes.IV = aes.Key;

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream encryptor = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] originalBytes = Encoding.UTF8.GetBytes(text);
                            encryptor.Write(originalBytes, 0, originalBytes.Length);
                            // Writes the final padded block; with the default PKCS7 padding, 5
                            // bytes of text become 16 bytes, or 24 Base64 characters.
                            encryptor.FlushFinalBlock();
                        }
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Even empty text encrypts to one block, so an empty return from Encrypt means a
                // failure.
                return string.Empty;
            }
        }

        public static string Decrypt(string text, string salt)
        {
            try
            {
                using (Aes aes = new AesManaged())
                {
                    Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("YOUR_SALT_HERE" + salt + "YOUR_SALT_HERE"));
                    aes.Key = rfc2898.GetBytes(16);
                    aes.IV = aes.Key;

                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream decryptor = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            // Text that is not valid Base64 throws here and ends in the
                            // empty-string return.
                            byte[] originalBytes = Convert.FromBase64String(text);
                            decryptor.Write(originalBytes, 0, originalBytes.Length);
                            // The padding is checked and removed when the using block disposes the
                            // stream; a wrong salt usually fails there and also yields an empty
                            // string.
                            decryptor.Flush();
                        }
                        // ToArray still works after the CryptoStream has closed the MemoryStream.
                        var ss = ms.ToArray();
                        return Encoding.UTF8.GetString(ss, 0, ss.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }
    }
}
