using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Values are stored numbers, so existing ones must not be renumbered.
    /// </summary>
    public enum DocumentRelationType
    {
        Unknown = 0,

        ReferenceOrigin = 1,

        /// <summary>
        /// Convert between different document doctypes. E.g.: Invoice Generated From SalesOrder
        /// </summary>
        Conversion = 2,

        /// <summary>
        /// Used to reference Docs which detail creation was reference to an artigo de origem which qtty is greater then actual
        /// </summary>
        MobileItemReference = 3,

        /// <summary>
        /// Used to link an intervention with a service order
        /// </summary>
        ServiceOrder = 4,

        /// <summary>
        /// Used to link an intervention with service order's intervention
        /// </summary>
        ServiceOrderIntervention = 5,

        /// <summary>
        /// Used to link an weighting ticket with scale ticket
        /// </summary>
        ScaleTicket = 6,

        /// <summary>
        /// Used to link a temporary ticket to its temporary ticket header
        /// </summary>
        TemporaryTicket = 7,

        /// <summary>
        /// Used to link a service order with service order's intervention kilometers
        /// </summary>
        ServiceOrderInterventionKms = 8,

        /// <summary>
        /// Used to link a service order with service order's intervention hours
        /// </summary>
        ServiceOrderInterventionHours = 9,
        
        
        /// <summary>
        /// Used to link an intervention with repair orders
        /// </summary>
        Intervention = 10,
        
        /// <summary>
        /// Used to link an intervention hours with repair orders
        /// </summary>
        InterventionHours = 11,

        /// <summary>
        /// Used to link an intervention kilometers with repair orders
        /// </summary>
        InterventionKms = 12,

        /// <summary>
        /// Used to link an advancement with its origin document
        /// </summary>
        Advancement = 13,

        /// <summary>
        /// Pairs with ExtraDocumentIdentifierTypes.ProductionOrder, which uses a negative
        /// identifier.
        /// </summary>
        ProductionOrder = 14                
    }
}
