/*
 * Gives the entity a shallow MemberwiseClone copy, so any reference-type fields stay shared.
 */
namespace RalnoRa.Entities
{
    public class SchedulerCrmCategoriesBE : SchedulerCrmBE
    {
        public SchedulerCrmCategoriesBE Clone()
        {
            var clone = new SchedulerCrmCategoriesBE();

            return (SchedulerCrmCategoriesBE) MemberwiseClone();
        }
    }
}
