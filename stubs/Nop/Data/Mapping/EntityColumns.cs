// Stand-in for nopCommerce's Nop.Data: which properties of an entity are columns of its table.
using System.Reflection;

namespace Nop.Data.Mapping;

public static class EntityColumns
{
    private static readonly HashSet<Type> _columnTypes =
        [typeof(int), typeof(long), typeof(bool), typeof(decimal), typeof(double), typeof(DateTime), typeof(string)];

    /// <summary>
    /// Gets the public read/write properties whose type (or its nullable form) is a column type;
    /// others, such as enum wrappers of an id column, are not columns.
    /// </summary>
    public static IEnumerable<PropertyInfo> GetColumnProperties(Type entityType)
    {
        ArgumentNullException.ThrowIfNull(entityType);

        return entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0
                && _columnTypes.Contains(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
    }
}
