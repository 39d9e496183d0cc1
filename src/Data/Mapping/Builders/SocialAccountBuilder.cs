/*
 * Defines the SocialAccount table columns. The other builders shown point foreign keys at this
 * table, using Rule.None. ExternalId is required text of up to 200 characters, Username allows
 * 200, and Label allows 400; both of those may be null.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class SocialAccountBuilder : NopEntityBuilder<SocialAccount>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(SocialAccount.StoreId)).AsInt32()
            .WithColumn(nameof(SocialAccount.ExternalId)).AsString(200).NotNullable()
            .WithColumn(nameof(SocialAccount.Username)).AsString(200).Nullable()
            .WithColumn(nameof(SocialAccount.Label)).AsString(400).Nullable();
    }
}
