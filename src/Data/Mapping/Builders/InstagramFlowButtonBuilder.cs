/*
 * Declares the InstagramFlowButton table columns for nopCommerce's FluentMigrator-based schema
 * creation.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramFlowButtonBuilder : NopEntityBuilder<InstagramFlowButton>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Only Label is required. Label and Payload share a 200-character cap. SynonymsJson takes
        // int.MaxValue, so it maps to an unbounded text column that holds JSON of any length.
        table.WithColumn(nameof(InstagramFlowButton.Label)).AsString(200).NotNullable()
            .WithColumn(nameof(InstagramFlowButton.Payload)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramFlowButton.SynonymsJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramFlowButton.Description)).AsString(400).Nullable()
            .WithColumn(nameof(InstagramFlowButton.StoreId)).AsInt32();
    }
}
