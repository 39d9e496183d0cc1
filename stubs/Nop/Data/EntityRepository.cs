// Stand-in for nopCommerce's Nop.Data: the entity repository, on the SQLite data provider.
using System.Linq.Expressions;
using LinqToDB;
using Nop.Core;
using Nop.Core.Caching;

namespace Nop.Data;

/// <summary>
/// <see cref="IRepository{TEntity}"/> over <see cref="SqliteNopDataProvider"/>. Nothing is cached and
/// no events are published, so the cache and event arguments are ignored.
/// </summary>
public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
{
    private readonly SqliteNopDataProvider _dataProvider;

    public EntityRepository(SqliteNopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public IQueryable<TEntity> Table => _dataProvider.GetTable<TEntity>();

    public async Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null,
        bool includeDeleted = true, bool useShortTermCache = false)
    {
        if (!id.HasValue || id.Value == 0)
            return null;

        // includeDeleted is ignored, so rows marked deleted are returned too, unlike nopCommerce,
        // which filters out soft-deleted entities when includeDeleted is false.
        return await Table.FirstOrDefaultAsync(entity => entity.Id == id.Value);
    }

    public Task InsertAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        return _dataProvider.InsertEntitiesAsync([entity]);
    }

    public Task UpdateAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        return _dataProvider.UpdateEntitiesAsync([entity]);
    }

    public Task UpdateAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        return _dataProvider.UpdateEntitiesAsync(entities);
    }

    public Task DeleteAsync(TEntity entity, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // Every entity's row is removed here, unlike nopCommerce, which marks a soft-deletable
        // entity as deleted and updates it instead.
        return _dataProvider.DeleteEntitiesAsync([entity]);
    }

    public Task DeleteAsync(IList<TEntity> entities, bool publishEvent = true)
    {
        ArgumentNullException.ThrowIfNull(entities);

        return _dataProvider.DeleteEntitiesAsync(entities);
    }

    public Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        return _dataProvider.DeleteEntitiesAsync(predicate);
    }
}
