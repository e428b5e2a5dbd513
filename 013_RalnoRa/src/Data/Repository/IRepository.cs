/*
 * Declares asynchronous keyed data access: a queryable of all entities, lookup by id, and create,
 * update and delete, each returning a bool task.
 */
using System.Linq;
using System.Threading.Tasks;

namespace RalnoRa.Data.Repository
{
    public interface IRepository<TEntity, in TPrimaryKey>
    {
        Task<IQueryable<TEntity>> FindAllAsync();

        Task<TEntity> FindByIdAsync(TPrimaryKey id);

        Task<bool> CreateAsync(TEntity entity);

        Task<bool> UpdateAsync(TEntity entity);

        Task<bool> DeleteAsync(TEntity entity);
    }
}
