/*
 * Gives the entity a shallow MemberwiseClone copy, so any reference-type fields stay shared.
 */
namespace RalnoRa.Entities
{
    public class SchedulerCrmStatusesBE : SchedulerCrmBE
    {
        public SchedulerCrmStatusesBE Clone()
        {
            var clone = new SchedulerCrmStatusesBE();

            return (SchedulerCrmStatusesBE) MemberwiseClone();
        }
    }
}
