/*
 * Signs payloads with RS256 using the private key in the global AGT settings, and checks that a
 * configured key pair matches by signing a fixed test object and verifying the result.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;

namespace RalnoRa.Business
{
    public static class AgtSignatureService
    {
        public static string SignPayload(object payload)
        {
            var Crypt = new XDCrypt();
            // The key is read from GlobalVars on every call, so signatures always use whatever key
            // is currently loaded.
            return Crypt.SignWithRS256(payload, GlobalVars.GlobalAGTSettings.PrivateKey);
        }

        /// <summary>
        /// The pair is accepted only if the value read back from the verified result equals the
        /// signed "999999999". A null result, a mismatch or any exception yields false.
        /// </summary>
        public static bool TestKeyPair(AgtGeneralSettings settings)
        {
            try
            {
                var Crypt = new XDCrypt();

                var testData = new { taxRegistrationNumber = "999999999" };
                var base64Signed = Crypt.SignWithRS256(testData, settings.PrivateKey);
                var verifiedResult = Crypt.VerifyWithRS256(base64Signed, settings.PublicKey);
                return verifiedResult?["taxRegistrationNumber"]?.ToString() == testData.taxRegistrationNumber;
            }
            catch (Exception ex)
            {
                Log.Write($"Erro ao testar as chaves: {ex}");
                return false;
            }
        }
    }
}
