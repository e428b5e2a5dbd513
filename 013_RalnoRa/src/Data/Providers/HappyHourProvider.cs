using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The happy hours (table HappyHour) on the current database.
    /// </summary>
    public class HappyHourProvider
    {
        /// <summary>Every happy hour, by id; an empty list when they cannot be read.</summary>
        public List<HappyHourBE> GetAll()
        {
            return new HappyHourBO().GetAllHappyHours() ?? new List<HappyHourBE>();
        }

        public HappyHourBE Get(int id)
        {
            return Db.HappyHourSelect(id);
        }

        /// <summary>Inserts (isNew) or updates the happy hour; false when it was not stored.</summary>
        public bool Save(HappyHourBE happyHour, bool isNew)
        {
            return (isNew ? Db.HappyHourInsert(happyHour) : Db.HappyHourUpdate(happyHour)) == 0;
        }

        public bool Delete(HappyHourBE happyHour)
        {
            return Db.HappyHourDelete(happyHour) == 0;
        }
    }
}
