/*
 * On installation, creates the plugin's base tables and indexes, skipping any table or index that
 * already exists so it can run on a database that already holds part of the schema.
 * CreateTableIfNotExists records in _createdTables each table it creates, and
 * CreateIndexIfNotExists reads that set, so in Up each table must be created before its indexes.
 * The unique indexes deduplicate accounts, webhook events, message windows, opt-outs and processed
 * messages. The non-unique ones cover lookups by store, status and time columns.
 */
using FluentMigrator;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>Initial DB schema (all plugin tables). Gated by VersionInfo; applied by DataMigrationManager on install/update.</summary>
[NopMigration("2026/06/12 10:00:00", "Nop.Plugin.Misc.InstagramAutomation schema", MigrationProcessType.Installation)]
public class Migration_0001_Schema : Migration
{
    /// <summary>
    /// Entity types whose table this migration instance created in the current Up.
    /// CreateTableIfNotExists fills it and CreateIndexIfNotExists reads it.
    /// </summary>
    private readonly HashSet<Type> _createdTables = new();

    private void CreateTableIfNotExists<TEntity>() where TEntity : Nop.Core.BaseEntity
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));

        // An existing table is left as it is and not recorded, so its indexes are added later only
        // if they are missing.
        if (Schema.Table(tableName).Exists())
            return;

        // The columns come from the entity's mapping through the nopCommerce TableFor extension.
        // The table is recorded so that its indexes are always added.
        Create.TableFor<TEntity>();
        _createdTables.Add(typeof(TEntity));
    }

    /// <summary>
    /// Builds one ascending, non-clustered index over the given columns in the order passed. The
    /// columns array must hold at least one name, because the first entry is read directly; for
    /// example, three names give one index keyed on (StoreId, PlatformId, ExternalId).
    /// </summary>
    private void CreateIndexIfNotExists<TEntity>(string indexName, bool unique, params string[] columns)
        where TEntity : Nop.Core.BaseEntity
    {
        // A table created earlier in this Up is not yet visible to Schema queries, because
        // FluentMigrator runs Create expressions only after Up returns. That is why such tables
        // skip the existence check and rely on _createdTables instead.
        var tableName = NameCompatibilityManager.GetTableName(typeof(TEntity));

        // Tables created in this migration always get the index; otherwise only an existing table without it
        if (!_createdTables.Contains(typeof(TEntity)) && (!Schema.Table(tableName).Exists() || Schema.Table(tableName).Index(indexName).Exists()))
            return;

        var createIndex = Create.Index(indexName)
            .OnTable(tableName)
            .OnColumn(columns[0]).Ascending();

        // Each further column is appended after the previous one, so the key order matches the
        // argument order.
        for (var i = 1; i < columns.Length; i++)
            createIndex = createIndex.OnColumn(columns[i]).Ascending();

        var options = createIndex.WithOptions();

        // Unique is applied only when requested. NonClustered is set on every index this helper
        // builds.
        if (unique)
            options.Unique();

        options.NonClustered();
    }

    /// <summary>
    /// All the tables are created before any index, because each index call depends on
    /// _createdTables already holding its entity.
    /// </summary>
    public override void Up()
    {
        CreateTableIfNotExists<SocialAccount>();
        CreateTableIfNotExists<SocialToken>();
        CreateTableIfNotExists<InstagramKeyword>();
        CreateTableIfNotExists<InstagramEvent>();
        CreateTableIfNotExists<InstagramPendingReply>();
        CreateTableIfNotExists<SocialConversation>();
        CreateTableIfNotExists<InstagramMessageWindow>();
        CreateTableIfNotExists<SocialOptOut>();
        CreateTableIfNotExists<InstagramFlowTemplate>();
        CreateTableIfNotExists<SocialEventLog>();
        CreateTableIfNotExists<InstagramProcessedMessage>();

        // Unique indexes guard worker idempotency (webhook-handler races).
        // (StoreId, PlatformId, ExternalId) — channel ids are only unique per platform
        // (a Page id never collides with an Instagram account id).
        CreateIndexIfNotExists<SocialAccount>(
            "UX_NORBETRO_SocialAccount_Store_Platform_External",
            true,
            nameof(SocialAccount.StoreId), nameof(SocialAccount.PlatformId), nameof(SocialAccount.ExternalId));

        // The key is EventId alone, with no StoreId, so an EventId can appear only once across all
        // stores.
        CreateIndexIfNotExists<InstagramEvent>(
            "UX_NORBETRO_Event_EventId",
            true,
            nameof(InstagramEvent.EventId));

        // This allows at most one window row per account and sender.
        CreateIndexIfNotExists<InstagramMessageWindow>(
            "UX_NORBETRO_MessageWindow_Account_User",
            true,
            nameof(InstagramMessageWindow.SocialAccountId), nameof(InstagramMessageWindow.FromUser));

        CreateIndexIfNotExists<SocialOptOut>(
            "UX_NORBETRO_OptOut_Account_User",
            true,
            nameof(SocialOptOut.SocialAccountId), nameof(SocialOptOut.FromUser));

        // Overlapping polls and a webhook that shares the message id insert the
        // same key, so the same message can never be processed twice.
        CreateIndexIfNotExists<InstagramProcessedMessage>(
            "UX_NORBETRO_ProcessedMsg_Store_Account_Mid",
            true,
            nameof(InstagramProcessedMessage.StoreId), nameof(InstagramProcessedMessage.SocialAccountId),
            nameof(InstagramProcessedMessage.MessageId));

        // Common read paths
        CreateIndexIfNotExists<InstagramKeyword>(
            "IX_NORBETRO_Keyword_Store_Platform_Active",
            false,
            nameof(InstagramKeyword.StoreId), nameof(InstagramKeyword.PlatformId), nameof(InstagramKeyword.Active));

        // The column order suits queries that filter on StoreId and StatusId and then range or
        // sort on NextRetryAtUtc.
        CreateIndexIfNotExists<InstagramPendingReply>(
            "IX_NORBETRO_PendingReply_Store_Status_NextRetry",
            false,
            nameof(InstagramPendingReply.StoreId), nameof(InstagramPendingReply.StatusId), nameof(InstagramPendingReply.NextRetryAtUtc));

        CreateIndexIfNotExists<SocialConversation>(
            "IX_NORBETRO_Conversation_Account_User_Status",
            false,
            nameof(SocialConversation.SocialAccountId), nameof(SocialConversation.FromUser), nameof(SocialConversation.StatusId));

        CreateIndexIfNotExists<SocialEventLog>(
            "IX_NORBETRO_EventLog_Store_Level_CreatedOn",
            false,
            nameof(SocialEventLog.StoreId), nameof(SocialEventLog.LevelId), nameof(SocialEventLog.CreatedOnUtc));
    }

    /// <summary>
    /// Rolling back does nothing, so every table and index stays in place.
    /// </summary>
    public override void Down()
    {
        // No down
    }
}
