using System;
using System.Collections.Generic;

namespace RalnoRa.License
{
    /// <summary>
    /// A licence as read and verified by LicenceProvider. ValidLicense is true only when the
    /// signature over the decrypted values checked out.
    /// </summary>
    public class LicenceData
    {
        private XDProg? _program;
        private XDProgLine? _programLine;

        public string Number { get; set; }
        public DateTime CreationDate { get; set; }
        public XDProducts Product { get; set; }

        /// <summary>
        /// The product's program unless set.
        /// </summary>
        public XDProg Program
        {
            get { return _program ?? Converter.ProgramOf(Product); }
            set { _program = value; }
        }

        /// <summary>
        /// The product's line unless set.
        /// </summary>
        public XDProgLine ProgramLine
        {
            get { return _programLine ?? Converter.ProgramLineOf(Product); }
            set { _programLine = value; }
        }

        public DateTime DateWork { get; set; }
        public DateTime ActiveProtectionDate { get; set; }
        public int ActiveProtectionType { get; set; }
        public int MaxTerminalNumber { get; set; }
        public int MaxTableNumber { get; set; }
        public string ComercialName { get; set; }
        public string FiscalName { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public int CountryCode { get; set; }
        public string Vat { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string ModulesString { get; set; }
        public List<Module> Modules { get; set; }
        public bool IsDemo { get; set; }
        public string PartnerKeyId { get; set; }
        public string PartnerName { get; set; }
        public string SubPartnerKeyId { get; set; }
        public string SubPartnerName { get; set; }
        public int BusinessModel { get; set; }
        public int Revision { get; set; }
        public DateTime RevisionDate { get; set; }
        public string XDLicenseVersion { get; set; }
        public Guid VersionKey { get; set; }
        public string ParentLicenseNumber { get; set; }
        public bool Boot004 { get; set; }
        public bool ValidLicense { get; set; }
        /// <summary>The licence file's text as it was read.</summary>
        public string LicenseFileContent { get; set; }
        /// <summary>The licences this licence holds (each shown apart by the licence viewer).</summary>
        public List<LicenceData> ChildLicensesHolder { get; set; }
    }
}
