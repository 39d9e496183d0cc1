/*
 * Declares the InstagramEvent table columns for nopCommerce's FluentMigrator-based schema
 * creation.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramEventBuilder : NopEntityBuilder<InstagramEvent>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // EventId is the only required text column. RawJson takes int.MaxValue, which nopCommerce
        // maps to an unbounded text column. SocialAccountId may be null, and its foreign key takes
        // no action on these rows when an account is deleted.
        table.WithColumn(nameof(InstagramEvent.EventId)).AsString(200).NotNullable()
            .WithColumn(nameof(InstagramEvent.Type)).AsString(80).Nullable()
            .WithColumn(nameof(InstagramEvent.RawJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramEvent.TraceId)).AsString(64).Nullable()
            .WithColumn(nameof(InstagramEvent.SocialAccountId)).AsInt32().Nullable().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(InstagramEvent.StoreId)).AsInt32();
    }
}
