namespace RalnoRa.License
{
    /// <summary>
    /// A licence as the licence service hands it out: the licence file's text.
    /// </summary>
    public class LicenseObject
    {
        public string LicenseData { get; set; }
    }
}
