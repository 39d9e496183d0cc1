using FluentMigrator;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Adds FromUsername (display only) to SocialConversation and InstagramPendingReply so the
/// backend can show a human-friendly name next to the OPAQUE Instagram PSID. FromUser
/// remains the relationship key — usernames are not permanent on OPAQUE platforms (IG/TG),
/// so it never replaces it. Idempotent and MySQL/SQL-Server/PostgreSQL-agnostic (FluentMigrator),
/// gated by VersionInfo. Safe on tenants that already have the table without the column.
/// </summary>
[NopMigration("2026/06/25 09:00:00", "Nop.Plugin.Misc.InstagramAutomation display username columns", MigrationProcessType.Update)]
public class Migration_0003_DisplayUsernameColumns : Migration
{
    public override void Up()
    {
        AddFromUsernameColumn<SocialConversation>();
        AddFromUsernameColumn<InstagramPendingReply>();
    }

    public override void Down()
    {
        // No down (consistent with earlier migrations)
    }

    private void AddFromUsernameColumn<TEntity>() where TEntity : Nop.Core.BaseEntity
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));

        // Skips a missing table and a column already added, so rerunning is a no-op.
        if (!Schema.Table(tableName).Exists() || Schema.Table(tableName).Column("FromUsername").Exists())
            return;

        // Added nullable so existing rows need no value.
        Alter.Table(tableName)
            .AddColumn("FromUsername").AsString(200).Nullable();
    }
}
