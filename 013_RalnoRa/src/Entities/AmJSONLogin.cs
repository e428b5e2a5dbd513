namespace RalnoRa.Entities
{
    /// <summary>
    /// Credentials sent to the AirMenu API.
    /// </summary>
    public class AmJSONLogin
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
