/*
 * Stores and reads entities of one type through a shared EF Core context, and lets only one read
 * or write run at a time for each entity type. The concrete subclass passes the context in, and
 * the constructor makes sure the database exists before any call. Each write stages its changes
 * and then commits them with one SaveChangesAsync, so a batch is saved together. Reads copy the
 * whole set into a list while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Data;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// Repository
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public abstract class Repository<TEntity> : IRepository<TEntity>
        where TEntity : class, IPersistenceEntity
    {
        /// <summary>
        /// This field is static in a generic class, so there is one semaphore per TEntity, shared
        /// by every repository instance for that type. Its count of 1 allows only one operation at
        /// a time.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        protected readonly Ntcip1206AdapterDbContext context;
        /// <summary>
        /// Repository constructor
        /// Context must be injected from concrete type
        /// </summary>
        public Repository(Ntcip1206AdapterDbContext context)
        {
            this.context = context;
            // Runs on every construction. EnsureCreated builds the schema only when the database
            // does not exist yet and does not change an existing one.
            context.Database.EnsureCreated();
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task Create(TEntity entity)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                
                await context.Set<TEntity>().AddAsync(entity);
                await context.SaveChangesAsync();
            }
            finally
            {
                // Released in finally so a failed add or save does not keep the lock held and
                // block later calls.
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public async Task Create(IEnumerable<TEntity> entities)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (TEntity entity in entities)
                {
                    await context.Set<TEntity>().AddAsync(entity);
                }
                // One save after the loop commits all added entities together. An empty sequence
                // still reaches this line, with nothing to save.
                await context.SaveChangesAsync();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task Delete(TEntity entity)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                context.Set<TEntity>().Remove(entity);
                await context.SaveChangesAsync();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public async Task Delete(IEnumerable<TEntity> entities)
        {
            await semaphoreSlim.WaitAsync();
            try
            {
                foreach (TEntity entity in entities)
                {
                    context.Set<TEntity>().Remove(entity);
                }
                await context.SaveChangesAsync();
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }
        /// <summary>
        /// GetAll
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<TEntity>> GetAll()
        {
            IEnumerable<TEntity> entities;
             await semaphoreSlim.WaitAsync();
             try
             {
                 // Copying into a List runs the query while the lock is held, so callers enumerate
                 // a snapshot and not the live set.
                 entities = new List<TEntity>(context.Set<TEntity>());
             }
             finally
             {
                 semaphoreSlim.Release();
             }

            return entities;
        }
     

    }
}
