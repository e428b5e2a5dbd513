/*
 * Decides whether a service type is shown for a platform: on NinetyNineFood only DELIVERY is
 * shown, and every other platform shows all service types.
 */
using RalnoRa.Entities.Brazil.OpenDelivery;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public static class OpenDeliveryServiceVisibilityPolicy
    {
        public static bool ShouldShow(OpenDeliveryPlatform platform, OpenDeliveryMerchantService serviceType)
        {
            if (platform == OpenDeliveryPlatform.NinetyNineFood)
            {
                return serviceType == OpenDeliveryMerchantService.DELIVERY;
            }

            return true;
        }
    }
}
