// Stand-in for nopCommerce's Nop.Data: the schema of the host's own tables.
using FluentMigrator;
using Nop.Core;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data.Extensions;
using Nop.Data.Mapping;

namespace Nop.Data.Migrations;

/// <summary>
/// Creates the host's tables that do not exist yet.
/// </summary>
[NopMigration("2000/01/01 00:00:00", "Nop stand-in host schema", MigrationProcessType.Installation)]
public class HostSchemaMigration : Migration
{
    public override void Up()
    {
        CreateTableIfAbsent<Store>();
        CreateTableIfAbsent<Language>();
        CreateTableIfAbsent<LocaleStringResource>();
        CreateTableIfAbsent<Setting>();
        CreateTableIfAbsent<ScheduleTask>();
        CreateTableIfAbsent<PermissionRecord>();
        CreateTableIfAbsent<PermissionRecordRoleMapping>();
        CreateTableIfAbsent<EmailAccount>();
        CreateTableIfAbsent<Log>();

        // Resources are looked up by language and lowercase name (see LocalizationService).
        Execute.Sql("CREATE INDEX IF NOT EXISTS IX_LocaleStringResource_Language_Name ON LocaleStringResource (LanguageId, lower(ResourceName))");
    }

    public override void Down()
    {
    }

    private void CreateTableIfAbsent<TEntity>() where TEntity : BaseEntity
    {
        if (!Schema.Table(NameCompatibilityManager.GetTableName(typeof(TEntity))).Exists())
            Create.TableFor<TEntity>();
    }
}
