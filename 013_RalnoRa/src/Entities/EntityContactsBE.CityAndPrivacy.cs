namespace RalnoRa.Entities
{
    public partial class EntityContactsBE
    {
        /// <summary>
        /// City of the contact's address.
        /// </summary>
        public string City { get; set; }

        /// <summary>The sensitive-data levels the contact is marked with.</summary>
        public RalnoRa.Utils.Bitwise SensitiveDataLevel { get; set; }
    }
}
