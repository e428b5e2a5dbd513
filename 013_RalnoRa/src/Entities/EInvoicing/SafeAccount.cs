using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.EInvoicing
{
    /// <summary>
    /// A citizen's SAFE signing account (qualified signatures of e-invoices): the token pair the
    /// service issued, the credential and certificate chain used to sign, and the account's
    /// limits. The tokens are JWTs; their expiration dates are read from them.
    /// </summary>
    public class SafeAccount
    {
        /// <summary>Key of the account among the stored ones (the holder's tax number or e-mail).</summary>
        public string Identifier { get; set; }

        public string UserEmail { get; set; }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime AccessTokenExpirationDate { get; set; }

        public DateTime RefreshTokenExpirationDate { get; set; }

        public DateTime AccountExpirationDate { get; set; }

        /// <summary>Maximum number of signatures the account allows (0: the service default).</summary>
        public int SignatureLimit { get; set; }

        public string CredentialId { get; set; }

        /// <summary>The certificate chain (base64 DER), signer first.</summary>
        public IEnumerable<string> Certificates { get; set; }

        /// <summary>
        /// Reads the expiration ("exp", seconds since 1970) of both tokens; a token that is not a
        /// readable JWT leaves its date unchanged.
        /// </summary>
        public void UpdateTokenExpirationDates()
        {
            DateTime? access = ReadJwtExpiration(AccessToken);
            if (access.HasValue)
                AccessTokenExpirationDate = access.Value;

            DateTime? refresh = ReadJwtExpiration(RefreshToken);
            if (refresh.HasValue)
                RefreshTokenExpirationDate = refresh.Value;
        }

        /// <summary>The local time a JWT expires at, or null when it cannot be read.</summary>
        public static DateTime? ReadJwtExpiration(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return null;

            string[] parts = token.Split('.');
            if (parts.Length < 2)
                return null;

            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                switch (payload.Length % 4)
                {
                    case 2: payload += "=="; break;
                    case 3: payload += "="; break;
                }

                string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(payload));
                var claims = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                object exp;
                if (claims == null || !claims.TryGetValue("exp", out exp) || exp == null)
                    return null;

                long seconds = Convert.ToInt64(exp, System.Globalization.CultureInfo.InvariantCulture);
                return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
