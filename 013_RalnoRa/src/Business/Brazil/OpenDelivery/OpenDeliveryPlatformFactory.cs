/*
 * Maps a delivery platform value to its config, manager and API client types. Keeta has its own
 * config, manager and API. NinetyNineFood has its own config and API but uses the generic
 * OpenDeliveryManager with the platform value. Any other platform value throws
 * ArgumentOutOfRangeException.
 */
using System;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.Brazil.NinetyNineFood;
using RalnoRa.Business.Brazil.Keeta;
using RalnoRa.Business.Brazil.NinetyNineFood;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public static class OpenDeliveryPlatformFactory
    {
        public static OpenDeliveryConfig CreateConfig(OpenDeliveryPlatform openDeliveryPlatform)
        {
            return openDeliveryPlatform switch
            {
                OpenDeliveryPlatform.Keeta => new KeetaConfig(),
                OpenDeliveryPlatform.NinetyNineFood => new NinetyNineFoodConfig(),
                _ => throw new ArgumentOutOfRangeException(nameof(openDeliveryPlatform), openDeliveryPlatform, null)
            };
        }

        public static OpenDeliveryManager CreateManager(OpenDeliveryPlatform openDeliveryPlatform)
        {
            return openDeliveryPlatform switch
            {
                OpenDeliveryPlatform.Keeta => new KeetaManager(),
                OpenDeliveryPlatform.NinetyNineFood => new OpenDeliveryManager(openDeliveryPlatform),
                _ => throw new ArgumentOutOfRangeException(nameof(openDeliveryPlatform), openDeliveryPlatform, "Plataforma não suportada.")
            };
        }

        public static OpenDeliveryAPI CreateAPI(OpenDeliveryConfig openDeliveryConfig)
        {
            // Se for KeetaConfig, cria KeetaAPI
            if (openDeliveryConfig is KeetaConfig keetaConfig)
            {
                return new KeetaAPI(keetaConfig);
            }

            if (openDeliveryConfig is NinetyNineFoodConfig ninetyNineFoodConfig)
            {
                return new NinetyNineFoodAPI(ninetyNineFoodConfig);
            }

            // Any other config type throws here; a null config fails on GetType with a
            // NullReferenceException.
            throw new ArgumentOutOfRangeException(nameof(openDeliveryConfig), openDeliveryConfig.GetType().Name, "Config não suportada.");
        }
    }
}
