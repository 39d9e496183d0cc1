/*
 * Defines the SocialOptOut table columns. FromUser is required, up to 200 characters.
 * SocialAccountId references SocialAccount with no action on delete, so opt-outs must be removed
 * before their account can be deleted.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class SocialOptOutBuilder : NopEntityBuilder<SocialOptOut>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(SocialOptOut.FromUser)).AsString(200).NotNullable()
            .WithColumn(nameof(SocialOptOut.SocialAccountId)).AsInt32().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(SocialOptOut.StoreId)).AsInt32();
    }
}
