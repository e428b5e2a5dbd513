/*
 * Discount template contract. CanBeMatchedOn and Type describe the template, and ApplyDiscount
 * takes a document header and its lines and returns a list of AdvancedDiscountSettings.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public interface IDiscountObjectTemplate
    {
        AdvancedDiscountMatchingGroup CanBeMatchedOn { get; }
        DiscountTemplateOfferType Type{ get; }

        List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE document, List<DocumentBodyBE> lines);
    }
}
