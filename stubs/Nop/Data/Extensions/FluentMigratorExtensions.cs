// Stand-in for nopCommerce's Nop.Data: the FluentMigrator helpers that create entity tables and foreign keys.
using System.Data;
using System.Reflection;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data.Extensions;

public static class FluentMigratorExtensions
{
    /// <summary>
    /// Creates the entity's table: an "Id" identity primary key, the columns defined by the entity's
    /// <see cref="NopEntityBuilder{TEntity}"/> (found in the entity's assembly), then a default
    /// column for each remaining property that <see cref="EntityColumns"/> counts as a column.
    /// </summary>
    public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(expressionRoot);

        var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));
        var table = (CreateTableExpressionBuilder)expressionRoot.Table(tableName);

        table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

        FindEntityBuilder<TEntity>()?.MapEntity(table);

        var definedColumns = table.Expression.Columns.Select(column => column.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var properties = EntityColumns.GetColumnProperties(typeof(TEntity))
            .Where(property => !definedColumns.Contains(property.Name));

        foreach (var property in properties)
            DefineColumn(table, property);
    }

    /// <summary>
    /// Makes the current column a foreign key to the primary entity's table.
    /// </summary>
    /// <param name="primaryTableName">The primary table; by default the table of <typeparamref name="TPrimary"/>.</param>
    /// <param name="primaryColumnName">The primary column; by default "Id".</param>
    public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(
        this ICreateTableColumnOptionOrWithColumnSyntax column, string primaryTableName = null,
        string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity
    {
        ArgumentNullException.ThrowIfNull(column);

        primaryTableName ??= NameCompatibilityManager.GetTableName(typeof(TPrimary));
        primaryColumnName ??= nameof(BaseEntity.Id);

        // A named constraint keeps the generated SQL independent of naming conventions.
        if (column is CreateTableExpressionBuilder table)
        {
            var foreignKeyName = $"FK_{table.Expression.TableName}_{table.CurrentColumn.Name}_{primaryTableName}_{primaryColumnName}";

            return column.ForeignKey(foreignKeyName, primaryTableName, primaryColumnName).OnDelete(onDelete);
        }

        return column.ForeignKey(primaryTableName, primaryColumnName).OnDelete(onDelete);
    }

    private static NopEntityBuilder<TEntity> FindEntityBuilder<TEntity>() where TEntity : BaseEntity
    {
        Type[] types;
        try
        {
            types = typeof(TEntity).Assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            types = exception.Types.Where(type => type != null).ToArray();
        }

        var builderType = types.FirstOrDefault(type => typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(type)
            && type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null);

        return builderType == null ? null : (NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType);
    }

    private static void DefineColumn(CreateTableExpressionBuilder table, PropertyInfo property)
    {
        var underlyingType = Nullable.GetUnderlyingType(property.PropertyType);
        var type = underlyingType ?? property.PropertyType;
        var nullable = underlyingType != null || !type.IsValueType;

        ICreateTableColumnOptionOrWithColumnSyntax column;
        if (type == typeof(string))
            column = table.WithColumn(property.Name).AsString(int.MaxValue);
        else if (type == typeof(int))
            column = table.WithColumn(property.Name).AsInt32();
        else if (type == typeof(long))
            column = table.WithColumn(property.Name).AsInt64();
        else if (type == typeof(bool))
            column = table.WithColumn(property.Name).AsBoolean();
        else if (type == typeof(decimal))
            column = table.WithColumn(property.Name).AsDecimal(18, 4);
        else if (type == typeof(double))
            column = table.WithColumn(property.Name).AsDouble();
        else if (type == typeof(DateTime))
            column = table.WithColumn(property.Name).AsDateTime();
        else
            return; // not a column type (e.g. a navigation property)

        if (nullable)
            column.Nullable();
        else
            column.NotNullable();
    }
}
