namespace RalnoRa.License
{
    /// <summary>
    /// The licence file (JSON). Every field holds its value RSA-encrypted and base64-encoded;
    /// Signature signs the decrypted values (see LicenceProvider).
    /// </summary>
    public class JsonLicense
    {
        public string Number { get; set; }
        public string CreationDate { get; set; }
        public string Product { get; set; }
        public string XDDateWork { get; set; }
        public string XDActiveProtectionDate { get; set; }
        public string XDActiveProtectionType { get; set; }
        public string MaxTerminalNumber { get; set; }
        public string MaxTableNumber { get; set; }
        public string ClientComercialName { get; set; }
        public string ClientFiscalName { get; set; }
        public string ClientAddress { get; set; }
        public string ClientPostalCode { get; set; }
        public string ClientCity { get; set; }
        public string ClientState { get; set; }
        public string ClientCountryCode { get; set; }
        public string ClientVat { get; set; }
        public string ClientPhoneNumber { get; set; }
        public string ClientEmail { get; set; }
        public string Modules { get; set; }
        public string IsDemo { get; set; }
        public string AgentKeyId { get; set; }
        public string AgentName { get; set; }
        public string SubAgentKeyId { get; set; }
        public string SubAgentName { get; set; }
        public string BusinessModel { get; set; }
        public string Revision { get; set; }
        public string RevisionDate { get; set; }
        public string XDLicenseVersion { get; set; }
        public string VersionKey { get; set; }
        public string ParentLicenseNumber { get; set; }
        public string Boot004 { get; set; }
        public string Signature { get; set; }
    }
}
