namespace RalnoRa.Entities.Brazil.SAT
{
    /// <summary>
    /// The software house signature (signAC) of a SAT activation, as the account service returns it
    /// for a licence, the taxpayer's CNPJ and the SAT serial number.
    /// </summary>
    public class SatAcSignature
    {
        public string Cnpj { get; set; }
        public string SatSerialNumber { get; set; }
        public string Signature { get; set; }
    }
}
