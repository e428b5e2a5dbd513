using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace RalnoRa.Business
{
    /// <summary>
    /// The providers a delivery order is built with, all on one database context, so the items,
    /// families and lines it creates go through the same connection.
    /// </summary>
    public class DeliveryManagerContext
    {
        public DeliveryManagerContext(DbUniversal dbContext)
        {
            DbContext = dbContext;
            DocumentBodyBOField = new DocumentBodyBO(dbContext);
            TaxCodeProviderField = new TaxCodeProvider(dbContext);
            ItemProviderField = new ItemProvider(dbContext);
            ItemGroupProviderField = new ItemGroupProvider(dbContext);
            SaleZoneAreaObjectProviderField = new SaleZoneAreaObjectProvider(dbContext);
        }

        public DbUniversal DbContext { get; private set; }

        public DocumentBodyBO DocumentBodyBOField { get; private set; }

        public TaxCodeProvider TaxCodeProviderField { get; private set; }

        public ItemProvider ItemProviderField { get; private set; }

        public ItemGroupProvider ItemGroupProviderField { get; private set; }

        public SaleZoneAreaObjectProvider SaleZoneAreaObjectProviderField { get; private set; }
    }
}
