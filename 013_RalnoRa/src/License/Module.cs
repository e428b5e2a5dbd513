namespace RalnoRa.License
{
    /// <summary>
    /// One licensed module. KeyId is the LicenseModules number written in decimal, or the text the
    /// licence listed.
    /// </summary>
    public class Module
    {
        public Module()
        {
        }

        public Module(string keyId)
        {
            KeyId = keyId;
        }

        public string KeyId { get; set; }

        public bool Active { get; set; }
    }
}
