namespace RalnoRa.Entities
{
    public class SchedulerCrmStatusesBE : SchedulerCrmBE
    {
       
        public SchedulerCrmStatusesBE(){	

		}

        public SchedulerCrmStatusesBE Clone()
        {
            SchedulerCrmStatusesBE entity = new SchedulerCrmStatusesBE();
            entity = (SchedulerCrmStatusesBE)MemberwiseClone();

            return entity;
        }

    }

}
