/*
 * Declares the InstagramKeyword table, where only Keyword (up to 400 characters) is required and
 * the JSON, variant and DM text columns are unbounded.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramKeywordBuilder : NopEntityBuilder<InstagramKeyword>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // ResourceUrl is capped at 1000 characters and PostId at 200, so longer values don't fit.
        // SocialAccountId may be null, and its foreign key to SocialAccount takes no action on
        // these rows when an account is deleted.
        table.WithColumn(nameof(InstagramKeyword.Keyword)).AsString(400).NotNullable()
            .WithColumn(nameof(InstagramKeyword.KeywordVariants)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramKeyword.PostId)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramKeyword.PublicReplyVariantsJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramKeyword.DmText)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramKeyword.ResourceUrl)).AsString(1000).Nullable()
            .WithColumn(nameof(InstagramKeyword.DmFlowJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramKeyword.SocialAccountId)).AsInt32().Nullable().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(InstagramKeyword.StoreId)).AsInt32();
    }
}
