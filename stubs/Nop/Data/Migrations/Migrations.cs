// Stand-in for nopCommerce's Nop.Data: the migration manager, the migration attribute and the migration process types.
using System.Globalization;
using System.Reflection;
using FluentMigrator;

namespace Nop.Data.Migrations;

/// <summary>
/// When a migration applies.
/// </summary>
public enum MigrationProcessType
{
    /// <summary>
    /// Both on installation and on update.
    /// </summary>
    NoMatter,

    Installation,

    Update
}

/// <summary>
/// Applies the migrations of an assembly.
/// </summary>
public interface IMigrationManager
{
    /// <summary>
    /// Applies the not yet applied migrations of the assembly that target the given process.
    /// </summary>
    /// <param name="commitVersionOnly">True to record the migrations as applied without running them.</param>
    void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation,
        bool commitVersionOnly = false);
}

/// <summary>
/// Marks a migration; its version is computed from the date it was written.
/// </summary>
public class NopMigrationAttribute : MigrationAttribute
{
    private const string DATE_FORMAT = "yyyy/MM/dd HH:mm:ss";

    /// <param name="dateTime">The migration date as "yyyy/MM/dd HH:mm:ss"; the version is yyyyMMddHHmmss.</param>
    public NopMigrationAttribute(string dateTime, string description,
        MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
        : base(GetVersion(dateTime), description)
    {
        TargetMigrationProcess = targetMigrationProcess;
    }

    /// <summary>
    /// Gets the process the migration applies to.
    /// </summary>
    public MigrationProcessType TargetMigrationProcess { get; }

    private static long GetVersion(string dateTime)
    {
        var date = DateTime.ParseExact(dateTime, DATE_FORMAT, CultureInfo.InvariantCulture);

        return long.Parse(date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }
}
