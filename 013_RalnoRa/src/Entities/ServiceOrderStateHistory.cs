/*
 * Records one state change of a service order: when it happened, the old and new states, the
 * reason, who made it, and the operation type.
 */
namespace RalnoRa.Entities
{
    using System;

    public class ServiceOrderStateHistory
    {
        public Guid ServiceOrderGuid { get; set; }

        public DateTime ChangeDate { get; set; }

        public string OriginalState { get; set; }

        public string NewState { get; set; }

        public string StateChangeReason { get; set; }

        public UserBE ChangedBy { get; set; }

        public OperationTypes OperationType { get; set; }
    }
}
