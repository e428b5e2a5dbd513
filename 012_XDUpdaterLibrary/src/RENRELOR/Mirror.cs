/*
 * Pairs a mirror's country code with the URL a file can be downloaded from.
 */
namespace RENRELOR
{
    public class Mirror
    {
        public string CountryCode { get; set; }
        public string Url { get; set; }
    }
}
