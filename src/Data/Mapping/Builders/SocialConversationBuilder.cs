/*
 * Defines the SocialConversation table columns, holding per-user state: FromUser, FromUsername,
 * StepKey and ContextJson. All four may be null, and ContextJson is unbounded text.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class SocialConversationBuilder : NopEntityBuilder<SocialConversation>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // SocialAccountId references SocialAccount with no action on delete, so an account with
        // conversations cannot be removed. StoreId is a plain int with no reference.
        table
            .WithColumn(nameof(SocialConversation.FromUser)).AsString(200).Nullable()
            .WithColumn(nameof(SocialConversation.FromUsername)).AsString(200).Nullable()
            .WithColumn(nameof(SocialConversation.StepKey)).AsString(120).Nullable()
            .WithColumn(nameof(SocialConversation.ContextJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(SocialConversation.SocialAccountId)).AsInt32().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(SocialConversation.StoreId)).AsInt32();
    }
}
