/*
 * Holds a bank's numeric code, name, and base and auth URLs; the only constructor sets all four,
 * so every value is needed upfront.
 */
namespace RalnoRa.Entities.Brazil.Pix
{
    public class PixBankConfig
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public string BaseUrl { get; set; }
        public string AuthUrl { get; set; }

        public PixBankConfig(int code, string name, string baseurl, string authurl)
        {
            Code = code;
            Name = name;
            BaseUrl = baseurl;
            AuthUrl = authurl;
        }
    }
}
