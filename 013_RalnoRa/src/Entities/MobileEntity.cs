namespace RalnoRa.Entities
{
    /// <summary>
    /// A customer as the mobile POS lists it.
    /// </summary>
    public class MobileEntity
    {
        public string KeyId { get; set; }
        public string Name { get; set; }
        public string Vat { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }

        public static MobileEntity Transform(Entity entity)
        {
            return new MobileEntity
            {
                KeyId = entity.KeyId,
                Name = entity.Name,
                Vat = entity.Vat,
                Address = entity.Address,
                PostalCode = entity.PostalCode,
                City = entity.City,
                Phone = entity.Phone1,
                MobilePhone = entity.MobilePhone1,
                Email = entity.Email1
            };
        }
    }
}
