// Stand-in for nopCommerce's Nop.Data: the data provider, on linq2db over one SQLite database.
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Microsoft.Data.Sqlite;
using Nop.Core;
using Nop.Data.Mapping;

namespace Nop.Data;

/// <summary>
/// <see cref="INopDataProvider"/> over one SQLite database. Each entity type is mapped on first use
/// with linq2db's fluent mapping: the table from <see cref="NameCompatibilityManager"/>, the columns
/// from <see cref="EntityColumns"/> (those <c>Create.TableFor</c> creates), "Id" the identity key.
/// Every call opens and closes its own connection, so the queryables returned work outside any DI scope.
/// </summary>
public class SqliteNopDataProvider : INopDataProvider
{
    private readonly ConcurrentDictionary<Type, bool> _mappedTypes = new();
    private readonly object _mappingLock = new();
    private volatile DataOptions _options;

    public SqliteNopDataProvider(string connectionString)
    {
        ArgumentException.ThrowIfNullOrEmpty(connectionString);

        ConnectionString = connectionString;

        // Write-ahead logging lets requests read while a background task writes; with synchronous
        // NORMAL (set on each connection) a commit does not wait for the disk.
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        Execute(connection, "PRAGMA journal_mode = WAL");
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

    /// <summary>
    /// Maps the entity type if it is new. linq2db caches what it read from a mapping schema, so a
    /// fresh schema with every mapped type replaces the current one.
    /// </summary>
    private void EnsureMapped<TEntity>() where TEntity : BaseEntity
    {
        if (_mappedTypes.ContainsKey(typeof(TEntity)))
            return;

        lock (_mappingLock)
        {
            if (_mappedTypes.ContainsKey(typeof(TEntity)))
                return;

            var mappingSchema = new MappingSchema();
            var builder = new FluentMappingBuilder(mappingSchema);
            foreach (var type in _mappedTypes.Keys.Append(typeof(TEntity)))
                MapEntity(builder, type);
            builder.Build();

            _options = new DataOptions().UseSQLite(ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(mappingSchema)
                .UseAfterConnectionOpened(connection => Execute(connection, "PRAGMA synchronous = NORMAL"), null);
            _mappedTypes[typeof(TEntity)] = true;
        }
    }

    private static void MapEntity(FluentMappingBuilder builder, Type entityType)
    {
        builder.HasAttribute(entityType, new TableAttribute(NameCompatibilityManager.GetTableName(entityType)) { IsColumnAttributeRequired = true });

        foreach (var property in EntityColumns.GetColumnProperties(entityType))
        {
            var isId = property.Name == nameof(BaseEntity.Id);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            builder.HasAttribute(property, new ColumnAttribute
            {
                Name = property.Name,
                IsPrimaryKey = isId,
                IsIdentity = isId,
                CanBeNull = !isId && (!type.IsValueType || type != property.PropertyType)
            });

            if (type == typeof(DateTime))
                builder.HasAttribute(property, new ValueConverterAttribute { ValueConverter = DateConverter(property.PropertyType) });
        }
    }

    /// <summary>
    /// Dates are stored as UTC (SQLite keeps them as sortable text) and read back with the UTC kind.
    /// </summary>
    private static IValueConverter DateConverter(Type propertyType)
    {
        if (propertyType == typeof(DateTime))
            return new ValueConverter<DateTime, DateTime>(date => ToUtc(date), date => DateTime.SpecifyKind(date, DateTimeKind.Utc), false);

        return new ValueConverter<DateTime?, DateTime?>(date => date.HasValue ? ToUtc(date.Value) : null,
            date => date.HasValue ? DateTime.SpecifyKind(date.Value, DateTimeKind.Utc) : null, true);
    }

    private static void Execute(DbConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    private static DateTime ToUtc(DateTime date) => date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date;
}
