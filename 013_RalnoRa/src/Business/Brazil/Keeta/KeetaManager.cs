using System.Collections.Generic;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.Brazil.OpenDelivery;

namespace RalnoRa.Business.Brazil.Keeta
{
    /// <summary>
    /// The Keeta platform (Open Delivery); its menu goes up through Keeta's own menu service.
    /// </summary>
    public class KeetaManager : OpenDeliveryManager
    {
        public KeetaManager() : base(OpenDeliveryPlatform.Keeta)
        {
        }

        public override void UploadMenu(List<ItemBE> items)
        {
            var config = (KeetaConfig)Config;
            new KeetaMenuService(config).Upload(Api as KeetaAPI ?? new KeetaAPI(config), items);
        }
    }
}
