namespace RalnoRa.Entities
{
    public partial class EntityContactsBE
    {
        /// <summary>
        /// City of the contact's address.
        /// </summary>
        public string City { get; set; }
    }
}
