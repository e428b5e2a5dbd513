namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Store information of CEST
    /// </summary>
    public class CestBE
    {
        /// <summary>
        /// Code and NcmCode are int, so any leading zeros in a code are lost when it is stored.
        /// </summary>
        public int Code { get; set; }
        public int NcmCode { get; set; }
        public string Description { get; set; }

    }
}
