namespace XRest
{
    /// <summary>
    /// The entity type ids (Entity.Types keys, document types' EntityType) the screens name: 0 is a
    /// customer.
    /// </summary>
    public static class EntityType
    {
        public const int Client = 0;
        public const int OneCustomer = Client;
        public const int VD = Client;
    }
}
