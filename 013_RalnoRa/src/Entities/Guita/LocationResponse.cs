namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// The id of a created checkout or payment, taken from the reply's Location header, or the
    /// error of the call.
    /// </summary>
    public class LocationResponse
    {
        public string Location { get; set; }

        public string ErrorMessage { get; set; }
    }
}
