/*
 * Defines the SocialToken table columns. AccessTokenEncrypted is required and unbounded, and
 * TokenType allows 40 characters or null. SocialAccountId references SocialAccount with no action
 * on delete, so tokens block deleting their account, and StoreId is a plain int.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class SocialTokenBuilder : NopEntityBuilder<SocialToken>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(SocialToken.AccessTokenEncrypted)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(SocialToken.TokenType)).AsString(40).Nullable()
            .WithColumn(nameof(SocialToken.SocialAccountId)).AsInt32().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(SocialToken.StoreId)).AsInt32();
    }
}
