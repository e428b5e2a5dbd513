/*
 * Gives DirectDebitResponseFileHistory entities the generic int-keyed CRUD operations. The
 * parameterless constructor binds to the current database's connection.
 */
using RalnoRa.Entities;

namespace RalnoRa.Data.Repository
{
    public class DirectDebitResponseFileHistoryRepository : GenericRepository<DirectDebitResponseFileHistory, int>
    {
        public DirectDebitResponseFileHistoryRepository() : this(Db.CurrentDatabase.Connection())
        { }

        public DirectDebitResponseFileHistoryRepository(ISqlDA da) : base(da)
        { }
    }
}
