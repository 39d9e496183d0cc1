/*
 * Defines the InstagramProcessedMessage table columns. MessageId is required text of up to 255
 * characters. SocialAccountId and StoreId are plain ints with no foreign key, so these rows do not
 * block deleting a SocialAccount.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramProcessedMessageBuilder : NopEntityBuilder<InstagramProcessedMessage>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(InstagramProcessedMessage.MessageId)).AsString(255).NotNullable()
            .WithColumn(nameof(InstagramProcessedMessage.SocialAccountId)).AsInt32()
            .WithColumn(nameof(InstagramProcessedMessage.StoreId)).AsInt32();
    }
}
