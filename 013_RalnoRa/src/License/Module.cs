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

        /// <summary>
        /// The module's number, KeyId under the name the module loader uses.
        /// </summary>
        public string Code
        {
            get { return KeyId; }
        }

        public bool Active { get; set; }
    }
}
