// Stand-in for nopCommerce's Nop.Data: the data provider, on linq2db over one SQLite database.
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// <see cref="INopDataProvider"/> over one SQLite database. Each entity type is mapped on first use:
/// the table from <see cref="NameCompatibilityManager"/>, the columns from <see cref="EntityColumns"/>
/// (the columns <c>Create.TableFor</c> creates), "Id" the identity key. Every call opens and closes
/// its own connection, so the queryables returned work outside any DI scope.
/// </summary>
public class SqliteNopDataProvider : INopDataProvider
{
    private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";

    private readonly MappingSchema _mappingSchema = new();
    private readonly ConcurrentDictionary<Type, bool> _mappedTypes = new();
    private readonly object _mappingLock = new();
    private readonly DataOptions _options;

    public SqliteNopDataProvider(string connectionString)
    {
        ArgumentException.ThrowIfNullOrEmpty(connectionString);

        ConnectionString = connectionString;
        _options = new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft).UseMappingSchema(_mappingSchema);
    }

    public string ConnectionString { get; }

    public ITable<TEntity> GetTable<TEntity>() where TEntity : BaseEntity
    {
        EnsureMapped<TEntity>();

        // A data context without a kept-alive connection opens one per query, so it needs no disposal.
        return new DataContext(_options).GetTable<TEntity>();
    }

    public TEntity InsertEntity<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        using var db = CreateConnection<TEntity>();
        entity.Id = db.InsertWithInt32Identity(entity);

        return entity;
    }

    public void DeleteEntity<TEntity>(TEntity entity) where TEntity : BaseEntity
    {
        using var db = CreateConnection<TEntity>();
        db.Delete(entity);
    }

    /// <summary>
    /// Inserts the entities in one transaction and sets their new ids.
    /// </summary>
    public Task InsertEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        return InTransactionAsync<TEntity>(async db =>
        {
            foreach (var entity in entities)
                entity.Id = await db.InsertWithInt32IdentityAsync(entity);
        });
    }

    /// <summary>
    /// Updates the entities in one transaction.
    /// </summary>
    public Task UpdateEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        return InTransactionAsync<TEntity>(async db =>
        {
            foreach (var entity in entities)
                await db.UpdateAsync(entity);
        });
    }

    /// <summary>
    /// Deletes the entities in one transaction.
    /// </summary>
    public Task DeleteEntitiesAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : BaseEntity
    {
        return InTransactionAsync<TEntity>(async db =>
        {
            foreach (var entity in entities)
                await db.DeleteAsync(entity);
        });
    }

    /// <summary>
    /// Deletes the entities matching the predicate and returns their number.
    /// </summary>
    public async Task<int> DeleteEntitiesAsync<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : BaseEntity
    {
        await using var db = CreateConnection<TEntity>();

        return await db.GetTable<TEntity>().Where(predicate).DeleteAsync();
    }

    private async Task InTransactionAsync<TEntity>(Func<DataConnection, Task> action) where TEntity : BaseEntity
    {
        await using var db = CreateConnection<TEntity>();
        await using var transaction = await db.BeginTransactionAsync();
        await action(db);
        await transaction.CommitAsync();
    }

    private DataConnection CreateConnection<TEntity>() where TEntity : BaseEntity
    {
        EnsureMapped<TEntity>();

        return new DataConnection(_options);
    }

    private void EnsureMapped<TEntity>() where TEntity : BaseEntity
    {
        if (_mappedTypes.ContainsKey(typeof(TEntity)))
            return;

        lock (_mappingLock)
        {
            if (_mappedTypes.ContainsKey(typeof(TEntity)))
                return;

            var builder = new FluentMappingBuilder(_mappingSchema);
            var entity = builder.Entity<TEntity>()
                .HasTableName(NameCompatibilityManager.GetTableName(typeof(TEntity)))
                .IsColumnRequired();

            foreach (var property in EntityColumns.GetColumnProperties(typeof(TEntity)))
            {
                var isId = property.Name == nameof(BaseEntity.Id);
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                entity.HasAttribute(property, new ColumnAttribute
                {
                    Name = property.Name,
                    IsPrimaryKey = isId,
                    IsIdentity = isId,
                    CanBeNull = !isId && (!property.PropertyType.IsValueType || type != property.PropertyType)
                });

                if (type == typeof(DateTime))
                    entity.HasAttribute(property, new ValueConverterAttribute { ValueConverter = DateConverter(property.PropertyType) });
            }

            builder.Build();
            _mappedTypes[typeof(TEntity)] = true;
        }
    }

    /// <summary>
    /// Dates are stored as sortable invariant text and read back as UTC.
    /// </summary>
    private static IValueConverter DateConverter(Type propertyType)
    {
        if (propertyType == typeof(DateTime))
            return new ValueConverter<DateTime, string>(date => ToText(date), text => FromText(text), false);

        return new ValueConverter<DateTime?, string>(date => date.HasValue ? ToText(date.Value) : null,
            text => text == null ? null : (DateTime?)FromText(text), true);
    }

    private static string ToText(DateTime date) =>
        (date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);

    private static DateTime FromText(string text) => DateTime.SpecifyKind(
        DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
        DateTimeKind.Utc);
}
