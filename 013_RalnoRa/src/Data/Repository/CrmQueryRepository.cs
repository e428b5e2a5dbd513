/*
 * Gives CrmQuery entities the generic int-keyed CRUD operations over the data access object it is
 * given.
 */
using RalnoRa.Entities;

namespace RalnoRa.Data.Repository
{
    public class CrmQueryRepository : GenericRepository<CrmQuery, int>, ICrmQueryRepository
    {
        public CrmQueryRepository(ISqlDA da) : base(da)
        { }
    }
}
