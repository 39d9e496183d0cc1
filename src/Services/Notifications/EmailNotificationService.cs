/*
 * Sends the digest as an HTML email through the nopCommerce email stack. SendDigestAsync resolves
 * a sending account (the store's default, else the first account). It then picks the recipient
 * from the plugin settings or that account's own address and resolves the owner's language.
 * Finally it builds a localized subject and body and hands them to the email sender. It returns
 * false without sending when no account or recipient exists, and true once the send call
 * completes.
 */
using System.Text;
using Nop.Core.Domain.Messages;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using System.Net;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Sends operational digests through the store's nopCommerce email account.
/// </summary>
public class EmailNotificationService : IEmailNotificationService
{
    private readonly IEmailAccountService _emailAccountService;
    private readonly IEmailSender _emailSender;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationLanguageResolver _notificationLanguageResolver;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;

    public EmailNotificationService(
        IEmailAccountService emailAccountService,
        IEmailSender emailSender,
        ILocalizationService localizationService,
        INotificationLanguageResolver notificationLanguageResolver,
        ISettingService settingService,
        ISocialEventLogService eventLogService)
    {
        _emailAccountService = emailAccountService;
        _emailSender = emailSender;
        _localizationService = localizationService;
        _notificationLanguageResolver = notificationLanguageResolver;
        _settingService = settingService;
        _eventLogService = eventLogService;
    }

    /// <summary>
    /// Reads the store-scoped default account id. If that account is not found, it falls back to
    /// the first of all accounts, and it returns null only when there are none.
    /// </summary>
    private async Task<EmailAccount> GetEmailAccountAsync(int storeId)
    {
        var emailAccountSettings = await _settingService.LoadSettingAsync<EmailAccountSettings>(storeId);
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(emailAccountSettings.DefaultEmailAccountId);
        if (emailAccount != null)
            return emailAccount;

        var emailAccounts = await _emailAccountService.GetAllEmailAccountsAsync();
        return emailAccounts.FirstOrDefault();
    }

    /// <summary>
    /// Builds inline-styled HTML so the mail needs no stylesheet. Localized text and account labels
    /// are HTML-encoded; counts are integers and go in directly.
    /// </summary>
    private async Task<string> BuildBodyAsync(NotificationDigest digest, int languageId)
    {
        var builder = new StringBuilder();
        builder.Append("<div style=\"font-family:Arial,Helvetica,sans-serif;font-size:14px;color:#333\">");
        builder.AppendFormat("<h2>{0}</h2>", WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Email.Heading", languageId)));
        // The store name is the format argument of the localized resource, and the formatted
        // string is encoded as a whole.
        builder.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Email.Store", languageId), digest.StoreName)));
        builder.Append("<ul>");
        builder.AppendFormat("<li>{0}: <strong>{1}</strong></li>", WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.PendingApproval", languageId)), digest.PendingApprovalCount);
        builder.AppendFormat("<li>{0}: <strong>{1}</strong></li>", WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.FailedReplies", languageId)), digest.FailedReplyCount);
        builder.Append("</ul>");

        // The per-account table appears only when at least one account has pending or failed
        // replies, but then every account is listed, including rows of zeros.
        if (digest.Accounts.Any(account => account.PendingApprovalCount > 0 || account.FailedReplyCount > 0))
        {
            builder.AppendFormat("<h3>{0}</h3>", WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.ByAccount", languageId)));
            builder.Append("<table style=\"border-collapse:collapse;width:100%\" border=\"1\" cellpadding=\"6\">");
            builder.AppendFormat("<tr><th align=\"left\">{0}</th><th>{1}</th><th>{2}</th></tr>", WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Account", languageId)), WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.PendingApproval", languageId)), WebUtility.HtmlEncode(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.FailedReplies", languageId)));
            foreach (var account in digest.Accounts)
            {
                builder.AppendFormat("<tr><td>{0}</td><td align=\"center\">{1}</td><td align=\"center\">{2}</td></tr>", WebUtility.HtmlEncode(account.Label), account.PendingApprovalCount, account.FailedReplyCount);
            }

            builder.Append("</table>");
        }

        builder.Append("</div>");
        return builder.ToString();
    }

    public async Task<bool> SendDigestAsync(NotificationDigest digest)
    {
        var emailAccount = await GetEmailAccountAsync(digest.StoreId);
        if (emailAccount == null)
        {
            // Logs a warning and reports false, which the dispatcher counts as this channel not
            // sending.
            await _eventLogService.LogAsync(digest.StoreId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Warning, "notify_digest", "The email digest was skipped: no email account is configured.");
            return false;
        }

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(digest.StoreId);
        // A configured notification address wins, trimmed; otherwise the digest goes to the
        // sending account's own address. A blank result returns false with no log entry.
        var toAddress = string.IsNullOrWhiteSpace(settings.NotificationEmail) ? emailAccount.Email : settings.NotificationEmail.Trim();
        if (string.IsNullOrWhiteSpace(toAddress))
            return false;

        // Subject and body are both localized with this one language id.
        var ownerLanguageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(digest.StoreId);
        var subject = string.Format(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Email.Subject", ownerLanguageId),
            digest.StoreName);
        var body = await BuildBodyAsync(digest, ownerLanguageId);
        // The mail goes out from the account's own address and display name, with the remaining
        // arguments empty or zero. Any exception from the sender propagates, so true only means
        // the call returned.
        await _emailSender.SendEmailAsync(emailAccount, subject, body, emailAccount.Email, emailAccount.DisplayName, toAddress, null, null, null, null, null, null, null, 0, null);
        return true;
    }
}
