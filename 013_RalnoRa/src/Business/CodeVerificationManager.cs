using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Unlock codes the support line gives by phone: the user reads a challenge number to support,
    /// support answers with the code for this licence, the challenge, the function being unlocked
    /// and today's date. The code is six digits of an HMAC-SHA256 of those under the vendor's
    /// unlock key (file unlock.key in the configuration folder). No key ships with the application,
    /// so without one every code is refused.
    /// </summary>
    public class CodeVerificationManager
    {
        /// <summary>Asks for the unlock code through the screen; null when the user cancels.</summary>
        public Func<string, string> CodeRequester { get; set; } = AskCode;

        /// <summary>The licence the codes are made for; by default the current one.</summary>
        public Func<string> LicenceSource { get; set; } = () => SolroMex.Number;

        /// <summary>Verifies an unlock for a licence notice (expired work date, protection...).</summary>
        public bool Verify(AccessType accessType)
        {
            return Verify((int)accessType, null);
        }

        /// <summary>
        /// Shows a fresh challenge and checks the code typed for it. <paramref name="functionCode"/>
        /// names what is unlocked (-9999: the whole application); <paramref name="reference"/>, when
        /// given, is mixed into the code (a document or entity the unlock is for).
        /// </summary>
        public bool Verify(int functionCode, string reference)
        {
            string challenge = NewChallenge();
            string answer = (CodeRequester ?? AskCode)(challenge);
            if (string.IsNullOrWhiteSpace(answer))
                return false;
            return IsValidCode(challenge, functionCode, reference, DateTime.Today, answer.Trim());
        }

        /// <summary>
        /// Verifies a licence extension code the vendor gave for the licence (its number; the current licence when
        /// null), made like the unlock codes for the whole application (-9999) with the reference "extension" and
        /// today's date; no challenge is read out. Without the vendor's key every code is refused.
        /// </summary>
        public bool Verify(long code, RalnoRa.License.LicenceData licence = null)
        {
            Func<string> source = LicenceSource;
            if (licence != null)
                LicenceSource = () => licence.Number;
            try
            {
                return IsValidCode(string.Empty, -9999, "extension", DateTime.Today, code.ToString("D6", CultureInfo.InvariantCulture));
            }
            finally
            {
                LicenceSource = source;
            }
        }

        /// <summary>Stores an accepted licence extension code for the current licence, as the POS licence extension screen does.</summary>
        public void Save(long code)
        {
            new RalnoRa.Data.LicenseCodeProvider().Save(new RalnoRa.Entities.LicenseCode { Code = code, LicenseNumber = SolroMex.Number }, true);
        }

        /// <summary>Where the vendor's unlock key is read from; null or missing refuses every code.</summary>
        public string KeyFile { get; set; } = System.IO.Path.Combine(Constant.PathConfig ?? string.Empty, "unlock.key");

        private string ComputeCode(byte[] key, string challenge, int functionCode, string reference, DateTime day)
        {
            string text = string.Join("|", (LicenceSource ?? (() => string.Empty))() ?? string.Empty, challenge ?? string.Empty,
                functionCode.ToString(CultureInfo.InvariantCulture), reference ?? string.Empty, day.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            using (var hmac = new HMACSHA256(key))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
                ulong value = BitConverter.ToUInt64(hash, 0);
                return (value % 1000000UL).ToString("D6", CultureInfo.InvariantCulture);
            }
        }

        private bool IsValidCode(string challenge, int functionCode, string reference, DateTime day, string code)
        {
            if (string.IsNullOrEmpty(KeyFile) || !System.IO.File.Exists(KeyFile))
                return false;
            byte[] key = System.IO.File.ReadAllBytes(KeyFile);
            if (key.Length == 0)
                return false;
            return string.Equals(ComputeCode(key, challenge, functionCode, reference, day), code, StringComparison.Ordinal);
        }

        private static string NewChallenge()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                return (BitConverter.ToUInt32(bytes, 0) % 100000000U).ToString("D8", CultureInfo.InvariantCulture);
            }
        }

        private static string AskCode(string challenge)
        {
            var code = new RequestItem<string>("Código de desbloqueio (pedido " + challenge + ")", string.Empty);
            return MessageDispatcher.RequestData("Código de desbloqueio", code) ? code.Value as string : null;
        }
    }
}
