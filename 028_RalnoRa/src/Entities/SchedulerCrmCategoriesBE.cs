namespace RalnoRa.Entities
{
    public class SchedulerCrmCategoriesBE : SchedulerCrmBE
    {
       
        public SchedulerCrmCategoriesBE(){	

		}

        public SchedulerCrmCategoriesBE Clone()
        {
            SchedulerCrmCategoriesBE entity = new SchedulerCrmCategoriesBE();
            entity = (SchedulerCrmCategoriesBE)MemberwiseClone();

            return entity;
        }

    }
}
