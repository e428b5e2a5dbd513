using System;

namespace RalnoRa.Service.FA
{
    /// <summary>The access token Autenticação.gov returned after the citizen authenticated.</summary>
    public class FaToken
    {
        public string AccessToken { get; set; }

        /// <summary>Lifetime in seconds, as announced with the token.</summary>
        public int ExpiresIn { get; set; }

        public DateTime ReceivedAt { get; set; } = DateTime.Now;

        public DateTime ExpirationDate => ReceivedAt.AddSeconds(ExpiresIn);
    }
}
