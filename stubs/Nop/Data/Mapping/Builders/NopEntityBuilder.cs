// Stand-in for nopCommerce's Nop.Data: the base of the entity table builders.
using FluentMigrator.Builders.Create.Table;
using Nop.Core;

namespace Nop.Data.Mapping.Builders;

/// <summary>
/// Defines the columns of an entity's table. The "Id" column is created before
/// <see cref="MapEntity"/> runs, and properties it leaves undefined get a default column afterwards.
/// </summary>
public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
{
    public abstract void MapEntity(CreateTableExpressionBuilder table);
}
