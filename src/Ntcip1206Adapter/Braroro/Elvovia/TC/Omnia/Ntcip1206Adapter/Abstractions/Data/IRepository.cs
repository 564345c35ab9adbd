using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// IRepository
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public interface IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        /// <summary>
        /// Create
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task Create(TEntity entity);

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        Task Create(IEnumerable<TEntity> entities);
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task Delete(TEntity entity);
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        Task Delete(IEnumerable<TEntity> entities);
        /// <summary>
        /// GetAll
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<TEntity>> GetAll();
    }
}
