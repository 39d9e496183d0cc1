using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Conversation polling for realtime guided flows. This migration:
///   · creates <c>NORBETRO_ProcessedMessage</c> with its unique
///     (StoreId, SocialAccountId, MessageId) index, the idempotency key shared
///     with the webhook (a Meta message id is globally unique), so overlapping
///     polls — and a later/earlier webhook for the same message — are no-ops;
///   · adds <c>SocialConversation.LastPolledOnUtc</c>, the per-conversation poll
///     throttle stamp (added nullable so tenants upgrading in place are unaffected).
/// Idempotent and MySQL/SQL-Server/PostgreSQL-agnostic (FluentMigrator), gated by VersionInfo.
/// </summary>
[NopMigration("2026/06/25 14:00:00", "Nop.Plugin.Misc.InstagramAutomation message polling schema", MigrationProcessType.NoMatter)]
public class Migration_0004_MessagePolling : Migration
{
    /// <summary>
    /// Must equal the name used in Migration_0001, otherwise the existence check misses the index
    /// and a duplicate is attempted.
    /// </summary>
    private const string ProcessedMessageIndexName = "UX_NORBETRO_ProcessedMsg_Store_Account_Mid";

    public override void Up()
    {
        var processedTableName = NameCompatibilityManager.GetTableName(typeof(InstagramProcessedMessage));

        // Also covers installs where Migration_0001 already created the table; only the index is
        // then added if missing.
        if (!Schema.Table(processedTableName).Exists())
        {
            Create.TableFor<InstagramProcessedMessage>();
            CreateProcessedMessageIndex(processedTableName);
        }
        else if (!Schema.Table(processedTableName).Index(ProcessedMessageIndexName).Exists())
            CreateProcessedMessageIndex(processedTableName);

        var conversationTableName = NameCompatibilityManager.GetTableName(typeof(SocialConversation));

        // Added only when the table exists; a missing table is left for the schema migration.
        if (Schema.Table(conversationTableName).Exists()
            && !Schema.Table(conversationTableName).Column("LastPolledOnUtc").Exists())
        {
            Alter.Table(conversationTableName)
                .AddColumn("LastPolledOnUtc").AsDateTime2().Nullable();
        }
    }

    public override void Down()
    {
        // No down (consistent with earlier migrations)
    }

    /// <summary>
    /// Same unique key as Migration_0001, so either migration yields one identical index.
    /// </summary>
    private void CreateProcessedMessageIndex(string tableName)
    {
        Create.Index(ProcessedMessageIndexName)
            .OnTable(tableName)
            .OnColumn(nameof(InstagramProcessedMessage.StoreId)).Ascending()
            .OnColumn(nameof(InstagramProcessedMessage.SocialAccountId)).Ascending()
            .OnColumn(nameof(InstagramProcessedMessage.MessageId)).Ascending()
            .WithOptions()
            .Unique()
            .WithOptions().NonClustered();
    }
}
