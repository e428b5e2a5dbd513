/*
 * Extension methods that resolve B2B mapping settings: an origin document nature is translated
 * into a destination nature, and from there into document types held in GlobalVars, with
 * per-entity rules able to override the choice. The string GetDestinationNature is the base lookup
 * the other methods build on. Missing maps, keys or matches give null in most methods; the
 * DocumentNature overload instead throws when the destination is absent from the global list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Business.B2B
{
    public static class B2BDocumentMappingSettingsExtension
    {
        public static string[] GetB2bSupportedDocumentNatures(this B2BDocumentMappingSettings b2BDocumentMapping)
        {
            // The keys of the origin-to-destination map are the natures that B2B processing
            // accepts.
            return b2BDocumentMapping.OriginDestinationNatureMapping.Keys.ToArray();
        }

        public static string GetDestinationNature(this B2BDocumentMappingSettings b2BDocumentMapping, string originNature)
        {
            if (!b2BDocumentMapping.OriginDestinationNatureMapping.ContainsKey(originNature))
            {
                return null;
            }

            return b2BDocumentMapping.OriginDestinationNatureMapping[originNature];
        }

        public static DocumentNature GetDestinationNature(this B2BDocumentMappingSettings b2BDocumentMapping, DocumentNature originNature)
        {
            var destinationNature = b2BDocumentMapping.GetDestinationNature(originNature.KeyId);
            if (destinationNature is null)
            {
                return null;
            }

            // First throws if the mapped destination nature is not in GlobalListDocumentNatures;
            // only an unmapped origin nature returns null.
            return GlobalVars.GlobalListDocumentNatures.First(x => x.KeyId == destinationNature);
        }

        /// <summary>
        /// Returns null for an unmapped origin nature; otherwise it returns every global document
        /// type whose InvoiceType equals the destination nature, which may be an empty list.
        /// </summary>
        public static List<XConfigDocumentsTypesBE> GetDocumentTypesByOriginNature(this B2BDocumentMappingSettings b2BDocumentMapping, string originNature)
        {
            var destinationNature = b2BDocumentMapping.GetDestinationNature(originNature);
            if (destinationNature == null)
            {
                return null;
            }

            return GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.InvoiceType == destinationNature).ToList();
        }

        /// <summary>
        /// DocumentTypesByNature is keyed by the destination nature, although the local variable is
        /// named originNatureInfo. Its value is a type Id that is then matched against the global
        /// list; any missing step gives null.
        /// </summary>
        public static XConfigDocumentsTypesBE GetDocumentTypeByOriginNature(this B2BDocumentMappingSettings b2BDocumentMapping, string originNature)
        {
            if (b2BDocumentMapping.DocumentTypesByNature == null || b2BDocumentMapping.DocumentTypesByNature.Count <= 0)
            {
                return null;
            }

            var originNatureInfo = b2BDocumentMapping.GetDestinationNature(originNature);
            if (originNatureInfo == null)
            {
                return null;
            }

            if (!b2BDocumentMapping.DocumentTypesByNature.ContainsKey(originNatureInfo))
            {
                return null;
            }

            return GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == b2BDocumentMapping.DocumentTypesByNature[originNatureInfo]);
        }

        /// <summary>
        /// Picks the most specific rule for the entity whose nature equals the document's
        /// InvoiceType. A rule also matches when its OriginDocKeyId is empty or equal to the
        /// document key ignoring case, and when its OriginSerieId is null or equal to the series.
        /// Null is returned when there is no rule list or no match.
        /// </summary>
        public static B2BEntityDocumentMapping GetEntityDocumentMapping(this B2BDocumentMappingSettings b2BDocumentMapping, string entityKeyId, ItemTransactionDocument originDocument)
        {
            if (b2BDocumentMapping.EntityDocumentMappings == null || b2BDocumentMapping.EntityDocumentMappings.Count <= 0)
            {
                return null;
            }

            if (!b2BDocumentMapping.EntityDocumentMappings.ContainsKey(entityKeyId))
            {
                return null;
            }

            var entityDocumentMappings = b2BDocumentMapping.EntityDocumentMappings[entityKeyId];
            if (entityDocumentMappings == null || entityDocumentMappings.Count <= 0)
            {
                return null;
            }

            var result = entityDocumentMappings
                .Where(m =>
                {
                    if (m.DocumentNature == originDocument.InvoiceType)
                    {
                        return (string.IsNullOrEmpty(m.OriginDocKeyId) || m.OriginDocKeyId.Equals(originDocument.DocumentKeyId, StringComparison.InvariantCultureIgnoreCase))
                            && (m.OriginSerieId == null || m.OriginSerieId == originDocument.Series);
                    }

                    return false;
                })
                .ToList()
                .OrderByDescending(m => (
                    !string.IsNullOrEmpty(m.OriginDocKeyId),
                    m.OriginSerieId != null
                ));
            return result.FirstOrDefault();
        }        
    }
}
