// Stand-in for nopCommerce's Nop.Data: the migration manager, running FluentMigrator on the SQLite database.
using System.Reflection;
using FluentMigrator.Runner;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Data.Migrations;

/// <summary>
/// Runs the <see cref="NopMigrationAttribute"/> migrations of an assembly through FluentMigrator's
/// SQLite processor, in version order, recording each in FluentMigrator's VersionInfo table.
/// </summary>
public class MigrationManager : IMigrationManager
{
    private readonly SqliteNopDataProvider _dataProvider;

    public MigrationManager(SqliteNopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <summary>
    /// Applies the not yet applied migrations whose target is the given process or NoMatter.
    /// </summary>
    public void ApplyUpMigrations(Assembly assembly, MigrationProcessType migrationProcessType = MigrationProcessType.Installation,
        bool commitVersionOnly = false)
    {
        ArgumentNullException.ThrowIfNull(assembly);

        // The migrations are built by the runner's own container, which gives them this data provider.
        using var services = new ServiceCollection()
            .AddSingleton<INopDataProvider>(_dataProvider)
            .AddFluentMigratorCore()
            .ConfigureRunner(runner => runner.AddSQLite()
                .WithGlobalConnectionString(_dataProvider.ConnectionString)
                .ScanIn(assembly).For.Migrations())
            .BuildServiceProvider();
        using var scope = services.CreateScope();

        var runner = (MigrationRunner)scope.ServiceProvider.GetRequiredService<IMigrationRunner>();
        var migrations = scope.ServiceProvider.GetRequiredService<IMigrationInformationLoader>().LoadMigrations().Values;

        foreach (var migration in migrations)
        {
            var target = migration.Migration.GetType().GetCustomAttribute<NopMigrationAttribute>()?.TargetMigrationProcess;
            if (target == null || (target != MigrationProcessType.NoMatter && target != migrationProcessType))
                continue;

            if (runner.VersionLoader.VersionInfo.HasAppliedMigration(migration.Version))
                continue;

            if (commitVersionOnly)
            {
                runner.VersionLoader.UpdateVersionInfo(migration.Version, migration.Description);
                continue;
            }

            // No transaction: the migrations read and write through the data provider's own
            // connections, which a transaction held by the runner's connection would lock out.
            runner.ApplyMigrationUp(migration, false);
        }
    }
}
