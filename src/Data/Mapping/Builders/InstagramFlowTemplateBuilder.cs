/*
 * Declares the InstagramFlowTemplate table columns used when nopCommerce builds the schema.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramFlowTemplateBuilder : NopEntityBuilder<InstagramFlowTemplate>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // FlowJson is required and unbounded, while Description may be null. ResponseModeId
        // defaults to 3 and BusinessCategoryId to 0. Migration_0017 adds these same two columns
        // with the same defaults to older tables, so rows end up alike by either path.
        table.WithColumn(nameof(InstagramFlowTemplate.Name)).AsString(400).NotNullable()
            .WithColumn(nameof(InstagramFlowTemplate.Description)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramFlowTemplate.FlowJson)).AsString(int.MaxValue).NotNullable()
            .WithColumn(nameof(InstagramFlowTemplate.ResponseModeId)).AsInt32().NotNullable().WithDefaultValue(3)
            .WithColumn(nameof(InstagramFlowTemplate.BusinessCategoryId)).AsInt32().NotNullable().WithDefaultValue(0)
            .WithColumn(nameof(InstagramFlowTemplate.StoreId)).AsInt32();
    }
}
