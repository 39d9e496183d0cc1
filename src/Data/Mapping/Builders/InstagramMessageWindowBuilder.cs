/*
 * Defines the InstagramMessageWindow table columns: FromUser is required, up to 200 characters,
 * and StoreId is an int. SocialAccountId references SocialAccount with Rule.None, so the database
 * takes no action on delete and blocks removing an account that still has windows.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramMessageWindowBuilder : NopEntityBuilder<InstagramMessageWindow>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(InstagramMessageWindow.FromUser)).AsString(200).NotNullable()
            .WithColumn(nameof(InstagramMessageWindow.SocialAccountId)).AsInt32().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(InstagramMessageWindow.StoreId)).AsInt32();
    }
}
