// Stand-in for nopCommerce's Nop.Data: the data provider and repository interfaces.
using System.Linq.Expressions;
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;

namespace Nop.Data;

/// <summary>
/// Low-level access to the database.
/// </summary>
public interface INopDataProvider
{
    /// <summary>
    /// Gets a queryable table of the entity.
    /// </summary>
    ITable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity;

    /// <summary>
    /// Inserts an entity and returns it with its new id.
    /// </summary>
    TEntity InsertEntity<TEntity>(TEntity entity) where TEntity : BaseEntity;

    void DeleteEntity<TEntity>(TEntity entity) where TEntity : BaseEntity;
}

/// <summary>
/// Entity repository.
/// </summary>
public interface IRepository<TEntity> where TEntity : BaseEntity
{
    /// <summary>
    /// Gets the entity with the given id, or null.
    /// </summary>
    Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null,
        bool includeDeleted = true, bool useShortTermCache = false);

    Task InsertAsync(TEntity entity, bool publishEvent = true);

    Task UpdateAsync(TEntity entity, bool publishEvent = true);

    Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true);

    Task DeleteAsync(TEntity entity, bool publishEvent = true);

    Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true);

    /// <summary>
    /// Deletes the entities matching the predicate.
    /// </summary>
    /// <returns>The number of deleted entities.</returns>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate);

    /// <summary>
    /// Gets a queryable table of the entity.
    /// </summary>
    IQueryable<TEntity> Table { get; }
}
