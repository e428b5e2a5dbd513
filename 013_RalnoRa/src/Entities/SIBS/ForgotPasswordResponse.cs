namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Reply to a password recovery request.
    /// </summary>
    public class ForgotPasswordResponse
    {
        public string Token { get; set; }

        public string Secret { get; set; }
    }
}
