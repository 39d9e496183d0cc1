/*
 * Defines the SocialEventLog table columns: TraceId of up to 64 characters, Step of up to 120, and
 * unbounded Message and ContextJson. All of these may be null.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class SocialEventLogBuilder : NopEntityBuilder<SocialEventLog>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // SocialAccountId is nullable here, unlike in the other tables shown, so a log row can
        // exist with no account. When it is set, it must reference an existing SocialAccount.
        table
            .WithColumn(nameof(SocialEventLog.TraceId)).AsString(64).Nullable()
            .WithColumn(nameof(SocialEventLog.Step)).AsString(120).Nullable()
            .WithColumn(nameof(SocialEventLog.Message)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(SocialEventLog.ContextJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(SocialEventLog.SocialAccountId)).AsInt32().Nullable().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(SocialEventLog.StoreId)).AsInt32();
    }
}
