namespace RalnoRa.Entities
{
    public partial class MobileException
    {
        /// <summary>
        /// Action of the mobile queue that failed.
        /// </summary>
        public string ActionGuid { get; set; }

        public string ExceptionCode { get; set; }
    }
}
