// Stand-in for nopCommerce's Nop.Data: the table-name compatibility contract and its resolver.
using System.Collections.Concurrent;
using System.Reflection;

namespace Nop.Data.Mapping;

/// <summary>
/// Maps entity types (and their properties) to table (and column) names other than their own names.
/// </summary>
public interface INameCompatibility
{
    /// <summary>
    /// Gets the table name of each mapped entity type.
    /// </summary>
    Dictionary<Type, string> TableNames { get; }

    /// <summary>
    /// Gets the column name of each mapped (entity type, property name) pair.
    /// </summary>
    Dictionary<(Type, string), string> ColumnName { get; }
}

/// <summary>
/// Resolves table names through every <see cref="INameCompatibility"/> implementation in the
/// loaded assemblies. Each implementation is instantiated once; assemblies loaded later are
/// scanned when they load.
/// </summary>
public static class NameCompatibilityManager
{
    private static readonly ConcurrentDictionary<Type, string> _tableNames = new();
    private static readonly HashSet<Assembly> _scannedAssemblies = [];
    private static readonly object _lock = new();
    private static bool _initialized;

    /// <summary>
    /// Gets the table name of an entity type: the mapped name if any, else the type's name.
    /// </summary>
    public static string GetTableName(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);

        EnsureInitialized();

        return _tableNames.TryGetValue(type, out var tableName) ? tableName : type.Name;
    }

    private static void EnsureInitialized()
    {
        lock (_lock)
        {
            if (_initialized)
                return;

            AppDomain.CurrentDomain.AssemblyLoad += (_, args) => Scan(args.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                Scan(assembly);

            _initialized = true;
        }
    }

    private static void Scan(Assembly assembly)
    {
        lock (_lock)
        {
            if (assembly.IsDynamic || !_scannedAssemblies.Add(assembly))
                return;

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(type => type != null).ToArray();
            }

            var implementations = types.Where(type => typeof(INameCompatibility).IsAssignableFrom(type)
                && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && type.GetConstructor(Type.EmptyTypes) != null);

            foreach (var implementation in implementations)
            {
                var compatibility = (INameCompatibility)Activator.CreateInstance(implementation);
                foreach (var (entityType, tableName) in compatibility.TableNames)
                    _tableNames[entityType] = tableName;
            }
        }
    }
}
