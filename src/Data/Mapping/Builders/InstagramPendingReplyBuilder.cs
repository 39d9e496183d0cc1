/*
 * Defines the InstagramPendingReply table columns, in which nearly every column may be null. Text
 * columns are capped by purpose: 200 for user fields and the comment id, 120 for StepKey, 64 for
 * TraceId, and 1000 for ResourceUrl. The reply texts and QuickRepliesJson use int.MaxValue, which
 * FluentMigrator maps to the provider's unbounded text type.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Mapping.Builders;

public class InstagramPendingReplyBuilder : NopEntityBuilder<InstagramPendingReply>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // ConversationId is required but defaults to 0 and has no foreign key, so inserts that
        // omit it store 0. The Telegram message id is a 64-bit integer, while the chat id is kept
        // as text of up to 100 characters. NotifiedAtUtc stays null until a value is written.
        table
            .WithColumn(nameof(InstagramPendingReply.CommentId)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramPendingReply.FromUser)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramPendingReply.FromUserId)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramPendingReply.FromUsername)).AsString(200).Nullable()
            .WithColumn(nameof(InstagramPendingReply.PublicReplyText)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramPendingReply.DmText)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramPendingReply.ResourceUrl)).AsString(1000).Nullable()
            .WithColumn(nameof(InstagramPendingReply.StepKey)).AsString(120).Nullable()
            .WithColumn(nameof(InstagramPendingReply.QuickRepliesJson)).AsString(int.MaxValue).Nullable()
            .WithColumn(nameof(InstagramPendingReply.TraceId)).AsString(64).Nullable()
            .WithColumn(nameof(InstagramPendingReply.SocialAccountId)).AsInt32().ForeignKey<SocialAccount>(onDelete: Rule.None)
            .WithColumn(nameof(InstagramPendingReply.ConversationId)).AsInt32().NotNullable().WithDefaultValue(0)
            .WithColumn(nameof(InstagramPendingReply.StoreId)).AsInt32()
            .WithColumn(nameof(InstagramPendingReply.TelegramMessageId)).AsInt64().Nullable()
            .WithColumn(nameof(InstagramPendingReply.TelegramChatId)).AsString(100).Nullable()
            .WithColumn(nameof(InstagramPendingReply.NotifiedAtUtc)).AsDateTime2().Nullable();
    }
}
