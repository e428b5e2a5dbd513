using RalnoRa.Entities;

namespace RalnoRa.Data.Repository
{
    /// <summary>
    /// The saved CRM queries, by their int key.
    /// </summary>
    public interface ICrmQueryRepository : IRepository<CrmQuery, int>
    {
    }
}
