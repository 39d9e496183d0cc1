// Stand-in for nopCommerce's web host: reads each Plugins/*/plugin.json and loads the assembly it names.
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Nop.Services.Plugins;

namespace Nop.Web;

public static class PluginLoader
{
    public static IList<(PluginDescriptor Descriptor, Assembly Assembly)> Load(string pluginsDirectory)
    {
        var plugins = new List<(PluginDescriptor, Assembly)>();
        if (!Directory.Exists(pluginsDirectory))
            return plugins;

        foreach (var descriptorFile in Directory.GetFiles(pluginsDirectory, "plugin.json", SearchOption.AllDirectories))
        {
            var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(descriptorFile),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            var assemblyPath = Path.Combine(Path.GetDirectoryName(descriptorFile)!, descriptor.FileName);

            // An assembly of the same name already loaded (a test that references the plugin) is used as it is.
            var assemblyName = AssemblyName.GetAssemblyName(assemblyPath).Name;
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == assemblyName)
                ?? AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);

            descriptor.PluginType = assembly.GetTypes().First(type => typeof(IPlugin).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract);
            plugins.Add((descriptor, assembly));
        }

        return plugins;
    }

    /// <summary>
    /// The concrete classes of the plugin assemblies that implement <paramref name="service"/> (an open generic is allowed).
    /// </summary>
    public static IEnumerable<(Type Implementation, Type Service)> FindImplementations(this IEnumerable<Assembly> assemblies, Type service)
    {
        foreach (var type in assemblies.SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsClass && !type.IsAbstract))
        {
            if (!service.IsGenericTypeDefinition)
            {
                if (service.IsAssignableFrom(type))
                    yield return (type, service);
                continue;
            }

            foreach (var implemented in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == service))
                yield return (type, implemented);
        }
    }
}
