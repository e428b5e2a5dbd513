using System;
using System.Security.Cryptography;
using System.Text;

namespace RalnoRa.Utils {
    /// <summary>
    /// Hashes text and returns lowercase hex; every digest is recomputed from scratch with a fresh
    /// algorithm instance per call.
    /// </summary>
    public class Hash {
        public enum HashType { MD5, MD5UTF8, SHA1, SHA256, SHA512 }
        /// <summary>Returns a Hashcode from a string</summary>
        /// <param name="text">String. String that represents the text to be hashed </param>
        /// <param name="hashType">HashType. HashType used to calculate the hash; SHA1 when not given (the hash the account ledger stores its authors by)</param>
        /// <param name="enc">Encodign method, by deafault Unicode.</param>
        /// <returns>String. Hash Code.</returns>
        public static string GetHash(string text, HashType hashType = HashType.SHA1, Encoding enc = null) {
            // MD5, SHA1, SHA256 and SHA512 default to UTF-16 little-endian bytes when no encoding
            // is given, so "abc" hashes differently here than under MD5UTF8, which always uses
            // UTF-8.
            switch (hashType) {
                case HashType.MD5:
                    return GetMD5(text, enc);
                case HashType.MD5UTF8:
                    return GetMD5UTF8(text);
                case HashType.SHA1:
                    return GetSHA1(text, enc);
                case HashType.SHA256:
                    return GetSHA256(text, enc);
                case HashType.SHA512:
                    return GetSHA512(text, enc);
                default:
                    // An unknown type returns this text instead of throwing, so CheckHash against
                    // it compares with a literal message.
                    return "Invalid Hash Type";
            }
        }
        /// <summary>Check a Hashcode with orginal text</summary>
        /// <param name="original">String. String that represents the original text </param>
        /// <param name="hashString">String. String that represents the hash code to be compared </param>
        /// <param name="hashType">HashType. HashType used to calculate the hash</param>
        /// <param name="enc">Encodign method, by deafault Unicode.</param>
        /// <returns>Boolean. True if hashcode and hash(string) are the same.</returns>
        public static bool CheckHash(string original, string hashString, HashType hashType, Encoding enc = null) {
            string originalHash = GetHash(original, hashType, enc);
            // Comparison is ordinal and case-sensitive, so the stored hash must be lowercase hex
            // to match.
            return (originalHash == hashString);
        }
        #region Hash functions
        private static string GetMD5(string text, Encoding enc = null) {
            if (enc == null) { enc = new UnicodeEncoding(); };
            byte[] data = enc.GetBytes(text);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string str = "";
            byte[] arrByteHashValue = md5.ComputeHash(data);//Compute Hash    

            // Each byte becomes two lowercase hex digits, giving 32 characters for MD5, 40 for
            // SHA1, 64 for SHA256 and 128 for SHA512.
            foreach (byte b in arrByteHashValue) { str += string.Format("{0:x2}", b); }
            return str;
        }
        private static string GetMD5UTF8(string text) {
            Encoding enc = new UTF8Encoding();
            byte[] data = enc.GetBytes(text);

            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string str = "";
            byte[] arrByteHashValue = md5.ComputeHash(data);//Compute Hash            

            foreach (byte b in arrByteHashValue) { str += string.Format("{0:x2}", b); }
            return str;
        }
        private static string GetSHA1(string text, Encoding enc = null) {
            if (enc == null) { enc = new UnicodeEncoding(); }
            byte[] data = enc.GetBytes(text);
            SHA1Managed sha1 = new SHA1Managed();
            string str = "";
            byte[] arrByteHashValue = sha1.ComputeHash(data);
            foreach (byte b in arrByteHashValue) { str += string.Format("{0:x2}", b); }
            return str;
        }
        private static string GetSHA256(string text, Encoding enc = null) {
            if (enc == null) { enc = new UnicodeEncoding(); }
            byte[] data = enc.GetBytes(text);
            SHA256Managed sha256 = new SHA256Managed();
            string str = "";
            byte[] arrByteHashValue = sha256.ComputeHash(data);
            foreach (byte b in arrByteHashValue) { str += string.Format("{0:x2}", b); }
            return str;
        }
        private static string GetSHA512(string text, Encoding enc = null) {
            if (enc == null) { enc = new UnicodeEncoding(); }
            byte[] data = enc.GetBytes(text);
            SHA512Managed sha512 = new SHA512Managed();
            string str = "";
            byte[] arrByteHashValue = sha512.ComputeHash(data);
            foreach (byte b in arrByteHashValue) { str += string.Format("{0:x2}", b); }
            return str;
        }
        /// <summary>
        /// Fills byteLength bytes from the cryptographic generator; 16 bytes give a 24-character
        /// base64 string with two padding characters.
        /// </summary>
        public static string GenerateSecureRandomBase64(int byteLength = 16) {
            byte[] tokenBytes = new byte[byteLength];
            using (var rng = RandomNumberGenerator.Create()) {
                rng.GetBytes(tokenBytes);
            }
            return Convert.ToBase64String(tokenBytes);
        }
        #endregion
    }
}
