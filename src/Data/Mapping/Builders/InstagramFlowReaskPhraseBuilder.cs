/*
 * Declares the InstagramFlowReaskPhrase table: a required Text of up to 500 characters, an
 * optional Description of up to 400, and StoreId.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramFlowReaskPhraseBuilder : NopEntityBuilder<InstagramFlowReaskPhrase>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Text is NotNullable, so a phrase saved with null Text is rejected by the database.
        table.WithColumn(nameof(InstagramFlowReaskPhrase.Text)).AsString(500).NotNullable()
            .WithColumn(nameof(InstagramFlowReaskPhrase.Description)).AsString(400).Nullable()
            .WithColumn(nameof(InstagramFlowReaskPhrase.StoreId)).AsInt32();
    }
}
